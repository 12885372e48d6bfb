/*
 * Shows one vassal city in a panel and handles that panel's buttons. SetCityTile is the entry
 * point. It registers listeners once through SafeSetup, wires the close and cycle arrows, caches
 * the integrate card and calls UpdateVassalPanel. UpdateVassalPanel reads the city on each call
 * and fills in prosperity, population, income, the destroy cost, either the integration meter or
 * the integrate button, and a rebuilt list of building rows. The integrate and destroy callbacks
 * issue commands through ACommandManager and then close the panel. The cycle arrows move the
 * selection to another vassal of the same player, and the rename flow swaps the name label for an
 * input field and back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace ElveNo
{
    public class AVassalPanel : MonoBehaviour {
		public GameObject CloseButton;

		public GameObject RegionNameLabel;
		public GameObject RegionNameInputField;
		public GameObject RegionNameInputPlaceholder;
		public GameObject RegionNameInputText;
		public GameObject RegionRenameButton;

		public GameObject FlagImage;
		public GameObject CycleArrowBack;
		public GameObject CycleArrowForward;

		public GameObject IntegrationMeterPanel;
		public GameObject IntegrationStatusText;
		public GameObject IntegrationTurnsRemaining;
		public GameObject IntegrationMeterFill;
		public GameObject IntegrationMeterFillPreview;

		public GameObject IntegrationCompleteButton;
		public GameObject IntegrationCompleteButtonInvalid;
		public GameObject IntegrationButtonCostResourceValue;
		public GameObject IntegrationButtonCostResourceValueInvalid;

		public GameObject ProsperityValue;
		public GameObject ProsperityLabel;

		public GameObject PopulationValue;

		public GameObject BuildingPanel;
		public GameObject BuildingContainer;
		public GameObject BuildingEntryPrefab;
		/// <summary>
		/// Building rows instantiated by the last refresh. ClearVassalBuildingEntries destroys them
		/// before each rebuild.
		/// </summary>
		protected List<GameObject> VassalBuildingEntries = new List<GameObject>();

		public GameObject DestroyButton;
		public GameObject DestroyButtonCostResourceValue;

		public GameObject ResourcesPanel;
		public GameObject ResourcesPanelContainer;
		public GameObject DomainXPPanel;
		public GameObject DomainXPPanelContainer;
		public GameObject ResourceEntryPrefab;

		//reuse the reosurce panel component for the income indicators
		private Dictionary<string, GameObject> ResourceStatEntries = new Dictionary<string, GameObject>();

		/// <summary>
		/// The population text uses PopColorAtMax once population reaches the maximum, and
		/// PopColorWarning when it is exactly one below.
		/// </summary>
		public Color PopColorWarning;
		public Color PopColorAtMax;

		/// <summary>
		/// Name looked up in the definition deck zone on every SetCityTile call.
		/// </summary>
		public static string cIntegrateCardName = "TILEACTIONS-VASSAL_INTEGRATE";

		/// <summary>
		/// Tile whose ACity is shown. Set by SetCityTile, and read by UpdateVassalPanel and the
		/// callbacks.
		/// </summary>
		protected AEntityTile CityTile;

		/// <summary>
		/// Makes SafeSetup register its listeners only once. The rename and input-field listeners
		/// are added without clearing first, so this flag is what keeps them from stacking.
		/// </summary>
		protected bool bHasInitted = false;

		/// <summary>
		/// Null when the lookup in SetCityTile fails. UpdateVassalPanel then treats integration as
		/// not playable and leaves the card's part out of the tooltip.
		/// </summary>
		protected ACard CachedIntegrateCard = null;

		protected void SafeSetup() {
			//can't do this stuff at start, because the UI elements are not initted
			//call this first thing in carousel setup, as it is called on selection state change, which needs to happen at start
			if(bHasInitted) {
				return;
			}
			bHasInitted = true;
			// The two action buttons are cleared first, so a click fires only this panel's
			// handler.
			IntegrationCompleteButton.GetComponent<Button>().onClick.RemoveAllListeners();
			IntegrationCompleteButton.GetComponent<Button>().onClick.AddListener(() => OnVassalIntegrateButtonPressed());

			DestroyButton.GetComponent<Button>().onClick.RemoveAllListeners();
			DestroyButton.GetComponent<Button>().onClick.AddListener(() => OnVassalDestroyButtonPressed());

			// These listeners are added without RemoveAllListeners and rely on the bHasInitted
			// guard to be registered a single time.
			RegionRenameButton.GetComponent<Button>().onClick.AddListener(() => OnRegionRenameButtonPressed());
			RegionNameInputField.GetComponent<TMP_InputField>().onEndEdit.AddListener((string s) => OnRegionNameInputFieldEndEdit());
			RegionNameInputField.GetComponent<TMP_InputField>().onSubmit.AddListener((a) => OnRegionNameInputFieldSubmit());
			// Caps a typed region name at 50 characters.
			RegionNameInputField.GetComponent<TMP_InputField>().characterLimit = 50;
		}

		/// <summary>
		/// Call this before any other method. UpdateVassalPanel and the callbacks all read
		/// CityTile, which is only set here.
		/// </summary>
		public void SetCityTile(AEntityTile cityTile) {
			SafeSetup();
			CityTile = cityTile;
			CityTile.GetCity(false);

			//close button
			Button button = CloseButton.GetComponent<Button>();
			// Cleared on each call so that repeated SetCityTile calls do not stack close handlers.
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(() => {
				OnCloseButtonPressed();

				//bit of a hack, but force toggle the vassal button off, which will reset the selected state manually if this was triggered via the X
				AUIManager.Instance.CityVassalCloseButtonPressed = true;
				CityTile.GetComponent<ACity>().SetSelected(false);
			});

			//cycle buttons
			Button buttonBack = CycleArrowBack.GetComponent<Button>();
			buttonBack.onClick.RemoveAllListeners();
			// The arrows pass -1 or +1 to OnCycleButtonPressed, which wraps around the player's
			// vassal list.
			buttonBack.onClick.AddListener(() => OnCycleButtonPressed(-1));

			Button buttonForward = CycleArrowForward.GetComponent<Button>();
			buttonForward.onClick.RemoveAllListeners();
			buttonForward.onClick.AddListener(() => OnCycleButtonPressed(1));

			ASoundManager.Instance.PlaySoundForEvent(ASoundManager.cFXCapitalViewOpened, 0f);

			// Looked up again on each open and cached for the integrate button's CanPlay check,
			// its tooltip and the play command.
			CachedIntegrateCard = ADeckManager.Instance.FindCardAuto(cIntegrateCardName, DeckZone.DZ_Definition);

			if(CachedIntegrateCard == null) {
				ALogger.LogWarning("Could not find internal integration card " + cIntegrateCardName + "!");
			}

			UpdateVassalPanel();
		}

		/// <summary>
		/// Rebuilds every displayed value from the city's current state. The only state it keeps is
		/// the building rows and resource entries it recreates.
		/// </summary>
		protected void UpdateVassalPanel() {
			ACity city = CityTile.GetComponent<ACity>();
			APlayer vassalPlayer = city.GetPlayer();

			float curIntegrationProgress;
			float curIntegrationChangePerTurn;
			float curIntegrationCost;
			city.GetIntegrationProgress(out curIntegrationProgress, out curIntegrationCost, out curIntegrationChangePerTurn);
			// Share of integration done. For example, progress 30 of cost 40 gives 0.75. At 1 or
			// more, the button below replaces the meter.
			float curIntegrationProgressFraction = curIntegrationProgress / curIntegrationCost;

			float curProsperity = city.GetVassalProsperity();
			// Prosperity values are fractions, so both the label and the tooltip multiply by 100.
			// For example, 0.4567 shows as 45.67%, because of the 0.## format.
			float vassalMaxProsperity = vassalPlayer.GetGameValue(ACity.cGameValueVassalProsperityMax);

			string prospString = string.Format("{0:0.##}% <color=\"grey\">/ {1:0.##}</color>%", curProsperity * 100f, vassalMaxProsperity * 100f);
			ProsperityValue.GetComponent<TextMeshProUGUI>().GetComponent<TextMeshProUGUI>().text = prospString;
			string prospTip = AStringTable.Instance.GetString("UI-VassalPanel-ProsperityTooltip");
			ProsperityLabel.GetComponent<ATooltip>().RawText = string.Format(prospTip, vassalMaxProsperity * 100f);


			FlagImage.GetComponent<Image>().sprite = vassalPlayer.GetFlagSprite();

			RegionNameLabel.GetComponent<TextMeshProUGUI>().text = city.GetDisplayName();

			TextMeshProUGUI curPopulationLabel = PopulationValue.GetComponent<TextMeshProUGUI>();
			int curPop = city.GetPopulation();
			curPopulationLabel.text = curPop.ToString();
			int maxPop = city.GetMaximumPopulation();
			Color textColor = Color.white;
			// Example with a maximum of 10: 10 or more uses the at-max colour, 9 uses the warning
			// colour, and anything lower stays white.
			if(curPop >= maxPop) {
				textColor = PopColorAtMax;
			}
			else if(curPop + 1 == maxPop) {
				textColor = PopColorWarning;
			}
			curPopulationLabel.color = textColor;

			//cycle visibility
			if(vassalPlayer.GetVassalCount() > 1) {
				CycleArrowBack.SetActive(true);
				CycleArrowForward.SetActive(true);
			}
			else {
				CycleArrowBack.SetActive(false);
				CycleArrowForward.SetActive(false);
			}

			//res and domain xp income
            ARegionInfoPanel2.RefreshIncomePanelsHelper(ResourcesPanel, ResourcesPanelContainer, DomainXPPanel, DomainXPPanelContainer, city, ResourceEntryPrefab, ResourceStatEntries);

			//destroy button
			float destroyNextCost;
			// Returns the penalty for destroying now and puts the cost of the next destruction in
			// destroyNextCost. Both feed the tooltip below.
			AResourceEntry destroyResult = city.GetDestroyVassalPenalty(out destroyNextCost);
			DestroyButtonCostResourceValue.GetComponent<TextMeshProUGUI>().text = string.Format("{0:0.##}", destroyResult.Count);
			string destroyInvalidCheck;
			// When destruction is not allowed, the out string is a string-table key for the
			// reason. That text replaces the cost tooltip, and the button is made
			// non-interactable.
			bool canDestroy = city.CheckCanDestroyVassal(out destroyInvalidCheck);
			ATooltip destroyTip = DestroyButton.GetComponent<ATooltip>();
			DestroyButton.GetComponent<Button>().interactable = canDestroy;
			if(!canDestroy) {
				destroyTip.RawText = AStringTable.Instance.GetString(destroyInvalidCheck);
			}
			else {
				string format = AStringTable.Instance.GetString("UI-Misc-VassalDestroyButtonTooltipFormat");
				string destroyRawTip = string.Format(format, destroyResult.Count, destroyNextCost);
				destroyTip.RawText = destroyRawTip;
			}


			//integration button
			int requiredResourceCount = Mathf.CeilToInt(vassalPlayer.GetGameValue(ACity.cGameValueVassalIntegrationCostNext));

			//integrate card cost display
			if(curIntegrationProgressFraction >= 1f) {
                // Integration is complete here. The button counts as valid only when the player
                // has free region capacity and the cached card can be played on this tile.
                int plrRegionCapacity = vassalPlayer.GetAvailableRegionCapacity();
				bool showValid = false;
				if (plrRegionCapacity > 0 && CachedIntegrateCard != null && CachedIntegrateCard.CanPlay(CityTile, false, null, true, vassalPlayer, false, false) == CanPlayResult.CPR_CanPlay) {
					showValid = true;
				}

				// The meter and the buttons never show together. Once progress is full, the meter
				// hides and exactly one of the two buttons appears.
				IntegrationMeterPanel.SetActive(false);
				//set a different button based on if this is used or invalid currently
				if(showValid) {
					IntegrationCompleteButton.SetActive(true);
					IntegrationCompleteButtonInvalid.SetActive(false);
					// requiredResourceCount is the next-integration cost rounded up, so a game
					// value of 2.1 displays as 3.
					IntegrationButtonCostResourceValue.GetComponent<TextMeshProUGUI>().text = requiredResourceCount.ToString();
				}
				else {
					IntegrationCompleteButton.SetActive(false);
					IntegrationCompleteButtonInvalid.SetActive(true);
					IntegrationButtonCostResourceValueInvalid.GetComponent<TextMeshProUGUI>().text = requiredResourceCount.ToString();
				}

				string cardTip = "";
				if(CachedIntegrateCard != null) {
					// The card's own tooltip comes first, then a line break, then the upkeep
					// summary built below.
					cardTip = CachedIntegrateCard.GetCombinedChoiceTooltip(CityTile, "", null, null, true) + "\r\n";
				}

				int currentCityCount = vassalPlayer.GetCityCount();
				int totalFreeRegions = vassalPlayer.GetGameValueInt(APlayer.cGameValCultureUpkeepFreeRegions);
				// Only regions beyond the free allowance pay culture upkeep. For example, 5 cities
				// with 3 free gives 2 upkeep regions.
				int currentUpkeepRegionCount = currentCityCount - totalFreeRegions;
				int recapup = 0;
				if(currentUpkeepRegionCount > 0) {
					// Current upkeep stays 0 when no region exceeds the allowance. The next value
					// is computed for one more upkeep region, to show what integrating would add.
					recapup = Mathf.FloorToInt(vassalPlayer.GetCultureUpkeepRegionProgressiveCost(currentUpkeepRegionCount));
				}
				int nextcapup = Mathf.FloorToInt(vassalPlayer.GetCultureUpkeepRegionProgressiveCost(currentUpkeepRegionCount + 1));
				// Both upkeep costs are negated so the tooltip shows them as reductions.
				string cardTipLine2 = string.Format(AStringTable.Instance.GetString("UI-VassalPanel-IntegrateButtonTooltip"), currentCityCount, requiredResourceCount, -1 * recapup, -1 * nextcapup);
				cardTip += cardTipLine2;
				IntegrationCompleteButton.GetComponent<ATooltip>().RawText = cardTip;
				// Both buttons get the same tooltip, so the explanation reads the same whether or
				// not integration is playable.
				IntegrationCompleteButtonInvalid.GetComponent<ATooltip>().RawText = cardTip;
			}
			else {
				IntegrationCompleteButton.SetActive(false);
				IntegrationCompleteButtonInvalid.SetActive(false);
				IntegrationMeterPanel.SetActive(true);
				// The preview bar shows progress after one more turn. For example, progress 30,
				// change 5 and cost 40 gives a fill of 0.75 and a preview of 0.875.
				float potentialChange = curIntegrationProgress + curIntegrationChangePerTurn;
				float potentialChangeFraction = potentialChange / curIntegrationCost;
				IntegrationMeterFill.GetComponent<Image>().fillAmount = curIntegrationProgressFraction;
				IntegrationMeterFillPreview.GetComponent<Image>().fillAmount = potentialChangeFraction;
				string curIntegrationString = string.Format("{0:0.##} / {1:0.##}", curIntegrationProgress, curIntegrationCost);
				IntegrationStatusText.GetComponent<TextMeshProUGUI>().text = curIntegrationString;
				// Turns left are rounded up. For example, 10 points remaining at 4 per turn shows
				// 3.
				int turnsRemaining = Mathf.CeilToInt((curIntegrationCost - curIntegrationProgress) / curIntegrationChangePerTurn);
				IntegrationTurnsRemaining.GetComponent<TextMeshProUGUI>().text = turnsRemaining.ToString();

				string integrationTooltip = string.Format(AStringTable.Instance.GetString("UI-VassalPanel-IntegrationMeterTooltip"), requiredResourceCount, curIntegrationChangePerTurn);
				IntegrationMeterPanel.GetComponent<ATooltip>().RawText = integrationTooltip;
			}


			//buildings
			ClearVassalBuildingEntries();
			// Buildings tagged to hide from the building menu are skipped and not counted. Every
			// other building gets a freshly instantiated row with icon, label and tooltip.
			List<AEntity> buildings = city.GetBuildings();
			int buildingCount = 0;
			foreach(AEntity building in buildings) {
				if(building.HasTag(ACity.cTagHideInBuildingMenu)) {
					continue;
				}
				AEntityInfo buildingInfo = building.GetEntityInfo();
				buildingInfo.GetDisplayDetails(city, vassalPlayer, out Sprite buildingIcon, out _, out string tooltip, out string label, out _);
				GameObject buildingContainer = GameObject.Instantiate(BuildingEntryPrefab, BuildingContainer.transform);
				VassalBuildingEntries.Add(buildingContainer);

				ASimpleDisplayElement buildingElement = buildingContainer.GetComponent<ASimpleDisplayElement>();
				buildingElement.SetIconSprite(buildingIcon);
				buildingElement.SetText(label);
				buildingContainer.GetComponent<ATooltip>().RawText = tooltip;
				buildingCount++;
			}

			bool buildingPanelState = false;
			// The panel hides when there are no buildings or every one was skipped.
			if(buildingCount > 0) {
				buildingPanelState = true;
			}
			BuildingPanel.SetActive(buildingPanelState);
		}

		/// <summary>
		/// Unity's Destroy takes effect later in the frame, but the list is emptied at once so the
		/// new rows start a fresh list.
		/// </summary>
		protected void ClearVassalBuildingEntries() {
			foreach(GameObject gobj in VassalBuildingEntries) {
				GameObject.Destroy(gobj);
			}
			VassalBuildingEntries.Clear();
		}

		//////////////////////
		/// UI CALLBACKS
		//////////////////////

		public ACity GetCity() {
			// Logs a warning and returns null before SetCityTile has run.
			if(CityTile == null) {
				ALogger.LogWarning("City tile is null!");
				return null;
			}
			return CityTile.GetComponent<ACity>();
		}

		public void OnCloseButtonPressed() {
			ACity city = GetCity();
			if(city != null) {
				// Refreshes the city's frame, plays the close sound and refreshes every UI panel.
				city.UpdateFrame();
			}
			ASoundManager.Instance.PlaySoundForEvent(ASoundManager.cFXCapitalViewClosed, 0f);
			//close, refresh hand so all active tile actions cards enabled
			AUIManager.Instance.RefreshAllPanels(UIRefreshType.cUIRefreshAll);
			city.SetCityFrameVisibility(true);
		}

		/// <summary>
		/// Plays the cached integrate card on the city's tile through the command manager, then
		/// closes the panel and deselects the city.
		/// </summary>
		public void OnVassalIntegrateButtonPressed() {
			ACity city = GetCity();
			APlayer plr = city.GetPlayer();
			int plrRegionCapacity = plr.GetAvailableRegionCapacity();
			//should be prevented elsewhere, but double check here
			if(plrRegionCapacity <= 0) {
				return;
			}

			ACommandManager.Instance.CommandPlayCard(city.GetTile(), CachedIntegrateCard);
			ASoundManager.Instance.PlaySoundForEvent(ASoundManager.cFXVassalIntegrate, 0f);
            //dirty hack, we need to close this because the card was deleted, and it takes a second for server to send the update
            this.OnCloseButtonPressed();
			// Deselects the city after closing, in the same order as the close button's handler.
			CityTile.GetComponent<ACity>().SetSelected(false);
		}

		public void OnVassalDestroyButtonPressed() {
			// Passes OnVassalDestroyButtonConfirm as the callback of a yes/no dialog, so the
			// destroy command is not issued directly here.
			AUIHelpers.DialogYorN(AStringTable.Instance.GetString("UI-Misc-VassalConfirmText"), OnVassalDestroyButtonConfirm);
		}

		public void OnVassalDestroyButtonConfirm() {
			ACity city = GetCity();
			ACommandManager.Instance.CommandDestroyVassal(city);
			ASoundManager.Instance.PlaySoundForEvent(ASoundManager.cFXVassalDestroy, 0f);
			// Closes the panel and deselects the city after issuing the destroy command, the same
			// order as integration.
			this.OnCloseButtonPressed();
			city.SetSelected(false);
		}

		/// <summary>
		/// cycleDir comes from the arrows as -1 or +1. The selection moves to the neighbouring
		/// vassal in the player's list and wraps at both ends.
		/// </summary>
		public void OnCycleButtonPressed(int cycleDir) {
			APlayer plr = CityTile.GetPlayer();
			List<ACity> allVassals = new List<ACity>();
			plr.GetAllVassals(allVassals);
			// With one vassal or none, there is nothing to move to.
			if(allVassals.Count <= 1) {
				return;
			}

			ACity myCity = CityTile.GetComponent<ACity>();
			int myIndex = -1;
			for(int i = 0; i < allVassals.Count; i++) {
				if(allVassals[i] == myCity) {
					myIndex = i;
					break;
				}
			}
			if(myIndex == -1) {
				ALogger.LogWarning(string.Format("Could not find index of {0} in all vassals, plr {1}", myCity, plr.PlayerNum));
				return;
			}

			// Example with 4 vassals: index 0 with -1 gives -1, and adding 4 makes 3. Index 3 with
			// +1 gives 4, and mod 4 makes 0.
			int newIndex = myIndex + cycleDir;
			if(newIndex < 0) {
				newIndex += allVassals.Count;
			}
			newIndex = newIndex % allVassals.Count;
			ACity newTile = allVassals[newIndex];

			//we'll need to trigger deselect of the old, and select of the new
			myCity.SetSelected(false);
			// Only the selection changes here. CityTile is not reassigned by this method.
			newTile.SetSelected(true);
		}

		public void OnRegionRenameButtonPressed() {
			// Marks that text is being edited and stops camera scrolling while the field has
			// focus. OnRegionNameInputFieldEndEdit restores both.
			AInputHandler.Instance.IsEditingText = true;
			AInputHandler.Instance.SetAllowCameraScrolling(false);
			RegionNameInputField.SetActive(true);
			RegionRenameButton.SetActive(false);

			TMP_InputField theInputField = RegionNameInputField.GetComponent<TMP_InputField>();
			TMP_Text textSource = RegionNameLabel.GetComponent<TMP_Text>();

			// The current name becomes the placeholder, and the field starts empty so an untouched
			// edit keeps the old name.
			RegionNameInputPlaceholder.GetComponent<TMP_Text>().text = textSource.text;
			textSource.enabled = false;

			theInputField.ActivateInputField();
			theInputField.text = "";
		}

		public void OnRegionNameInputFieldEndEdit() {
			// With no tile there is nothing to rename, so only the label is shown again and the
			// field hidden.
			if(CityTile == null) {
				RegionNameLabel.GetComponent<TMP_Text>().enabled = true;
				RegionNameInputField.SetActive(false);
				return;
			}

			// If the input is empty after sanitising, no rename command is sent and the label
			// keeps its old text.
			string inputString = AUIHelpers.SanitizeNameText(RegionNameInputField.GetComponent<TMP_InputField>().text);
			if(CityTile.IsCity() && !string.IsNullOrEmpty(inputString)) {
				ACommandManager.Instance.CommandRenameCity(CityTile, inputString);
			}

			//fix textinput weirdness. sometimes the estimated char position is off, so it will produce incorrect positional text for the caret and actual text
			//unclear what is causing it but this fixes it (we just want the text the way we want it, not offset)
			RectTransform textRectTransform = RegionNameInputText.GetComponent<RectTransform>();
			// Expects a child named Caret under the same parent as the text object. Its horizontal
			// offsets are zeroed together with the text's.
			RectTransform caretRectTransform = RegionNameInputText.transform.parent.Find("Caret").GetComponent<RectTransform>();
			textRectTransform.offsetMin = new Vector2(0f, textRectTransform.offsetMin.y);
			textRectTransform.offsetMax = new Vector2(0f, textRectTransform.offsetMax.y);
			caretRectTransform.offsetMin = new Vector2(0f, caretRectTransform.offsetMin.y);
			caretRectTransform.offsetMax = new Vector2(0f, caretRectTransform.offsetMax.y);

			//still set a non-empty name on the textual display immediately, as it will not update until the response comes in
			if(!string.IsNullOrEmpty(inputString)) {
				// The label shows the new name at once, before the rename command's result updates
				// the city.
				RegionNameLabel.GetComponent<TMP_Text>().text = inputString;
			}
			RegionNameLabel.GetComponent<TMP_Text>().enabled = true;
			RegionNameInputField.SetActive(false);
			RegionRenameButton.SetActive(true);

			AInputHandler.Instance.IsEditingText = false;
			AInputHandler.Instance.SetAllowCameraScrolling(true);
		}

		public void OnRegionNameInputFieldSubmit() {
			// Sets the input handler's flag recording that Return came from a text edit.
			AInputHandler.Instance.ReturnIsFromTextEdit = true;
		}


	}
}
