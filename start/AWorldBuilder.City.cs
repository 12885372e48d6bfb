// The start's scene builder, city part: the city panel with its tabs, worker rows and entries, goods and market panels.
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Vectrosity;

namespace ElveNo.Start
{
    public static partial class AWorldBuilder
    {
        /// <summary>
        /// The city panel: close button, region info, the workers, build and towns tabs (each with
        /// its tab buttons), the release-as-vassal button; and the worker entry prefabs the workers
        /// tab loads by path ("UI/Region/TerrainTiles/&lt;terrain's entry&gt;", dirt for padding).
        /// </summary>
        private static void BuildCityPanel(AUIManager ui, GameObject entryPrefab)
        {
            // The panel object and its ACityPanel must already exist on the UI manager, because
            // this uses GetComponent rather than AddComponent; otherwise panel is null and the
            // first field assignment fails.
            GameObject panelObj = ui.CityPanel;
            ACityPanel panel = panelObj.GetComponent<ACityPanel>();
            // CreateButton returns the Button, and the panel fields take its GameObject.
            panel.CloseButton = CreateButton("CloseButton", panelObj, "UI-Close").gameObject;
            // The city's inset view: opening the panel keeps the game camera's pose, closing puts it back
            panel.CameraView = CreateUI("CameraView", panelObj).AddComponent<AInsetCameraView>();

            // The region info block is built in place under the panel, and only its root object is
            // kept as RegionInfoPanel.
            GameObject regionObj = CreateUI("RegionInfoPanel", panelObj);
            ARegionInfoPanel2 region = regionObj.AddComponent<ARegionInfoPanel2>();
            region.RegionNameText = CreateText("RegionNameText", regionObj, null);
            region.RegionStatusText = CreateText("RegionStatusText", regionObj, null);
            region.ResourcesPanel = CreateUI("ResourcesPanel", regionObj);
            // Each panel and its "Entries" child are stored separately, so the component can show
            // or hide the panel while filling the child.
            region.ResourcesPanelContainer = CreateUI("Entries", region.ResourcesPanel);
            region.DomainXPPanel = CreateUI("DomainXPPanel", regionObj);
            region.DomainXPPanelContainer = CreateUI("Entries", region.DomainXPPanel);
            // Like every template in this file, it is parented under PrefabsRoot() rather than
            // under the panel it fills.
            region.ResourceEntryPrefab = CreateText("ResourceEntry", PrefabsRoot(), null).gameObject;
            panel.RegionInfoPanel = regionObj;

            // The workers tab is built in its own method, which also registers the terrain tile
            // entries. Its root must be assigned here, before the tab loop below pairs it with its
            // buttons.
            panel.WorkerPanel = BuildCityWorkersTab(panelObj, entryPrefab);

            panel.BuildPanel = CreateUI("BuildPanel", panelObj);
            ACityPanelBuild build = panel.BuildPanel.AddComponent<ACityPanelBuild>();
            build.QueueText = CreateText("QueueText", panel.BuildPanel, null).gameObject;
            build.RushButton = CreateButton("RushButton", panel.BuildPanel, "UI-City-Rush").gameObject;
            build.BuildOptionContainer = CreateUI("BuildOptions", panel.BuildPanel);
            // The same entryPrefab also serves as the goods button of both import/export selector
            // panels.
            build.BuildOptionPrefab = entryPrefab;

            panel.TownsPanel = CreateUI("TownsPanel", panelObj);
            panel.TownsPanel.AddComponent<ACityPanelTowns>().TownListText = CreateText("TownListText", panel.TownsPanel, null).gameObject;

            GameObject tabs = CreateUI("Tabs", panelObj);
            // Each tuple pairs a tab mode with its content panel, so all three panels must be
            // built before this loop runs. The mode's name drives both the names and the keys:
            // CPTM_Workers gives a button "CPTM_Workers", a label "CPTM_WorkersOn", and the key
            // "UI-City-CPTM_Workers" for both.
            foreach ((ACityPanelTabMode mode, GameObject content) in new[] { (ACityPanelTabMode.CPTM_Workers, panel.WorkerPanel), (ACityPanelTabMode.CPTM_Build, panel.BuildPanel), (ACityPanelTabMode.CPTM_Towns, panel.TownsPanel) })
            {
                ATabModeButtonMapping map = new ATabModeButtonMapping();
                map.TabMode = mode;
                // The "on" state is plain text while the "off" state is a clickable button, so the
                // active tab shows no button.
                map.TabButtonOn = CreateText(mode + "On", tabs, "UI-City-" + mode).gameObject;
                map.TabButtonOff = CreateButton(mode.ToString(), tabs, "UI-City-" + mode).gameObject;
                map.ContentPanel = content;
                // TabModeButtonMaps must already hold a list on ACityPanel, since entries are only
                // added here.
                panel.TabModeButtonMaps.Add(map);
            }

            // CreateDisplayButton returns the GameObject itself, so no .gameObject is needed.
            panel.ReleaseAsVassalButtonOuter = CreateDisplayButton("ReleaseAsVassalButton", panelObj, "UI-CityPanel-ReleaseAsVassal");
        }

