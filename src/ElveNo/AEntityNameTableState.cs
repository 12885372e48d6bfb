using System;
using System.Collections.Generic;

namespace ElveNo
{
    /// <summary>
    /// A name table as read from XML and stored in the save (fields in the formatter's order).
    /// </summary>
    [Serializable]
    public class AEntityNameTableState
    {
        public NameTableType TableType;
        public List<int> UsageCounts = new List<int>();
        public List<string> Names = new List<string>();
        public string ID;
    }
}
