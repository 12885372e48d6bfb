/*
 * Drives the show and hide lifecycle of a Unity UI dialog. OpenDialog activates the object, tells
 * AUIManager (or AInputHandlerSimple when no AUIManager exists) that it opened, plays the open
 * sound, turns off camera scrolling and sets the Animator show flag; CloseDialog undoes those
 * steps and then fires the close callback. When DialogAnimator is assigned, closing only clears
 * the show flag, and the object stays active until Set_IsAnimatingClose(0) is called. A nonzero
 * visualDelay opens the dialog at zero scale, and Update restores the scale and reports the open
 * once Time.fixedTime reaches the stored time. IsOpen keeps repeated opens or closes from
 * replaying sounds or toggling camera scrolling again.
 */
namespace ElveNo {
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class ADialogBase : MonoBehaviour
{
	/// <summary>
	/// Horizontal offset used by GetRepositionParams; with the default of 400, left placement is
	/// (-400, 0) and right placement is (400, 0).
	/// </summary>
	public int  RepositionSize = 400;
	public string DialogName = "";


	[Header("Audio Properties")]
	public string AmbientOverride = "";

	/// <summary>
	/// Sound event names; an empty string makes PlayOpenSound or PlayCloseSound skip playback.
	/// </summary>
	public string SoundEventOpen = ASoundManager.cFXDialogOpen;
	public string SoundEventClose = ASoundManager.cFXDialogClose;


	[Header("Animation Properties")]
	public string AnimParam_bShow = "bShow";
	public string AnimParam_tSkip = "tSkip";
	public string AnimParam_bMin = "bMin";


	/// <summary>
	/// When false, OpenDialog does not call SetActive(true), so a subclass must activate the object
	/// itself.
	/// </summary>
	protected bool ActivateUponOpen = true;
	public virtual void Start()
	{
		// Pass
	}
	public virtual void Update()
	{
		ALogger.LogSpamStatus("UPDATE BEGIN ADialogBase");

		// An OpenDialogTime of 0 means no delayed open is pending; it is reset below so this block
		// runs once per delayed open.
		if(OpenDialogTime > 0 &&
		   Time.fixedTime >= OpenDialogTime)
		{
			gameObject.SetActive(true);
			OpenDialogTime = 0;

			// Restores the zero scale that OpenDialog sets when visualDelay is nonzero.
			gameObject.GetComponent<RectTransform>().localScale = new Vector3(1,1,1);

			if (AUIManager.Instance != null)
			{
				AUIManager.Instance.DialogOpened(gameObject);
			}
		}
		ALogger.LogSpamStatus("UPDATE END ADialogBase");
	}

	public virtual bool AllowClose() { return true; }

    public virtual void OnCloseDialogPrevented() { }

    /// <summary>
    /// Returns whether the object was active when called, which can differ from IsOpen.
    /// </summary>
    public virtual bool CloseDialog()
	{
		ALogger.LogStatus(string.Format("CloseDialog {0}",gameObject));

		bool wasOpen = true;
		if (!(gameObject.activeSelf))
		{
			wasOpen = false;
		}

		// With an animator, deactivation is deferred: IsAnimating_Close stays true and the object
		// stays active until Set_IsAnimatingClose(0) runs.
		if (DialogAnimator != null)
		{
			SetBoolAnimParam(AnimParam_bShow, false);
			IsAnimating_Close = true;
		}
		
		if(!IsAnimating_Close)
		{
			gameObject.SetActive(false);
		}

		if (AUIManager.Instance != null)
		{
			AUIManager.Instance.DialogClosed(gameObject);
		}
		else if (AInputHandlerSimple.Instance != null)
		{
			AInputHandlerSimple.Instance.DialogClosed(this);
		}
		
		// The payload and this dialog are passed back; the delegate is not cleared here but only
		// in OpenDialog.
		if (OnCloseDelegate != null)
		{
			OnCloseDelegate(ClosePayload,this);
		}

		// Guarded by IsOpen, so a second close skips the sound and the camera scrolling change.
		if (IsOpen)
		{
			PlayCloseSound();
			
			if (AInputHandler.Instance != null)
			{
				AInputHandler.Instance.SetAllowCameraScrolling(true);
			}
		}

		ATooltipController.ClearTooltips();
		IsOpen = false;
		return(wasOpen);
	}
	/// <summary>
	/// Always returns true.
	/// </summary>
	public virtual bool OpenDialog(GameObject target = null, float visualDelay = 0.0f)
	{
		ALogger.LogStatus(string.Format("OpenDialog {0}",gameObject));

		// Stop closing down animation if it was pending.
		IsAnimating_Close = false;

        // Clearing the delegate here means SetOnCloseDelegate must be called after OpenDialog, or
        // the callback is lost.
        OnCloseDelegate = null;
		DialogTarget = target;

		if(ActivateUponOpen)
		{
			gameObject.SetActive(true);
		}

		// A visualDelay of exactly 0 reports the open at once. With 0.5, scale is set to zero and
		// OpenDialogTime becomes fixedTime + 0.5, so Update reveals the dialog about half a second
		// later.
		if (visualDelay == 0.0f)
		{
			if (AUIManager.Instance != null)
			{
				AUIManager.Instance.DialogOpened(gameObject);
			}
			else if (AInputHandlerSimple.Instance != null)
			{
				AInputHandlerSimple.Instance.DialogOpened(this);
			}
		}
		else
		{
			gameObject.GetComponent<RectTransform>().localScale = new Vector3(0, 0, 0);

			OpenDialogTime = Time.fixedTime + visualDelay;
		}
			
		// The sound plays and camera scrolling is turned off only on the change from closed to
		// open.
		if (!IsOpen)
		{
			PlayOpenSound();
			
			if (AInputHandler.Instance != null)
			{
				AInputHandler.Instance.SetAllowCameraScrolling(false);
			}
		}

		if (DialogAnimator != null && !String.IsNullOrEmpty(AnimParam_bShow))
		{
			SetBoolAnimParam(AnimParam_bShow, true);
		}

		ATooltipController.ClearTooltips();
		IsOpen = true;
		return(true);
	}

	public virtual void ToggleDialog(GameObject target, float visualDelay, bool allowAnimation)
	{
		// Decides by activeSelf rather than IsOpen, so a dialog still active during its close
		// animation is closed again instead of reopened.
		if(gameObject.activeSelf == true)
		{
			CloseDialog();
		}
		else
		{
			OpenDialog(target, 0.0f);
		}
	}
	public virtual bool IsDialogOpen()
	{
		return(IsOpen);
	}


	/// <summary>
	/// The payload is handed back as the first argument when CloseDialog invokes the delegate.
	/// </summary>
	public void  SetOnCloseDelegate(DialogCloseDelegate del, string payload = null)
	{
		OnCloseDelegate = del;
		ClosePayload = payload;
	}
    protected DialogCloseDelegate OnCloseDelegate = null;
	protected string ClosePayload = null;

    protected bool IsOpen = false;
	/// <summary>
	/// The Time.fixedTime at which a delayed open completes; 0 when none is pending.
	/// </summary>
	protected float OpenDialogTime = 0.0f;
	protected GameObject DialogTarget = null;

	public bool CheckEarlyClose;

    public virtual void PlayOpenSound()
	{
		if (!(String.IsNullOrEmpty(SoundEventOpen)))
		{
			ASoundManager.Instance.PlayCustomizedSoundEvent(SoundEventOpen, DialogName);
		}
	}

	public virtual void PlayCloseSound()
	{
		if (!(String.IsNullOrEmpty(SoundEventClose)))
		{
			ASoundManager.Instance.PlayCustomizedSoundEvent(SoundEventClose, DialogName);
		}
	}
	
	public bool UsesCustomAmbientSounds()
	{
		return (!String.IsNullOrEmpty(AmbientOverride));
	}

	public virtual string GetAmbientSoundCustomKey()
	{
		return("");
	}

	/// <summary>
	/// Both outputs stay empty unless AmbientOverride is set and the dialog is active and not
	/// closing, so ambient audio reverts as soon as the close starts.
	/// </summary>
	public virtual void UpdateAmbientOverrides(out string ambientOverride, out string ambientOverrideCustom)
	{
		ambientOverride = "";
		ambientOverrideCustom = "";

		if (!String.IsNullOrEmpty(AmbientOverride))
		{
			if (gameObject.activeSelf == false || IsAnimatingClose() == true)
			{
				// immediately switch back to default if we should be closed already but we're stil animating
			}
			else
			{
				ambientOverride = AmbientOverride;
				ambientOverrideCustom = GetAmbientSoundCustomKey();
			}
		}
	}

	// By default, we'll assume that the handle being moved is the entire dialog
	public virtual GameObject GetRepositionHandleObject()
	{
		return gameObject;
	}

	// Reposition is how far the dialog section is to be repositioned left/right/center
	public virtual Dictionary< DialogPosition, Vector2 > GetRepositionParams()
	{
		// Keyed by placement; DPOS_Normal has no offset, and left and right are mirrored by
		// RepositionSize.
		Dictionary< DialogPosition, Vector2 > answer = new Dictionary< DialogPosition, Vector2 > { { DialogPosition.DPOS_Normal, new Vector2(0, 0) }, { DialogPosition.DPOS_Left, new Vector2(-RepositionSize, 0) }, { DialogPosition.DPOS_Right, new Vector2(RepositionSize, 0) } };
		return answer;
	}
	
	public Vector2 Reposition(DialogPosition dialogPos)
	{
		// Returns the current anchoredPosition of the handle, so the handle object needs a
		// RectTransform.
		GameObject dragObj = GetRepositionHandleObject();
		return dragObj.GetComponent<RectTransform>().anchoredPosition;
	}

	// Returns true if it did something or the dialog should be closed
	public virtual bool HandleEscapePressed()
	{
		// Acts only while the open animation plays. It fires the skip trigger and resets the
		// animator speed to 1 through Set_IsAnimatingOpen(0).
		if(gameObject.activeSelf && IsAnimating_Open == true)
		{
			//hint to animator to skip
			SetTriggerAnimParam(AnimParam_tSkip);
			Set_IsAnimatingOpen(0);
			return true;
		}
		return false;
	}

	public bool IsAnimating()
	{
		return IsAnimating_Open || IsAnimating_Close;
	}

	public bool IsAnimatingClose()
	{
		return IsAnimating_Close;
	}

	protected bool IsAnimating_Open = false;
	protected bool IsAnimating_Close = false;

	//-------ANIMATIONS related----------
	public Animator DialogAnimator; //since sometimes used animator is on a parent

	/// <summary>
	/// Takes an int; 0 clears the closing state and deactivates the object, completing the deferred
	/// hide from CloseDialog, and any other value marks it as closing.
	/// </summary>
	public virtual void Set_IsAnimatingClose(int isClosing)
	{
		if (isClosing == 0)
		{
			IsAnimating_Close = false;
			gameObject.SetActive(false);
		}
		else
		{
			IsAnimating_Close = true;
		}
	}
	public virtual void Set_IsAnimatingOpen(int isOpening)
	{
		if (isOpening != 0)
		{
			// Scales the open animation by AUIManager.UIAnimationScalar; SetAnimSpeed uses the
			// Animator on this object, not DialogAnimator.
			SetAnimSpeed(AUIManager.UIAnimationScalar);
			IsAnimating_Open = true;
		}
		else
		{
			SetAnimSpeed(1);
			IsAnimating_Open = false;
		}
	}

	public void SetAnimSpeed(float animSpeed)
	{
		Animator animator = GetComponent<Animator>();
		if (animator)
		{
			animator.speed = animSpeed;
		}
	}

	public void SetBoolAnimParam(string animParam, bool value)
	{
		if (String.IsNullOrEmpty(animParam))
		{
			return;
		}

		// Prefers DialogAnimator and falls back to this object's Animator; the other Set*AnimParam
		// methods use only this object's Animator.
		Animator animComponent = DialogAnimator;
		if (animComponent == null) { animComponent = GetComponent<Animator>(); }
		if (animComponent)
		{
			// Without a controller, it logs a warning instead of calling SetBool.
			if (animComponent.runtimeAnimatorController != null)
			{
				// only call if we have an animator controller
				animComponent.SetBool(animParam, value);	
			}
			else
			{
				ALogger.LogWarning(string.Format("Dialog {0} setting {1} to {2} but it doesn't have an AnimatorController", DialogName, animParam, value));
			}
		}
	}

	public void SetFloatAnimParam(string animParam, float value)
	{
		Animator animator = GetComponent<Animator>();
		if (animator)
		{
			animator.SetFloat(animParam, value);
		}
	}

	public void SetIntAnimParam(string animParam, int value)
	{
		Animator animator = GetComponent<Animator>();
		if (animator)
		{
			animator.SetInteger(animParam, value);
		}
	}

	public void SetTriggerAnimParam(string animParam)
	{
		Animator animator = GetComponent<Animator>();
		if (animator)
		{
			animator.SetTrigger(animParam);
		}
	}

	public void LogTime(DateTime startTime, string desc)
	{
		// Wall-clock milliseconds since startTime; a start 1.2 s earlier logs "Name desc: 1200ms".
		DateTime stopTime = DateTime.Now;			
		TimeSpan diffTime = stopTime.Subtract (startTime);
		string displayName = !String.IsNullOrEmpty(DialogName) ? DialogName : "";
		ALogger.Log(LogType.LT_SUPPRESSED, $"{displayName} {desc}: {diffTime.TotalMilliseconds}ms");
	}
                
}

}
