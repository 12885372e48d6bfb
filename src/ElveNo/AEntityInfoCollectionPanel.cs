/*
 * Builds a grid of selectable entity buttons inside CollectionPanel for the current city, with
 * divider rows between groups. Callers load the entries with SetCollectionContents, register age
 * or type membership lists, and set the region and selection callback. They then call
 * Display(true), which runs Refresh. Refresh destroys the previous buttons and walks Collection in
 * order. It filters each entry by age or by the ToggleFilters dictionary, then asks
 * AddSelectionButton for either a clickable module button or a disabled completed one. Clicks go
 * through OnSelectionButtonPressed to the callback, and the filter setters call Refresh again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ElveNo
{
    public class AEntityInfoCollectionPanel : MonoBehaviour
    {
        #region Public/Protected Variables and Constants

        /// <summary>
        /// When true, pressing a button charges the entity's cost to the visualized player before
        /// the callback runs. Either this or ShowCosts makes buttons show cost and turns to build.
        /// </summary>
        public bool EnforceCosts = false;
        public bool ShowCosts = false;
        public GameObject CollectionPanel = null;
        /// <summary>
        /// Refresh resets this to PF_None on every pass, so a value stored by SetCurrentFilterType
        /// lasts only until the rebuild it triggers.
        /// </summary>
        public ProductionFilter FilterTypeValue = ProductionFilter.PF_None;
        /// <summary>
        /// Stays null until SetupFilterInfo fills it. While null, non-age filtering keeps every
        /// entry and locked entries are hidden.
        /// </summary>
        protected Dictionary<ProductionFilter, bool> ToggleFilters = null;

        // Convenience pointer to the region that is bringing up this menu
        public ACity CurrentRegion = null;
        protected EntityInfoCollectionSelectedDelegate SelectionCallback = null;


        public Sprite CompletedSprite = null;
        public Sprite InProgressSprite = null;
        public GameObject DividerPrefab = null;
        public float DividerOffset = 0f;
        /// <summary>
        /// Entity ID whose button gets a progress bar and possibly a rush button;
        /// AddSelectionButton compares it with each entity's ID.
        /// </summary>
        public string InProgressEntityID = "";

        /// <summary>
        /// When true, Refresh filters by age and ignores the type toggles entirely; a
        /// FilterAgeValue of -1 then turns filtering off.
        /// </summary>
        public bool UseFilterByAge = false;
        // when using filter by age, filtering isn't toggleable right now
        public int FilterAgeValue = -1;

        protected List<AEntityInfoCollectionEntry> Collection = new List<AEntityInfoCollectionEntry>();
        /// <summary>
        /// Maps an age index to the entity IDs listed under it; filled by SetCollectionFilterByAge.
        /// </summary>
        protected Dictionary<int, List<string>> CollectionFilterByAge = new Dictionary<int, List<string>>();
        /// <summary>
        /// Maps a production type to the entity IDs listed under it; filled by
        /// SetCollectionFilterByType and read by the toggle loop in Refresh.
        /// </summary>
        protected Dictionary<ProductionFilter, List<string>> CollectionFilterByType = new Dictionary<ProductionFilter, List<string>>();
        /// <summary>
        /// Holds every divider and button that Refresh created, so the next Refresh can destroy
        /// them.
        /// </summary>
        protected List<GameObject> SelectionButtons = new List<GameObject>();

        // layout helper
        public AUILayoutHelper LayoutHelper = new AUILayoutHelper();

        #endregion

        #region Initialization

        /// <summary>
        /// Replaces the shown entries. Order matters because Refresh places buttons and dividers in
        /// this order, and nothing is redrawn until Refresh runs.
        /// </summary>
        public void SetCollectionContents(List<AEntityInfoCollectionEntry> entityInfoIDs)
        {
            Collection.Clear();
            Collection.AddRange(entityInfoIDs);
        }

        /// <summary>
        /// Appends the ID to this age's list, creating the list on first use. Calling it again
        /// stores the ID again, which does not change membership tests.
        /// </summary>
        public void SetCollectionFilterByAge(string entityID, int filterIndex)
        {
            if (!CollectionFilterByAge.ContainsKey(filterIndex))
            {
                List<string> tmpList = new List<string>();

                CollectionFilterByAge.Add(filterIndex, tmpList);
            }
            CollectionFilterByAge[filterIndex].Add(entityID);
        }

        /// <summary>
        /// Works like the age version but is keyed by production type, so an entity can be listed
        /// under several types.
        /// </summary>
        public void SetCollectionFilterByType(string entityID, ProductionFilter filterType)
        {
            if (!CollectionFilterByType.ContainsKey(filterType))
            {
                List<string> tmpList = new List<string>();

                CollectionFilterByType.Add(filterType, tmpList);
            }
            CollectionFilterByType[filterType].Add(entityID);
        }

        public void SetSelectionCallback(EntityInfoCollectionSelectedDelegate selectionCallback)
        {
            SelectionCallback = selectionCallback;
        }

        public void SetRegion(ACity r)
        {
            CurrentRegion = r;
        }

        #endregion

        #region Display/Refresh

        // Show/hide panel
        public void Display(bool v)
        {
            if (v)
            {
                gameObject.SetActive(true);
                // Every show rebuilds the buttons from the current filters and region.
                Refresh();
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        // Update our display of available entity infos
        public void Refresh()
        {
            // Cleanup old
            foreach (GameObject b in SelectionButtons)
            {
                // Buttons are destroyed rather than reused, so every refresh rebuilds all of them
                // from scratch.
                UnityEngine.Object.Destroy(b);
            }
            SelectionButtons.Clear();

            // Is Open only if we have a region
            if (CurrentRegion == null)
            {
                // Returning here leaves the panel empty and its height as the last refresh set it.
                return;
            }

            // Loop and see options
            int runningCount = 0;
            // AddedItems tracks whether a button was placed since the last divider, so dividers
            // never lead the list or stack back to back.
            bool AddedItems = false;
            GameObject lastDivider = null;


            // Each divider adds DividerOffset to this value, and the reset keeps offsets from
            // piling up across refreshes.
            LayoutHelper.TransitoryOffsetY = 0f;
            float totalHeight = 0f;

            // In case we end up with empty dividers
            List<GameObject> dividers = new List<GameObject>();
            // Because of this reset, only dividers whose FakeUpgradeFilterType is PF_None pass the
            // check below. Non-age filtering then goes through the ToggleFilters loop.
            FilterTypeValue = ProductionFilter.PF_None;

            foreach (var entInfoObj in Collection)
            {
                // Divider entries never become buttons; they only take grid slots when a button
                // came before them.
                if (entInfoObj.Divider)
                {
                    if ((entInfoObj.FakeUpgradeFilterType == ProductionFilter.PF_None)
                        || (entInfoObj.FakeUpgradeFilterType == FilterTypeValue))
                    {
                        // In a two-wide grid the divider takes a whole row. An odd count means the
                        // right column is next, so that slot is skipped first, and the right slot
                        // after the divider is skipped too. Example: buttons at slots 0 to 2 leave
                        // a count of 3. It is bumped to 4 for the divider, then 5 is bumped to 6
                        // for the next button.
                        if (AddedItems)
                        {
                            // Left button
                            if ((LayoutHelper.GridWidth == 2) && (runningCount % 2 == 1))
                            {
                                runningCount++;
                            }

                            LayoutHelper.TransitoryOffsetY += DividerOffset;

                            // This X shift is set only while AddDivider lays out the divider and
                            // is cleared right after, so buttons keep the normal X position.
                            LayoutHelper.TransitoryOffsetX = -1f * LayoutHelper.OffsetX;

                            // Empty text makes AddDivider hide the divider's label.
                            var useText = "";

                            var divider = AddDivider(runningCount, useText);
                            dividers.Add(divider);

                            LayoutHelper.TransitoryOffsetX = 0f;

                            SelectionButtons.Add(divider);

                            // Kept until a later button is placed; if none follows, it is removed
                            // after the loop.
                            lastDivider = divider;

                            AddedItems = false;
                            runningCount++;

                            // RightButton
                            if ((LayoutHelper.GridWidth == 2) && (runningCount % 2 == 1))
                            {
                                runningCount++;
                            }
                        }
                    }
                    continue;
                }

                // Filtered out?
                var addInfo = true;
                // Age filter: when FilterAgeValue is not -1, an entry stays only if its ID is
                // listed under that age. An age with no list hides everything.
                if (UseFilterByAge)
                {
                    if (FilterAgeValue != -1)
                    {
                        if (!CollectionFilterByAge.ContainsKey(FilterAgeValue))
                        {
                            addInfo = false;
                        }
                        else
                        {
                            if (!(CollectionFilterByAge[FilterAgeValue].Contains(entInfoObj.EntityInfo.ID)))
                            {
                                addInfo = false;
                            }
                        }
                    }
                }
                else
                {
                    // Multiple selections case
                    if (FilterTypeValue != ProductionFilter.PF_None)
                    {
                        if (!CollectionFilterByType.ContainsKey(FilterTypeValue))
                        {
                            addInfo = false;
                        }
                        else
                        {
                            if (!(CollectionFilterByType[FilterTypeValue].Contains(entInfoObj.EntityInfo.ID)))
                            {
                                addInfo = false;
                            }
                        }
                    }
                    else
                    {
                        // Toggle filter: an entry stays when any enabled type lists its ID. With
                        // the defaults from SetupFilterInfo, an ID listed only under
                        // PF_RegionLevel is dropped and one under PF_Buildings is kept.
                        if (ToggleFilters != null)
                        {
                            // Default to not add - may bring it back
                            addInfo = false;

                            System.Collections.Generic.IEnumerator<ProductionFilter> keyEnumerator = ToggleFilters.Keys.GetEnumerator();
                            while (keyEnumerator.MoveNext())
                            {
                                if (ToggleFilters[keyEnumerator.Current])
                                {
                                    // Filter toggle active?
                                    if (CollectionFilterByType.ContainsKey(keyEnumerator.Current))
                                    {
                                        // Test this key/entity
                                        if (CollectionFilterByType[keyEnumerator.Current].Contains(entInfoObj.EntityInfo.ID))
                                        {
                                            // Use it
                                            addInfo = true;
                                            break;
                                        }
                                    }
                                }
                            }

                        }
                    }
                }

                // Got the go-ahead
                if (addInfo)
                {
                    // Only buildings show an existing count
                    var properCount = entInfoObj.Count;
                    // Non-buildings get a count of 0, so they always take the selectable path in
                    // AddSelectionButton. A building with a count above 0 gets the disabled
                    // completed button instead.
                    var thingie = AEntityInfoManager.Instance.Get(entInfoObj.EntityInfo.ID);
                    if (!thingie.HasTag(ACity.cTagBuilding))
                    {
                        properCount = 0;
                    }

                    var button = AddSelectionButton(entInfoObj.EntityInfo.ID, runningCount, properCount);

                    // Might be null if it did the hide filters
                    if (button != null)
                    {
                        // A null result means the entry was hidden as locked, so it takes no slot
                        // and does not clear lastDivider.
                        SelectionButtons.Add(button);
                        runningCount++;
                        AddedItems = true;

                        lastDivider = null;
                    }

                }
            }

            // Removed an empty last divider
            if (lastDivider != null)
            {
                // The trailing divider's slots still count in runningCount, so the height computed
                // below includes them.
                SelectionButtons.Remove(lastDivider);
                UnityEngine.Object.Destroy(lastDivider);
            }

            // Make all dividers top sort
            foreach (var div in dividers)
            {
                // Moving dividers to the end of the sibling order makes Unity UI draw them after
                // the buttons, and so on top of them.
                div.transform.SetAsLastSibling();
            }

            // Fix the size
            totalHeight = LayoutHelper.GetTotalHeight(runningCount);

            // Only the height changes. It comes from the slot count, including slots skipped for
            // divider rows.
            var oldSize = CollectionPanel.GetComponent<RectTransform>().sizeDelta;
            CollectionPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(oldSize.x, totalHeight);
        }

        // A "divider" in the list just sits over a button to make it so you can't select that button
        // This is basically the only way I can figure out how to pull it off to not modify half the UI
        protected GameObject AddDivider(int buttonIndex, string textVal)
        {
            // The divider is placed at buttonIndex like a button, and LayoutHelper is passed with
            // the offsets Refresh set for it.
            var makeButton = AUIHelpers.CreateUIPrefabFromObj(DividerPrefab, CollectionPanel, buttonIndex, LayoutHelper, "");
            // The prefab must have a child named DividerText.
            var textBox = makeButton.transform.Find("DividerText").gameObject;

            if (string.IsNullOrEmpty(textVal))
            {
                textBox.SetActive(false);
                return makeButton;
            }

            textBox.SetActive(true);
            var textEl = textBox.GetComponent<TextMeshProUGUI>();
            textEl.text = textVal;

            return makeButton;
        }


        // Responsible for the creation of the visual of a selection button
        protected GameObject AddSelectionButton(string infoID, int buttonIndex, int existingCount)
        {
            // Get info from ENTITY
            var ei = AEntityInfoManager.Instance.Get(infoID);

            Sprite sprImage = null;
            Color vecColor = new Color(1f, 1f, 1f);

            // Filled in by the display details below
            string modName = ei.ID;
            string modText = "";

            APlayer useP = AGame.Instance.GetVisualizedPlayer();
            ACanBuildResult canBuildEntityResult;

            // Fills in the icon, color, name, text and build check for this region and the
            // visualized player, replacing the defaults set above.
            ei.GetDisplayDetails(CurrentRegion, useP, out sprImage, out vecColor, out modName, out modText, out canBuildEntityResult);



            // HIDE REGION LEVEL AND TECH LOCKED?
            if (existingCount == 0)
            {
                if ((canBuildEntityResult == ACanBuildResult.CBR_Locked)
                    || (canBuildEntityResult == ACanBuildResult.CBR_LockedAndRegionLevel))
                {
                    // Should we hide it?
                    if ((ToggleFilters == null) || !ToggleFilters[ProductionFilter.PF_TechLocks])
                    {
                        return null;
                    }
                }

                if ((canBuildEntityResult == ACanBuildResult.CBR_RegionLevel)
                    || (canBuildEntityResult == ACanBuildResult.CBR_LockedAndRegionLevel))
                {
                    // Should we hide it?
                    if ((ToggleFilters == null) || !ToggleFilters[ProductionFilter.PF_RegionLevel])
                    {
                        return null;
                    }
                }
            }


            // Add button to show it
            GameObject button = null;
            if (existingCount == 0)
            {
                // Selectable button: pressing it calls OnSelectionButtonPressed with this ID.
                button = AUIHelpers.CreateButton(CollectionPanel,
                                                "UI/ModuleButton",
                                                buttonIndex,
                                                0,
                                                LayoutHelper,
                                                CanPlayResult.CPR_CanPlay, () =>
                                                {
                                                    OnSelectionButtonPressed(infoID);
                                                }, sprImage, modText, modName);

                var modButton = button.GetComponent<AModuleButton>();
                modButton.ModuleID = infoID;
                modButton.InfopediaContentCode = ei.GetInfopediaContentCode();

                // Check to see if this button needs extra info
                if (EnforceCosts || ShowCosts)
                {
                    // Cost display needs a construction cost for this player. Progress starts at
                    // 0, and the turn count comes from the region.
                    if (ei.HasConstructionCost(useP))
                    {
                        modButton.ShowCost = true;
                        modButton.Progress = 0f;

                        modButton.TurnsRemaining =  CurrentRegion.GetTurnsToBuild(ei);
                    }
                }

                // Locked?
                if ((canBuildEntityResult == ACanBuildResult.CBR_Locked)
                    || (canBuildEntityResult == ACanBuildResult.CBR_RegionLevel)
                    || (canBuildEntityResult == ACanBuildResult.CBR_LockedAndRegionLevel))
                {
                    // Faded Out
                    modButton.SetLocked(true);
                }

                // Change color
                modButton.Icon.GetComponent<Image>().color = vecColor;

                // What to show on the main bar?
                modButton.NameText.GetComponent<TextMeshProUGUI>().text = ei.GetDisplayName(useP);
                modButton.SourceImageName = ei.GetSourceOverlayImageName();
                modButton.SourceTooltipText = ei.GetSourceOverlayTooltipText();

                // "Top" is in --TOP-- progress queue ?
                if (InProgressEntityID == ei.ID)
                {
                    // Progress is read from the region's primary production queue and also feeds
                    // the rush cost below.
                    modButton.ShowProgress = true;
                    modButton.Progress = CurrentRegion.PrimaryProductionQueue.GetProgress(ei);

                    // Setup Rush Elements
                    var rushLocation = ""; // way for game logic to give UI info on missing faith, but including numeric part
                    // City projects never get a rush button; other entities get one only if the
                    // player can rush production.
                    if (!ei.HasTag(ACity.cTagCityProject)
                        && (useP.CanRush(PlayerRushType.PRT_Production, out rushLocation)))
                    {
                        modButton.ShowRushButton = true;

                        string cost_resource;
                        float cost_value;
                        useP.GetRushCost(ei, modButton.Progress, CurrentRegion, out cost_resource, out cost_value);
                        modButton.RushCostResource = cost_resource;
                        modButton.RushCost = cost_value;

                        // Callback
                        modButton.OnRushButtonDelegate = OnRushButtonPressed;

                        // Can we afford this?
                        var resourceCheck = new AResourceEntry(cost_resource, cost_value);
                        // The rush button stays when the player cannot pay; only its cost text
                        // turns red.
                        if (!useP.CanPay(resourceCheck, false))
                        {
                            modButton.RushTextColor = Color.red;
                        }
                    }
                }

                // Show it...
                modButton.Refresh();
            }
            else
            {
                // Build/show it
                modText = "BAD_TEXT_BUILT";
                // Built entries get an empty callback and a disabled Button component, so they
                // only display a completed marker.
                button = AUIHelpers.CreateButton(CollectionPanel,
                                                    "UI/ModuleButton",
                                                    buttonIndex,
                                                    0,
                                                    LayoutHelper,
                                                    CanPlayResult.CPR_CanPlay, () =>
                                                    {
                                                    }, sprImage, modText, modName);

                // Turn off interaction
                button.GetComponent<Button>().enabled = false;

                var modButton = button.GetComponent<AModuleButton>();
                modButton.ModuleID = infoID;
                modButton.InfopediaContentCode = ei.GetInfopediaContentCode();

                modButton.NameText.GetComponent<TextMeshProUGUI>().text = ei.GetDisplayName(useP);

                // Change image in the corner
                modButton.ShowCompleted();


                // Show it...
                modButton.Refresh();

            }

            // Done - send it back
            return button;
        }

        // Sets that an entity is in progress and shows some extra UI elements
        public void SetInProgress(string entID)
        {
            // Takes effect on the next Refresh; it does not redraw anything by itself.
            InProgressEntityID = entID;
        }

        // Cancel the form
        public void Close()
        {
            Display(false);
        }

        // Setup the filter dictionary for the first time
        protected void SetupFilterInfo()
        {
            // Show everything for now
            if (ToggleFilters == null)
            {
                // The defaults show units, buildings and projects and hide region-level and
                // tech-locked entries. These five keys are the ones CheckFilter and
                // SetCurrentFilterType read.
                ToggleFilters = new Dictionary<ProductionFilter, bool>();

                ToggleFilters.Add(ProductionFilter.PF_Units, true);
                ToggleFilters.Add(ProductionFilter.PF_Buildings, true);
                ToggleFilters.Add(ProductionFilter.PF_Projects, true);
                ToggleFilters.Add(ProductionFilter.PF_RegionLevel, false);
                ToggleFilters.Add(ProductionFilter.PF_TechLocks, false);
            }
        }

        /// <summary>
        /// Proxy to help city production menu view status of filters
        /// </summary>
        /// <param name="pf">Pf.</param>
        public bool CheckFilter(ProductionFilter pf)
        {
            // Creates the defaults on first use, so the menu can query a filter before any toggle
            // has happened.
            SetupFilterInfo();

            return ToggleFilters[pf];
        }

        #endregion

        #region User Input

        // User clicked on a thing
        public void OnSelectionButtonPressed(string infoID)
        {
            // Special things
            if (EnforceCosts)
            {
                // The visualized player pays the full cost, a factor of 1, before the selection
                // callback runs.
                var e = AEntityInfoManager.Instance.Get(infoID);
                var p = AGame.Instance.GetVisualizedPlayer();

                e.PayCost(p, 1f, "", null);
            }

            // Respond
            if (SelectionCallback != null)
            {
                SelectionCallback(infoID);
            }
        }

        // Change what we are filtering by...
        public void SetCurrentFilterAge(int newVal)
        {
            // The new age only filters when UseFilterByAge is true.
            FilterAgeValue = newVal;

            Refresh();
        }

        public void SetCurrentFilterType(ProductionFilter filterType)
        {
            FilterTypeValue = filterType;

            SetupFilterInfo();

            // Also, toggle the option
            var t = ToggleFilters[filterType];
            // The flipped toggle is what changes the list, since Refresh resets FilterTypeValue.
            // Example: the first call with PF_Units turns units off, because the default is on.
            ToggleFilters[filterType] = !t;

            Refresh();
        }

        public void OnRushButtonPressed(string entityID)
        {
            // Issues the rush as a command for the current region instead of changing production
            // here.
            AEntityInfo ei = AEntityInfoManager.Instance.Get(entityID);

            // Set the command
            ACommandManager.Instance.CommandRushProduction(ei, CurrentRegion);
        }
        #endregion
    }
}
