/*
 * Plain data record of an achievement's identifiers, type and payload string.
 */
using ElveNo;
using UnityEngine;

namespace ElveNo
{
public class AAchievementInfo
{
    public string ID;
    public string SteamID;
    public AAchievementType AchievementType;
    public string Payload;
}

}