        /// <summary>
        /// The city's frame on the map, a child of the city centre's model: its name, population,
        /// flag, religion, the status icons (each with its tooltip) and the icons of the units
        /// deployed in the city.
        /// </summary>
        private static void BuildCityFrame(GameObject model)
        {
            // Parenting the frame to the model makes it follow the city centre's model.
            GameObject frameObj = CreateUI("CityFrame", model);
            // The Button on the frame root makes the whole frame a click target, separate from the
            // attack icon's own button.
            frameObj.AddComponent<Button>();
            ACityFrame frame = frameObj.AddComponent<ACityFrame>();
            frame.CityNameText = CreateText("CityNameText", frameObj, null).gameObject;
            frame.CityFrameImage = CreateImage("CityFrameImage", frameObj);
            frame.CityFrameImage.AddComponent<ATooltip>();
            frame.PopulationDisplayText = CreateText("PopulationDisplayText", frameObj, null).gameObject;
            frame.FlagImage = CreateImage("FlagImage", frameObj);
            frame.FlagImage.AddComponent<ATooltip>();
            frame.ReligionDisplay = CreateDisplayButton("ReligionDisplay", frameObj);
            frame.StatusSiege = CreateImage("StatusSiege", frameObj);
            frame.StatusDefenderInjured = CreateImage("StatusDefenderInjured", frameObj);
            frame.StatusCanDoCityAttack = CreateImage("StatusCanDoCityAttack", frameObj);
            // Of the three status images, only this one is clickable. nameof keeps the binding in
            // step if ACityFrame's method is renamed.
            AClickBinding.Bind(frame.StatusCanDoCityAttack.AddComponent<Button>(), frame, nameof(ACityFrame.OnCityAttackClicked));
            // Every status image gets a tooltip, including the clickable attack icon.
            foreach (GameObject status in new[] { frame.StatusSiege, frame.StatusDefenderInjured, frame.StatusCanDoCityAttack })
            {
                status.AddComponent<ATooltip>();
            }
            // The unrest icon and its two delta icons are display buttons, unlike the plain status
            // images above.
            frame.StatusUnrest = CreateDisplayButton("StatusUnrest", frameObj);
            frame.StatusUnrestDelta1 = CreateDisplayButton("StatusUnrestDelta1", frameObj);
            frame.StatusUnrestDelta2 = CreateDisplayButton("StatusUnrestDelta2", frameObj);
            frame.ExtraIconPanel = CreateUI("ExtraIconPanel", frameObj);
            frame.DeployedUnitPrefab = CreateDisplayButton("DeployedUnit", PrefabsRoot());
            // This relies on CreateDisplayButton having added an ASimpleDisplayElement; its Icon
            // is then set to a fresh image child of the template.
            frame.DeployedUnitPrefab.GetComponent<ASimpleDisplayElement>().Icon = CreateImage("Icon", frame.DeployedUnitPrefab);
        }

