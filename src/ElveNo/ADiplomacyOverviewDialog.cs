/*
 * Shows a diplomacy overview listing the current player, then every other real player that the
 * current player has discovered. Each open rewires the close button and rebuilds all rows. Each
 * row's main button closes this dialog and opens the diplomacy view for that row's player.
 */
namespace ElveNo
{
	using System.Collections.Generic;
	using UnityEngine;
	using TMPro;

	using UnityEngine.UI;



	public class ADiplomacyOverviewDialog : ADialogBase
	{

		public GameObject CloseButton = null;
		public GameObject TitleText = null;
		public GameObject PlayerEntryContainer = null;
		public GameObject PlayerEntryPrefab = null;
		private List<GameObject> PlayerEntries = new List<GameObject>();
		public override bool OpenDialog(GameObject target, float visualDelay = 0)
		{
			bool ret = base.OpenDialog(target, visualDelay);

			// Listeners are removed before adding, so repeated opens do not stack extra close
			// handlers.
			CloseButton.GetComponent<Button>().onClick.RemoveAllListeners();
			CloseButton.GetComponent<Button>().onClick.AddListener(() =>
			{
				CloseDialog();
			});

			Refresh();
			return ret;
		}

		public void Refresh()
		{
			// Rows from the previous open are destroyed and the list emptied before rebuilding, so
			// entries never duplicate.
			foreach (GameObject go in PlayerEntries)
			{
				Destroy(go);
			}
			PlayerEntries.Clear();

			// The current player is always listed first, ahead of the filtered loop below.
			CreatePlayerOverviewEntry(AGame.Instance.CurrPlayer);

			foreach (APlayer p in AGame.Instance.Players)
			{
				if (p.PlayerNum != AGame.Instance.GetCurrentPlayerNum()
					&& p.IsReal()
					&& AGame.Instance.CurrPlayer.HasDiscoveredPlayer(p.PlayerNum, out _)
					)
				{			
					CreatePlayerOverviewEntry(p);
				}
			}
		}
		
		private void CreatePlayerOverviewEntry(APlayer forPlayer)
		{
			GameObject temp = Instantiate(PlayerEntryPrefab, PlayerEntryContainer.transform);
			
			APlayerOverviewEntry plrOverview = temp.GetComponent<APlayerOverviewEntry>();

			plrOverview.SetPlayer(forPlayer.PlayerNum);
			// The lambda captures forPlayer, so each row's button opens diplomacy for its own
			// player.
			plrOverview.SetMainButtonCallback(() =>
			{
				OnPlayerViewButtonClicked(forPlayer.PlayerNum);
			});

			plrOverview.Refresh();

			PlayerEntries.Add(temp);
		}

		protected void OnPlayerViewButtonClicked(int playerNum)
		{
			CloseDialog();
			AUIManager.Instance.OpenDiplomacyForPlayer(playerNum);
		}

	}

}
