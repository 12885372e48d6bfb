/*
 * Checks whether a file on disk matches its manifest entry by hashing its bytes with the algorithm
 * the manifest names and comparing the result to the hash stored in the entry.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Internal.Platypatch.Models;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Platypatch
{
    [Preserve]
    internal class FileIntegrityVerifier : IFileIntegrityVerifier
    {
        private readonly IFileIO _fileIo;

        [Preserve]
        public FileIntegrityVerifier(IFileIO fileIo)
        {
            this._fileIo = fileIo;
        }

        public bool CheckIntegrity(FolderManifest manifest, ManifestFileEntry fileEntry, string absolutePath, FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);

            // A missing file is reported as a failed check, not as an error.
            if (!_fileIo.PathExists(absolutePath))
            {
                return false;
            }

            // An algorithm name that HashAlgorithm.Create cannot resolve yields null and raises an
            // exception, unlike a missing file, which returns false.
            var hasher = HashAlgorithm.Create(manifest.HashAlgorithm);
            if (hasher == null)
            {
                throw new Exception("Unsupported hash algoritm " + manifest.HashAlgorithm);
            }

            using (Stream readStream = (_fileIo as FileIO).CreateReadStream(absolutePath, fd))
            {
                var computedHash = hasher.ComputeHash(readStream);
                // SequenceEqual compares byte by byte, so digests of different length never match.
                return fileEntry.Hash.SequenceEqual(computedHash);
            }
        }
    }
}
