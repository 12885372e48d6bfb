/*
 * Sort orders for IModsService.List, by date, by name, or by playset count.
 */
namespace PRILALIO.SDK.Contracts.Service.Mods.Enums
{
    public enum InstalledModsSortMethod
    {
        RecentFirst,
        OldestFirst,
        AscendingName,
        DescendingName,
        MostPlaysets,
        LeastPlaysets
    }
}
