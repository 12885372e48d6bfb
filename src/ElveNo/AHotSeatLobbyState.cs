/*
 * Lists the lobby states of a hotseat session in declaration order. HSLS_Uncommitted is zero and
 * therefore also the default value.
 */
namespace ElveNo
{
    public enum AHotSeatLobbyState
    {
        HSLS_Uncommitted,
        HSLS_WaitingForGameID,
        HSLS_WaitingToPushSaveData,
        HSLS_WaitingForOwnURLs,
        HSLS_WaitingToSendOwnURLs,
        HSLS_HostConfiguringGame,
        HSLS_WaitingForFinalUpload,
        HSLS_WaitingForFinalURL,
        HSLS_HostWaitingForReceipts,
        HSLS_ClientWaitingToExitActiveLobby,
    }
}
