// Stand-in for the Steam wrapper library's SteamRemoteStorage: the local user's cloud files are kept in a folder under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;

namespace Steamworks
{
    public static class SteamRemoteStorage
    {
        /// <summary>
        /// True whenever a session exists, whereas the library asks Steam whether cloud saving is
        /// enabled for both the account and the app.
        /// </summary>
        public static bool IsCloudEnabled => SteamClient.Session != null;

        public static ulong QuotaBytes => SteamClient.Session != null ? SteamLocalSession.cCloudQuotaBytes : 0UL;

        public static ulong QuotaUsedBytes
        {
            get
            {
                SteamLocalSession session = SteamClient.Session;
                return session != null ? session.GetUsedBytes() : 0UL;
            }
        }

        public static ulong QuotaRemainingBytes
        {
            get
            {
                SteamLocalSession session = SteamClient.Session;
                if (session == null)
                {
                    return 0UL;
                }

                ulong used = session.GetUsedBytes();
                return used >= SteamLocalSession.cCloudQuotaBytes ? 0UL : SteamLocalSession.cCloudQuotaBytes - used;
            }
        }

        public static IEnumerable<string> Files
        {
            get
            {
                List<string> names = new List<string>();
                SteamLocalSession session = SteamClient.Session;
                if (session == null)
                {
                    return names;
                }

                lock (session.Lock)
                {
                    if (Directory.Exists(session.RemoteFolder))
                    {
                        foreach (string file in Directory.GetFiles(session.RemoteFolder, "*" + SteamLocalSession.cRemoteSuffix))
                        {
                            names.Add(SteamLocalSession.GetRemoteName(file));
                        }
                    }
                }

                names.Sort(StringComparer.Ordinal);
                return names;
            }
        }

        public static bool FileWrite(string filename, byte[] data)
        {
            SteamLocalSession session = SteamClient.Session;
            string path = session?.GetRemotePath(filename);
            if (path == null || data == null)
            {
                return false;
            }

            lock (session.Lock)
            {
                ulong used = session.GetUsedBytes();
                if (File.Exists(path))
                {
                    used -= (ulong)new FileInfo(path).Length;
                }

                // The quota here is fixed and counts every stored file except the one being
                // replaced, so an overwrite only needs room for the size difference.
                if (used + (ulong)data.Length > SteamLocalSession.cCloudQuotaBytes)
                {
                    return false;
                }

                try
                {
                    Directory.CreateDirectory(session.RemoteFolder);
                    SteamLocalSession.WriteAtomic(path, data);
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

        // A missing file reads as null.
        public static byte[] FileRead(string filename)
        {
            SteamLocalSession session = SteamClient.Session;
            string path = session?.GetRemotePath(filename);
            if (path == null)
            {
                return null;
            }

            lock (session.Lock)
            {
                return File.Exists(path) ? File.ReadAllBytes(path) : null;
            }
        }

        public static bool FileExists(string filename)
        {
            SteamLocalSession session = SteamClient.Session;
            string path = session?.GetRemotePath(filename);
            if (path == null)
            {
                return false;
            }

            lock (session.Lock)
            {
                return File.Exists(path);
            }
        }

        public static bool FileDelete(string filename)
        {
            SteamLocalSession session = SteamClient.Session;
            string path = session?.GetRemotePath(filename);
            if (path == null)
            {
                return false;
            }

            lock (session.Lock)
            {
                if (!File.Exists(path))
                {
                    return false;
                }

                File.Delete(path);
                return true;
            }
        }
    }
}
