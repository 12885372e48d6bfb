// Stand-in for UnityEngine's Application (headless): data folders are settings the host can change.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        private static string s_PersistentDataPath;
        private static string s_DataPath;

        /// <summary>Folder for saves and settings (a setting; default: "ElveNo" under the user's local application data).</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = s_PersistentDataPath
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "ElveNo");
                Directory.CreateDirectory(path);
                return path;
            }
            set { s_PersistentDataPath = value; }
        }

        /// <summary>The game's data folder (a setting; default: the folder of the running assembly).</summary>
        public static string dataPath
        {
            get { return s_DataPath ?? AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar); }
            set { s_DataPath = value; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        /// <summary>Host side: true once the game has called Quit; the host ends its frame loop.</summary>
        public static bool quitRequested { get; set; }

        /// <summary>Host side: the exit code the game asked for with Quit.</summary>
        public static int quitExitCode { get; set; }

        public static void Quit()
        {
            Quit(0);
        }

        public static void Quit(int exitCode)
        {
            quitRequested = true;
            quitExitCode = exitCode;
        }

        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }
    }
}
