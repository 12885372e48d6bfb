/*
 * Builds the worker tab of a city panel by laying out one entry per worker code into alternating
 * row prefabs. Refresh drives the flow: FindWorkableHexes groups the city's controlled, non-city,
 * workable tiles by worker code and sorts the codes. The loop then packs them into rows, starting
 * a new row when the frame type changes and padding part-filled rows with dirt entries. Entries
 * are cached per code and dirt entries are pooled, so rows are rebuilt without recreating them.
 * TotalOutput is cleared at the start of Refresh and read after layout, then split into domain and
 * normal output lists. Setup must run before Refresh.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo {
    /// <summary>
    /// UI control for managing workers in a region.
    /// </summary>
    public class ACityPanelWorkers : MonoBehaviour {
        public GameObject WorkerCountText;
        public GameObject WorkerEntryPoolHolder;
        public GameObject WorkableHexContainer;
        public GameObject WorkableHexContainerScrollLayoutElement;
        public GameObject WorkableHexRowPrefabA;
        public GameObject WorkableHexRowPrefabB;
        /// <summary>
        /// The scroll area's minimum height grows linearly with rows: BaseRowHeight covers the
        /// first row and RowHeightDelta is added for each further row created while placing
        /// entries.
        /// </summary>
        public float BaseRowHeight;
        public float RowHeightDelta;
        public GameObject WorkerOutputResourcesPanel;
        public GameObject WorkerOutputResourcesContainer;
        public GameObject WorkerOutputDomainsPanel;
        public GameObject WorkerOutputDomainsContainer;
        public GameObject WorkerOutputElementPrefab;
        public GameObject GoodsPanel;
        public GameObject ImportSelectorPanel;
        public GameObject ExportSelectorPanel;

        public static int cWorkableHexesRowTypeA = 6;
        public static int cWorkableHexesRowTypeB = 7;

        /// <summary>
        /// Assigned only by Setup, and dereferenced at the start of Refresh, so Setup has to be
        /// called first.
        /// </summary>
        protected ACity CurrRegion;
        protected ACityPanel CityPanel;
        /// <summary>
        /// The row that is being filled. Null means the next entry must start a new row, so it is
        /// set to null once a row reports full and when ClearWorkerRows runs.
        /// </summary>
        protected GameObject ActiveRow;
        /// <summary>
        /// Read and then flipped by CreateNextActiveRow so rows alternate A, B, A, and reset to A
        /// by ClearWorkerRows so each refresh starts on an A row.
        /// </summary>
        public ACityPanelWorkerRowType NextRowType = ACityPanelWorkerRowType.WRT_A;
        /// <summary>
        /// Emptied by ResetTotalOutput at the start of each Refresh and added to only through
        /// AddToTotalOutput, which leaves out goods.
        /// </summary>
        private AResourceManifest TotalOutput = new AResourceManifest();

        protected Dictionary<string, AWorkerFrameType> WorkerCodeFrameTypes = new Dictionary<string, AWorkerFrameType>();
        /// <summary>
        /// Maps each worker code to the tiles found for it, in the order GetControlledTiles
        /// returned them. Element 0 decides the terrain prefab, the sort position and the default
        /// exemplar tile.
        /// </summary>
        protected Dictionary<string, List<AEntityTile>> WorkableHexes = new Dictionary<string, List<AEntityTile>>();
        /// <summary>
        /// Keys of WorkableHexes in display order. Rebuilt from scratch by FindWorkableHexes on
        /// each Refresh.
        /// </summary>
        protected List<string> SortedWorkerCodes = new List<string>();
        /// <summary>
        /// Keyed by worker code and never pruned, so a code that disappears keeps its entry parked
        /// under WorkerEntryPoolHolder.
        /// </summary>
        protected Dictionary<string, GameObject> CachedWorkerEntries = new Dictionary<string, GameObject>();
        /// <summary>
        /// Every dirt entry created so far, reused in list order across refreshes.
        /// </summary>
        protected List<GameObject> CachedDirtEntires = new List<GameObject>();
        /// <summary>
        /// Number of cached dirt entries handed out during the current Refresh. It is reset to 0
        /// there so reuse starts from the front again.
        /// </summary>
        protected int AvailableDirtEntryIndex;
        /// <summary>
        /// Every row instantiated since the last ClearWorkerRows, including the padding rows, so
        /// all of them get destroyed on the next refresh.
        /// </summary>
        protected List<GameObject> WorkerRows = new List<GameObject>();
        protected List<GameObject> OutputNormalEntries = new List<GameObject>();
        protected List<GameObject> OutputDomainEntries = new List<GameObject>();

        public void Setup(ACity useCity, ACityPanel usePanel) {
            this.CurrRegion = useCity;
            this.CityPanel = usePanel;
        }

        /// <summary>
        /// Rebuilds the whole tab: free worker count, the worker rows, the output summaries and the
        /// goods panel. The order matters because rows must be cleared and the output reset before
        /// entries are placed, and the output is read only after placement.
        /// </summary>
        public void Refresh() {
            int numFreeWorkers;
            // Only the out count is used. The bool result is ignored.
            this.CurrRegion.HasAnyFreeWorkers(out numFreeWorkers);
            WorkerCountText.GetComponent<TextMeshProUGUI>().text = numFreeWorkers.ToString();

            FindWorkableHexes();

            // Pulls every pooled entry out of the old rows before those rows are destroyed, and
            // nulls ActiveRow so the first loop iteration creates a fresh A row.
            ClearWorkerRows();
            ResetTotalOutput();
            // Lets this refresh reuse previously created dirt entries from index 0 before any new
            // ones are instantiated.
            AvailableDirtEntryIndex = 0;

            // Fixed to true here, which keeps frame types in separate rows. With it false, entries
            // would simply flow row to row.
            bool useCategorySplit = true;
            AWorkerFrameType currType = AWorkerFrameType.WFT_None;
            int createdRows = 0;
            // Codes are visited in sorted order, so entries of one frame type sit next to each
            // other and a type change happens at most once per type boundary.
            for (int workableTileIndex = 0; workableTileIndex < SortedWorkerCodes.Count; workableTileIndex++) {
                string workerCode = SortedWorkerCodes[workableTileIndex];

                // At start always needs a row
                if (ActiveRow == null) {
                    CreateNextActiveRow();
                    createdRows++;
                    currType = AWorkerFrameType.WFT_None;

                    // didn't work out...
                    if (ActiveRow == null)
                        break;
                }

                // Check if we need to rectify the row, use dirt for the rest
                AWorkerFrameType entryFrameType = AWorkerFrameType.WFT_None;
                // Every code in SortedWorkerCodes was added to WorkerCodeFrameTypes by
                // FindWorkableHexes, so this lookup finds it.
                WorkerCodeFrameTypes.TryGetValue(workerCode, out entryFrameType);
                bool needNewRow = false;
                // A fresh row has currType WFT_None, so its first entry never forces a break.
                // Example: after a WFT_Goods entry, a WFT_Other entry stays in the same row, but
                // after a WFT_Other entry a WFT_Goods entry starts a new row, because the
                // exception only applies in the Goods-then-Other order.
                if (useCategorySplit) {
                    if (currType != AWorkerFrameType.WFT_None) {
                        if (currType != entryFrameType)
                            needNewRow = true;
                    }
                    // Exception for goods and misc tiles
                    if (currType == AWorkerFrameType.WFT_Goods && entryFrameType == AWorkerFrameType.WFT_Other)
                        needNewRow = false;
                }

                // ActiveRow is non-null here: it was either just created above or left part-filled
                // by the previous iteration.
                if (needNewRow) {
                    // Fill the row with dirt for the next one
                    if (!ActiveRow.GetComponent<ACityPanelWorkerRow>().IsFull()) {
                        FillActiveRowWithDirt();
                    }

                    // next row
                    CreateNextActiveRow();
                    createdRows++;
                    currType = AWorkerFrameType.WFT_None;
                }

                // Update row height
                float rowHeight = BaseRowHeight + (float)(createdRows - 1) * RowHeightDelta;
                // createdRows counts only rows made inside the loop. Example: BaseRowHeight 100,
                // RowHeightDelta 40, third row created: 100 + 2 * 40 = 180. The padding rows added
                // after the loop do not change this height.
                WorkableHexContainerScrollLayoutElement.GetComponent<LayoutElement>().minHeight = rowHeight;

                // Create entry
                GameObject workerEntryObj = GetOrCreateWorkerEntry(workerCode, entryFrameType);
                ACityPanelWorkerRow useRow = ActiveRow.GetComponent<ACityPanelWorkerRow>();
                useRow.AddEntry(workerEntryObj);

                // Dropping the reference makes the next iteration create a new row. A row that
                // ends full therefore leaves ActiveRow null, and the dirt fill after the loop does
                // nothing.
                if (useRow.IsFull()) {
                    ActiveRow = null;
                }

                // Records the type just placed so the next entry can be compared against it.
                currType = entryFrameType;
            }

            // Fill the last row with dirt, if any
            FillActiveRowWithDirt();

            // Need at least 6 rows to get the sliding effect
            for (int rowDiff = 6 - createdRows; rowDiff > 0; rowDiff--) {
                // Pads the layout to six rows with all-dirt rows. Example: three rows created in
                // the loop adds three more, and an empty city with no codes gets six dirt rows.
                CreateNextActiveRow();
                FillActiveRowWithDirt();
            }

            // Split the total output manifest
            AResourceManifest normalMan = new AResourceManifest();
            AResourceManifest domainMan = new AResourceManifest();
            // Both manifests start empty, so if TotalOutput has nothing both panels stay hidden.
            SplitManifestByResourceType(TotalOutput, normalMan, domainMan);

            // Create output elements
            WorkerOutputResourcesPanel.SetActive(false);
            // Both panels are hidden and their old elements are destroyed first. Each panel is
            // shown again only when its manifest has a nonzero value.
            WorkerOutputDomainsPanel.SetActive(false);
            ClearWorkerOutput();

            if (!normalMan.IsEmpty(checkValues: true)) {
                WorkerOutputResourcesPanel.SetActive(true);
                this.OutputNormalEntries.Clear();
                PopulateOutput(normalMan, WorkerOutputResourcesContainer, this.OutputNormalEntries);
            }

            if (!domainMan.IsEmpty(checkValues: true)) {
                WorkerOutputDomainsPanel.SetActive(true);
                this.OutputDomainEntries.Clear();
                PopulateOutput(domainMan, WorkerOutputDomainsContainer, this.OutputDomainEntries);
            }

            // Runs after the rows so the goods panel is refreshed on every Refresh, whatever the
            // worker layout produced.
            UpdateGoodsPanel();
            UpdateImportExport();
        }

        /// <summary>
        /// Instantiates the next row prefab, alternating between A and B.
        /// </summary>
        protected GameObject CreateNextActiveRow() {
            // Create a new row
            GameObject newRowPrefab = null;
            // Returns null without changing NextRowType when it holds neither value. Refresh
            // treats that as a reason to stop placing entries.
            if (NextRowType == ACityPanelWorkerRowType.WRT_A) {
                newRowPrefab = WorkableHexRowPrefabA;
            } else if (NextRowType == ACityPanelWorkerRowType.WRT_B) {
                newRowPrefab = WorkableHexRowPrefabB;
            } else {
                ALogger.LogWarning($"Unknown prefab for row type {NextRowType}!");
                return null;
            }

            // Spawn it
            GameObject newRow = GameObject.Instantiate(newRowPrefab, this.WorkableHexContainer.transform);

            // Track it
            ActiveRow = newRow;
            // Tracked so ClearWorkerRows can detach the pooled entries and destroy this row on the
            // next refresh.
            WorkerRows.Add(ActiveRow);

            // Cycle next type
            if (NextRowType == ACityPanelWorkerRowType.WRT_A) {
                // Flips the type only after a successful spawn, so consecutive rows alternate
                // prefabs.
                NextRowType = ACityPanelWorkerRowType.WRT_B;
            } else {
                NextRowType = ACityPanelWorkerRowType.WRT_A;
            }

            return newRow;
        }

        /// <summary>
        /// Gets a cached row entry, if it exists, otherwise builds one.
        /// </summary>
        protected GameObject GetOrCreateWorkerEntry(string workerCode, AWorkerFrameType frameType) {
            // The visualized player, not the city's owner, is passed to Configure.
            APlayer player = AGame.Instance.GetVisualizedPlayer();

            // The indexer assumes the code came from FindWorkableHexes. Codes taken from
            // SortedWorkerCodes always have a list with at least one tile.
            List<AEntityTile> workableEntries = this.WorkableHexes[workerCode];
            if (workableEntries == null || workableEntries.Count == 0) {
                ALogger.LogWarning($"Could not find any workable hexes for {workerCode}");
                return null;
            }

            // Cache hit?
            GameObject cachedObj = GetCachedWorkerEntry(workerCode);
            // A cached entry is reconfigured with the current tile list and frame type, so a code
            // whose tiles changed still shows current data.
            if (cachedObj != null) {
                cachedObj.GetComponent<ACityPanelWorkerEntry>().Configure(workerCode, workableEntries, frameType, CurrRegion, player, this.gameObject);
                return cachedObj;
            }

            // Make the new object
            string terrainTypePrefab = workableEntries[0].CurrentLoc.GetTerrainType().WorkerEntryPrefab;
            // Terrain without its own entry prefab falls back to the grassland terrain's prefab.
            if (string.IsNullOrEmpty(terrainTypePrefab)) {
                terrainTypePrefab = AMapController.Instance.GetTerrain(AMapController.cTerrainTypeGrassland).WorkerEntryPrefab;
            }

            GameObject newWorkerEntryObj = CreateWorkerEntryInternal(terrainTypePrefab);
            newWorkerEntryObj.GetComponent<ACityPanelWorkerEntry>().Configure(workerCode, workableEntries, frameType, CurrRegion, player, this.gameObject);
            // Cached before being returned, so later refreshes hit the cache for this code and
            // never call CreateWorkerEntryInternal for it again.
            CachedWorkerEntries.Add(workerCode, newWorkerEntryObj);
            return newWorkerEntryObj;
        }

        /// <summary>
        /// Creates a new worker entry using the terrain type prefab.
        /// </summary>
        protected GameObject CreateWorkerEntryInternal(string terrainTypePrefabText) {
            // Prefab names resolve under the Resources folder. Example: "TileEntry_Dirt" loads
            // "UI/Region/TerrainTiles/TileEntry_Dirt".
            string fullResourcePath = "UI/Region/TerrainTiles/" + terrainTypePrefabText;
            GameObject prefabObj = Resources.Load(fullResourcePath) as GameObject;
            if (prefabObj == null) {
                ALogger.LogWarning("Could not load worker entry prefab " + fullResourcePath + "!");
                return null;
            }

            return GameObject.Instantiate(prefabObj, this.WorkerEntryPoolHolder.transform);
        }

        /// <summary>
        /// Fills the active row with dirt entires until it is full.
        /// </summary>
        protected void FillActiveRowWithDirt() {
            // A null ActiveRow means the last row ended full, or no row is active, so there is
            // nothing to pad.
            if (ActiveRow == null)
                return;

            int dirtAddCnt = 0;
            // Bounds the loop to ten additions per call, so it ends even if IsFull never turns
            // true.
            int dirtAddMax = 10;
            string dirtPrefabName = "TileEntry_Dirt";
            ACityPanelWorkerRow useRow = ActiveRow.GetComponent<ACityPanelWorkerRow>();
            while (!useRow.IsFull() && dirtAddCnt < dirtAddMax) {
                // Reuses the pool first and instantiates only beyond it. Example: the last refresh
                // made 4 dirt entries and this one needs 6, so 4 are reused and 2 are created and
                // appended, after which the pool holds 6.
                if (AvailableDirtEntryIndex < CachedDirtEntires.Count) {
                    // Use an existing one
                    useRow.AddEntry(CachedDirtEntires[AvailableDirtEntryIndex]);
                    AvailableDirtEntryIndex++;
                } else {
                    // Create new one, can be any terrain type entry
                    GameObject dirtEntryObj = CreateWorkerEntryInternal(dirtPrefabName);
                    CachedDirtEntires.Add(dirtEntryObj);
                    useRow.AddEntry(dirtEntryObj);
                    AvailableDirtEntryIndex++;
                }
                dirtAddCnt++;
            }
        }

        /// <summary>
        /// Returns the exemplary tile for a given worker code, or null if none is found.
        /// If checkBlocked is true, then it will only consider tiles that are not blocked (someone else is working there.)
        /// </summary>
        public AEntityTile GetExemplarTile(string workerCode, bool checkBlocked) {
            // An unknown code and an empty list both yield null.
            if (WorkableHexes.ContainsKey(workerCode)) {
                List<AEntityTile> hexList = WorkableHexes[workerCode];
                if (hexList == null || hexList.Count == 0)
                    return null;

                // Without checkBlocked the first tile in list order is returned. With it, the
                // first tile whose IsBlocked(false) is false is returned, and null if every tile
                // is blocked.
                foreach (AEntityTile tile in hexList) {
                    if (!checkBlocked)
                        return tile;

                    if (!tile.IsBlocked(false))
                        return tile;
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// Returns the cached worker entry for the given worker type, or null if not cached.
        /// </summary>
        protected GameObject GetCachedWorkerEntry(string workerCode) {
            GameObject useObj = null;
            if (CachedWorkerEntries.TryGetValue(workerCode, out useObj)) {
                return useObj;
            }
            return null;
        }

        /// <summary>
        /// Finds all hexes that have one or more workable resources and builds (mostly) sorted lists.
        /// </summary>
        protected void FindWorkableHexes() {
            AWorkerManager awm = this.CurrRegion.GetComponent<AWorkerManager>();

            // The lists are cleared here, so each call reflects only the city's current controlled
            // tiles.
            List<AEntityTile> initMatchTiles = CurrRegion.GetControlledTiles();
            WorkableHexes.Clear();
            WorkerCodeFrameTypes.Clear();
            AResourceManifest workableMan = new AResourceManifest();
            foreach (AEntityTile tile in initMatchTiles) {
                // City tiles are never listed as workable, even if they would otherwise qualify.
                if (tile.IsCity(overrideCode: true))
                    continue;

                if (tile.IsWorkable()) {
                    workableMan.Clear();
                    tile.GetWorkableYield(workableMan);

                    // A tile is kept only when its workable yield manifest is non-empty as
                    // IsEmpty(checkValues: false) reports it.
                    if (!workableMan.IsEmpty(checkValues: false)) {
                        string workerCode = tile.GetWorkerCode();
                        // The frame type is taken from the first tile seen for a code, and later
                        // tiles with the same code are not rechecked.
                        if (!WorkableHexes.ContainsKey(workerCode)) {
                            WorkableHexes.Add(workerCode, new List<AEntityTile>());

                            AWorkerFrameType frameType = tile.GetWorkerFrameType();
                            WorkerCodeFrameTypes.Add(workerCode, frameType);
                        }

                        WorkableHexes[workerCode].Add(tile);
                    }
                }
            }

            // Partial sort, just by keys
            this.SortedWorkerCodes.Clear();
            this.SortedWorkerCodes.AddRange(WorkableHexes.Keys);
            // Orders codes by frame type enum value ascending, then by the first tile's
            // improvement sort value ascending, then by sort name. Dictionary key order is not
            // defined and List.Sort is unstable, so the final comparison on the unique code makes
            // the order deterministic.
            this.SortedWorkerCodes.Sort((string codeA, string codeB) => {
                AWorkerFrameType frameTypeA = WorkerCodeFrameTypes[codeA];
                AWorkerFrameType frameTypeB = WorkerCodeFrameTypes[codeB];

                int frameTypeValueA = (int)frameTypeA;
                int frameTypeValueB = (int)frameTypeB;
                if (frameTypeValueA < frameTypeValueB)
                    return -1;

                if (frameTypeValueA > frameTypeValueB)
                    return 1;

                // Only each code's first tile takes part in the comparison. Other tiles under the
                // same code do not affect the order.
                AEntityTile tileA = WorkableHexes[codeA][0];
                AEntityTile tileB = WorkableHexes[codeB][0];
                float improvementSortValueA = tileA.GetTileImprovementSortValue();
                float improvementSortValueB = tileB.GetTileImprovementSortValue();

                if (improvementSortValueA < improvementSortValueB)
                    return -1;

                if (improvementSortValueA > improvementSortValueB)
                    return 1;

                string tileNameA = tileA.GetWorkerSortName();
                string tileNameB = tileB.GetWorkerSortName();

                // string.CompareTo is culture-sensitive, so the order of names can depend on the
                // current culture.
                int nameCompare = tileNameA.CompareTo(tileNameB);
                if (nameCompare != 0)
                    return nameCompare;

				// Codes are unique keys, so this is the last tie-break and two different codes
				// never compare equal.
				return codeA.CompareTo(codeB);
			});
        }

        /// <summary>
        /// Destroys all rows and returns the entry to the pool.
        /// </summary>
        protected void ClearWorkerRows() {
            // Each row's entries are moved back under WorkerEntryPoolHolder before the row is
            // destroyed. Otherwise Destroy would also remove the cached child entries still
            // referenced in CachedWorkerEntries and CachedDirtEntires.
            foreach (GameObject woker in WorkerRows) {
                ACityPanelWorkerRow row = woker.GetComponent<ACityPanelWorkerRow>();

                // The returned list is walked after the row has detached its entries, so the
                // reparent below affects every entry the row held.
                List<GameObject> entries = row.GetEntries(deleteAfterDetach: true);
                foreach (GameObject entryObj in entries) {
                    entryObj.transform.SetParent(this.WorkerEntryPoolHolder.transform);
                }

                // Destroy is deferred to the end of the frame, but the entries were already
                // reparented, so they survive.
                GameObject.Destroy(woker);
            }

            WorkerRows.Clear();

            // Start back at A row
            ActiveRow = null;
            // Resetting the type keeps the first row of every refresh on prefab A, whatever the
            // previous layout ended on.
            NextRowType = ACityPanelWorkerRowType.WRT_A;
        }

        /// <summary>
        /// Returns true if the requested input has any unmet demand.
        /// </summary>
        public bool HasAnyUnmetDemand(string inputResKey) {
            return false;
        }

        /// <summary>
        /// Updates the goods panel with the incoming goods.
        /// </summary>
        protected void UpdateGoodsPanel() {
            ACity city = this.CurrRegion;
            AResourceManifest incomingGoods = city.GetIncomingGoods(false, true);
            AGoodsPanel2 goodsPanel = GoodsPanel.GetComponent<AGoodsPanel2>();
            // Setup, Refresh and UpdateImportExport are called in that order on the goods panel,
            // each time this tab refreshes.
            goodsPanel.SetupPanel(incomingGoods, CurrRegion, this.gameObject);
            goodsPanel.Refresh();
            goodsPanel.UpdateImportExport(city);
        }

        /// <summary>
        /// Clears the total output.
        /// </summary>
        public void ResetTotalOutput() {
            this.TotalOutput.Clear();
        }

        /// <summary>
        /// Adds to the total output. Do not include the dirt.
        /// </summary>
        public void AddToTotalOutput(List<AWorkerEntryEconElement> outputs, float scaleCount) {
            // A zero scale would only add zero-valued entries, so the call returns early.
            if (scaleCount == 0f)
                return;

            AddToManifest(this.TotalOutput, outputs, scaleCount, includeGoods: false);
        }

        /// <summary>
        /// Adds the given outputs to the given manifest.
        /// </summary>
        protected void AddToManifest(AResourceManifest arm, List<AWorkerEntryEconElement> outputs, float scaleCount, bool includeGoods) {
            if (outputs == null || outputs.Count == 0)
                return;

            foreach (AWorkerEntryEconElement output in outputs) {
                // Skip goods, normally
                if (includeGoods || !output.IsGoods) {
                    // Each output is scaled before being added. Example: Quantity 2 with
                    // scaleCount 1.5 adds 3 to that resource's entry.
                    float totalVal = output.Quantity * scaleCount;
                    AResourceEntry newRes = new AResourceEntry(output.ID, totalVal);
                    arm.AddEntry(newRes);
                }
            }
        }

        /// <summary>
        /// Splits the output manifest into normal and domain groups.
        /// </summary>
        protected void SplitManifestByResourceType(AResourceManifest outputMan, AResourceManifest normalMan, AResourceManifest domainMan) {
            // An empty input leaves both target manifests untouched.
            if (outputMan.IsEmpty(false))
                return;

            // The filter holds only the domain resource, so matching entries go to domainMan and
            // all others to normalMan.
            List<string> domainResourceFilter = new List<string>() { APlayer.cResDomain };
            TotalOutput.SplitManifest(domainResourceFilter, domainMan, normalMan);

            // Strip tokens, since we want actual counts here and tokens can only 'add' or 'subtract' storage.
            normalMan.Clear(AGame.cGameDataResourcePrefix);
        }

        /// <summary>
        /// Populates the resource output using the resource manifest.
        /// </summary>
        protected void PopulateOutput(AResourceManifest resMan, GameObject outputContainer, List<GameObject> createdElements) {
            // Copy and sort
            List<AResourceEntry> sortedResEnties = new List<AResourceEntry>();
            // Entries are copied into a new list so sorting does not reorder the manifest's own
            // contents.
            sortedResEnties.AddRange(resMan.Contents);
            // Orders by sort priority ascending, then by localized display name.
            sortedResEnties.Sort((rA, rB) => {
                int rAPrio = AGame.Instance.GetResourceSortPriority(rA.ID);
                int rBPrio = AGame.Instance.GetResourceSortPriority(rB.ID);
                
                if (rAPrio < rBPrio)
                    return -1;

                if (rAPrio > rBPrio)
                    return 1;

                string rANameStr = AGame.Instance.GetGameDataDisplayName(rA.ID);
                string rBNameStr = AGame.Instance.GetGameDataDisplayName(rB.ID);
                return rANameStr.CompareTo(rBNameStr);
            });

            // Create display elements & setup
            foreach (AResourceEntry resEntry in sortedResEnties) {
                // Zero-count entries are skipped, so a manifest with only zeros produces no
                // elements even though its panel may be shown.
                if (resEntry.Count == 0f) {
                    continue;
                }

                // Each element is recorded in createdElements so ClearWorkerOutput can destroy it
                // on the next refresh.
                GameObject newDisplayObj = GameObject.Instantiate(this.WorkerOutputElementPrefab, outputContainer.transform);
                createdElements.Add(newDisplayObj);

                // Simple display
                ASimpleDisplayElement simpleDisp = newDisplayObj.GetComponent<ASimpleDisplayElement>();
                Sprite iconSprite = AGame.LoadIcon(resEntry.ID);
                simpleDisp.SetIconSprite(iconSprite);

                string desiredText = resEntry.Count.ToString();
                simpleDisp.SetText(desiredText);

                // Tooltip
                ATooltip desTooltip = simpleDisp.ButtonRedirector.GetComponent<ATooltip>();
                StringBuilder middleSB = new StringBuilder();

                string tooltipShortKey = string.Format("Game-{0}-Tooltip-Short", resEntry.ID);
                string tooltipText = "";
                // The short tooltip string is preferred. For resource ID X it tries
                // "Game-X-Tooltip-Short", then falls back to "Game-X-Tooltip".
                if (!AStringTable.Instance.CheckGetString(tooltipShortKey, out tooltipText)) {
                    tooltipShortKey = string.Format("Game-{0}-Tooltip", resEntry.ID);
                    tooltipText = AStringTable.Instance.GetString(tooltipShortKey);
                }

                middleSB.AppendLine(tooltipText);

                string extraText = AStringTable.Instance.GetString("UI-Misc-RMBInfo");
                middleSB.AppendLine("");
                middleSB.AppendLine(extraText);
                desTooltip.RawText = middleSB.ToString();

                // Infopedia shortcut
                AInfopediaShortcut desInfo = simpleDisp.ButtonRedirector.GetComponent<AInfopediaShortcut>();
                // The invariant culture keeps the upper-casing independent of the player's locale.
                // Example: ID "iron" becomes "CONCEPT_IRON".
                string infoCode = AInfopediaData.Instance.CreateContentCode(AInfopediaTopicType.ITT_Misc, string.Format("CONCEPT_{0}", resEntry.ID.ToUpper(CultureInfo.InvariantCulture)));
                desInfo.InfopediaContentCode = infoCode;
			}
        }

        /// <summary>
        /// Destroys all output display objects.
        /// </summary>
        protected void ClearWorkerOutput() {
            // Both lists are emptied after their objects are destroyed, so no list keeps
            // references to destroyed elements.
            foreach (GameObject entry in this.OutputNormalEntries) {
                GameObject.Destroy(entry);
            }
            this.OutputNormalEntries.Clear();

            foreach (GameObject entry in this.OutputDomainEntries) {
                GameObject.Destroy(entry);
            }
            this.OutputDomainEntries.Clear();
        }

        /// <summary>
        /// Displays the import and export button.
        /// </summary>
        protected void UpdateImportExport() {
        }

        /// <summary>
        /// Closes any open import or export panels on the city.
        /// </summary>
        public void CloseImportExport() {
            // Only dialogs whose GameObject is active get CloseDialog.
            AImportExportSelectorPanel importPanel = this.ImportSelectorPanel.GetComponent<AImportExportSelectorPanel>();
            if (importPanel.gameObject.activeSelf)
                importPanel.CloseDialog();

            AImportExportSelectorPanel exportPanel = this.ExportSelectorPanel.GetComponent<AImportExportSelectorPanel>();
            if (exportPanel.gameObject.activeSelf)
                exportPanel.CloseDialog();
        }

        /// <summary>
        /// Called when the tab loses focus by the AUIManager.
        /// </summary>
        public void OnTabExit() {
            CloseImportExport();
        }

        /// <summary>
        /// Static, so it cannot use CurrRegion. For exports it reads the city from the UI manager's
        /// city panel instead.
        /// </summary>
        public static List<string> GetPossibleImportExportGoods(bool forImport) {
            APlayer player = AGame.Instance.GetVisualizedPlayer();
            if (forImport) {
                // The import set is copied into a new list, and its order follows the HashSet's
                // enumeration.
                HashSet<string> imports = player.GetTradeImports();
                // copy to list
                List<string> results = new List<string>();
                results.AddRange(imports);

                return results;
            } else {
	            ACityPanel cityPanel = AUIManager.Instance.CityPanel.GetComponent<ACityPanel>();
	            ACity activeCity = cityPanel.GetCity();

                // get all the goods resources
                List<string> results = new List<string>();
                foreach (AResourceEntry resEntry in activeCity.GetIncomingGoods(incomeOutput: true, useIngressEgress: false).Contents) {
                    // The Contains check removes repeated IDs from the list, at a linear search
                    // per entry.
                    if (results.Contains(resEntry.ID))
                        continue;

                    // IncomingGoods includes regions with > 0.0 quantities, just tidy up here.
                    if (resEntry.Count == 0f)
                        continue;

                    // Only goods that pass both the trade-validity check and the actual-goods
                    // check are offered for export.
                    if (!AGoodsManager.Instance.IsGoodsValidForTrade(resEntry.ID))
                        continue;

                    if (!AGoodsManager.Instance.IsActualGoods(resEntry.ID))
                        continue;

                    // Ok, add to list
                    results.Add(resEntry.ID);
                }

                return results;
            }
        }
    }
}
