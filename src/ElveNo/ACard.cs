/*
 * Defines playable cards and the parts they are built from: operator comparisons, choices made of
 * requirements and effects, queued plays and resolved target lists. A play runs in a fixed order.
 * CanPlay checks action points, uses left, play limit, cooldown, optional prerequisites and then
 * choice validity through IsChoiceValid. Play picks the choices from ExecutionType and runs
 * ExecuteChoice, which pays costs before running effects. OnPlayed then does the bookkeeping and
 * plays linked cards. Every entry point resolves the acting player through GetPlayingPlayer, and
 * copying a card gives it new choices and effects but shares requirement instances.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Resolved targets for an effect; PlayPassive reads Targets from the value
    /// ACardEffect.SplitTargetInfo returns and adds them all to its removal list.
    /// </summary>
    public class ACardTargetInfo
    {
        public CardTargetType TargetType;
        public List<GameObject> Targets = new List<GameObject>();

        public List<string> RawParams = new List<string>();
    }
    /// <summary>
    /// Compares a current value against Val using Op; its members are filled in elsewhere and are
    /// only read here.
    /// </summary>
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
        /// Equality uses a tolerance of AGameConstants.cSmallFloatCompare, so EQ, NEQ, GTE and LTE
        /// treat values that close to Val as equal, while GT and LT compare strictly. For example,
        /// with Op GTE, Val 5 and currVal 5, wasEqual is set and the result is true.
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

                // Any positive currVal counts as true and zero or a negative value as false;
                // CheckBoolean then keeps it for BOOL_TRUE or inverts it for BOOL_FALSE.
                case EffectOperator.BOOL_TRUE:
                case EffectOperator.BOOL_FALSE:
                    bool cv = false;
                    if (currVal > 0)
                        cv = true;
                    return CheckBoolean(cv);

            }

            // Operators with no case here, such as NOP, fall through to false.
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
            // The integer difference is compared against the same float tolerance as the instance
            // overload, with the operator passed in rather than taken from Op.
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
                    // After the warning this breaks out of the switch, so the method returns
                    // false.
                    ALogger.LogWarning("invalid operator"); // bool ops are authed to not come in this way
                    break;

            }

            return false;
        }

        /// <summary>
        /// NOP passes the value through unchanged, just like BOOL_TRUE; any comparison operator
        /// logs a warning and gives false.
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

    /// <summary>
    /// Fields describing one pending card play: the card and who plays it, the deck it came from,
    /// targeting data and display state.
    /// </summary>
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
        /// The new choice owns fresh Effects and Requirements lists, so adding to or removing from
        /// them leaves copyFrom unchanged.
        /// </summary>
        public ACardChoice(ACardChoice copyFrom)
        {
            foreach (ACardEffect eff in copyFrom.Effects)
            {
                // Each effect becomes a new ACardEffect built by its copy constructor, so
                // ResolveTarget on this copy works on objects that are separate from the source
                // choice's effects.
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

        /// <summary>
        /// Resolves the effects one by one in list order and passes every argument, tooltipOnly
        /// included, straight through.
        /// </summary>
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
        /// Shows only the first requirement marked IsCost and stops there; a choice with no cost
        /// requirement gives an empty string.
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

                // With warnings on, every further cost requirement logs once and is skipped, so
                // firstCost stays the first one found.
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
        /// Gives false for an empty effect list, and also when every effect is Hidden or
        /// HiddenInTooltip.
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

    /// <summary>
    /// A card: definition (from the deck XML) and instance (in a deck zone). Its choices hold the
    /// requirements and effects; the prerequisites gate whether it can be played at all.
    /// </summary>
    [Serializable]
    public class ACard
    {
        public static string cCardTagAgeTech = "AgeTech";
        public static string cCardTagUseAlternateAgePresentation = "UseAlternateAgePresentation";
        public static string cCardTagCanUndo = "CanUndo";
        public static string cCardTagShowValidAttackTargets = "ShowValidAttackTargets";

        /// <summary>
        /// Key for the card's strings and data. GetCardTitle uses "&lt;ID&gt;-CardTitle",
        /// CheckCooldown and OnPlayed use "Cooldown-&lt;ID&gt;", the play limit falls back to it,
        /// and GetDeck takes the part before the first '-'.
        /// </summary>
        public string ID;
        public string Import;
        public string Subtype;
        public string CardSpriteName;
        public string FrameSpriteName;

        /// <summary>
        /// Read by CheckCooldown and OnPlayed for the integer parameter of the "Cooldown" tag.
        /// </summary>
        public ATagDict CardTags = new ATagDict();

        /// <summary>
        /// Drives Play: CX_Passive goes to PlayPassive, CX_All runs every choice, and CX_Choice and
        /// CX_FirstValid run the default choice. It also decides whether CanPlay needs all choices
        /// valid or just one.
        /// </summary>
        public CardEffectExecutionType ExecutionType;
        public List<ACardChoice> Choices = new List<ACardChoice>();
        /// <summary>
        /// Checked only when a caller passes checkPrereqs, except for linked cards, where OnPlayed
        /// always passes it.
        /// </summary>
        public List<ACardRequirement> Prereqs = new List<ACardRequirement>();
        /// <summary>
        /// Card IDs that OnPlayed looks up in the definition decks after each play; each one found
        /// is copied and played if it passes CanPlay.
        /// </summary>
        public List<string> LinkedCards = new List<string>();

        // Card this one was linked from
        public ACard LinkCardSource;

        /// <summary>
        /// Summed by GetTotalCount, so a card with Count 3 counts as three.
        /// </summary>
        public int Count = 1;
        public int Duration;
        public int InstanceID;
        public int Layer;

        public bool AllowDuplicates;
        public bool AutoExecute;
        public bool BurnAfterReading;
        /// <summary>
        /// When set, playing needs at least 1 of the executor's ActionPoints value and OnPlayed
        /// subtracts 1.
        /// </summary>
        public bool UseActionPoint;

        /// <summary>
        /// A PlayLimit of 0 or less means no limit. The count is kept on the player's or the game's
        /// AGameData under GetPlayLimitKey.
        /// </summary>
        public int PlayLimit;
        public string PlayLimitTracker;
        public bool PlayLimitTrackerPerPlayer;

        /// <summary>
        /// Enforced only while RefreshUseCountValue is above 0. In that case CanPlay refuses at 0
        /// or below and OnPlayed decrements it.
        /// </summary>
        public int UseCount;
        public bool RefreshUseCountEachTurn;
        public int RefreshUseCountValue;

        // Object the card is played from (e.g. the entity whose action menu holds it)
        [NonSerialized, System.Xml.Serialization.XmlIgnore]
        protected GameObject EntitySource;

        public ACard()
        {
        }

        /// <summary>
        /// Choices are deep copied (their effects hold resolved targets); prerequisites are shared.
        /// </summary>
        public ACard(ACard copyFrom)
        {
            ID = copyFrom.ID;
            Import = copyFrom.Import;
            Subtype = copyFrom.Subtype;
            CardSpriteName = copyFrom.CardSpriteName;
            FrameSpriteName = copyFrom.FrameSpriteName;
            // The copy gets its own ATagDict object filled by CopyFrom instead of a shared
            // reference.
            CardTags = new ATagDict();
            CardTags.CopyFrom(copyFrom.CardTags);
            ExecutionType = copyFrom.ExecutionType;
            Choices = new List<ACardChoice>();
            foreach (ACardChoice choice in copyFrom.Choices)
            {
                Choices.Add(new ACardChoice(choice));
            }
            // The list is new, so changing the copy's list leaves the source unaffected, but the
            // requirement objects in it are the same instances.
            Prereqs = new List<ACardRequirement>(copyFrom.Prereqs);
            LinkedCards = new List<string>(copyFrom.LinkedCards);
            LinkCardSource = copyFrom.LinkCardSource;
            Count = copyFrom.Count;
            Duration = copyFrom.Duration;
            // The instance ID is copied unchanged, so a copy and its source report the same value.
            InstanceID = copyFrom.InstanceID;
            Layer = copyFrom.Layer;
            AllowDuplicates = copyFrom.AllowDuplicates;
            AutoExecute = copyFrom.AutoExecute;
            BurnAfterReading = copyFrom.BurnAfterReading;
            UseActionPoint = copyFrom.UseActionPoint;
            PlayLimit = copyFrom.PlayLimit;
            PlayLimitTracker = copyFrom.PlayLimitTracker;
            PlayLimitTrackerPerPlayer = copyFrom.PlayLimitTrackerPerPlayer;
            // The current remaining uses are carried over, not reset.
            UseCount = copyFrom.UseCount;
            RefreshUseCountEachTurn = copyFrom.RefreshUseCountEachTurn;
            RefreshUseCountValue = copyFrom.RefreshUseCountValue;
        }

        #region Static helpers

        /// <summary>
        /// Shuffles the list in place (Fisher-Yates), with rand or else UnityEngine.Random.
        /// </summary>
        public static void ShuffleList<T>(List<T> list, System.Random rand = null)
        {
            // Each pass swaps element i with a j drawn from 0..i inclusive; both Next and Range
            // exclude the upper bound, hence i + 1. For three items, i = 2 draws from 0..2 and i =
            // 1 from 0..1. Lists of zero or one item are left as they are.
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = rand != null ? rand.Next(i + 1) : UnityEngine.Random.Range(0, i + 1);
                T tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
        }

        public static int GetTotalCount(List<ACard> cards)
        {
            // An empty list totals 0.
            int total = 0;
            foreach (ACard c in cards)
            {
                total += c.Count;
            }
            return total;
        }

        /// <summary>
        /// Splits a card ID at its first '-' (e.g. the domain part and the rest).
        /// </summary>
        public static void SplitID(string cardID, out string firstPart, out string restPart)
        {
            // Only the first '-' splits: "AB-CD-EF" gives "AB" and "CD-EF". An ID with no '-'
            // gives the whole ID and an empty rest.
            int idx = cardID.IndexOf('-');
            if (idx < 0)
            {
                firstPart = cardID;
                restPart = "";
                return;
            }
            firstPart = cardID.Substring(0, idx);
            restPart = cardID.Substring(idx + 1);
        }

        public static ACard FindFromText(string cardText)
        {
            ADeck fromDeck;
            return FindFromText(cardText, out fromDeck);
        }

        /// <summary>
        /// Trims the text and then searches only the definition zone of each managed deck in the
        /// order the manager returns them, so the first deck with a match wins. It returns null
        /// when the text is null or empty or there is no deck manager.
        /// </summary>
        public static ACard FindFromText(string cardText, out ADeck fromDeck)
        {
            fromDeck = null;
            if (string.IsNullOrEmpty(cardText) || ADeckManager.Instance == null)
            {
                return null;
            }
            string cardID = cardText.Trim();
            foreach (ADeck d in ADeckManager.Instance.GetAllManagedDecks())
            {
                ACard c = d.FindFirstCardByName(cardID, DeckZone.DZ_Definition);
                if (c != null)
                {
                    fromDeck = d;
                    return c;
                }
            }
            return null;
        }

        public static string GetUniqueEntityBufferName(string bufferRoot, ACard fromCard, APlayer player)
        {
            // A missing card contributes an empty ID and a missing player contributes -1, so root
            // "R" with card "D-C" and player 2 gives "R-D-C-2".
            string cardID = fromCard != null ? fromCard.ID : "";
            int playerNum = player != null ? player.PlayerNum : -1;
            return string.Format("{0}-{1}-{2}", bufferRoot, cardID, playerNum);
        }

        #endregion

        #region Accessors

        public bool HasTag(string tag)
        {
            return CardTags.HasTag(tag);
        }

        public bool IsSubtype(CardSubtype subtype)
        {
            // CST_All matches every card; any other value is compared by its enum name against the
            // Subtype string.
            return subtype == CardSubtype.CST_All || Subtype == subtype.ToString();
        }

        /// <summary>
        /// Out-of-range indexes give false instead of throwing.
        /// </summary>
        public bool HasAnyEffects(int choiceIndex)
        {
            if (choiceIndex < 0 || choiceIndex >= Choices.Count)
            {
                return false;
            }
            return Choices[choiceIndex].Effects.Count > 0;
        }

        public void SetEntitySource(GameObject source)
        {
            EntitySource = source;
        }

        public string GetCardTitle()
        {
            return AStringTable.Instance.GetString(ID + "-CardTitle");
        }

        /// <summary>
        /// A choice's TooltipHeaderKey takes precedence; without one the key is
        /// "&lt;ID&gt;-&lt;ChoiceID&gt;".
        /// </summary>
        public string GetChoiceTitle(int choiceIndex)
        {
            if (choiceIndex < 0 || choiceIndex >= Choices.Count)
            {
                return "";
            }
            ACardChoice choice = Choices[choiceIndex];
            if (!string.IsNullOrEmpty(choice.TooltipHeaderKey))
            {
                return AStringTable.Instance.GetString(choice.TooltipHeaderKey);
            }
            return AStringTable.Instance.GetString(string.Format("{0}-{1}", ID, choice.ChoiceID));
        }

        public ADeck GetDeck(int playerNum)
        {
            // Cards are named after their deck: "<DECK>-<NAME>"
            string deckName, rest;
            SplitID(ID, out deckName, out rest);
            return ADeckManager.Instance.GetDeckAuto(deckName, playerNum);
        }

        /// <summary>
        /// Returns the turns left before the card can be played again. With a cooldown of 3 played
        /// on turn 5, turn 6 gives 5 + 3 - 6 = 2 and turn 8 gives 0. A cooldown of 0 or less, no
        /// executor, no AGameData, or no recorded turn all give 0.
        /// </summary>
        public int CheckCooldown(AEntity forEntity)
        {
            int cooldown;
            CardTags.GetTagParamAsInt(cCardTagCooldown, out cooldown);
            if (cooldown <= 0 || forEntity == null)
            {
                return 0;
            }
            AGameData gd = forEntity.GetComponent<AGameData>();
            string key = cCooldownDataPrefix + ID;
            if (gd == null || !gd.HasBaseValue(key))
            {
                return 0;
            }
            int lastPlayed = gd.GetFloatValueAsInt(key);
            int remaining = lastPlayed + cooldown - AGame.Instance.TurnCount;
            return remaining > 0 ? remaining : 0;
        }

        #endregion

        #region Play

        /// <summary>
        /// The checks run in a fixed order and the first one that fails decides the result. Costs
        /// are ignored when ignoreCosts is set, and prerequisites are checked only when
        /// checkPrereqs is set.
        /// </summary>
        public CanPlayResult CanPlay(AEntity effectExecutor, bool ignoreCosts, GameObject externalTargetObj = null, bool checkPrereqs = false, APlayer currPlayerOverride = null, bool ignoreUseCount = false, bool ignoreActionPoints = false)
        {
            APlayer player = GetPlayingPlayer(effectExecutor, currPlayerOverride);
            if (UseActionPoint && !ignoreActionPoints)
            {
                if (effectExecutor == null)
                {
                    return CanPlayResult.CPR_ExecutorRequired;
                }
                // Reads the executor's ActionPoints with a default of 0, so an executor that has
                // never stored the value cannot play.
                if (effectExecutor.GetComponent<AGameData>().GetFloatValue(cActionPoints, 0f) < 1f)
                {
                    return CanPlayResult.CPR_NoActionPoints;
                }
            }
            if (!ignoreUseCount && RefreshUseCountValue > 0 && UseCount <= 0)
            {
                return CanPlayResult.CPR_NoUsesLeft;
            }
            // With a PlayLimit of 2 and a recorded count of 2, the result is CPR_PlayLimit.
            if (PlayLimit > 0 && GetPlayLimitCount(player) >= PlayLimit)
            {
                return CanPlayResult.CPR_PlayLimit;
            }
            if (CheckCooldown(effectExecutor) > 0)
            {
                return CanPlayResult.CPR_Cooldown;
            }
            if (checkPrereqs && !ArePrereqsMet(effectExecutor, player, externalTargetObj))
            {
                return CanPlayResult.CPR_NoValidChoices;
            }
            // A card with no choices passes as soon as the earlier gates pass.
            if (Choices.Count == 0)
            {
                return CanPlayResult.CPR_CanPlay;
            }
            // CX_All plays every choice, so every choice must hold; the others need one valid choice
            bool requireAll = ExecutionType == CardEffectExecutionType.CX_All;
            bool anyValid = false;
            bool allValid = true;
            bool affordableIgnored = false;
            for (int i = 0; i < Choices.Count; i++)
            {
                if (IsChoiceValid(i, effectExecutor, player, externalTargetObj, false, ignoreCosts, false))
                {
                    anyValid = true;
                }
                else
                {
                    allValid = false;
                    // A choice that failed is checked again with costs ignored; if it passes that
                    // time, cost was its only blocker. With CX_All, one such choice is enough to
                    // report CPR_CannotAfford.
                    if (!ignoreCosts && IsChoiceValid(i, effectExecutor, player, externalTargetObj, false, true, false))
                    {
                        affordableIgnored = true;
                    }
                }
            }
            if (requireAll ? allValid : anyValid)
            {
                return CanPlayResult.CPR_CanPlay;
            }
            // A choice blocked only by its cost means the player cannot afford it
            return affordableIgnored ? CanPlayResult.CPR_CannotAfford : CanPlayResult.CPR_NoValidChoices;
        }

        /// <summary>
        /// Validity is not rechecked here, so callers are expected to have used CanPlay. Passive
        /// cards return before OnPlayed, while any execution type without a case here executes
        /// nothing but still reaches OnPlayed.
        /// </summary>
        public void Play(AEntity effectExecutor = null, GameObject externalTargetObj = null, APlayer currPlayerOverride = null)
        {
            APlayer player = GetPlayingPlayer(effectExecutor, currPlayerOverride);
            switch (ExecutionType)
            {
                case CardEffectExecutionType.CX_Passive:
                    PlayPassive(effectExecutor, player, false, false);
                    return;
                case CardEffectExecutionType.CX_All:
                    for (int i = 0; i < Choices.Count; i++)
                    {
                        ExecuteChoice(i, effectExecutor, externalTargetObj, player, true);
                    }
                    break;
                case CardEffectExecutionType.CX_Choice:
                case CardEffectExecutionType.CX_FirstValid:
                    // GetDefaultChoice falls back to index 0 when no choice is valid, so the range
                    // check only skips the call for a card with no choices.
                    int choice = GetDefaultChoice(effectExecutor, player, externalTargetObj);
                    if (choice >= 0 && choice < Choices.Count)
                    {
                        ExecuteChoice(choice, effectExecutor, externalTargetObj, player, true);
                    }
                    break;
            }
            OnPlayed(effectExecutor, externalTargetObj, player);
        }

        /// <summary>
        /// Without playActive, each choice that passes its requirements (costs ignored) runs
        /// against EntitySource without paying costs. With playActive, only CE_AdjustGameData
        /// effects marked ReverseOnPassive are handled.
        /// </summary>
        public void PlayPassive(AEntity effectExecutor, APlayer currPlayerOverride, bool playActive, bool fromTurnStart = false)
        {
            // playActive set: the passive effects are reversed (their buffs removed)
            APlayer player = GetPlayingPlayer(effectExecutor, currPlayerOverride);
            for (int choiceIndex = 0; choiceIndex < Choices.Count; choiceIndex++)
            {
                if (!playActive)
                {
                    if (IsChoiceValid(choiceIndex, effectExecutor, player, EntitySource, false, true, false))
                    {
                        ExecuteChoice(choiceIndex, effectExecutor, EntitySource, player, false);
                    }
                    continue;
                }
                List<ACardEffect> effects = Choices[choiceIndex].Effects;
                for (int effectIndex = 0; effectIndex < effects.Count; effectIndex++)
                {
                    ACardEffect eff = effects[effectIndex];
                    if (eff.EffectType != CardEffectType.CE_AdjustGameData || !eff.ReverseOnPassive)
                    {
                        continue;
                    }
                    // Targets are resolved again from the effect's Target string. If that gives
                    // null, the fallback is the executor's object and then the player's object.
                    ACardTargetInfo targetInfo = ACardEffect.SplitTargetInfo(eff.Target, effectExecutor, this, eff.TargetLimit, EntitySource, player);
                    List<GameObject> targets = new List<GameObject>();
                    if (targetInfo != null)
                    {
                        targets.AddRange(targetInfo.Targets);
                    }
                    else if (effectExecutor != null)
                    {
                        targets.Add(effectExecutor.gameObject);
                    }
                    else if (player != null)
                    {
                        targets.Add(player.gameObject);
                    }
                    // The buff name comes from the card ID plus the choice and effect index, so
                    // reordering choices or effects changes the name looked up here.
                    string buffName = ACardEffects.GetBuffEffectName(ID, choiceIndex, effectIndex);
                    foreach (GameObject target in targets)
                    {
                        AGameData gd = target.GetComponent<AGameData>();
                        if (gd != null)
                        {
                            gd.RemoveBuff(buffName, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Costs are paid and OnPlayed runs, but the choice's requirements are not checked first.
        /// </summary>
        public void OptionChoice(int choiceIndex, AEntity effectExecutor)
        {
            if (choiceIndex < 0 || choiceIndex >= Choices.Count)
            {
                ALogger.LogWarningFormat("OptionChoice {0}: no choice {1}", ID, choiceIndex);
                return;
            }
            // Without an executor the game itself owns the choice (game settings)
            if (effectExecutor == null)
            {
                effectExecutor = AGame.Instance.GetComponent<AEntity>();
            }
            APlayer player = GetPlayingPlayer(effectExecutor, null);
            ExecuteChoice(choiceIndex, effectExecutor, EntitySource, player, true);
            OnPlayed(effectExecutor, EntitySource, player);
        }

        #endregion

        #region Choices

        /// <summary>
        /// Picks the first choice that passes its requirements with costs counted; if none passes
        /// it returns 0, and it returns -1 only for a card with no choices.
        /// </summary>
        public int GetDefaultChoice(AEntity effectExecutor, APlayer currPlayerOverride, GameObject externalTargetObj)
        {
            APlayer player = GetPlayingPlayer(effectExecutor, currPlayerOverride);
            for (int i = 0; i < Choices.Count; i++)
            {
                if (IsChoiceValid(i, effectExecutor, player, externalTargetObj, false, false, false))
                {
                    return i;
                }
            }
            return Choices.Count > 0 ? 0 : -1;
        }

        /// <summary>
        /// A failed prerequisite gives an empty list without evaluating any choice.
        /// </summary>
        public List<int> GetValidChoices(AEntity effectExecutor, bool ignoreCosts, GameObject externalTargetObj, bool checkPrereqs, APlayer currPlayerOverride)
        {
            List<int> valid = new List<int>();
            APlayer player = GetPlayingPlayer(effectExecutor, currPlayerOverride);
            if (checkPrereqs && !ArePrereqsMet(effectExecutor, player, externalTargetObj))
            {
                return valid;
            }
            for (int i = 0; i < Choices.Count; i++)
            {
                if (IsChoiceValid(i, effectExecutor, player, externalTargetObj, false, ignoreCosts, false))
                {
                    valid.Add(i);
                }
            }
            return valid;
        }

        /// <summary>
        /// All requirements must pass, so an empty list is valid. Costs are skipped when
        /// ignoreCosts is set, and execution-only requirements are skipped in tooltip mode.
        /// </summary>
        public bool IsChoiceValid(int choiceIndex, AEntity effectExecutor, APlayer currPlayerOverride, GameObject externalTargetObj, bool checkPrereqs, bool ignoreCosts, bool tooltipOnly)
        {
            if (choiceIndex < 0 || choiceIndex >= Choices.Count)
            {
                return false;
            }
            APlayer player = GetPlayingPlayer(effectExecutor, currPlayerOverride);
            if (checkPrereqs && !ArePrereqsMet(effectExecutor, player, externalTargetObj))
            {
                return false;
            }
            if (!tooltipOnly)
            {
                // Outside tooltip mode, every call empties the requirement target buffer for this
                // card and player before the requirements run, so each check starts from an empty
                // buffer. CanPlay and GetValidChoices call this once per choice.
                AGame.Instance.ClearEntityBuffer(GetUniqueEntityBufferName(ACardRequirement.cEntityBufferReqTarget, this, player));
            }
            foreach (ACardRequirement req in Choices[choiceIndex].Requirements)
            {
                if (req.IsCost && ignoreCosts)
                {
                    continue;
                }
                if (req.OnlyCheckForExecution && tooltipOnly)
                {
                    continue;
                }
                if (!req.IsMet(effectExecutor, player, externalTargetObj, this, tooltipOnly))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Lines are built in the order header, cost, requirements, effects, and the trailing
        /// newline is trimmed off. Requirements are evaluated in tooltip mode, so the entity buffer
        /// is left alone. HideIfMet and HideIfUnmet drop lines depending on the result.
        /// </summary>
        public string GetChoiceTooltip(int choiceIndex, RequirementDisplayLevel displayLevel = RequirementDisplayLevel.RDL_Full, AEntity effectExecutor = null, bool showHeader = false, APlayer currPlayerOverride = null, GameObject externalTargetObj = null, bool showCosts = true, ToolTipFormat format = ToolTipFormat.TTF_Normal, string prefix = "", bool showRequirements = true)
        {
            if (choiceIndex < 0 || choiceIndex >= Choices.Count)
            {
                return "";
            }
            APlayer player = GetPlayingPlayer(effectExecutor, currPlayerOverride);
            ACardChoice choice = Choices[choiceIndex];
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (showHeader)
            {
                sb.AppendLine(prefix + GetChoiceTitle(choiceIndex));
            }
            if (showCosts)
            {
                string cost = choice.GetCostAsText(effectExecutor, player, externalTargetObj, true);
                if (!string.IsNullOrEmpty(cost))
                {
                    sb.AppendLine(prefix + cost);
                }
            }
            if (showRequirements && displayLevel != RequirementDisplayLevel.RDL_None)
            {
                foreach (ACardRequirement req in choice.Requirements)
                {
                    if (req.IsCost || req.Hidden)
                    {
                        continue;
                    }
                    bool met = req.IsMet(effectExecutor, player, externalTargetObj, this, true);
                    if ((met && req.HideIfMet) || (!met && req.HideIfUnmet))
                    {
                        continue;
                    }
                    sb.AppendLine(prefix + req.GetDisplayText(met));
                }
            }
            foreach (ACardEffect eff in choice.Effects)
            {
                if (eff.Hidden || eff.HiddenInTooltip)
                {
                    continue;
                }
                string effText = eff.GetEffectDisplayText(effectExecutor, player, externalTargetObj);
                if (!string.IsNullOrEmpty(effText))
                {
                    sb.AppendLine(prefix + effText);
                }
            }
            return sb.ToString().TrimEnd('\n', '\r');
        }

        public string GetCombinedChoiceTooltip(AEntity effectExecutor, string prefix, APlayer currPlayerOverride, GameObject externalTargetObj, bool showCosts)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < Choices.Count; i++)
            {
                // Headers are shown only when the card has more than one choice; empty tooltips
                // are skipped, and the rest are joined with a single "\n".
                string t = GetChoiceTooltip(i, RequirementDisplayLevel.RDL_Full, effectExecutor, Choices.Count > 1, currPlayerOverride, externalTargetObj, showCosts, ToolTipFormat.TTF_Normal, prefix, true);
                if (!string.IsNullOrEmpty(t))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append("\n");
                    }
                    sb.Append(t);
                }
            }
            return sb.ToString();
        }

        #endregion

        #region Play helpers

        // Card tag "Cooldown:<turns>"; the entity keeps the turn it last played the card
        public static string cCardTagCooldown = "Cooldown";
        /// <summary>
        /// The key is this prefix plus ID, stored on the executor's AGameData.
        /// </summary>
        public static string cCooldownDataPrefix = "Cooldown-";
        // Executor game data spent by cards with UseActionPoint
        public static string cActionPoints = "ActionPoints";
        // Play count of cards with a play limit (per player or on the game)
        public static string cPlayLimitDataPrefix = "PlayLimit-";

        public GameObject GetEntitySource()
        {
            return EntitySource;
        }

        // The player a card is played for: the override, else the executor's owner, else the current player
        protected APlayer GetPlayingPlayer(AEntity effectExecutor, APlayer currPlayerOverride)
        {
            if (currPlayerOverride != null)
            {
                return currPlayerOverride;
            }
            if (effectExecutor != null && effectExecutor.PlayerNum > 0)
            {
                APlayer owner = effectExecutor.GetPlayer();
                if (owner != null)
                {
                    return owner;
                }
            }
            return AGame.Instance.CurrPlayer;
        }

        /// <summary>
        /// Every prerequisite is evaluated with tooltipOnly false; an empty list passes.
        /// </summary>
        protected bool ArePrereqsMet(AEntity effectExecutor, APlayer player, GameObject externalTargetObj)
        {
            foreach (ACardRequirement req in Prereqs)
            {
                if (!req.IsMet(effectExecutor, player, externalTargetObj, this, false))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Setting PlayLimitTracker lets several cards share one counter, for example "PlayLimit-"
        /// plus the tracker name; without it each card counts under "PlayLimit-&lt;ID&gt;".
        /// </summary>
        protected string GetPlayLimitKey()
        {
            return cPlayLimitDataPrefix + (string.IsNullOrEmpty(PlayLimitTracker) ? ID : PlayLimitTracker);
        }

        /// <summary>
        /// The counter goes on the player only when PlayLimitTrackerPerPlayer is set and a player
        /// is known; otherwise it goes on the game.
        /// </summary>
        protected AGameData GetPlayLimitData(APlayer player)
        {
            if (PlayLimitTrackerPerPlayer && player != null)
            {
                return player.GetComponent<AGameData>();
            }
            return AGame.Instance.GetComponent<AGameData>();
        }

        protected int GetPlayLimitCount(APlayer player)
        {
            AGameData gd = GetPlayLimitData(player);
            return gd != null ? gd.GetFloatValueAsInt(GetPlayLimitKey()) : 0;
        }

        /// <summary>
        /// Pays the choice's costs (when payCosts) and runs its effects in order.
        /// </summary>
        protected void ExecuteChoice(int choiceIndex, AEntity effectExecutor, GameObject externalTargetObj, APlayer player, bool payCosts)
        {
            // The index is not range-checked here, so callers pass one already inside Choices.
            ACardChoice choice = Choices[choiceIndex];
            if (payCosts)
            {
                foreach (ACardRequirement req in choice.Requirements)
                {
                    if (req.IsCost)
                    {
                        // All costs are paid before any effect runs, so effects see the state
                        // after payment.
                        req.PayCost(effectExecutor, player, externalTargetObj, this);
                    }
                }
            }
            for (int effectIndex = 0; effectIndex < choice.Effects.Count; effectIndex++)
            {
                bool clearUndo;
                ACardEffect eff = choice.Effects[effectIndex];
                // A failed effect is only logged, and the remaining effects still run.
                if (!eff.ExecuteEffect(effectExecutor, this, choiceIndex, effectIndex, ACardEffect.cSpecialValueChallengeResultUnset, externalTargetObj, player, out clearUndo))
                {
                    ALogger.LogWarningFormat("Card {0} choice {1} effect {2} ({3}) did not complete", ID, choiceIndex, effectIndex, eff.EffectType);
                }
                // An effect whose change can't be taken back ends the player's undo history
                if (clearUndo && player != null)
                {
                    player.ClearUndo();
                }
            }
        }

        // Bookkeeping after a play: action point, use count, cooldown, play limit, linked cards
        protected void OnPlayed(AEntity effectExecutor, GameObject externalTargetObj, APlayer player)
        {
            if (UseActionPoint && effectExecutor != null)
            {
                // Spends one of the executor's ActionPoints, the point CanPlay required.
                effectExecutor.GetComponent<AGameData>().AdjustBaseValue(cActionPoints, -1f, true);
            }
            if (RefreshUseCountValue > 0)
            {
                // Decrements only under the same RefreshUseCountValue condition that CanPlay uses,
                // so the two stay in step.
                UseCount--;
            }
            int cooldown;
            if (effectExecutor != null && CardTags.GetTagParamAsInt(cCardTagCooldown, out cooldown) && cooldown > 0)
            {
                // Records the current turn; CheckCooldown later subtracts it from the turn count.
                effectExecutor.GetComponent<AGameData>().SetBaseValue(cCooldownDataPrefix + ID, AGame.Instance.TurnCount);
            }
            if (PlayLimit > 0)
            {
                AGameData gd = GetPlayLimitData(player);
                if (gd != null)
                {
                    // Adds 1 to the same counter that GetPlayLimitCount reads through
                    // GetPlayLimitKey.
                    gd.AdjustBaseValue(GetPlayLimitKey(), 1f, true);
                }
            }
            foreach (string linkedID in LinkedCards)
            {
                ACard linked = FindFromText(linkedID);
                if (linked == null)
                {
                    ALogger.LogWarningFormat("Card {0}: linked card {1} not found", ID, linkedID);
                    continue;
                }
                // Each linked card is played as a fresh copy that records this card as
                // LinkCardSource, and it must pass CanPlay with prerequisites and costs checked.
                // Because its Play calls OnPlayed on the copy, its own links run in turn.
                ACard linkedCopy = new ACard(linked);
                linkedCopy.LinkCardSource = this;
                if (linkedCopy.CanPlay(effectExecutor, false, externalTargetObj, true, player) == CanPlayResult.CPR_CanPlay)
                {
                    linkedCopy.Play(effectExecutor, externalTargetObj, player);
                }
            }
        }

        #endregion
    }
}
