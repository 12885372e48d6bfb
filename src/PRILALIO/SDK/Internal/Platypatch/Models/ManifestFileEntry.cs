using System.Diagnostics;

namespace PRILALIO.SDK.Internal.Platypatch.Models
{
    /// <summary>
    /// A debugger shows only the relative path for each entry.
    /// </summary>
    [DebuggerDisplay("{" + nameof(RelativePath) + ",nq}")]
    internal class ManifestFileEntry
    {
        /// <summary>
        /// The relative file path.
        /// </summary>
        public string RelativePath { get; set; }

        /// <summary>
        /// File size in bytes.
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// Hash of the file.
        /// </summary>
        public byte[] Hash { get; set; }

        /// <summary>
        /// Flags describing characteristics about the file.
        /// </summary>
        public ManifestFileEntryFlags Flags { get; set; }

        /// <summary>
        /// Size of the compressed file data block.
        /// </summary>
        public long CompressedSize { get; set; }

        /// <summary>
        /// Compression type.
        /// </summary>
        public string CompressionType { get; set; }
    }
}
