using System;
using TMPro;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The victory or defeat dialog at the end of a game.
	/// </summary>
	public class AGameOverDialog : ADialogBase
	{
		// Texts of the dialog (set in the scene); either may be missing
		public TextMeshProUGUI TitleText;
		public TextMeshProUGUI DescriptionText;

		// The result shown: "WIN-..." or "LOSE-..." (see AGame.GameOver)
		[NonSerialized]
		public string ResultKey;
		[NonSerialized]
		public bool IsGenericEnd;

		/// <summary>
		/// Fills the dialog for the result: the title and text of the result key
		/// ("UI-GameOver-&lt;result&gt;-Title" / "-Desc"); a generic end (forced) uses
		/// "UI-GameOver-Generic-..." instead.
		/// </summary>
		public void Setup(string resultKey, bool isGenericEnd)
		{
			ResultKey = resultKey;
			IsGenericEnd = isGenericEnd;
			string root = isGenericEnd ? "UI-GameOver-Generic" : "UI-GameOver-" + resultKey;
			APlayer plr = AGame.Instance.GetVisualizedPlayer();
			string nationName = (plr != null) ? plr.GetNationName(true) : "";
			if (TitleText != null)
			{
				TitleText.text = string.Format(AStringTable.Instance.GetString(root + "-Title"), nationName);
			}
			if (DescriptionText != null)
			{
				DescriptionText.text = string.Format(AStringTable.Instance.GetString(root + "-Desc"), nationName, AGame.Instance.TurnCount);
			}
		}

		/// <summary>
		/// Closed, the result leaves the map to look at, with the button that brings it back.
		/// </summary>
		public override bool CloseDialog()
		{
			bool closed = base.CloseDialog();
			AUIManager.Instance.ShowPostVictoryDialogButton();
			return closed;
		}
	}
}
