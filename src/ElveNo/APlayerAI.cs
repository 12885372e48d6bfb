/*
 * Runs a player's AI side for choices, personality and war state, storing most of it as keyed
 * values in the player's AGameData. Choice messages from other players are queued by ID, then
 * resolved later. Each valid option of the referenced card gets a score: attribute weights read
 * from card tags, scaled by the AI's personality attributes and by relationship, war desire or
 * relative power toward the sender, plus a chaos bonus and a bonus for the default option. Options
 * whose requirement tags pass and whose score is positive go into a weighted table, and one is
 * picked at random and sent back. The remaining methods keep relationship values, war-preparation
 * targets and warning turns, check unit limits, validate end-of-turn army state and build debug
 * strings.
 */
using System;
using System.Globalization;
using TMPro;
using Ceras;
using System.Security.Cryptography;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine;
using System.Collections.Generic;
using TFPair = System.Collections.Generic.KeyValuePair<int, bool>;

namespace ElveNo
{
    public partial class APlayerAI : MonoBehaviour
    {
        /// <summary>
        /// Only choice-type messages are kept, and only their IDs. They wait until
        /// DoPendingChoiceMessages resolves them; every other message type is ignored here.
        /// </summary>
        public void HandlePlayerMessage(int messageID, APlayerMessage msg)
        {
            if (msg.MessageType == PlayerMessageType.PMT_Choice)
            {
                PendingChoiceMessages.Add(messageID);
            }
        }

        /// <summary>
        /// Each queued ID is resolved in order, and ExecuteCommands runs after each one before the
        /// next message is scored. The list must not change while the foreach runs. It is emptied
        /// only after every queued ID has been handled.
        /// </summary>
        protected void DoPendingChoiceMessages() // prompt player to select / accept choices sent to it by other players
        {
            APlayer aiPlayer = GetComponent<APlayer>();

            // Push opens a nested debug scope that the Pop after the loop closes. When
            // LastTurnDebug is null, both calls are skipped.
            aiPlayer.LastTurnDebug?.AddMessage($"Consider pending choice messages ({PendingChoiceMessages.Count})").Push();

            foreach (int messageID in PendingChoiceMessages)
            {
                APlayerMessage pendingMsg = aiPlayer.GetPlayerMessage(messageID);
                ProcessPendingChoiceMessage(pendingMsg, messageID);

                AGame.Instance.ExecuteCommands(false);
            }

            aiPlayer.LastTurnDebug?.Pop();

            PendingChoiceMessages.Clear();
        }

        /// <summary>
        /// Finds the card definition named in the message, asks it for the options valid for this
        /// AI in the sender's context, scores each option, picks one at weighted random and answers
        /// the sender through PlayCardOptionAndSendResponse.
        /// </summary>
        public void ProcessPendingChoiceMessage(APlayerMessage msg, int msgID) // does a weighted random pick of the choices for the player
        {
            APlayer aiPlayer = GetComponent<APlayer>();

            // Retrieve the ACard to grab the choices from
            string carddefID = msg.GetParam(APlayerMessage.cParamMessageCardChoice);
            // Looks only in the definition zone. An unknown ID logs a warning and returns before
            // anything is pushed to the debug log, so no response is sent.
            ACard fromCard = ADeckManager.Instance.FindCardAuto(carddefID, DeckZone.DZ_Definition);
            if(fromCard == null)
            {
                ALogger.LogWarning($"Player AI {aiPlayer.PlayerNum} recieved choice message with invalid card ID {carddefID}");
                return;
            }

            APlayer fromPlayer = AGame.Instance.GetPlayer(msg.FromPlayer);
            // The sender's GameObject and this AI's player are both passed, so validity is judged
            // for this particular sender and receiver pair.
            List<int> choices = fromCard.GetValidChoices(null, false, fromPlayer.gameObject, true, aiPlayer);

            // A null or empty list returns without a response, again before the debug scope is
            // opened.
            if(choices == null || choices.Count == 0)
            {
                ALogger.LogWarning($"Player AI {aiPlayer.PlayerNum} has no valid choices on player message from {fromPlayer.PlayerNum} on card {fromCard.ID}!!");
                return;
            }

            int chosenOption = 0;

            // This Push is matched by the Pop at the end of the method. The early returns above
            // happen before it, so they leave the scope balanced.
            aiPlayer.LastTurnDebug?.AddMessage($"Message {carddefID} from p{fromPlayer.PlayerNum}").Push();

            int numChoices;
            AWeightedValueTable<int> choiceWeights = new AWeightedValueTable<int>();

            // The option the card treats as default gets stickiness added to its score. For
            // example, a raw score of -0.4 becomes 0.6 for the default and is kept. The same -0.4
            // on any other option is dropped.
            int defaultChoice = fromCard.GetDefaultChoice(null, null, fromPlayer.gameObject);
            float stickiness = 1.0f;
            // Fixed to false, so the table dump and the per-attribute logging in GetChoiceScore
            // stay off unless this is changed.
            bool printDebug = false;

            //until the player makes a choice, we randomly wander around for two reasons
            //1.) with many players playing at very fast speeds through the story, the players will get randomized playthroughs.
            //    while you don't see the ai process these when they're back to back, watching the game as a real player you will see 
            //    a variation in what the players are picking
            //2.) you can have fun smiting all the AI at once for picking perfectly rational picks every time
            for (numChoices = 0; numChoices < choices.Count; numChoices++)
            {
                int currChoice = choices[numChoices];
                float extraScore = 0;

                if (currChoice == defaultChoice)
                {
                    extraScore += stickiness;
                }

                // An option whose resource requirement fails never enters the weight table,
                // whatever its score.
                if (CheckChoiceRequirements(fromCard, currChoice))
                {
                    float baseScore = GetChoiceScore(fromCard, currChoice, fromPlayer, printDebug) + extraScore;
                    // The weighted table holds only positive weights. Zero or negative scores are
                    // logged below but cannot be picked at random.
                    if (baseScore > 0f)
                    {
                        choiceWeights.AddOrUpdate(currChoice, baseScore);
                    }
                    aiPlayer.LastTurnDebug?.AddScore(baseScore, $"Choice {currChoice}");
                }
                else
                {
                    aiPlayer.LastTurnDebug?.AddMessage($"Choice {currChoice} reqs not met");
                }
            }

            if(printDebug)
            {
                choiceWeights.DebugDumpToLog();
            }

            // The table can be empty when every option failed its requirements or scored zero or
            // below. defaultChoice is handed to Pick alongside the weights.
            chosenOption = choiceWeights.Pick(defaultChoice);
            // The original message ID is passed so the response is tied to the message it answers.
            aiPlayer.PlayCardOptionAndSendResponse(fromCard, chosenOption, fromPlayer, msgID);

            aiPlayer.LastTurnDebug?.AddMessage($"Picked choice {chosenOption} at weighted random");
            aiPlayer.LastTurnDebug?.Pop();
        }

