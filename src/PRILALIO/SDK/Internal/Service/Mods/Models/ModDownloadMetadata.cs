using System.Collections.Generic;
using System.Linq;
using PRILALIO.SDK.Contracts.Service.Mods.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Models;

/// <summary>
/// What the mods downloader needs to fetch one mod version: the mod, the version (the backend's
/// version number, which is also the version key in the mod's platypatch repository), the
/// repository the content comes from and the addresses of its images.
/// </summary>
public class ModDownloadMetadata
{
    public int ModId { get; set; }
    public string Version { get; set; }
    public string Name { get; set; }
    public string DisplayName { get; set; }
    public string RepositoryPath { get; set; }
    public string ThumbnailUrl { get; set; }
    public List<string> ScreenshotUrls { get; set; } = new List<string>();

    /// <summary>
    /// The download data of a mod's details; version overrides the details' version when given.
    /// </summary>
    public static ModDownloadMetadata FromDetails(ModDetails details, string version = null)
    {
        return new ModDownloadMetadata
        {
            ModId = details.Id,
            Version = string.IsNullOrEmpty(version) ? details.Version : version,
            Name = details.Name,
            DisplayName = details.DisplayName,
            RepositoryPath = details.RepositoryPath,
            ThumbnailUrl = details.ThumbnailPath,
            ScreenshotUrls = details.Screenshots?.Select(s => s.Image).Where(s => !string.IsNullOrEmpty(s)).ToList() ?? new List<string>()
        };
    }
}
