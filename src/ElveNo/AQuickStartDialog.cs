/*
 * Runs a quick-start dialog that fills nation, starting bonus and difficulty dropdowns and keeps
 * the human's choices in an APlayerConfigEntry. Each open resets the active game settings to
 * defaults and then repopulates the dialog, and the dropdown callbacks update the stored choices.
 * The Start button resolves any random choice through APlayerConfigManager and builds a fixed-size
 * map with one human and seven AI players, picking each AI nation from those not yet used. It then
 * passes the result to the main menu launcher.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

namespace ElveNo
{
	public class AQuickStartDialog : ADialogBase
	{

		public GameObject Title;

		public Button CancelButton;
		public Button StartButton;
		public Button CloseButton;

		public TMP_Dropdown NationDropdown;
		public GameObject NationDropdownCaptionBonus;
		public ATooltip NationDropdownTooltip;
		public TMP_Text NationLabel;

		public TMP_Dropdown BonusDropdown;
		public TMP_Text Bonus_Caption;

		public TMP_Dropdown DifficultyDropdown;
		public TMP_Text DifficultyLabel;


		//Collects this detail again for savekeeping
		protected List<APlayerSetupState> NationSetups;
		protected APlayerConfigEntry HumanPlayer;

		protected List<string> DifficultyLevels;
		protected string SelectedDifficultyLevel;

		public override bool OpenDialog(GameObject target = null, float visualDelay = 0)
		{
			// Resetting first means the settings cloned at Start are the defaults, since nothing
			// in this dialog changes them.
			AGameSettingsManager.Instance.ResetActiveGameSettingsToDefaults();

			base.OpenDialog();
			Populate();
			return true;
		}

		protected void Populate()
		{
			HumanPlayer = new APlayerConfigEntry();

			//set title
			if (Title != null) 
			{
				string quickStartTitle = AStringTable.Instance.GetString("MainMenu-Quickstart-OptionsLabel");
				AUIHelpers.SetFirstChildTMPTextOrTextRecursively (Title.transform, quickStartTitle);
			}

			//setup the Action button
			AMainMenuPanel.SetupMainMenuButton (StartButton, OnStartButtonClicked, true, true);

			//setup the Nation Dropdown
			if (NationDropdown != null) 
			{
				// Null used configs means every nation, custom ones included, sorted by name with
				// the random entry first.
				NationSetups = APlayerConfigManager.Instance.GetPossibleNationSetups (null, true, true);

				List<TMPro.TMP_Dropdown.OptionData> options = new List<TMPro.TMP_Dropdown.OptionData>();
				foreach (APlayerSetupState nationSetup in NationSetups) 
				{
					TMPro.TMP_Dropdown.OptionData newOption = new TMPro.TMP_Dropdown.OptionData ();
					newOption.image = nationSetup.GetFlagSprite ();
					newOption.text = APlayerConfigManager.GetLocalizedNationName(nationSetup);
					options.Add (newOption);
				}

				NationDropdown.ClearOptions ();
				NationDropdown.AddOptions (options);
				NationDropdown.onValueChanged.RemoveAllListeners ();
				NationDropdown.onValueChanged.AddListener (OnNationEntryChanged);

				// The dialog prefers to start on the random entry. Only when no random keyword is
				// loaded does it fall back to a concrete random nation.
				HumanPlayer.ConfigID = APlayerConfigManager.Instance.GetTheRandomNationConfigID ();
				if (HumanPlayer.ConfigID == null) {
					HumanPlayer.ConfigID = APlayerConfigManager.Instance.PickRandomConfig (null, true);
				}

				//set the startup bonuses to fit with the desired nation
				for (int i = 0; i < NationSetups.Count; i++) 
				{
					if (NationSetups [i].ConfigID == HumanPlayer.ConfigID) 
					{
						HumanPlayer.NationSetup = NationSetups [i];

						// Selecting without notify skips OnNationEntryChanged, so the nation bonus
						// caption is not refreshed at open.
						NationDropdown.SetValueWithoutNotify (i);
						break;
					}
				}
			}

			//setup starting bonus dropdown if present
			if (BonusDropdown != null) 
			{
				// The bonus defaults to the slot at cRandomStartingBonusIndex, slot 0 by default.
				HumanPlayer.BonusName = APlayerConfigManager.StartupBonusNames [APlayerConfigManager.cRandomStartingBonusIndex];
				ACustomPlayerEntry.PopulateStartingBonusDropdown (
					BonusDropdown,
					APlayerConfigManager.cRandomStartingBonusIndex,
					OnStartingBonusChanged, 
					true,
					ACustomPlayerEntry.OnStartingBonusDropdownCreated);
			}

			//setup difficulty dropdown
			if (DifficultyDropdown != null) 
			{
				List<string> keys = AStringTable.Instance.GetAllStringKeys ("MainMenu-Quickstart-Difficulty-", "");
				List<string> options = new List<string> ();
				foreach (string key in keys) 
				{
					options.Add (AStringTable.Instance.GetString (key));
				}
				DifficultyDropdown.ClearOptions ();
				DifficultyDropdown.AddOptions (options);
				DifficultyDropdown.onValueChanged.RemoveAllListeners ();
				DifficultyDropdown.onValueChanged.AddListener (OnDifficultyChanged);

				// The third difficulty option is preselected. The option order is whatever
				// GetAllStringKeys returns for the "MainMenu-Quickstart-Difficulty-" prefix.
				DifficultyDropdown.SetValueWithoutNotify (2);

			}


		}

		//called whenever nation gets changed
		//need to sort out who we think we are and update any tooltips, etc
		protected void SetNationDropdownCaptionBonus()
		{
			if (NationDropdownCaptionBonus != null)
			{
				//get derived info
				ACustomPlayerEntry.FetchNationBonusFromByBonusName(HumanPlayer.NationSetup.StartupBonuses[0], out string newCaptionText, out string newTooltip);
				
				//and set up the visual elements
				AUIHelpers.SetUIText(NationDropdownCaptionBonus, newCaptionText);
				if (NationDropdownTooltip != null)
				{
					NationDropdownTooltip.RawText = newTooltip;
				}
			}
		}

		private void OnNationEntryChanged(int v)
		{
			// Out-of-range indexes are ignored, leaving the previous nation choice in place.
			if (v >= 0 && v < NationSetups.Count) 
			{
				HumanPlayer.NationSetup = NationSetups [v];
				HumanPlayer.ConfigID = HumanPlayer.NationSetup.ConfigID;
				SetNationDropdownCaptionBonus ();
			}

		}

		private void OnStartingBonusChanged (int v)
		{
			if (ACustomPlayerEntry.FetchBonusNameFromDropdown (BonusDropdown, out string bonusName))
			{
				HumanPlayer.BonusName = bonusName;
				ACustomPlayerEntry.FetchNationBonusFromByBonusName (bonusName, out string caption, out string tooltip);
			}			
		}

		/// <summary>
		/// Nothing is stored here; Start reads DifficultyDropdown.value directly.
		/// </summary>
		private void OnDifficultyChanged(int v)
		{
		}

		public void OnCloseClicked()
		{
			CloseDialog();
		}

		protected void OnStartButtonClicked ()
		{
			//Current easiest approach is to 
			// 1) Create an APlayerSetupState for each one with all necessary info
			// 2) Throw those APlayerSetupStates into a wrapper object that is then passed to AMainMenuPanel.Instance.OnLaunchGameButtonClicked
			//These enable us to pass map settings, player settings, and game settings all conveniently into the appropriate places.
			AMapCreateParams mapConfig = new AMapCreateParams();
			// The quick-start map size is fixed at 84 by 54, while size and biome IDs come from
			// the biome manager's defaults.
			mapConfig.Width = 84;
			mapConfig.Height = 54;
			mapConfig.SizeID = ABiomeManager.Instance.DefaultMapSizeID;
			mapConfig.BiomeSetID = ABiomeManager.Instance.DefaultBiomeSetID;
			mapConfig.UseHotseatSave = false;

			// The map seed is drawn here, from the engine's draws before AGame.Start reseeds them with 0.
			mapConfig.Seed = UnityEngine.Random.Range(0, int.MaxValue);

			List<string> usedNationNames = new List<string>();

			APlayerSetupState humanSetup = new APlayerSetupState ();
			// Replaces a random bonus or nation in HumanPlayer with a concrete pick, adding the
			// picked nation to usedNationNames.
			APlayerConfigManager.Instance.ProcessRandomSettings (HumanPlayer, usedNationNames, ANewGameSettingsPanel.Option_RandomUsesCustomNations);
			APlayerConfigManager.Instance.SetupFromPlayerConfig (humanSetup, HumanPlayer.ConfigID);
			// The nation's own bonus list is replaced by the single bonus chosen in the dialog.
			humanSetup.StartupBonuses.Clear ();
			humanSetup.StartupBonuses.Add (HumanPlayer.BonusName);


			humanSetup.PlayerName = ANetworkManager.GetLocalUserName ();
			humanSetup.PlayerType = APlayerType.PT_Human;
			mapConfig.PlayerSetup.Add (humanSetup);

			usedNationNames.Add (humanSetup.ConfigID);

			int numAIs = 7;
			for (int i = 0; i < numAIs; i++) 
			{
				APlayerSetupState aiSetup = new APlayerSetupState ();
				// Each pick joins the used list before the next draw, so AIs avoid the human's and
				// each other's nations and flags. Once none remain, GetPossibleConfigIDs offers
				// only the first used ID, and that ID is picked again.
				string randomConfigKey = APlayerConfigManager.Instance.PickRandomConfig (usedNationNames, ANewGameSettingsPanel.Option_RandomUsesCustomNations);
				usedNationNames.Add(randomConfigKey);

				APlayerConfigManager.Instance.SetupFromPlayerConfig(aiSetup, randomConfigKey);
				aiSetup.PlayerType = APlayerType.PT_AI;
				// The AI difficulty is the raw dropdown index, so it depends on the order of the
				// difficulty options.
				aiSetup.AIDifficulty = DifficultyDropdown.value;
				mapConfig.PlayerSetup.Add (aiSetup);
			}

			mapConfig.GameSettings = new List<AGameSetting>();
			AGameSettingsManager.CloneActiveGameSettings(ref mapConfig.GameSettings);

			mapConfig.DumpToLog();

			AMainMenuPanel.Instance.OnLaunchGameButtonClicked (mapConfig);
		}

	}
}