        /// <summary>
        /// Builds the per-option tag name from the constant and the option index; for option 2 this
        /// is "&lt;cAIResourceMinimum&gt;-2". The result is just the outcome of
        /// CheckResourceRequirementTag.
        /// </summary>
        protected bool CheckChoiceRequirements(ACard fromCard, int choiceIndex)
        {
            string choiceReq = $"{cAIResourceMinimum}-{choiceIndex}";
            if (!CheckResourceRequirementTag(fromCard, choiceReq))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The tag parameter is expected as "resourceKey,minimum". The key is read from this
        /// player's game data, defaulting to 0. If the card has no such tag, or the minimum is not
        /// a number, the check passes. A parameter without exactly two comma-separated parts logs a
        /// warning and fails.
        /// </summary>
        protected bool CheckResourceRequirementTag(ACard fromCard, string choiceReq)
        {
            AGameData gd = GetComponent<APlayer>().GetComponent<AGameData>();

            // Parse the ai minimum tag
            // AI#-minResource,value
            string cardReqTag, param;
            if (fromCard.CardTags.ParseTagAsParam(choiceReq, out cardReqTag, out param))
            {
                List<string> settings = AGame.Split(param, ',');
                if(settings.Count != 2)
                {
                    ALogger.LogWarning("Malformed ai requirement tag " + param + " in card " + fromCard.ID);
                    return false;
                }

                float minValue = gd.GetFloatValue(settings[0], 0);
                float tagValue;
                if (float.TryParse(settings[1], NumberStyles.Any, CultureInfo.InvariantCulture, out tagValue))
                {
                    // Fails only when the current value is below the tag value. With tag "X,50", a
                    // value of 30 fails, while 50 or more passes.
                    if (minValue < tagValue)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Adds up one weighted score per attribute weight tagged for this option, then adds the
        /// chaos bonus. With no weight tag, evalWeights is null and the score is the chaos bonus
        /// alone.
        /// </summary>
        protected float GetChoiceScore(ACard fromCard, int choiceIndex, APlayer otherPlayer, bool debugChoice)
        {
            List<AIAttributeEvaluationWeight> evalWeights = this.GetAttributeEvaluationWeights(fromCard, choiceIndex);

            float finalWeight = 0;
            if (evalWeights != null)
            {
                foreach (AIAttributeEvaluationWeight evalWeight in evalWeights)
                {
                    float weightedScore = GetWeightedAttributeEvaluationScore(evalWeight, otherPlayer);

                    if (debugChoice)
                    {
                        ALogger.Log($" choice {choiceIndex}, {evalWeight.AttributeType} (weight {evalWeight.Weight}, score = {weightedScore})");
                    }

                    finalWeight += weightedScore;
                }
            }

            // special handling for chaos choices that can avoid a result by spending chaos points
            float chaosWeight = GetChaosWeightFromTag(fromCard, $"{cAIChaosResponseWeight}-{choiceIndex}");
            finalWeight += chaosWeight;

            return finalWeight;
        }

        /// <summary>
        /// Reads "&lt;cPlayerAIAttribute&gt;-&lt;enum name&gt;" from this object's game data; a
        /// missing attribute counts as 0. SetAIAttribute writes the same key format, and the two
        /// must stay in step.
        /// </summary>
        public float GetAIAttribute(PlayerAIAttributeType attribType)
        {
            string key = cPlayerAIAttribute + "-" + attribType.ToString();
            return GetComponent<AGameData>().GetFloatValue(key, 0);
        }

        /// <summary>
        /// Lists every stored attribute. Each key is split on '-', and the part after it is parsed
        /// as the enum name.
        /// </summary>
        public List<AIAttributeEvaluationWeight> GetAIAttributes()
        {
            List<AIAttributeEvaluationWeight> allAttributes = new List<AIAttributeEvaluationWeight>();

            AGameData gd = GetComponent<AGameData>();
            List<AGameDataEntry> allEntries = gd.FindAllWithPrefix(cPlayerAIAttribute);
            foreach(AGameDataEntry gde in allEntries)
            {
                string categoryName, attribName;
                AGame.Split(gde.Key, '-', out categoryName, out attribName);

                PlayerAIAttributeType attribType = PlayerAIAttributeType.AIA_Default;
                // If parsing fails, Enum.TryParse sets the out value to the enum's zero value,
                // replacing the AIA_Default assignment above. The entry is still added.
                Enum.TryParse(attribName, out attribType);

                AIAttributeEvaluationWeight entry = new AIAttributeEvaluationWeight();
                entry.AttributeType = attribType;
                entry.Weight = gde.Value;

                allAttributes.Add(entry);
            }

            return allAttributes;
        }

        /// <summary>
        /// Parsing is case-sensitive because Enum.TryParse is called without ignoreCase. A missing
        /// or empty value returns AIP_Default silently; an unrecognised name logs a warning and
        /// also returns AIP_Default.
        /// </summary>
        public PlayerAIPersonality GetPersonality()
        {
            AGameData gd = GetComponent<AGameData>();

            string personalityStr = gd.GetStringValue(cAIPersonality);
            if (string.IsNullOrEmpty(personalityStr))
            {
                return PlayerAIPersonality.AIP_Default;
            }

            PlayerAIPersonality parsedPersonality;
            if (Enum.TryParse(personalityStr, out parsedPersonality))
            {
                return parsedPersonality;
            }

            ALogger.LogWarning("Could not parse personality [" + personalityStr + "]");
            return PlayerAIPersonality.AIP_Default;
        }

        /// <summary>
        /// Stores the personality name, flags goal tags for rebuilding, then pushes two attributes
        /// to ±0.5 for the listed personalities; for example, Aggressive gives Fear -0.5 and
        /// Warmonger +0.5. Any personality not in the switch, including the default, stores only
        /// its name.
        /// </summary>
        public void ConfigureAIAttributes(PlayerAIPersonality usePersonality)
        {
            AGameData gd = GetComponent<AGameData>();
            gd.SetBaseValue(cAIPersonality, usePersonality.ToString());

            const float lowAttrib = -0.5f;
            const float highAttrib = 0.5f;

            this.RebuildGoalTags = true;

            switch (usePersonality)
            {
                case PlayerAIPersonality.AIP_Aggressive:
                    SetAIAttribute(gd, PlayerAIAttributeType.AIA_Fear, lowAttrib);
                    SetAIAttribute(gd, PlayerAIAttributeType.AIA_Warmonger, highAttrib);
                    break;
                case PlayerAIPersonality.AIP_Reserved:
                    SetAIAttribute(gd, PlayerAIAttributeType.AIA_Fear, highAttrib);
                    SetAIAttribute(gd, PlayerAIAttributeType.AIA_ProactiveMean, lowAttrib);
                    break;
                case PlayerAIPersonality.AIP_Opportunist:
                    SetAIAttribute(gd, PlayerAIAttributeType.AIA_ProactiveMean, highAttrib);
                    SetAIAttribute(gd, PlayerAIAttributeType.AIA_Fear, highAttrib);
                    break;
                case PlayerAIPersonality.AIP_Bully:
                    SetAIAttribute(gd, PlayerAIAttributeType.AIA_ProactiveMean, highAttrib);
                    SetAIAttribute(gd, PlayerAIAttributeType.AIA_Warmonger, highAttrib);
                    break;
                case PlayerAIPersonality.AIP_Isolationist:
                    SetAIAttribute(gd, PlayerAIAttributeType.AIA_Compliant, lowAttrib);
                    SetAIAttribute(gd, PlayerAIAttributeType.AIA_Warmonger, lowAttrib);
                    break;
                case PlayerAIPersonality.AIP_Cooperative:
                    SetAIAttribute(gd, PlayerAIAttributeType.AIA_ProactiveNice, highAttrib);
                    SetAIAttribute(gd, PlayerAIAttributeType.AIA_Friendship, highAttrib);
                    break;
                case PlayerAIPersonality.AIP_Careful:
                    SetAIAttribute(gd, PlayerAIAttributeType.AIA_Friendship, highAttrib);
                    SetAIAttribute(gd, PlayerAIAttributeType.AIA_Fear, highAttrib);
                    break;
                case PlayerAIPersonality.AIP_Appeaser:
                    SetAIAttribute(gd, PlayerAIAttributeType.AIA_Anger, lowAttrib);
                    SetAIAttribute(gd, PlayerAIAttributeType.AIA_Compliant, highAttrib);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Removes every base value under the "&lt;cPlayerAIAttribute&gt;-" prefix, which clears
        /// all AI attributes this class writes.
        /// </summary>
        public void ResetAIAttributes_Internal()
        {
            GetComponent<AGameData>().RemoveBaseValues(cPlayerAIAttribute + "-", true);
        }

        /// <summary>
        /// Goes through AdjustBaseValue rather than SetBaseValue, under the same key format that
        /// GetAIAttribute reads.
        /// </summary>
        private void SetAIAttribute(AGameData gd, PlayerAIAttributeType attribType, float attribVal)
        {
            string key = cPlayerAIAttribute + "-" + attribType.ToString();
            gd.AdjustBaseValue(key, attribVal, true);
        }

        /// <summary>
        /// Each entry is "EnumName:value", for example "AIA_Fear:0.25", with the number read in the
        /// invariant culture. An entry with an unknown name or a non-numeric value is skipped
        /// without a warning. Values are not clamped here.
        /// </summary>
        public void ConfigureAIAttributes(List<string> attribTextList)
        {
            AGameData gd = GetComponent<AGameData>();
            foreach (string attributeStr in attribTextList)
            {
                string attribNameStr, attribValStr;
                AGame.Split(attributeStr, ':', out attribNameStr, out attribValStr);

                PlayerAIAttributeType attribType = PlayerAIAttributeType.AIA_Default;

                float attribVal;
                if (Enum.TryParse(attribNameStr, out attribType) && float.TryParse(attribValStr, NumberStyles.Any, CultureInfo.InvariantCulture, out attribVal))
                {
                    SetAIAttribute(gd, attribType, attribVal);
                }
            }
        }

        /// <summary>
        /// Has three scoring modes. AIA_Default returns the tag weight as it is. Compliant and the
        /// two Proactive types multiply the weight by the raw attribute, so a negative attribute
        /// flips the sign. The relationship-style types multiply the weight by the attribute mapped
        /// to 0..1 and by a factor taken from the situation with the sender. Any type not listed
        /// scores 0.
        /// </summary>
        protected float GetWeightedAttributeEvaluationScore(AIAttributeEvaluationWeight evalWeight, APlayer otherPlayer)
        {
            APlayer myPlayer = GetComponent<APlayer>();

            float score = 0.0f;
            float attrib = GetAIAttribute(evalWeight.AttributeType);
            switch (evalWeight.AttributeType)
            {
                case PlayerAIAttributeType.AIA_Default:
                    score = evalWeight.Weight;
                    break;
                case PlayerAIAttributeType.AIA_Compliant:
                case PlayerAIAttributeType.AIA_ProactiveNice:
                case PlayerAIAttributeType.AIA_ProactiveMean:
                    score = evalWeight.Weight * attrib;
                    break;
                case PlayerAIAttributeType.AIA_Warmonger:
                case PlayerAIAttributeType.AIA_Anger:
                case PlayerAIAttributeType.AIA_Friendship:
                case PlayerAIAttributeType.AIA_Fear:
                    {
                        // For example, -0.5 maps to 0.25, 0 maps to 0.5 and 0.5 maps to 0.75. An
                        // attribute of -1 mutes the term entirely. Attributes set outside -1..1
                        // through the string overload map outside 0..1.
                        float normalAttrib = (attrib + 1.0f) * 0.5f; // normalize from -1.0 -> 1.0 to 0 -> 1.0 we need positive +1, 0, -1 as 
                        float attribFactor = 0;
                        if (evalWeight.AttributeType == PlayerAIAttributeType.AIA_Warmonger)
                        {
                            attribFactor = GetNormalizedWarDesire(otherPlayer.PlayerNum);
                        }
                        else if (evalWeight.AttributeType == PlayerAIAttributeType.AIA_Anger)
                        {
                            // Only a negative relationship counts, and it is negated so that
                            // hostility raises the score: a relationship of -0.6 gives a factor of
                            // 0.6, and any positive relationship gives 0.
                            attribFactor = -1.0f * GetNormalizedRelationship(otherPlayer.PlayerNum, onlyIfPositive: false, onlyIfNegative: true);
                        }
                        else if (evalWeight.AttributeType == PlayerAIAttributeType.AIA_Friendship)
                        {
                            // Only a positive relationship counts; a negative one gives 0.
                            attribFactor = GetNormalizedRelationship(otherPlayer.PlayerNum, onlyIfPositive: true, onlyIfNegative: false);
                        }
                        else if (evalWeight.AttributeType == PlayerAIAttributeType.AIA_Fear)
                        {
                            // Negated, so a higher value from GetNormalizedRelativePower lowers
                            // the score. For example, Fear 0.5 (mapped to 0.75), relative power
                            // 0.4 and weight 2 give 2 × 0.75 × -0.4 = -0.6.
                            attribFactor = -1.0f * myPlayer.GetNormalizedRelativePower(otherPlayer.PlayerNum);
                        }

                        score = evalWeight.Weight * normalAttrib * attribFactor;
                        break;
                    }
            }

            return score;
        }

        /// <summary>
        /// Takes the general war desire, subtracts positive unrest, clamps the result to
        /// ±cMaxWarDesireRaw and divides by that bound, so the result lies in -1..1. For example, a
        /// desire of 0.8 of the bound minus unrest of 0.3 of the bound gives 0.5.
        /// </summary>
        public float GetNormalizedWarDesire(int otherPlayerNum)
        {
            float wd = 0;
            APlayer myPlayer = GetComponent<APlayer>();

            float unrest = myPlayer.GetTotalWarUnrest();

            AGameData gd = myPlayer.GetComponent<AGameData>();

            float playerWD = gd.GetFloatValue(cWarDesireGeneral, 0.0f);
            wd += playerWD;

            if (unrest > 0.0f)
                wd -= unrest;

            if (wd > cMaxWarDesireRaw)
                wd = cMaxWarDesireRaw;

            if (wd < -1.0f * cMaxWarDesireRaw)
                wd = -1.0f * cMaxWarDesireRaw;

            return wd / cMaxWarDesireRaw;
        }

        /// <summary>
        /// Clamps to the relationship range and divides by cRelationshipMax, so the maximum maps to
        /// 1 and negative raw values stay negative. Each flag zeroes out the opposite sign; with
        /// both flags false, the signed value is returned.
        /// </summary>
        public float GetNormalizedRelationship(int otherPlayerNum, bool onlyIfPositive, bool onlyIfNegative)
        {
            float rawR = GetRelationshipValue(otherPlayerNum);
            if (rawR > APlayer.cRelationshipMax)
                rawR = APlayer.cRelationshipMax;
            if (rawR < APlayer.cRelationshipMin)
                rawR = APlayer.cRelationshipMin;

            float r = rawR / APlayer.cRelationshipMax;

            if (r < 0.0f && onlyIfPositive)
                return 0.0f;

            if (r > 0.0f && onlyIfNegative)
                return 0.0f;

            return r;
        }

        /// <summary>
        /// The key orders the other player first and this player second,
        /// "&lt;cPlayerRelationship&gt;-&lt;other&gt;-&lt;me&gt;", in this object's game data.
        /// AdjustRelationshipValue uses the same key. A missing value reads as 0.
        /// </summary>
        public float GetRelationshipValue(int otherPlayerNum)
        {
            AGameData gd = this.GetComponent<AGameData>();
            APlayer myPlayer = GetComponent<APlayer>();

            string pr = string.Format("{0}-{1}-{2}", APlayer.cPlayerRelationship, otherPlayerNum, myPlayer.PlayerNum);
            return gd.GetFloatValue(pr, 0.0f);
        }

        /// <summary>
        /// Reads the current value, adds the delta, clamps it to the relationship range and stores
        /// it as the base value. For example, a value 5 below the maximum plus a delta of 10 ends
        /// at the maximum.
        /// </summary>
        public void AdjustRelationshipValue(int otherPlayerNum, float relationshipDelta)
        {
            AGameData gd = this.GetComponent<AGameData>();
            APlayer myPlayer = GetComponent<APlayer>();

            string pr = string.Format("{0}-{1}-{2}", APlayer.cPlayerRelationship, otherPlayerNum, myPlayer.PlayerNum);
            float relationshipVal = gd.GetFloatValue(pr, 0.0f) + relationshipDelta;

            if (relationshipVal > APlayer.cRelationshipMax)
                relationshipVal = APlayer.cRelationshipMax;
            if (relationshipVal < APlayer.cRelationshipMin)
                relationshipVal = APlayer.cRelationshipMin;

            gd.SetBaseValue(pr, relationshipVal);
        }

        /// <summary>
        /// Reads the "&lt;cAIResponseWeights&gt;-&lt;index&gt;" tag. A missing or empty tag returns
        /// null rather than an empty list; GetChoiceScore treats that as no attribute contribution.
        /// </summary>
        public List<AIAttributeEvaluationWeight> GetAttributeEvaluationWeights(ACard fromCard, int choiceIndex)
        {
            string evalTag = $"{cAIResponseWeights}-{choiceIndex}";
            List<string> rawTagParams = fromCard.CardTags.ParseTagAsParams(evalTag);
            if (rawTagParams == null || rawTagParams.Count == 0)
            {
                return null;
            }

            return GetAttributeEvaluationWeights(rawTagParams, fromCard.ID);
        }

        /// <summary>
        /// Each parameter is "EnumName=weight", for example "AIA_Fear=2". Every parameter must
        /// contain '=', since the second part is indexed without a check. A non-numeric weight
        /// parses to 0 and is kept. An unknown enum name logs a warning and the entry is skipped.
        /// </summary>
        public List<AIAttributeEvaluationWeight> GetAttributeEvaluationWeights(List<string> rawTagParams, string debugInfo)
        {
            List<AIAttributeEvaluationWeight> weightList = new List<AIAttributeEvaluationWeight>();
            foreach (string rawParamVal in rawTagParams)
            {
                List<string> paramParts = AGame.Split(rawParamVal, '=');
                string weightStr = paramParts[1];
                float weightVal = 0.0f;
                float.TryParse(weightStr, NumberStyles.Any, CultureInfo.InvariantCulture, out weightVal);

                PlayerAIAttributeType attribType = PlayerAIAttributeType.AIA_Default;
                if(!Enum.TryParse(paramParts[0], out attribType))
                {
                    ALogger.LogWarning($"GetAttributeEvaluationWeights encountered bad enum {paramParts[0]} in {debugInfo} param {rawParamVal}");
                    continue;
                }

                AIAttributeEvaluationWeight weightStruct = new AIAttributeEvaluationWeight();
                weightStruct.AttributeType = attribType;
                weightStruct.Weight = weightVal;

                weightList.Add(weightStruct);
            }

            return weightList;
        }

        /// <summary>
        /// Compares this player's per-turn chaos value with tag parameters of the form
        /// "threshold=weight". Every parameter whose threshold is at or below the current chaos
        /// overwrites the result, so the last one that matches in tag order wins. For example, with
        /// "10=0.5" and "20=1.0", chaos 15 gives 0.5 and chaos 25 gives 1.0. No match gives 0.
        /// </summary>
        public float GetChaosWeightFromTag(ACard card, string tagName)
        {
            AGameData gd = GetComponent<AGameData>();

            float chaos = gd.GetFloatValue(APlayer.cResChaos + AGame.cPerTurnSuffix, 0.0f);

            List<string> rawTagParams = card.CardTags.ParseTagAsParams(tagName);
            float chaosWeight = 0.0f;
            foreach (string rawParamVal in rawTagParams)
            {
                string valStr, weightStr;
                float valF, weightF;
                // These two float.TryParse calls use the current culture, unlike the
                // invariant-culture parsing elsewhere in this class.
                if (0 < AGame.Split(rawParamVal, '=', out valStr, out weightStr) &&
                    (float.TryParse(valStr, out valF)) &&
                    (float.TryParse(weightStr, out weightF)))
                {
                    // we don't care about negative chaos, chaos drains over time and going to 0 chaos will not cause a negative chaos event noticed by game events
                    if(chaos >= valF)
                    chaosWeight = weightF;
                }
            }

            return chaosWeight;
        }


        /// <summary>
        /// Starts from the army controller's validation messages. It then checks the ground tiles
        /// of this player's character units, skipping air movers and units without a location, and
        /// flags tiles holding no normal-layer units or more than the maximum army size. Any
        /// message triggers a warning, an emergency stop and a logged line. Finally, the turn-end
        /// state is written to the turn debug log.
        /// </summary>
        public void ValidateEndOfTurnState()
        {
            List<string> debugLog = GetComponent<AArmyGroupController>().ValidateEndOfTurnState();

            bool validateUnitLocationCount = true;
            if (validateUnitLocationCount)
            {
                APlayer thisPlayer = GetComponent<APlayer>();
                Dictionary<int, int> locUnitCounts = null; // not much stuff, so alloc lazily in case we don't have a problem
                List<AEntity> allEntity = thisPlayer.Entities;
                int maxArmySize = thisPlayer.GetMaxArmySize();
                List<AEntityCharacter> unitList = new List<AEntityCharacter>();
                foreach (AEntity ent in allEntity)
                {
                    if(ent == null)
                    {
                        continue;
                    }

                    AEntityCharacter unit = ent.GetComponent<AEntityCharacter>();
                    if (unit == null)
                    {
                        continue;
                    }

                    if (null == ent.CurrentLoc)
                    {
                        if (ent.IsOnMap())
                        {
                            ALogger.LogWarning($"Unit {ent} is on the map, but also has no location!");
                        }
                        continue;
                    }

                    if(unit.UseAirMovement())
                    {
                        continue;
                    }

                    ATileCoord tc = ent.CurrentLoc.TileCoord;
                    AMapController.Instance.GetLocation(tc).GetUnits(AGame.cUnitLayerNormal, unitList);
                    // A count of 0 means the unit's own tile shows no unit on the normal layer,
                    // even though the unit is located there.
                    if (unitList.Count == 0 || unitList.Count > maxArmySize)
                    {
                        if (locUnitCounts == null)
                        {
                            locUnitCounts = new Dictionary<int, int>();
                        }

                        // Tiles are keyed by hash, so each tile is reported once with the first
                        // count seen. The hash is turned back into a coordinate with
                        // ATileCoord.FromHash when the message is built.
                        int keyHash = tc.GetHashCode();
                        if (!locUnitCounts.ContainsKey(keyHash))
                        {
                            locUnitCounts.Add(keyHash, unitList.Count);
                        }
                    }
                }

                if (locUnitCounts != null)
                {
                    foreach (int keyHash in locUnitCounts.Keys)
                    {
                        ATileCoord tc = ATileCoord.FromHash(keyHash);
                        string warningLog = $"Loc {tc.ToString()} has unit count {locUnitCounts[keyHash]}!";
                        debugLog.Add(warningLog);
                    }
                }
            }


            if (debugLog != null && debugLog.Count > 0)
            {
                ALogger.LogWarning("AI FAILED end of turn validation!");

                foreach (string logMsg in debugLog)
                {
                    // EmergencyStop is called once for each message, inside the same loop that
                    // logs them.
                    AGame.Instance.EmergencyStop(true, "AI end of turn validation");
                    ALogger.LogWarning(logMsg);
                }
            }

            APlayer me = GetComponent<APlayer>();
            // The write flag is enabled only around this single write and turned off again right
            // after.
            me.CanWriteToTurnDebug = true;
            WriteStateToLastTurnDebug("Turn End State");
            me.CanWriteToTurnDebug = false;
        }

        public void ClearArmyDebug()
        {
        }

        public void AddArmyDebugFrontEval(AArmyGroup forArmy, ADataViewFront forFront, float weight)
        {
        }

        /// <summary>
        /// Applies two limits. First, a per-type count limit, where a value of 0 or below means no
        /// limit. Second, unless the type carries the ignore tag, a per-tag limit for each
        /// "AI#-tagType" tag, using the part after '-'. For example, a type limit of 3 with 3
        /// already owned returns false.
        /// </summary>
        public bool CheckUnitLimit(AEntityInfo ei, APlayer plr)
        {
            int unitCountLimit = GetUnitCountLimit(ei.ID);
            if ((unitCountLimit > 0) && (plr.GetEntityCount(ei.ID) >= unitCountLimit))
            {
                return false;
            }

            if (!ei.HasTag(cTagAIIgnoreLimitType))
            {
                List<string> AILimitTags = ei.GetTagsFromRoot(cTagAILimitType); // AI#-tagType
                foreach (string AILimitTagRaw in AILimitTags)
                {
                    string meh;
                    string checkTag;
                    AGame.Split(AILimitTagRaw, '-', out meh, out checkTag);

                    int unitCountTagLimit = GetUnitTagCountLimit(checkTag);
                    if ((unitCountTagLimit > 0) && (plr.GetEntityTagCount(checkTag) >= unitCountTagLimit))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The limit is the player's integer game value named by the root plus the entity type ID;
        /// CheckUnitLimit treats 0 or below as unlimited.
        /// </summary>
        public int GetUnitCountLimit(string entTypeID)
        {
            APlayer myPlayer = GetComponent<APlayer>();

            string unitCountValStr = cGameValueUnitCountLimitRoot + entTypeID; ;
            return myPlayer.GetGameValueInt(unitCountValStr);
        }

        public int GetUnitTagCountLimit(string checkTag)
        {
            APlayer myPlayer = GetComponent<APlayer>();

            string unitCountLimitValStr = cGameValueUnitTagCountLimitRoot + checkTag;
            return myPlayer.GetGameValueInt(unitCountLimitValStr);
        }

        /// <summary>
        /// Reports stuck only when both conditions hold: the stack is badly stuck and it also
        /// cannot path to the tile.
        /// </summary>
        private bool DoCanPathStuckCheck(AArmyStack useStack, ATileCoord tc)
        {
            if(useStack.IsBadlyStuck(true) && !useStack.CanPathTo(tc, true, false))
            {
                return true;
            }

            return false;
        }

        public void MarkTransportRegionDirty()
        {
            TransportRegionDirty = true;
        }

        /// <summary>
        /// Picks an index from 0 to the list count using the player's own AI random generator, then
        /// issues a command that creates the chosen default religion at the given city.
        /// </summary>
        public void CreateNewReligion(ATileCoord cityCoord)
        {
            List<string> availableReligions = AGame.Instance.GetAvailableDefaultReligions();
            if (availableReligions.Count == 0)
            {
                ALogger.LogWarning("No more available religions!");
                return;
            }

            APlayer myPlayer = GetComponent<APlayer>();

            int randomPickReligion = AMath.GetRandomRangeInt(myPlayer.AIRand, 0, availableReligions.Count);
            string religionID = availableReligions[randomPickReligion];

            AReligionInfo ri;
            AGame.Instance.GetDefaultReligionInfo(religionID, out ri);
            ACommandManager.Instance.CommandCreateReligion(ri, cityCoord);
        }

        /// <summary>
        /// Each front is named after its region's tile if it has a region, otherwise after the tile
        /// at its coordinate. The entity name is used first, falling back to the display name. The
        /// reported coordinate comes from that tile, or from the front itself when no tile is
        /// found.
        /// </summary>
        public List<string> GetFrontDebugStrings()
        {
            List<string> debugStrings = new List<string>();
            foreach (ADataViewFront front in DataView.Fronts)
            {
                string useLocName = "";
                AEntityTile useLocTile = null;
                if (front.FrontRegion != null)
                {
                    useLocTile = front.FrontRegion.GetTile();
                }
                else
                {
                    useLocTile = AMapController.Instance.GetLocation(front.TileCoord)?.GetTile();
                }
                if(useLocTile != null)
                {
                    useLocName = useLocTile.GetEntityName();
                    if(string.IsNullOrEmpty(useLocName))
                    {
                    useLocName = useLocTile.GetDisplayName();
                    }
                }
                ATileCoord debugLinkFrom = useLocTile != null ? useLocTile.GetLocation().TileCoord : front.TileCoord;

                string debugStr = $"{front.FrontType} / {debugLinkFrom} {useLocName}, {front.AttackTargets.Count} targets, {front.Threats.Count} threats";
                debugStrings.Add(debugStr);
            }

            return debugStrings;
        }

        /// <summary>
        /// Empties the army controller, then passes every current unit through OnUnitSpawned so the
        /// army groups are rebuilt from scratch.
        /// </summary>
        public void ResetArmies()
        {
            AArmyGroupController armyController = GetComponent<AArmyGroupController>();
            armyController.Clear();

            APlayer thisPlayer = GetComponent<APlayer>();
            foreach (AEntityCharacter unit in thisPlayer.GetUnits())
            {
                this.OnUnitSpawned(unit);
            }
        }

        /// <summary>
        /// A turnNum of 0 or less, including the default -1, records the current turn count
        /// instead.
        /// </summary>
        public void SetWarningTurn(int playerNum, int turnNum = -1)
        {
            AGameData gd = GetComponent<AGameData>();
            gd.SetBaseValue($"{cWarningIssuedRoot}{playerNum}", turnNum > 0 ? turnNum : AGame.Instance.TurnCount);
        }

        public int GetLastWarningTurn(int playerNum)
        {
            AGameData gd = GetComponent<AGameData>();
            return gd.GetFloatValueAsInt($"{cWarningIssuedRoot}{playerNum}");
        }

        /// <summary>
        /// A stored value of 0 or below means no preparation target, as GetWarPreparationProgress
        /// and GetUseWarFooting treat it.
        /// </summary>
        public int GetWarPreparationTargetPlayer()
        {
            AGameData gd = GetComponent<AGameData>();
            return gd.GetFloatValueAsInt(cWarPreparationPlayer);
        }

        /// <summary>
        /// Stores the target. A positive target sends a war warning when the target is human and
        /// records the warning turn for any target. A value of 0 or below clears the target without
        /// a warning. In both cases, offense groups with no operation (OperationID below 0) lose
        /// their front.
        /// </summary>
        public void SetWarPreparationTargetPlayer(int targetPlayerNum)
        {
            AGameData gd = GetComponent<AGameData>();
            gd.SetBaseValue(cWarPreparationPlayer, targetPlayerNum);
            if (targetPlayerNum > 0)
            {
                // send a war warning on the first turn the AI sets the war target,
                // but only for human players
                APlayer otherPlayer = AGame.Instance.GetPlayer(targetPlayerNum);
                if (otherPlayer.PlayerType == APlayerType.PT_Human)
                {
                    SendWarTargetWarning(otherPlayer.PlayerNum);
                }

                SetWarningTurn(targetPlayerNum);
            }

            AArmyGroupController armyCont = GetComponent<AArmyGroupController>();
            List<AArmyGroup> allArmyGroups = armyCont.GetAllGroups();
            foreach (AArmyGroup armyGroup in allArmyGroups)
            {
                // clear the front destination for an army in position that is not heading anywhere
                if (armyGroup.Role.RoleType == AArmyGroupRoleType.AGR_Offense && armyGroup.Role.OperationID < 0)
                {
                    armyGroup.Role.SetFront(null);
                }
            }
        }

        /// <summary>
        /// When war is declared, the preparation target is cleared by passing 0, which also clears
        /// the fronts of idle offense groups.
        /// </summary>
        public void OnDiplomaticRelationshipChanged(int toPlayer, DiplomaticRelationship dr)
        {
            if (dr == DiplomaticRelationship.DR_War)
            {
                SetWarPreparationTargetPlayer(0);
            }
        }

        /// <summary>
        /// Sums every army group's preparation power against the target and divides by base plus
        /// age times the per-age requirement. For example, a base of 10, a per-age value of 5 and
        /// age 2 need 20, so a power of 15 gives 0.75. The result is not capped at 1.
        /// </summary>
        public float GetWarPreparationProgress()
        {
            int warPrepPlayer = GetWarPreparationTargetPlayer();
            if (warPrepPlayer <= 0)
            {
                return 0;
            }

            APlayer myPlayer = GetComponent<APlayer>();
            AArmyGroupController armyController = GetComponent<AArmyGroupController>();
            List<AArmyGroup> armyGroups = armyController.GetAllGroups();
            float totalPower = 0.0f;
            foreach (AArmyGroup armyGroup in armyGroups)
            {
                float armyPower = armyGroup.GetWarPreparationPower(warPrepPlayer);
                totalPower += armyPower;
            }

            float baseNeeded = myPlayer.GetGameValue(cGameValueAIWarPreparationBaseRequirement);
            float addedPerAge = myPlayer.GetGameValue(cGameValueAIWarPreparationPerAge);
            float needed = baseNeeded + myPlayer.GetAgeNumber() * addedPerAge;

            return totalPower / needed;
        }

        /// <summary>
        /// Returns true while a preparation target is set, or while this player is at war with any
        /// other real player that has not been eliminated.
        /// </summary>
        public bool GetUseWarFooting()
        {
            if (GetWarPreparationTargetPlayer() > 0)
            {
                return true;
            }

            APlayer thisPlayer = GetComponent<APlayer>();
            foreach (APlayer otherPlayer in AGame.Instance.Players)
            {
                if (otherPlayer.IsReal() &&
                    otherPlayer.PlayerNum != thisPlayer.PlayerNum &&
                    !otherPlayer.GetIsEliminated() &&
                    (thisPlayer.GetDiplomaticRelationship(otherPlayer.PlayerNum) == DiplomaticRelationship.DR_War))
                {
                    return true;
                }
            }


            return false;
        }
    }
}
