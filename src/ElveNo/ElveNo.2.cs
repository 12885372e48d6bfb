using PRILALIO.SDK.Contracts.Configuration;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Events;
using PRILALIO.SDK.Contracts.Network;
using PRILALIO.SDK.Contracts.Service.Account;
using PRILALIO.SDK.Contracts.Service.Achievements;
using PRILALIO.SDK.Contracts.Service.DataStorage;
using PRILALIO.SDK.Contracts.Service.Generic;
using PRILALIO.SDK.Contracts.Service.Inventory;
using PRILALIO.SDK.Contracts.Service.Legal;
using PRILALIO.SDK.Contracts.Service.Loyalty;
using PRILALIO.SDK.Contracts.Service.Mods;
using PRILALIO.SDK.Contracts.Service.Profile;
using PRILALIO.SDK.Contracts.Service.Telemetry;
using PRILALIO.SDK.Contracts.Service.ThirdParty;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;

namespace ElveNo
{
public interface IMouseoverRedirector {
	/// <summary>
	/// Returns the object that should receive the mouseover in place of this one, given the mouse
	/// position.
	/// </summary>
	GameObject RedirectMouseover(Vector3 mousePos);
}
public interface IPhaseUpdater {
	/// <summary>
	/// Called with the current turn count and phase whenever the game phase advances.
	/// </summary>
	void UpdatePhase(int turnCount, GamePhase currPhase);
}
public interface IRemoveFromGameListener {
	void OnRemoveFromGame();
}
public interface ISelectable {
	void SetSelected(bool v);
}
public interface IToolTipText {
	/// <summary>
	/// Returns whether the object supplies tooltip text. The out values are only meaningful when it
	/// returns true; replaceDisplayName says whether addText takes the place of the display name
	/// instead of being appended to it.
	/// </summary>
	bool GetToolTipText(out string addText, out bool replaceDisplayName, out Vector2 offset, ToolTipFormat format = ToolTipFormat.TTF_Normal);
}
public interface IWorldUsable {
	/// <summary>
	/// buttonNum identifies the mouse button. The return value tells the caller whether the click
	/// was handled.
	/// </summary>
	bool OnWorldClick(GameObject usedBy, int buttonNum);
}
public enum InputMode {
	IM_Normal
}

/// <summary>
/// This is distinct from PRILALIO.SDK.Contracts.Enums.Language. Files that import both namespaces must
/// qualify the name.
/// </summary>
public enum Language {
	en_us,
	fre_fr,
	ger_de,
	pol_po,
	rus_ru,
	spa_es,
	zho_cn
}

public enum LogSeverity {
	LS_Default,
	LS_Warning,
	LS_Status,
	LS_Exception
}

/// <summary>
/// This can clash with UnityEngine.LogType, since this file also uses UnityEngine, so references
/// must be qualified.
/// </summary>
public enum LogType {
	LT_Default,
	LT_SUPPRESSED,
	LT_PDXSDK,
	LT_StatusLog
}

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

public enum MovementType {
	MT_Unspecified,
	MT_Land,
	MT_Water,
	MT_ShallowWater,
	MT_Air,
	MT_None
}

/// <summary>
/// resultCard may be null when the dialog closes without a card being chosen, so handlers should
/// check for it.
/// </summary>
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
	/// <summary>
	/// From here on the prefix is NTM_ and not NMT_. Code that filters by name prefix will not
	/// treat the two groups the same.
	/// </summary>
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
	/// <summary>
	/// New message types should be added at the end. Since the members have implicit values,
	/// inserting one in the middle would shift the numbers of all later types and break peers still
	/// using the old ordering.
	/// </summary>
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

/// <summary>
/// foundPathWithCosts maps an int key to a float cost for each step of the found path. When
/// pathFound is false, handlers should not rely on the dictionary having any entries.
/// </summary>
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
	/// <summary>
	/// AIP_Max comes last and is a count sentinel, not a real personality. New personalities must
	/// go before it, or loops and arrays sized by it will miss them.
	/// </summary>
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

public enum RoadPermutation {
	NONE,
	/// <summary>
	/// Members are bitwise flag values rather than a count: SINGLE is 72 and each further plain
	/// road level adds 72 (DOUBLE 144, TRIPLE 216, up to FULL 432), while variants sit just below
	/// their level, such as BI_UNIFORM 138 and BI_OBTUSE 137. Keep the numbers exactly as they are,
	/// because any lookup or stored value built from them would stop matching.
	/// </summary>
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

/// <summary>
/// The handler returns a save-game info object, which may differ from the one it was passed in.
/// </summary>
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
/// The optional parameters use null and -1 to mean "not supplied". A caller passing only externalID
/// and isHuman leaves configID, htmlColor and bonusName null and aiDifficulty at -1, so handlers
/// must treat those as "keep current" and not as real values.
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

namespace Easy.MessageHub
{
	/// <summary>
	/// This extends IMessageHub with hub-wide hooks. The global handler receives every published
	/// message along with its runtime type, and the error handler receives the subscription token
	/// of the handler that threw.
	/// </summary>
	public interface IInternalMessageHub : IMessageHub, IDisposable
	{
		void RegisterGlobalHandler(Action<Type, object> onMessage);
		void RegisterGlobalErrorHandler(Action<Guid, Exception> onError);
		void Publish<T>(T message);
		void ClearSubscriptions();
	}

