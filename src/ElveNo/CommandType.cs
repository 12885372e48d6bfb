/*
 * Enumerates every command kind, covering movement, combat, cards, tech, production, religion,
 * player messages, renaming and vassals. Only CT_None has an explicit value; the rest count up
 * from it in declaration order, so inserting a member renumbers every member that follows.
 */
namespace ElveNo
{
    public enum CommandType
    {
        CT_None = 0, //Purpose is to add a type that fires on every frame without constant memory allocation
        CT_Undo,
        CT_MoveTo,
        CT_BuildImprovement,
        CT_BuildPrefab,
        CT_BeginCombat,
        CT_PlayCard,
        CT_PlayCardOption,
        CT_DomainSpecializationReward,
        CT_SetCurrentTech,
        CT_ClearCurrentTech,
        CT_SetAgeAdvanceTech,
        CT_SelectDomainSpecialization,
        CT_UseCulture,
        CT_ChangeTownSpecialization,
        CT_ChangeOutpostSpecialization,
        CT_DestroyImprovement,
        CT_SetProduction,
        CT_RushProduction,
        CT_SetSpawnLocation,
        CT_PlayerMessage,
        CT_UpgradeUnit,
        CT_EjectUnit,
        CT_CreateReligion,
        CT_AdoptReligion,
        CT_CancelCreateReligion,
        CT_AdjustWorkerCount,
        CT_ConsoleCommand,
        CT_HelpTopic,
        CT_SendPlayerAction,
        CT_ImportExport,
        CT_Rename,
        CT_SocialFabricPoints,
        CT_SetCityLink,
        CT_SetMultiTurnMoveTarget,
        CT_MoveToAir,
        CT_MegaprojectAttemptStage,
        CT_SpecialUnitAction,
        CT_ReleaseRegion,
        /// <summary>
        /// Last member; new command kinds appended after it leave every existing member's number
        /// unchanged.
        /// </summary>
        CT_DestroyVassal
    }
}