        private static GameObject BuildCityWorkersTab(GameObject panelObj, GameObject entryPrefab)
        {
            GameObject tab = CreateUI("WorkerPanel", panelObj);
            ACityPanelWorkers workers = tab.AddComponent<ACityPanelWorkers>();
            workers.WorkerCountText = CreateText("FreeWorkersText", tab, null).gameObject;
            // This holder keeps pooled worker entries apart from the visible "Rows" container.
            workers.WorkerEntryPoolHolder = CreateUI("EntryPool", tab);
            workers.WorkableHexContainer = CreateUI("Rows", tab);
            // One object acts as both the row container and the element the scroll layout resizes,
            // which is why the LayoutElement is added to it next.
            workers.WorkableHexContainerScrollLayoutElement = workers.WorkableHexContainer;
            workers.WorkableHexContainer.AddComponent<LayoutElement>();
            // These two fixed sizes, 100 and 80, are handed to ACityPanelWorkers as is; nothing
            // here derives them.
            workers.BaseRowHeight = 100f;
            workers.RowHeightDelta = 80f;
            // The two row templates differ only in name and in the entry cap they take from the
            // ACityPanelWorkers constants.
            workers.WorkableHexRowPrefabA = CreateWorkerRowPrefab("WorkerRowA", ACityPanelWorkers.cWorkableHexesRowTypeA);
            workers.WorkableHexRowPrefabB = CreateWorkerRowPrefab("WorkerRowB", ACityPanelWorkers.cWorkableHexesRowTypeB);
            workers.WorkerOutputResourcesPanel = CreateUI("OutputResources", tab);
            workers.WorkerOutputResourcesContainer = CreateUI("Entries", workers.WorkerOutputResourcesPanel);
            workers.WorkerOutputDomainsPanel = CreateUI("OutputDomains", tab);
            workers.WorkerOutputDomainsContainer = CreateUI("Entries", workers.WorkerOutputDomainsPanel);
            // This output template is a display button with an infopedia shortcut. Its Icon is a
            // plain UI object that gets its Image afterwards, rather than coming from CreateImage.
            GameObject output = CreateDisplayButton("OutputElement", PrefabsRoot());
            output.AddComponent<AInfopediaShortcut>();
            output.GetComponent<ASimpleDisplayElement>().Icon = CreateUI("Icon", output);
            output.GetComponent<ASimpleDisplayElement>().Icon.AddComponent<Image>();
            workers.WorkerOutputElementPrefab = output;

            // The goods the region makes, and its market: import and export slots
            workers.GoodsPanel = CreateUI("GoodsPanel", tab);
            AGoodsPanel2 goods = workers.GoodsPanel.AddComponent<AGoodsPanel2>();
            goods.GoodsRowPrefab = CreateUI("GoodsRow", PrefabsRoot());
            goods.GoodsContainer = CreateUI("Goods", workers.GoodsPanel);
            // This width pairs with the goods entries' BaseWidth 40 and StackWidthDelta 8 set in
            // CreateGoodsDisplayPrefab.
            goods.ContainerWidth = 400f;
            // The three goods entry templates share one structure and differ only in object name,
            // so the goods panel tells normal, consumed and needed goods apart only by which
            // template it uses.
            goods.GoodsEntryPrefabNormal = CreateGoodsDisplayPrefab("GoodsEntry");
            goods.GoodsEntryPrefabConsumed = CreateGoodsDisplayPrefab("GoodsEntryConsumed");
            goods.GoodsEntryPrefabNeeded = CreateGoodsDisplayPrefab("GoodsEntryNeeded");
            goods.MarketPanel = CreateUI("Market", workers.GoodsPanel);
            goods.ImportPanel = CreateUI("ImportPanel", goods.MarketPanel);
            // The import and export slot containers are both named "Slots" but sit under different
            // panels.
            goods.ImportContainer = CreateUI("Slots", goods.ImportPanel);
            goods.ExportPanel = CreateUI("ExportPanel", goods.MarketPanel);
            goods.ExportContainer = CreateUI("Slots", goods.ExportPanel);
            goods.ExportChangeRegionButton = CreateButton("ChangeRegionButton", goods.ExportPanel, "UI-ImportExport-ChangeDestination").gameObject;
            goods.ExportRegionNameLabel = CreateText("RegionNameLabel", goods.ExportPanel, null).gameObject;
            // A market slot template holds an add button and its own "Goods" container.
            GameObject slot = CreateUI("MarketSlot", PrefabsRoot());
            AMarketSlotEntry slotEntry = slot.AddComponent<AMarketSlotEntry>();
            Button addButton = CreateButton("AddButton", slot, "UI-Trade-Add");
            addButton.gameObject.AddComponent<ATooltip>();
            addButton.gameObject.AddComponent<AMarketSlotEntryButton>();
            slotEntry.AddButton = addButton.gameObject;
            // One add button object fills three fields: the add button, the tooltip source and the
            // inner button.
            slotEntry.AddButtonTooltip = addButton.gameObject;
            slotEntry.InnerButton = addButton.gameObject;
            slotEntry.SlotContainer = CreateUI("Goods", slot);
            // A slot reuses the normal goods entry template, so slots show goods exactly as the
            // goods rows do.
            slotEntry.GoodsEntryPrefab = goods.GoodsEntryPrefabNormal;
            goods.MarketSlotEntryPrefab = slot;

            // The import and export selectors are built identically; only the name decides which
            // workers field each one fills.
            foreach (string name in new[] { "ImportSelectorPanel", "ExportSelectorPanel" })
            {
                GameObject selectorObj = CreateUI(name, tab);
                AImportExportSelectorPanel selector = selectorObj.AddComponent<AImportExportSelectorPanel>();
                selector.TitleText = CreateText("TitleText", selectorObj, null).gameObject;
                selector.GoodsContainer = CreateUI("Goods", selectorObj);
                selector.GoodsButtonPrefab = entryPrefab;
                // Both selectors start hidden, so nothing shows them until the workers component
                // activates one.
                selectorObj.SetActive(false);
                if (name == "ImportSelectorPanel")
                {
                    workers.ImportSelectorPanel = selectorObj;
                }
                else
                {
                    workers.ExportSelectorPanel = selectorObj;
                }
            }

            // A worker entry: title, "worked/slots", output, and the slot area (left click adds a
            // worker, right click takes one off)
            GameObject entry = CreateUI("TileEntry", PrefabsRoot());
            // The entry template carries its ACityPanelWorkerEntry on the root, and its text
            // children are stored as GameObjects.
            ACityPanelWorkerEntry workerEntry = entry.AddComponent<ACityPanelWorkerEntry>();
            workerEntry.TitleText = CreateText("TitleText", entry, null).gameObject;
            workerEntry.CountText = CreateText("CountText", entry, null).gameObject;
            workerEntry.OutputText = CreateText("OutputText", entry, null).gameObject;
            // The slot area gets an AWorkerBoxPanel that points back to this entry, tying each
            // slot area's clicks to the entry that owns it.
            CreateUI("Slots", entry).AddComponent<AWorkerBoxPanel>().WorkerEntry = workerEntry;
            // Only the grassland and dirt paths are registered here. The dirt entry is a bare UI
            // object without an ACityPanelWorkerEntry or children.
            Resources.Register("UI/Region/TerrainTiles/TileEntry_Grassland", entry);
            Resources.Register("UI/Region/TerrainTiles/TileEntry_Dirt", CreateUI("TileEntry_Dirt", PrefabsRoot()));
            // Returned to BuildCityPanel, which stores it as the panel's WorkerPanel.
            return tab;
        }

