// Stand-in for UnityEngine's Resources (headless): data files under a Resources root folder, assets registered by the host, blank art.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly string[] s_TextExtensions = { ".txt", ".xml", ".json", ".bytes", ".csv", ".html", ".htm", ".yaml", ".fnt" };
        private static readonly Dictionary<string, Object> s_Registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private static string s_Root;

        /// <summary>The folder that plays the part of the game's Resources folders (a setting; default: a
        /// "Resources" folder beside the running assembly).</summary>
        public static string Root
        {
            get { return s_Root ?? Path.Combine(AppContext.BaseDirectory, "Resources"); }
            set
            {
                s_Root = value;
                s_Loaded.Clear();
            }
        }

        /// <summary>When true (the default), a Sprite, texture, audio clip, video clip, material or mesh that is asked for
        /// by type and not registered comes back as a blank placeholder named after the path.</summary>
        public static bool BlankArtPlaceholders { get; set; } = true;

        /// <summary>Host side: makes <paramref name="asset"/> (e.g. a prefab GameObject built by the start) loadable at
        /// <paramref name="path"/> (relative to the Resources root, without extension).</summary>
        public static void Register(string path, Object asset)
        {
            s_Registered[Normalize(path)] = asset;
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null)
            {
                return null;
            }
            string key = Normalize(path);
            Object found;
            if (s_Registered.TryGetValue(key, out found) && found != null && systemTypeInstance.IsInstanceOfType(found))
            {
                return found;
            }
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                TextAsset text = LoadText(key);
                if (text != null)
                {
                    return text;
                }
            }
            // Unity returns null when no asset exists at the path; here an art type instead gets a
            // blank object, cached per type and path, unless BlankArtPlaceholders is false.
            if (BlankArtPlaceholders && IsArt(systemTypeInstance))
            {
                string placeholderKey = systemTypeInstance.FullName + ":" + key;
                if (!s_Loaded.TryGetValue(placeholderKey, out found) || found == null)
                {
                    found = (Object)Activator.CreateInstance(systemTypeInstance, true);
                    found.name = Path.GetFileName(key);
                    s_Loaded[placeholderKey] = found;
                }
                return found;
            }
            return null;
        }

        public static Object[] LoadAll(string path)
        {
            return LoadAll(path, typeof(Object));
        }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string key = Normalize(path);
            string prefix = key.Length == 0 ? "" : key + "/";
            SortedDictionary<string, Object> results = new SortedDictionary<string, Object>(StringComparer.Ordinal);
            foreach (KeyValuePair<string, Object> pair in s_Registered)
            {
                if ((pair.Key == key || pair.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    && pair.Value != null && systemTypeInstance.IsInstanceOfType(pair.Value))
                {
                    results[pair.Key] = pair.Value;
                }
            }
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                string dir = ResolveDirectory(key);
                if (dir != null)
                {
                    foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                    {
                        if (!IsTextFile(file))
                        {
                            continue;
                        }
                        string rel = Path.GetRelativePath(Root, file).Replace(Path.DirectorySeparatorChar, '/');
                        string assetKey = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
                        if (!results.ContainsKey(assetKey))
                        {
                            results[assetKey] = LoadText(assetKey);
                        }
                    }
                }
                else
                {
                    TextAsset single = LoadText(key);
                    if (single != null)
                    {
                        results[key] = single;
                    }
                }
            }
            return new List<Object>(results.Values).ToArray();
        }

        private static string Normalize(string path)
        {
            return path.Replace('\\', '/').Trim('/');
        }

        private static bool IsTextFile(string file)
        {
            return Array.IndexOf(s_TextExtensions, Path.GetExtension(file).ToLowerInvariant()) >= 0;
        }

        private static bool IsArt(Type type)
        {
            return type == typeof(Sprite) || type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(RenderTexture)
                || type == typeof(AudioClip) || type == typeof(Video.VideoClip) || type == typeof(Material) || type == typeof(Mesh);
        }

        /// <summary>Finds the folder for a Resources path, ignoring letter case as Unity does.</summary>
        private static string ResolveDirectory(string key)
        {
            string dir = Root;
            if (!Directory.Exists(dir))
            {
                return null;
            }
            foreach (string part in key.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                string exact = Path.Combine(dir, part);
                if (Directory.Exists(exact))
                {
                    dir = exact;
                    continue;
                }
                string match = null;
                foreach (string sub in Directory.GetDirectories(dir))
                {
                    if (string.Equals(Path.GetFileName(sub), part, StringComparison.OrdinalIgnoreCase))
                    {
                        match = sub;
                        break;
                    }
                }
                if (match == null)
                {
                    return null;
                }
                dir = match;
            }
            return dir;
        }

        private static TextAsset LoadText(string key)
        {
            Object cached;
            string cacheKey = "text:" + key;
            if (s_Loaded.TryGetValue(cacheKey, out cached) && cached != null)
            {
                return (TextAsset)cached;
            }
            int slash = key.LastIndexOf('/');
            string dir = ResolveDirectory(slash < 0 ? "" : key.Substring(0, slash));
            if (dir == null)
            {
                return null;
            }
            string fileName = key.Substring(slash + 1);
            string[] files = Directory.GetFiles(dir);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                if (IsTextFile(file) && string.Equals(Path.GetFileNameWithoutExtension(file), fileName, StringComparison.OrdinalIgnoreCase))
                {
                    TextAsset asset = new TextAsset(File.ReadAllBytes(file));
                    asset.name = Path.GetFileNameWithoutExtension(file);
                    s_Loaded[cacheKey] = asset;
                    return asset;
                }
            }
            return null;
        }
    }
}
