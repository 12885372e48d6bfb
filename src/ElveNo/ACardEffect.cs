using System.Collections.Generic;

namespace ElveNo
{
    /// <summary>
    /// One card effect. The serialized field order is set by ACardEffectFormatter, so adding a
    /// field here also needs a matching index there.
    /// </summary>
    public class ACardEffect
    {
        public CardEffectTrigger Trigger;
        public CardEffectType EffectType;

        /// <summary>
        /// If true: the effect will be skipped when the AI is calculating if there's a beneficary effect.
        ///
        /// This is useful if you have an effect that won't be evaluated for the AI's target such as a damage boost to creatures
        /// if the AI only targets its own creatures. If set to false, the AI will assume either target will benefit and evaluate it.
        /// </summary>
        public bool AISkipEvaluation;

        /// <summary>
        /// For placeholder structure keys to show their value as "100%" the "100" will be displayed instead
        /// </summary>
        public bool DisplayAsPercentage;
        /// <summary>
        /// For placeholder structure keys to show their value e.g. "+100[Value]" instead of "[Value: +100]"
        /// </summary>
        public bool DisplayWithoutOperator;
        /// <summary>
        /// Will override all other settings and always evaluate this effect in Card and Status tooltips
        /// </summary>
        public bool EvaluateInTooltip;
        /// <summary>
        /// Hidden, HiddenInLog and HiddenInTooltip are separate flags, each stored on its own.
        /// </summary>
        public bool Hidden;
        public bool HiddenInLog;
        public bool HiddenInTooltip;
        /// <summary>
        /// If true will display effects that display the target's name in Card and Rank tooltips
        /// </summary>
        public bool HideTargetInTooltip;
        /// <summary>
        /// Only for Status Effects, if true will reverse the effect every turn the status is processed, if false, it requires another card effect to trigger the negation, a that case the isn't a passive effect and will just apply on cast at best.
        /// </summary>
        public bool ReverseOnPassive;
        /// <summary>
        /// If true will display the target in the effect description using "playerName" regardless of the target name or AI settings
        /// </summary>
        public bool UseNonTargetedTooltip;

        /// <summary>
        /// Starts empty rather than null.
        /// </summary>
        public List<AFilterEntry> EffectFilters = new List<AFilterEntry>();
        /// <summary>
        /// How many targets are eligible for this effect. By default this is -1 for no limit.
        ///
        /// Examples:
        /// Card developer encounters the need to cap targets. This would limit the effect to N targets.
        /// Card developer wants to define a specific member of the party as a target in a custom card. This would limit the effect to the first one in the pool if more than 1 of that person is possible.
        /// </summary>
        public int TargetLimit = -1;
        /// <summary>
        /// Provides extra targeting information to secondary effects such as the extra target for a multicast effect
        /// </summary>
        public string ExtraTargetParam;
        /// <summary>
        /// The actual payload for the effect. The currently supported payloads and their parameters can all be found as enum options.
        ///
        /// Examples:
        /// "Modifier" -> TargetEntityProperty:PDamage:Physical -> Increases Physical Damage stat by the amount specified in PayloadParam
        /// "Action" -> Damage -> Deals damage by the amount specified in PayloadParam to the target
        /// </summary>
        public string Payload;
        /// <summary>
        /// Provides Payload (what happens) parameters to the payload itself.
        ///
        /// Examples:
        /// "Modifier" -> TargetEntityProperty:PDamage:Physical -> The "TargetEntityProperty:PDamage:Physical" can accept an expression evaluator to define how much the modifier is changed.
        /// "Action" -> Damage -> "10" will deal 10 damage to the target
        /// "Action" -> DestroyCardOfTarget -> "destroyCards" accepts evaluators to determine HOW MANY cards in the TargetHand will be destroyed
        /// </summary>
        public string PayloadParam;
        /// <summary>
        /// The target of the effect. TriggerParam follows it in the stored layout.
        /// </summary>
        public string Target;
        /// <summary>
        /// Provides Target (who the effect should target) parameters to the payload itself.
        ///
        /// Examples:
        /// "Creature" -> "HighestHP" will only affect the creature with the most amount of playerHP
        /// "TargetHand" -> "FilterCreature:Rank:Beta" will only affect every card in the opponent's hand of rank Beta
        /// </summary>
        public string TriggerParam;
    }
}