        /// <summary>
        /// The research dialog: the past and present age anchors, the knowledge income, the age
        /// panels (the present one with its age's tech grid) and the future age's advance panel.
        /// </summary>
        private static void BuildResearchDialog(AUIManager ui)
        {
            GameObject dialogObj = ui.ResearchDialog;
            // The dialog's AResearchDialog must already exist on ui.ResearchDialog, since it is
            // fetched with GetComponent and not added.
            AResearchDialog research = dialogObj.GetComponent<AResearchDialog>();
            // The close button is bound by method name; nameof keeps it matched to
            // AResearchDialog.CloseResearchDialog.
            AClickBinding.Bind(CreateButton("CloseButton", dialogObj, "UI-Close"), research, nameof(AResearchDialog.CloseResearchDialog));
            research.KnowledgeIncomePanel = CreateUI("KnowledgeIncome", dialogObj);
            // The tooltip sits on the income panel, while the number is shown by its "Text" child.
            research.KnowledgeIncomePanel.AddComponent<ATooltip>();
            research.KnowledgeIncomeDisplay = CreateText("Text", research.KnowledgeIncomePanel, null).gameObject;
            research.PastAgesAnchor = CreateUI("PastAges", dialogObj);
            research.PresentAgeAnchor = CreateUI("PresentAge", dialogObj);

            // A tech: title, status, and the button that picks it
            GameObject techPanelObj = CreateUI("TechPanel", PrefabsRoot());
            ATechPanel techPanel = techPanelObj.AddComponent<ATechPanel>();
            techPanel.TitleText = CreateText("TitleText", techPanelObj, null).gameObject;
            techPanel.StatusText = CreateText("StatusText", techPanelObj, null).gameObject;
            techPanel.ResearchButton = CreateButton("ResearchButton", techPanelObj, "UI-Research").gameObject;

            // A single Age template serves as every past and present age kind.
            GameObject ageObj = CreateUI("Age", PrefabsRoot());
            AResearchPresentAge age = ageObj.AddComponent<AResearchPresentAge>();
            age.AgeTitleText = CreateText("AgeTitleText", ageObj, null).gameObject;
            age.ProgressText = CreateText("ProgressText", ageObj, null).gameObject;
            age.FutureAgesAnchor = CreateUI("FutureAges", ageObj);
            // Two components live on the same age object: AAgeTechPanel shares
            // AResearchPresentAge's title text and adds the "Techs" grid filled from the tech
            // template.
            AAgeTechPanel ageTechs = ageObj.AddComponent<AAgeTechPanel>();
            ageTechs.AgeTitleText = age.AgeTitleText;
            ageTechs.AgeTechGrid = CreateUI("Techs", ageObj);
            ageTechs.TechPanelPrefab = techPanelObj;
            // A chained assignment runs right to left, so all four past-age fields get the same
            // ageObj.
            research.PastMainlineAgePrefab = research.PastVariantAgePrefab = research.PastCrisisAgePrefab = research.PastVictoryAgePrefab = ageObj;
            // All five present-age fields get ageObj as well.
            research.PresentMainlineAgePrefab = research.PresentVariantAgePrefab = research.PresentCrisisAgePrefab = research.PresentVictoryAgePrefab = research.PresentNightmareAgePrefab = ageObj;
            // Future ages use the tech panel template, not the age template.
            research.FutureMainlineAgePrefab = research.FutureVariantAgePrefab = research.FutureCrisisAgePrefab = research.FutureVictoryAgePrefab = research.FutureNightmareAgePrefab = techPanelObj;
        }

        /// <summary>
        /// The timeline: the past, present and next ages' headers, the past and present age entries,
        /// and the future ages, each an entry from the template (its button opens the age's tech) with
        /// an arrow to it.
        /// </summary>
        private static void BuildTimelineDialog(AUIManager ui)
        {
            GameObject dialogObj = ui.TimelinePanel;
            // The dialog's ATimelineDialogPanel must already exist on ui.TimelinePanel, since
            // GetComponent is used.
            ATimelineDialogPanel timeline = dialogObj.GetComponent<ATimelineDialogPanel>();
            timeline.CloseButton = CreateButton("CloseButton", dialogObj, "UI-Close").gameObject;
            timeline.PastAgeColumn = CreateUI("PastAge", dialogObj);
            timeline.PastAgeHeaderText = CreateText("HeaderText", timeline.PastAgeColumn, null).gameObject;
            // The past and present entries are live children of their columns, while the future
            // entries come from the template made under PrefabsRoot().
            timeline.PastAgeEntry = CreateTimelineEntry("Entry", timeline.PastAgeColumn);
            // The present column object itself is not stored; only its header and entry are.
            GameObject presentObj = CreateUI("PresentAge", dialogObj);
            timeline.CurrentAgeHeaderText = CreateText("HeaderText", presentObj, null).gameObject;
            timeline.PresentAgeEntry = CreateTimelineEntry("Entry", presentObj);
            timeline.FutureAgesPanel = CreateUI("FutureAges", dialogObj);
            timeline.NextAgeHeaderText = CreateText("HeaderText", timeline.FutureAgesPanel, null).gameObject;
            // The anchor, the age container and the arrow container are siblings under
            // FutureAgesPanel.
            timeline.FutureAgeAnchor = CreateUI("Anchor", timeline.FutureAgesPanel);
            timeline.FutureAgeContainer = CreateUI("Ages", timeline.FutureAgesPanel);
            timeline.ArrowContainerPanel = CreateUI("Arrows", timeline.FutureAgesPanel);
            timeline.TimelineEntryPrefab = CreateTimelineEntry("TimelineEntry", PrefabsRoot());
            timeline.TimelineVector = CreateUI("Arrow", PrefabsRoot());
            // The arrow template gets a Vectrosity VectorObject2D, which the timeline uses to draw
            // arrows between ages.
            timeline.TimelineVector.AddComponent<VectorObject2D>();
        }

