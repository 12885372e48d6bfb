using System;
using System.Collections.Generic;

namespace ElveNo
{
    /// <summary>
    /// Orders combat viewer units by size for their placement on the battlefield: the largest (most
    /// max health) first, then by proxy ID so the order does not depend on arrival.
    /// </summary>
    public class CombatSizeComparer : IComparer<ACombatViewerUnit>
    {
        public int Compare(ACombatViewerUnit a, ACombatViewerUnit b)
        {
            int cmp = b.GetSize().CompareTo(a.GetSize());
            if (cmp != 0)
            {
                return cmp;
            }
            string idA = a.UnitProxy != null ? a.UnitProxy.ID : "";
            string idB = b.UnitProxy != null ? b.UnitProxy.ID : "";
            return string.CompareOrdinal(idA, idB);
        }
    }
}
