namespace PRILALIO.SDK.Internal.Service.Mods.Models;

/// <summary>
/// Interface for Mod metadata inside a playset
/// </summary>
public interface IPlaysetModMetaData
{
    /// <summary>
    /// Gets or sets the load order position of the mod inside the playset
    /// </summary>
    int LoadOrder { get; set; }
    
    /// <summary>
    /// Gets or sets a value whether the mod is enabled in the playset
    /// </summary>
    bool IsEnabled { get; set; }
}
