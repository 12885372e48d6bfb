using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// A small view rendered by a camera inside a panel (the city panel's view of the city).
	/// </summary>
	public class AInsetCameraView : MonoBehaviour
	{
		// The camera drawing the inset (the one on this object when not set)
		public Camera ViewCamera;

		[HideInInspector] public Camera SourceCamera;
		[HideInInspector] public GameObject Target;
		[HideInInspector] public bool IsInteractive;

		/// <summary>
		/// Opens the view: its camera takes the source camera's pose (matchSourceCamera) or
		/// looks at the target from above; nothing is rendered headless.
		/// </summary>
		public void Setup(Camera sourceCamera, GameObject target, bool matchSourceCamera, bool interactive)
		{
			SourceCamera = sourceCamera;
			Target = target;
			IsInteractive = interactive;
			if (ViewCamera == null)
			{
				ViewCamera = GetComponent<Camera>();
			}
			if (ViewCamera != null)
			{
				if (matchSourceCamera && sourceCamera != null)
				{
					ViewCamera.transform.position = sourceCamera.transform.position;
					ViewCamera.transform.rotation = sourceCamera.transform.rotation;
				}
				else if (target != null)
				{
					ViewCamera.transform.position = target.transform.position + Vector3.up * 10f;
					ViewCamera.transform.LookAt(target.transform.position);
				}
				ViewCamera.enabled = true;
			}
			gameObject.SetActive(true);
		}

		public void Close()
		{
			if (ViewCamera != null)
			{
				ViewCamera.enabled = false;
			}
			SourceCamera = null;
			Target = null;
			gameObject.SetActive(false);
		}
	}
}
