namespace PRILALIO.SDK.Internal.Service.Mods.Models;

/// <summary>
/// A work-in-progress mod inside a playset, by its folder name.
/// </summary>
public class PlaysetWipModMetaData : IPlaysetModMetaData
{
    public string Id { get; set; }
    public int LoadOrder { get; set; }
    public bool IsEnabled { get; set; }
}
