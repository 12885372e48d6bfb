// Stand-in for UnityEngine's Input (headless): key and mouse state set by the host through PressKey/SetKeyHeld/SetMousePosition.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_ReleaseAtEndOfFrame = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; private set; }

        public static bool anyKeyDown
        {
            get { return s_Down.Count > 0; }
        }

        public static bool GetKey(KeyCode key)
        {
            return key != KeyCode.None && s_Held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return key != KeyCode.None && s_Down.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return key != KeyCode.None && s_Up.Contains(key);
        }

        // Host side (the start program / tests) -----------------------------------------------------------------

        /// <summary>The key goes down for the next frame (GetKeyDown and GetKey are true during it) and up at its
        /// end (GetKeyUp is true during the frame after).</summary>
        public static void PressKey(KeyCode key)
        {
            if (s_Held.Add(key))
            {
                s_Down.Add(key);
            }
            s_ReleaseAtEndOfFrame.Add(key);
        }

        /// <summary>Sets the mouse position in screen pixels.</summary>
        public static void SetMousePosition(float x, float y)
        {
            mousePosition = new Vector3(x, y, 0f);
        }

        internal static void EndFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            foreach (KeyCode key in s_ReleaseAtEndOfFrame)
            {
                if (s_Held.Remove(key))
                {
                    s_Up.Add(key);
                }
            }
            s_ReleaseAtEndOfFrame.Clear();
        }

        internal static void ResetState()
        {
            s_Held.Clear();
            s_Down.Clear();
            s_Up.Clear();
            s_ReleaseAtEndOfFrame.Clear();
            mousePosition = new Vector3(0f, 0f, 0f);
        }
    }
}
