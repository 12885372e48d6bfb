/*
 * One float stored under a string key in a combat proxy's data list.
 */
namespace ElveNo
{
    public class ACombatProxyDataEntry
    {
        public string Key;
        public float Val;
    }
}
