/*
 * Declares how storage paths are built after Configure receives a Config. There is one getter per
 * area: achievements, cloud saves, mods, playset metadata, journals, patch staging, temp and
 * cache. Most getters take a relative path that is empty by default. Mod paths also depend on
 * LocalType, which is Subscribed by default.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Configuration;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;

namespace PRILALIO.SDK.Internal.Util;


[Preserve]
internal interface IPathFactory
{
    Task Configure(Config config);
    string GetAchievementsPath(string path = "");
    string GetCloudSavesPath(string path = "");
    string GetModsRootPath(string path = "");
    string GetModsPath(string path = "", LocalType type = LocalType.Subscribed);
    string GetModsMetadataPath(string path = "", LocalType type = LocalType.Subscribed);
    string GetModPlaysetsMetadataPath(string path = "");
    string GetJournalPath(string journalName);
    string GetPatchDownloadStagingPath(string path = "");
    string GetTempPath(string path = "");
    string GetPath(string path);
    string GetDefaultCachePath(string path = "");
}
