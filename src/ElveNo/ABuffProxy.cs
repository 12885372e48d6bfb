using System;
using System.Collections.Generic;

namespace ElveNo
{
    /// <summary>
    /// Combat-side snapshot of a buff: its ID, display name and effects (fields in the formatter's
    /// order).
    /// </summary>
    [Serializable]
    public class ABuffProxy
    {
        public List<BuffEffectEntry> Effects = new List<BuffEffectEntry>();
        public string BuffID;
        public string BuffName;

        public ABuffProxy()
        {
        }

        /// <summary>
        /// The proxy of a live buff: its ID, display name and a copy of its effects.
        /// </summary>
        public ABuffProxy(ABuff buff)
        {
            BuffID = buff.ID;
            BuffName = buff.DisplayName;
            if (buff.Effects != null)
            {
                foreach (BuffEffectEntry entry in buff.Effects)
                {
                    Effects.Add(new BuffEffectEntry(entry));
                }
            }
        }

        public ABuffProxy(ABuffProxy copyFrom)
        {
            if (copyFrom.Effects != null)
            {
                Effects = new List<BuffEffectEntry>();
                foreach (BuffEffectEntry entry in copyFrom.Effects)
                {
                    Effects.Add(new BuffEffectEntry(entry));
                }
            }
            BuffID = copyFrom.BuffID;
            BuffName = copyFrom.BuffName;
        }
    }
}
