/*
 * Holds an event's title, text and per-choice results, and applies the chosen result to a target.
 * ApplyEventResult walks the chosen result's entries through ApplyEntry. Only the add operator on
 * a game-data base value does anything, and it adjusts the target's AGameData with a capped
 * change.
 */
using UnityEngine;
using System.Collections.Generic;


namespace ElveNo {
    public class AGameEvent : MonoBehaviour
    {
        //the events are split into two parts - a start, and a series of choices.
        public string TitleText;
        public string MainText;

        public List<AGameEventResult> EventResults = new List<AGameEventResult>();

        /// <summary>
        /// choiceIndex indexes EventResults directly. A choice whose entry list is null applies
        /// nothing.
        /// </summary>
        public void ApplyEventResult(IGameEventTargetable target, int choiceIndex)
        {
            if (EventResults[choiceIndex].ResultEntries == null)
            {
                return;
            }
            foreach (AGameEventResultEntry ger in EventResults[choiceIndex].ResultEntries)
            {
                ApplyEntry(target, ger);
            }

        }

        protected void ApplyEntry(IGameEventTargetable target, AGameEventResultEntry entry)
        {
            if(entry.EffectType == AResultEffectType.RET_GameDataBase)
            {
                AGameData agd = target.GetGameObject().GetComponent<AGameData>();
                if(entry.EffectOperator == AResultEffectOperatorType.REOT_Add)
                {
                    agd.AdjustBaseValueCapped(entry.EffectPayload, entry.EffectValue, true);
                    return;
                }

                // Any other operator only logs a warning, and any other effect type is skipped
                // without a message.
                ALogger.LogWarningFormat("Unsupported operator {0} for effect {1} {2} {3}", entry.EffectOperator, entry.EffectPayload, entry.EffectValue, target.GetNameInEvent());
            }

        }
    }

}
