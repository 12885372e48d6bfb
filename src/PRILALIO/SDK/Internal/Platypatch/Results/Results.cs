/*
 * Result objects that extend the shared Result type with payloads: downloaded local file paths, a
 * patch manifest with its zip path, and repository metadata.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Internal.Platypatch.Models;

namespace PRILALIO.SDK.Internal.Platypatch.Results {
    public class DownloadFilesResult : PRILALIO.SDK.Contracts.Result {
        public List<string> LocalPaths { get; set; }
    }

    internal class DownloadPatchZipResult : PRILALIO.SDK.Contracts.Result {
        public FolderManifest PatchManifest { get; set; }
        public string ZipFilePath { get; set; }
    }

    internal class RepositoryMetaDataResult : PRILALIO.SDK.Contracts.Result {
        public RepoMetaData RepositoryMetaData { get; set; }
    }
}
