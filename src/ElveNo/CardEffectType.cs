/*
 * Enumerates every kind of effect a card can apply, from adjusting game data and spawning entities
 * to deck, map, diplomacy and visual-refresh operations. Members take implicit values from zero,
 * so CE_None is the default, and inserting a member shifts the number of each member after it.
 */
namespace ElveNo
{
    public enum CardEffectType
    {
        CE_None,
        CE_AdjustGameData,
        CE_EntityMessage,
        CE_SpawnEntity,
        CE_GameOver,
        CE_AddCard,
        CE_AddCardsByTag,
        CE_DrawAddCard,
        CE_RemoveCard,
        CE_DebugLog,
        CE_DestroyEntity,
        CE_DestroyRegion,
        CE_AddCardQueued,
        CE_PlayCard,
        CE_DrawAndPlay,
        CE_WorldText,
        CE_SetStringData,
        CE_RemoveDeckLayer,
        CE_ReshuffleDeck,
        CE_Unused1,
        CE_Tooltip,
        CE_RemoveEntitySpawns,
        CE_FakeCard,
        CE_ActionPoints,
        CE_PopupText,
        CE_PlaySound,
        CE_UseCount,
        CE_RevealTiles,
        CE_ClearTile,
        CE_ApplySlotModifier,
        CE_ClearSlotModifier,
        CE_PlayFX,
        CE_GatherResources,
        CE_CreateTile,
        CE_Special,
        CE_UnlockContent,
        CE_ResearchTech,
        CE_ChooseAge,
        CE_ChangeTerritoryControl,
        CE_RevealHiddenTile,
        CE_RebuildVisuals,
        CE_BorderVision,
        CE_AssignSpecialization,
        CE_RemoveSpecialization,
        CE_RefillCultureMeter,
        CE_ShowDialog,
        CE_AdjustPopulation,
        CE_CityProduction,
        CE_PlayerMessage,
        CE_DiplomaticRelationship,
        CE_CrisisHistory,
        CE_MovementTypeOverride,
        CE_RecalculateMoveCosts,
        CE_AddHelpTopic,
        CE_InvokePower,
        CE_RemoveBuffs,
        CE_SpawnLandmark,
        CE_ClearAlert,
        CE_CreateAlert,
        CE_DataAlert,
        CE_UnitDeploy,
        CE_MessageDialog,
        CE_ProxyTechInfo,
        CE_PlayerTreaty,
        CE_AdjustReligion,
        CE_FakeConvertUnits,
        CE_ChangeTerrain,
        CE_ApplyDamage,
        /// <summary>
        /// Last member; new effect kinds appended after it leave every existing member's implicit
        /// number unchanged.
        /// </summary>
        CE_RebuildLighting
    }
}
