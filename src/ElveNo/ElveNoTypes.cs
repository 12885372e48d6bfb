/*
 * Shared interfaces, enums, delegates and one struct for the rest of the game; none of them holds
 * logic. The interfaces let a component take part in mouseover redirection, phase updates, removal
 * notice, selection, tool-tip text and world clicks. The delegates type callbacks for UI, saving,
 * networking, pathing and AI code. Enum members without an explicit value are numbered from 0 in
 * declaration order, so inserting or reordering one shifts every later number, which matters
 * wherever such a value is kept or sent as an integer.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace ElveNo
{
public interface IMouseoverRedirector {
	GameObject RedirectMouseover(Vector3 mousePos);
}
public interface IPhaseUpdater {
	void UpdatePhase(int turnCount, GamePhase currPhase);
}
public interface IRemoveFromGameListener {
	void OnRemoveFromGame();
}
/// <summary>
/// SetSelected takes the new state as a flag, so one method serves both selecting and deselecting.
/// </summary>
public interface ISelectable {
	void SetSelected(bool v);
}
public interface IToolTipText {
	/// <summary>
	/// When the call is made through an IToolTipText reference, format defaults to TTF_Normal from
	/// this declaration, whatever default the implementing method gives. Every implementation must
	/// assign addText, replaceDisplayName and offset before it returns, including when it returns
	/// false.
	/// </summary>
	bool GetToolTipText(out string addText, out bool replaceDisplayName, out Vector2 offset, ToolTipFormat format = ToolTipFormat.TTF_Normal);
}
public interface IWorldUsable {
	bool OnWorldClick(GameObject usedBy, int buttonNum);
}
/// <summary>
/// IM_Normal is the only member and, as 0, also the value of an unset InputMode.
/// </summary>
public enum InputMode {
	IM_Normal
}

/// <summary>
/// This is distinct from PRILALIO.SDK.Contracts.Enums.Language. Files that import both namespaces must
/// qualify the name.
/// </summary>
public enum Language {
	/// <summary>
	/// en_us is 0 and so the value of an unset Language; the rest run 1 to 6 in the order shown,
	/// ending with zho_cn.
	/// </summary>
	en_us,
	fre_fr,
	ger_de,
	pol_po,
	rus_ru,
	spa_es,
	zho_cn
}

/// <summary>
/// LS_Default is 0, the value of an unset LogSeverity; LS_Exception is 3.
/// </summary>
public enum LogSeverity {
	LS_Default,
	LS_Warning,
	LS_Status,
	LS_Exception
}

public enum LogType {
	LT_Default,
	LT_SUPPRESSED,
	LT_PDXSDK,
	LT_StatusLog
}

/// <summary>
/// MLT_None is 0, the value of an unset MapLoadType; MLT_LoadGame, MLT_NewGame and MLT_MainMenu are
/// 1 to 3.
/// </summary>
public enum MapLoadType {
	MLT_None,
	MLT_LoadGame,
	MLT_NewGame,
	MLT_MainMenu
}

public enum MaterialPropertyType {
	Float,
	Vector,
	Color
}

public enum MegaprojectStageState {
	MSS_None,
	MSS_Locked,
	MSS_Cooldown,
	MSS_FirstAttempt,
	MSS_PreviousAttempt,
	MSS_Completed
}

public delegate bool MenuSelectionDelegate(string payload, GameObject targetObj);

public delegate void MessageDialogDelegate(int buttonResult);

public enum MessageDialogMode {
	MDM_None,
	MDM_Message,
	MDM_AcceptRequired
}

public enum MiscButtonType {
	MBT_None,
	MBT_Settings,
	MBT_Diplomacy,
	MBT_GameLog
}

public enum MoveMode {
	MM_None,
	MM_Wander
}

public enum MoveModeBehavior {
	MMB_None,
	MMB_Random,
	MMB_ReturnHome,
	MMB_SearchTargetTile,
	MMB_SearchTargetUnitTag
}

/// <summary>
/// MV_Invalid is 0, so a MoveResult left at its default reads as MV_Invalid, never as one of the
/// allowed results.
/// </summary>
public enum MoveResult {
	MV_Invalid,
	MV_InvalidAir,
	MV_Diplomacy,
	MV_Contained,
	MV_NoActionPoints,
	MV_Immobile,
	MV_StackLimit,
	MV_StackMerge,
	MV_AlreadyPresent,
	MV_MissingRequiredValue,
	MV_Allowed,
	MV_AllowedAir,
	MV_PossibleAir,
	MV_SendNonComHome,
	MV_SendNonComHomeWaterToGround,
	MV_WaterToGroundCombat,
	MV_BeginCombat,
	MV_BeginAirCombat
}

/// <summary>
/// A zero-initialised MovementType is MT_Unspecified, not MT_None. MT_None is the last member, with
/// value 5, so the two are distinct and a comparison against one never matches the other.
/// </summary>
public enum MovementType {
	MT_Unspecified,
	MT_Land,
	MT_Water,
	MT_ShallowWater,
	MT_Air,
	MT_None
}

public delegate void MultiCardDialogResult(ACard resultCard);

public enum NameTableType {
	NTT_None,
	NTT_City,
	NTT_Town,
	NTT_Leader
}

public enum NetworkEventType {
	NET_None,
	NET_GameLaunchBegin,
	NET_BeginBufferSync
}

public delegate void NetworkMessageDelegate(ANetworkConnection netConn, ANetworkMessage msg);

public enum NetworkMessageType {
	NMT_None,
	NMT_Handshake,
	NMT_Disconnect,
	NMT_UpdateClientInfo,
	NMT_Chat,
	NTM_Event,
	NTM_BufferSyncRequest,
	NTM_BufferSyncResponse,
	NTM_BufferChecksum,
	NTM_GameCommand,
	NTM_GameStateChecksum,
	NTM_GameStateChecksumFinalize,
	NTM_GamePhaseReady,
	NTM_GamePhaseReadyInfo,
	NTM_GamePhaseNotification,
	NTM_MapLoadComplete,
	NTM_SyncArchive,
	NTM_CloudHotseatGameID,
	NTM_CloudHotseatSaveURL,
	NTM_CloudHotseatFinalized,
	NTM_CloudHotseatSettings,
	NTM_CloudHotseatPlayerInfo,
	NTM_RejectedForDuplicatePDXID
}

public delegate void OnAirVisualizationEndDelegate();

public delegate void OnAlertDismissedDelegate();

public delegate void OnCompleteDelegate();

public delegate void OnDropdownCreated(List<GameObject> objects, string contextID);

public delegate void OnInterpolationUpdateDelegate();

public delegate List<string> OptionChoicesDelegate();

public enum OutlinerCategoryType {
	OCT_None,
	OCT_Main,
	OCT_Regions,
	OCT_LandArmies,
	OCT_WaterArmies,
	OCT_AirArmies,
	OCT_Vassals,
	OCT_Outposts
}

public enum OverlayActivationType {
	Visible,
	Revealed
}

public delegate void PathCompleteDelegate(bool pathFound, Dictionary<int, float> foundPathWithCosts, ATileCoord fromCoord, ATileCoord toCoord, AEntity pathingEntity, bool showWarnings);

public enum PlayerAIAttributeType {
	AIA_Default,
	AIA_Compliant,
	AIA_Warmonger,
	AIA_Anger,
	AIA_Friendship,
	AIA_Fear,
	AIA_ProactiveNice,
	AIA_ProactiveMean
}

/// <summary>
/// AIP_Max is 9, the count of members declared before it, so the range from 0 up to but not
/// including AIP_Max covers AIP_Default through AIP_Appeaser.
/// </summary>
public enum PlayerAIPersonality {
	AIP_Default,
	AIP_Aggressive,
	AIP_Reserved,
	AIP_Opportunist,
	AIP_Bully,
	AIP_Isolationist,
	AIP_Cooperative,
	AIP_Careful,
	AIP_Appeaser,
	AIP_Max
}

public enum PlayerMessageType {
	PMT_None,
	PMT_Greeting,
	PMT_Gift,
	PMT_WarTarget,
	PMT_CallToWar,
	PMT_Choice,
	PMT_ChoiceResponse,
	PMT_UnitAction,
	PMT_General,
	PMT_DiplomaticStatusChange,
	PMT_DiplomaticStatusDemandedTruce,
	PMT_DiplomaticStatusPowerTruce,
	PMT_AIWarning,
	PMT_ImproveRelations
}

public enum PlayerRelationshipQuery {
	PRQ_Default,
	PRQ_AnyPlayer,
	PRQ_AnyOtherPlayer,
	PRQ_Neutral,
	PRQ_Match,
	PRQ_NotMatch,
	PRQ_Enemy,
	PRQ_EnemyPlayer,
	PRQ_NotEnemy
}

public enum PlayerReminderStatus {
	PRS_None,
	PRS_Set,
	PRS_Activated
}

/// <summary>
/// Shares the PRT_ prefix and a PRT_None member with PlayerRushType below. C# always qualifies enum
/// members by their type, so PlayerReminderType.PRT_None and PlayerRushType.PRT_None never clash,
/// though both are 0 and compare equal only after a cast to int.
/// </summary>
public enum PlayerReminderType {
	PRT_None,
	PRT_DirectPower,
	PRT_Improvement,
	PRT_DomainReward
}

public enum PlayerRushType {
	PRT_None,
	PRT_Production,
	PRT_Culture,
	PRT_Tech
}

public delegate void PointerDownDelegate();

public delegate bool PotentialActionFilterDelegate(APlayerAIPotentialAction potentialAction);

public delegate float PowerScoreDelegate(ACulturePower forPower, ATileCoord tc);

public delegate float PowerScoreSimpleDelegate(ACulturePower forPower);

public enum ProductionFilter {
	PF_None,
	PF_Units,
	PF_Buildings,
	PF_Projects,
	PF_RegionLevel,
	PF_TechLocks,
	PF_All
}

public delegate bool PseudoCardPlayButtonDelegate(int buttonNum, GameObject entityPayload);

public delegate void ReligionOverlayButtonDelegate(AReligionButton fromButton);

public delegate void ReminderStatusCallback(APlayerReminderClickable reminderClickable);

public enum RequirementDisplayLevel {
	RDL_Full,
	RDL_Full_NoColor,
	RDL_None,
	RDL_TagExpand
}

public enum ResourceColor {
	RC_Value,
	RC_Delta,
	RC_Deficit
}

public enum ResourceConversionType {
	RCT_None,
	RCT_Consumed,
	RCT_Produced,
	RCT_Demand
}

public enum ResultLogEntryType {
	RLE_None,
	RLE_Setup,
	RLE_NextTurn,
	RLE_Power,
	RLE_Combat,
	RLE_CityPopGain,
	RLE_CityPopLoss,
	RLE_CityCreate,
	RLE_PlayerElim,
	RLE_Diplomacy,
	RLE_DiplomacyMessage,
	RLE_GameOver,
	RLE_CityRaze,
	RLE_CityConquer,
	RLE_NationalSpiritPicked,
	RLE_AgeUp,
	RLE_DiplomacySent,
	RLE_CardOption,
	RLE_UnitUpkeepPenalty
}

/// <summary>
/// Every member except NONE (0) has an explicit value, and the values are not in declaration order:
/// BI_UNIFORM is 138 and BI_OBTUSE 137, both below DOUBLE at 144. An int cast to RoadPermutation
/// gets a named member only for these exact values; any other int is still a valid but unnamed
/// value.
/// </summary>
public enum RoadPermutation {
	NONE,
	SINGLE = 72,
	DOUBLE = 144,
	BI_UNIFORM = 138,
	BI_OBTUSE = 137,
	TRIPLE = 216,
	TRI_UNIFORM = 201,
	TRI_CLOCKWISE = 209,
	TRI_COUNTERCLOCKWISE = 210,
	QUADRUPLE = 288,
	QUAD_UNIFORM = 273,
	QUAD_OFFSET = 281,
	QUINTUPLE = 360,
	FULL = 432
}

public delegate void RushButtonPressedDelegate(string moduleID);

public delegate ASaveGameInfo SaveCompleteDelegate(ASaveGameInfo sgi);

public delegate void SaveGameDeleteClicked(int slotIndex);

public delegate void SaveGameEntryClicked(int slotIndex);

public enum SaveSerializationType {
	Default,
	Xml,
	BF,
	Ceras
}

public delegate void SetDropdownCaptionTooltip(TMP_Dropdown dropdown, string contextID, int entryIndex);

public delegate void SetGameSettingsDelegate(AUIGameParameters changedGameParameters);

/// <summary>
/// Optional parameters on a delegate type are filled in from these defaults when the delegate is
/// invoked, not from the defaults of the method it points to. Example: invoking it with only
/// externalID and isHuman passes configID null, aiDifficulty -1, htmlColor null and bonusName null.
/// </summary>
public delegate void SetPlayerInfoDelegate(ulong externalID, bool isHuman, string configID = null, int aiDifficulty = -1, string htmlColor = null, string bonusName = null);

public enum SoundEventType {
	SE_LibramClose,
	SE_LibramOpen,
	SE_LibramMouseoverLink,
	SE_LibramPageChange
}

public delegate float SpecialDataValueDelegate(AEntity actionExecutor, string specialValText, APlayer currPlayerOverride);

public enum SpecialReligionOperation {
	SRO_None,
	SRO_RemoveHeretics,
	SRO_RemoveHereticsPercentage,
	SRO_ConvertPopulation
}

public enum SplinePointMode {
	Free,
	Aligned,
	Mirrored
}

public enum StackCanAttackResult {
	SCAR_Unknown,
	SCAR_CanAttack,
	SCAR_TooFar,
	SCAR_NoEntities,
	SCAR_Morale,
	SCAR_Diplomacy,
	SCAR_MoveResult
}

public enum StageLaunchAnimState {
	SLAS_None,
	SLAS_Started,
	SLAS_Countdown,
	SLAS_Result
}

/// <summary>
/// As a struct, assignment and passing by value copy all five fields, so a change to the copy
/// leaves the original alone. A default instance has zero vectors, zero radii and
/// ScaleFromCenterRadiusByAspectRatio false.
/// </summary>
public struct StartPositionControls {
	public Vector2 PositionRadialVariance;
	public Vector2 PositionPerpendicularVariance;
	public float ByPlayerCountMinRadiusFromCenter;
	public float ByPlayerCountMaxRadiusFromCenter;
	public bool ScaleFromCenterRadiusByAspectRatio;
}

public delegate void StringValueEntryDelegate(string payload, int newValue);

public enum TagExpansionFormatType {
	TEFT_None,
	TEFT_CommaList,
	TEFT_TabbedSeparate
}

public enum TargetSortType {
	TST_None,
	TST_Population,
	TST_HomelandThenPop
}

public delegate void TextEntryDelegate(string textEntryValue);

public enum TileActionType {
	TAT_None,
	TAT_BuildImprovement,
	TAT_OpenCityView,
	TAT_OpenCityLinkPicker,
	TAT_SetSpawnCoord,
	TAT_CityAction,
	TAT_DestroyImprovement,
	TAT_SetImprovementCategory,
	TAT_UpgradeUnit,
	TAT_CreateLeaderUnit,
	TAT_EjectDeployedUnit
}

public delegate float TileScoreDelegate(AArmyStack forStack, ATileCoord stackCoord, ACity forRegion, ATileCoord tc, AParamHelper paramHelper);

public enum TileSlotModifier {
	TSM_Normal
}

public enum TileSpriteType {
	TS_Default,
	TS_Connection
}

public enum ToolTipFormat {
	TTF_Normal,
	TTF_Summary,
	TTF_Verbose,
	TTF_DetailsOnly
}

/// <summary>
/// cUIEdgeTop is 0 and the rest follow as right 1, bottom 2, left 3.
/// </summary>
public enum UIEdge {
	cUIEdgeTop,
	cUIEdgeRight,
	cUIEdgeBottom,
	cUIEdgeLeft
}

public delegate void UIInterpolateCompleteDelegate(string payload);

public enum UIRefreshType {
	cUIRefreshNone,
	cUIRefreshAll,
	cUIRefreshSelection
}

public delegate bool UnitBehaviorDelegate(AArmyGroup forGroup);

public enum UpgradeFilterType {
	UFT_None,
	UFT_Building,
	UFT_Improvement,
	UFT_Unit
}

public delegate void ValueEntryDelegate(string payload, float newValue);

public delegate float WeightedEdgeValidator(ATileCoord startCoord, int cornerEdge, ATileCoord targetCoord, bool clockwise, bool applyLookahead);

/// <summary>
/// None is 0 and so the value of an unset WorkedSocketType.
/// </summary>
public enum WorkedSocketType {
	None,
	Particle,
	Animation
}

public enum WorkerType {
	WT_Empty,
	WT_Generic
}

public delegate float YieldPredictDelegate();
}