	public interface IMessageHub : IDisposable
	{
		/// <summary>
		/// The returned token is the only way to unsubscribe, so keep it. The throttled overload
		/// limits how often the action runs, to at most once per throttleBy.
		/// </summary>
		Guid Subscribe<T>(Action<T> action);
		Guid Subscribe<T>(Action<T> action, TimeSpan throttleBy);
		void Unsubscribe(Guid token);
		bool IsSubscribed(Guid token);
	}
}

namespace External.TinyIoc
{
	public enum DuplicateImplementationActions
	{
		RegisterSingle,
		RegisterMultiple,
		Fail
	}

	public enum NamedResolutionFailureActions
	{
		AttemptUnnamedResolution,
		Fail
	}

	public enum UnregisteredResolutionActions
	{
		AttemptResolve,
		Fail,
		GenericsOnly
	}
}

namespace PRILALIO.SDK.Contracts
{
	/// <summary>
	/// The Preserve attribute keeps this interface from being stripped by code trimming, since
	/// implementations may be reached only through reflection.
	/// </summary>
	[Attributes.Preserve]
	public interface IContext
	{
		IAccountService Account { get; }
		IAchievementsService Achievements { get; }
		Config Config { get; }
		IDataStorageService DataStorage { get; }
		IInventoryService Inventory { get; }
		ILegalService Legal { get; }
		ILoyaltyService Loyalty { get; }
		IModsService Mods { get; }
		string Namespace { get; }
		Platform Platform { get; }
		IProfileService Profile { get; }
		ITelemetryService Telemetry { get; }
		IThirdPartyService ThirdParty { get; }
		IEventHub Events { get; }

		/// <summary>
		/// Each filter left null matches everything, so calling with no arguments returns every
		/// transfer.
		/// </summary>
		List<ITransferStatus> GetTransfers(ETransferType? transferType = null, ETransferState? state = null,
			ETransferServiceType? serviceType = null, string transferId = null);

		IStorageInformation GetStorageInformation();
		Task<Result> Shutdown();
		Task UpdateConfig(Config cfg);
	}
}

namespace PRILALIO.SDK.Contracts.Enums
{
	public enum AutoLoginPromptState
	{
		PromptNotShown = 0,
		AutoLoginAccepted = 1,
		AutoLoginRejected = 2
	}

	public enum BackendEnvironment
	{
		Local = 0,
		Sandbox = 1,
		Staging = 2,
		Test = 3,
		Live = 4
	}