        /// <summary>An age on the timeline: title, image, status, its button, the selected frame and the warning icon.</summary>
        private static GameObject CreateTimelineEntry(string name, GameObject parent)
        {
            GameObject entryObj = CreateUI(name, parent);
            // A timeline entry carries three tooltips: one on the entry, one on its button and one
            // on the warning icon.
            entryObj.AddComponent<ATooltip>();
            ATimelineEntry entry = entryObj.AddComponent<ATimelineEntry>();
            entry.TitleText = CreateText("TitleText", entryObj, null).gameObject;
            entry.AgeImage = CreateImage("AgeImage", entryObj);
            entry.StatusText = CreateText("StatusText", entryObj, null).gameObject;
            // The button is created with a null key, so it gets no fixed label here.
            entry.ButtonObj = CreateButton("Button", entryObj, null).gameObject;
            entry.ButtonObj.AddComponent<ATooltip>();
            entry.SelectedFrame = CreateUI("SelectedFrame", entryObj);
            entry.WarningIcon = CreateUI("WarningIcon", entryObj);
            entry.WarningIcon.AddComponent<ATooltip>();
            return entryObj;
        }

        /// <summary>
        /// The diplomacy overview (one entry per known player, a click opens that player's view)
        /// and the player view with its declare-war and make-peace buttons.
        /// </summary>
        private static void BuildDiplomacyDialogs(AUIManager ui)
        {
            GameObject overviewObj = ui.DiplomacyOverviewDialog;
            // ADiplomacyOverviewDialog is added here, whereas the player view dialog below fetches
            // an existing APlayerViewDialog.
            ADiplomacyOverviewDialog overview = overviewObj.AddComponent<ADiplomacyOverviewDialog>();
            overview.CloseButton = CreateButton("CloseButton", overviewObj, "UI-Close").gameObject;
            overview.TitleText = CreateText("TitleText", overviewObj, "UI-Diplomacy").gameObject;
            overview.PlayerEntryContainer = CreateUI("Players", overviewObj);
            GameObject entryObj = CreateUI("PlayerOverviewEntry", PrefabsRoot());
            APlayerOverviewEntry entry = entryObj.AddComponent<APlayerOverviewEntry>();
            entry.MainButton = CreateButton("MainButton", entryObj, "UI-Diplomacy-ViewPlayer").gameObject;
            entry.MainButton.AddComponent<ATooltip>();
            // The player info helper sits on the same object as APlayerOverviewEntry, so each
            // entry carries both the click target and the player details.
            ADiplomacyPlayerInfoHelper info = entryObj.AddComponent<ADiplomacyPlayerInfoHelper>();
            info.PlayerName = CreateText("PlayerName", entryObj, null).gameObject;
            info.NationName = CreateText("NationName", entryObj, null).gameObject;
            info.RegionCountText = CreateText("RegionCountText", entryObj, null).gameObject;
            info.AgeText = CreateText("AgeText", entryObj, null).gameObject;
            info.OpinionValue = CreateText("OpinionValue", entryObj, null).gameObject;
            info.FlagDisplay = CreateImage("Flag", entryObj);
            info.SpecializationPanel = CreateUI("Specializations", entryObj);
            info.ReligionContainer = CreateUI("Religion", entryObj);
            info.ReligionIcon = CreateImage("ReligionIcon", info.ReligionContainer);
            info.ReligionIcon.AddComponent<ATooltip>();
            info.GovernmentIcon = CreateImage("GovernmentIcon", entryObj);
            info.GovernmentIcon.AddComponent<ATooltip>();
            info.DiplomaticRelationshipIcon = CreateImage("RelationshipIcon", entryObj);
            info.DiplomaticRelationshipIcon.AddComponent<ATooltip>();
            // This covers every relationship from DR_None up to, but not including, DR_Max. Each
            // icon path is built from the enum name, e.g. "UI/Icons/Diplomacy/DR_None".
            for (DiplomaticRelationship dr = DiplomaticRelationship.DR_None; dr < DiplomaticRelationship.DR_Max; dr++)
            {
                info.DipIconMap.Add(new ADiplomacyIconMapping { DipRel = dr, Icon = Resources.Load<Sprite>("UI/Icons/Diplomacy/" + dr) });
            }
            // All these parts belong to a single template, so every player entry shares this
            // layout.
            overview.PlayerEntryPrefab = entryObj;

            GameObject viewObj = ui.PlayerDiplomacyDialog;
            // The view's APlayerViewDialog must already exist on ui.PlayerDiplomacyDialog, since
            // it is fetched with GetComponent.
            APlayerViewDialog view = viewObj.GetComponent<APlayerViewDialog>();
            // The close button is bound to APlayerViewDialog.CloseDialog by name through nameof.
            AClickBinding.Bind(CreateButton("CloseButton", viewObj, "UI-Close"), view, nameof(APlayerViewDialog.CloseDialog));
            view.NameText = CreateText("NameText", viewObj, null).gameObject;
            view.RelationshipText = CreateText("RelationshipText", viewObj, null).gameObject;
            view.DeclareWarButton = CreateButton("DeclareWarButton", viewObj, "UI-Diplomacy-DeclareWar").gameObject;
            view.MakePeaceButton = CreateButton("MakePeaceButton", viewObj, "UI-Diplomacy-MakePeace").gameObject;
            // The open-borders and cancel-treaty buttons take their labels from player-action card
            // title keys rather than "UI-" keys.
            view.OpenBordersButton = CreateButton("OpenBordersButton", viewObj, "PLAYERACTIONS-DIPLO_OPENBORDERS-CardTitle").gameObject;
            view.CancelTreatyButton = CreateButton("CancelTreatyButton", viewObj, "PLAYERACTIONS-DIPLOTREATYCANCELUNILAT-CardTitle").gameObject;
        }

