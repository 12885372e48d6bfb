/*
 * Provides the filesystem operations for a platform that supports neither symlinks nor file flags.
 * Each of its three methods does nothing on disk. It logs the call only when a logger is given,
 * and it always reports success.
 */
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Internal.Platypatch.Models;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Platypatch
{
    [Preserve]
    internal class FileSystemOperation : IFileSystemOperation
    {

        public Result CreateSymlink(string target, string linkName, FlowData flowData = null, ILogger logger = null)
        {
            FlowData fd = new FlowData(flowData);
            logger?.Log("CreateSymlink was called on non supported platform, doing nothing", LogLevel.L0_Info, fd);
            return Result.ResultSuccessful();
        }

        public Result ApplyFlags(ManifestFileEntry fileEntry, string absoluteDestination, FlowData flowData = null, ILogger logger = null)
        {
            FlowData fd = new FlowData(flowData);
            logger?.Log("ApplyFlags was called on non supported platform, doing nothing", LogLevel.L0_Info, fd);
            return Result.ResultSuccessful();
        }

        /// <summary>
        /// Reporting success lets the symlink pass in LocalRepoManager's uninstall carry on instead
        /// of aborting at the first link entry.
        /// </summary>
        public Result Unlink(string path, FlowData flowData = null, ILogger logger = null)
        {
            FlowData fd = new FlowData(flowData);
            logger?.Log("Unlink was called on non supported platform, doing nothing", LogLevel.L0_Info, fd);
            return Result.ResultSuccessful();
        }
    }
}
