using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ElveNo
{
    [Serializable]
    public class AConsoleCommandHelper
    {
        public string CommandName;
        public List<Type> Params = new List<Type>();
    };

    public class AConsole : MonoBehaviour
    {
        public static AConsole Instance;

        //An optional list of commands the console will save if people want to scroll back to see past commands
        public List<string> CommandHistory = new List<string>();

        //The output log
        protected List<string> CommandLog = new List<string>();

        //If the console should redraw this frame
        protected bool bNeedsRefresh = false;

        //if the out is safe to access
        protected bool bIsSafe = true;

        //Number of commands to store, set to 0 to turn off !!!
        public int cPersistentCommandHistoryLength = 99;

        //A list of command helpers for each command
        public List<AConsoleCommandHelper> CommandHelpers = new List<AConsoleCommandHelper>();

        // optional prefab for a UI panel with EventSystem to use
        public GameObject ConsolePanelPrefab;



        // Use this for initialization
        void Start()
        {
            // Set in Start, so Instance is still null for any code that runs during other objects'
            // Awake.
            Instance = this;
        }


        /// <summary>
        /// Appends to the on-screen log and marks the console for redraw on the next frame; the
        /// Unity log echo is optional so console-only text can skip it.
        /// </summary>
        public void AddToLog(string s, bool echoToUnityLog = true)
        {
            if (echoToUnityLog)
                Debug.Log(s);

            CommandLog.Add(s);
            // Without this flag the new line would not appear until something else forces a
            // redraw.
            bNeedsRefresh = true;
        }
    }
}
