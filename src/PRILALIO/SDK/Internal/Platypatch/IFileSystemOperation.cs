/*
 * Low-level file-system steps used in patching (creating a symlink, applying a manifest entry's
 * flags, removing a path), each returning a Result and accepting optional flow data and a logger.
 */
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Internal.Platypatch.Models;

namespace PRILALIO.SDK.Internal.Platypatch
{
    internal interface IFileSystemOperation
    {
        Result CreateSymlink(string target, string linkName, FlowData flowData = null, ILogger logger = null);
        Result ApplyFlags(ManifestFileEntry fileEntry, string absoluteDestination, FlowData flowData = null, ILogger logger = null);
        Result Unlink(string path, FlowData flowData = null, ILogger logger = null);
    }
}
