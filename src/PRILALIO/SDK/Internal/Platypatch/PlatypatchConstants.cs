/*
 * Shared names for patch repositories and local installs: the operations, version, manifest,
 * metadata and key files, plus the signature extension and folder names.
 */
namespace PRILALIO.SDK.Internal.Platypatch
{
    internal static class PlatypatchConstants
    {
        public const string OperationsFileName = "operations";
        public const string CPatchMetadataFolderName = ".cpatch";
        public const string VersionFileName = "version";
        /// <summary>
        /// The only entry containing a subfolder, written with a forward slash.
        /// </summary>
        public const string RepositoryPublicKeyFileName = "_keys/public.gpg";
        public const string RepositoryMetaDataFileName = "repository.json";
        public const string ManifestFileName = "manifest";
        /// <summary>
        /// Extension given without a leading dot.
        /// </summary>
        public const string SignatureFileExtension = "asc";
        public const string CompleteFolderName = "complete";
        public const string DependenciesFolderName = "_dependencies";
    }
}
