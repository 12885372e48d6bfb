using UnityEngine;
using TMPro;

namespace ElveNo
{
	// ------------------------------------------
	public class ATooltipPanelWrapper
	{
		public ATooltipPanel ATP;
		public string LastLinkID = "";
		public Vector2 AnchorScreenPt = Vector2.zero;
		public Vector2 ScreenPoint = Vector2.zero;
		public Vector2 LastTextSize = Vector2.zero;
		public Vector2 LastInnerSize = Vector2.zero;
		public Vector2 LastOuterSize = Vector2.zero;
		/// <summary>
		/// Each panel sorts at this base plus its index, so child panels draw above parents.
		/// </summary>
		public static int cBaseSortingLayerIndex = 30001; // <=== this is the base Sorting Layer index designated for the TTPs
		public float MouseoverTime = 0f;
		public GameObject LastMouseoverObj = null;
		public float TimeAtWhichLinkHoverStarted = 0f;
		public GameObject TriggeringObject = null;
		public ATooltipPanelWrapper ChildPanel = null;
		public ATooltipPanelWrapper ParentPanel = null;
		public float TimeAtWhichFirstShown = 0f;
		public float TimeAtWhichFirstLeft = 0f;
		public bool IsLockable = false;
		protected bool Locked = false;
		public bool IsPointerInside = false;
		public bool IsOverride = false;
		public Camera LastCam = null;
		public int PanelIndex;
		// ------------------------------------------
		public void Initialize(GameObject triggeringObject, GameObject prefab, int panelIndex, Transform parentTransform, int prevSiblingIndex)
		{
			TriggeringObject = triggeringObject;
			PanelIndex = panelIndex;

			GameObject newPanel = GameObject.Instantiate(prefab, parentTransform);
			if (newPanel != null)
			{
				ATP = newPanel.GetComponent<ATooltipPanel>();
				if (ATP.gameObject.activeSelf) ATP.gameObject.SetActive(false);

				RectTransform rt = ATP.transform.GetComponent<RectTransform>();
				// Placed right after the previous sibling so the new panel renders above it.
				if (rt) rt.SetSiblingIndex(prevSiblingIndex + 1);
				ATP.Initialize(cBaseSortingLayerIndex + PanelIndex);
			}
		}

		public bool IsScreenPointInside(Vector2 screenPt, Camera camera, int debugLevel, string debugDesc)
		{
			// Point and camera are kept only while inside; an outside test clears them.
			ScreenPoint = Vector2.zero;	// Reset mouse coords
			LastCam = null;
			bool isInside = ATP.IsScreenPointInside(screenPt, camera);

			if (debugLevel > 0)
			{
				if (isInside != IsPointerInside)
				{
					string inside = (isInside ? "INSIDE" : "OUTSIDE");
					ALogger.Log(LogType.LT_SUPPRESSED, string.Format("{0}: Locked P{1} pointer {2} at {3}.", debugDesc, PanelIndex, inside, Time.fixedTime));
				}
			}

			IsPointerInside = isInside;

			if (IsPointerInside)
			{
				ScreenPoint = screenPt;	// Save off mouse coords
				LastCam = camera;
			}
			return IsPointerInside;
		}

		public bool IsLocked()
		{
			return Locked;
		}

		public void ResetTriggerCountdown()
		{
			if (ATP.LockAnimation != null && !string.IsNullOrEmpty(ATP.AnimParam_bCountdown))
			{
				ATP.LockAnimation.SetBool(ATP.AnimParam_bCountdown, false);
			}
		}

