/*
 * Bit flags describing a manifest file entry's kind and permissions; each value is a distinct
 * power of two, so the flags combine with bitwise OR.
 */
using System;

namespace PRILALIO.SDK.Internal.Platypatch.Models
{
    [Flags]
    internal enum ManifestFileEntryFlags
    {
        None = 0,
        Directory = 1 << 0,
        Readable = 1 << 1,
        Writable = 1 << 2,
        Executable = 1 << 3,
        Compressed = 1 << 4,
        Symlink = 1 << 5
    }
}
