/*
 * Player info query that returns a bool and nine out values, each of which the handler must assign
 * before returning.
 */
namespace ElveNo
{
    public delegate bool GetPlayerInfoDelegate(int playerNumOneBased, out ulong externalID, out bool isHuman, out string displayName, out int ailevel,
        out string configID, out string htmlColor, out string bonusName, out bool isEditable, out bool isDebug);
}