        /// <summary>
        /// The social fabric dialog (a meter entry per stat, with plus and minus) and the command
        /// column's buttons that open it, the religions and the megaprojects.
        /// </summary>
        private static void BuildSocialFabricDialog(AUIManager ui)
        {
            GameObject dialogObj = ui.SocialFabricDialog;
            // The dialog component is added here, so ui.SocialFabricDialog starts as an empty
            // object.
            ASocialFabricDialog dialog = dialogObj.AddComponent<ASocialFabricDialog>();
            dialog.TitleTextObj = CreateText("TitleText", dialogObj, null).gameObject;
            dialog.PointsTextObj = CreateText("PointsText", dialogObj, null).gameObject;
            dialog.HelpTextObj = CreateText("HelpText", dialogObj, null).gameObject;
            dialog.StatPanel = CreateUI("Stats", dialogObj);
            dialog.CancelButton = CreateButton("CancelButton", dialogObj, "UI-SocialFabricPanel-Cancel").gameObject;
            dialog.AcceptButton = CreateButton("AcceptButton", dialogObj, "UI-SocialFabricPanel-Accept").gameObject;
            dialog.CloseButton = CreateButton("CloseButton", dialogObj, "UI-Close").gameObject;
            // The stat template holds its icon, texts, fill meter, max glow and plus/minus
            // buttons.
            GameObject statObj = CreateUI("SocialStatEntry", PrefabsRoot());
            ASocialStatEntry stat = statObj.AddComponent<ASocialStatEntry>();
            stat.StatIcon = CreateImage("Icon", statObj);
            stat.StatDisplayName = CreateText("NameText", statObj, null).gameObject;
            stat.StatDescriptionText = CreateText("DescriptionText", statObj, null).gameObject;
            stat.StatValText = CreateText("ValueText", statObj, null).gameObject;
            stat.StatFillMeter = CreateImage("FillMeter", statObj);
            stat.MaxMeterGlow = CreateUI("MaxMeterGlow", statObj);
            stat.ButtonPlus = CreateButton("PlusButton", statObj, null).gameObject;
            stat.ButtonMinus = CreateButton("MinusButton", statObj, null).gameObject;
            // The entry is its own tooltip panel, and the ATooltip it needs is added on the next
            // line.
            stat.TooltipPanel = statObj;
            statObj.AddComponent<ATooltip>();
            dialog.StatPanelPrefab = statObj;

            // Each tuple gives a module type, the name of an AUIManager method and a key. For
            // example, CCM_Religion makes an object "CCM_Religion" whose button calls
            // ShowReligionOverviewDialog; the factions module is built the same way.
            foreach ((CommandColumnModuleType moduleType, string method, string locKey) in new[] { (CommandColumnModuleType.CCM_SocialFabric, nameof(AUIManager.ShowSocialFabricDialog), "UI-SocialFabricPanel-Title"), (CommandColumnModuleType.CCM_Religion, nameof(AUIManager.ShowReligionOverviewDialog), "UI-Religions"), (CommandColumnModuleType.CCM_Megaproject, nameof(AUIManager.ShowMegaprojectDialog), "UI-Megaprojects"), (CommandColumnModuleType.CCM_Factions, nameof(AUIManager.ShowFactionDialog), "UI-Factions") })
            {
                // Modules are parented to ui.CommandColumn, so they appear in the command column,
                // not in the dialog.
                GameObject moduleObj = CreateUI(moduleType.ToString(), ui.CommandColumn);
                moduleObj.AddComponent<ACommandColumnModule>().ModuleType = moduleType;
                AClickBinding.Bind(CreateButton("Button", moduleObj, locKey), ui, method);
            }
        }

