using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The resource bar of the visualized player.
	/// </summary>
	public class AResourcePanel2 : MonoBehaviour
	{
		// The resources on the bar, each shown by the text of the same index
		public List<string> ResourceKeys = new List<string>();
		public List<TextMeshProUGUI> ResourceTexts = new List<TextMeshProUGUI>();

		/// <summary>
		/// Each resource's stock and its income per turn; the tooltip itemizes them.
		/// </summary>
		public void Refresh()
		{
			APlayer plr = (AGame.Instance != null) ? AGame.Instance.GetVisualizedPlayer() : null;
			if (plr == null)
			{
				return;
			}
			for (int i = 0; i < ResourceKeys.Count && i < ResourceTexts.Count; i++)
			{
				string key = ResourceKeys[i];
				float current;
				float perTurn;
				plr.EstimateFutureResourceAmount(key, 1, out current, out perTurn);
				string suffix;
				string color = AUIHelpers.GetColorTagsForValue(perTurn, out suffix);
				ResourceTexts[i].text = string.Format("{0:0} ({1}{2}{3:0.#}{4})", current, color, perTurn >= 0f ? "+" : "", perTurn, suffix);
				ATooltip tooltip = ResourceTexts[i].GetComponent<ATooltip>();
				if (tooltip != null)
				{
					tooltip.RawText = AUIHelpers.GetItemizedResourceTooltip(key, AGame.Instance.GetGameDataDisplayName(key), plr.GetComponent<AGameData>(), plr, true, true);
				}
			}
		}
	}
}
