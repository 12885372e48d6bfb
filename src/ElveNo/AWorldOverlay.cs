/*
 * Moves a world-space UI overlay only when the overlay is active in the hierarchy, a game camera
 * exists, and that camera has moved.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ElveNo
{
	public class AWorldOverlay : AWorldUIOverlay
	{
		public override void UpdateOverlay(int visPlayerNum)
		{
			if (!this.gameObject.activeInHierarchy)
			{
				return;
			}

			if (AInputHandler.Instance != null)
			{
				Camera cam = AInputHandler.Instance.GameCamera;
				if (cam != null)
				{
					if (IsCameraPositionChanged(cam)) { UpdateUIPosition(cam, false); }
				}
			}
		}
	}
}
