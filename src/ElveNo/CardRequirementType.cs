/*
 * Enumerates the requirement checks a card can impose, covering game data values, entity counts,
 * workers, locations, regions, diplomacy, ages, techs and AI. CR_None is zero and therefore the
 * default.
 */
namespace ElveNo
{
    public enum CardRequirementType
    {
        CR_None,
        CR_GameData,
        CR_GameDataAny,
        CR_GameDataTotal,
        CR_EntityTagCount,
        CR_EntityKilled,
        CR_EntityTypeCount,
        CR_Attachment,
        CR_TargetEntityAtLocation,
        CR_Worker,
        CR_WorkerCount,
        CR_ValidLocation,
        CR_TileSlot,
        CR_Location,
        CR_Entity,
        CR_DomainSpec,
        CR_CheckTag,
        CR_Region,
        CR_DiplomaticRelationship,
        CR_DiplomaticRelationshipValue,
        CR_ChosenAge,
        CR_AgeStage,
        CR_Player,
        CR_Tech,
        CR_AI,
        CR_Locked,
    }
}