        /// <summary>The megaproject dialog's stage list: a stage button (label, icon, the button) per stage.</summary>
        private static void BuildMegaprojectDialog(AUIManager ui)
        {
            GameObject dialogObj = ui.MegaprojectViewDialog;
            // The dialog's AMegaprojectViewDialog must already exist on ui.MegaprojectViewDialog,
            // since GetComponent is used.
            AMegaprojectViewDialog dialog = dialogObj.GetComponent<AMegaprojectViewDialog>();
            AClickBinding.Bind(CreateButton("CloseButton", dialogObj, "UI-Close"), dialog, nameof(AMegaprojectViewDialog.CloseDialog));
            dialog.StageContainer = CreateUI("Stages", dialogObj);
            // The stage template is a wrapper whose button, label and icon are separate children.
            GameObject stageObj = CreateUI("StageButton", PrefabsRoot());
            AMegaprojectStageButton stage = stageObj.AddComponent<AMegaprojectStageButton>();
            stage.ButtonObj = CreateButton("Button", stageObj, null).gameObject;
            stage.Label = CreateText("Label", stageObj, null).gameObject;
            stage.Icon = CreateImage("Icon", stageObj);
            dialog.StageButtonPrefab = stageObj;
        }

        /// <summary>The vassal panel: name (and renaming), flag, integration, prosperity, population, buildings, yields.</summary>
        private static void BuildVassalPanel(AUIManager ui)
        {
            GameObject panelObj = ui.VassalPanel;
            // AVassalPanel is added here, so ui.VassalPanel starts without it.
            AVassalPanel panel = panelObj.AddComponent<AVassalPanel>();
            panel.CloseButton = CreateButton("CloseButton", panelObj, "UI-Close").gameObject;
            panel.RegionNameLabel = CreateText("RegionNameLabel", panelObj, null).gameObject;
            panel.RegionNameInputField = CreateUI("RegionNameInputField", panelObj);
            // CreateText returns a text type the TMP input field accepts as its textComponent, so
            // the input field displays through that child.
            TMP_InputField nameField = panel.RegionNameInputField.AddComponent<TMP_InputField>();
            panel.RegionNameInputPlaceholder = CreateText("Placeholder", panel.RegionNameInputField, null).gameObject;
            nameField.textComponent = CreateText("Text", panel.RegionNameInputField, null);
            // RegionNameInputText is the same object as the field's text component.
            panel.RegionNameInputText = nameField.textComponent.gameObject;
            // The caret the engine's input field makes beside its text; the end of the edit reads it
            CreateUI("Caret", panel.RegionNameInputField);
            panel.RegionRenameButton = CreateButton("RegionRenameButton", panelObj, "UI-VassalPanel-Rename").gameObject;
            panel.FlagImage = CreateImage("FlagImage", panelObj);
            panel.CycleArrowBack = CreateButton("CycleArrowBack", panelObj, "UI-Back").gameObject;
            panel.CycleArrowForward = CreateButton("CycleArrowForward", panelObj, "UI-Next").gameObject;
            panel.IntegrationMeterPanel = CreateUI("IntegrationMeterPanel", panelObj);
            panel.IntegrationMeterPanel.AddComponent<ATooltip>();
            panel.IntegrationStatusText = CreateText("IntegrationStatusText", panel.IntegrationMeterPanel, null).gameObject;
            panel.IntegrationTurnsRemaining = CreateText("IntegrationTurnsRemaining", panel.IntegrationMeterPanel, null).gameObject;
            // The fill and the preview fill are sibling images on the meter panel.
            panel.IntegrationMeterFill = CreateImage("IntegrationMeterFill", panel.IntegrationMeterPanel);
            panel.IntegrationMeterFillPreview = CreateImage("IntegrationMeterFillPreview", panel.IntegrationMeterPanel);
            // The valid and invalid integrate buttons share one key, and each has its own "Cost"
            // text child.
            panel.IntegrationCompleteButton = CreateButton("IntegrationCompleteButton", panelObj, "TILEACTIONS-VASSAL_INTEGRATE-CardTitle").gameObject;
            panel.IntegrationCompleteButton.AddComponent<ATooltip>();
            panel.IntegrationButtonCostResourceValue = CreateText("Cost", panel.IntegrationCompleteButton, null).gameObject;
            panel.IntegrationCompleteButtonInvalid = CreateButton("IntegrationCompleteButtonInvalid", panelObj, "TILEACTIONS-VASSAL_INTEGRATE-CardTitle").gameObject;
            panel.IntegrationCompleteButtonInvalid.AddComponent<ATooltip>();
            panel.IntegrationButtonCostResourceValueInvalid = CreateText("Cost", panel.IntegrationCompleteButtonInvalid, null).gameObject;
            panel.ProsperityValue = CreateText("ProsperityValue", panelObj, null).gameObject;
            panel.ProsperityLabel = CreateText("ProsperityLabel", panelObj, "UI-VassalPanel-Prosperity").gameObject;
            panel.ProsperityLabel.AddComponent<ATooltip>();
            panel.PopulationValue = CreateText("PopulationValue", panelObj, null).gameObject;
            panel.BuildingPanel = CreateUI("BuildingPanel", panelObj);
            panel.BuildingContainer = CreateUI("Buildings", panel.BuildingPanel);
            GameObject building = CreateDisplayButton("BuildingEntry", PrefabsRoot());
            // Like the output element, the building template's icon is a plain UI object that gets
            // its Image afterwards.
            building.GetComponent<ASimpleDisplayElement>().Icon = CreateUI("Icon", building);
            building.GetComponent<ASimpleDisplayElement>().Icon.AddComponent<Image>();
            panel.BuildingEntryPrefab = building;
            panel.DestroyButton = CreateButton("DestroyButton", panelObj, "UI-VassalPanel-Destroy").gameObject;
            panel.DestroyButton.AddComponent<ATooltip>();
            panel.DestroyButtonCostResourceValue = CreateText("Cost", panel.DestroyButton, null).gameObject;
            // The resources and domain XP blocks repeat the region info panel's layout: a panel,
            // an "Entries" child and a text entry template.
            panel.ResourcesPanel = CreateUI("ResourcesPanel", panelObj);
            panel.ResourcesPanelContainer = CreateUI("Entries", panel.ResourcesPanel);
            panel.DomainXPPanel = CreateUI("DomainXPPanel", panelObj);
            panel.DomainXPPanelContainer = CreateUI("Entries", panel.DomainXPPanel);
            panel.ResourceEntryPrefab = CreateText("ResourceEntry", PrefabsRoot(), null).gameObject;
        }

