using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    public class ACardTargetInfo
    {
        public CardTargetType TargetType;
        public List<GameObject> Targets = new List<GameObject>();

        public List<string> RawParams = new List<string>();
    }
    public class ACardOperatorInfo
    {
        public string Data;
        public EffectOperator Op;
        public float Val;
        public float Val2;
        public string SpecialValueText;

        public bool IsGameValue;

    #region Operators and Normalization
        /// <summary>
        /// Values within cSmallFloatCompare of Val count as equal, so EQ, GTE and LTE tolerate
        /// float error. BOOL ops treat any value above 0 as true.
        /// </summary>
        public bool CheckOperator(float currVal)
        {
            bool wasEqual = false;
            if (Mathf.Abs(currVal - Val) < AGameConstants.cSmallFloatCompare)
            {
                wasEqual = true;
            }

            switch (Op)
            {
                case EffectOperator.EQ:
                    if (wasEqual)
                    {
                        return true;
                    }
                    break;

                case EffectOperator.NEQ:
                    if (!wasEqual)
                    {
                        return true;
                    }
                    break;

                case EffectOperator.GT:
                    if (currVal > Val)
                    {
                        return true;
                    }
                    break;

                case EffectOperator.GTE:
                    if ((currVal > Val) || wasEqual)
                    {
                        return true;
                    }
                    break;

                case EffectOperator.LT:
                    if (currVal < Val)
                    {
                        return true;
                    }
                    break;

                case EffectOperator.LTE:
                    if ((currVal < Val) || wasEqual)
                    {
                        return true;
                    }
                    break;

                case EffectOperator.BOOL_TRUE:
                case EffectOperator.BOOL_FALSE:
                    bool cv = false;
                    if (currVal > 0)
                        cv = true;
                    return CheckBoolean(cv);

            }

            return false;
        }


        /// <summary>
        /// helpful inline to check if two values are comparable with a given operator because card code has a
        /// lot of int comparisons going on, but some are floats
        /// </summary>
        /// <param name="currVal"></param>
        /// <param name="compareVal"></param>
        /// <param name="op"></param>
        /// <returns></returns>
        static public bool CheckOperator(int currVal, int compareVal, EffectOperator op)
        {
            bool wasEqual = false;
            // The int difference is converted to float for the tolerance, so this is exact
            // equality for ints; a large difference can overflow and wrap.
            if (Mathf.Abs(currVal - compareVal) < AGameConstants.cSmallFloatCompare)
            {
                wasEqual = true;
            }

            switch (op)
            {
                case EffectOperator.EQ:
                    if (wasEqual)
                    {
                        return true;
                    }
                    break;

                case EffectOperator.NEQ:
                    if (!wasEqual)
                    {
                        return true;
                    }
                    break;

                case EffectOperator.GT:
                    if (currVal > compareVal)
                    {
                        return true;
                    }
                    break;

                case EffectOperator.GTE:
                    if ((currVal > compareVal) || wasEqual)
                    {
                        return true;
                    }
                    break;

                case EffectOperator.LT:
                    if (currVal < compareVal)
                    {
                        return true;
                    }
                    break;

                case EffectOperator.LTE:
                    if ((currVal < compareVal) || wasEqual)
                    {
                        return true;
                    }
                    break;

                case EffectOperator.BOOL_TRUE:
                case EffectOperator.BOOL_FALSE:
                    ALogger.LogWarning("invalid operator"); // bool ops are authed to not come in this way
                    break;

            }

            return false;
        }

        /// <summary>
        /// NOP behaves like BOOL_TRUE. Any other operator logs a warning and returns false.
        /// </summary>
        public bool CheckBoolean(bool currVal)
        {
            switch (Op)
            {
                case EffectOperator.NOP:
                case EffectOperator.BOOL_TRUE:
                    return currVal;

                case EffectOperator.BOOL_FALSE:
                    return !currVal;

                default:
                    ALogger.LogWarningFormat("ACardOperatorInfo.CheckBoolean called with non-boolean operator {0}", Op.ToString());
                    break;
            }
            return false;
        }
    #endregion
    }

    public class AQueuedCard
    {
        public ACard Card;
        public int PlayerNum;
        public AEntity Entity;
        public CardPlayType PlayType;
        public ADeck FromDeck;
        public bool DialogShown;
        public float VisualDelay;

        public string Target;
        public int TargetLimit;
        public string ExtraInfo;
        public bool IsFake;
        public string FakeCard;
    }
    [Serializable]
    public class ACardChoice
    {
        // all of the requirements must evaluate to true for options that depend on these choices to be enabled
        public List<ACardRequirement> Requirements = new List<ACardRequirement>();

        // these all get applied/destroyed/updated at the same time if the player picks this option
        public List<ACardEffect> Effects = new List<ACardEffect>();

        public string ChoiceID; // when we modify a card's effects we generally need a handle to adjust it in a specific way
        public bool CompactTooltipEffects; //   for cards with a bunch of stuff, Multiline: if true, the effects are combined into one line for compactness of the tooltip
        public string TooltipHeaderKey; // for tooltip if this will be a specific entry based on a weighted random choice.

        public ACardChoice()
        {
        }

        /// <summary>
        /// Effects are deep copied because they hold resolved targets; requirements are shared
        /// instances.
        /// </summary>
        public ACardChoice(ACardChoice copyFrom)
        {
            foreach (ACardEffect eff in copyFrom.Effects)
            {
                Effects.Add(new ACardEffect(eff));
            }

            foreach (ACardRequirement req in copyFrom.Requirements)
            {
                Requirements.Add(req); // no target storage in this, so we can use the same instance because it is basically stateless
            }

            ChoiceID = copyFrom.ChoiceID;
            TooltipHeaderKey = copyFrom.TooltipHeaderKey;
            CompactTooltipEffects = copyFrom.CompactTooltipEffects;
        }

        public void ResolveEffectTargets(AEntity executor, ACard fromCard, List<string> gameDataValues, APlayer overrideCurrentPlayer, GameObject externalTargetObj, bool tooltipOnly)
        {
            foreach (ACardEffect eff in Effects)
            {
                eff.ResolveTarget(executor, fromCard, gameDataValues, overrideCurrentPlayer, externalTargetObj, tooltipOnly);
            }
        }

        public void ResolveEffectTargetsForTooltip(AEntity executor, ACard fromCard, List<string> gameDataValues, APlayer overrideCurrentPlayer, GameObject externalTargetObj)
        {
            foreach (ACardEffect eff in Effects)
            {
                eff.ResolveTargetForTooltip(executor, fromCard, gameDataValues, overrideCurrentPlayer, externalTargetObj);
            }
        }

        #region Cost
        /// <summary>
        /// Only the first cost requirement is shown; returns an empty string when there is none.
        /// </summary>
        public string GetCostAsText(AEntity effectExecutor, APlayer plr, GameObject externalTargetObj, bool includeName)
        {
            string ret = "";

            foreach (ACardRequirement req in Requirements)
            {
                if (!req.IsCost)
                {
                    continue;
                }

                ret = req.GetCost(effectExecutor, plr, externalTargetObj).GetDisplayWithMarkup(includeName);
                break;
            }

            return ret;
        }

        /// <summary>
        /// Only return the first resource entry in the cost, if theres multiple, we log a warning, if you are expecting one it means all the
        /// random pulls and weighted discount logic and whatnot is going to be consistent.
        /// </summary>
        public AResourceEntry GetFirstCost(AEntity effectExecutor, APlayer plr, GameObject externalTargetObj, bool warnIfMultiple)
        {
            bool gotOne = false;
            AResourceEntry firstCost = null;

            foreach (ACardRequirement req in Requirements)
            {
                if (!req.IsCost)
                {
                    continue;
                }

                if (gotOne && warnIfMultiple)
                {
                    ALogger.LogWarning("GetFirstCost for "+ChoiceID+" had multiple cost requirements!");
                    continue;
                }

                firstCost = req.GetCost(effectExecutor, plr, externalTargetObj);
                gotOne = true;

                if (!warnIfMultiple)
                {
                    // only request this when we only expect one and otherwise this is slower because it iterates forever just to log warnings
                    // because we can't have a "stop" to break out of the foreach
                    return firstCost;
                }
            }

            return firstCost;
        }
        #endregion

        /// <summary>
        /// True only if some effect is shown both on the card and in the tooltip.
        /// </summary>
        public bool HasAnyVisibleEffects()
        {
            // for filtering empty spaces on cards where we return NOP effects instead of adding things to the effect list
            for (int ii = 0; ii < Effects.Count; ++ii)
            {
                if (!Effects[ii].Hidden && !Effects[ii].HiddenInTooltip)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
