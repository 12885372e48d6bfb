/*
 * Enumerates command column modules, such as tech, culture, religion, crisis and megaproject.
 * CCM_None is the default.
 */
namespace ElveNo
{
    public enum CommandColumnModuleType
    {
        CCM_None,
        CCM_Tech,
        CCM_Culture,
        CCM_Domains,
        CCM_SocialFabric,
        CCM_NextAge,
        CCM_Religion,
        CCM_Crisis,
        CCM_Factions,
        CCM_Megaproject
    }
}
