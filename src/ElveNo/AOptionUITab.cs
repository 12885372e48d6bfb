using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// One tab of an options dialog: the panel its rows go under and the rows made for it.
    /// </summary>
    public class AOptionUITab
    {
        public GameObject DynPanel;
        public List<AOptionEntry> DynamicEntries = new List<AOptionEntry>();
    }
}
