/*
 * Holds fixed names, prefixes and paging defaults for mod folders, playsets and metadata files.
 */
namespace PRILALIO.SDK.Internal.Service.Mods.Helpers;

/// <summary>
/// Constants used by mod service
/// </summary>
internal static class Constants
{
    /// <summary>
    /// Separates the mod id from the version inside one folder name.
    /// </summary>
    internal const char ModIdVersionFoldernameDelimiter = '_';

    internal const string TemporaryFolderPrefix = "Temp";

    /// <summary>
    /// Playset listing starts on page 1 with up to 10 entries per page unless a caller asks
    /// otherwise.
    /// </summary>
    internal const int DefaultPlaysetPage = 1;
    internal const int DefaultPlaysetPageLimit = 10;

    internal const string PlaysetLocalIdPrefix = "local_";
    internal const string PlaysetCloneNamePrefix = "Clone - ";

    internal const string InitialPlaysetName = "Initial playset";

    internal const string PlaysetSettingsFileName = "PlaysetSettings";

    internal const string MetadataFolderName = ".metadata";
    internal const string MetadataFileName = "metadata.json";

    internal const string OldMetadataFolderName = "mods_metadata";
}
