using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Shows the tooltip of the UI element or map object under the pointer; elements report the
	/// pointer entering and leaving them.
	/// </summary>
	public class ATooltipController : MonoBehaviour
	{
		/// <summary>
		/// How extra mouseover text combines with the tooltip text.
		/// </summary>
		public enum TooltipExtraTextPurpose
		{
			TETP_Replaces
		}

		public static ATooltipController Instance;

		public void Awake()
		{
			Instance = this;
		}

		public static void ClearTooltips()
		{
			if (Instance == null)
			{
				return;
			}
			throw new NotImplementedException("unwritten: ATooltipController.ClearTooltips");
		}

		public void PointerEntered(GameObject obj, int priority)
		{
			throw new NotImplementedException("unwritten: ATooltipController.PointerEntered");
		}

		public void PointerExited(GameObject obj)
		{
			throw new NotImplementedException("unwritten: ATooltipController.PointerExited");
		}

		public void SetMouseoverText(GameObject obj, Vector3 screenPos, Vector3 worldPos, string extraText, TooltipExtraTextPurpose purpose)
		{
			throw new NotImplementedException("unwritten: ATooltipController.SetMouseoverText");
		}
	}
}