	public enum Country
	{
		AD = 0,
		AE = 1,
		AF = 2,
		AG = 3,
		AI = 4,
		AL = 5,
		AM = 6,
		AO = 7,
		AQ = 8,
		AR = 9,
		AS = 10,
		AT = 11,
		AU = 12,
		AW = 13,
		AX = 14,
		AZ = 15,
		BA = 16,
		BB = 17,
		BD = 18,
		BE = 19,
		BF = 20,
		BG = 21,
		BH = 22,
		BI = 23,
		BJ = 24,
		BL = 25,
		BM = 26,
		BN = 27,
		BO = 28,
		BQ = 29,
		BR = 30,
		BS = 31,
		BT = 32,
		BV = 33,
		BW = 34,
		BY = 35,
		BZ = 36,
		CA = 37,
		CC = 38,
		CD = 39,
		CF = 40,
		CG = 41,
		CH = 42,
		CI = 43,
		CK = 44,
		CL = 45,
		CM = 46,
		CN = 47,
		CO = 48,
		CR = 49,
		CU = 50,
		CV = 51,
		CW = 52,
		CX = 53,
		CY = 54,
		CZ = 55,
		DE = 56,
		DJ = 57,
		DK = 58,
		DM = 59,
		DO = 60,
		DZ = 61,
		EC = 62,
		EE = 63,
		EG = 64,
		EH = 65,
		ER = 66,
		ES = 67,
		ET = 68,
		FI = 69,
		FJ = 70,
		FK = 71,
		FM = 72,
		FO = 73,
		FR = 74,
		GA = 75,
		GB = 76,
		GD = 77,
		GE = 78,
		GF = 79,
		GG = 80,
		GH = 81,
		GI = 82,
		GL = 83,
		GM = 84,
		GN = 85,
		GP = 86,
		GQ = 87,
		GR = 88,
		GS = 89,
		GT = 90,
		GU = 91,
		GW = 92,
		GY = 93,
		HK = 94,
		HM = 95,
		HN = 96,
		HR = 97,
		HT = 98,
		HU = 99,
		ID = 100,
		IE = 101,
		IL = 102,
		IM = 103,
		IN = 104,
		IO = 105,
		IQ = 106,
		IR = 107,
		IS = 108,
		IT = 109,
		JE = 110,
		JM = 111,
		JO = 112,
		JP = 113,
		KE = 114,
		KG = 115,
		KH = 116,
		KI = 117,
		KM = 118,
		KN = 119,
		KP = 120,
		KR = 121,
		KW = 122,
		KY = 123,
		KZ = 124,
		LA = 125,
		LB = 126,
		LC = 127,
		LI = 128,
		LK = 129,
		LR = 130,
		LS = 131,
		LT = 132,
		LU = 133,
		LV = 134,
		LY = 135,
		MA = 136,
		MC = 137,
		MD = 138,
		ME = 139,
		MF = 140,
		MG = 141,
		MH = 142,
		MK = 143,
		ML = 144,
		MM = 145,
		MN = 146,
		MO = 147,
		MP = 148,
		MQ = 149,
		MR = 150,
		MS = 151,
		MT = 152,
		MU = 153,
		MV = 154,
		MW = 155,
		MX = 156,
		MY = 157,
		MZ = 158,
		NA = 159,
		NC = 160,
		NE = 161,
		NF = 162,
		NG = 163,
		NI = 164,
		NL = 165,
		NO = 166,
		NP = 167,
		NR = 168,
		NU = 169,
		NZ = 170,
		OM = 171,
		PA = 172,
		PE = 173,
		PF = 174,
		PG = 175,
		PH = 176,
		PK = 177,
		PL = 178,
		PM = 179,
		PN = 180,
		PR = 181,
		PS = 182,
		PT = 183,
		PW = 184,
		PY = 185,
		QA = 186,
		RE = 187,
		RO = 188,
		RS = 189,
		RU = 190,
		RW = 191,
		SA = 192,
		SB = 193,
		SC = 194,
		SD = 195,
		SE = 196,
		SG = 197,
		SH = 198,
		SI = 199,
		SJ = 200,
		SK = 201,
		SL = 202,
		SM = 203,
		SN = 204,
		SO = 205,
		SR = 206,
		SS = 207,
		ST = 208,
		SV = 209,
		SX = 210,
		SY = 211,
		SZ = 212,
		TC = 213,
		TD = 214,
		TF = 215,
		TG = 216,
		TH = 217,
		TJ = 218,
		TK = 219,
		TL = 220,
		TM = 221,
		TN = 222,
		TO = 223,
		TR = 224,
		TT = 225,
		TV = 226,
		TW = 227,
		TZ = 228,
		UA = 229,
		UG = 230,
		UM = 231,
		US = 232,
		UY = 233,
		UZ = 234,
		VA = 235,
		VC = 236,
		VE = 237,
		VG = 238,
		VI = 239,
		VN = 240,
		VU = 241,
		WF = 242,
		WS = 243,
		YE = 244,
		YT = 245,
		ZA = 246,
		ZM = 247,
		ZW = 248,
		/// <summary>
		/// Undefined follows the last country code at 249. If a code is inserted in alphabetical
		/// order, every later number shifts, and that breaks stored or transmitted values.
		/// </summary>
		Undefined = 249
	}

