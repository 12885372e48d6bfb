// Stand-in for the publisher backend's platypatch repository builder: turns an uploaded content.zip into a signed repository version (manifests, files, patch from the previous version).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Backend
{
    /// <summary>
    /// One repository as the SDK reads it, file by relative path: _keys/public.gpg,
    /// repository.json (+ .asc), &lt;v&gt;/complete/manifest (+ .asc), &lt;v&gt;/files/&lt;path&gt;, and for
    /// every version after the first &lt;v&gt;/patches/&lt;v-1&gt;/manifest (+ .asc) and patch.zip. A
    /// manifest line is flags TAB size TAB sha256 TAB path (flags 7 folder, 6 file); a patch
    /// archive holds an "operations" file (delete / mkdir / new TAB path) and the new or changed
    /// files whole.
    /// </summary>
    public class ModRepository
    {
        private const int DirectoryFlags = 7;
        private const int FileFlags = 6;

        private readonly RepositorySigner _signer;
        private readonly List<string> _versionOrder = new List<string>();
        private readonly JsonObject _versions = new JsonObject();
        private readonly Dictionary<string, SortedDictionary<string, byte[]>> _contents = new Dictionary<string, SortedDictionary<string, byte[]>>();

        public ModRepository(string name, RepositorySigner signer)
        {
            Name = name;
            _signer = signer;
            Files["_keys/public.gpg"] = Encoding.UTF8.GetBytes(signer.PublicKeyArmoured);
        }

        public string Name { get; }

        /// <summary>
        /// Every file the repository serves, by its path under the repository root.
        /// </summary>
        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();

        /// <summary>
        /// The sum of the file sizes of a version.
        /// </summary>
        public long CompleteSize(string version)
        {
            return _contents.TryGetValue(version, out SortedDictionary<string, byte[]> files) ? files.Values.Sum(f => (long)f.Length) : 0;
        }

        /// <summary>
        /// Adds a version made of the archive's files; throws InvalidDataException for an archive
        /// that is not a zip or holds a path leaving the root.
        /// </summary>
        public void AddVersion(string version, byte[] contentZip)
        {
            SortedDictionary<string, byte[]> files = ReadArchive(contentZip);
            string previous = _versionOrder.LastOrDefault();
            _contents[version] = files;
            foreach (KeyValuePair<string, byte[]> file in files)
            {
                Files[version + "/files/" + file.Key] = file.Value;
            }

            SortedSet<string> folders = FoldersOf(files.Keys);
            PutSigned(version + "/complete/manifest", Manifest(folders, files));
            DateTime now = DateTime.UtcNow;
            var patches = new JsonObject
            {
                // A fresh install downloads the complete files: there is no archive to unpack.
                ["-1"] = new JsonObject { ["timestamp"] = BackendServer.Time(now), ["sizeUnpacked"] = 0, ["sizePacked"] = 0 }
            };
            if (previous != null)
            {
                byte[] patch = BuildPatch(version, previous, files, folders, out long unpacked);
                Files[version + "/patches/" + previous + "/patch.zip"] = patch;
                patches[previous] = new JsonObject { ["timestamp"] = BackendServer.Time(now), ["sizeUnpacked"] = unpacked, ["sizePacked"] = patch.Length };
            }

            _versions[version] = new JsonObject
            {
                ["completeSize"] = files.Values.Sum(f => (long)f.Length),
                ["exePath"] = null,
                ["patches"] = patches,
                ["dependencies"] = new JsonArray(),
                ["subRepositories"] = new JsonArray()
            };
            _versionOrder.Add(version);
            var order = new JsonArray();
            foreach (string v in _versionOrder)
            {
                order.Add(v);
            }

            var metaData = new JsonObject
            {
                ["version"] = "1",
                ["content"] = new JsonObject
                {
                    ["lastUpdated"] = BackendServer.Time(now),
                    ["versionOrder"] = order,
                    ["versions"] = _versions.DeepClone()
                }
            };
            PutSigned("repository.json", metaData.ToJsonString());
        }

        private byte[] BuildPatch(string version, string previous, SortedDictionary<string, byte[]> files, SortedSet<string> folders, out long unpacked)
        {
            SortedDictionary<string, byte[]> before = _contents[previous];
            SortedSet<string> foldersBefore = FoldersOf(before.Keys);
            var operations = new List<string>();
            var changed = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);
            foreach (string gone in before.Keys.Where(p => !files.ContainsKey(p)))
            {
                operations.Add("delete\t" + gone);
            }

            foreach (string gone in foldersBefore.Where(f => !folders.Contains(f)).OrderByDescending(Depth))
            {
                operations.Add("delete\t" + gone);
            }

            var newFolders = new SortedSet<string>(folders.Where(f => !foldersBefore.Contains(f)), StringComparer.Ordinal);
            foreach (string folder in newFolders.OrderBy(Depth))
            {
                operations.Add("mkdir\t" + folder);
            }

            foreach (KeyValuePair<string, byte[]> file in files)
            {
                if (!before.TryGetValue(file.Key, out byte[] old) || !old.AsSpan().SequenceEqual(file.Value))
                {
                    operations.Add("new\t" + file.Key);
                    changed[file.Key] = file.Value;
                }
            }

            unpacked = changed.Values.Sum(f => (long)f.Length);
            PutSigned(version + "/patches/" + previous + "/manifest", Manifest(newFolders, changed));
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                using (var writer = new StreamWriter(archive.CreateEntry("operations").Open(), new UTF8Encoding(false)))
                {
                    writer.Write(string.Join("\n", operations) + "\n");
                }

                foreach (KeyValuePair<string, byte[]> file in changed)
                {
                    using (Stream entry = archive.CreateEntry(file.Key).Open())
                    {
                        entry.Write(file.Value, 0, file.Value.Length);
                    }
                }
            }

            return zip.ToArray();
        }

        private void PutSigned(string path, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            Files[path] = data;
            Files[path + ".asc"] = Encoding.UTF8.GetBytes(_signer.Sign(data));
        }

        /// <summary>
        /// Folders deepest first, so an uninstall going down the list empties a folder before its
        /// parent; then the files.
        /// </summary>
        private static string Manifest(IEnumerable<string> folders, SortedDictionary<string, byte[]> files)
        {
            var text = new StringBuilder("hashAlgorithm: SHA256\n");
            foreach (string folder in folders.OrderByDescending(Depth).ThenBy(f => f, StringComparer.Ordinal))
            {
                text.Append(DirectoryFlags).Append("\t0\t\t").Append(folder).Append('\n');
            }

            foreach (KeyValuePair<string, byte[]> file in files)
            {
                text.Append(FileFlags).Append('\t').Append(file.Value.Length.ToString(CultureInfo.InvariantCulture)).Append('\t')
                    .Append(Convert.ToHexString(SHA256.HashData(file.Value)).ToLowerInvariant()).Append('\t').Append(file.Key).Append('\n');
            }

            return text.ToString();
        }

        private static int Depth(string path)
        {
            return path.Count(c => c == '/');
        }

        private static SortedSet<string> FoldersOf(IEnumerable<string> paths)
        {
            var folders = new SortedSet<string>(StringComparer.Ordinal);
            foreach (string path in paths)
            {
                for (int slash = path.IndexOf('/'); slash > 0; slash = path.IndexOf('/', slash + 1))
                {
                    folders.Add(path.Substring(0, slash));
                }
            }

            return folders;
        }

        private static SortedDictionary<string, byte[]> ReadArchive(byte[] contentZip)
        {
            var files = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);
            using (var archive = new ZipArchive(new MemoryStream(contentZip), ZipArchiveMode.Read))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string path = entry.FullName.Replace('\\', '/');
                    if (path.EndsWith("/", StringComparison.Ordinal))
                    {
                        continue;
                    }

                    if (path.StartsWith("/", StringComparison.Ordinal) || path.Split('/').Any(part => part.Length == 0 || part == "." || part == ".."))
                    {
                        throw new InvalidDataException("The archive holds the path '" + entry.FullName + "'");
                    }

                    var data = new MemoryStream();
                    using (Stream stream = entry.Open())
                    {
                        stream.CopyTo(data);
                    }

                    files[path] = data.ToArray();
                }
            }

            return files;
        }
    }
}
