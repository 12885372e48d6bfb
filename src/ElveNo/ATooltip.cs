/*
 * A UI component that supplies tooltip text and reports pointer enter and exit to
 * ATooltipController with its Priority. GetToolTipText prefers the localized LocKey string, falls
 * back to RawText, and returns false only when both are empty.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Ceras;
using System.Collections.Generic;
using TMPro;


namespace ElveNo
{
	/** @ingroup UIMisc
	@brief A tooltip in the UI. Has data about what to show the player. */
	public class ATooltip : APointerOver, IToolTipText
	{
		public string LocKey;   // Loc key for tooltip text
		public string RawText;
		public int Priority;
		public bool AllowZoomWhileHover;

		public Vector2 Offset;

		public AEntity AssociatedEntity;
		public List<TMP_Text> PossibleTextLinks;

		public bool GetToolTipText(out string addText, out bool replaceDisplayName, out Vector2 offset, ToolTipFormat format = ToolTipFormat.TTF_Normal)
		{
			offset = this.Offset;
			replaceDisplayName = true;
			// A non-empty LocKey returns true whatever the string table returns, and RawText is
			// ignored.
			if (!string.IsNullOrEmpty(this.LocKey))
			{
				addText = AStringTable.Instance.GetString(this.LocKey);
				return true;
			}
			else
			{
				addText = this.RawText;
				if (string.IsNullOrEmpty(addText))
				{
					return false;
				}
				else
				{
					return true;
				}
			}
		}

		public override void OnPointerEnter(PointerEventData eventData)
		{
			// The controller is told on every enter; the base handler runs only when
			// PlayEnterSound is set.
			ATooltipController.Instance.PointerEntered(base.gameObject, this.Priority);
			if (this.PlayEnterSound)
      {
				base.OnPointerEnter(eventData);
      }
		}

		public override void OnPointerExit(PointerEventData eventData)
		{
			// As on enter, the controller is always told, and the base handler runs only when
			// PlayExitSound is set.
			ATooltipController.Instance.PointerExited(base.gameObject);
			if (this.PlayExitSound)
			{
				base.OnPointerExit(eventData);
			}
		}
	}
}
