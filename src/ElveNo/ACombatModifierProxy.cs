using System;
using System.Collections.Generic;

namespace ElveNo
{
    /// <summary>
    /// Combat-side snapshot of an ACombatModifier, plus the rounds/events it applied in
    /// (fields in the formatter's order).
    /// </summary>
    [Serializable]
    public class ACombatModifierProxy
    {
        public EffectOperator ModOp = EffectOperator.MUL;
        public SerializableDictionary<int, UInt64> RoundEventDictionary = new SerializableDictionary<int, UInt64>();
        public List<ACombatModifierCondition> ModConditions = new List<ACombatModifierCondition>();
        public float ModVal;
        public string ModStat;

        public ACombatModifierProxy()
        {
        }

        /// <summary>
        /// The proxy of a live modifier: its stat, value, operator and conditions; no rounds used
        /// yet.
        /// </summary>
        public ACombatModifierProxy(ACombatModifier modifier)
        {
            ModOp = modifier.ModOp;
            ModVal = modifier.ModVal;
            ModStat = modifier.ModStat;
            if (modifier.ModConditions != null)
            {
                ModConditions = new List<ACombatModifierCondition>(modifier.ModConditions);
            }
        }

        /// <summary>
        /// Copies the values and the dictionary; the condition objects are shared (they are not
        /// changed after creation).
        /// </summary>
        public ACombatModifierProxy(ACombatModifierProxy copyFrom)
        {
            ModOp = copyFrom.ModOp;
            if (copyFrom.RoundEventDictionary != null)
            {
                RoundEventDictionary = new SerializableDictionary<int, UInt64>(copyFrom.RoundEventDictionary);
            }
            if (copyFrom.ModConditions != null)
            {
                ModConditions = new List<ACombatModifierCondition>(copyFrom.ModConditions);
            }
            ModVal = copyFrom.ModVal;
            ModStat = copyFrom.ModStat;
        }

        /// <summary>
        /// True when this proxy stands for the modifier: same stat, value and operator, and
        /// conditions with the same values in the same order.
        /// </summary>
        public bool HoldsModifier(ACombatModifier modifier)
        {
            if (modifier == null || modifier.ModStat != ModStat || modifier.ModVal != ModVal || modifier.ModOp != ModOp)
            {
                return false;
            }
            int count = ModConditions != null ? ModConditions.Count : 0;
            int otherCount = modifier.ModConditions != null ? modifier.ModConditions.Count : 0;
            if (count != otherCount)
            {
                return false;
            }
            for (int i = 0; i < count; i++)
            {
                ACombatModifierCondition a = ModConditions[i];
                ACombatModifierCondition b = modifier.ModConditions[i];
                if (ReferenceEquals(a, b))
                {
                    continue;
                }
                if (a == null || b == null || a.ModType != b.ModType || a.IsTagParam != b.IsTagParam
                    || a.ModParam != b.ModParam || a.ModParamInt != b.ModParamInt || a.ModRole != b.ModRole)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
