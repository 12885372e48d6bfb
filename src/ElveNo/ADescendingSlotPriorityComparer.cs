/*
 * Orders battlefield slots by priority from highest to lowest, using ranged priority when the flag
 * is set and line priority otherwise.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    public class ADescendingSlotPriorityComparer : IComparer<ABattlefieldSlot>
    {
        public bool UseRangedPriority;

        public ADescendingSlotPriorityComparer(bool useRangedPriority = false) { UseRangedPriority = useRangedPriority; }

        public int Compare(ABattlefieldSlot a, ABattlefieldSlot b)
        {
            var valA = UseRangedPriority ? a.RangedSlotPriority : a.LineSlotPriority;
            var valB = UseRangedPriority ? b.RangedSlotPriority : b.LineSlotPriority;

            // The results are inverted for descending order: priorities 5 and 2 return -1, so 5
            // sorts first.
            if (valA < valB)
                return 1;
            else if (valA > valB)
                return -1;
            else
                return 0;
        }
    }
}