        /// <summary>The religion overview: a line per religion (name, followers, birthplace, controller); the religion create dialog.</summary>
        private static void BuildReligionOverviewDialog(AUIManager ui)
        {
            GameObject dialogObj = ui.ReligionOverviewDialog;
            // AReligionOverviewDialog is added here, so the dialog object starts without it.
            AReligionOverviewDialog dialog = dialogObj.AddComponent<AReligionOverviewDialog>();
            dialog.CloseButton = CreateButton("CloseButton", dialogObj, "UI-Close").gameObject;
            dialog.ReligionEntryContainer = CreateUI("Religions", dialogObj);
            GameObject entryObj = CreateUI("ReligionEntry", PrefabsRoot());
            AReligionOverviewEntry entry = entryObj.AddComponent<AReligionOverviewEntry>();
            entry.ReligionNameText = CreateText("NameText", entryObj, null).gameObject;
            entry.FollowersText = CreateText("FollowersText", entryObj, null).gameObject;
            entry.BirthplaceText = CreateText("BirthplaceText", entryObj, null).gameObject;
            entry.ControllerText = CreateText("ControllerText", entryObj, null).gameObject;
            entry.ReligionIcon = CreateImage("Icon", entryObj);
            entry.ControllerFlag = CreateImage("ControllerFlag", entryObj);
            // The entry is its own tooltip panel, and it gets its ATooltip on the next line.
            entry.TooltipPanel = entryObj;
            entryObj.AddComponent<ATooltip>();
            dialog.ReligionEntryPrefab = entryObj;

            // The dialog that founds a religion: a default one from the picker, or a custom name, temple name and icon
            GameObject createObj = ui.ReligionCreateDialog;
            // The create dialog's component is also added here. Its dropdown, input fields and
            // buttons are stored as GameObjects.
            AReligionCreateDialog create = createObj.AddComponent<AReligionCreateDialog>();
            create.ReligionNameText = CreateText("ReligionNameText", createObj, null).gameObject;
            create.ReligionIcon = CreateImage("ReligionIcon", createObj);
            create.PickerDropdown = CreateDropdown("PickerDropdown", createObj).gameObject;
            create.CustomNameInput = CreateInputField("CustomNameInput", createObj).gameObject;
            create.Building1NameInput = CreateInputField("Building1NameInput", createObj).gameObject;
            create.IconCycleButtonNext = CreateButton("IconCycleButtonNext", createObj, "UI-Next").gameObject;
            create.IconCycleButtonPrev = CreateButton("IconCycleButtonPrev", createObj, "UI-Back").gameObject;
            create.CreateButton = CreateButton("CreateButton", createObj, "UI-Religion-Create").gameObject;
            create.CancelButton = CreateButton("CancelButton", createObj, "UI-Cancel").gameObject;
            create.CloseButton = CreateButton("CloseButton", createObj, "UI-Close").gameObject;
        }

        /// <summary>
        /// Builds a row template under PrefabsRoot() whose ACityPanelWorkerRow caps the row at
        /// maxEntries.
        /// </summary>
        private static GameObject CreateWorkerRowPrefab(string name, int maxEntries)
        {
            GameObject row = CreateUI(name, PrefabsRoot());
            row.AddComponent<ACityPanelWorkerRow>().MaxEntries = maxEntries;
            return row;
        }

        /// <summary>A goods display: icon, count and tooltip.</summary>
        private static GameObject CreateGoodsDisplayPrefab(string name)
        {
            GameObject obj = CreateUI(name, PrefabsRoot());
            AGoodsDisplayEntry display = obj.AddComponent<AGoodsDisplayEntry>();
            display.Icon = CreateImage("Icon", obj);
            display.CountText = CreateText("CountText", obj, null).gameObject;
            // The entry redirects its tooltip to itself, and the ATooltip is added on the same
            // object.
            display.TooltipRedirector = obj;
            obj.AddComponent<ATooltip>();
            // These are a base width of 40 and a step of 8; the goods panel's container width of
            // 400 is set in BuildCityWorkersTab.
            display.BaseWidth = 40f;
            display.StackWidthDelta = 8f;
            return obj;
        }
    }
}
