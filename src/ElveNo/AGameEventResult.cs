/*
 * Holds one choice of a game event: its text plus a list of effect entries, each pairing an effect
 * type, payload, value and operator.
 */
using System.Collections.Generic;
using System;

namespace ElveNo
{
    [Serializable]
    public struct AGameEventResult
    {
        public string ChoiceText;
        /// <summary>
        /// Null in a default-constructed struct, so readers must guard before iterating.
        /// </summary>
        public List<AGameEventResultEntry> ResultEntries;
    }
    [Serializable]
    public struct AGameEventResultEntry
    {
        public AResultEffectType EffectType;
        public string EffectPayload; // string containing id of buff or game data
        public float EffectValue;
        public AResultEffectOperatorType EffectOperator;
    }
}
