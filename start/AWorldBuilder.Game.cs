// The start's scene builder, game part: the game world and the in-game UI canvas, built as prefabs the launch instantiates.
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo.Start
{
    public static partial class AWorldBuilder
    {
        /// <summary>
        /// The root object's name; every other name in the world is a child of this object, so
        /// paths into the built world start here.
        /// </summary>
        public const string cGameWorldName = "GameWorld";
        public const string cGameUIName = "UICanvas";
        public const string cPlayerTemplateName = "PlayerTemplate";

        /// <summary>
        /// The game world prefab: the AGame object (with its game data) and, as its children, the
        /// managers, the locations root (named "Locations"), the graveyard and green room locations and
        /// the shared attachments. The player template (AGame.NewPlayerPrefab) is a separate prefab, so
        /// instantiating the world does not make a player.
        /// </summary>
        public static GameObject BuildGameWorldPrefab()
        {
            // The world is parented under the prefabs root. It stays a template there until the
            // launch instantiates it.
            GameObject world = CreateChild(cGameWorldName, PrefabsRoot());

            AGame game = world.AddComponent<AGame>();
            // The game's starting data (scene settings): how often each national spirit and government was chosen
            AGameData gameData = world.AddComponent<AGameData>();
            // The loop seeds one zero entry per listed choice, so the count keys exist before any
            // choice is recorded. For example, "SAGES" gives the key AGame.cDomainSelectionCount +
            // "-SAGES" with Value 0.
            foreach (string spec in new[] { "SAGES", "GOVCHIEFDOM" })
            {
                gameData.StartingData.Add(new AGameDataEntry { Key = AGame.cDomainSelectionCount + "-" + spec, Value = 0f });
            }
            game.ColorProfileXML = LoadData("Data/ColorProfiles");
            game.GameValuesXML = LoadData("Data/GameValues");
            game.NamesXML = LoadData("Data/Names");
            game.AutoExecuteCommands = true;
            game.AutoSkipHumanTurns = false;
            game.DebugViewAIPlayers = false;
            game.ShouldDoAutosaves = false;
            // The player template is built here and stored as a reference only. It sits under the
            // prefabs root, not under the world, so cloning the world never clones a player.
            game.NewPlayerPrefab = BuildPlayerTemplate();
            // The locations root is an empty child. Locations made during play are parented to
            // whatever object this field holds.
            game.LocationsRoot = CreateChild("Locations", world);
            // The graveyard and green room hold entities off the map: hidden locations, with no phase updates
            game.Graveyard = CreateChild("Graveyard", world).AddComponent<ALocation>();
            game.Graveyard.IsHiddenLocation = true;
            game.GreenRoom = CreateChild("GreenRoom", world).AddComponent<ALocation>();
            game.GreenRoom.IsHiddenLocation = true;
            GameObject shared = CreateChild("SharedAttachments", world);
            // The entity cards attach shared things to (named "SharedAttachments" in card targets)
            shared.AddComponent<AEntity>().TypeID = ACardEffect.cSpecialEntitySharedAttachments;
            shared.AddComponent<AGameData>();
            game.SharedAttachments = shared;
            game.BattlefieldAttachmentPoint = CreateChild("BattlefieldAttachmentPoint", world);
            // These prefabs go under the prefabs root rather than the world. Instantiating the
            // world therefore does not make copies of them; they stay templates for the game to
            // clone.
            game.DataMeterPrefab = CreateChild("DataMeter", PrefabsRoot());
            game.DebugMarkerPrefab = CreateChild("DebugMarker", PrefabsRoot());
            // If Resources.Load finds no asset at a path, it returns null and the field is left
            // null. No check is made here.
            game.ConstructionSprite = Resources.Load<Sprite>("UI/Icons/Construction");
            game.LocationDefaultMat = Resources.Load<Material>("Materials/LocationDefault");
            game.LocationHoverMat = Resources.Load<Material>("Materials/LocationHover");

            // Managers; the deck manager holds one container per deck file, loaded as it wakes
            ADeckManager decks = Manager<ADeckManager>(world);
            // The loop makes one container object per text asset in the decks folder, named
            // "Deck-" plus the asset's name. An empty folder gives a deck manager with no
            // containers.
            foreach (TextAsset deckFile in LoadAllData("Data/Decks"))
            {
                ADeckContainer container = CreateChild("Deck-" + deckFile.name, decks.gameObject).AddComponent<ADeckContainer>();
                container.DeckXML = deckFile;
                // The event deck is drawn from in a new order each game
                container.ShuffleAtGameStart = deckFile.name == "EVENTS";
            }
            Manager<ATechManager>(world);
            // The manager is created first and then its XML field is set on the returned
            // component. The same one-line pattern repeats for the other managers that take a data
            // file.
            Manager<AGoodsManager>(world).GoodsInfoXML = LoadData("Data/Goods");
            AAlertManager alerts = Manager<AAlertManager>(world);
            alerts.AlertWorldPrefab = CreateChild("AlertWorld", PrefabsRoot());
            alerts.AlertForcedHomePrefab = CreateChild("AlertForcedHome", PrefabsRoot());
            Manager<APopulationManager>(world).NeedInfoXML = LoadData("Data/NeedInfo");
            Manager<AActivityManager>(world);
            Manager<AUnitManager>(world);
            Manager<APathManager>(world);
            Manager<AFactionManager>(world);
            Manager<AFXManager>(world);
            // The map's ambient sound: the centre channel on its own source, the wind on another
            GameObject ambientObj = CreateChild("AmbientSoundManager", world);
            // The first AudioSource sits on the manager's own object. The wind source is a
            // separate AudioSource on the child "AmbientWind", so the two channels can play
            // independently.
            ambientObj.AddComponent<AudioSource>();
            ambientObj.AddComponent<AAmbientSoundManager>().AmbientWindSource = CreateChild("AmbientWind", ambientObj).AddComponent<AudioSource>();
            ASpriteManager sprites = Manager<ASpriteManager>(world);
            // All public Sprite fields of the sprite manager that are still null are filled from
            // "UI/Icons/Slots/" plus the field's name; see SetSprites.
            SetSprites(sprites, "UI/Icons/Slots/");
            Manager<AResourceManager>(world);
            Manager<ADiceManager>(world).DieFlyoffPrefab = CreateChild("DieFlyoff", PrefabsRoot());
            Manager<AGameEventManager>(world);
            // A serializable field is never null in a scene
            Manager<AGameConstants>(world).Cheats = new ACheatFlags();
            AEnvironmentActorManager environment = Manager<AEnvironmentActorManager>(world);
            environment.EnvironmentActorXML = LoadData("Data/EnvironmentActors");
            // The empty lists give consumers something to iterate instead of null. Nothing is
            // added to them here, so they stay empty until filled elsewhere.
            environment.TreeMaterials = new List<Material>();
            ASocketMeshManager sockets = Manager<ASocketMeshManager>(world);
            sockets.SocketMeshXMLs = new List<TextAsset>();
            sockets.SocketPriorityXMLs = new List<TextAsset>();
            ALightingManager lighting = Manager<ALightingManager>(world);
            // The directional light is its own child of the world, and the lighting manager keeps
            // the reference. Instances of the world therefore each carry their own light.
            lighting.DirectionalLight = CreateChild("DirectionalLight", world).AddComponent<Light>();
            lighting.WaterMaterials = new List<Material>();
            lighting.CloudMaterial = Resources.Load<Material>("Materials/Clouds");
            lighting.BattlefieldCloudMaterial = Resources.Load<Material>("Materials/BattlefieldClouds");
            // The default lighting profile is an ALightingProfile component on its own child
            // object, not an asset.
            lighting.DefaultLightingProfile = CreateChild("DefaultLightingProfile", world).AddComponent<ALightingProfile>();
            Manager<ALooseMeshManager>(world);
            Manager<AMath>(world);
            Manager<AInfopediaData>(world).InfopediaXML = LoadData("Data/Infopedia");
            // The overlay object prefab gets a MeshFilter and a MeshRenderer with the air overlay
            // material, so a clone of it can draw a mesh straight away.
            AAirCombatOverlay airOverlay = Manager<AAirCombatOverlay>(world);
            airOverlay.OverlayObjectPrefab = CreateChild("AirOverlayObject", PrefabsRoot());
            airOverlay.OverlayObjectPrefab.AddComponent<MeshFilter>();
            airOverlay.OverlayObjectPrefab.AddComponent<MeshRenderer>().sharedMaterial = Resources.Load<Material>("Materials/AirOverlay");
            airOverlay.NoAirMoveAllowedOverlayPrefab = CreateChild("NoAirMoveAllowedOverlay", PrefabsRoot());
            AMapController map = Manager<AMapController>(world);
            map.TerrainTypesXML = LoadData("Data/TerrainTypes");
            // The ID matches the name of the prefab registered as "Entities/Misc/TILE_EMPTY" in
            // RegisterResourcePrefabs; changing one without the other breaks that link.
            map.EmptySettledTileID = "TILE_EMPTY";
            Manager<AMeshTerrain>(world);
            // The camera is made before the input handler so it can be handed over at once. Its
            // transform is set after the handler exists because the height comes from the handler.
            Camera camera = CreateChild("GameCamera", world).AddComponent<Camera>();
            AInputHandler input = Manager<AInputHandler>(world);
            input.GameCamera = camera;
            // A strategy camera: at its highest zoom, looking north and down at the map with the
            // tilt the game's static billboards face (50 degrees), so the screen's up runs north
            camera.transform.position = new Vector3(0f, input.MaxCameraHeight, 0f);
            camera.transform.rotation = Quaternion.Euler(50f, 0f, 0f);
            Manager<ACommandManager>(world);
            Manager<ACombatManager>(world);
            // LoadAllData returns a list; ToArray copies it into the array field the entity info
            // manager takes. Every text asset in "Data/Entities" becomes one entry.
            Manager<AEntityInfoManager>(world).EntityInfoXMLs = LoadAllData("Data/Entities").ToArray();
            Manager<ALandmarkManager>(world).LandmarksXML = LoadData("Data/Landmarks");
            Manager<ACrisisManager>(world);
            Manager<ADestroyOnTurnEndManager>(world);
            Manager<ATelemetryManager>(world);
            Manager<AMegaprojectManager>(world).MegaprojectsXML = LoadData("Data/Megaprojects");

            // Registration runs after the world is complete, and both calls add objects under the
            // prefabs root, not under the world.
            RegisterResourcePrefabs();
            // This reads "Data/Entities" a second time and parses each asset's text itself,
            // independently of the entity info manager's copy.
            RegisterSelectableEntityPrefabs();
            return world;
        }

        /// <summary>
        /// The prefabs the game loads by path from Resources: the region event trigger (with no
        /// events of its own), the text and item flyoffs, the world overlay text, the region overlay's
        /// expansion arrow and cost display (each a text), the marker that follows the pointer while a
        /// power is aimed at a region, and the empty settled tile.
        /// </summary>
        private static void RegisterResourcePrefabs()
        {
            // The trigger carries only an AGameEventTrigger with nothing configured, so any events
            // come from whatever the game sets on its instances.
            GameObject trigger = CreateChild("CommonRegionTrigger", PrefabsRoot());
            trigger.AddComponent<AGameEventTrigger>();
            Resources.Register("Events/Triggers/CommonRegionTrigger", trigger);

            // The text flyoff uses a world-space TextMeshPro with its MeshRenderer, plus a child
            // SpriteRenderer named "SortLayerSprite".
            GameObject textFlyoff = CreateChild("TextFlyoff", PrefabsRoot());
            textFlyoff.AddComponent<MeshRenderer>();
            textFlyoff.AddComponent<TextMeshPro>();
            CreateChild("SortLayerSprite", textFlyoff).AddComponent<SpriteRenderer>();
            // InterpLength 1 with KillObject true sets the flyoff's interpolation length to 1 and
            // marks the object to be destroyed when that interpolation ends, so a flyoff cleans
            // itself up.
            AInterpolateTo textMove = textFlyoff.AddComponent<AInterpolateTo>();
            textMove.InterpLength = 1f;
            textMove.KillObject = true;
            Resources.Register("Misc/TextFlyoff", textFlyoff);

            // The item flyoff works like the text flyoff but draws a sprite; it uses the same
            // interpolation length and self-destruct setting.
            GameObject itemFlyoff = CreateChild("ItemFlyoff", PrefabsRoot());
            itemFlyoff.AddComponent<SpriteRenderer>();
            AInterpolateTo itemMove = itemFlyoff.AddComponent<AInterpolateTo>();
            itemMove.InterpLength = 1f;
            itemMove.KillObject = true;
            Resources.Register("Prefabs/ItemFlyoff", itemFlyoff);

            // Unlike the other entries, the overlay text is a UI object (CreateUI) with a
            // TextMeshProUGUI, so it is meant to be placed under a canvas.
            GameObject overlayText = CreateUI("WorldOverlayText", PrefabsRoot());
            overlayText.AddComponent<TextMeshProUGUI>();
            Resources.Register("Prefabs/UI/WorldOverlayText", overlayText);

            // The arrow keeps its text on a child named "Text", while the cost display carries its
            // TextMeshPro on its own root. Code that looks up the text component must use the
            // matching path.
            GameObject expansionArrow = CreateChild("ExpansionArrow", PrefabsRoot());
            CreateChild("Text", expansionArrow).AddComponent<TextMeshPro>();
            Resources.Register("Misc/ExpansionArrow", expansionArrow);
            GameObject expansionCost = CreateChild("ExpansionCostDisplay", PrefabsRoot());
            expansionCost.AddComponent<TextMeshPro>();
            Resources.Register("Misc/ExpansionCostDisplay", expansionCost);
            // The region target is registered as an empty object with no components.
            Resources.Register("RegionTarget", CreateChild("RegionTarget", PrefabsRoot()));

            // The empty settled tile a region's new location gets, with two worker slots
            GameObject settled = CreateChild("TILE_EMPTY", PrefabsRoot());
            // TileSlots starts as a new list so the loop can append. Each slot is a child named
            // "TileSlot" that links back to this tile.
            AEntityTile settledTile = settled.AddComponent<AEntityTile>();
            settledTile.TileSlots = new List<ATileSlot>();
            // With 2 iterations, the slots get SlotIndex 0 and 1, and they are added in that
            // order. A slot's position in TileSlots therefore always equals its SlotIndex.
            for (int i = 0; i < 2; i++)
            {
                ATileSlot slot = CreateChild("TileSlot", settled).AddComponent<ATileSlot>();
                slot.SlotIndex = i;
                slot.Tile = settledTile;
                settledTile.TileSlots.Add(slot);
            }
            // The registered path "Entities/Misc/TILE_EMPTY" follows the same
            // "Entities/<kind>/<ID>" shape used for the entity models below.
            Resources.Register("Entities/Misc/TILE_EMPTY", settled);
        }

        /// <summary>
        /// The models of units, cities and towns (loaded by AEntity.GetPrefabNameForEntityType's path,
        /// "Entities/&lt;kind&gt;/&lt;type ID&gt;"): each can be clicked on the map to select it.
        /// </summary>
        private static void RegisterSelectableEntityPrefabs()
        {
            // Each entity data file is scanned as plain text, not parsed as XML. Only the tag
            // patterns below decide which models are made.
            foreach (TextAsset entities in LoadAllData("Data/Entities"))
            {
                // The lazy "(.*?)" together with Singleline lets one match span line breaks while
                // stopping at the first closing tag. Each EntityInfo block is therefore matched on
                // its own, even when a file holds many.
                foreach (System.Text.RegularExpressions.Match info in System.Text.RegularExpressions.Regex.Matches(entities.text, "<EntityInfo>(.*?)</EntityInfo>", System.Text.RegularExpressions.RegexOptions.Singleline))
                {
                    string body = info.Groups[1].Value;
                    // Only the first <ID> element in the block is used. An ID with a '<' in it
                    // would not match and the block is skipped.
                    System.Text.RegularExpressions.Match id = System.Text.RegularExpressions.Regex.Match(body, "<ID>([^<]+)</ID>");
                    // Tags are recognised by exact text: the tag constant wrapped in <string>
                    // elements. Extra whitespace inside the element would not match.
                    bool isUnit = body.Contains("<string>" + AEntity.cTagUnit + "</string>");
                    bool isCity = body.Contains("<string>" + AEntity.cTagCityCenter + "</string>") || body.Contains("<string>" + AEntity.cTagTown + "</string>");
                    // Blocks with no ID, or that are neither a unit nor a city centre or town, are
                    // skipped. Only clickable kinds get a model.
                    if (!id.Success || (!isUnit && !isCity))
                    {
                        continue;
                    }
                    // The folder is chosen in order: units first, then anything tagged as a
                    // building, else "Misc". For example, a town tagged as a building lands at
                    // "Entities/Buildings/<ID>", while a town without that tag goes to
                    // "Entities/Misc/<ID>".
                    string kind = isUnit ? "Units" : (body.Contains("<string>" + AEntity.cTagBuilding + "</string>") ? "Buildings" : "Misc");
                    // The model object is named after the entity's ID and is parented under the
                    // prefabs root. A second block with the same ID makes a second object and
                    // registers it under the same path.
                    GameObject model = CreateChild(id.Groups[1].Value, PrefabsRoot());
                    model.AddComponent<ASelectable>();
                    // The air test is an exact text match on the UnitLayer element and runs
                    // independently of the kind chosen above.
                    if (body.Contains("<UnitLayer>" + AGame.cUnitLayerAir + "</UnitLayer>"))
                    {
                        // An air unit's model flies in its formation
                        model.AddComponent<AEntityCharacter>().UnitFormation = CreateChild("Formation", model).AddComponent<AUnitFormation>();
                    }
                    // The city check comes before the town check, so a block tagged both as a city
                    // centre and as a town is built only as a city.
                    if (body.Contains("<string>" + AEntity.cTagCityCenter + "</string>"))
                    {
                        // A city centre's model carries the city and its workers
                        model.AddComponent<AWorkerManager>();
                        model.AddComponent<ACity>();
                        // BuildCityFrame adds the city's own parts to the model after ACity has
                        // been added.
                        BuildCityFrame(model);
                    }
                    else if (body.Contains("<string>" + AEntity.cTagTown + "</string>"))
                    {
                        // A town's model is a building carrying the town (ATown reads its entity as a building)
                        model.AddComponent<AEntityBuilding>();
                        model.AddComponent<ATown>();
                    }
                    // The registered path is "Entities/" + kind + "/" + ID. For example, a unit
                    // with ID "X" is registered as "Entities/Units/X".
                    Resources.Register("Entities/" + kind + "/" + id.Groups[1].Value, model);
                }
            }
        }

        /// <summary>
        /// The player template AGame.CreatePlayer instantiates: the player, its game data, AI, domain,
        /// undo, culture powers, leaders, army groups and neutral AI.
        /// </summary>
        public static GameObject BuildPlayerTemplate()
        {
            // The template lives under the prefabs root, and it is the object stored in
            // AGame.NewPlayerPrefab.
            GameObject player = CreateChild(cPlayerTemplateName, PrefabsRoot());
            player.AddComponent<AGameData>();
            // The region overlay is a separate prefab, also under the prefabs root, with a mesh
            // and the region overlay material. The player keeps it only as a reference to clone.
            GameObject regionOverlay = CreateChild("RegionOverlay", PrefabsRoot());
            regionOverlay.AddComponent<MeshFilter>();
            regionOverlay.AddComponent<MeshRenderer>().sharedMaterial = Resources.Load<Material>("Materials/RegionOverlay");
            player.AddComponent<APlayer>().RegionOverlayPrefab = regionOverlay;
            player.AddComponent<APlayerAI>();
            player.AddComponent<ADomainManager>();
            player.AddComponent<AUndoManager>();
            ACulturePowerManager culture = player.AddComponent<ACulturePowerManager>();
            // LoadAllData treats the path as a folder. The check below covers the case where the
            // path names a single asset instead.
            culture.CulturePowerXMLs = LoadAllData("Data/CulturePowers");
            // If the folder form returns no assets but a single asset exists at that path, that
            // one asset becomes the only entry. If neither exists, the list stays empty.
            if (culture.CulturePowerXMLs.Count == 0 && LoadData("Data/CulturePowers") != null)
            {
                culture.CulturePowerXMLs.Add(LoadData("Data/CulturePowers"));
            }
            // The leaders data is loaded directly with Resources.Load rather than through
            // LoadData.
            player.AddComponent<ALeaderManager>().LeadersXML = Resources.Load<TextAsset>("Data/Leaders");
            player.AddComponent<AArmyGroupController>();
            player.AddComponent<ANeutralAI>();
            return player;
        }

        /// <summary>
        /// The in-game UI prefab: the canvas named "UICanvas" with AUIManager, and under it one object
        /// per panel or dialog field of AUIManager (named after the field), carrying the panel's own
        /// component where the game has one. Dialogs start hidden, panels shown.
        /// </summary>
        public static GameObject BuildGameUIPrefab()
        {
            // The canvas object is built under the prefabs root. Every panel below is either its
            // child or a separate prefab beside it.
            GameObject canvasObj = CreateUI(cGameUIName, PrefabsRoot());
            canvasObj.AddComponent<Canvas>();
            // UICanvas points back at the canvas object itself.
            AUIManager ui = canvasObj.AddComponent<AUIManager>();
            ui.UICanvas = canvasObj;
            // The font-size bounds are the pair (24, 36).
            ui.NotificationtFontSizeBounds = new Vector2(24f, 36f);
            ui.NotificationDuration = 2f;
            ui.TurnStartReminderInterval1 = 2f;
            ui.TurnStartReminderInterval2 = 0.5f;

            // The map is keyed by AUIManager field name. Several fields share one component type:
            // both game-over dialogs, the three event dialogs and the two age dialogs. A field
            // name not in this map gets an object with no panel component.
            Dictionary<string, Type> panelTypes = new Dictionary<string, Type>
            {
                { "LoggerOutputPanel", typeof(ALoggerOutputPanel) },
                { "NextTurnButton", typeof(ANextTurnButton) },
                { "MiscButtonPanel", typeof(AMiscButtonPanel) },
                { "UndoButton", typeof(AUndoButton) },
                { "BuilderButtonPanel", typeof(ABuilderButtonPanel) },
                { "ChatPanel", typeof(ALobbyChatPanel) },
                { "OutlinerPanel", typeof(AOutlinerPanel) },
                { "RegionInfoPanel2", typeof(ARegionInfoPanel2) },
                { "ArmyPanel", typeof(AArmyPanel) },
                { "CommandColumnHeader", typeof(ACommandColumnHeader) },
                { "CommandColumn", typeof(ACommandColumn) },
                { "TimelinePanel", typeof(ATimelineDialogPanel) },
                { "SelectedInfoPanel", typeof(ATileInfoPanel) },
                { "AlertPanel", typeof(AAlertPanel) },
                { "PlayerDiplomacyDialog", typeof(APlayerViewDialog) },
                { "ResearchDialog", typeof(AResearchDialog) },
                { "SpecialPowerPanel", typeof(ASpecialPowerPanel) },
                { "ResourcePanel2", typeof(AResourcePanel2) },
                { "CityPanel", typeof(ACityPanel) },
                { "MinimapPanel", typeof(AMinimapPanel) },
                { "GameMenu", typeof(ADialogBase) },
                { "EventPanel", typeof(AEventPanel) },
                { "PriorityAlertPanel", typeof(APriorityAlertPanel) },
                { "CombatViewer", typeof(ACombatViewerNew) },
                { "GameLog", typeof(AGameLog) },
                { "GameOverWinDialog", typeof(AGameOverDialog) },
                { "GameOverLoseDialog", typeof(AGameOverDialog) },
                { "InfopediaDialog", typeof(AInfopediaDialog) },
                { "TechViewDialog", typeof(ATechViewDialog) },
                { "DomainDialogPanel", typeof(ADomainDialogPanel2) },
                { "DebugDeckPanel", typeof(ADebugDeckPanel) },
                { "ExplorationEventDialog", typeof(ACardPlayDialog) },
                { "ChaosEventDialog", typeof(ACardPlayDialog) },
                { "InnovationEventDialog", typeof(ACardPlayDialog) },
                { "PlayerMessageDialog", typeof(APlayerMessageDialog) },
                { "CityLinkPickerDialog", typeof(ACityLinkPickerDialog) },
                { "AgeResearchCompleteDialog", typeof(AAgeNotificationDialog) },
                { "LeadingAgeDialog", typeof(AAgeNotificationDialog) },
            };
            // Names in this set stay active. Any other non-prefab object made by the loop is
            // deactivated. For example, "NextTurnButton" starts shown and "ResearchDialog" starts
            // hidden.
            HashSet<string> shownAtStart = new HashSet<string>
            {
                "LoggerOutputPanel", "NextTurnButton", "MiscButtonPanel", "UndoButton", "BuilderButtonPanel",
                "ChatPanel", "OutlinerPanel", "RegionInfoPanel2", "ArmyPanel", "CommandColumnHeader",
                "CommandColumn", "SelectedInfoPanel", "AlertPanel", "SpecialPowerPanel", "ResourcePanel2",
                "MinimapPanel", "NotificationText", "MultiplayerStatusText", "Watermark", "TurnCountPanel",
                "GoodsIconPanel", "WorldOverlayPanel", "EventTrackerPanel", "FPSText",
            };
            // Fields named here get their object under the prefabs root instead of the canvas.
            // They are templates to clone and are never deactivated by the loop.
            HashSet<string> prefabs = new HashSet<string>
            {
                "WorldTextMeshPrefab", "WorldOverlayPrefab", "HoverHaloPrefab", "PopupTextPrefab",
                "ResourceIconFlyoffPrefab", "CardFlyoffPrefab", "EventTrackerPrefab", "ObservedBattleFXPrefab",
            };
            // Fields named here are built as text objects through CreateText; all other canvas
            // fields get a bare UI object.
            HashSet<string> texts = new HashSet<string>
            {
                "NotificationText", "TurnStartReminderText", "TargetingModeText", "AITurnTextLabel",
                "HotseatBlockerText", "MultiplayerStatusText", "DebugInfoText", "AIStatusText", "FPSText",
                "MusicInfoTrackName", "MusicInfoExtra",
            };

            // The loop fills every public GameObject field of AUIManager by reflection. GetFields
            // returns the fields in no guaranteed order, so sibling order under the canvas is not
            // fixed; later code reaches the objects only through the fields.
            foreach (FieldInfo field in typeof(AUIManager).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                // Non-GameObject fields are skipped. So is any field that already holds an object,
                // so a value set before this loop is kept.
                if (field.FieldType != typeof(GameObject) || field.GetValue(ui) != null)
                {
                    continue;
                }
                string name = field.Name;
                // These four dialogs are skipped here: the message, save/load and hotseat
                // confirmation dialogs are created after BuildInGamePanels, and the options dialog
                // is left unset.
                if (name == "MessageDialog" || name == "SaveLoadDialog" || name == "OptionsDialog" || name == "HotseatSaveConfirmationDialog")
                {
                    continue;
                }
                GameObject obj;
                // The prefab test comes first, so a name in both the prefab set and the text set
                // would become a bare prefab, not a text.
                if (prefabs.Contains(name))
                {
                    obj = CreateUI(name, PrefabsRoot());
                }
                else if (texts.Contains(name))
                {
                    obj = CreateText(name, canvasObj, null).gameObject;
                }
                else
                {
                    obj = CreateUI(name, canvasObj);
                }
                Type panelType;
                // The panel's component is added right after the object is made, so later
                // GetComponent calls on the field find it. If a name is dropped from the map,
                // those calls return null.
                if (panelTypes.TryGetValue(name, out panelType))
                {
                    obj.AddComponent(panelType);
                }
                // Deactivation happens after the component is added. Objects for the text fields,
                // such as HotseatBlockerText, start hidden unless the code below turns them back
                // on.
                if (!prefabs.Contains(name) && !shownAtStart.Contains(name))
                {
                    obj.SetActive(false);
                }
                // The object is written back into the field it was named after. Everything below
                // reads the panels through these fields.
                field.SetValue(ui, obj);
            }

            // The watermark is a legacy text; the turn start reminder animates
            ui.Watermark.AddComponent<Text>();
            ui.TurnStartReminder.AddComponent<Animator>();
            ui.HotseatBlockerNextButton.AddComponent<Button>();
            // The button's label text uses the "UI-HotSeat-BlockerNextButton" key; the other
            // CreateText calls here pass null for it.
            CreateText("Text", ui.HotseatBlockerNextButton, "UI-HotSeat-BlockerNextButton");
            // The hotseat blocker holds its inner panel, which holds the text and the next button
            ui.HotseatInternalPanel.transform.SetParent(ui.HotseatBlockerPanel.transform, false);
            foreach (GameObject part in new[] { ui.HotseatBlockerText, ui.HotseatBlockerNextButton })
            {
                part.transform.SetParent(ui.HotseatInternalPanel.transform, false);
                // The loop above deactivated both parts because they are not in the shown set.
                // Turning them back on makes them appear whenever their parent panel is shown.
                part.SetActive(true);
            }
            // The next turn button is clicked; the AI turn banner shows the nation's flag and colour
            ui.NextTurnButton.AddComponent<Button>();
            // The label child is added beside the Button component on the same object.
            CreateText("Label", ui.NextTurnButton, null);
            ui.AITurnTextFlag.AddComponent<Image>();
            ui.AITurnTextColorStrip.AddComponent<Image>();
            // The banner's label, flag and strip show with its panel
            foreach (GameObject part in new[] { ui.AITurnTextLabel, ui.AITurnTextFlag, ui.AITurnTextColorStrip })
            {
                part.transform.SetParent(ui.AITurnTextPanel.transform, false);
                // As with the hotseat parts, these were deactivated by the loop. Reactivating them
                // after reparenting ties their visibility to the banner panel.
                part.SetActive(true);
            }
            // The targeting help text shows with its panel
            ui.TargetingModeText.transform.SetParent(ui.TargetingModePanel.transform, false);
            ui.TargetingModeText.SetActive(true);
            // GetComponent works here only because the loop added AUndoButton from the panel map.
            // This code must stay after the loop.
            AUndoButton undo = ui.UndoButton.GetComponent<AUndoButton>();
            // The undo button's click target is a child button. The tooltip goes on that child,
            // not on the panel.
            undo.ButtonObj = CreateButton("Button", ui.UndoButton, "UI-Options-UndoKey").gameObject;
            undo.ButtonObj.AddComponent<ATooltip>();
            undo.UndoActionImage = CreateImage("UndoActionImage", ui.UndoButton);
            ALobbyChatPanel chat = ui.ChatPanel.GetComponent<ALobbyChatPanel>();
            chat.ChatInput = CreateInputField("ChatInput", ui.ChatPanel).gameObject;
            ALoggerOutputPanel logger = ui.LoggerOutputPanel.GetComponent<ALoggerOutputPanel>();
            logger.TextContentsPanel = CreateUI("TextContents", ui.LoggerOutputPanel);
            // The log entry template goes under the prefabs root, so it is never part of the
            // visible canvas.
            logger.EntryPrefab = CreateText("LogEntry", PrefabsRoot(), null).gameObject;
            ACommandColumnHeader header = ui.CommandColumnHeader.GetComponent<ACommandColumnHeader>();
            header.TurnLabelText = CreateText("TurnLabelText", ui.CommandColumnHeader, null).gameObject;
            header.TurnNumberText = CreateText("TurnNumberText", ui.CommandColumnHeader, null).gameObject;
            header.YearLabelText = CreateText("YearLabelText", ui.CommandColumnHeader, null).gameObject;
            header.YearText = CreateText("YearText", ui.CommandColumnHeader, null).gameObject;
            header.CurrentAgeNameText = CreateText("CurrentAgeNameText", ui.CommandColumnHeader, null).gameObject;
            header.AgeRuleContainer = CreateUI("AgeRuleContainer", ui.CommandColumnHeader);
            // The age rule template is a text prefab with a tooltip, separate from the container
            // that holds its clones.
            header.AgeRulePrefab = CreateText("AgeRule", PrefabsRoot(), null).gameObject;
            header.AgeRulePrefab.AddComponent<ATooltip>();

            // The panel parts need the field objects and components made by the loop, so this call
            // must follow it.
            BuildInGamePanels(ui, canvasObj);

            // The dialogs shared with the main menu: message dialog, save/load dialog; the options
            // dialog is made from the options manager's prefab when the UI starts.
            ui.MessageDialog = CreateMessageDialog("MessageDialog", canvasObj).gameObject;
            ui.SaveLoadDialog = CreateSaveLoadDialog(canvasObj).gameObject;
            ui.HotseatSaveConfirmationDialog = CreateCloudSaveConfirmDialog("HotseatSaveConfirmationDialog", canvasObj).gameObject;
            return canvasObj;
        }

        /// <summary>
        /// The combat viewer's unit card prefab: the unit's display with its portrait, flash overlay,
        /// dead and routed markers (hidden) and health and command meters, and the damage flyoff.
        /// </summary>
        public static void BuildCombatUnitCard(ACombatViewerNew viewer)
        {
            // The card is a prefab under the prefabs root, and the viewer only keeps a reference
            // to it.
            GameObject card = CreateUI("CVUnit", PrefabsRoot());
            card.AddComponent<ACombatViewerUnit>();
            ACombatUnitDisplay display = card.AddComponent<ACombatUnitDisplay>();
            display.Portrait = CreateImage("Portrait", card);
            display.Overlay = CreateImage("Overlay", card);
            display.ShowIsDead = CreateImage("ShowIsDead", card);
            display.ShowIsRouted = CreateImage("ShowIsRouted", card);
            // The flash overlay and the dead and routed markers start hidden; only the portrait
            // and meters show on a fresh card.
            display.Overlay.SetActive(false);
            display.ShowIsDead.SetActive(false);
            display.ShowIsRouted.SetActive(false);
            // Each meter is a child holding an AMeterBarUI and a "BarImage" child. Meters is
            // appended in order, so index 0 is the health meter and index 1 the command meter.
            foreach (string meter in new[] { "HealthMeter", "CommandMeter" })
            {
                AMeterBarUI bar = CreateUI(meter, card).AddComponent<AMeterBarUI>();
                bar.BarImage = CreateImage("BarImage", bar.gameObject);
                display.Meters.Add(bar.gameObject);
            }
            viewer.CVUnitPrefab = card;
            // The damage flyoff uses a legacy Text component rather than a TextMeshPro.
            viewer.DamageFlyoffPrefab = CreateUI("DamageFlyoff", PrefabsRoot());
            viewer.DamageFlyoffPrefab.AddComponent<Text>();
        }

        /// <summary>
        /// The in-game panels' own parts: buttons, texts, containers and entry templates, the help
        /// dialog and the pop-up menu prefab.
        /// </summary>
        private static void BuildInGamePanels(AUIManager ui, GameObject canvasObj)
        {
            // An entry template: a button with a text
            GameObject entryPrefab = CreateButton("Entry", PrefabsRoot(), null).gameObject;

            // Each button is created under the panel and stored on its component. The third
            // argument is the label's text key.
            AMiscButtonPanel misc = ui.MiscButtonPanel.GetComponent<AMiscButtonPanel>();
            misc.SettingsButton = CreateButton("SettingsButton", ui.MiscButtonPanel, "UI-Settings");
            misc.DiplomacyButton = CreateButton("DiplomacyButton", ui.MiscButtonPanel, "UI-Diplomacy");
            misc.GameLogButton = CreateButton("GameLogButton", ui.MiscButtonPanel, "UI-GameLog");
            misc.TimelineButton = CreateButton("TimelineButton", ui.MiscButtonPanel, "UI-Timeline");
            misc.ResearchButton = CreateButton("ResearchButton", ui.MiscButtonPanel, "UI-Research");
            misc.InfopediaButton = CreateButton("InfopediaButton", ui.MiscButtonPanel, "UI-Infopedia");
            misc.HelpButton = CreateButton("HelpButton", ui.MiscButtonPanel, "UI-Help");

            ABuilderButtonPanel builder = ui.BuilderButtonPanel.GetComponent<ABuilderButtonPanel>();
            builder.BuilderButton = CreateButton("BuilderButton", ui.BuilderButtonPanel, "UI-Builder");
            // The alert indicator and the picker panel are bare UI children with no components of
            // their own.
            builder.AlertIndicator = CreateUI("AlertIndicator", ui.BuilderButtonPanel);
            builder.BuildImprovementPickerPanel = CreateUI("BuildImprovementPickerPanel", ui.BuilderButtonPanel);

            AArmyPanel army = ui.ArmyPanel.GetComponent<AArmyPanel>();
            army.TitleText = CreateText("TitleText", ui.ArmyPanel, null);
            army.UnitListContainer = CreateUI("Units", ui.ArmyPanel);
            // Units and actions use the same shared entry template but fill separate containers.
            army.UnitEntryPrefab = entryPrefab;
            army.ActionContainer = CreateUI("Actions", ui.ArmyPanel);
            army.ActionEntryPrefab = entryPrefab;
            // The selected unit's buffs: an icon each, with its turns left
            army.BuffPanel = CreateUI("Buffs", ui.ArmyPanel).AddComponent<ABuffPanel>();
            // The buff panel acts as its own container, so buff icons are added directly under it.
            army.BuffPanel.ContainerPanel = army.BuffPanel.gameObject;
            GameObject buffDisplay = CreateImage("BuffDisplay", PrefabsRoot());
            buffDisplay.AddComponent<ATooltip>();
            // The duration text is a legacy Text on a child of the buff icon, which also carries
            // the tooltip.
            CreateUI("DurationText", buffDisplay).AddComponent<Text>();
            army.BuffPanel.BuffDisplayPrefab = buffDisplay;

            ARegionInfoPanel2 region = ui.RegionInfoPanel2.GetComponent<ARegionInfoPanel2>();
            region.RegionNameText = CreateText("RegionNameText", ui.RegionInfoPanel2, null);
            region.RegionStatusText = CreateText("RegionStatusText", ui.RegionInfoPanel2, null);
            region.ResourcesPanel = CreateUI("ResourcesPanel", ui.RegionInfoPanel2);
            // Each "Entries" child is the container for rows, and its parent panel is the part
            // that is shown or hidden. For example, resource rows go under ResourcesPanel/Entries.
            region.ResourcesPanelContainer = CreateUI("Entries", region.ResourcesPanel);
            region.DomainXPPanel = CreateUI("DomainXPPanel", ui.RegionInfoPanel2);
            region.DomainXPPanelContainer = CreateUI("Entries", region.DomainXPPanel);
            region.ResourceEntryPrefab = CreateText("ResourceEntry", PrefabsRoot(), null).gameObject;

            ATileInfoPanel tileInfo = ui.SelectedInfoPanel.GetComponent<ATileInfoPanel>();
            tileInfo.TitleText = CreateText("TitleText", ui.SelectedInfoPanel, null);
            tileInfo.DetailText = CreateText("DetailText", ui.SelectedInfoPanel, null);

            // These builders read components already on the panel objects, so they too must run
            // after the field loop in BuildGameUIPrefab.
            BuildCityPanel(ui, entryPrefab);
            BuildResearchDialog(ui);
            BuildTimelineDialog(ui);
            BuildDiplomacyDialogs(ui);
            BuildSocialFabricDialog(ui);
            BuildVassalPanel(ui);
            BuildReligionOverviewDialog(ui);

            AOutlinerPanel outliner = ui.OutlinerPanel.GetComponent<AOutlinerPanel>();
            outliner.CityListContainer = CreateUI("Cities", ui.OutlinerPanel);
            outliner.UnitListContainer = CreateUI("Units", ui.OutlinerPanel);
            outliner.EntryPrefab = entryPrefab;

            AAlertPanel alertPanel = ui.AlertPanel.GetComponent<AAlertPanel>();
            alertPanel.EntryPrefab = entryPrefab;
            // The alert panel takes its container as a Transform, not as a GameObject.
            alertPanel.EntryContainer = CreateUI("Entries", ui.AlertPanel).transform;

            AResourcePanel2 resources = ui.ResourcePanel2.GetComponent<AResourcePanel2>();
            // The four keys and their texts are appended as a pair on each pass, so
            // ResourceKeys[i] always belongs with ResourceTexts[i]. Each text object is named
            // after its key.
            foreach (string key in new[] { APlayer.cResCoin, APlayer.cResKnowledge, APlayer.cResCulture, APlayer.cResImprovementPoints })
            {
                resources.ResourceKeys.Add(key);
                TextMeshProUGUI text = CreateText(key, ui.ResourcePanel2, null);
                text.gameObject.AddComponent<ATooltip>();
                resources.ResourceTexts.Add(text);
            }

            APriorityAlertPanel priority = ui.PriorityAlertPanel.GetComponent<APriorityAlertPanel>();
            priority.TitleText = CreateText("TitleText", ui.PriorityAlertPanel, null);
            priority.MessageText = CreateText("MessageText", ui.PriorityAlertPanel, null);

            // nameof ties the bound method to ACombatViewerNew.CloseDialog at compile time. The
            // bindings below that pass plain strings, such as "GoBack", are not checked that way.
            AClickBinding.Bind(CreateButton("CloseButton", ui.CombatViewer, "UI-Close"), ui.CombatViewer.GetComponent<ACombatViewerNew>(), nameof(ACombatViewerNew.CloseDialog));
            // The unit card prefab is built and handed to the viewer found on the CombatViewer
            // field.
            BuildCombatUnitCard(ui.CombatViewer.GetComponent<ACombatViewerNew>());

            AInfopediaDialog pedia = ui.InfopediaDialog.GetComponent<AInfopediaDialog>();
            pedia.TitleText = CreateText("TitleText", ui.InfopediaDialog, null);
            pedia.BodyText = CreateText("BodyText", ui.InfopediaDialog, null);
            // The topic image is a UI child with an Image component, not a sprite.
            pedia.TopicImage = CreateUI("TopicImage", ui.InfopediaDialog).AddComponent<Image>();
            pedia.RelatedContainer = CreateUI("Related", ui.InfopediaDialog);
            pedia.RelatedEntryPrefab = entryPrefab;
            AClickBinding.Bind(CreateButton("BackButton", ui.InfopediaDialog, "UI-Back"), pedia, "GoBack");
            AClickBinding.Bind(CreateButton("CloseButton", ui.InfopediaDialog, "UI-Close"), pedia, "CloseDialog");

            // The help dialog: text, title, image, its buttons (each a button whose label is "panel/label"),
            // the don't-show toggle and the history buttons
            AHelpDialog help = ui.ViewHelpDialog.AddComponent<AHelpDialog>();
            help.HelpTitleText = CreateText("HelpTitleText", ui.ViewHelpDialog, null).gameObject;
            help.HelpTextArea = CreateText("HelpTextArea", ui.ViewHelpDialog, null).gameObject;
            help.HelpImage = CreateImage("HelpImage", ui.ViewHelpDialog);
            help.HelpVideo = CreateUI("HelpVideo", ui.ViewHelpDialog);
            help.HelpVideo.AddComponent<UnityEngine.Video.VideoPlayer>();
            help.HelpButtonPanel = CreateUI("HelpButtonPanel", ui.ViewHelpDialog);
            GameObject helpButton = CreateImage("HelpButton", PrefabsRoot());
            helpButton.AddComponent<Button>();
            // The label sits on a child of a child, so the text is found at "panel/label" under
            // each help button clone.
            CreateText("label", CreateUI("panel", helpButton), null);
            help.ButtonPrefab = helpButton;
            help.HelpDontShowToggle = CreateUI("HelpDontShowToggle", ui.ViewHelpDialog);
            help.HelpDontShowToggle.AddComponent<Toggle>();
            help.HelpDontShowToggleText = CreateText("HelpDontShowToggleText", ui.ViewHelpDialog, null).gameObject;
            help.HelpCycleNextButton = CreateButton("HelpCycleNextButton", ui.ViewHelpDialog, "UI-Next").gameObject;
            help.HelpCyclePrevButton = CreateButton("HelpCyclePrevButton", ui.ViewHelpDialog, "UI-Back").gameObject;

            // The three command modules are created here, each named after its enum value, for
            // example "CCM_Tech". BuildCulturePowerPicker and BuildDomainEntries look them up
            // afterwards, so they must come after this loop.
            foreach (CommandColumnModuleType moduleType in new[] { CommandColumnModuleType.CCM_Tech, CommandColumnModuleType.CCM_Culture, CommandColumnModuleType.CCM_Domains })
            {
                GameObject moduleObj = CreateUI(moduleType.ToString(), ui.CommandColumn);
                ACommandColumnModule module = moduleObj.AddComponent<ACommandColumnModule>();
                module.ModuleType = moduleType;
                // Each module gets only a status text here. The culture and domain modules get
                // their other parts from the two builders below.
                module.StatusText = CreateText("StatusText", moduleObj, null);
            }
            BuildCulturePowerPicker(ui);
            BuildDomainEntries(ui);

            // The nation's special power: its charge text and meter, the turns left, the Fire button
            ASpecialPowerPanel power = ui.SpecialPowerPanel.GetComponent<ASpecialPowerPanel>();
            power.ChargingText = CreateText("ChargingText", ui.SpecialPowerPanel, null).gameObject;
            power.ChargingMeter = CreateImage("ChargingMeter", ui.SpecialPowerPanel);
            power.ChargeTimePanel = CreateUI("ChargeTimePanel", ui.SpecialPowerPanel);
            // The turns-left value sits inside ChargeTimePanel, so hiding that panel hides the
            // value too.
            power.ChargeTimeValue = CreateText("ChargeTimeValue", power.ChargeTimePanel, null).gameObject;
            power.FireButton = CreateButton("FireButton", ui.SpecialPowerPanel, "UI-SpecialPower-Fire").gameObject;
            power.FiringOverlay = CreateUI("FiringOverlay", ui.SpecialPowerPanel);

            AGameLog gameLog = ui.GameLog.GetComponent<AGameLog>();
            gameLog.EntryContainer = CreateUI("Entries", ui.GameLog);
            // The log line template is a text prefab under the prefabs root, cloned into the
            // "Entries" container.
            gameLog.EntryPrefab = CreateText("LogLine", PrefabsRoot(), null).gameObject;
            AClickBinding.Bind(CreateButton("CloseButton", ui.GameLog, "UI-Close"), gameLog, "CloseDialog");

            ADomainDialogPanel2 domainDialog = ui.DomainDialogPanel.GetComponent<ADomainDialogPanel2>();
            domainDialog.TitleText = CreateText("TitleText", ui.DomainDialogPanel, null);
            domainDialog.DetailText = CreateText("DetailText", ui.DomainDialogPanel, null);
            domainDialog.RewardContainer = CreateUI("Rewards", ui.DomainDialogPanel);
            domainDialog.RewardEntryPrefab = entryPrefab;
            AClickBinding.Bind(CreateButton("CloseButton", ui.DomainDialogPanel, "UI-Close"), domainDialog, nameof(ADomainDialogPanel2.CloseDialog));

            ABuildHelperDialog buildHelper = ui.BuildHelperDialog.AddComponent<ABuildHelperDialog>();
            buildHelper.TitleText = CreateText("TitleText", ui.BuildHelperDialog, null);
            buildHelper.EntryContainer = CreateUI("Entries", ui.BuildHelperDialog);
            buildHelper.EntryPrefab = entryPrefab;

            ANationalSpiritSelectDialog spirit = ui.NationalSpiritSelectDialog.AddComponent<ANationalSpiritSelectDialog>();
            spirit.TitleText = CreateText("TitleText", ui.NationalSpiritSelectDialog, null);
            spirit.EntryContainer = CreateUI("Entries", ui.NationalSpiritSelectDialog);
            spirit.EntryPrefab = entryPrefab;
            AClickBinding.Bind(CreateButton("CloseButton", ui.NationalSpiritSelectDialog, "UI-Close"), spirit, nameof(ANationalSpiritSelectDialog.CloseDialog));

            AFactionViewDialog factions = ui.FactionViewDialog.AddComponent<AFactionViewDialog>();
            factions.FactionText = CreateText("FactionText", ui.FactionViewDialog, null).gameObject;
            factions.StandingsText = CreateText("StandingsText", ui.FactionViewDialog, null).gameObject;
            factions.RewardsText = CreateText("RewardsText", ui.FactionViewDialog, null).gameObject;
            AClickBinding.Bind(CreateButton("CloseButton", ui.FactionViewDialog, "UI-Close"), factions, nameof(AFactionViewDialog.CloseDialog));
            // The launch animation object is a bare child of the megaproject dialog.
            // BuildMegaprojectDialog adds the rest of that dialog.
            ui.MegaprojectViewDialog.AddComponent<AMegaprojectViewDialog>().LaunchAnim = CreateUI("LaunchAnim", ui.MegaprojectViewDialog);
            BuildMegaprojectDialog(ui);

            ATechViewDialog techView = ui.TechViewDialog.GetComponent<ATechViewDialog>();
            techView.TitleText = CreateText("TitleText", ui.TechViewDialog, null).gameObject;
            techView.DescriptionText = CreateText("DescriptionText", ui.TechViewDialog, null).gameObject;
            techView.CostText = CreateText("CostText", ui.TechViewDialog, null).gameObject;
            // Both game-over dialogs are given the same parts; they differ only in which field
            // holds them.
            foreach (GameObject overDialog in new[] { ui.GameOverWinDialog, ui.GameOverLoseDialog })
            {
                AGameOverDialog gameOver = overDialog.GetComponent<AGameOverDialog>();
                gameOver.TitleText = CreateText("TitleText", overDialog, null);
                gameOver.DescriptionText = CreateText("DescriptionText", overDialog, null);
                AClickBinding.Bind(CreateButton("CloseButton", overDialog, "UI-Close"), gameOver, nameof(AGameOverDialog.CloseDialog));
            }
            // The age dialogs: the age's (or the leading nation's) title and its rules
            foreach (GameObject ageDialog in new[] { ui.AgeResearchCompleteDialog, ui.LeadingAgeDialog })
            {
                AAgeNotificationDialog age = ageDialog.GetComponent<AAgeNotificationDialog>();
                age.TitleText = CreateText("TitleText", ageDialog, null).gameObject;
                age.RulesText = CreateText("RulesText", ageDialog, null).gameObject;
                AClickBinding.Bind(CreateButton("CloseButton", ageDialog, "UI-Close"), age, nameof(AAgeNotificationDialog.CloseDialog));
            }
            // The city link picker: a display button per city the link can go to
            ACityLinkPickerDialog linkPicker = ui.CityLinkPickerDialog.GetComponent<ACityLinkPickerDialog>();
            // The title's text comes from the "UI-ImportExport-ChangeDestination" key instead of
            // being set at runtime.
            linkPicker.TitleTextObj = CreateText("TitleText", ui.CityLinkPickerDialog, "UI-ImportExport-ChangeDestination").gameObject;
            linkPicker.ListViewerPanel = CreateUI("Cities", ui.CityLinkPickerDialog);
            // Each city entry is a display button prefab, so it carries a label, a tooltip and
            // itself as the redirector (see CreateDisplayButton).
            linkPicker.ListViewerEntryPrefab = CreateDisplayButton("CityEntry", PrefabsRoot());
            linkPicker.CancelButton = CreateButton("CancelButton", ui.CityLinkPickerDialog, "UI-Cancel").gameObject;
            linkPicker.CloseButton = CreateButton("CloseButton", ui.CityLinkPickerDialog, "UI-Close").gameObject;
            // Once the result is closed to look at the map, this button brings it back
            ui.PostVictoryDialogButton.AddComponent<Button>();
            // The button's text comes from the "UI-GameOver-ShowResult" key. The button gets no
            // binding here.
            CreateText("Text", ui.PostVictoryDialogButton, "UI-GameOver-ShowResult");

            // The event dialogs: the card's title and text; the dialog adds a button per choice
            foreach (GameObject eventDialog in new[] { ui.ExplorationEventDialog, ui.ChaosEventDialog, ui.InnovationEventDialog })
            {
                ACardPlayDialog cardDialog = eventDialog.GetComponent<ACardPlayDialog>();
                cardDialog.TitleText = CreateText("TitleText", eventDialog, null);
                cardDialog.BodyText = CreateText("BodyText", eventDialog, null);
            }

            // The player message dialog: the sender's name, nation, flag and colour, the message's
            // title and texts, a dismiss button and the choice buttons (display elements whose button
            // redirector carries the button and its tooltip)
            APlayerMessageDialog pmDialog = ui.PlayerMessageDialog.GetComponent<APlayerMessageDialog>();
            pmDialog.CloseButton = CreateButton("CloseButton", ui.PlayerMessageDialog, "UI-Close").gameObject;
            pmDialog.PlayerNameText = CreateText("PlayerNameText", ui.PlayerMessageDialog, null).gameObject;
            pmDialog.PlayerPersonalityText = CreateText("PlayerPersonalityText", ui.PlayerMessageDialog, null).gameObject;
            pmDialog.PlayerNationText = CreateText("PlayerNationText", ui.PlayerMessageDialog, null).gameObject;
            pmDialog.PlayerColorStrip = CreateImage("PlayerColorStrip", ui.PlayerMessageDialog);
            pmDialog.FlagImage = CreateImage("FlagImage", ui.PlayerMessageDialog);
            pmDialog.MessageTitle = CreateText("MessageTitle", ui.PlayerMessageDialog, null).gameObject;
            pmDialog.MessageTitleSecondary = CreateText("MessageTitleSecondary", ui.PlayerMessageDialog, null).gameObject;
            pmDialog.MessageText = CreateText("MessageText", ui.PlayerMessageDialog, null).gameObject;
            pmDialog.MessageEffectsPanel = CreateUI("MessageEffectsPanel", ui.PlayerMessageDialog);
            pmDialog.MessageEffectsText = CreateText("MessageEffectsText", pmDialog.MessageEffectsPanel, null).gameObject;
            // All four buttons are display buttons with no text key passed, so their labels are
            // set at runtime.
            pmDialog.PlayerViewConfirmButton = CreateDisplayButton("PlayerViewConfirmButton", ui.PlayerMessageDialog);
            pmDialog.DeclineButton = CreateDisplayButton("DeclineButton", ui.PlayerMessageDialog);
            pmDialog.ChoiceButton1 = CreateDisplayButton("ChoiceButton1", ui.PlayerMessageDialog);
            pmDialog.ChoiceButton2 = CreateDisplayButton("ChoiceButton2", ui.PlayerMessageDialog);

            // The minimap sits in the screen's lower right corner
            RectTransform minimapRect = ui.MinimapPanel.GetComponent<RectTransform>();
            // The size is 200 by 200. The local position is (1800, 120), measured from the
            // canvas's centre.
            minimapRect.sizeDelta = new Vector2(200f, 200f);
            ui.MinimapPanel.transform.localPosition = new Vector3(1800f, 120f, 0f);

            // The game menu: back to the game
            AClickBinding.Bind(CreateButton("ResumeButton", ui.GameMenu, "UI-Resume"), ui.GameMenu.GetComponent<ADialogBase>(), "CloseDialog");

            // Pop-up menus (AUIManager.OpenMenu) go on the menu layer, made from the string list menu
            CreateUI("MenuLayerPanel", canvasObj);
            GameObject menu = CreateUI("StringListMenu", PrefabsRoot());
            AMenu menuComp = menu.AddComponent<AMenu>();
            menuComp.EntryPrefab = entryPrefab;
            // The string list menu reuses the shared entry template for its rows and is registered
            // as "UI/StringListMenu".
            Resources.Register("UI/StringListMenu", menu);
        }

        /// <summary>
        /// The domains module's entries, one per domain (its experience, named by its resource key),
        /// and the template of a chosen specialization's entry under it (its button opens the
        /// domain dialog; its alert counts the rewards to buy).
        /// </summary>
        private static void BuildDomainEntries(AUIManager ui)
        {
            // The spec entry template is built once under the prefabs root and shared by all six
            // domain entries.
            GameObject specPrefab = CreateUI("SpecEntry", PrefabsRoot());
            ACommandColumnSpecializationEntry spec = specPrefab.AddComponent<ACommandColumnSpecializationEntry>();
            spec.SpecButton = CreateButton("SpecButton", specPrefab, null).gameObject;
            spec.SpecButton.AddComponent<ATooltip>();
            spec.SpecIcon = CreateImage("SpecIcon", specPrefab);
            spec.SpecNameLabel = CreateText("SpecNameLabel", specPrefab, null).gameObject;
            spec.AlertIndicator = CreateUI("AlertIndicator", specPrefab);
            // The alert count text sits inside the alert indicator, so hiding the indicator hides
            // the count too.
            spec.AlertCountText = CreateText("AlertCountText", spec.AlertIndicator, null).gameObject;
            // The domains module must already exist under the command column; BuildInGamePanels
            // creates it before calling this method. If it were missing, module would be null and
            // the loop would throw.
            ACommandColumnModule module = ui.CommandColumn.GetComponent<ACommandColumn>().GetCommandModule(CommandColumnModuleType.CCM_Domains);
            foreach (string domain in new[] { ADomainManager.cDomainGovernment, ADomainManager.cDomainExploration, ADomainManager.cDomainWarfare, ADomainManager.cDomainArts, ADomainManager.cDomainEngineering, ADomainManager.cDomainDiplomacy })
            {
                GameObject entryObj = CreateUI(domain, module.gameObject);
                ACommandColumnDomainEntry entry = entryObj.AddComponent<ACommandColumnDomainEntry>();
                // The key is the game data resource prefix joined to the domain's name. For
                // example, domain "D" gives AGame.cGameDataResourcePrefix + "D".
                entry.DomainKey = AGame.cGameDataResourcePrefix + domain;
                entry.Label = CreateText("Label", entryObj, null);
                entry.SpecContainer = CreateUI("Specs", entryObj);
                entry.SpecEntryPrefab = specPrefab;
            }
        }

        /// <summary>
        /// The culture module's power picker flyout (lens buttons per domain, then the powers of
        /// the picked domain: culture and direct ones) and the button that opens it.
        /// </summary>
        private static void BuildCulturePowerPicker(AUIManager ui)
        {
            ACommandColumnModule module = ui.CommandColumn.GetComponent<ACommandColumn>().GetCommandModule(CommandColumnModuleType.CCM_Culture);
            // The open button is bound to AUIManager.ToggleCulturePowerPicker, and the picker it
            // toggles is a sibling under the same module.
            AClickBinding.Bind(CreateButton("CulturePowerButton", module.gameObject, "UI-CulturePowers"), ui, nameof(AUIManager.ToggleCulturePowerPicker));
            GameObject pickerObj = CreateUI("CulturePowerPicker", module.gameObject);
            ACulturePowerPicker picker = pickerObj.AddComponent<ACulturePowerPicker>();
            // The second power type filter is set to the direct type; the first filter is left at
            // whatever the component starts with.
            picker.PowerTypeFilter2 = CulturePowerType.CPT_Direct;
            picker.PickerHelpText = CreateText("PickerHelpText", pickerObj, null).gameObject;
            picker.PickerCloseButton = CreateButton("PickerCloseButton", pickerObj, "UI-Close").gameObject;
            picker.LensButtonPanel = CreateUI("LensButtonPanel", pickerObj);
            picker.PowerButtonPanel = CreateUI("PowerButtonPanel", pickerObj);
            picker.PowerButtonPanelOverflow = CreateUI("PowerButtonPanelOverflow", pickerObj);
            // Both templates are built the same way: an image with a button, a tooltip, a
            // "ButtonText" text and a hidden "IconImage". Only the field each one is stored in
            // differs.
            foreach (string prefabName in new[] { "LensButton", "PowerButton" })
            {
                GameObject buttonObj = CreateImage(prefabName, PrefabsRoot());
                buttonObj.AddComponent<Button>();
                buttonObj.AddComponent<ATooltip>();
                CreateText("ButtonText", buttonObj, null);
                // The icon starts inactive, so a clone shows no icon until code turns it on.
                CreateUI("IconImage", buttonObj).AddComponent<Image>().gameObject.SetActive(false);
                if (prefabName == "LensButton")
                {
                    picker.LensButtonPrefab = buttonObj;
                }
                else
                {
                    picker.PowerButtonPrefab = buttonObj;
                }
            }
            module.CulturePowerPicker = pickerObj;
            // The picker is hidden last, after every part has been built and wired to the module,
            // so it starts closed.
            pickerObj.SetActive(false);
        }

        /// <summary>
        /// The game menu's entries that leave the game's own panels: save, load, options and back
        /// to the main menu (those the UI template does not have yet).
        /// </summary>
        private static void AddGameMenuEntries(AUIManager ui, AApplicationState appState)
        {
            // Each button is added only if the menu has no direct child of that name. Calling this
            // twice does not duplicate buttons, and buttons already present keep their existing
            // bindings.
            GameObject menu = ui.GameMenu;
            if (menu.transform.Find("SaveButton") == null)
            {
                AClickBinding.Bind(CreateButton("SaveButton", menu, "UI-GameMenu-Save"), ui, nameof(AUIManager.ShowSaveGameDialog));
            }
            if (menu.transform.Find("LoadButton") == null)
            {
                AClickBinding.Bind(CreateButton("LoadButton", menu, "MainMenu-LoadButton"), ui, nameof(AUIManager.ShowLoadGameDialog));
            }
            if (menu.transform.Find("OptionsButton") == null)
            {
                AClickBinding.Bind(CreateButton("OptionsButton", menu, "MainMenu-SettingsButton"), ui, nameof(AUIManager.ShowOptionsDialog));
            }
            if (menu.transform.Find("MainMenuButton") == null)
            {
                // This binding's target is the application state's GoToMainMenu, not the UI
                // manager.
                AClickBinding.Bind(CreateButton("MainMenuButton", menu, "UI-GameMenu-MainMenu"), appState, nameof(AApplicationState.GoToMainMenu));
            }
        }

        // Helpers ---------------------------------------------------------------------------------------------

        /// <summary>A display element button: a button with its label, the button itself as the redirector (with a tooltip).</summary>
        private static GameObject CreateDisplayButton(string name, GameObject parent, string locKey = null)
        {
            // The label is passed through to CreateButton; when it is null, no text key is set.
            Button button = CreateButton(name, parent, locKey);
            button.gameObject.AddComponent<ATooltip>();
            ASimpleDisplayElement element = button.gameObject.AddComponent<ASimpleDisplayElement>();
            // The label is the text object that ButtonLabel finds on the new button.
            element.Label = ButtonLabel(button).gameObject;
            element.ButtonRedirector = button.gameObject;
            return button.gameObject;
        }

        /// <summary>
        /// The new object is parented with worldPositionStays false, so its local position,
        /// rotation and scale keep their defaults under the parent. A null parent throws here.
        /// </summary>
        private static GameObject CreateChild(string name, GameObject parent)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>A manager object under the world, named after its component.</summary>
        private static T Manager<T>(GameObject world) where T : Component
        {
            // The first character of the type name is removed. For example, ADeckManager gives
            // "DeckManager" and AMath gives "Math".
            string name = typeof(T).Name.Substring(1);
            return CreateChild(name, world).AddComponent<T>();
        }

        /// <summary>Every Sprite field of the component, from the folder (blank placeholders headless).</summary>
        private static void SetSprites(Component component, string folder)
        {
            // All public instance fields are read by reflection. Only Sprite fields that are still
            // null are filled, so any sprite already set is kept.
            foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (field.FieldType == typeof(Sprite) && field.GetValue(component) == null)
                {
                    // The path is the folder followed by the field's name. For a field named X,
                    // this loads "UI/Icons/Slots/X". If no sprite is found there, the field stays
                    // null.
                    field.SetValue(component, Resources.Load<Sprite>(folder + field.Name));
                }
            }
        }
    }
}