		public void LockTriggerCountdown(float expectedDurationSeconds, int debugLevel)
		{
			if (IsLockable && ATP.LockAnimation != null)
			{
				if (!string.IsNullOrEmpty(ATP.AnimParam_bCountdown))
				{
					ATP.LockAnimation.SetBool(ATP.AnimParam_bCountdown, true);
				}

				if (!string.IsNullOrEmpty(ATP.AnimParam_fSpeed))
				{
					// base duration is how long the tooltip remains stationary
					float animSpeedMult = ATP.CountdownAnimBaseSeconds / expectedDurationSeconds;		// counter-adjust animation playback speed so it matches the desired length
					if (debugLevel > 2)
					{
						ALogger.Log(LogType.LT_SUPPRESSED, string.Format("TC.LockTriggerCountdown: Locking speed multiplier: {0}", animSpeedMult));
					}
					ATP.LockAnimation.SetFloat(ATP.AnimParam_fSpeed, animSpeedMult);
				}
			}
		}

		/** Unlock animation and perform any needed hide operations */
		public void LockReleaseCountdown()
		{
			// if this panel is currently setup to countdown
			if (ATP.LockAnimation != null && !string.IsNullOrEmpty(ATP.AnimParam_bCountdown) && ATP.gameObject.activeSelf && (TimeAtWhichFirstShown != 0.0f))
			{
				ATP.LockAnimation.SetBool(ATP.AnimParam_bCountdown, false);
			}
		}

		/** Enable/Disable a locked panel from behaving normally - in code not dependent on animations */
		public void SetIsLocked(bool isLocked)
		{
			// Animator parameters are touched only on a real change, so repeated calls don't
			// restart animations.
			bool lockStateChanged = (Locked != isLocked);
			Locked = isLocked;

			if (lockStateChanged && ATP.LockAnimation != null)
			{
				// if there's a param associated with the lock state then set it for the current animation
				if (!string.IsNullOrEmpty(ATP.AnimParam_bLocked))
				{
					ATP.LockAnimation.SetBool(ATP.AnimParam_bLocked, Locked);

					LockReleaseCountdown();
				}
			}
		}

		// ------------------------------------------
		/** Compute the new and needed size for the provided text. Return whether it's needed. */
		public Vector2 ComputeNeededSize(ATooltipContent content, out bool updateSize)
		{
			updateSize = false;
			Vector2 result = Vector2.zero;
			// Text width is capped at 600 units; wider text wraps.
			float devMaxTextWidth = 600.0f;


			// ----- We didn't need to wrap before, so rendering it naturally is okay.
			if (ATP.HiddenText != null)
			{
				result = ATP.SizeContent(content, devMaxTextWidth, out updateSize);
			}
			// ----- The text has been wrapped already, so use our convoluted mechanism to estimate the width
			else
			{
				// Set the text first so that the tmp object takes into account the currently set font and size
				if (ATP.Text.text != content.Text)
				{
					updateSize = true;
					ATP.Text.text = content.Text;

					ATP.ObjectToResize.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, devMaxTextWidth);
					ATP.ObjectToResize.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 1000.0f);
					ATP.Text.ForceMeshUpdate();
				}

				// Get our current size setting
				result = ATP.Text.GetPreferredValues();

				// If our horizontal size is larger than the bound, clamp it to the bound
				if (result.x > devMaxTextWidth) result.x = devMaxTextWidth;
			}
			return result;
		}

		public void Reset(int debugLevel)
		{
			ATP.Reset(debugLevel, PanelIndex);
			// Lock is released before fields are cleared so the animator state returns to
			// unlocked.
			SetIsLocked(false);

			MouseoverTime = 0f;
			LastMouseoverObj = null;
			LastLinkID = "";
			TriggeringObject = null;
			TimeAtWhichFirstShown = 0.0f;
			TimeAtWhichFirstLeft = 0.0f;
			TimeAtWhichLinkHoverStarted = 0.0f;
			IsLockable = false;
			IsOverride = false;
			IsPointerInside = false;
			ScreenPoint = Vector2.zero;
			LastCam = null;
			AnchorScreenPt = Vector2.zero;
			// Only the child link is cleared; ParentPanel and PanelIndex persist across resets.
			ChildPanel = null;
		}
	}
}
