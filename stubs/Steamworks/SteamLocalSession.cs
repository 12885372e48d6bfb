// Stand-in for the Steam client's session: one local user with no network; its achievements and cloud files live in a folder under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Steamworks
{
    internal sealed class SteamLocalSession
    {
        // Base of individual Steam account ids; the local user's id is derived from the OS user name.
        private const ulong cIndividualAccountBase = 76561197960265728UL;
        private const string cAchievementsFile = "achievements.txt";
        private const string cRemoteFolder = "remote";
        internal const string cRemoteSuffix = ".dat";

        // Cloud space granted to the local user, in bytes.
        internal const ulong cCloudQuotaBytes = 100UL * 1024UL * 1024UL;

        internal readonly object Lock = new object();
        internal readonly uint AppId;
        internal readonly string UserName;
        internal readonly SteamId UserId;

        // Achievement id -> achieved; the ids are the ones listed in the achievements file.
        private readonly Dictionary<string, bool> achievements = new Dictionary<string, bool>(StringComparer.Ordinal);
        private readonly List<string> achievementOrder = new List<string>();

        internal SteamLocalSession(uint appId)
        {
            AppId = appId;
            UserName = Environment.UserName;
            uint hash = 2166136261;
            foreach (char c in UserName)
            {
                hash = (hash ^ c) * 16777619;
            }

            // Steam reports the signed-in account's id; here the id comes from a hash of the OS
            // user name, so it stays the same for one user name, and two names can give the same
            // id.
            UserId = cIndividualAccountBase + (hash & 0x7FFFFFFF) + 1;
            LoadAchievements();
        }

        // Read at each use, so a changed persistentDataPath is followed.
        internal string Folder
        {
            get
            {
                string root = UnityEngine.Application.persistentDataPath;
                if (string.IsNullOrEmpty(root))
                {
                    root = Directory.GetCurrentDirectory();
                }

                return Path.Combine(root, "SteamStandIn", AppId.ToString());
            }
        }

        internal string RemoteFolder => Path.Combine(Folder, cRemoteFolder);

        //
        // Achievements: "achievements.txt" lists one id a line, "id" or "id=0" (locked) or "id=1" (achieved).
        //
        internal void LoadAchievements()
        {
            lock (Lock)
            {
                achievements.Clear();
                achievementOrder.Clear();
                string path = Path.Combine(Folder, cAchievementsFile);
                if (!File.Exists(path))
                {
                    return;
                }

                foreach (string rawLine in File.ReadAllLines(path, Encoding.UTF8))
                {
                    string line = rawLine.Trim();
                    if (line.Length == 0 || line.StartsWith("#"))
                    {
                        continue;
                    }

                    string id = line;
                    bool achieved = false;
                    int eq = line.LastIndexOf('=');
                    if (eq >= 0)
                    {
                        id = line.Substring(0, eq).Trim();
                        achieved = line.Substring(eq + 1).Trim() == "1";
                    }

                    if (id.Length == 0)
                    {
                        continue;
                    }

                    if (!achievements.ContainsKey(id))
                    {
                        achievementOrder.Add(id);
                    }

                    achievements[id] = achieved;
                }
            }
        }

        internal bool SaveAchievements()
        {
            lock (Lock)
            {
                StringBuilder sb = new StringBuilder();
                foreach (string id in achievementOrder)
                {
                    sb.Append(id).Append('=').Append(achievements[id] ? "1" : "0").Append('\n');
                }

                try
                {
                    Directory.CreateDirectory(Folder);
                    WriteAtomic(Path.Combine(Folder, cAchievementsFile), Encoding.UTF8.GetBytes(sb.ToString()));
                    return true;
                }
                catch (IOException)
                {
                    return false;
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
            }
        }

        internal List<string> GetAchievementIds()
        {
            lock (Lock)
            {
                return new List<string>(achievementOrder);
            }
        }

        internal bool GetAchievement(string id)
        {
            lock (Lock)
            {
                return id != null && achievements.TryGetValue(id, out bool achieved) && achieved;
            }
        }

        internal bool SetAchievement(string id, bool achieved)
        {
            lock (Lock)
            {
                // Steam takes achievement ids from the app's definitions; here only ids read from
                // the achievements file exist, so an unlisted id is refused and reads as not
                // achieved.
                if (id == null || !achievements.ContainsKey(id))
                {
                    return false;
                }

                achievements[id] = achieved;
                return true;
            }
        }

        internal void ClearAchievements()
        {
            lock (Lock)
            {
                foreach (string id in achievementOrder)
                {
                    achievements[id] = false;
                }
            }
        }

        //
        // Cloud files: each remote name is stored escaped, with ".dat" added, as one file in the "remote" folder.
        //
        internal string GetRemotePath(string remoteName)
        {
            if (string.IsNullOrEmpty(remoteName))
            {
                return null;
            }

            // Steam keeps a remote name as given; here it is escaped into one file name, so a name
            // holding '/' becomes a single file rather than a subfolder.
            return Path.Combine(RemoteFolder, Uri.EscapeDataString(remoteName) + cRemoteSuffix);
        }

        internal static string GetRemoteName(string storedPath)
        {
            string fileName = Path.GetFileName(storedPath);
            return Uri.UnescapeDataString(fileName.Substring(0, fileName.Length - cRemoteSuffix.Length));
        }

        internal ulong GetUsedBytes()
        {
            lock (Lock)
            {
                ulong used = 0;
                if (Directory.Exists(RemoteFolder))
                {
                    foreach (string file in Directory.GetFiles(RemoteFolder, "*" + cRemoteSuffix))
                    {
                        used += (ulong)new FileInfo(file).Length;
                    }
                }

                return used;
            }
        }

        internal static void WriteAtomic(string path, byte[] data)
        {
            string temp = path + ".tmp";
            File.WriteAllBytes(temp, data);
            File.Move(temp, path, true);
        }
    }
}
