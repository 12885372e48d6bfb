/*
 * Holds one card effect's data and turns it into resolved targets and display text. The data is
 * its type, payload, target, trigger, filters and display flags. ResolveTarget fills
 * ResolvedTargetInfo and then always refreshes TooltipResolvedTargetInfo; each pass hands
 * SplitTargetInfo a parameter object built by GetTargetInfoParams. That object carries the cached
 * RandomSeed, so the seed should be set before resolving. SafeSetupDelegates lazily builds the
 * table that maps each effect type to its handler method on this instance. The remaining methods
 * build tooltip, log and target-name strings from the payload and the resolved targets.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;
using UnityEngine.UI;  // Required when Using UI elements.
using System.Xml.Serialization;
using Ceras;

namespace ElveNo
{
    // CardEffect is the wrapper for the effect to apply when the the card finishes resolving.
    [Serializable]
    public partial class ACardEffect
    {
        // defines the general effect type
        public CardEffectType EffectType;

        // defines the payload for the effect, often an operator plus data
        public string Payload;

        /// <summary>
        /// Neither binary nor XML serialization keeps this wrapper. The copy constructor rebuilds
        /// it from Payload, but the parameterless constructor leaves it null until something else
        /// assigns it.
        /// </summary>
        [NonSerialized, XmlIgnore]
        public AStringWrapper PayloadWrapper;

        // extra param needed based on the specific type
        public string PayloadParam;

        // target is which entity or entities the effect hits
        public string Target;

        // some targets take an extra param to fill out
        public string ExtraTargetParam;
        /// <summary>
        /// Starts at -1 unless the data sets it, and is passed unchanged into
        /// ASplitTargetInfoParams.TargetLimit for both the executed and the tooltip target
        /// resolution.
        /// </summary>
        public int TargetLimit = -1;

        // defines what triggers this card effect to activate
        public CardEffectTrigger Trigger;

        // extra param needed based on the specific type
        public string TriggerParam;

        // filters for whether this effect should be applied at all
        [XmlArrayItem(ElementName = "FilterEntry")]
        public List<AFilterEntry> EffectFilters = new List<AFilterEntry>();

        // hides this effect in the tooltip entirely
        public bool Hidden;
        /// <summary>
        /// These display and behaviour flags are copied one by one in the copy constructor.
        /// HiddenInLog and ReverseOnPassive default to true and the rest to false, so a new flag
        /// added here also needs a line there.
        /// </summary>
        public bool HiddenInTooltip;
        public bool HiddenInLog = true;
        public bool ReverseOnPassive = true;
        public bool UseNonTargetedTooltip;
        public bool EvaluateInTooltip;
        public bool DisplayAsPercentage;
        public bool DisplayWithoutOperator;
        public bool HideTargetInTooltip;

        // Special flags the AI to skip evaluation of this effect entirely
        // e.x. Spawn Entity usually because we don't have ability parity right now
        public bool AISkipEvaluation;

        //entity that's executing, cached from launching card effect
        [NonSerialized]
        protected AEntity CurrentExecutor = null;

        //random seed for this effect, cached from launching card effect
        [NonSerialized]
        protected int RandomSeed;

        // this card effect's resolved targets
        [NonSerialized]
        protected ACardTargetInfo ResolvedTargetInfo = null;

        // this card effect's resolved targets, for use with tooltips
        [NonSerialized]
        protected ACardTargetInfo TooltipResolvedTargetInfo;

        //delegates for adjusting stats
        [NonSerialized]
        protected Dictionary<CardEffectType, CardEffectDelegate> EffectDelegates = null;

        // XMLIgnore as this is only used for display in the UI.
        [NonSerialized]
        [XmlIgnore]
        public int CurrentChallengeResult = cSpecialValueChallengeResultUnset;

        private StringBuilder TempTargetDisplaySB = new StringBuilder();

        /// <summary>
        /// A parameterless constructor is needed by XmlSerializer. It leaves every field at its
        /// initializer value: TargetLimit -1, an empty filter list, and the two true-by-default
        /// flags.
        /// </summary>
        public ACardEffect()
        {
        }

        /// <summary>
        /// Builds a fresh effect from the template's data fields so the two can be changed
        /// independently.
        /// </summary>
        public ACardEffect(ACardEffect copyFrom)
        {
            EffectType = copyFrom.EffectType;
            Payload = copyFrom.Payload;
            // A new wrapper is built from the copied Payload string instead of sharing the
            // source's wrapper instance.
            PayloadWrapper = new AStringWrapper(Payload);
            PayloadParam = copyFrom.PayloadParam;
            Target = copyFrom.Target;
            ExtraTargetParam = copyFrom.ExtraTargetParam;
            TargetLimit = copyFrom.TargetLimit;
            Trigger = copyFrom.Trigger;
            TriggerParam = copyFrom.TriggerParam;
            // Each filter entry is recreated rather than the list or its entries being shared.
            // Editing the copy's filters therefore leaves the source untouched. Only Filter and
            // FilterParam are carried over.
            EffectFilters = new List<AFilterEntry>();
            foreach ( AFilterEntry filterEntry in copyFrom.EffectFilters )
            {
                AFilterEntry newFilterEntry = new AFilterEntry();
                newFilterEntry.Filter = filterEntry.Filter;
                newFilterEntry.FilterParam = filterEntry.FilterParam;
                EffectFilters.Add( newFilterEntry );
            }
            // AISkipEvaluation is copied with the other flags. The runtime fields (executor, seed,
            // resolved targets, delegates) start fresh.
            AISkipEvaluation = copyFrom.AISkipEvaluation;
            Hidden = copyFrom.Hidden;
            HiddenInTooltip = copyFrom.HiddenInTooltip;
            HiddenInLog = copyFrom.HiddenInLog;
            ReverseOnPassive = copyFrom.ReverseOnPassive;
            EvaluateInTooltip = copyFrom.EvaluateInTooltip;
            UseNonTargetedTooltip = copyFrom.UseNonTargetedTooltip;
            DisplayAsPercentage = copyFrom.DisplayAsPercentage;
            DisplayWithoutOperator = copyFrom.DisplayWithoutOperator;
            HideTargetInTooltip = copyFrom.HideTargetInTooltip;
        }

        /// <summary>
        /// Returns null until ResolveTarget has run on this instance, because the field starts as
        /// null and only ResolveTarget assigns it.
        /// </summary>
        public ACardTargetInfo GetResolvedTargetInfo()
        {
            return ResolvedTargetInfo;
        }

        /// <summary>
        /// Returns null until ResolveTarget or ResolveTargetForTooltip has run; either one assigns
        /// this field.
        /// </summary>
        public ACardTargetInfo GetTooltipResolvedTargetInfo()
        {
            return TooltipResolvedTargetInfo;
        }

        /// <summary>
        /// Packs the effect's own Target, ExtraTargetParam, TargetLimit and cached RandomSeed
        /// together with the caller's executor, card, player, external object and tooltip flag. Two
        /// calls with the same seed and arguments yield identical parameter sets.
        /// </summary>
        public ASplitTargetInfoParams GetTargetInfoParams(AEntity actionExecutor, ACard fromCard, bool tooltipOnly, APlayer currPlayerOverride, GameObject externalTarget)
        {
            ASplitTargetInfoParams splitTargetInfoParams = new ASplitTargetInfoParams();
            splitTargetInfoParams.RawTarget = Target;
            splitTargetInfoParams.ExtraTargetParam = ExtraTargetParam;
            splitTargetInfoParams.ActionExecutor = actionExecutor;
            splitTargetInfoParams.FromCard = fromCard;
            splitTargetInfoParams.TargetLimit = TargetLimit;
            splitTargetInfoParams.RandomSeed = RandomSeed;
            splitTargetInfoParams.TooltipOnly = tooltipOnly;
            splitTargetInfoParams.ExternalTarget = externalTarget;
            splitTargetInfoParams.CurrentPlayerOverride = currPlayerOverride;
            return splitTargetInfoParams;
        }

        /// <summary>
        /// Idempotent: the table is built only when EffectDelegates is null, so later calls change
        /// nothing. Each entry is bound to this instance's methods, and an effect made by the copy
        /// constructor starts with no table. Dictionary.Add throws if a type is added twice, so
        /// each CardEffectType may appear only once. A type with no entry here has no handler in
        /// the table.
        /// </summary>
        public void SafeSetupDelegates()
        {
            if (EffectDelegates == null)
            {
                EffectDelegates = new Dictionary<CardEffectType, CardEffectDelegate>();
                EffectDelegates.Add(CardEffectType.CE_AdjustGameData, new CardEffectDelegate(this.DoCardEffectAdjustGameData));
                EffectDelegates.Add(CardEffectType.CE_SetStringData, new CardEffectDelegate(this.DoCardEffectSetStringData));
                EffectDelegates.Add(CardEffectType.CE_SpawnEntity, new CardEffectDelegate(this.DoCardEffectSpawnEntity));
                EffectDelegates.Add(CardEffectType.CE_GameOver, new CardEffectDelegate(this.DoCardEffectGameOver));
                EffectDelegates.Add(CardEffectType.CE_EntityMessage, new CardEffectDelegate(this.DoCardEffectEntityMessage));
                EffectDelegates.Add(CardEffectType.CE_AddCard, new CardEffectDelegate(this.DoCardEffectAddCard));
                // CE_AddCardQueued runs the same method as CE_AddCard.
                EffectDelegates.Add(CardEffectType.CE_AddCardQueued, new CardEffectDelegate(this.DoCardEffectAddCard));
                EffectDelegates.Add(CardEffectType.CE_AddCardsByTag, new CardEffectDelegate(this.DoCardEffectAddCardsByTag));
                EffectDelegates.Add(CardEffectType.CE_DrawAddCard, new CardEffectDelegate(this.DoCardEffectDrawAddCard));
                // CE_RemoveCard, CE_RemoveDeckLayer and CE_ReshuffleDeck all route to the same
                // method.
                EffectDelegates.Add(CardEffectType.CE_RemoveCard, new CardEffectDelegate(this.DoCardEffectRemoveCardOrReshuffle));
                EffectDelegates.Add(CardEffectType.CE_RemoveDeckLayer, new CardEffectDelegate(this.DoCardEffectRemoveCardOrReshuffle));
                EffectDelegates.Add(CardEffectType.CE_ReshuffleDeck, new CardEffectDelegate(this.DoCardEffectRemoveCardOrReshuffle));
                EffectDelegates.Add(CardEffectType.CE_DebugLog, new CardEffectDelegate(this.DoCardEffectDebugLog));
                // CE_Tooltip maps to DoCardEffectNoEffect, a different method from the
                // DoCardEffectNone used for CE_None and CE_ProxyTechInfo.
                EffectDelegates.Add(CardEffectType.CE_Tooltip, new CardEffectDelegate(this.DoCardEffectNoEffect));
                EffectDelegates.Add(CardEffectType.CE_DestroyEntity, new CardEffectDelegate(this.DoCardEffectDestroyEntity));
                EffectDelegates.Add(CardEffectType.CE_DestroyRegion, new CardEffectDelegate(this.DoCardEffectDestroyRegion));
                // CE_DrawAndPlay and CE_PlayCard share DoCardEffectPlayCard.
                EffectDelegates.Add(CardEffectType.CE_DrawAndPlay, new CardEffectDelegate(this.DoCardEffectPlayCard));
                EffectDelegates.Add(CardEffectType.CE_PlayCard, new CardEffectDelegate(this.DoCardEffectPlayCard));
                EffectDelegates.Add(CardEffectType.CE_WorldText, new CardEffectDelegate(this.DoCardEffectWorldText));
                EffectDelegates.Add(CardEffectType.CE_RemoveEntitySpawns, new CardEffectDelegate(this.DoCardEffectRemoveEntitySpawns));
                EffectDelegates.Add(CardEffectType.CE_FakeCard, new CardEffectDelegate(this.DoCardEffectFakeCard));
                EffectDelegates.Add(CardEffectType.CE_PopupText, new CardEffectDelegate(this.DoCardEffectPopupText));
                EffectDelegates.Add(CardEffectType.CE_PlaySound, new CardEffectDelegate(this.DoCardEffectPlaySound));
                EffectDelegates.Add(CardEffectType.CE_UseCount, new CardEffectDelegate(this.DoCardEffectUseCount));
                EffectDelegates.Add(CardEffectType.CE_RevealTiles, new CardEffectDelegate(this.DoCardEffectRevealTiles));
                EffectDelegates.Add(CardEffectType.CE_ClearTile, new CardEffectDelegate(this.DoCardEffectClearTile));
                EffectDelegates.Add(CardEffectType.CE_ApplySlotModifier, new CardEffectDelegate(this.DoCardEffectApplySlotModifier));
                EffectDelegates.Add(CardEffectType.CE_ClearSlotModifier, new CardEffectDelegate(this.DoCardEffectClearSlotModifier));
                EffectDelegates.Add(CardEffectType.CE_PlayFX, new CardEffectDelegate(this.DoCardEffectPlayFX));
                EffectDelegates.Add(CardEffectType.CE_GatherResources, new CardEffectDelegate(this.DoCardEffectGatherResources));
                EffectDelegates.Add(CardEffectType.CE_CreateTile, new CardEffectDelegate(this.DoCardEffectCreateTile));
                EffectDelegates.Add(CardEffectType.CE_Special, new CardEffectDelegate(this.DoCardEffectSpecial));
                EffectDelegates.Add(CardEffectType.CE_UnlockContent, new CardEffectDelegate(this.DoCardEffectUnlockContent));
                EffectDelegates.Add(CardEffectType.CE_ResearchTech, new CardEffectDelegate(this.DoCardEffectResearchTech));
                EffectDelegates.Add(CardEffectType.CE_ChooseAge, new CardEffectDelegate(this.DoCardEffectChooseAge));
                EffectDelegates.Add(CardEffectType.CE_ChangeTerritoryControl, new CardEffectDelegate(this.DoCardEffectChangeTerritoryControl));
                EffectDelegates.Add(CardEffectType.CE_RevealHiddenTile, new CardEffectDelegate(this.DoCardEffectRevealHiddenTile));
                EffectDelegates.Add(CardEffectType.CE_RebuildVisuals, new CardEffectDelegate(this.DoCardEffectRebuildVisuals));
                EffectDelegates.Add(CardEffectType.CE_BorderVision, new CardEffectDelegate(this.DoCardEffectBorderVision));
                EffectDelegates.Add(CardEffectType.CE_AssignSpecialization, new CardEffectDelegate(this.DoCardEffectAssignSpecialization));
                EffectDelegates.Add(CardEffectType.CE_RemoveSpecialization, new CardEffectDelegate(this.DoCardEffectRemoveSpecialization));
                EffectDelegates.Add(CardEffectType.CE_RefillCultureMeter, new CardEffectDelegate(this.DoCardEffectRefillCultureMeter));
                EffectDelegates.Add(CardEffectType.CE_ShowDialog, new CardEffectDelegate(this.DoCardEffectShowDialog));
                EffectDelegates.Add(CardEffectType.CE_AdjustPopulation, new CardEffectDelegate(this.DoCardEffectAdjustPopulation));
                EffectDelegates.Add(CardEffectType.CE_CityProduction, new CardEffectDelegate(this.DoCardEffectCityProduction));
                EffectDelegates.Add(CardEffectType.CE_PlayerMessage, new CardEffectDelegate(this.DoCardEffectPlayerMessage));
                EffectDelegates.Add(CardEffectType.CE_DiplomaticRelationship, new CardEffectDelegate(this.DoCardEffectDiplomaticRelationship));
                EffectDelegates.Add(CardEffectType.CE_CrisisHistory, new CardEffectDelegate(this.DoCardEffectCrisisHistory));
                EffectDelegates.Add(CardEffectType.CE_MovementTypeOverride, new CardEffectDelegate(this.DoCardEffectMovementTypeOverride));
                EffectDelegates.Add(CardEffectType.CE_RecalculateMoveCosts, new CardEffectDelegate(this.DoCardEffectRecalculateMoveCosts));
                EffectDelegates.Add(CardEffectType.CE_AddHelpTopic, new CardEffectDelegate(this.DoCardEffectAddHelpTopic));
                EffectDelegates.Add(CardEffectType.CE_InvokePower, new CardEffectDelegate(this.DoCardEffectInvokePower));
                EffectDelegates.Add(CardEffectType.CE_RemoveBuffs, new CardEffectDelegate(this.DoCardEffectRemoveBuffs));
                EffectDelegates.Add(CardEffectType.CE_SpawnLandmark, new CardEffectDelegate(this.DoCardEffectSpawnLandmark));

                EffectDelegates.Add(CardEffectType.CE_ClearAlert, new CardEffectDelegate(this.DoClearAlert));
                EffectDelegates.Add(CardEffectType.CE_CreateAlert, new CardEffectDelegate(this.DoCreateAlert));
                EffectDelegates.Add( CardEffectType.CE_DataAlert, new CardEffectDelegate(this.DoDataAlert) );
                EffectDelegates.Add( CardEffectType.CE_UnitDeploy, new CardEffectDelegate(this.DoUnitDeploy) );
                EffectDelegates.Add(CardEffectType.CE_MessageDialog, new CardEffectDelegate(this.DoMessageDialog));
                EffectDelegates.Add(CardEffectType.CE_PlayerTreaty, new CardEffectDelegate(this.DoCardEffectPlayerTreaty));
                EffectDelegates.Add(CardEffectType.CE_AdjustReligion, new CardEffectDelegate(DoCardEffectAdjustReligion));
                EffectDelegates.Add(CardEffectType.CE_FakeConvertUnits, new CardEffectDelegate(this.DoFakeConvertUnits));
                EffectDelegates.Add(CardEffectType.CE_ChangeTerrain, new CardEffectDelegate(DoChangeTerrain));
                EffectDelegates.Add(CardEffectType.CE_ApplyDamage, new CardEffectDelegate(DoApplyDamage));
                EffectDelegates.Add(CardEffectType.CE_RebuildLighting, new CardEffectDelegate(DoRebuildLighting));

                EffectDelegates.Add(CardEffectType.CE_None, new CardEffectDelegate(this.DoCardEffectNone));  //handle client side for displays/info only

                // do nothing - this one is handled elsewhere.
                EffectDelegates.Add(CardEffectType.CE_ProxyTechInfo, new CardEffectDelegate(DoCardEffectNone));
            }
        }

        // AI only cares about the entity for some of these
        private string GetSpecialEntityTargetTooltip(ACardTargetInfo targetInfo, string effPrefix, string effDataDisplay, ACard fromCard, APlayer overridePlayer)
        {
            // Chooses the text by the special-entity keyword in RawParams[1], which is read
            // without a length check, so RawParams needs at least two entries. Branches that need
            // further parameters check the count first and return a "MISSING PARAM" string instead
            // of indexing past the end.
            if (targetInfo.RawParams[1].Equals(ACardEffect.cSpecialEntityCombatTarget))
            {
                return string.Format(AStringTable.Instance.GetString("Card-CombatTarget-Tooltip"), effPrefix, effDataDisplay);
            }
            else if (targetInfo.RawParams[1].Equals(ACardEffect.cSpecialEntitySource))
            {
                // The source and shared-attachment cases use fixed placeholder names and a literal
                // format, not the string table.
                string entityName = "<SOURCE>";
                return string.Format("{0} {1} on {2}", effPrefix, effDataDisplay, entityName);
            }
            else if (targetInfo.RawParams[1].Equals(ACardEffect.cSpecialEntitySharedAttachments))
            {
                string entityName = "<SHARED>";
                return string.Format("{0} {1} on {2}", effPrefix, effDataDisplay, entityName);
            }
            else if (targetInfo.RawParams[1].Equals(ACardEffect.cSpecialEntityFindByType) || targetInfo.RawParams[1].Equals(ACardEffect.cSpecialEntityFindByTypeForPlayer))
            {
                // FindByType and FindByTypeForPlayer share this branch and need three entries. The
                // raw type name at index 2 is inserted as is, without a display-name lookup.
                if (targetInfo.RawParams.Count < 3)
                {
                    return string.Format("{0} {1} on all of type MISSING PARAM", effPrefix, effDataDisplay);
                }

                return string.Format(AStringTable.Instance.GetString("Card-TargetByType-Tooltip"), effPrefix, effDataDisplay, targetInfo.RawParams[2]);
            }
            else if (targetInfo.RawParams[1].Equals(ACardEffect.cSpecialEntityFindByTypeAtLocation))
            {
                if (targetInfo.RawParams.Count < 4)
                {
                    return string.Format("{0} {1} on all of type at location MISSING PARAM", effPrefix, effDataDisplay);
                }

                // Location branches need four entries: the type or tag at index 2 and a location
                // at index 3, which is turned into a display name through AGame.
                string locationDisplay = AGame.Instance.GetLocationDisplayName(targetInfo.RawParams[3]);
                return string.Format(AStringTable.Instance.GetString("Card-TargetByType-Location-Tooltip"), effPrefix, effDataDisplay, targetInfo.RawParams[2], locationDisplay);
            }
            else if (targetInfo.RawParams[1].Equals(ACardEffect.cSpecialEntityFindByTypeNearestToLocation))
            {
                if (targetInfo.RawParams.Count < 4)
                {
                    return string.Format("{0} {1} on all of type nearest to location MISSING PARAM", effPrefix, effDataDisplay);
                }

                string locationDisplay = AGame.Instance.GetLocationDisplayName(targetInfo.RawParams[3]);
                return string.Format(AStringTable.Instance.GetString("Card-TargetByType-NearLocation-Tooltip"), effPrefix, effDataDisplay, targetInfo.RawParams[2], locationDisplay);
            }
            else if (targetInfo.RawParams[1].Equals(ACardEffect.cSpecialEntityFindByTag))
            {
                if (targetInfo.RawParams.Count < 3)
                {
                    return string.Format("{0} {1} on all of type MISSING PARAM", effPrefix, effDataDisplay);
                }

                string tagDisplay = AGame.Instance.GetTagDisplayName(targetInfo.RawParams[2], true);

                return string.Format(AStringTable.Instance.GetString("Card-TargetByTag-Tooltip"), effPrefix, effDataDisplay, tagDisplay);
            }
            else if (targetInfo.RawParams[1].Equals(ACardEffect.cSpecialEntityFindByTagAtLocation))
            {
                if (targetInfo.RawParams.Count < 4)
                {
                    return string.Format("{0} {1} on all of tag at location MISSING PARAM", effPrefix, effDataDisplay);
                }

                string locationDisplay = AGame.Instance.GetLocationDisplayName(targetInfo.RawParams[3]);
                string tagDisplay = AGame.Instance.GetTagDisplayName(targetInfo.RawParams[2], true);

                return string.Format(AStringTable.Instance.GetString("Card-TargetByTag-Location-Tooltip"), effPrefix, effDataDisplay, tagDisplay, locationDisplay);
            }
            else if (targetInfo.RawParams[1].Equals(ACardEffect.cSpecialEntityFindByTagRadiusFromLocation))
            {
                // Needs five entries. The text uses the tag at index 2 and the radius at index 4
                // verbatim; index 3 must exist to pass the count check but is not shown.
                if (targetInfo.RawParams.Count < 5)
                {
                    return string.Format("{0} {1} on all of tag in radius from location MISSING PARAM", effPrefix, effDataDisplay);
                }

                // Only this branch sanitizes the tag with AGame.SanitizeTag before looking up its
                // display name.
                string tagDisplay = AGame.Instance.GetTagDisplayName(AGame.SanitizeTag(targetInfo.RawParams[2]), true);
                string radiusParam = targetInfo.RawParams[4];

                return string.Format(AStringTable.Instance.GetString("Card-TargetByTag-Radius-Tooltip"), effPrefix, effDataDisplay, tagDisplay, radiusParam);
            }
            else if (targetInfo.RawParams[1].Equals(ACardEffect.cSpecialEntitySubmodule))
            {
                if (targetInfo.RawParams.Count < 3)
                {
                    return string.Format("{0} {1} on submodule MISSING PARAM", effPrefix, effDataDisplay);
                }
                string tagDisplay = AGame.Instance.GetTagDisplayName(targetInfo.RawParams[2], true);

                return string.Format(AStringTable.Instance.GetString("Card-TargetSubmodule-Tooltip"), effPrefix, effDataDisplay, tagDisplay);
            }
            else if (targetInfo.RawParams[1].Equals(ACardEffect.cSpecialEntityReqTarget))
            {
                // Unlike the other branches, this one reads the resolved Targets instead of
                // RawParams. With three targets it shows the first entity's name and the count 2
                // (Targets.Count - 1).
                if (targetInfo.Targets.Count == 0)
                {
                    return string.Format("{0} {1} on MISSING ENTITY BUFFER TARGET", effPrefix, effDataDisplay);
                }
                if (targetInfo.Targets.Count > 1)
                {
                    string entityName = targetInfo.Targets[0].GetComponent<AEntity>().GetDisplayName();
                    return string.Format(AStringTable.Instance.GetString("Game-Misc-ReqTarget-MultipleTargets-CardEffect"), effPrefix, effDataDisplay, entityName, targetInfo.Targets.Count - 1);
                }
                else
                {
                    string entityName = targetInfo.Targets[0].GetComponent<AEntity>().GetDisplayName();
                    return string.Format(AStringTable.Instance.GetString("Game-Misc-ReqTarget-CardEffect"), effPrefix, effDataDisplay, entityName);
                }
            }
            else if (targetInfo.RawParams[1].Equals(ACardEffect.cSpecialEntityCity))
            {
                return string.Format(AStringTable.Instance.GetString("Card-TargetCity-Tooltip"), effPrefix, effDataDisplay);
            }
            else if (targetInfo.RawParams[1].Equals(ACardEffect.cSpecialEntityExecutor))
            {
                return string.Format("{0} {1}", effPrefix, effDataDisplay);
            }
            // Any keyword not matched above falls through to a debug string that echoes
            // RawParams[1].
            return string.Format("Unknown target text {0}", targetInfo.RawParams[1]);
        }

        public void ResolveTarget(AEntity actionExecutor, ACard fromCard, List<string> affectedGameDataValues, APlayer overrideCurrentPlayer, GameObject externalTargetObj, bool tooltipOnly)
        {
            // A null override falls back to the game's current player.
            APlayer currPlayerOverride = overrideCurrentPlayer != null ? overrideCurrentPlayer : AGame.Instance.CurrPlayer;
            ASplitTargetInfoParams paramsMain = GetTargetInfoParams(actionExecutor, fromCard, tooltipOnly, currPlayerOverride, externalTargetObj);

            // The execution pass uses the caller's tooltipOnly flag, while the refresh below
            // always resolves with tooltipOnly set to true.
            ResolvedTargetInfo = SplitTargetInfo(paramsMain);

            // make sure tooltip is refreshed, too.
            ResolveTargetForTooltip(actionExecutor, fromCard, affectedGameDataValues, overrideCurrentPlayer, externalTargetObj);
        }

        /// <summary>
        /// Can be called on its own to refresh only the tooltip targets, leaving ResolvedTargetInfo
        /// as it was.
        /// </summary>
        public void ResolveTargetForTooltip(AEntity actionExecutor, ACard fromCard, List<string> affectedGameDataValues, APlayer overrideCurrentPlayer, GameObject externalTargetObj)
        {
            APlayer currPlayerOverride = overrideCurrentPlayer != null ? overrideCurrentPlayer : AGame.Instance.CurrPlayer;
            ASplitTargetInfoParams paramsTooltip = GetTargetInfoParams(actionExecutor, fromCard, true, currPlayerOverride, externalTargetObj);

            TooltipResolvedTargetInfo = SplitTargetInfo(paramsTooltip);
        }

        // After the effect is complete, allow effect to determine what icon and adjustment numbers should be reported in the log
        // based on adjustment and other miscellaneous effects.
        public string GetCardEffectResourceIconAndAdjustmentText(AEntity actionExecutor, ACard fromCard, APlayer overrideCurrentPlayer, GameObject externalTargetObj
            , out Sprite icon)
        {
            // Only CE_AdjustGameData effects produce text. Every other type returns an empty
            // string with a null icon.
            APlayer currPlayerOverride = overrideCurrentPlayer != null ? overrideCurrentPlayer : AGame.Instance.CurrPlayer;
            // The out parameter must be assigned on every path, so it is cleared before any branch
            // that might load an icon.
            icon = null;
            string str = "";

            if (EffectType == CardEffectType.CE_AdjustGameData)
            {
                // Parses the payload into operator, data and values, with OnSpecialValueLookup
                // supplied for resolving special values.
                ACardOperatorInfo opInfo = SplitOperatorPayloadSpecial(PayloadWrapper, OnSpecialValueLookup, false, actionExecutor, currPlayerOverride, externalTargetObj);

                bool useDefaultTooltipEval = true;

                string outString = "";
                string operatorResourceDisplay = "";
                // A resource-prefixed data key gets its icon loaded; other keys leave icon null.
                // The StartsWith call needs opInfo.Data to be non-null.
                if( opInfo.Data.StartsWith( AGame.cGameDataResourcePrefix ) )
                {
                    icon = AGame.LoadIcon( opInfo.Data );
                }
                // Starts true so that a payload without special-value text always takes the
                // default operator display below.
                if (!string.IsNullOrEmpty(opInfo.SpecialValueText))
                {
                    string specialValueOverrideText = null;
                    // The bool returned here picks the branch below. Its out values supply the
                    // resource display for the non-default branch and optional override text that
                    // becomes the start of the result.
                    useDefaultTooltipEval = OnSpecialValueDisplayText(actionExecutor, opInfo.SpecialValueText, currPlayerOverride, out operatorResourceDisplay, out specialValueOverrideText, "");
                    if (!string.IsNullOrEmpty(specialValueOverrideText))
                    {
                        str = specialValueOverrideText;
                    }
                }

                if (useDefaultTooltipEval)
                {
                    // Default path: formats the operator, data key and the one or two values from
                    // the parsed payload.
                    outString = GetOperatorDisplay(opInfo.Op, opInfo.Data, opInfo.Val, opInfo.Val2);
                }
                else
                {
                    // Non-default path: the special value is looked up again and turned into a
                    // prefix, which is joined with the resource display from the call above.
                    float specialValue = OnSpecialValueLookup(actionExecutor, opInfo.SpecialValueText, currPlayerOverride);
                    string specialValuePrefixText = OnSpecialValuePrefix(opInfo, specialValue);
                    outString = string.Format("{0}{1}", specialValuePrefixText, operatorResourceDisplay);
                }


                // Appended after any override text, so the result is override text followed by the
                // operator or special-value display.
                str += outString;
            }
                
            return str;
        }

        // With the effect's target data, provide a display string
        public string GetTargetDisplayText(APlayer forPlayer, string rawTarget, bool isVerbose, out int resultsCount)
        {
            // resultsCount stays 1 on every path except the verbose tag path, where the tag
            // expansion sets it.
            resultsCount = 1;
            string targetTypeText, targetParam;
            AGame.Split(rawTarget, ',', out targetTypeText, out targetParam);
            CardTargetType targetType;
            // Enum.TryParse without ignoreCase is case-sensitive: "ENTTYPE" parses, while
            // "enttype" fails and returns the "TT PARSE" debug string.
            if (!Enum.TryParse(targetTypeText, out targetType))
            {
                return "TT PARSE - " + targetTypeText + " / " + rawTarget;
            }

            switch (targetType)
            {
                case CardTargetType.ENTTAG:
                    string effectEntityMessage = "";
                    if (isVerbose)
                    {
                        // Verbose tag expansion needs a player. Without one a "NOPLAYER!" marker
                        // and the raw target are returned.
                        if (forPlayer == null)
                        {
                            return "NOPLAYER! " + rawTarget;
                        }

                        effectEntityMessage = forPlayer.GetTagExpansionText(targetParam, TagExpansionFormatType.TEFT_TabbedSeparate, out resultsCount);

                        // When the expansion finds nothing, a string-table "no results" message
                        // replaces the text and resultsCount stays 0 for the caller.
                        if (resultsCount == 0)
                        {
                            effectEntityMessage = AStringTable.Instance.GetString("UI-Misc-TargetEntityTagNoResults");
                        }
                    }
                    else
                    {
                        // The short form sanitizes the tag and shows its display name, ignoring
                        // forPlayer.
                        string tagMessage = targetParam;
                        tagMessage = AGame.SanitizeTag(tagMessage);
                        effectEntityMessage = AGame.Instance.GetTagDisplayName(tagMessage, false);
                    }

                    return effectEntityMessage;
                case CardTargetType.ENTTYPE:
                    return AGame.Instance.GetEntityTypeDisplayName(targetParam);
                // Region targets get a generic string from the string table; the parameter after
                // the comma is not used.
                case CardTargetType.REGION:
                    return AStringTable.Instance.GetString("Card-GenericRegionTarget");
            }

            // Target types that parsed but have no case above return a "_GENERIC_" debug string
            // with the type and raw target.
            return "_GENERIC_ " + targetType.ToString() + " / " + rawTarget;
        }
    }
}
