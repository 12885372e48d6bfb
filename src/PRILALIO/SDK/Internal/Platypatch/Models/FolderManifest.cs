using System;
using System.Collections.Generic;
using System.Globalization;

namespace PRILALIO.SDK.Internal.Platypatch.Models
{
    /// <summary>
    /// The list of files of one repository version with their sizes, hashes and flags, as the
    /// manifest text describes it. The raw text is kept so it can be written to disk unchanged.
    /// </summary>
    /// <remarks>
    /// The manifest text is UTF-8 lines. An optional header line <c>hashAlgorithm: SHA256</c>
    /// names the algorithm (SHA256 when absent); blank lines and lines starting with '#' are
    /// skipped. Every other line is one entry of tab-separated columns:
    /// <c>flags&lt;TAB&gt;size&lt;TAB&gt;hash&lt;TAB&gt;relativePath</c>, or with the compressed block
    /// <c>flags&lt;TAB&gt;size&lt;TAB&gt;hash&lt;TAB&gt;compressedSize&lt;TAB&gt;compressionType&lt;TAB&gt;relativePath</c>.
    /// flags is the integer of <see cref="ManifestFileEntryFlags"/> (e.g. 6 = readable and
    /// writable file, 7 = directory), hash is lower- or upper-case hex (empty for directories and
    /// links), relativePath uses '/' between folders.
    /// </remarks>
    internal class FolderManifest
    {
        private const string HashAlgorithmHeader = "hashAlgorithm:";
        private const string DefaultHashAlgorithm = "SHA256";

        private string _hashAlgorithm;
        private List<ManifestFileEntry> _fileEntries;

        public FolderManifest(string name, string rawContents, string version)
        {
            Name = name;
            RawContents = rawContents;
            Version = version;
        }

        public string Name { get; }
        public string RawContents { get; }
        public string Version { get; }

        /// <summary>
        /// The name of the hash algorithm the entries' hashes use, as HashAlgorithm.Create takes it.
        /// </summary>
        public string HashAlgorithm
        {
            get
            {
                Parse();
                return _hashAlgorithm;
            }
        }

        public List<ManifestFileEntry> FileEntries
        {
            get
            {
                Parse();
                return _fileEntries;
            }
        }

        private void Parse()
        {
            if (_fileEntries != null)
            {
                return;
            }

            string algorithm = DefaultHashAlgorithm;
            var entries = new List<ManifestFileEntry>();
            string[] lines = (RawContents ?? "").Replace("\r\n", "\n").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                if (string.IsNullOrWhiteSpace(line) || line.TrimStart().StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }

                if (line.StartsWith(HashAlgorithmHeader, StringComparison.OrdinalIgnoreCase))
                {
                    string value = line.Substring(HashAlgorithmHeader.Length).Trim();
                    if (value.Length > 0)
                    {
                        algorithm = value;
                    }

                    continue;
                }

                string[] columns = line.Split('\t');
                if (columns.Length != 4 && columns.Length != 6)
                {
                    throw new FormatException("Manifest line " + (i + 1) + " has " + columns.Length + " columns; 4 or 6 expected");
                }

                var entry = new ManifestFileEntry
                {
                    Flags = (ManifestFileEntryFlags)int.Parse(columns[0], NumberStyles.Integer, CultureInfo.InvariantCulture),
                    Size = long.Parse(columns[1], NumberStyles.Integer, CultureInfo.InvariantCulture),
                    Hash = ParseHex(columns[2], i + 1)
                };
                if (columns.Length == 6)
                {
                    entry.CompressedSize = long.Parse(columns[3], NumberStyles.Integer, CultureInfo.InvariantCulture);
                    entry.CompressionType = columns[4];
                }

                entry.RelativePath = columns[columns.Length - 1];
                if (entry.RelativePath.Length == 0)
                {
                    throw new FormatException("Manifest line " + (i + 1) + " has no path");
                }

                entries.Add(entry);
            }

            _hashAlgorithm = algorithm;
            _fileEntries = entries;
        }

        private static byte[] ParseHex(string hex, int lineNumber)
        {
            hex = hex.Trim();
            if (hex.Length % 2 != 0)
            {
                throw new FormatException("Manifest line " + lineNumber + " has a hash of odd length");
            }

            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }

            return bytes;
        }
    }
}
