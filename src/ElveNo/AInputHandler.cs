using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Map input, selection and the game camera: what is selected, what the pointer is over, the
	/// cursor mode, and conversions between screen, viewport and world positions.
	/// </summary>
	public class AInputHandler : MonoBehaviour
	{
		public static AInputHandler Instance;

		public static float cCameraStandardInterpolationTime = 0.5f;

		public Camera GameCamera;

		[HideInInspector] public AEntity SelectedEntity;
		[HideInInspector] public ALocation SelectedLocation;
		[HideInInspector] public GameObject CurrentMouseoverObject;
		[HideInInspector] public GameObject ControlledObj;

		[HideInInspector] public CursorMode CursorMode = CursorMode.CM_Normal;
		[HideInInspector] public string CursorBuildImprovementType;

		[HideInInspector] public Vector3 LastScreenPoint;

		/// <summary>
		/// True while a text field has the keyboard, so typed keys are not read as hotkeys.
		/// </summary>
		[HideInInspector] public bool IsEditingText;
		[HideInInspector] public bool ReturnIsFromTextEdit;

		/// <summary>
		/// Lets the map shift tiles across the wrap edge.
		/// </summary>
		[HideInInspector] public bool AllowWorldWrap;

		protected bool AllowCameraScrolling = true;

		public void Awake()
		{
			Instance = this;
		}

		public void UpdateInput()
		{
			throw new NotImplementedException("unwritten: AInputHandler.UpdateInput");
		}

		public bool IsInputLocked()
		{
			throw new NotImplementedException("unwritten: AInputHandler.IsInputLocked");
		}

		public static bool GetHotkey(HotkeyType hotkeyType)
		{
			throw new NotImplementedException("unwritten: AInputHandler.GetHotkey");
		}

		public static bool IsAltActive()
		{
			return Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
		}

		public void SetAllowCameraScrolling(bool v)
		{
			AllowCameraScrolling = v;
		}

		public void SetSelection(ASelectable selectable, bool skipSelectedLocationZoom = false, bool playsound = true, bool closeInfopanel = true, bool closeMenus = true)
		{
			throw new NotImplementedException("unwritten: AInputHandler.SetSelection");
		}

		public void ClearSelection(bool closeInfopanel = false, bool closeMenus = false)
		{
			throw new NotImplementedException("unwritten: AInputHandler.ClearSelection");
		}

		/// <summary>
		/// The selected entity, or null when there is none or it has been destroyed.
		/// </summary>
		public AEntity GetSafeSelectedEntity()
		{
			if (SelectedEntity == null)
			{
				return null;
			}
			return SelectedEntity;
		}

		public void UpdateFromDestroyedEntity(AEntity e)
		{
			throw new NotImplementedException("unwritten: AInputHandler.UpdateFromDestroyedEntity");
		}

		public void DoCitySelection(AEntityTile cityTile, ACityPanelTabMode tabMode)
		{
			throw new NotImplementedException("unwritten: AInputHandler.DoCitySelection");
		}

		public void DoIdleCheck()
		{
			throw new NotImplementedException("unwritten: AInputHandler.DoIdleCheck");
		}

		public void CloseAllDialogs()
		{
			throw new NotImplementedException("unwritten: AInputHandler.CloseAllDialogs");
		}

		public void SetCursorMode(CursorMode mode)
		{
			throw new NotImplementedException("unwritten: AInputHandler.SetCursorMode");
		}

		public void SetCursorModeHoverPrefab(string prefabName)
		{
			throw new NotImplementedException("unwritten: AInputHandler.SetCursorModeHoverPrefab");
		}

		public float GetDefaultCameraInterpolationTime()
		{
			throw new NotImplementedException("unwritten: AInputHandler.GetDefaultCameraInterpolationTime");
		}

		public void CameraLookAt(ALocation loc, float interpTime = 0.0f)
		{
			throw new NotImplementedException("unwritten: AInputHandler.CameraLookAt");
		}

		public float GetZoomPercent(Camera cam)
		{
			throw new NotImplementedException("unwritten: AInputHandler.GetZoomPercent");
		}

		/// <summary>
		/// Moves the game camera to look at worldPos, handing back its pose before the move so
		/// RestoreGameCamera can put it back.
		/// </summary>
		public void TempJumpGameCamera(Vector3 worldPos, out Vector3 prevPosition, out Quaternion prevRotation, float interpTime)
		{
			throw new NotImplementedException("unwritten: AInputHandler.TempJumpGameCamera");
		}

		public void RestoreGameCamera(Vector3 position, Quaternion rotation)
		{
			GameCamera.transform.position = position;
			GameCamera.transform.rotation = rotation;
		}

		public Vector3 GetWorldPosFromViewport(Vector3 viewportPos, bool useFixedZ, Vector3? referencePositionIfForestHidden = null)
		{
			throw new NotImplementedException("unwritten: AInputHandler.GetWorldPosFromViewport");
		}

		public Vector3 GetWorldPosFromScreen(Vector3 screenPos)
		{
			throw new NotImplementedException("unwritten: AInputHandler.GetWorldPosFromScreen");
		}
	}
}
