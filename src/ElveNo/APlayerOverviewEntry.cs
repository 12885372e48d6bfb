/*
 * Draws one player's row in a player list. SetPlayer stores the player number that Refresh later
 * reads; Refresh does nothing when no player matches it, and otherwise hands the player to the
 * ADiplomacyPlayerInfoHelper on the same object.
 */
using DataStoreKeyword = ATag.DataStoreKeyword;
using DataStoreKeywordCount = ATag.DataStoreKeywordCount;
using ParticleSystemSubEmitterProperties = UnityEngine.ParticleSystemSubEmitterProperties;
using TMP_ColorGradient = TMPro.TMP_ColorGradient;
using TMP_Dropdown = TMPro.TMP_Dropdown;
using TMP_FontAsset = TMPro.TMP_FontAsset;
using TMP_InputField = TMPro.TMP_InputField;
using TMP_Text = TMPro.TMP_Text;
using TMP_VertexDataUpdateFlags = TMPro.TMP_VertexDataUpdateFlags;
using TMPro_FontAssetUtilities = TMPro.TMPro_FontAssetUtilities;



using UnityEngine;
using UnityEngine.UI;



using TMPro;


using Ceras;
using Ceras.Formatters;





namespace ElveNo
{
	public class APlayerOverviewEntry : MonoBehaviour
	{
		public GameObject MainButton;

		protected int PlayerNum;

		public void SetPlayer(int plrNum)
		{
			PlayerNum = plrNum;

		}

		/// <summary>
		/// Existing listeners are removed so the entry holds only the latest callback.
		/// </summary>
		public void SetMainButtonCallback(UnityEngine.Events.UnityAction callback)
		{
			var button = MainButton.GetComponent<Button>();
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(callback);
		}

		public void Refresh()
		{
			APlayer showPlayer = AGame.Instance.GetPlayer(PlayerNum);

			if (showPlayer == null){
				return;
			}

			GetComponent<ADiplomacyPlayerInfoHelper>().ShowPlayerInfo(showPlayer);

			// Eliminated players lose the main button's listeners, so their row stops responding;
			// calling SetMainButtonCallback afterwards binds it again.
			if (showPlayer.GetIsEliminated())
			{
				MainButton.GetComponent<Button>().onClick.RemoveAllListeners();
			}
		}
	}
}
