/*
 * A mod's entry in a playset: enabled flag, display name, load order and local data.
 */
namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    public interface IPlaysetMod
    {
        bool IsEnabled { get; set; }
        string DisplayName { get; set; }
        int LoadOrder { get; set; }
        LocalData LocalData { get; set; }
    }
}
