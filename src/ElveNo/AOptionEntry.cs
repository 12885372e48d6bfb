using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
    /// <summary>
    /// One row made for an option in an options tab.
    /// </summary>
    public class AOptionEntry
    {
        public GameObject EntryObj;
        /// <summary>
        /// The control the user changes (null for rows without one).
        /// </summary>
        public Selectable Interactive;
        public bool OnlyInMainMenu;
        public bool OnlyInGame;
    }
}
