namespace PRILALIO.SDK.Internal.Service.Mods.Models;

/// <summary>
/// A subscribed mod inside a playset, by backend id and version.
/// </summary>
public class PlaysetSubscribedModMetaData : IPlaysetModMetaData
{
    public int Id { get; set; }
    public string Version { get; set; }
    public int LoadOrder { get; set; }
    public bool IsEnabled { get; set; }
}
