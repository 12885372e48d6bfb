/*
 * Checks a single manifest file entry against the file at an absolute path, with the whole folder
 * manifest passed as context, and returns a bool.
 */
using PRILALIO.SDK.Internal.Platypatch.Models;
using PRILALIO.SDK.Contracts.Internal;

namespace PRILALIO.SDK.Internal.Platypatch
{
    using PRILALIO.SDK.Contracts.Attributes;

    [Preserve]
    internal interface IFileIntegrityVerifier
    {
        bool CheckIntegrity(FolderManifest manifest, ManifestFileEntry fileEntry, string absolutePath, FlowData flowData = null);
    }
}
