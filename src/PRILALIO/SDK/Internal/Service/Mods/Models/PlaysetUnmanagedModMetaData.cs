namespace PRILALIO.SDK.Internal.Service.Mods.Models;

/// <summary>
/// An unmanaged (loose files) mod inside a playset, by its path.
/// </summary>
public class PlaysetUnmanagedModMetaData : IPlaysetModMetaData
{
    public string Path { get; set; }
    public int LoadOrder { get; set; }
    public bool IsEnabled { get; set; }
}