	public enum ETransferServiceType
	{
		NotSpecified = 0,
		Mods = 1,
		CloudSaves = 2,
		FolderContent = 3
	}

	public enum ETransferState
	{
		Ongoing = 0,
		Successful = 1,
		Failed = 2
	}

	public enum ETransferType
	{
		Download = 0,
		Upload = 1
	}

	public enum Ecosystem
	{
		Android = 0,
		Epic = 1,
		Gog = 2,
		Ios = 3,
		Mac_AppStore = 4,
		Nintendo = 5,
		Paradox = 6,
		Playstation = 7,
		Steam = 8,
		Tencent = 9,
		Microsoft_Store = 10,
		Xbox = 11,
		Unidentified = 12
	}

	public enum InstallStage
	{
		PreStepsStarted = 0,
		PatchDownloadStarted = 1,
		PatchDownloadCompleted = 2,
		ApplyOperationsStarted = 3,
		ApplyOperationsCompleted = 4,
		CleanupCompleted = 5
	}

	public enum Language
	{
		aa = 0,
		ab = 1,
		ae = 2,
		af = 3,
		ak = 4,
		am = 5,
		an = 6,
		ar = 7,
		/// <summary>
		/// Names that are C# keywords, such as as, is and or, are written with @; the enum value
		/// itself is still named as, is or or.
		/// </summary>
		@as = 8,
		av = 9,
		ay = 10,
		az = 11,
		ba = 12,
		be = 13,
		bg = 14,
		bh = 15,
		bi = 16,
		bm = 17,
		bn = 18,
		bo = 19,
		br = 20,
		bs = 21,
		ca = 22,
		ce = 23,
		ch = 24,
		co = 25,
		cr = 26,
		cs = 27,
		cu = 28,
		cv = 29,
		cy = 30,
		da = 31,
		de = 32,
		dv = 33,
		dz = 34,
		ee = 35,
		el = 36,
		en = 37,
		eo = 38,
		es = 39,
		et = 40,
		eu = 41,
		fa = 42,
		ff = 43,
		fi = 44,
		fj = 45,
		fo = 46,
		fr = 47,
		fy = 48,
		ga = 49,
		gd = 50,
		gl = 51,
		gn = 52,
		gu = 53,
		gv = 54,
		ha = 55,
		he = 56,
		hi = 57,
		ho = 58,
		hr = 59,
		ht = 60,
		hu = 61,
		hy = 62,
		hz = 63,
		ia = 64,
		id = 65,
		ie = 66,
		ig = 67,
		ii = 68,
		ik = 69,
		io = 70,
		@is = 71,
		it = 72,
		iu = 73,
		ja = 74,
		jv = 75,
		ka = 76,
		kg = 77,
		ki = 78,
		kj = 79,
		kk = 80,
		kl = 81,
		km = 82,
		kn = 83,
		ko = 84,
		kr = 85,
		ks = 86,
		ku = 87,
		kv = 88,
		kw = 89,
		ky = 90,
		la = 91,
		lb = 92,
		lg = 93,
		li = 94,
		ln = 95,
		lo = 96,
		lt = 97,
		lu = 98,
		lv = 99,
		mg = 100,
		mh = 101,
		mi = 102,
		mk = 103,
		ml = 104,
		mn = 105,
		mr = 106,
		ms = 107,
		mt = 108,
		my = 109,
		na = 110,
		nb = 111,
		nd = 112,
		ne = 113,
		ng = 114,
		nl = 115,
		nn = 116,
		no = 117,
		nr = 118,
		nv = 119,
		ny = 120,
		oc = 121,
		oj = 122,
		om = 123,
		@or = 124,
		os = 125,
		pa = 126,
		pi = 127,
		pl = 128,
		ps = 129,
		pt = 130,
		qu = 131,
		rm = 132,
		rn = 133,
		ro = 134,
		ru = 135,
		rw = 136,
		sa = 137,
		sc = 138,
		sd = 139,
		se = 140,
		sg = 141,
		si = 142,
		sk = 143,
		sl = 144,
		sm = 145,
		sn = 146,
		so = 147,
		sq = 148,
		sr = 149,
		ss = 150,
		st = 151,
		su = 152,
		sv = 153,
		sw = 154,
		ta = 155,
		te = 156,
		tg = 157,
		th = 158,
		ti = 159,
		tk = 160,
		tl = 161,
		tn = 162,
		to = 163,
		tr = 164,
		ts = 165,
		tt = 166,
		tw = 167,
		ty = 168,
		ug = 169,
		uk = 170,
		ur = 171,
		uz = 172,
		ve = 173,
		vi = 174,
		vo = 175,
		wa = 176,
		wo = 177,
		xh = 178,
		yi = 179,
		yo = 180,
		za = 181,
		zh = 182,
		/// <summary>
		/// The attribute carries the hyphenated tag "zh-Hant", because a hyphen cannot appear in an
		/// identifier; this is the only member whose name differs from its tag.
		/// </summary>
		[Attributes.Language("zh-Hant")] zh_Hant = 183,
		zu = 184,
		/// <summary>
		/// Undefined sits after the last language at 185, so it moves if a language is added before
		/// it.
		/// </summary>
		Undefined = 185
	}

