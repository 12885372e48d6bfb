/*
 * Holds APlayer's shared lookup names: static strings naming player data entries, tunable game
 * values, card tags, triggers, stats, help topics and diplomacy data, plus a few numeric
 * constants. It then defines small helper types used by the AI: power target evaluations,
 * serializable AI state, candidate actions, filter and scorer delegate pairs, and diplomatic
 * weight settings. The strings are the keys, not the values behind them. Most game-value keys
 * start with "#", and most fields whose names end in Root or Prefix hold text ending in "-" or
 * "_". Every APlayer field except those in one const declaration is public static but neither
 * const nor readonly, so any code can reassign it at run time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Ceras;

using TMPro;
using System.Runtime.CompilerServices;
using Random = System.Random;
using MechanicsFileDataEntry = System.Collections.Generic.KeyValuePair<string, object>;
using MechanicsFileData = System.Collections.Generic.Dictionary<string, object>;

namespace ElveNo
{
    public partial class APlayer : MonoBehaviour, IPhaseUpdater
    {

        // ---- AData keys ----
        public static string cActionPointsBonus = "ActionPointsBonus", cResKnowledge = "ResKnowledge", cResCulture = "ResCulture",
        cResCoin = "ResCoin", cResImprovementPoints = "ResImprovementPoints", cResSpecialists = "ResSpecialists", cResArcana = "ResArcana", cResChaos = "ResChaos", cResInnovation = "ResInnovation", cResDomain = "ResDomain",
        cResSocialFabricWildcardPoints = "ResSocialFabricWildcard", cResSpecialPowerCharge = "ResSpecialPowerCharge", cResMonumentProgress = "ResMonumentProgress", cResColonyShipProgress = "ResColonyShipProgress",

		cCultureNeeded = "StatCultureNeeded",
		cUpkeepPrefix = "Upkeep-",
		cUpkeepModifierPrefix = "UpkeepModifier-",
		cTotalUpkeep = "Upkeep-Total", cUnitUpkeep = "Upkeep-Unit", cImprovementUpkeep = "Upkeep-Improvement", cCapBuildingUpkeep = "Upkeep-CapBuilding",
		cCityUpkeep = "Upkeep-City", cTownUpkeep = "Upkeep-Town",
		cUpkeepModifierTypeProgressiveByEntityCount = "ProgessiveByEntityCount",
		cUpkeepModifierTypeProgressiveByPlayerData = "ProgressiveByPlayerData",
		cUpkeepRemovePriority = "UpkeepRemovePriority",

		cBonusResource = "BonusResource",
		cWorkableBonus = "WorkableBonus",
		cReportVal = "ReportVal", cIncomeVal = "IncomeVal",

		cMoveDiscoveryCounter = "MoveDiscoveryCounter",
		cStandardPlayerAction = "StandardPlayerAction", cEnvoyRequiredAction = "EnvoyPlayerAction",
		cEmbassyRequiredAction = "EmbassyRequiredAction",
		cPendingEventTimer = "EventTimer",

		cStatAIAlignment = "StatAIAlignment";

        // ---- game values ----
        public static string cGameValCultureStartCap = "#CULTURE_START_CAP", cGameValCultureCapIncrease = "#CULTURE_CAP_INCREASE",
            cGameValCultureTownExpansionVal = "#CULTURE_TOWN_EXPANSION", cGameValCultureTownExpandTerritoryRange = "#CULTURE_TOWN_EXPANSION_RANGE",
			cGameValCultureTownPromotionCap = "#TOWN_PROMOTION_CAP",
			cGameValCultureUpkeepProgressiveExponent = "#CULTURE_UPKEEP_PROGRESSIVE_EXPONENT",
			cGameValCultureUpkeepBasePerRegion = "#CULTURE_UPKEEP_BASE_PER_REGION",
		cGameValCultureUpkeepFreeRegions = "#CULTURE_UPKEEP_FREE_REGIONS",

		cGameValAgeAdvanceDiscount = "#TECH_AGE_ADVANCE_DISCOUNT",
			cGameValTechDiscountFromOtherPlayers = "#TECH_DISCOUNT_OTHER_PLAYERS",
			cGameValTechAgeDiscountBase = "#TECH_AGE_DISCOUNT_BASE",
			cGameValTechAgeDiscountExponent = "#TECH_AGE_DISCOUNT_EXPONENT",
			cGameValTechSpecificTechDiscount = "#TECH_DISCOUNT_SPECIFIC_TECH",
		cTechDiscountSpecificTechDataRoot = "TechDiscount-",
			cGameValTechSpeedReductionStandard = "#TECH_SPEED_REDUCTION_STANDARD",
			cGameValTechSpeedReductionAges = "#TECH_SPEED_REDUCTION_AGES",

		cGameValConstructionCostScalar = "#CONSTRUCTION_COST_SCALAR",
		cGameValStartCapRoot = "#START_CAP_",
		cGameValPowerCostCap = "#POWER_COST_CAP",
		cGameValRushConversion = "#RUSH_CONVERSION",
		cGameValDiplomaticActionInterval = "#DIPLOMATIC_ACTION_INTERVAL",
		cGameValMaxReligionCount = "#MAX_RELIGION_COUNT",

		cGameValRegionLimit = "#REGION_LIMIT",
		cGameValChaosPerRegionAboveLimit = "#CHAOS_PER_REGION_ABOVE_LIMIT",
		cGameValueChaosCap = "#CHAOS_CAP", cGameValueInnovationCap = "#INNOVATION_CAP", cGameValueChaosMin = "#CHAOS_MIN",
		cGameValueChaosPerTurnMin = "#CHAOS_PER_TURN_MIN", cGameValueInnovationAgeReward = "#INNOVATION_AGE_REWARD",
		cGameValueRegionInvasionChaos = "#CHAOS_FROM_REGION_CONQUEST",

		cGameValueBorderVisionRange = "#BORDER_VISION",

		cGameValueConquerUnrestPenalty = "#CONQUER_UNREST_PENALTY", cGameValueConquerUnrestDuration = "#CONQUER_UNREST_DURATION",
		cGameValPopLossOnConquestFactor = "#CONQUER_POP_LOSS_FACTOR",
		cGameValLootPerRegionPop = "#CONQUER_LOOT_PER_POP", cGameValLootPerRegionSize = "#CONQUER_LOOT_PER_TILE", cGameValTownLootPerTownLevel = "#CONQUER_TOWN_LOOT_PER_LEVEL", cGameValTownLootPerRegionSize = "#CONQUER_TOWN_LOOT_PER_REGION_TILE",

		cGameValueUnitUpkeepFactor = "#UNIT_UPKEEP_FACTOR", cGameValueDomainXPPerCombatUnit = "#DOMAIN_XP_PER_COMBAT_UNIT", cGameValueDomainXPOnFirstContact = "#DOMAIN_XP_ON_FIRST_CONTACT",
		cGameValueUnitUpgradeConversionFactor = "#UNIT_UPGRADE_CONVERSION_FACTOR", cGameValueRelationshipFakevalHumanPlayer = "RELATIONSHIP_FAKEVAL_HUMAN_PLAYER", cGameValueMaxRoadTileDistance = "#MAX_ROAD_TILE_DISTANCE",
		cGameValueMaxRoadPathLength = "#MAX_ROAD_PATH_LENGTH", cGameValueImprovementDestroyRefund = "#IMPROVEMENT_DESTROY_REFUND_PERCENTAGE",

		cGameValueImportMarkup = "#TRADE_IMPORT_MARKUP", cGameValueExportMarkup = "#TRADE_EXPORT_MARKUP",
		cGameValueTradeMinimumDistanceFactor = "#TRADE_MINIMUM_DISTANCE_FACTOR", cGameValueTradeMaximumDistanceFactor = "#TRADE_MAXIMUM_DISTANCE_FACTOR",
		cGameValueTradeMinimumDistance = "#TRADE_MINIMUM_DISTANCE", cGameValueTradeMaximumDistance = "#TRADE_MAXIMUM_DISTANCE",
		cGameValueTradeCostFactorPerExtraSource = "#TRADE_COST_FACTOR_PER_EXTRA_SOURCE", cGameValueTradeCostFactorPerExtraSourceLimit = "#TRADE_COST_FACTOR_PER_EXTRA_SOURCE_LIMIT",
		cGameValueTradeIncomeScaleFromForeignMerchants = "#TRADE_INCOME_SCALE_FROM_FOREIGN_MERCHANTS",
		cGameValueMinimumCombatEffectiveness = "#COMBAT_MINIMUM_EFFECTIVENESS",

		cGameValueGameStartLandmarksPerPlayer = "#LANDMARKS_PER_PLAYER", cGameValueGameStartLandmarkMinDist = "#LANDMARK_MIN_DIST", cGameValueGameStartLandmarkMaxDist = "#LANDMARK_MAX_DIST",
        cGameValueReligionBonusPopulationRewardAtFull = "#RELIGION_BONUS_POPULATION_REWARD_AT_FULL", cGameValueReligionBonusBirthplaceRewardAtFull = "#RELIGION_BONUS_BIRTHPLACE_REWARD_AT_FULL", cGameValueReligionBonusPerAdditionalBirthplace = "#RELIGION_BONUS_BIRTHPLACE_ADDITIONAL_CONTROLLED", cGameValueReligionFaithGeneratedPerReligiousPopulation = "#RELIGION_FAITH_GENERATED_PER_RELIGIOUS_POPULATION",

		cGameValueSocialFabricStartValue = "#SOCIAL_FABRIC_START_VALUE", cGameValueSocialFabricMaxValue = "#SOCIAL_FABRIC_MAX_VALUE", cGameValueSocialFabricBonusIncomePerPoint = "#SOCIAL_FABRIC_BONUS_INCOME_PER_POINT",
        cGameValueSocialFabricPenaltyIncomePerPoint = "#SOCIAL_FABRIC_PENALTY_UNREST_PER_POINT", cGameValueSocialFabricExpansionCostReduction = "#SOCIAL_FABRIC_EXPANSION_COST_REDUCTION", cGameValueSocialFabricTechCostReduction = "#SOCIAL_FABRIC_TECH_COST_REDUCTION", cGameValueSocialFabricUnitUpkeepCostReduction = "#SOCIAL_FABRIC_UNIT_UPKEEP_COST_REDUCTION", cGameValueSocialFabricImprovementCostReduction = "#SOCIAL_FABRIC_IMPROVEMENT_COST_REDUCTION", cGameValueSocialFabricUnrestReduction = "#SOCIAL_FABRIC_UNREST_REDUCTION",
		cGameValuePopulationLimitPerRegionLevel = "#POPULATION_LIMIT_PER_REGION_LEVEL",

		cGameValSustainCultureBaseCost = "#SUSTAIN_CULTURE_COST_BASE",
		cGameValRushCultureCostPerPoint = "#RUSH_CULTURE_COST_PER_POINT", cGameValRushCultureMeterNeeded = "#RUSH_CULTURE_METER_NEEDED",
		cGameValRushTechCostPerPoint = "#RUSH_TECH_COST_PER_POINT", cGameValRushTechMeterNeeded = "#RUSH_TECH_METER_NEEDED",

		cGameValCombatXPSurvivor = "#COMBAT_XP_SURVIVOR", cGameValCombatXPWinner = "#COMBAT_XP_WINNER",

		cGameValueFortifyDefenseFactor = "#FORTIFY_DEFENSE_FACTOR", cGameValueFortifyAttackFactor = "#FORTIFY_ATTACK_FACTOR", cGameValueFortifyPassiveXP = "#FORTIFY_PASSIVE_XP",
		cGameValueAmphibDefenseFactor = "#AMPHIB_DEFENSE_FACTOR", cGameValueAmphibAttackFactor = "#AMPHIB_ATTACK_FACTOR",

		cGameValueInterestIncomeRoot = "#INTEREST_INCOME_", cGameValueInterestCapRoot = "#INTEREST_CAP_",
		cGameValueSocialFabricBonusWildcards = "#SOCIAL_FABRIC_AGE_COMPLETION_BONUS",

		cGameValueAirInterceptHealthThreshold = "#AIR_INTERCEPT_HEALTH_THRESHOLD",

		cGameValueSpecializationFirstSelectBonusStrength = "#SPEC_FIRST_SELECT_BONUS", cGameValueSpecializationFirstSelectBonusBase = "#SPEC_FIRST_SELECT_BASE",
		cGameValueLandmarkQuestXPPerLevel = "#QUEST_XP_PER_LANDMARK_LEVEL", cGameValueMegaprojectBonusChanceRoot = "#MEGAPROJECT_BONUS_CHANCE_",

		cGameValueDemandCoinFactor = "#DEMAND_COIN_FACTOR", cGameValueDemandCoinMinimumPerAge = "#DEMAND_COIN_MINIMUM_PER_AGE",
		cGameValueDiplomacyIncomeRelationshipThreshold = "#DIPLO_INCOME_RELATIONSHIP_THRESHOLD", cGameValueDiplomacyIncomePerQualifyingPlayer = "#DIPLO_INCOME_PER_QUALIFYING_PLAYER",

		cGameValueStrengthScorePerVassalPop = "#STRENGTH_SCORE_PER_VASSAL_POP", cGameValueStrengthScorePerRegionPop = "#STRENGTH_SCORE_PER_REGION_POP",
		cGameValueStrengthScorePerControlledLocation = "#STRENGTH_SCORE_PER_CONTROLLED_LOCATION", cGameValueStrengthScorePerTown = "#STRENGTH_SCORE_PER_TOWN", cGameValueStrengthScorePerCompletedTech = "#STRENGTH_SCORE_PER_COMPLETED_TECH", cGameValueStrengthScorePerUnitAge = "#STRENGTH_SCORE_PER_UNIT_AGE",

		cGameValueWarningIntervalImprovementPoints = "#WARNING_INTERVAL_IMPROVEMENT_POINTS", cGameValueWarningThresholdImprovementPoints = "#WARNING_THRESHOLD_IMPROVEMENT_POINTS",
		cGameValueWarningThresholdSpecialists = "#WARNING_THRESHOLD_SPECIALISTS", cGameValueWarningMinTurnImprovementPoints = "#WARNING_MINTURN_IMPROVEMENT_POINTS",

		cGameValueTurnCountLimit = "#TURN_COUNT_LIMIT", cGameValueTurnCountWarning = "#TURN_COUNT_WARNING";


        // ---- card tags ----
        public static string cCardTagAbilityMouseoverAttack = "AbilityMouseoverAttack", cCardTagUseUnitAsAbilityTarget = "UseUnitAsAbilityTarget",
            cCardTagShowTechNotification = "ShowTechNotification", cCardTagAgeBaseTech = "AgeBaseTech", cCardTagHiddenAction = "HiddenAction",
            cCardTagPersistentActionAutoRepeat = "PersistentActionAutoRepeat", cCardTagTechRepeatable = "TechRepeatable";

        // ---- spawn entity IDs
        public static string cSpawnTownEntity = "B_TOWN";


        // Stats - player resource data
        public static string cCurrentAge = "CurrentAge",
            cConstructionCostFactor = "ConstructionCostFactor",
            cProjectOutputFactor = "ProjectOutputFactor",
            cSelectedAgeAdvance = "SelectedAgeAdvance", cPlayerFlag = "PlayerFlag", cTechCompletion = "TechCompletion", cPlayerNoUpkeep = "PlayerNoUpkeep",
            cProductionBoostFactor = "ProductionBoostFactor", cTotalEntityTypeCount = "TotalEntityTypeCount",
            cLastPowerUsedTurn = "LastPowerUsedTurn";

        // Diplomacy
        public static string cPlayerRelationship = "PlayerRelationship", cDiplomaticRelationship = "DiplomaticRelationship", cDiplomaticRelationshipCountRoot = "DRCount-",
            cHasSentPlayerAction = "HasSentPlayerAction", cNextDiplomaticActionAvailable = "NextDiplomaticActionAvailable",
            cDiplomacyLocked = "DiplomacyLocked", cDiplomaticAction = "DiplomaticAction",
            cDiplomaticActionEnabled = "DiplomacyEnabled", cEnabledDiplomacyCount = "EnabledDiplomacyCount", cHasEmbassy = "HasEmbassy",
            cIsPuppet = "IsPuppet", cHasTreaty = "HasTreaty", cHasCloudComputingPact = "HasCloudComputingPact";

        // Buff codes
        public static string cEnableDiplomacyBuffID = "DiplomacyEnabledBuff";

        // Card Names
        public static string cCancelTreatyAction = "PLAYERACTIONS-DIPLOTREATYCANCELUNILAT";

        // Card Tags
        public static string cCardTagTreatyAction = "TreatyAction";

        // Call To War
        public static string cLastTurnAtPeace = "LastTurnAtPeace";

        // Influence
        public static string cCountAggressorJustified = "WarCountAggressorJustified", cCountAggressorAny = "WarCountAggressorAny";
        /// <summary>
        /// cCountLimit holds a key-like name, while the two cCountLimitType fields hold the plain
        /// words "Region" and "Nation". Any code comparing against them must match that exact text
        /// and case.
        /// </summary>
        public static string cCountLimit = "CountLimit", cCountLimitTypeRegion = "Region", cCountLimitTypeNation = "Nation";
        /// <summary>
        /// "RegionCount" is a different string from cStatRegionCount ("StatRegionCount") among the
        /// stat names, so the two address different entries and are not interchangeable.
        /// </summary>
        public static string cRegionCount = "RegionCount";

        // Starting Data
        public static string cConsumeGoodBonus = "ConsumeGoodBonus", cPlayerStartingUnit = "StartingUnit", cPlayerStartingBuilding = "StartingBuilding";
        /// <summary>
        /// The three values share the stem "PersistentAction", with "DataTrigger" or "Card"
        /// appended. The per-region key on the next line extends the same stem.
        /// </summary>
        public static string cPersistentAction = "PersistentAction", cPersistentActionDataTrigger = "PersistentActionDataTrigger", cPersistentActionCard = "PersistentActionCard";
        public static string cPersistentActionCardPerRegion = "PersistentActionCardPerRegion"; // add these actions on regions under your control.

        // Religion
        public static string cPlayerReligionSpecialVal = "{PlayerReligion}", cPlayerReligion = "PlayerReligion", cControlledReligionGlobalPopFrac = "ControlledReligionGlobalPopFrac",
            cStateReligionGlobalPop = "SameReligionGlobalPop";

        // Social Fabric
        public static string cSocialFabricValue = "SocialFabricValue", cSocialFabricActive = "SocialFabricActive";

        // Partial Unlocks
        public static string cPartialUnlock = "PartialUnlock", cPartialUnlockTech = "PartialUnlockTech";

        // Docks
        public static string cDocksUpgradeLine = "UpgradeLine-Docks", cDocksTransportRegionTilesMin = "#AI_DOCKS_TRANSPORTREGION_MIN",
        cTransportLoadAbilityUnlocked = "TransportLoadAbilityUnlocked", cTransportLoadTerrainType = "TransportLoadTerrainType";

        // Culture Sustain
        public static string cSustainCulture = "SustainCulture", cCanSustainCulture = "CanSustainCulture", cCurrentSustainCultureCost = "CurrentSustainCultureCost", cTurnEndCultureVal = "TurnEndCultureVal";
        // Culture Rush
        public static string cCanRushCulture = "CanRushCulture", cCultureRushCost = "CultureRushCost", cCultureRushPointsNeeded = "CultureRushPointsNeeded";
        // Production Rush
        public static string cCanRushProduction = "CanRushProduction";
        // Tech Rush
        public static string cTechRushCost = "TechRushCost", cTechRushPointsNeeded = "TechRushPointsNeeded", cCanRushTech = "CanRushTech";

        // Air Units
        public static string cAirUnitsUnlocked = "AirUnitsUnlocked";

        // Strength
        public static string cTotalPopulation = "TotalPopulation", cTotalOtherPopulation = "TotalOtherPopulation", cTotalOtherPopulationRatio = "TotalOtherPopulationRatio";
        /// <summary>
        /// Mirrors the population trio just above: one key for the player's own total, one for
        /// everyone else's total, and one for the ratio between them.
        /// </summary>
        public static string cTotalStrength = "TotalStrength", cTotalOtherStrength = "TotalOtherStrength", cTotalOtherStrengthRatio = "TotalOtherStrengthRatio";
        /// <summary>
        /// Kept under its own key, separate from cTotalOtherStrengthRatio, so the two ratios can
        /// hold different values at the same time.
        /// </summary>
        public static string cTotalOtherFactionStrengthRatio = "TotalOtherFactionStrengthRatio";
        public static string cTotalStrengthVsTopRivalRatio = "TotalStrengthVsTopRivalRatio";
        /// <summary>
        /// Short sub-keys for the parts of the strength breakdown. Each lines up with one
        /// #STRENGTH_SCORE_PER_ game value above: region pop, vassal pop, controlled locations,
        /// towns and completed techs. "Units" pairs with the per-unit-age score.
        /// </summary>
        public static string cStrengthDetailsRegionPop = "RegionPop", cStrengthDetailsVassalPop = "VassalPop", cStrengthDetailsControlledLocs = "ControlledLocations",
                                    cStrengthDetailsTowns = "Towns", cStrengthDetailsTechs = "CompletedTechs", cStrengthDetailsUnits = "Units";

        // Power Cost
        public static string cPowerCostScalar = "PowerCostScalar", cPowerCostProgressive = "PowerCostProgressive";

        // Onset of religion
        public static string cOnReligionSetCard = "TECHAGE4-TEMPLE_SETRELIGION";

        // Relationships
        public static float cRelationshipMax = 100f, cRelationshipMin = -100f;


        // Sim Deck
        public static float cMaximumRelativePowerDeltaPerAge = 100f, // used to normalize age delta in measurement of relative power for sim deck
                            cSimDeckFillThreshold = 0.5f;
        /// <summary>
        /// An int rather than a key, so it holds a whole number of turns directly. Like the floats
        /// above it, it is not looked up by name.
        /// </summary>
        public static int cAutoReportTurnInterval = 1;


        // Triggeres
        //root
        public static string cTriggerOnRoot = "TriggerOn",
        //triggers we can declare in card data
        cTriggerOnUnitBuilt = "TriggerOnUnitBuilt",
        cTriggerOnTownBuild = "TriggerOnTownBuild",
        cTriggerOnTurnStart = "TriggerOnTurnStart",
        cTriggerOnSelfBuild = "TriggerOnSelfBuild",
        cTriggerOnSelfBattleWon = "TriggerOnSelfBattleWon",
        cTriggerOnSelfBattleLost = "TriggerOnSelfBattleLost",
        cTriggerOnSelfMoveBegin = "TriggerOnSelfMoveBegin",
        cTriggerOnSelfKilled = "TriggerOnSelfKilled",
        cTriggerOnLocalImprovementBuilt = "TriggerOnLocalImprovementBuilt",
        cTriggerOnEntityCreateAny = "TriggerOnEntityCreateAny",
        cTriggerOnEntityCreateTag = "TriggerOnEntityCreateTag",
        cTriggerOnEntityCreateType = "TriggerOnEntityCreateType",
        cTriggerOnPlayerBattleWon = "TriggerOnPlayerBattleWon",
        cTriggerOnPlayerBattleLost = "TriggerOnPlayerBattleLost",
        cTriggerOnBattleWonUnitTag = "TriggerOnBattleWonUnitTag",
        cTriggerOnBattleLostUnitTag = "TriggerOnBattleLostUnitTag",
        cTriggerOnEnemyUnitKilled = "TriggerOnEnemyUnitKilled",
        cTriggerOnInvadeTown = "TriggerOnInvadeTown",
        cTriggerOnInvadeOutpost = "TriggerOnInvadeOutpost",
        cTriggerOnInvadeCity = "TriggerOnInvadeCity",
        //other root triggers, common groups of triggers
        cTriggerRoot = "Trigger",
        //non standard triggers
        cClearTrigger = "ClearTrigger",
        cClearTriggerConditionOnCrisisChargeEnd = "OnCrisisChargeEnd";


        // keys used for defining game value data stored in data
        public static string cGameValRootKey = "GameVal-";


        // ---- stat names ----
        public static string cTechProgress = "TECH-PROGRESS", cTerrainMoveCostAdjust = "TerrainMoveCostAdjust", cSimDeckPenalty = "Penalty", cStatRegionCount = "StatRegionCount", cStatVassalCount = "StatVassalCount";


        // ---- Help Data ----
        public static string cHelpTopic = "HelpTopic", cHelpTopicInfopedia = "HelpInfopedia", cHelpTopicCommandAdd = "HelpAdd", cHelpTopicCommandMark = "HelpMark", cHelpAlertRoot = "HelpAlert-",
                             cHelpTopicBarbariansMet = "PLAYERHELP_BARBMET", cHelpTopicOtherPlayerMet = "PLAYERHELP_OTHERMET", cHelpTopicAnyDomainXP = "PLAYERHELP_ANYDOMAIN", cHelpTopicFirstUnrest = "PLAYERHELP_FIRSTUNREST",
                             cHelpTopicTaggedSpecializationRewardRoot = "SPECREWARDAVAIL_", cHelpTopicPowerAvailRoot = "POWERAVAIL_", cHelpTopicTechResearch = "TECHRESEARCH_";
        // Card Tags
        public static string cCardTagRewardPurchasableHelpAlert = "RewardPurchasableHelpAlert", cCardTagHelpAlertOnResearchBegin = "HelpAlertOnResearchBegin";

        // ---- Creepy Crap ----
        public static string cCreepyFakeStartingDataEntity = "FAKE_ENTITY_PLAYERSTART";

        // ---- buff codes ----
        public static string cReligionBonusBuffCodePopulation = "RBPOP", cReligionBonusBuffCodeBirthplace = "RBBIRTH", cReligionBonusBuffCodeBirthplaceMulti = "RBBIRTHMULTI", cSocialFabricBuffCode = "SOCIAL", cTreatyBuffCode = "TREATY", cInterestBuffCode = "INTEREST",
            cDeployBuffCode = "DEPLOY", cDeployForeignBuffCode = "DEPFOREIGN";

        // ---- data codes
        public static string cRevealedExtentsMin = "NS_RevealedExtentsMin", cRevealedExtentsMax = "NS_RevealedExtentsMax";
        /// <summary>
        /// Unlike every other APlayer field here, these four are const. They are fixed at compile
        /// time, copied into each caller's compiled code, and usable in switch cases and attribute
        /// arguments. The two type values, "PerPopulation" and "Base", are plain words rather than
        /// key-like names.
        /// </summary>
        public const string cDeployedResourceGenerator = "StatDeployedResourceGenerator", cDeployedResourceGeneratorTypePerPopulation = "PerPopulation",
            cDeployedResourceGeneratorTypeBase = "Base", cDeployedProsperityGenerator = "StatDeployedProsperity";

        // ---- Age data ----
        public static string cIsAgeSetter = "IsAgeSetter";

        // ---- Track Building Progress ----
        public static string cTrackBuildingProgressOnPlayer = "TrackBuildingProgressOnPlayer", cTrackedBuildingProgress = "TrackedBuildingProgress";

        // ---- Social Fabric ----
        public static string cSocialFabricTracksCompleted = "SocialFabricTracksCompleted", cSocialFabricTracksHalfCompleted = "SocialFabricTracksHalfCompleted",
                             cMusicEraTag = "MusicEra", cCastleBonusTag = "CastleBonus";

        // ---- Bitfield "packers" ----
        public static string cSpecialPower = "SpecialPowerChargeMeter";

        // ---- diplomatic faction data ----
        public static string cFaction = "Faction", cFactionContributionRoot = "FactionPoints-", cIsSplinterPlayer = "IsSplinterPlayer", cSplinterPlayerOrigin = "SplinterPlayerOrigin";

        // ---- war data ----
        public static string cWarAggressor = "WarAggressor", cJustifiedWar = "JustifiedWar";

        // ---- coin demand ----
        public static string cCoinDemandKey = "AvailableDiploDemandCoin", cRelationshipDiplomacyIncome = "RelationshipDiplomacyIncome";

        // ---- culture decline ----
        public static string cCultureInDecline = "CultureInDecline";

        // ---- player entity tracking ----
        public static string cEntityTrackingKeyRoot = "EntityTracking-";

        // ---- Nonsense Display Names ----
        public static string cDisplayNameAIKey = "Game-AIName-Difficulty-", cNone = "NONE";

        /// <summary>
        /// Computed from AData's field when APlayer's static fields are initialised, so it always
        /// sits one below AData.cMaxBitfieldPackLength. For example, a pack length of 32 gives 31
        /// here. Because the field is static but not readonly, a later change to AData's value does
        /// not flow into it.
        /// </summary>
        public static int cMaxBitfieldPackPlayer = AData.cMaxBitfieldPackLength - 1;

        //other
        public static string cNeutralSubtypeKey = "NeutralSubtype";
        /// <summary>
        /// A key name only; what reads it is decided by the code that looks it up.
        /// </summary>
        public static string cTradeImportsIgnoreDiplomacy = "TradeImportsIgnoreDiplomacy";
        /// <summary>
        /// Names a data entry. It is separate from cGameValueUnitUpgradeConversionFactor, which
        /// names the game value used for conversion.
        /// </summary>
        public static string cUnitUpgradeResource = "UpgradeResource";
        /// <summary>
        /// Holds the number itself rather than a key. This differs from cGameValPowerCostCap, which
        /// names a game value that has to be looked up.
        /// </summary>
        public static int cOldDataPowerCostCap = 400;
        /// <summary>
        /// Both strings end in "-", matching the root naming used elsewhere in this class for keys
        /// built by appending more text.
        /// </summary>
        public static string cReminderDataRoot = "Reminder-", cSimDeckCardDrawTrackerRoot = "SimDeckCardDrawTracker-";


        //sound keys
        public static string cSoundCultureMeterUsed = "CultureMeterUsed", cSoundDirectPowerUsed = "DirectPowerUsed";

        /// <summary>
        /// Names a data entry whose value is the sound name. The two fields on the line above
        /// instead hold the sound keys directly.
        /// </summary>
        public static string cSoundCustomName = "SoundCustomName";
        /// <summary>
        /// A flag key. Its name string matches the field name exactly, unlike many keys here whose
        /// strings differ from their field names.
        /// </summary>
        public static string cIgnoreForScoring = "IgnoreForScoring";
        /// <summary>
        /// Upper case like the game-value keys but without their leading "#". The AI settler and
        /// outpost keys that follow share this form.
        /// </summary>
        public static string cBuildCityDistance = "BUILDCITY_DISTANCE";
        /// <summary>
        /// Distance keys for AI settlers and outposts, measured against own or other control points
        /// and borders. Not every combination exists: settlers have no max key toward other
        /// players, and outposts have no min or border keys at all.
        /// </summary>
        public static string cSettlerMinDistToOwnControl = "AI_SETTLER_MIN_DIST_TO_OWN_CONTROLPOINT", cSettlerPreferredDistToOwnControl = "AI_SETTLER_PREFERRED_DIST_TO_OWN_CONTROLPOINT", cSettlerMaxDistToOwnControl = "AI_SETTLER_MAX_DIST_TO_OWN_CONTROLPOINT",
                    cSettlerMinDistToOwnBorder = "AI_SETTLER_MIN_DIST_TO_OWN_BORDERS", cSettlerMinDistToOtherControl = "AI_SETTLER_MIN_DIST_TO_OTHER_CONTROLPOINT", cSettlerPreferredDistToOtherControl = "AI_SETTLER_PREFERRED_DIST_TO_OTHER_CONTROLPOINT", cSettlerMinDistToOtherBorder = "AI_SETTLER_MIN_DIST_TO_OTHER_BORDERS",
                    cOutpostPreferredDistToOwnControl = "AI_OUTPOST_PREFERRED_DIST_TO_OWN_CONTROLPOINT", cOutpostMaxDistToOwnControl = "AI_OUTPOST_MAX_DIST_TO_OWN_CONTROLPOINT", cOutpostPreferredDistToOtherControl = "AI_OUTPOST_PREFERRED_DIST_TO_OTHER_CONTROLPOINT";
    }


    /// <summary>
    /// Value-type record of one candidate culture power use. Because it is a struct, a copy taken
    /// from a List indexer is independent, so changing it means writing the changed copy back into
    /// the list.
    /// </summary>
    public struct ACulturePowerTargetEval
    {
        /// <summary>
        /// Identifies the power and forms the first part of every string ToString returns.
        /// </summary>
        public string PowerID;
        /// <summary>
        /// The target tile is stored as an int hash, which ToString turns back into X and Y through
        /// ATileCoord.FromHash.
        /// </summary>
        public int TargetCoord;
        /// <summary>
        /// Not used by ToString, so two evaluations that differ only in weight print the same text.
        /// </summary>
        public float Weight;
        /// <summary>
        /// Like Weight, not part of the ToString text.
        /// </summary>
        public float PowerRand;
        /// <summary>
        /// When true, ToString ignores TargetCoord completely.
        /// </summary>
        public bool AsReservation;


        /// <summary>
        /// Builds an identifying text from the power and target only. Weight and PowerRand are left
        /// out.
        /// </summary>
        public override string ToString()
        {
            // Every reservation for the same PowerID yields the same string, whatever its
            // TargetCoord holds.
            if (AsReservation)
            {
                // For example, PowerID "P1" as a reservation gives "P1_AsReservation".
                return PowerID + "_AsReservation";
            }

            // The hash is decoded only for non-reservations, so a reservation's coordinate is
            // never decoded here.
            var coord = ATileCoord.FromHash(TargetCoord);
            // For example, PowerID "P1" targeting X 4, Y 9 gives "P1_4_9". Negative coordinates
            // keep their minus sign, giving text such as "P1_-2_5".
            return string.Format("{0}_{1}_{2}", PowerID, coord.X, coord.Y);
        }
    }

    /// <summary>
    /// System.Serializable marks the class as serializable, so its public fields below are what a
    /// serializer would read and write.
    /// </summary>
    [System.Serializable]
    public class APlayerAIState
    {
        /// <summary>
        /// Every list field starts as an empty list, so a freshly constructed state never holds
        /// null lists.
        /// </summary>
        public List<string> StartingBuilds = new List<string>();

        /// <summary>
        /// Created eagerly as well, giving each state object its own view rather than a shared one.
        /// </summary>
        public APlayerAIDataView DataView = new APlayerAIDataView();
        /// <summary>
        /// Starts at 0 for a new state. Nothing in this class changes it.
        /// </summary>
        public int NumTurnsNoDomain = 0;

        /// <summary>
        /// Holds plain ints rather than message objects, so matching an entry means comparing
        /// numbers.
        /// </summary>
        public List<int> PendingChoiceMessages = new List<int>();

        /// <summary>
        /// Starts false, so a new state does not ask for a goal tag rebuild until something sets
        /// it.
        /// </summary>
        public bool RebuildGoalTags = false;
        public List<string> GoalTags = new List<string>();
        /// <summary>
        /// ActiveGoalCards and InactiveGoalCards are independent lists. Moving a card from one to
        /// the other means removing it from one list and adding it to the other.
        /// </summary>
        public List<string> ActiveGoalCards = new List<string>();
        public List<string> InactiveGoalCards = new List<string>();

        /// <summary>
        /// Typed by the base class, so the list can hold any operation type derived from
        /// APlayerAIOperationBase.
        /// </summary>
        public List<APlayerAIOperationBase> Operations = new List<APlayerAIOperationBase>();
        /// <summary>
        /// A plain counter kept beside Operations, starting at 0. This class does not advance it
        /// itself.
        /// </summary>
        public int NextOperationID = 0;
    }

    /// <summary>
    /// Bundles a card with the entity and army stack it could act through. The three values are set
    /// only by the constructor, because the setters are private.
    /// </summary>
    public class APlayerAIPotentialAction
    {
        public ACard Card { get; private set; }
        public AEntity Entity { get; private set; }
        public AArmyStack ArmyStack { get; private set; }

        /// <summary>
        /// Stores the three arguments exactly as given, including nulls, without any checks. A
        /// caller that needs only a card can pass null for the other two.
        /// </summary>
        public APlayerAIPotentialAction(ACard c, AEntity e, AArmyStack s)
        {
            Card = c;
            Entity = e;
            ArmyStack = s;
        }
    }

    /// <summary>
    /// Pairs a filter delegate with a tile-scoring delegate so they travel together. Both are fixed
    /// at construction, since their setters are private.
    /// </summary>
    public class APlayerAIFilteredTileScorer
    {
        public PotentialActionFilterDelegate Filter { get; private set; }
        public TileScoreDelegate TileScorer { get; private set; }

        /// <summary>
        /// Stores both delegates as passed. A null delegate is kept as null and throws a
        /// NullReferenceException only when something invokes it.
        /// </summary>
        public APlayerAIFilteredTileScorer(PotentialActionFilterDelegate f, TileScoreDelegate t)
        {
            Filter = f;
            TileScorer = t;
        }
    }

    /// <summary>
    /// Plain mutable settings record with public fields and no constructor. Each field starts at
    /// its default: null strings, a weight of 0 and a negate flag of false.
    /// </summary>
    public class APlayerAIDiplomaticDynamicWeight
    {
        /// <summary>
        /// Null unless assigned, so code reading it must handle a missing condition.
        /// </summary>
        public string PlayerCondition;
        public string CardTag;
        /// <summary>
        /// Defaults to 0 when not set.
        /// </summary>
        public float Weight;
        public bool PlayerConditionNegate;
    }
}
