/*
 * Enumerates peer-to-peer message kinds; only a debug direct message is declared.
 */
namespace ElveNo
{
    internal enum AP2PMessageType
    {
        P2PMessage_DebugDirectMessage,
    }
}
