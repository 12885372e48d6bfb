/*
 * Enumerates processing states for a hotseat game, defaulting to HSGPS_Unprocessed.
 */
namespace ElveNo
{
    public enum AHotseatGameProcessingState
    {
        HSGPS_Unprocessed,
        HSGPS_WaitingOnOurInfoDL,
        HSGPS_WaitingOnOthersInfoDL,
        HSGPS_WaitingOnPrevPlayerSaveDL,
        HSGPS_FullyProcessed,
        HSGPS_HasPendingUploads //post-session uploads not yet completed
    }
}
