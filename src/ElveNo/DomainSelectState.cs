/*
 * Enumerates domain selection states: locked, unlocked, chosen or excluded.
 */
namespace ElveNo
{
    public enum DomainSelectState
    {
        DSS_Locked,
        DSS_Unlocked,
        DSS_Chosen,
        DSS_Excluded,
    }
}
