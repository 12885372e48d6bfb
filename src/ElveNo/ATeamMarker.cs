/*
 * Supplies tooltip text for a team marker by forwarding to its parent entity, or, when the static
 * collapsed-form flags allow, to the entity's current location in summary format. With no parent
 * it returns empty text, no name replacement, a zero offset and true.
 */
using UnityEngine;

namespace ElveNo
{

	public class ATeamMarker : MonoBehaviour, IToolTipText
	{
		public static bool ShowSummaryTooltipWhenCollapsed = true;
		public static bool OwnUnitsShowInCollapsedForm = true;
		public static bool OpposingUnitsShowInCollapsedForm = true;

		public AEntityCharacter ParentEntity;

		public virtual bool		GetToolTipText(out string addText, out bool replaceDisplayName, out Vector2 offset, ToolTipFormat format = ToolTipFormat.TTF_Normal)
		{
			if (ParentEntity)
			{
				IToolTipText loc = ParentEntity as IToolTipText;

				bool ownUnit = ParentEntity.PlayerNum == AGame.Instance.GetVisualizedPlayerNum();

				if (ShowSummaryTooltipWhenCollapsed)
				{
					if ((ownUnit && OwnUnitsShowInCollapsedForm) || OpposingUnitsShowInCollapsedForm)
					{
						format = ToolTipFormat.TTF_Summary;

						if (ParentEntity.CurrentLoc != null)
						{
							loc = ParentEntity.CurrentLoc;
						}
					}
				}

				return loc.GetToolTipText(out addText, out replaceDisplayName, out offset, format);
			}

			addText = "";
			replaceDisplayName = false;
			offset = Vector2.zero;
			return true;

		}
	}
}
