using System;
using System.Collections.Generic;

namespace ElveNo
{
    /// <summary>
    /// Orders combat viewer units by size for their placement on the battlefield.
    /// </summary>
    public class CombatSizeComparer : IComparer<ACombatViewerUnit>
    {
        public int Compare(ACombatViewerUnit a, ACombatViewerUnit b)
        {
            throw new NotImplementedException("unwritten: CombatSizeComparer.Compare");
        }
    }
}
