/*
 * Enumerates the kinds of game alert, from GAT_NoTechSelected to GAT_Unknown. Members take
 * implicit values from zero in declaration order, so default(AGameAlertType) is
 * GAT_NoTechSelected, not GAT_Unknown.
 */
using UnityEngine;

namespace ElveNo
{
    public enum AGameAlertType
    {
        GAT_NoTechSelected,
        GAT_CultureMeterFull,
        GAT_CityQueueEmpty,
        GAT_Combat,
        GAT_ArmyDestroyed,
        GAT_UnitUpkeepPenalty,
        GAT_TechNotify,
        GAT_LeadingAge,
        GAT_PlayerMessage,
        GAT_CrisisCharging,
        GAT_CrisisActive,
        GAT_HelpTopic,
        GAT_SocialFabricWildcard,
        GAT_CityAttackAvailable,
        GAT_DataAlert,
        GAT_PlayerEliminated,
        GAT_PendingEvent,
        GAT_RevoltEvent,
        GAT_PlayerReminder,
        GAT_SpecializationAvailable,
        GAT_MegaprojectProgress,
        GAT_ArmyForcedHome,
        GAT_GovernmentAvailable,
        GAT_UndefendedSettlementOvertaken,
        GAT_OtherPlayerDiploChange,
        /// <summary>
        /// Declared last, so inserting members anywhere above it shifts its integer value and that
        /// of every member after the insertion point.
        /// </summary>
        GAT_Unknown,
    }
}
