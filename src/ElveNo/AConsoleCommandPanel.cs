/*
 * Holds a console panel's static instance, text objects and log settings; Close does nothing, and
 * IsUp always returns false, so callers see the console as never open.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
    public class AConsoleCommandPanel : MonoBehaviour
    {
        public static AConsoleCommandPanel Instance;
        public GameObject CommandText;
        public GameObject LogText;

        protected bool bHasDoneSetup = false;

        public int VisibleLogLines = 8;
        protected int HistoryPoint = 0;

        protected bool bUpdateLogScrollSize = false;
        protected float UpdateLogScrollSizeTime = 0;

        public void Close()
        {

        }

        public static bool IsUp()
        {
            return false;
        }
    }
}
