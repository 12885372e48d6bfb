using System.Collections.Generic;

namespace PRILALIO.SDK.Internal.Service.Mods.Models;

/// <summary>
/// A playset as the mods cache keeps it: its general data (change tracked) and its subscribed,
/// work-in-progress and unmanaged mods.
/// </summary>
public class CachedPlaysetMetaData
{
    public CachedPlaysetMetaData(PlaysetGeneralMetaData generalData)
    {
        GeneralDataTracked = new ChangeTracked<PlaysetGeneralMetaData>(generalData);
    }

    public ChangeTracked<PlaysetGeneralMetaData> GeneralDataTracked { get; }
    public List<PlaysetSubscribedModMetaData> SubscribedModsTracked { get; } = new List<PlaysetSubscribedModMetaData>();
    public List<PlaysetWipModMetaData> WipModsTracked { get; } = new List<PlaysetWipModMetaData>();
    public List<PlaysetUnmanagedModMetaData> UnmanagedModsTracked { get; } = new List<PlaysetUnmanagedModMetaData>();
}
