/*
 * Publishing and moderation states a mod can be in, with Unknown as a fallback.
 */
namespace PRILALIO.SDK.Contracts.Service.Mods.Enums
{
    public enum ModState
    {
        Published,
        Publishing,
        Disabled,
        Removed,
        Rejected,
        AutoBlocked,
        Unknown,
    }
}
