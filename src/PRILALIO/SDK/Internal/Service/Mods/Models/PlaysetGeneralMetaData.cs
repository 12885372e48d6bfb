using System;

namespace PRILALIO.SDK.Internal.Service.Mods.Models;

/// <summary>
/// The general part of a cached playset. UpdatedSyncedWithBackend stays null until the playset
/// has been synced, which gives it a local key.
/// </summary>
public class PlaysetGeneralMetaData
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string DisplayImagePath { get; set; }
    public int ModsCount { get; set; }
    public ulong ModsSize { get; set; }
    public DateTime? Updated { get; set; }
    public DateTime? UpdatedSyncedWithBackend { get; set; }
    public DateTime? PlaysetModsLatestUpdated { get; set; }
}
