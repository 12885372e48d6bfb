/*
 * Drives the city view opened for a city tile. It has tabs for workers, build and towns, each
 * mapped to on and off buttons and a content panel, plus the region info panel, an inset camera
 * view and a release-as-vassal button. SetCityTile is the entry point: it wires the close button,
 * points the region panel at the city, defaults the tab to Workers and sets up the three tab
 * panels. It then moves the game camera to the city, saving where it was, and refreshes. Switching
 * tabs calls OnTabExit on the tab being left before the mode changes, and closing restores the
 * saved camera and refreshes all UI panels.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
    /// <summary>
    /// Serializable entry tying a tab mode to its on and off button objects and its content panel.
    /// </summary>
    [System.Serializable]
    public class ATabModeButtonMapping
    {
        public ACityPanelTabMode TabMode;
        public GameObject TabButtonOn;
        public GameObject TabButtonOff;
        public GameObject ContentPanel;


    }

    public class ACityPanel : MonoBehaviour
    {
        public List<ATabModeButtonMapping> TabModeButtonMaps = new List<ATabModeButtonMapping>();

        public GameObject CloseButton;

        public GameObject RegionInfoPanel;
        public GameObject WorkerPanel;
        public GameObject BuildPanel;
        public GameObject TownsPanel;


        public AInsetCameraView CameraView;


        /// <summary>
        /// Current tab. It is CPTM_Invalid until SetCityTile picks Workers and is kept across later
        /// SetCityTile calls.
        /// </summary>
        protected ACityPanelTabMode TabMode;
        protected AEntityTile CityTile;

        /// <summary>
        /// Camera pose saved by SetCameraView and restored by OnCloseButtonPressed.
        /// </summary>
        protected Vector3 PrevCameraPosition;
        protected Quaternion PrevCameraRotation;

        public GameObject ReleaseAsVassalButtonOuter;

        /// <summary>
        /// Guards SafeSetup so that listeners are added only once.
        /// </summary>
        private bool HasInitted = false;

        /// <summary>
        /// Shows only the content panel whose mapping matches TabMode and refreshes that tab's
        /// component. It then refreshes the region panel and sets the release button's visibility
        /// and tooltip. If several mappings share a mode, the last one supplies the tab that is
        /// refreshed.
        /// </summary>
        public void Refresh()
        {
            SafeSetup();
            GameObject curTab = null;
            for (int i = 0; i < TabModeButtonMaps.Count; i++)
            {
                ATabModeButtonMapping iter = TabModeButtonMaps[i];

                bool isOn = false;
                if (iter.TabMode == TabMode)
                {
                    isOn = true;
                }
                iter.ContentPanel.SetActive(isOn);

                if (isOn)
                {
                    curTab = iter.ContentPanel;
                }
            }

            if (curTab != null)
            {
                switch (TabMode)
                {
                    case ACityPanelTabMode.CPTM_Workers:
                        {
                            curTab.GetComponent<ACityPanelWorkers>().Refresh();
                        }
                        break;
                    case ACityPanelTabMode.CPTM_Build:
                        {
                            curTab.GetComponent<ACityPanelBuild>().Refresh();
                        }
                        break;
                    case ACityPanelTabMode.CPTM_Towns:
                        {
                            curTab.GetComponent<ACityPanelTowns>().Refresh();
                        }
                        break;
                }
            }

            RegionInfoPanel.GetComponent<ARegionInfoPanel2>().Refresh(false);

            bool showReleaseAsVassal = false;
            APlayer localPlayer = AGame.Instance.GetVisualizedPlayer();
            // The release button is shown only when the visualized player may release regions, but
            // its tooltip is filled either way.
            if (localPlayer.CanReleaseRegions())
            {
                showReleaseAsVassal = true;
            }

            ReleaseAsVassalButtonOuter.SetActive(showReleaseAsVassal);

            var tt = ReleaseAsVassalButtonOuter.GetComponent<ASimpleDisplayElement>().ButtonRedirector.GetComponent<ATooltip>();
            string toolTipFormat = AStringTable.Instance.GetString("UI-Misc-ReleaseAsVassalTooltipFormat");
            int numCities = localPlayer.GetCityCount(false);
            int noUpkeepCities = localPlayer.GetGameValueInt(APlayer.cGameValCultureUpkeepFreeRegions, false, true, 0);
            // The cost counts only cities beyond the upkeep-free ones. For example, 5 cities with
            // 2 free gives 3, so this city's cost is the floored cost for 3 and the next city's is
            // the floored cost for 2. With no cities beyond the free ones, this city's cost stays
            // 0.
            int numCitiesWithoutUpkeep = numCities - noUpkeepCities;
            int thisCityCost = 0;
            if (numCitiesWithoutUpkeep > 0)
            {
                thisCityCost = Mathf.FloorToInt(localPlayer.GetCultureUpkeepRegionProgressiveCost(numCitiesWithoutUpkeep));
            }
            int nextCityCost = Mathf.FloorToInt(localPlayer.GetCultureUpkeepRegionProgressiveCost(numCitiesWithoutUpkeep - 1));


            tt.RawText = string.Format(toolTipFormat, thisCityCost, nextCityCost);
        }

        public void UpdateImportExport()
        {
        }

        public void SafeSetup()
        {
            if (HasInitted)
            {
                return;
            }

            HasInitted = true;


            for (int i = 0; i < TabModeButtonMaps.Count; i++)
            {
                ATabModeButtonMapping iter = TabModeButtonMaps[i];
                // Only the off buttons get listeners, since a tab's on button is shown only while
                // that tab is current. iter is declared inside the loop, so each lambda captures
                // its own mapping.
                iter.TabButtonOff.GetComponent<Button>().onClick.AddListener(() => OnTabModeButtonClicked(iter.TabMode));
            }


            ReleaseAsVassalButtonOuter.GetComponent<ASimpleDisplayElement>().ButtonRedirector.GetComponent<Button>().onClick.AddListener(() =>
            {
                OnReleaseAsVassalButtonClicked();
            });
        }

        /// <summary>
        /// Returns the first content panel mapped to the mode, or null when none is.
        /// </summary>
        public GameObject GetContentPanel(ACityPanelTabMode tabMode)
        {
            for (var i = 0; i < TabModeButtonMaps.Count; i++)
            {
                ATabModeButtonMapping iter = TabModeButtonMaps[i];
                if (iter.TabMode == tabMode)
                {
                    return iter.ContentPanel;
                }
            }

            return null;
        }

        /// <summary>
        /// Calls OnTabExit on the current tab's component; for any other mode, such as
        /// CPTM_Invalid, nothing is called.
        /// </summary>
        public void CloseTabs()
        {
            if (TabMode == ACityPanelTabMode.CPTM_Workers)
            {
                GameObject panel = GetContentPanel(ACityPanelTabMode.CPTM_Workers);
                panel.GetComponent<ACityPanelWorkers>().OnTabExit();
            }
            else if (TabMode == ACityPanelTabMode.CPTM_Build)
            {
                GameObject panel = GetContentPanel(ACityPanelTabMode.CPTM_Build);
                panel.GetComponent<ACityPanelBuild>().OnTabExit();
            }
            else if (TabMode == ACityPanelTabMode.CPTM_Towns)
            {
                GameObject panel = GetContentPanel(ACityPanelTabMode.CPTM_Towns);
                panel.GetComponent<ACityPanelTowns>().OnTabExit();
            }
        }

        /// <summary>
        /// The old tab is exited only when the mode actually changes, while button states are
        /// updated either way. The new tab is not refreshed here, so callers call Refresh
        /// afterwards.
        /// </summary>
        public void SetTabMode(ACityPanelTabMode newTabMode)
        {
            if (TabMode != newTabMode)
            {
                CloseTabs();
                TabMode = newTabMode;
            }
            UpdateTabButtons();
        }

        public void UpdateTabButtons()
        {
            for (int i = 0; i < TabModeButtonMaps.Count; i++)
            {
                ATabModeButtonMapping iter = TabModeButtonMaps[i];
                if (iter.TabMode == TabMode)
                {
                    iter.TabButtonOn.SetActive(true);
                    iter.TabButtonOff.SetActive(false);
                }
                else
                {
                    iter.TabButtonOn.SetActive(false);
                    iter.TabButtonOff.SetActive(true);
                }
            }
        }


        /// <summary>
        /// Reads the ACity component of the stored tile, returning null with a warning before
        /// SetCityTile has run.
        /// </summary>
        public ACity GetCity()
        {
            if (CityTile == null)
            {
                ALogger.LogWarning("City tile is null!");
                return null;
            }

            return CityTile.GetComponent<ACity>();
        }


        public void SetCityTile(AEntityTile cityTile)
        {
            CityTile = cityTile;
            ACity city = CityTile.GetCity(false);

            Button closeButton = CloseButton.GetComponent<Button>();
            closeButton.onClick.RemoveAllListeners();
            closeButton.onClick.AddListener(() => { OnCloseInternal(); });

            RegionInfoPanel.GetComponent<ARegionInfoPanel2>().SetCurrentRegion(cityTile.GetComponent<ACity>(), true);

            ASoundManager.Instance.PlaySoundForEvent(ASoundManager.cFXCapitalViewOpened, 0f);

            // The first opening starts on Workers; later openings keep the last tab used.
            if (TabMode == ACityPanelTabMode.CPTM_Invalid)
            {
                TabMode = ACityPanelTabMode.CPTM_Workers;
            }

            SetTabMode(TabMode);

            // Each tab panel gets the city and this panel, whichever tab is visible.
            WorkerPanel.GetComponent<ACityPanelWorkers>().Setup(city, this);
            BuildPanel.GetComponent<ACityPanelBuild>().Setup(city, this);
            TownsPanel.GetComponent<ACityPanelTowns>().Setup(city, this);

            SetCameraView(cityTile);

            Refresh();
        }

        public bool HasAnyUnmetDemand(string goodsType)
        {
            return WorkerPanel.GetComponent<ACityPanelWorkers>().HasAnyUnmetDemand(goodsType);
        }

        public void OpenCityProductionPickerPanel()
        {
            SetTabMode(ACityPanelTabMode.CPTM_Build);
        }

        public void RefreshProductionPickerPanel()
        {
            // Does nothing unless the Build tab is current.
            if (TabMode != ACityPanelTabMode.CPTM_Build)
            {
                return;
            }

            GameObject panel = GetContentPanel(ACityPanelTabMode.CPTM_Build);
            panel.GetComponent<ACityPanelBuild>().RefreshProductionPickerPanel();
        }


        public void SetCameraView(AEntityTile cityTile)
        {
            // Without an inset camera view the game camera is not moved, and the saved pose fields
            // keep whatever values they already had.
            if (CameraView == null)
            {
                return;
            }

            if (cityTile != null)
            {
                ALocation location = cityTile.CurrentLoc;
                if (location != null)
                {
                    if (CameraView != null)
                    {
                        CameraView.Close();
                    }

                    // The camera's current pose is written into PrevCameraPosition and
                    // PrevCameraRotation before the jump, so OnCloseButtonPressed can put it back.
                    AInputHandler.Instance.TempJumpGameCamera(location.transform.position,
                        out PrevCameraPosition,
                        out PrevCameraRotation,
                        0.5f);

                    CameraView.Setup(AInputHandler.Instance.GameCamera, null, true, false);
                }
                else
                {
                    ALogger.LogWarning("Null location when trying to set City CameraView");
                }
            }
            else
            {
                ALogger.LogWarning("Null city EntityTile when trying to set City CameraView");
            }
        }


        /// <summary>
        /// First the tab is exited and the city frame updated. Then the camera view closes and the
        /// saved camera pose is restored. Finally all panels are refreshed and the city frame is
        /// shown again.
        /// </summary>
        public void OnCloseButtonPressed()
        {
            CloseTabs();

            ACity city = GetCity();
            if (city != null)
            {
                city.UpdateFrame();
            }

            if (CameraView != null)
            {
                CameraView.Close();
            }


            AInputHandler.Instance.RestoreGameCamera(PrevCameraPosition, PrevCameraRotation);

            ASoundManager.Instance.PlaySoundForEvent(ASoundManager.cFXCapitalViewClosed, 0f);

            AUIManager.Instance.RefreshAllPanels(UIRefreshType.cUIRefreshAll);
            city.SetCityFrameVisibility(true);
        }

        /// <summary>
        /// SetTabMode does not refresh content, so Refresh runs after the tab sound plays.
        /// </summary>
        public void OnTabModeButtonClicked(ACityPanelTabMode clickedTabMode)
        {
            SetTabMode(clickedTabMode);
            ASoundManager.Instance.PlayCustomizedSoundEvent(ASoundManager.cFXUICityTabButtonPressed, clickedTabMode.ToString(), 0f, true);
            Refresh();
        }

        public void OnUnlockStateChanged()
        {
            GameObject panel = GetContentPanel(ACityPanelTabMode.CPTM_Build);
            panel.GetComponent<ACityPanelBuild>().OnUnlockStateChanged();
        }


        /// <summary>
        /// Rechecks permission at click time, then asks for confirmation; declining does nothing.
        /// </summary>
        public void OnReleaseAsVassalButtonClicked()
        {
            if (!AGame.Instance.GetVisualizedPlayer().CanReleaseRegions())
            {
                return;
            }

            string questionText = AStringTable.Instance.GetString("UI-Misc-ConfirmReleaseAsVassal");
            AUIHelpers.DialogYorN(questionText, () => {
                OnReleaseAsVassalConfirmed();
            }, null);
        }

        /// <summary>
        /// Issues the release command for the shown city, then closes the panel the same way the
        /// close button does.
        /// </summary>
        public void OnReleaseAsVassalConfirmed()
        {
            ACity rootCity = GetCity();
            ACommandManager.Instance.CommandReleaseRegionAsVassal(rootCity);
            OnCloseInternal();
        }


        /// <summary>
        /// Runs the full close, then sets CityVassalCloseButtonPressed on AUIManager and deselects
        /// the city. It is used by the close button and after a release.
        /// </summary>
        protected void OnCloseInternal()
        {
            OnCloseButtonPressed();

            AUIManager.Instance.CityVassalCloseButtonPressed = true;

            CityTile.GetComponent<ACity>().SetSelected(false);
        }
    }
} // namespace ElveNo
