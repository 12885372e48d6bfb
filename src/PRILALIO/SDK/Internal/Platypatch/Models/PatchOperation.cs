using System;
using System.Collections.Generic;

namespace PRILALIO.SDK.Internal.Platypatch.Models
{
    /// <summary>
    /// One line of a patch's operations file: what to do with which file.
    /// </summary>
    /// <remarks>
    /// A line is <c>operation&lt;TAB&gt;relativePath</c> (a single space is accepted in place of the
    /// tab). The operation is one of <c>delete</c>, <c>new</c>, <c>patch</c>, <c>mkdir</c>,
    /// <c>symlink</c>, <c>flags</c>, or the PatchOperationType name itself (case ignored). The path
    /// uses '/' between folders, as the archive's entry names do. A blank line or an unknown
    /// operation gives Type Unknown.
    /// </remarks>
    internal class PatchOperation
    {
        private static readonly Dictionary<string, PatchOperationType> Keywords =
            new Dictionary<string, PatchOperationType>(StringComparer.OrdinalIgnoreCase)
            {
                { "delete", PatchOperationType.Delete },
                { "new", PatchOperationType.New },
                { "patch", PatchOperationType.Patch },
                { "mkdir", PatchOperationType.CreateDirectory },
                { "createdirectory", PatchOperationType.CreateDirectory },
                { "symlink", PatchOperationType.Symlink },
                { "flags", PatchOperationType.UpdateFlags },
                { "updateflags", PatchOperationType.UpdateFlags }
            };

        public PatchOperation(string line)
        {
            Type = PatchOperationType.Unknown;
            RelativePath = "";
            line = (line ?? "").TrimEnd('\r', '\n');
            if (string.IsNullOrWhiteSpace(line))
            {
                return;
            }

            int split = line.IndexOf('\t');
            if (split < 0)
            {
                split = line.IndexOf(' ');
            }

            string keyword = split < 0 ? line : line.Substring(0, split);
            RelativePath = split < 0 ? "" : line.Substring(split + 1);
            if (Keywords.TryGetValue(keyword.Trim(), out PatchOperationType type))
            {
                Type = type;
            }
        }

        public PatchOperationType Type { get; }

        public string RelativePath { get; }
    }
}