	public enum LogLevel
	{
		L0_Info = 0,
		L1_Debug = 1,
		L2_Warning = 2,
		L3_Error = 3,
		L4_Fatal = 4,
		/// <summary>
		/// L9_None is 999, far above L4_Fatal (4), so a check of the form "level &gt;= threshold"
		/// with the threshold at L9_None lets no message through.
		/// </summary>
		L9_None = 999
	}

	public enum PackagingStage
	{
		PackagingStarted = 0,
		ZipFileCreated = 1,
		PackagingCompleted = 2
	}

	public enum Platform
	{
		Windows = 0,
		Linux = 1,
		MacOS = 2,
		iPhoneOS_Handheld = 3,
		iPhoneOS_Tablet = 4,
		Android_Handheld = 5,
		Android_Tablet = 6,
		Others_Handheld = 7,
		Others_Tablet = 8,
		Playstation4 = 9,
		Playstation5 = 10,
		XboxOne = 11,
		XboxSeriesXS = 12,
		Switch = 13,
		Streaming = 14,
		NotInRange = 15
	}

	public enum TrustLevel
	{
		/// <summary>
		/// These values are not contiguous: Undefined is -1 and the rest are 3, 5 and 9. Ordering
		/// comparisons work on the numbers, but iterating a range from 0 to Full would pass through
		/// values that name no member.
		/// </summary>
		Undefined = -1,
		Refresh = 3,
		ThirdParty = 5,
		Full = 9
	}
}

namespace PRILALIO.SDK.Contracts.Enums.Errors
{
	public enum BadInput
	{
		BadInput = 0,
		InvalidData = 1
	}

	/// <summary>
	/// UA here is error code 0 within BadUserInput, not the country code of the same name.
	/// </summary>
	public enum BadUserInput
	{
		UA = 0,
		InvalidEmail = 1
	}

	/// <summary>
	/// Each category has its own sub-enum of the same name (for example BadInput or Forbidden) that
	/// supplies the detailed code.
	/// </summary>
	public enum BaseCategory
	{
		NotAuthorized = 0,
		NotFound = 1,
		BadInput = 2,
		BadUserInput = 3,
		InvalidInput = 4,
		DuplicateEntry = 5,
		Nintendo = 6,
		Xbox = 7,
		InternalError = 8,
		InvalidState = 9,
		InvalidNetworkResponse = 10,
		Mods = 11,
		Forbidden = 12,
		GoogleAndroid = 13,
		Psn = 14,
		Cancelled = 15,
		Undefined = 16
	}

	public enum Cancelled
	{
		NotSet = 0,
		ByUser = 1
	}

	public enum DuplicateEntry
	{
		AccountExists = 0,
		DocumentExists = 1
	}

	public enum Forbidden
	{
		InactiveCampaign = 0,
		MissingThirdPartyConnection = 1,
		DuplicateThirdPartyConnection = 2,
		TelemetryNotCollected = 3
	}

	public enum GoogleAndroid
	{
		UserSigninRequired = 0,
		ClientIdRequired = 1,
		TokenFetchError = 2
	}

	public enum InternalError
	{
		ThirdPartyException = 0,
		DBError = 1,
		DiskFullError = 2,
		DiskPermissionError = 3,
		FileIOError = 4,
		RemoteLogoutFailed = 5,
		InternalError = 6,
		PlatypatchError = 7
	}

	public enum InvalidInput
	{
		MissingParameter = 0,
		InvalidType = 1,
		InvalidLength = 2,
		InvalidFormat = 3,
		AuthMissing = 4,
		InvalidHeader = 5
	}
}
