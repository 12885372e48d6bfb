/*
 * Builds and drives a per-city religion display: a row of religion buttons in a panel, a tinted
 * shading object on each tile location the city holds, and arrows from earlier religious sources.
 * CreateForCity loads the prefabs on first use, instantiates the overlay and calls SetCity.
 * SetCity parents the overlay under the world overlay panel and, when the city has a frame,
 * borrows that frame's panel and runs Refresh. Refresh creates or updates one button per
 * significant religion and can expand the state or largest religion; ToggleReligion tracks a
 * single active button and switches between tile shading and arrows by that button's mode.
 * Prefabs, the color palette and assigned colors are static, so Reset and LoadPrefabs affect the
 * overlays of every city.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ElveNo
{
    public class AReligionOverlay : MonoBehaviour
    {
        /// <summary>
        /// Set only by SetCity. Refresh and the other instance methods dereference City, so SetCity
        /// must run before any of them.
        /// </summary>
        protected ACity City;
        protected ALocation Loc;

        /// <summary>
        /// Normally borrowed from the city frame rather than created here. Cleanup destroys only
        /// the buttons added to it, not the panel itself.
        /// </summary>
        protected GameObject ReligionsPanel = null;

        /// <summary>
        /// Each button is added to this list and to ReligionButtonDict together, keyed by its
        /// religion ID, so later refreshes can update a button in place instead of adding a second
        /// one.
        /// </summary>
        protected List<AReligionButton> ReligionButtons = new List<AReligionButton>();
        /// <summary>
        /// One shading object per tile location, keyed by the location, so two tiles sharing a
        /// location get a single shading.
        /// </summary>
        protected Dictionary<ALocation, GameObject> LocationShadings = new Dictionary<ALocation, GameObject>();
        protected Dictionary<string, AReligionButton> ReligionButtonDict = new Dictionary<string, AReligionButton>();
        /// <summary>
        /// The single selected button. It stays null until the first toggle, and a second toggle of
        /// the same button advances its mode instead of deselecting it.
        /// </summary>
        protected AReligionButton ActiveReligionButton = null;

        /// <summary>
        /// Starts at 1 because palette slot 0 is kept for the no-religion ID in GetReligionColor.
        /// </summary>
        protected static int NextPotentialColorIndex = 1;
        protected static List<Color> PotentialColors = new List<Color>();
        /// <summary>
        /// Static, so a religion keeps the same color in every city's overlay until Reset clears
        /// the table.
        /// </summary>
        protected static Dictionary<string, Color> ReligionColors = new Dictionary<string, Color>();

        [ReadOnly] static protected GameObject ActiveReligionOverlayPrefab = null;
        [ReadOnly] static protected GameObject ActiveReligionsPanelPrefab = null;
        [ReadOnly] static protected GameObject ActiveReligionButtonPrefab = null;
        [ReadOnly] static protected AReligionInfo ReligionInfoAgnostic = null;
        [ReadOnly] static protected AReligionInfo ReligionInfoSecular = null;

        /// <summary>
        /// Handed to every button's AddArrow call in UpdateArrows.
        /// </summary>
        public Material ArrowMaterial;

        // Declare path variables within Resources folder and instantiate from there.
        static protected string cReligionOverlayPrefabPath = "UI/Overlays/CityReligionOverlay3D";
        static protected string cReligionsPanelPrefabPath = "UI/Overlays/ReligionsPanel";
        static protected string cReligionButtonPrefabPath = "UI/Overlays/ReligionButton";
        static protected string cLocReligionOverlayPrefabPath = "UI/Overlays/LocReligionOverlay";
        [ReadOnly] static protected GameObject ActiveLocReligionOverlayPrefab = null;

        /// <summary>
        /// Clears the assigned colors and restarts the cycle at slot 1 but keeps the palette.
        /// Colors are then handed out again in the order religions are next requested.
        /// </summary>
        public static void Reset()
        {
            NextPotentialColorIndex = 1;
            ReligionColors.Clear();
        }

        /// <summary>
        /// Returns null when the overlay prefab cannot be loaded. While it stays null, each call
        /// retries LoadPrefabs.
        /// </summary>
        public static AReligionOverlay CreateForCity(ACity city)
        {
            if (ActiveReligionOverlayPrefab == null)
            {
                AReligionOverlay.LoadPrefabs();
            }
            if (ActiveReligionOverlayPrefab != null)
            {
                GameObject overlayObj = Instantiate(ActiveReligionOverlayPrefab);
                if (overlayObj != null)
                {
                    // The prefab must carry an AReligionOverlay component; SetCity then places the
                    // overlay and fills it.
                    AReligionOverlay overlay = overlayObj.GetComponent<AReligionOverlay>();
                    overlay.SetCity(city);
                    return overlay;
                }
            }
            return null;
        }

        /// <summary>
        /// Each missing prefab only logs a warning, and loading carries on with the rest. The
        /// palette and the two fallback infos are rebuilt here, so this must run before
        /// GetReligionColor is used.
        /// </summary>
        public static void LoadPrefabs()
        {
            ActiveReligionOverlayPrefab = Resources.Load(cReligionOverlayPrefabPath) as GameObject;
            if (ActiveReligionOverlayPrefab == null)
            {
                ALogger.LogWarning("Unable to load the ReligionOverlay prefab at " + cReligionOverlayPrefabPath);
            }
            ActiveReligionsPanelPrefab = Resources.Load(cReligionsPanelPrefabPath) as GameObject;
            if (ActiveReligionsPanelPrefab == null)
            {
                ALogger.LogWarning("Unable to load the ReligionsPanel prefab at " + cReligionsPanelPrefabPath);
            }
            ActiveReligionButtonPrefab = Resources.Load(cReligionButtonPrefabPath) as GameObject;
            if (ActiveReligionButtonPrefab == null)
            {
                ALogger.LogWarning("Unable to load the ReligionButton prefab at " + cReligionButtonPrefabPath);
            }
            ActiveLocReligionOverlayPrefab = Resources.Load(cLocReligionOverlayPrefabPath) as GameObject;
            if (ActiveLocReligionOverlayPrefab == null)
            {
                ALogger.LogWarning("Unable to load the LocReligionOverlay prefab at " + cLocReligionOverlayPrefabPath);
            }

            AReligionButton.LoadPrefabs();

            // Cleared first so repeated loads do not append the palette twice. A string that fails
            // to parse is skipped, which moves every later color down one slot.
            PotentialColors.Clear();
            List<string> potentialColorStrings = new List<string>()
            {
                "#444444",
                "#5368fc",
                "#fcc953",
                "#53fcbe",
                "#fc53aa",
                "#d2fc53",
                "#53fcee",
                "#fc536c"
            };
            foreach (string colorString in potentialColorStrings)
            {
                Color clr;
                if (ColorUtility.TryParseHtmlString(colorString, out clr))
                {
                    PotentialColors.Add(clr);
                }
            }
            // Claims colors for the two non-religion IDs before any real religion can. Example on
            // an empty table: the no-religion ID takes slot 0, secular takes slot 1, and the next
            // index becomes 2.
            GetReligionColor(ACity.cReligionNone);
            GetReligionColor(ACity.cReligionSecular);

            // Fallback infos for IDs that GetReligionInfo cannot resolve. Each is created once and
            // reused by every overlay.
            if (ReligionInfoAgnostic == null)
            {
                ReligionInfoAgnostic = new AReligionInfo();
                ReligionInfoAgnostic.DisplayName = AStringTable.Instance.GetString("UI-Religion-None");
                ReligionInfoAgnostic.ID = ACity.cReligionNone;
            }
            if (ReligionInfoSecular == null)
            {
                ReligionInfoSecular = new AReligionInfo();
                ReligionInfoSecular.DisplayName = AStringTable.Instance.GetString("UI-Religion-Secular");
                ReligionInfoSecular.ID = ACity.cReligionSecular;
            }
        }

        public void OnDestroy()
        {
            Cleanup();
        }

        /// <summary>
        /// Requires a non-null city that has a location. Without a city frame the panel stays null
        /// and Refresh is not run here.
        /// </summary>
        public void SetCity(ACity city)
        {
            City = city;
            Loc = city.GetLocation();

            // The false argument drops the world position while reparenting; the next line then
            // places the overlay on the city's location.
            transform.SetParent(AUIManager.Instance.WorldOverlayPanel.transform, false);
            transform.position = Loc.transform.position;

            ACityFrame cityFrame = City.GetCityFrame();
            if (cityFrame != null)
            {
                ReligionsPanel = cityFrame.ReligionsPanel;
                Refresh(true);
            }
        }

        /// <summary>
        /// With no religion in the city, only the panel is hidden, and existing buttons and
        /// shadings are left as they are. The flag lets UpdateReligionOverlays auto-expand a key
        /// religion.
        /// </summary>
        public void Refresh(bool showKeyReligion)
        {
            if (City.HasAnyReligion())
            {
                UpdateReligionOverlays(showKeyReligion);
                if (ActiveReligionButton != null)
                {
                    // Reapplies the active button's mode so the tile tint alpha follows the
                    // updated population share.
                    UpdateDisplayToMatchReligionButtonMode(ActiveReligionButton);
                }
            }
            else if (ReligionsPanel != null)
            {
                ReligionsPanel.SetActive(false);
            }
        }

        /// <summary>
        /// Runs from religious population through per-religion data to buttons, then arrows, and
        /// finally optional auto-expansion.
        /// </summary>
        protected void UpdateReligionOverlays(bool showKeyReligion)
        {
            // Shadings are built only on the first update; later calls reuse the same set.
            if (LocationShadings.Count == 0)
            {
                CreateLocationOverlays();
            }

            if (ReligionsPanel != null)
            {
                ReligionsPanel.SetActive(true);

                string curStateReligion = City.GetPlayer().GetReligion();

                string topReligion = null;
                float topPct = 0f;
                // The two calls differ only in the third flag, and their difference becomes
                // PctChangePerTurn.
                Dictionary<string, float> curRels = City.GetReligions(true, true, false);
                Dictionary<string, float> prevRels = City.GetReligions(true, true, true);
                Dictionary<string, int> curRelPops = City.GetReligiousPopulation();
                if (curRelPops != null)
                {
                    foreach (string key in curRelPops.Keys)
                    {
                        AReligionInfo relInfo;
                        AGame.Instance.GetReligionInfo(key, out relInfo);
                        // An unresolved ID falls back to the secular info when it is the secular
                        // ID and to the agnostic info otherwise.
                        if (relInfo == null)
                        {
                            if (key == ACity.cReligionSecular)
                            {
                                relInfo = ReligionInfoSecular;
                            }
                            else
                            {
                                relInfo = ReligionInfoAgnostic;
                            }
                        }

                        int followers = curRelPops[key];
                        float pctCompat;
                        // A religion that has population but no entry in curRels gets no button
                        // and cannot become the top religion.
                        if (curRels != null && curRels.TryGetValue(key, out pctCompat))
                        {
                            // Example: 0 followers at 0.005 is skipped, while 0 followers at 0.02,
                            // or any followers at all, is kept.
                            if (followers == 0 && pctCompat < 0.01f)
                            {
                                // Skip insignificant religions.
                                continue;
                            }
                            float faithPerTurn = City.GetFaithFromPopulation(key, followers);

                            // With no previous value, the change is the whole current share; for
                            // example, a new religion at 0.1 reports +0.1.
                            float radiusInfluenceChange = pctCompat;
                            float prevPct;
                            if (prevRels != null && prevRels.TryGetValue(key, out prevPct))
                            {
                                radiusInfluenceChange = pctCompat - prevPct;
                            }

                            // Unrest is always 0 here.
                            float unrest = 0f;

                            AReligionOverlayButtonData dot = default(AReligionOverlayButtonData);

                            dot.City = this.City;
                            dot.Info = relInfo;
                            dot.Followers = followers;
                            dot.PctOfPopulation = pctCompat;
                            dot.PctChangePerTurn = radiusInfluenceChange;
                            dot.FaithPerTurn = faithPerTurn;
                            dot.UnrestPerTurn = unrest;
                            dot.BaseColor = GetReligionColor(key);
                            dot.CityName = City.GetDisplayName();

                            AReligionButton button;
                            // A new religion gets a button created. A known one has its data
                            // replaced in place, which keeps its selection and mode.
                            if (!ReligionButtonDict.TryGetValue(key, out button))
                            {
                                button = AddNewReligionToPanel(dot);
                            } else {
                                button.UpdateCityReligionVisData(dot);
                            }

                            // The comparison is strict, so the first religion seen wins a tie.
                            // Because topPct starts at 0, a religion at 0 can never become the top
                            // religion.
                            if (pctCompat > topPct)
                            {
                                topPct = pctCompat;
                                topReligion = key;
                            }
                        }
                    }
                    // Runs after the loop so every source religion already has its button when its
                    // arrow is added.
                    UpdateArrows();
                }

                // The state religion comes first. ToggleReligion(string) returns true only when a
                // matching button exists, so the largest religion is used only when that fails. If
                // the chosen button is already active, toggling advances its mode instead.
                if (showKeyReligion && ReligionButtons.Count > 0)
                {
                    bool delayedExpansion = false;
                    if (!string.IsNullOrEmpty(curStateReligion) && ACity.IsReligionReal(curStateReligion))
                    {
                        // Expand the state religion by default.
                        delayedExpansion = ToggleReligion(curStateReligion);
                    }
                    if (!delayedExpansion && !string.IsNullOrEmpty(topReligion) && ACity.IsReligionReal(topReligion))
                    {
                        // Expand the largest religion if none expanded yet.
                        ToggleReligion(topReligion);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Returns null and logs when there is no panel. The button is keyed by cityData.Info.ID,
        /// and Dictionary.Add throws on a duplicate, so callers check ReligionButtonDict first.
        /// </summary>
        public AReligionButton AddNewReligionToPanel(AReligionOverlayButtonData cityData)
        {
            AReligionButton button = null;

            if (ReligionsPanel != null)
            {
                GameObject buttonObj = GameObject.Instantiate(ActiveReligionButtonPrefab, ReligionsPanel.transform);
                button = buttonObj.GetComponent<AReligionButton>();
                if (button != null)
                {
                    button.SetReligion(cityData);
                    button.SetReligionButtonDelegate(ToggleReligion);

                    ReligionButtons.Add(button);
                    ReligionButtonDict.Add(cityData.Info.ID, button);
                }
            }
            else
            {
                ALogger.LogWarning("City " + City.GetDisplayName() + " does not have a ReligionsPanel");
            }
            return button;
        }

        /// <summary>
        /// Each shading's world overlay is detached from its location before the object is
        /// destroyed. Buttons are destroyed only while a panel is set.
        /// </summary>
        protected void Cleanup()
        {
            if (LocationShadings.Count > 0)
            {
                foreach (GameObject shading in LocationShadings.Values)
                {
                    if (shading != null)
                    {
                        AWorldOverlay overlay = shading.GetComponent<AWorldOverlay>();
                        if (overlay != null)
                        {
                            ALocation loc = overlay.GetLocation();
                            if (loc != null)
                            {
                                loc.RemoveUIOverlay(overlay);
                            }
                        }
                        Destroy(shading);
                    }
                }
                LocationShadings.Clear();
            }

            if (ReligionsPanel != null)
            {
                foreach (AReligionButton button in ReligionButtons)
                {
                    Destroy(button.gameObject);
                }
                ReligionButtons.Clear();
            }
        }

        /// <summary>
        /// Creates a standalone panel anchored to the city's location, but only when none is
        /// already set.
        /// </summary>
        protected void CreateReligionsPanel()
        {
            if (ReligionsPanel == null)
            {
                ReligionsPanel = Instantiate(ActiveReligionsPanelPrefab, AUIManager.Instance.WorldOverlayPanel.transform);
                AWorldOverlay overlay = ReligionsPanel.GetComponent<AWorldOverlay>();
                if (overlay != null)
                {
                    overlay.SetWorldAnchor(Loc);
                }
            }
        }

        /// <summary>
        /// Assigns colors lazily and caches them. The no-religion ID gets slot 0, and every other
        /// ID takes the next slot, wrapping back to 1 past the end. Example with 8 parsed colors
        /// after LoadPrefabs: real religions take slots 2 to 7, and the seventh real religion wraps
        /// to slot 1, sharing secular's color.
        /// </summary>
        public static Color GetReligionColor(string religionID)
        {
            Color col = Color.white;
            if (!ReligionColors.TryGetValue(religionID, out col))
            {
                if (religionID.Equals(ACity.cReligionNone))
                {
                    // No religion gets the gray.
                    col = PotentialColors[0];
                    ReligionColors.Add(religionID, col);
                }
                else
                {
                    if (NextPotentialColorIndex >= PotentialColors.Count)
                    {
                        NextPotentialColorIndex = 1;
                    }
                    if (NextPotentialColorIndex < PotentialColors.Count)
                    {
                        col = PotentialColors[NextPotentialColorIndex];
                        ReligionColors.Add(religionID, col);
                        ++NextPotentialColorIndex;
                    }
                }
            }
            return col;
        }

        /// <summary>
        /// Every shading gets the same tint, with alpha set to 0.75 times the share. For example, a
        /// share of 0.4 gives an alpha of 0.3.
        /// </summary>
        public void ShowReligionOnTiles(AReligionInfo religionInfo, float pctOfPopulation)
        {
            Color col = GetReligionColor(religionInfo.ID);

            foreach (GameObject shading in LocationShadings.Values)
            {

                AWorldOverlay overlay = shading.GetComponent<AWorldOverlay>();
                if (overlay != null)
                {
                    overlay.SetIsEnabled(true);
                }
                else
                {
                    shading.SetActive(true);
                }

                // A shading without a child named HexSprite is enabled but keeps its untinted
                // color.
                Transform tileTrans = shading.transform.Find("HexSprite");
                if (tileTrans != null)
                {
                    SpriteRenderer rend = tileTrans.GetComponent<SpriteRenderer>();
                    if (rend != null)
                    {
                        rend.color = new Color(col.r, col.g, col.b, 0.75f * pctOfPopulation);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the enabling in ShowReligionOnTiles: it disables the world overlay when one is
        /// present and deactivates the object otherwise.
        /// </summary>
        public void HideReligionOnTiles()
        {
            foreach (GameObject shading in LocationShadings.Values)
            {
                AWorldOverlay overlay = shading.GetComponent<AWorldOverlay>();
                if (overlay != null)
                {
                    overlay.SetIsEnabled(false);
                }
                else
                {
                    shading.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Returns true only when the ID resolves to an info and a button with that ID exists,
        /// which tells the caller a toggle happened. An unresolved ID only logs a warning.
        /// </summary>
        public bool ToggleReligion(string religionName)
        {
            AReligionInfo relInfo;
            bool delayToggle = false;

            if (AGame.Instance.GetReligionInfo(religionName, out relInfo))
            {
                foreach (AReligionButton button in ReligionButtons)
                {
                    if (button.ReligionInfo.ID == relInfo.ID)
                    {
                        ToggleReligion(button);
                        delayToggle = true;
                        break;
                    }
                }
            }
            else
            {
                ALogger.LogWarning("No such religion " + religionName);
            }

            return delayToggle;
        }

        /// <summary>
        /// Clicking a different button deselects the previous one and clears its tile shading if it
        /// was in tile mode, then selects the new one.
        /// </summary>
        public void ToggleReligion(AReligionButton fromButton)
        {
            if (fromButton == ActiveReligionButton)
            {
                // Toggle mode by clicking button twice.
                ActiveReligionButton.AdvanceButtonMode();
                UpdateDisplayToMatchReligionButtonMode(ActiveReligionButton);
                return;
            }

            if (ActiveReligionButton != null)
            {
                ActiveReligionButton.SetSelected(false);
                if (ActiveReligionButton.ButtonMode == AReligionButton.EReligionButtonMode.CityLandscapeAndTilePopups)
                {
                    HideReligionOnTiles();
                }
            }

            ActiveReligionButton = fromButton;
            ActiveReligionButton.SetSelected(true);

            UpdateDisplayToMatchReligionButtonMode(ActiveReligionButton);
        }

        /// <summary>
        /// The argument is only null-checked; the mode and data are read from ActiveReligionButton,
        /// so callers pass the active button. Any mode other than tile mode hides the shading and
        /// rebuilds the arrows.
        /// </summary>
        public void UpdateDisplayToMatchReligionButtonMode(AReligionButton button)
        {
            if (button != null)
            {
                if (ActiveReligionButton.ButtonMode == AReligionButton.EReligionButtonMode.CityLandscapeAndTilePopups)
                {
                    ShowReligionOnTiles(ActiveReligionButton.ReligionInfo, ActiveReligionButton.PercentOfPopulation);
                }
                else
                {
                    HideReligionOnTiles();
                    UpdateArrows();
                }
            }
            else
            {
                ALogger.LogWarning("AReligionOverlay was not passed a valid AReligionButton");
            }
        }

        /// <summary>
        /// Each shading is parented under its location, turned 90 degrees about z and left disabled
        /// until a religion is shown. Tiles with no location, or whose location already has a
        /// shading, are skipped.
        /// </summary>
        protected void CreateLocationOverlays()
        {
            if (City != null)
            {
                List<AEntityTile> tiles = City.GetAllTiles();

                foreach (AEntityTile tileEntity in tiles)
                {
                    ALocation loc = tileEntity.CurrentLoc;
                    GameObject test = null;
                    if (loc != null && !LocationShadings.TryGetValue(loc, out test))
                    {
                        test = GameObject.Instantiate(ActiveLocReligionOverlayPrefab, loc.transform);
                        test.transform.position = loc.transform.position;
                        test.transform.localRotation = Quaternion.Euler(0, 0, 90);

                        AWorldOverlay overlay = test.GetComponent<AWorldOverlay>();
                        if (overlay != null)
                        {
                            overlay.SetWorldAnchor(loc);
                            overlay.SetIsEnabled(false);
                        }
                        LocationShadings.Add(loc, test);
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when earlier sources exist. It then destroys the arrows on every button and
        /// adds one arrow per source whose religion has a button, each aimed at the city's world
        /// position. With an empty source list, the existing arrows stay.
        /// </summary>
        protected void UpdateArrows()
        {
            ATileCoord cityCoord = City.GetTileCoord();
            Vector3 targetLoc = AMapController.Instance.GetWorldPos(cityCoord, true);
            
            List<AReligionSource> allPrevSources = City.GetPrevReligiousSourcesVisData();
            if (allPrevSources.Count > 0)
            {
                foreach(AReligionButton button in ReligionButtons)
                {
                    if (button != null)
                    {
                        button.DestroyArrows();
                    }
                }

                foreach(AReligionSource source in allPrevSources)
                {
                    AReligionButton button;
                    if (ReligionButtonDict.TryGetValue(source.ReligionID, out button))
                    {
                        button.AddArrow(source, ArrowMaterial, targetLoc);
                    }
                }
            }
        }
    }
}
