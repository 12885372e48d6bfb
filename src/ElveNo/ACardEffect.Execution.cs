/*
 * Executes a card effect: ExecuteEffect applies the effect's filters and then dispatches by effect
 * type to a handler that reads Payload and PayloadParam, resolves its targets through
 * SplitTargetInfo or GetEffectTargets, and then changes game data, spawns or destroys entities,
 * moves cards between decks or queues UI. Every handler returns whether it succeeded and sets
 * clearUndoBuffer to say whether undo history must be dropped afterwards. Operator payloads for
 * game data changes are parsed by SplitOperatorPayloadSpecial, which calls back into
 * OnSpecialValueLookup, and the adjust handler sets CurrentChallengeResult and CurrentExecutor
 * only for that parse. PayloadParam is a ';' list of Key:Value entries read through the
 * GetPayloadParamAs helpers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    public partial class ACardEffect
    {
        /// <summary>
        /// Builds the spawn locations from the targets. A player target gives numSpawnsPerRegion
        /// picks around each of its cities. A location target gives itself, and an entity target
        /// gives its current location. Failed picks are logged and skipped, so the list can be
        /// shorter than requested.
        /// </summary>
        private List<ALocation> GenerateSpawnEffectLocations(ACardTargetInfo targetInfo, AEntity effectExecutor, APlayer activePlayer, GameObject externalTargetObj, GameObject standardTargetObj)
        {
            // Locations are collected in target order, and within a player target in city order,
            // so callers spawn in that same order.
            List<ALocation> locations = new List<ALocation>();
            int numSpawnsPerRegion = 1; // spawn this many places in each target region
            int radius = 0;
            // SpawnPerRegion may be a "#NAME" game value of activePlayer, rounded to an int, while
            // SpawnRadius must be a plain integer because the short overload has no game value
            // lookup.
            GetPayloadParamAsInt(cPayloadParamSpawnPerRegion, true, effectExecutor, activePlayer, externalTargetObj, standardTargetObj, out numSpawnsPerRegion);
            GetPayloadParamAsInt(cPayloadParamSpawnRadius, out radius);
            // With a player target that owns 2 cities and SpawnPerRegion 3, the loops below make 6
            // searches and return up to 6 locations; a location or entity target adds at most one
            // entry.
            foreach (GameObject targetIter in targetInfo.Targets)
            {
                APlayer player = targetIter.GetComponent<APlayer>();
                if (player != null)
                {
                    List<ACity> cities = player.GetAllCities();
                    // The filter is rebuilt from ExtraTargetParam for each player target and
                    // decides both the movement type of the tile search and which of the candidate
                    // tiles is accepted.
                    ALocationFilter locationFilter = new ALocationFilter();
                    locationFilter.ParseParams(ExtraTargetParam);
                    MovementType mt = MovementType.MT_Unspecified;
                    // Maps the land/water filter flags to a movement type for the tile search. If
                    // neither flag is set, the type stays MT_Unspecified.
                    if (locationFilter.AllowLand == true && locationFilter.AllowWater == false)
                    {
                        mt = MovementType.MT_Land;
                    }
                    else if (locationFilter.AllowWater == true && locationFilter.AllowLand == false)
                    {
                        mt = MovementType.MT_Water;
                    }
                    else if (locationFilter.AllowLand == true && locationFilter.AllowWater == true)
                    {
                        mt = MovementType.MT_None;
                    }
                    foreach (ACity iter in cities)
                    {
                        AEntityTile iterTile = iter.GetTile();
                        for (int i = 0; i < numSpawnsPerRegion; ++i)
                        {
                            // The tile search runs again for every pick with the same centre,
                            // radius, movement type and player number; only the shuffle below
                            // differs between picks.
                            List<ATileCoord> tileCoords = AMapController.Instance.FindTilesInAreaWithMovementType(iterTile.CurrentLoc.TileCoord, radius, mt, player.PlayerNum);
                            // The candidate tiles are shuffled so that the first tile passing the
                            // filter is a random pick. Repeated picks around the same city can
                            // still land on the same tile.
                            ACard.ShuffleList(tileCoords, null);
                            ALocation location = null;

                            // The first tile whose location passes the filter is taken, and the
                            // remaining candidates are ignored.
                            foreach (ATileCoord tileCoord in tileCoords)
                            {
                                ALocation locIter = AMapController.Instance.GetLocation(tileCoord);
                                if (locationFilter.CheckFilter(locIter))
                                {
                                    location = locIter;
                                    break;
                                }
                            }
                            if (location == null)
                            {
                                ALogger.LogWarning(string.Format("Could not find spawn for {0} near {1}, radius {2}", Payload, iterTile.CurrentLoc.TileCoord.ToString(), radius));
                                continue;
                            }
                            else
                            {
                                locations.Add(location);
                            }
                        }
                    }
                }
                else
                {
                    // A target that is not a player is tried as a location, then as an entity; an
                    // entity without a current location adds nothing and logs nothing.
                    ALocation loc = targetIter.GetComponent<ALocation>();
                    if (loc != null)
                    {
                        locations.Add(loc);
                    }
                    else
                    {
                        AEntity entity = targetIter.GetComponent<AEntity>();
                        if (entity != null)
                        {
                            ALocation entLoc = entity.CurrentLoc;
                            if (entLoc != null)
                            {
                                locations.Add(entLoc);
                            }
                        }
                        else
                        {
                            ALogger.LogWarning("Invalid or unknown target for spawn effect " + Payload + "!");
                        }
                    }
                }
            }
            return locations;
        }

        /// <summary>
        /// Spawns one entity at every location built for the targets. Null locations are skipped.
        /// The method always returns true, even when no location was found or a spawn failed.
        /// </summary>
        private bool DoSpawnEffectPerPlayer(ACardTargetInfo targetInfo, List<string> payloadSplit, AEntity effectExecutor, string entityToSpawn, int forPlayer, GameObject externalTargetObj, List<string> spawnVFXNames)
        {
            // forPlayer is both the owner of the spawns and the active player for the location
            // search, so a "#NAME" SpawnPerRegion reads that player's game value.
            APlayer player = AGame.Instance.GetPlayer(forPlayer);
            List<ALocation> locations = GenerateSpawnEffectLocations(targetInfo, effectExecutor, player, externalTargetObj, null);
            foreach (ALocation loc in locations)
            {
                if (loc == null)
                {
                    continue;
                }
                // Each location gets its own one-target LOC info, so every spawn call places one
                // entity near one spot instead of working over the whole list.
                ACardTargetInfo entityTargetInfo = new ACardTargetInfo();
                entityTargetInfo.TargetType = CardTargetType.LOC;
                entityTargetInfo.Targets.Add(loc.gameObject);
                // With a "prefab,tag" payload the first part is the prefab and entityToSpawn the
                // tag; the spawn limit is 0, the terrain, exclude and magnet tags are empty, and
                // warn-on-failure is passed as true.
                if (payloadSplit.Count >= 2)
                {
                    ACardEffects.ExecuteEffectSpawnPrefab(effectExecutor, payloadSplit[0], entityToSpawn, forPlayer, entityTargetInfo, cDefaultMaxPlacementDist, "", "", 0, "", true, spawnVFXNames);
                }
                else
                {
                    ACardEffects.ExecuteEffectSpawnPrefab(effectExecutor, Payload, "", forPlayer, entityTargetInfo, cDefaultMaxPlacementDist, "", "", 0, "", true, spawnVFXNames);
                }
            }
            return true;
        }

        /// <summary>
        /// Adjusts a game data value on each target, either directly or as a named buff. Returns
        /// false if any target's adjustment or buff creation failed. Targets with no game data are
        /// skipped without affecting the result.
        /// </summary>
        private bool DoCardEffectAdjustGameData(AEntity effectExecutor, ElveNo.ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = false;
            // Set before the operator parse: OnSpecialValueLookup answers "[Challenge]" from
            // CurrentChallengeResult and falls back to CurrentExecutor when it is given no
            // executor.
            CurrentChallengeResult = challengeResult;
            CurrentExecutor = effectExecutor;

            ACardTargetInfo targetInfo = SplitTargetInfo(GetTargetInfoParams(effectExecutor, fromCard, false, activePlayer, externalTarget));
            // The payload has the form "Data,OP,Val[,Val2]"; evaluation is on, so bracketed
            // special values are resolved now through OnSpecialValueLookup.
            ACardOperatorInfo opInfo = SplitOperatorPayloadSpecial(PayloadWrapper, new SpecialDataValueDelegate(OnSpecialValueLookup), true, effectExecutor, activePlayer, externalTarget, null);
            // Either failure ends the effect with false before any target is read.
            if (opInfo == null)
            {
                ALogger.LogWarning("Could not get operator info for " + PayloadWrapper.Value + " in card " + fromCard.ID + "!");
                return false;
            }
            if (opInfo.Data == null)
            {
                ALogger.LogWarning("operator info Data is null for " + PayloadWrapper.Value + " in card " + fromCard.ID + "!");
                return false;
            }
            // The challenge result and executor are only set while the operator payload is parsed.
            // They are reset afterwards, so a later re-parse with op markup does not see them.
            CurrentChallengeResult = cSpecialValueChallengeResultUnset;
            CurrentExecutor = null;

            // Only data keys prefixed "NS_" are expected to be evaluated in a tooltip during the
            // player action phase. Any other key logs a warning but still proceeds.
            if (!opInfo.Data.StartsWith("NS_") && EvaluateInTooltip && AGame.Instance.CurrentPhase == GamePhase.cPhasePlayerAction)
            {
                ALogger.LogWarning(string.Format("Card {0} {1} {2} is doing evaluate on tooltip on an unsafe target {3}!", fromCard.ID, choiceIndex, effectIndex, opInfo.Data));
            }
            // Fallback targets when none are given: the active player for a game value, otherwise
            // the executor. With no executor the list stays empty.
            if (opInfo.IsGameValue)
            {
                if (targetInfo == null)
                {
                    targetInfo = new ACardTargetInfo();
                    targetInfo.Targets.Add(activePlayer.gameObject);
                }
            } else if (targetInfo == null)
            {
                targetInfo = new ACardTargetInfo();
                if (effectExecutor == null)
                {
                    ALogger.LogWarningFormat("CE_AdjustGameData has no target info but also no executor (maybe a story card?)");
                }
                else
                {
                    targetInfo.Targets.Add(effectExecutor.gameObject);
                }
            }

            // some common sense warnings
            if (targetInfo.Targets.Count == 0)
            {
                // These checks only log; an empty target list still reaches the loop below, which
                // then does nothing, and the method returns true.
                bool checkEntBuffer = true;
                // Exempt from the buffer report are a second param EntityWithTagInRadius or
                // FindByTagRadiusFromLocation, a first param ENTTAGREGION, and "LOC,Expedition";
                // for example "ENTTAGREGION,X" logs nothing here.
                if (targetInfo.RawParams.Count >= 2)
                {
                    if (targetInfo.RawParams[1] == cSpecialValueEntityWithTagInRadius ||
                        targetInfo.RawParams[1] == cSpecialEntityFindByTagRadiusFromLocation)
                    {
                        // means that there is no EntityBuffer
                        checkEntBuffer = false;
                    }
                    else if (targetInfo.RawParams[0] == CardTargetType.ENTTAGREGION.ToString())
                    {
                        // we're just dricting the exec to this loc
                        checkEntBuffer = false;
                    }
                    else if (targetInfo.RawParams[0] == CardTargetType.LOC.ToString() &&
                             targetInfo.RawParams[1] == cSpecialLocationExpedition)
                    {
                        checkEntBuffer = false;
                    }
                }
                if (checkEntBuffer)
                {
                    // The buffer is looked up by the same kind of name the ReqTarget case of
                    // SplitTargetInfo uses, built from the card and a player, so the warning shows
                    // whether the requirement step filled it.
                    string bufferName = ACard.GetUniqueEntityBufferName(ACardRequirement.cEntityBufferReqTarget, fromCard, activePlayer);
                    List<AEntity> buffer = AGame.Instance.GetEntityBuffer(bufferName);
                    if (buffer != null)
                    {
                        ALogger.LogWarningFormat(string.Format("CE_AdjustGameData has targetInfo but no targets. card {0}, choice {1}, effect {2}, plr {3} - ent buffer size {4}", fromCard.ID, choiceIndex, effectIndex, activePlayer.PlayerNum, buffer.Count));
                    }
                    else
                    {
                        ALogger.LogWarningFormat(string.Format("CE_AdjustGameData has targetInfo but no targets. card {0}, choice {1}, effect {2}, plr {3} - ent buffer NULL", fromCard.ID, choiceIndex, effectIndex, activePlayer.PlayerNum));
                    }
                }
            }

            bool result = true;

            // Read once for all targets; only when it is set is the operator parsed again for each
            // target.
            bool evalOpMarkup = GetPayloadParamAsBool(cPayloadParamEvaluateOpMarkup);
            foreach (GameObject objIter in targetInfo.Targets)
            {
                // With op markup evaluation on, the operator is re-parsed per target, so values
                // can depend on the current object.
                if (evalOpMarkup)
                {
                    // The target object is passed as the standard target, and
                    // CurrentChallengeResult is already unset here, so a "[Challenge]" value reads
                    // -1 in this parse.
                    opInfo = SplitOperatorPayloadSpecial(PayloadWrapper, new SpecialDataValueDelegate(OnSpecialValueLookup), true, effectExecutor, activePlayer, externalTarget, objIter);
                }
                bool buffResult = false;
                bool addAsBuff = false;
                string buffReplacementName = "";

                // The buff decision runs in steps, each overriding the last: a passive card or a
                // card tagged ForceEffectAsBuff turns it on, ForceEffectNotAsBuff turns it off,
                // ForceBuffName turns it on again with a custom name, and the resource and
                // TemporaryInternal checks below turn it off last.
                if (fromCard != null)
                {
                    if (fromCard.ExecutionType == CardEffectExecutionType.CX_Passive ||
                        fromCard.CardTags.HasTag(cTagForceEffectAsBuff))
                    {
                        addAsBuff = true;
                    }
                }

                // For example "ForceEffectNotAsBuff;ForceBuffName:Aura-[TARGET]" on a passive card
                // still ends as a buff, because ForceBuffName is read after it.
                if (GetPayloadParamAsBool(cPayloadParamForceEffectNotAsBuff))
                {
                    addAsBuff = false;
                }

                string forceBuffParamName;
                if (GetPayloadParamAsString(cPayloadParamForceBuffName, out forceBuffParamName, true))
                {
                    addAsBuff = true;
                    // [TARGET] and [EXEC] in the name are filled per target, so one effect can
                    // create a separately named buff on each target.
                    buffReplacementName = ApplyBuffStringReplacements(forceBuffParamName, objIter, effectExecutor);
                }

                // Resources on players are never buffed, so they change permanently. The
                // temporary-internal parameter also forces a direct change.
                if (addAsBuff)
                {
                    // For example, a passive card adding to a resource changes a player's value
                    // directly, while the same change on an entity still becomes a buff.
                    if (AGame.Instance.IsResource(opInfo.Data) && objIter.GetComponent<APlayer>() != null)
                    {
                        addAsBuff = false; // no temporary resources
                    }
                    if (GetPayloadParamAsBool(cPayloadParamTemporaryInternal))
                    {
                        addAsBuff = false;
                    }
                }

                AGameData gd = null;
                
                // Undo state is captured only outside tooltip evaluation and not for temporary
                // units. It is captured before any change so that the undo restores the prior
                // value.
                bool isRecordedInUndo = !EvaluateInTooltip;
                if (targetInfo.TargetType == CardTargetType.LOC)
                {
                    // For LOC targets the data lives on the tile. A location without a tile is
                    // skipped.
                    AEntityTile tile = objIter.GetComponent<ALocation>().GetTile();
                    if (tile == null)
                    {
                        continue;
                    }
                    gd = tile.GetComponent<AGameData>();
                }
                else
                {
                    gd = objIter.GetComponent<AGameData>();
                    // no undo support for temporary
                    AEntity iterEnt = objIter.GetComponent<AEntity>();
                    if (iterEnt != null && iterEnt.IsTemporaryUnit())
                    {
                        isRecordedInUndo = false;
                    }
                }
                if (gd == null)
                {
                    ALogger.LogWarningFormat("WTF gd is null on objIter {0}", objIter);
                    continue;
                }

                // The undo entry goes to the undo manager of the game's current player, whatever
                // activePlayer is, and nothing is captured when there is no current player or it
                // has no manager.
                if (isRecordedInUndo == true && AGame.Instance.CurrPlayer != null)
                {
                    AUndoManager undoManager = AGame.Instance.CurrPlayer.GetComponent<AUndoManager>();
                    if (undoManager != null)
                    {
                        undoManager.CaptureUndoStateGameData(gd);
                    }
                }

                string clearBuffStr;
                // A clear-buff parameter makes this effect only remove that buff. Nothing is added
                // or changed, and buffResult stays false, so the method returns false.
                if (GetPayloadParamAsString(cPayloadParamClearBuffName, out clearBuffStr, true))
                {
                    string clearBuffName = ApplyBuffStringReplacements(clearBuffStr, objIter, effectExecutor);
                    // The buff name goes through the same [TARGET] and [EXEC] replacement as
                    // ForceBuffName, so a clear can match a buff that was created per target.
                    gd.RemoveBuff(clearBuffName, true);
                    continue;
                }
                else if (addAsBuff)
                {
                    float value = gd.GetFloatValue(opInfo.Data, 0.0f);
                    string buffName = "";
                    if (String.IsNullOrEmpty(buffReplacementName))
                    {
                        // The default name is built from the card ID and the choice and effect
                        // indexes, so replays of the same effect on the same target produce the
                        // same buff name.
                        buffName = ACardEffects.GetBuffEffectName(fromCard.ID, choiceIndex, effectIndex);
                    }
                    else
                    {
                        buffName = buffReplacementName;
                    }
                    
                    // The buff goes on the target object's own game data, even for LOC targets
                    // whose undo capture used the tile's data.
                    AGameData iterGd = objIter.GetComponent<AGameData>();
                    // This runs on the target's own game data before the buff is created on it,
                    // with the same data key.
                    AGame.Instance.SafeSetBuffBaseValue(opInfo.Data, iterGd);

                    // The source name is the card ID followed by "-CardTitle"; for example card
                    // "C12" gives "C12-CardTitle".
                    string srcName = string.Format("{0}-CardTitle", fromCard.ID);

                    // ReverseOnPassive and DisplayAsPercentage are fields of this effect and are
                    // passed through unchanged.
                    ABuff newBuff = ACardEffects.ExecuteEffectAdjustGameDataBuff(iterGd, opInfo, buffName, srcName, ReverseOnPassive, DisplayAsPercentage);
                    // A card duration of 0 or less leaves the buff's default duration unchanged.
                    if (newBuff != null && fromCard.Duration > 0)
                    {
                        iterGd.RefreshBuffDuration(newBuff.ID, fromCard.Duration);
                    }
                    if (newBuff != null)
                    {
                        // The buff's icon is the card's sprite name.
                        newBuff.IconName = fromCard.CardSpriteName;
                        float decayPerTurn;
                        if (GetPayloadParamAsFloat(cPayloadParamBuffDecay, out decayPerTurn))
                        {
                            // Decay is anchored to the target's current effective turn count. A
                            // missing decay limit leaves decayLimit at its out value.
                            int turnNum = AGame.Instance.GetEffectiveTurnCountForObject(objIter);
                            float decayLimit;
                            // GetPayloadParamAsFloat sets its out value to 0 before looking up the
                            // key, so a missing BuffDecayLimit passes 0 to SetDecay.
                            GetPayloadParamAsFloat(cPayloadParamBuffDecayLimit, out decayLimit);
                            // For example "BuffDecay:1;BuffDecayLimit:2" applied when the target's
                            // effective turn count is 8 passes 1, 2 and 8.
                            newBuff.SetDecay(decayPerTurn, decayLimit, turnNum);
                        }
                        buffResult = true;
                    }
                }
                else
                {
                    GameObject execGameObject = null;
                    // The executor's GameObject is passed when there is an executor, and null
                    // otherwise.
                    if (effectExecutor != null)
                    {
                        execGameObject = effectExecutor.gameObject;
                    }
                    if (opInfo == null)
                    {
                        ALogger.LogWarningFormat("super WTF opinfo is null from payload {0}, obj {1}", Payload, objIter);
                        continue;
                    }

                    // Both reads use a default of 0, so a key missing before the change counts as
                    // 0; for example 10 raised by ADD 5 reads 15 afterwards and gives a change of
                    // 5.
                    float valueBeforeChange = gd.GetFloatValue(opInfo.Data, 0.0f);
                    // ForceFloorValue is true when the key is given with no value, with "true", or
                    // with any text other than "false" or "0".
                    bool forceFloorValue = GetPayloadParamAsBool(cPayloadParamForceFloorValue);
                    buffResult = ACardEffects.ExecuteEffectAdjustGameData(gd, opInfo, execGameObject, fromCard, forceFloorValue);
                    float newValue = gd.GetFloatValue(opInfo.Data, 0f);

                    // The change is measured after the operator is applied, so sound, entity and
                    // notification hooks see the real delta, including any floor clamping.
                    float valueChange = newValue - valueBeforeChange;
                    ASoundManager.Instance.OnGameDataChange(objIter, opInfo.Data, valueChange);
                    ACardEffects.SendGameDataChangeNotifications(objIter, opInfo.Data, valueChange);
                    // A change of 0 shows no popup or flyoff, but the sound and notification calls
                    // above have already run with 0.
                    if (valueChange != 0.0f)
                    {
                        APlayer iterPlayer = objIter.GetComponent<APlayer>();
                        // Popups and flyoffs show only when the target is the player being
                        // visualized; entity and location targets never reach them.
                        if (iterPlayer != null && iterPlayer.PlayerNum == AGame.Instance.GetVisualizedPlayerNum())
                        {
                            string notifyParam;
                            if (GetPayloadParamAsString(cPayloadParamPopupNotify, out notifyParam, true))
                            {
                                // The popup receives both the value before and the value after the
                                // change, along with the card.
                                AUIManager.Instance.ShowGameDataNotification(notifyParam, opInfo.Data, valueBeforeChange, newValue, fromCard);
                            }

                            string flyoffNotifyParam;
                            if (GetPayloadParamAsString(cPayloadParamFlyoffNotify, out flyoffNotifyParam, true))
                            {
                                GameObject flyoffTargetObj = null;
                                // "EXEC" puts the flyoff on the current target object, not on the
                                // executor; "EXTTARGET" uses the external target, and any other
                                // value shows nothing.
                                if (flyoffNotifyParam == "EXEC")
                                {
                                    flyoffTargetObj = objIter;
                                } else if (flyoffNotifyParam == "EXTTARGET")
                                {
                                    flyoffTargetObj = externalTarget;
                                }
                                // The data key must have at least three characters or Remove
                                // throws; for example "XX_Wood" looks up "Game-Resource-Wood".
                                if (flyoffTargetObj != null)
                                {
                                    // Strips the first three characters of the data key to form
                                    // the string-table key. The text always shows a "+" even for
                                    // negative changes.
                                    string flyoffText = string.Format("+{0} {1}", valueChange, AStringTable.Instance.GetString("Game-Resource-" + opInfo.Data.Remove(0, 3)));
                                    AGame.Instance.CreateTextFlyoff(flyoffText, flyoffTargetObj);
                                }
                            }
                        }
                    }
                }

                // Targets left through continue, such as one with no tile, no game data or a
                // cleared buff, skip this check and leave result unchanged.
                if (!buffResult)
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Payload "key,value" sets the string, "key,DELETE" removes the key and "key,value,MULTI"
        /// appends under a numbered key, on each target's game data; once the payload has two or
        /// three parts the method returns true.
        /// </summary>
        private bool DoCardEffectSetStringData(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            // Defaults to clearing undo. Only a plain set from a card tagged as undoable keeps the
            // buffer.
            clearUndoBuffer = true;
            ACardTargetInfo targetInfo = SplitTargetInfo(GetTargetInfoParams(effectExecutor, fromCard, false, activePlayer, externalTarget));
            List<string> payloadSplit = AGame.Split(Payload, ',');
            // A payload such as "Name" or "a,b,c,d" is rejected before any target is read.
            if (payloadSplit.Count != 2 && payloadSplit.Count != 3)
            {
                ALogger.LogWarningFormat("Bad payload {0}", Payload);
                return false;
            }

            // Multi mode appends the value under the first free "key-N" slot. A slot counts as
            // free when it is missing or holds an empty string. After 1000 filled slots, nothing
            // is written.
            bool multiValue = false;
            // A third part other than MULTI is ignored, so "Name,DELETE,X" still deletes and
            // "Name,Elf,X" still sets.
            if (payloadSplit.Count == 3 && payloadSplit[2] == cSpecialSetStringParamMulti)
            {
                multiValue = true;
            }

            foreach (GameObject gameObject in targetInfo.Targets)
            {
                AGameData gd = gameObject.GetComponent<AGameData>();
                if (!multiValue)
                {
                    // DELETE is recognised only as the second part and only without MULTI; with
                    // MULTI it is stored as a value like any other.
                    if (payloadSplit[1] == cSpecialSetStringParamDelete)
                    {
                        gd.RemoveStringValue(payloadSplit[0]);
                    }
                    else
                    {
                        if (fromCard != null && fromCard.CardTags.HasTag(ACard.cCardTagCanUndo))
                        {
                            clearUndoBuffer = false;
                        }

                        gd.SetBaseValue(payloadSplit[0], payloadSplit[1]);
                        // Only a plain set notifies the player through OnGameDataStringChange;
                        // deletes and MULTI appends do not.
                        APlayer plr = gameObject.GetComponent<APlayer>();
                        if (plr != null)
                        {
                            plr.OnGameDataStringChange(payloadSplit[0]);
                        }
                    }
                } else
                {
                    int maxCount = 1000;
                    int totalCount = 0;
                    // For example, with "Visited-0" and "Visited-1" filled and "Visited-2"
                    // missing, "Visited,Forest,MULTI" writes Forest to "Visited-2"; an emptied
                    // slot in the middle is reused before any later one.
                    while (totalCount < maxCount)
                    {
                        string key = string.Format("{0}-{1}", payloadSplit[0], totalCount);
                        if (gd.HasKey(key, true) && !String.IsNullOrEmpty(gd.GetStringValue(key)))
                        {
                            ++totalCount;
                        } else
                        {
                            gd.SetBaseValue(key, payloadSplit[1]);
                            break;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Spawns the entity named by a "prefab,tag" payload at the targets, with owner, distance,
        /// terrain, limit and weighting taken from PayloadParam; PLAYER targets are handed to
        /// DoSpawnEffectPerPlayer instead.
        /// </summary>
        private bool DoCardEffectSpawnEntity(AEntity effectExecutor, ElveNo.ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            // A spawn does not ask for the undo buffer to be cleared; the created entity is
            // recorded as an undo step below instead.
            clearUndoBuffer = false;
            ACardTargetInfo targetInfo = SplitTargetInfo(GetTargetInfoParams(effectExecutor, fromCard, false, activePlayer, externalTarget));
            List<string> payloadSplit = AGame.Split(Payload, ',');
            if (payloadSplit.Count < 2)
            {
                ALogger.LogWarning("Malformed CE_SpawnEntity payload " + Payload);
                return false;
            }

            // Undo is recorded on the current player's manager, which may differ from the active
            // player passed in.
            APlayer player = AGame.Instance.CurrPlayer;
            AUndoManager undoManager = null;
            if (player != null)
            {
                undoManager = player.GetComponent<AUndoManager>();
            }
            string entTag = payloadSplit[1];

            // A tag in brackets such as "[NextUnit]" is read from the executor's and then the
            // active player's string data; if neither holds it, the bracketed text itself stays
            // the tag.
            if (entTag.StartsWith("["))
            {
                entTag = GetValueBracketNotationString(payloadSplit[1], effectExecutor, activePlayer, externalTarget);
            }

            GameObject spawnedObj = null;
            // The owner is the executor's player if there is one, otherwise the active player.
            // "NEUTRAL" forces player 0. "LOCOWNER" uses the owner of the executor's location and
            // fails without one.
            int ownPlayerNum = -1;
            if (effectExecutor != null)
            {
                ownPlayerNum = effectExecutor.PlayerNum;
            }
            else
            {
                ownPlayerNum = activePlayer.PlayerNum;
            }
            string ownerTag;
            // Any SpawnEntityPlayer value other than NEUTRAL or LOCOWNER keeps the default owner.
            if (GetPayloadParamAsString(cPayloadParamSpawnEntityPlayer, out ownerTag, true))
            {
                if (ownerTag == "NEUTRAL")
                {
                    ownPlayerNum = 0;
                } else if (ownerTag == "LOCOWNER")
                {
                    if (effectExecutor == null)
                    {
                        ALogger.LogWarning("Cannot use SpawnEntityPlayer:LOCOWNER with a null executor!");
                        return false;
                    }
                    if (effectExecutor.CurrentLoc == null)
                    {
                        ALogger.LogWarning("Cannot use SpawnEntityplayer:LOCOWNER with an executor with no location (maybe contained?)");
                        return false;
                    }
                    ownPlayerNum = effectExecutor.CurrentLoc.PlayerNum;
                }
            }

            string spawnVfxParam;
            GetPayloadParamAsString(cPayloadParamSpawnVFX, out spawnVfxParam, true);
            // SpawnVFX lists effect names separated by '|'; they are passed to every spawn call,
            // the per-player ones included.
            List<string> spawnVFXNames = AGame.Split(spawnVfxParam, '|');

            // A PLAYER target type returns early, so the count, distance, terrain, exclude, magnet
            // and limit parameters below never apply to per-player spawns.
            if (targetInfo.TargetType == CardTargetType.PLAYER)
            {
                // for spawn entity cards, since we dont have a buffer, we will just loop ourselves here and call per player
                // this does mean that not only does each players get their own spawns, but they also pass their own player turn
                return DoSpawnEffectPerPlayer(targetInfo, payloadSplit, effectExecutor, entTag, ownPlayerNum, externalTarget, spawnVFXNames);
            }

            int spawnCountNum;
            // The count reads 0 when the parameter is absent, so only an explicit 1, or a "#NAME"
            // game value that rounds to 1, turns on the weighted pick below.
            GetPayloadParamAsInt(cPayloadParamWeightedMultiValString, true, effectExecutor, activePlayer, externalTarget, null, out spawnCountNum);

            int maxSpawnDistance;
            GetPayloadParamAsInt(cPayloadParamMaxSpawnDistance, true, effectExecutor, activePlayer, externalTarget, (GameObject)null, out maxSpawnDistance);
            string requiredTerrainTag;
            // The terrain, exclude and magnet tags read as empty strings when absent, and only the
            // terrain tag is sanitized before use.
            GetPayloadParamAsString(cPayloadParamSpawnRequiredTerrainTag, out requiredTerrainTag, true);
            string excludeTag;
            GetPayloadParamAsString(cPayloadParamSpawnExcludeTag, out excludeTag, true);
            string magnetTag;
            GetPayloadParamAsString(cPayloadParamSpawnMagnetTag, out magnetTag, true);
            float boostAquaticWeights;
            // BoostAquaticWeights reads 0 when absent, which skips the lake weighting below.
            GetPayloadParamAsFloat(cPayloadParamBoostAquaticWeights, out boostAquaticWeights);
            if (!string.IsNullOrEmpty(requiredTerrainTag))
            {
                requiredTerrainTag = AGame.SanitizeTag(requiredTerrainTag);
            }
            // A max distance of 0 means "use the default". A negative value clamps to 0, which
            // allows placement only on the target itself.
            if (maxSpawnDistance == 0)
            {
                // An absent MaxSpawnDistance also reads 0, so it becomes the default of 3 tiles.
                maxSpawnDistance = cDefaultMaxPlacementDist;
            }
            else if (maxSpawnDistance < 0)
            {
                maxSpawnDistance = 0;
            }

            // Read as a bool, so "WarnOnFailure" given with no value counts as on; the flag is
            // passed to the spawn call and also decides the result at the end.
            bool warnOnFailure = GetPayloadParamAsBool(cPayloadParamWarnOnFailure); ;

            int limitCount;
            // SpawnLimit reads 0 when absent and is passed on unchanged.
            GetPayloadParamAsInt(cPayloadParamSpawnLimit, true, effectExecutor, activePlayer, externalTarget, (GameObject)null, out limitCount);

            // The weighting uses the spawning owner's transport regions and, for a single spawn,
            // the owner's game data, not the active player's.
            APlayer spawnPlayer = AGame.Instance.GetPlayer(ownPlayerNum);
            Func<string, float> entityPreviewWeightModifierCB = null;
            if (effectExecutor != null && effectExecutor.CurrentLoc != null &&
                !Mathf.Approximately(boostAquaticWeights, 0f))
            {
                List<ALocation> adjacentLocs = effectExecutor.CurrentLoc.GetAdjacentLocations();

                // Compute lake bias for spawn results
                float averageShoreLakeBiasPerTile = 0f;
                int maxWaterTransportRegionSize = 0;
                // Only adjacent tiles whose terrain carries the water movement tag count; one pass
                // gathers both the sum of their biases and the size of their largest water region.
                foreach (var tileIter in adjacentLocs)
                {
                    if (tileIter.GetTerrainType().HasTag(AEntityCharacter.cTerrainTagWaterMovement))
                    {
                        int transportRegion = tileIter.GetTransportRegion(spawnPlayer.PlayerNum);
                        int regionTileCount = spawnPlayer.GetTransportRegionNumTiles(transportRegion);

                        if (regionTileCount > maxWaterTransportRegionSize)
                        {
                            maxWaterTransportRegionSize = regionTileCount;
                        }

                        // Bias ramps linearly from 0 at a 12-tile water region to 1 at 50 tiles or
                        // more. For example, a 31-tile region gives 0.5.
                        var lakeBiasValueForTile = Mathf.InverseLerp(12f, 50f, regionTileCount);
                        averageShoreLakeBiasPerTile += lakeBiasValueForTile;

                    }
                }
                // For example, two water neighbours in a 31-tile region sum to 1.0, divide to
                // about 0.33 and, with a boost of 2, give about 0.67; the largest region is 31
                // tiles, so the small-region rule does not apply.
                const int waterTransportRegionMax = 3;
                // The summed per-tile bias is divided by a fixed 3, not by the number of water
                // neighbours. So three adjacent tiles of a 50+ region reach 1.0, while a single
                // such tile gives about 0.33.
                averageShoreLakeBiasPerTile /= waterTransportRegionMax;
                // The averaged bias is clamped to 0..1 and then scaled by the boost parameter. For
                // example, an average of 0.5 with a boost of 2 gives 1.0.
                var netLakeBiasValue = Mathf.Clamp01(averageShoreLakeBiasPerTile) * boostAquaticWeights;
                
                // If the largest adjacent water region is small (1 to 11 tiles), the computed bias
                // is replaced entirely by a ramp from 3 to 12 tiles, and the boost parameter is
                // ignored. For example, a 3-tile pond gives 0, so water units get zero weight, and
                // 7.5 tiles gives 0.5.
                if (maxWaterTransportRegionSize > 0 && maxWaterTransportRegionSize < 12)
                {
                    netLakeBiasValue = Mathf.InverseLerp(3f, 12f, maxWaterTransportRegionSize);
                }

                // Weight multiplier used when picking from the weighted list. Entities tagged for
                // water movement get the lake bias, and every other entity keeps weight 1. The
                // callback stays null when there is no executor location or the boost is about
                // zero, so weights are left unchanged.
                entityPreviewWeightModifierCB = x =>
                {
                    // With no water neighbour at all, the largest region stays 0, the small-region
                    // rule is skipped and the bias is 0 times the boost, so water-movement
                    // entities get weight 0 while the boost is on.
                    var entInfo = AEntityInfoManager.Instance.Get(x);
                    if (entInfo != null && entInfo.HasTag(AEntityCharacter.cTerrainTagWaterMovement))
                    {
                        return netLakeBiasValue;
                    }

                    return 1f;
                };
            }

            if (payloadSplit.Count >= 2)
            {
                // The weighted pick from the player's game data happens only when exactly one
                // spawn is requested. In every other case the tag is passed through as it stands.
                if (spawnPlayer != null && spawnCountNum == 1)
                {
                    var gameDataComponent = spawnPlayer.GetComponent<AGameData>();
                    // The tag's entry in the owner's game data is resolved to one value by
                    // weighted pick and replaces the tag; when the callback is set, it scales each
                    // candidate's weight by entity name.
                    entTag = gameDataComponent.GetWeightedMultiValString(entTag, entityPreviewWeightModifierCB);
                }
                
                spawnedObj = ACardEffects.ExecuteEffectSpawnPrefab(effectExecutor, payloadSplit[0], entTag, ownPlayerNum, targetInfo, maxSpawnDistance, requiredTerrainTag, excludeTag, limitCount, magnetTag, warnOnFailure, spawnVFXNames);
            }
            else
            {
                spawnedObj = ACardEffects.ExecuteEffectSpawnPrefab(effectExecutor, Payload, "", ownPlayerNum, targetInfo, maxSpawnDistance, requiredTerrainTag, excludeTag, limitCount, magnetTag, warnOnFailure, spawnVFXNames);
            }

            // A failed spawn still counts as success unless warn-on-failure is set.
            if (spawnedObj != null)
            {
                AEntity spawnedEnt = spawnedObj.GetComponent<AEntity>();
                if (undoManager != null)
                {
                    // The spawn is recorded on the current player's undo manager so that an undo
                    // can remove the new entity.
                    undoManager.CaptureUndoEntityCreate(spawnedEnt);
                }
                // The camera only follows visible spawns owned by the human player who is being
                // visualized.
                if (!Hidden && spawnedEnt.GetPlayer().PlayerType == APlayerType.PT_Human && spawnedEnt.PlayerNum == AGame.Instance.GetVisualizedPlayerNum())
                {
                    AInputHandler.Instance.CameraLookAt(spawnedEnt.CurrentLoc, AInputHandler.cCameraStandardInterpolationTime);
                }
                return true;
            }
            else if (warnOnFailure == false)
            {
                return true;
            }
            // Reached only when nothing spawned and WarnOnFailure is on.
            ALogger.LogWarningFormat("card effect {0} failed from card {1}, choice {2}, effect {3}", EffectType.ToString(), fromCard.ID, choiceIndex, effectIndex);
            return false;
        }

        /// <summary>
        /// Ends the game with Payload appended to the win or lose prefix; for example Payload
        /// "Conquest" gives the win prefix followed by "Conquest".
        /// </summary>
        private bool DoCardEffectGameOver(AEntity effectExecutor, ElveNo.ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            ACardTargetInfo targetInfo = SplitTargetInfo(GetTargetInfoParams(effectExecutor, fromCard, false, activePlayer, externalTarget));
            // SplitTargetInfo returns null for an empty target text, and the effect then fails
            // without a log.
            if (targetInfo == null)
            {
                return false;
            }
            if (targetInfo.TargetType != CardTargetType.PLAYER)
            {
                ALogger.LogWarning(string.Format("CE_GameOver requires target CardTargetType.PLAYER, got {0}", targetInfo.TargetType));
                return false;
            }
            foreach (GameObject objIter in targetInfo.Targets)
            {
                APlayer plr = objIter.GetComponent<APlayer>();
                // The first visualized target player wins. If no target is visualized, the game
                // ends as a loss for the active player, or for the visualized player when there is
                // no active player.
                if (plr.IsVisualized())
                {
                    AGame.Instance.GameOver(AGame.cGameOverWinPrefix + Payload, plr, false);
                    return true;
                }
            }
            APlayer visPlayer = activePlayer;
            if (visPlayer == null)
            {
                visPlayer = AGame.Instance.GetVisualizedPlayer();
            }
            AGame.Instance.GameOver(AGame.cGameOverLosePrefix + Payload, visPlayer, false);
            return true;
        }

        private bool DoCardEffectEntityMessage(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            ACardTargetInfo targetInfo = SplitTargetInfo(GetTargetInfoParams(effectExecutor, fromCard, false, activePlayer, externalTarget));
            // Every target must carry an AEntity, since CardEffectMessage is called on that
            // component directly.
            foreach (GameObject objIter in targetInfo.Targets)
            {
                objIter.GetComponent<AEntity>().CardEffectMessage(Payload);
            }
            return true;
        }

        private bool DoCardEffectAddCard(AEntity effectExecutor, ElveNo.ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            // Payload is "card[,extra]"; the extra text goes to the queued card's ExtraInfo or to
            // the immediate add, and any parts after the second are ignored.
            List<string> payloadSplit = AGame.Split(Payload, ',');
            string newCardStr = payloadSplit[0];

            string cardExtraInfo = "";
            if (payloadSplit.Count > 1)
            {
                cardExtraInfo = payloadSplit[1];
            }
            ADeck fromDeck;
            // FindFromText also reports the deck the card was found in, which the queued card
            // keeps as FromDeck.
            ACard card = ACard.FindFromText(newCardStr, out fromDeck);
            if (card == null)
            {
                ALogger.LogWarningFormat("Effect {0} could not find card {1}!", EffectType, newCardStr);
                return false;
            }
            // The queued variant defers the card play to the game's card queue. The other path
            // adds the card immediately.
            if (EffectType == CardEffectType.CE_AddCardQueued)
            {
                // The queued card copies this effect's Target and TargetLimit so the deferred play
                // resolves its own targets, and it is played as CPT_Item for the active player.
                AQueuedCard queuedCard = new AQueuedCard();
                queuedCard.Entity = effectExecutor;
                queuedCard.Target = Target;
                queuedCard.TargetLimit = TargetLimit;
                queuedCard.ExtraInfo = cardExtraInfo;
                queuedCard.Card = card;
                queuedCard.PlayType = CardPlayType.CPT_Item;
                queuedCard.FromDeck = fromDeck;
                queuedCard.PlayerNum = activePlayer.PlayerNum;
                AGame.Instance.AddToCardQueue(queuedCard);
            }
            else
            {
                ACardEffects.ExecuteEffectAddCard(effectExecutor, Target, cardExtraInfo, card, TargetLimit, externalTarget, activePlayer);
            }

            return true;
        }

        private bool DoCardEffectAddCardsByTag(AEntity effectExecutor, ElveNo.ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            List<string> payloadSplit = AGame.Split(Payload, ',');
            // Payload is "sourceDeck,tag"; any other shape fails.
            if (payloadSplit.Count != 2)
            {
                ALogger.LogWarningFormat("invalid Payload {0} for {1}", Payload, EffectType);
                return false;
            }

            int playerNum = activePlayer.PlayerNum;
            ADeck fromDeck = ADeckManager.Instance.GetDeck(payloadSplit[0]);
            string deckTargetString = Target;
            // Strips the "DECK" prefix and the one separator character after it to get the deck
            // name.
            if (deckTargetString.StartsWith(CardTargetType.DECK.ToString()))
            {
                // For example a Target of "DECK:Events" gives "Events", and the target deck is
                // then the active player's deck of that name.
                deckTargetString = deckTargetString.Remove(0, CardTargetType.DECK.ToString().Length + 1);
            }
            ADeck targetDeck = ADeckManager.Instance.GetDeckByPlayer(deckTargetString, false, playerNum);
            string tag = AGame.SanitizeTag(payloadSplit[1]);
            // Only the definition zone is searched and copied into, so the source deck keeps its
            // cards and the target deck gains copies.
            foreach (ACard cardIter in fromDeck.FindAllByTag(tag, DeckZone.DZ_Definition))
            {
                targetDeck.AddCardCopy(cardIter, DeckZone.DZ_Definition);
            }
            // Reshuffles after the copies are added so they are mixed into the draw order.
            targetDeck.ResetShuffle();
            return true;
        }

        private bool DoCardEffectDrawAddCard(AEntity effectExecutor, ElveNo.ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            // Payload is "deck[,count[,tag]]"; for example "Events,3,+Magic" draws up to three
            // cards filtered by the tag "Magic".
            List<string> payloadSplit = AGame.Split(Payload, ',');

            // The count is parsed with int.Parse, so a non-numeric second field throws. A leading
            // "+" on the tag is dropped.
            int numCards = 1;
            if (payloadSplit.Count > 1)
            {
                numCards = int.Parse(payloadSplit[1]);
            }

            string tag = "";
            if (payloadSplit.Count > 2)
            {
                tag = payloadSplit[2];
                if (tag.StartsWith("+"))
                {
                    tag = tag.Remove(0, 1);
                }
            }

            ADeck deck = ADeckManager.Instance.GetDeck(payloadSplit[0]);
            if (deck == null)
            {
                ALogger.LogWarningFormat("CE_DrawAddCard - invalid deck payload {0}", Payload);
                return false;
            }

            // More than one card opens a selection dialog with whatever was drawn, which may be
            // fewer than requested or none. Exactly one card is queued directly and fails if the
            // deck gives nothing.
            if (numCards > 1)
            {
                List<ACard> cards = new List<ACard>();
                for (int i = 0; i < numCards; ++i)
                {
                    ACard card = deck.DrawFiltered(tag, activePlayer);
                    if (card == null)
                    {
                        ALogger.LogWarningFormat("CE_DrawAddCard - (multi) attempt to draw from deck {0} with tag \"{1}\" but found no result", payloadSplit[0], tag);
                        break;
                    }
                    cards.Add(card);
                }
                int multiSelectPlayer = activePlayer.PlayerNum;
                AUIManager.Instance.ShowMultiCardDialog(cards, multiSelectPlayer, effectExecutor, CardPlayType.CPT_Item, deck, "UI-CardDialog-Select", AUIManager.Instance.OnDrawAddCardMultiSelected);
                // The dialog data keeps this effect and the executor's GameObject, so this path
                // expects an executor.
                AUIManager.Instance.SetMultiCardDialogData(this, effectExecutor.gameObject);
            }
            else
            {
                // A count of 0 or less also takes this branch and draws one card.
                ACard result = deck.DrawFiltered(tag, activePlayer);
                if (result == null)
                {
                    ALogger.LogWarningFormat("CE_DrawAddCard - attempt to draw from deck {0} but it was empty", payloadSplit[0]);
                    return false;
                }
                AQueuedCard queuedCard = new AQueuedCard();
                queuedCard.Entity = effectExecutor;
                queuedCard.Card = result;
                queuedCard.Target = Target;
                queuedCard.PlayType = CardPlayType.CPT_Item;
                // FromDeck is the deck drawn from, where AddCard instead takes it from
                // FindFromText.
                queuedCard.FromDeck = deck;

                queuedCard.PlayerNum = activePlayer.PlayerNum;
                AGame.Instance.AddToCardQueue(queuedCard);
            }
            return true;
        }

        private bool DoCardEffectRemoveCardOrReshuffle(AEntity effectExecutor, ElveNo.ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            // Payload is "cardOrLayer,deckSelector"; the second part picks the target decks
            // together with Target and TargetLimit, and the reshuffle ignores the first part.
            List<string> payloadSplit = AGame.Split(Payload, ',');
            if (payloadSplit.Count != 2)
            {
                ALogger.LogWarningFormat("{1} bad payload {0}", EffectType.ToString(), Payload);
                return false;
            }

            List<ADeck> targetDecks = ADeckManager.Instance.GetTargetDecks(Target, effectExecutor, fromCard, TargetLimit, payloadSplit[1], externalTarget, activePlayer);

            string cardOrLayerParam;
            // "SELF" means the card that owns this effect.
            if (payloadSplit[0] == "SELF")
            {
                cardOrLayerParam = fromCard.ID;
            }
            else
            {
                cardOrLayerParam = payloadSplit[0];
            }
            if (EffectType == CardEffectType.CE_RemoveCard)
            {
                ACardEffects.ExecuteEffectRemoveCard(targetDecks, cardOrLayerParam);
            }
            else if (EffectType == CardEffectType.CE_RemoveDeckLayer)
            {
                int byLayerAsInt;
                // For example "2" removes deck layer 2; non-numeric text, including "SELF" after
                // it becomes a card ID, fails here.
                if (!int.TryParse(cardOrLayerParam, out byLayerAsInt))
                {
                    ALogger.LogWarningFormat("CE_RemoveDeckLayer could not parse deck layer {0}", cardOrLayerParam);
                    return false;
                }
                ACardEffects.ExecuteEffectRemoveDeckLayer(targetDecks, byLayerAsInt);
            }
            else if (EffectType == CardEffectType.CE_ReshuffleDeck)
            {
                ACardEffects.ExecuteEffectReshuffleDeck(targetDecks);
            }
            // Any other effect type reaching this method changes nothing and still returns true.
            return true;
        }

        // Default distance (in tiles) a spawned entity may be placed from its target
        public const int cDefaultMaxPlacementDist = 3;
        // CurrentChallengeResult before a challenge is rolled
        public const int cSpecialValueChallengeResultUnset = -1;

        // Special entity and location targets (second target param)
        public static string cSpecialEntityCombatTarget = "CombatTarget";
        public static string cSpecialEntitySource = "Source";
        public static string cSpecialEntitySharedAttachments = "SharedAttachments";
        public static string cSpecialEntityFindByType = "FindByType";
        public static string cSpecialEntityFindByTypeForPlayer = "FindByTypeForPlayer";
        public static string cSpecialEntityFindByTypeAtLocation = "FindByTypeAtLocation";
        public static string cSpecialEntityFindByTypeNearestToLocation = "FindByTypeNearestToLocation";
        public static string cSpecialEntityFindByTag = "FindByTag";
        public static string cSpecialEntityFindByTagAtLocation = "FindByTagAtLocation";
        public static string cSpecialEntityFindByTagRadiusFromLocation = "FindByTagRadiusFromLocation";
        public static string cSpecialEntitySubmodule = "Submodule";
        /// <summary>
        /// ReqTarget reads the entity buffer filled for the card's requirement, named from the card
        /// and the current player.
        /// </summary>
        public static string cSpecialEntityReqTarget = "ReqTarget";
        public static string cSpecialEntityCity = "City";
        public static string cSpecialEntityExecutor = "Executor";
        public static string cSpecialValueEntityWithTagInRadius = "EntityWithTagInRadius";
        public static string cSpecialLocationExpedition = "Expedition";

        // Payload params (PayloadParam keys)
        public static string cPayloadParamSpawnPerRegion = "SpawnPerRegion";
        public static string cPayloadParamSpawnRadius = "SpawnRadius";
        public static string cPayloadParamEvaluateOpMarkup = "EvaluateOpMarkup";
        public static string cPayloadParamForceEffectNotAsBuff = "ForceEffectNotAsBuff";
        public static string cPayloadParamForceBuffName = "ForceBuffName";
        public static string cPayloadParamTemporaryInternal = "TemporaryInternal";
        public static string cPayloadParamClearBuffName = "ClearBuffName";
        public static string cPayloadParamBuffDecay = "BuffDecay";
        public static string cPayloadParamBuffDecayLimit = "BuffDecayLimit";
        public static string cPayloadParamForceFloorValue = "ForceFloorValue";
        public static string cPayloadParamPopupNotify = "PopupNotify";
        public static string cPayloadParamFlyoffNotify = "FlyoffNotify";
        public static string cPayloadParamSpawnEntityPlayer = "SpawnEntityPlayer";
        public static string cPayloadParamSpawnVFX = "SpawnVFX";
        public static string cPayloadParamWeightedMultiValString = "WeightedMultiValString";
        public static string cPayloadParamMaxSpawnDistance = "MaxSpawnDistance";
        public static string cPayloadParamSpawnRequiredTerrainTag = "SpawnRequiredTerrainTag";
        public static string cPayloadParamSpawnExcludeTag = "SpawnExcludeTag";
        public static string cPayloadParamSpawnMagnetTag = "SpawnMagnetTag";
        public static string cPayloadParamBoostAquaticWeights = "BoostAquaticWeights";
        public static string cPayloadParamWarnOnFailure = "WarnOnFailure";
        public static string cPayloadParamSpawnLimit = "SpawnLimit";

        // Special string data payloads
        public static string cSpecialSetStringParamMulti = "MULTI";
        public static string cSpecialSetStringParamDelete = "DELETE";
        // Card tag that makes every adjust-game-data effect of the card a buff
        public static string cTagForceEffectAsBuff = "ForceEffectAsBuff";
        // Game data: whether eliminated players are counted, and the count
        public static string cIsTrackingEliminatedPlayers = "IsTrackingEliminatedPlayers";
        public static string cTrackEliminatedPlayersKey = "TrackEliminatedPlayers";

        /// <summary>
        /// Packs the loose arguments into ASplitTargetInfoParams; currPlayerOverride, when given,
        /// replaces the game's current player for every player-relative target.
        /// </summary>
        public static ACardTargetInfo SplitTargetInfo(string rawTarget, AEntity actionExecutor, ACard fromCard, int targetLimit, GameObject externalTargetObj = null, APlayer currPlayerOverride = null)
        {
            ASplitTargetInfoParams splitParams = new ASplitTargetInfoParams();
            splitParams.RawTarget = rawTarget;
            splitParams.ActionExecutor = actionExecutor;
            splitParams.FromCard = fromCard;
            splitParams.TargetLimit = targetLimit;
            splitParams.ExternalTarget = externalTargetObj;
            splitParams.CurrentPlayerOverride = currPlayerOverride;
            return SplitTargetInfo(splitParams);
        }

        /// <summary>
        /// Turns "TYPE[,param[,extra]]" into target objects; for example "PLAYER,All" gives every
        /// real, not eliminated player, and "ENT,FindByTag,Warrior" gives the current player's
        /// entities tagged Warrior.
        /// </summary>
        public static ACardTargetInfo SplitTargetInfo(ASplitTargetInfoParams splitParams)
        {
            // No target text: the caller picks its own fallback (executor or active player).
            if (string.IsNullOrEmpty(splitParams.RawTarget))
            {
                return null;
            }
            ACardTargetInfo info = new ACardTargetInfo();
            info.RawParams = AGame.Split(splitParams.RawTarget, ',');
            CardTargetType targetType;
            // An unknown type returns a non-null info with no targets and the default TargetType,
            // so callers that fall back on a null result do not fall back here.
            if (!Enum.TryParse(info.RawParams[0], out targetType))
            {
                ALogger.LogWarningFormat("SplitTargetInfo: unknown target type {0}", splitParams.RawTarget);
                return info;
            }
            info.TargetType = targetType;
            string param = info.RawParams.Count > 1 ? info.RawParams[1] : "";
            // Player-relative targets use the override if one is given, else the game's current
            // player, which need not be the player whose card it is.
            APlayer currPlayer = splitParams.CurrentPlayerOverride != null ? splitParams.CurrentPlayerOverride : AGame.Instance.CurrPlayer;
            AEntity executor = splitParams.ActionExecutor;
            GameObject external = splitParams.ExternalTarget;
            List<GameObject> targets = info.Targets;

            switch (targetType)
            {
                case CardTargetType.GAME:
                    targets.Add(AGame.Instance.gameObject);
                    break;

                case CardTargetType.PLAYER:
                    // "All" skips players that are not real or that are eliminated.
                    if (param == "All")
                    {
                        foreach (APlayer p in AGame.Instance.Players)
                        {
                            if (p.IsReal() && !p.GetIsEliminated())
                            {
                                targets.Add(p.gameObject);
                            }
                        }
                    }
                    else if (param == "Target")
                    {
                        // This is the owner of the external target, whether that is a player, an
                        // entity or a location; a null external target adds nothing.
                        APlayer targetPlayer = GetPlayerOfObject(external);
                        if (targetPlayer != null)
                        {
                            targets.Add(targetPlayer.gameObject);
                        }
                    }
                    else if (param == cSpecialEntityExecutor || param == "Owner")
                    {
                        // If the executor's owner is null, nothing is added, with no fallback to
                        // the current player.
                        if (executor != null)
                        {
                            APlayer owner = executor.GetPlayer();
                            if (owner != null)
                            {
                                targets.Add(owner.gameObject);
                            }
                        }
                        else if (currPlayer != null)
                        {
                            targets.Add(currPlayer.gameObject);
                        }
                    }
                    else if (currPlayer != null)
                    {
                        // A PLAYER target with any other param, or none, is the current player.
                        targets.Add(currPlayer.gameObject);
                    }
                    break;

                case CardTargetType.ENT:
                    if (param == cSpecialEntityExecutor)
                    {
                        if (executor != null)
                        {
                            targets.Add(executor.gameObject);
                        }
                    }
                    else if (param == "Target")
                    {
                        // The external target must be an entity; a location passed as Target adds
                        // nothing here.
                        if (external != null && external.GetComponent<AEntity>() != null)
                        {
                            targets.Add(external);
                        }
                    }
                    else if (param == cSpecialEntityReqTarget)
                    {
                        string bufferName = ACard.GetUniqueEntityBufferName(ACardRequirement.cEntityBufferReqTarget, splitParams.FromCard, currPlayer);
                        List<AEntity> buffer = AGame.Instance.GetEntityBuffer(bufferName);
                        if (buffer != null)
                        {
                            foreach (AEntity e in buffer)
                            {
                                // Null entries in the buffer are skipped.
                                if (e != null)
                                {
                                    targets.Add(e.gameObject);
                                }
                            }
                        }
                    }
                    else if (param == cSpecialEntityFindByType || param == cSpecialEntityFindByTypeForPlayer || param == cSpecialEntityFindByTag)
                    {
                        // FindByType and FindByTypeForPlayer both match the entity type ID and
                        // FindByTag matches the tag, among the current player's entities that are
                        // not removed; without a third param nothing is found.
                        if (info.RawParams.Count >= 3 && currPlayer != null)
                        {
                            bool byTag = param == cSpecialEntityFindByTag;
                            string key = AGame.SanitizeTag(info.RawParams[2]);
                            foreach (AEntity e in currPlayer.Entities)
                            {
                                if (e != null && !e.IsRemoved && (byTag ? e.HasTag(key) : e.TypeID == key))
                                {
                                    targets.Add(e.gameObject);
                                }
                            }
                        }
                    }
                    else if (param == cSpecialEntityCity)
                    {
                        // The target is the city centre of the tile under the executor.
                        if (executor != null && executor.CurrentLoc != null)
                        {
                            AEntityTile tile = executor.CurrentLoc.GetTile();
                            if (tile != null && tile.CityCenter != null)
                            {
                                targets.Add(tile.CityCenter.gameObject);
                            }
                        }
                    }
                    else
                    {
                        // Unknown ENT params only log, and the info comes back typed ENT with no
                        // targets.
                        ALogger.LogWarningFormat("SplitTargetInfo: unknown entity target {0}", splitParams.RawTarget);
                    }
                    break;

                case CardTargetType.LOC:
                    if (param == cSpecialEntityExecutor)
                    {
                        if (executor != null && executor.CurrentLoc != null)
                        {
                            targets.Add(executor.CurrentLoc.gameObject);
                        }
                    }
                    else if (param == "Target")
                    {
                        if (external != null)
                        {
                            ALocation loc = external.GetComponent<ALocation>();
                            AEntity ent = external.GetComponent<AEntity>();
                            // A location external target is used as it is, while an entity
                            // external target gives its current location.
                            if (loc == null && ent != null)
                            {
                                loc = ent.CurrentLoc;
                            }
                            if (loc != null)
                            {
                                targets.Add(loc.gameObject);
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(param))
                    {
                        // Any other non-empty param is looked up as a location; an empty param
                        // adds nothing.
                        ALocation loc = ALocation.GetLocation(param);
                        if (loc != null)
                        {
                            targets.Add(loc.gameObject);
                        }
                    }
                    break;

                case CardTargetType.ENTTAG:
                case CardTargetType.ENTTYPE:
                    if (currPlayer != null)
                    {
                        // For ENTTAG the param is a tag and for ENTTYPE a type ID, matched only
                        // against the current player's entities.
                        string key = AGame.SanitizeTag(param);
                        foreach (AEntity e in currPlayer.Entities)
                        {
                            if (e == null || e.IsRemoved)
                            {
                                continue;
                            }
                            bool match = targetType == CardTargetType.ENTTAG ? e.HasTag(key) : e.TypeID == key;
                            if (match)
                            {
                                targets.Add(e.gameObject);
                            }
                        }
                    }
                    break;

                case CardTargetType.ENTTAGATLOC:
                    {
                        ALocation loc = null;
                        // The location comes from the external target if it is a location, else
                        // from the executor; an external entity does not supply its own location
                        // here.
                        if (external != null)
                        {
                            loc = external.GetComponent<ALocation>();
                        }
                        if (loc == null && executor != null)
                        {
                            loc = executor.CurrentLoc;
                        }
                        if (loc != null)
                        {
                            string key = AGame.SanitizeTag(param);
                            foreach (AEntity e in loc.Entities)
                            {
                                if (e != null && !e.IsRemoved && e.HasTag(key))
                                {
                                    targets.Add(e.gameObject);
                                }
                            }
                        }
                    }
                    break;

                case CardTargetType.DECK:
                case CardTargetType.NONE:
                // Types such as ENTTAGREGION also end here, with no targets.
                default:
                    // Deck targets are resolved by the deck manager; the others hold no objects.
                    break;
            }

            // The cap keeps the first entries in list order; for example 5 targets with a limit of
            // 2 keep the first two, and a limit of 0 or less keeps them all.
            if (splitParams.TargetLimit > 0 && targets.Count > splitParams.TargetLimit)
            {
                targets.RemoveRange(splitParams.TargetLimit, targets.Count - splitParams.TargetLimit);
            }
            return info;
        }

        // The player that owns an object: the player itself, an entity's owner or a location's owner.
        private static APlayer GetPlayerOfObject(GameObject obj)
        {
            if (obj == null)
            {
                return null;
            }
            // A player component is checked first, then an entity, then a location, so an object
            // carrying more than one resolves to the first found.
            APlayer p = obj.GetComponent<APlayer>();
            if (p != null)
            {
                return p;
            }
            AEntity e = obj.GetComponent<AEntity>();
            if (e != null)
            {
                return e.GetPlayer();
            }
            ALocation l = obj.GetComponent<ALocation>();
            if (l != null)
            {
                // A location's owner is found through its player number.
                return AGame.Instance.GetPlayer(l.PlayerNum);
            }
            return null;
        }

        /// <summary>
        /// The plain form never evaluates bracketed values: they are stored in SpecialValueText and
        /// Val keeps its default.
        /// </summary>
        public static ACardOperatorInfo SplitOperatorPayload(AStringWrapper payload, AEntity actionExecutor, APlayer currPlayerOverride, GameObject externalTargetObj, GameObject standardTargetObj)
        {
            return SplitOperatorPayloadSpecial(payload, null, false, actionExecutor, currPlayerOverride, externalTargetObj, standardTargetObj);
        }

        /// <summary>
        /// Reads "Data,OP[,Val[,Val2]]". Val is a number, a range "lo - hi" (Val and Val2), a game
        /// value "#NAME", or a bracketed special value "[...]" kept in SpecialValueText and, when
        /// evaluateSpecialValue is set, looked up through specialValueLookup.
        /// </summary>
        public static ACardOperatorInfo SplitOperatorPayloadSpecial(AStringWrapper payload, SpecialDataValueDelegate specialValueLookup, bool evaluateSpecialValue, AEntity actionExecutor, APlayer currPlayerOverride, GameObject externalTargetObj, GameObject standardTargetObj = null)
        {
            if (payload == null || payload.IsEmpty)
            {
                return null;
            }
            // For example "Gold,ADD,5" gives Data "Gold", Op ADD and Val 5, while "Gold,ADD" alone
            // returns the operator with its values unset.
            string[] parts = payload.GetSplit(',');
            if (parts.Length < 2)
            {
                ALogger.LogWarningFormat("SplitOperatorPayload: malformed payload {0}", payload.Value);
                return null;
            }
            ACardOperatorInfo opInfo = new ACardOperatorInfo();
            opInfo.Data = parts[0].Trim();
            // A Data starting with "#" marks a game value, which DoCardEffectAdjustGameData aims
            // at the active player when no target is given.
            opInfo.IsGameValue = opInfo.Data.StartsWith("#");
            // The operator text must name an EffectOperator member such as ADD or SUB; an unknown
            // name fails the whole payload.
            if (!Enum.TryParse(parts[1].Trim(), out opInfo.Op))
            {
                ALogger.LogWarningFormat("SplitOperatorPayload: unknown operator {0} in {1}", parts[1], payload.Value);
                return null;
            }
            if (parts.Length < 3)
            {
                return opInfo;
            }
            string valText = parts[2].Trim();
            APlayer plr = currPlayerOverride != null ? currPlayerOverride : AGame.Instance.CurrPlayer;
            if (valText.StartsWith("["))
            {
                opInfo.SpecialValueText = valText;
                // Without evaluation, or without a lookup, Val stays at its default and only the
                // text is kept.
                if (evaluateSpecialValue && specialValueLookup != null)
                {
                    opInfo.Val = specialValueLookup(actionExecutor, valText, plr);
                }
            }
            else if (valText.StartsWith("#"))
            {
                float gameVal;
                // If the game value cannot be read, Val stays at its default with no warning.
                if (plr != null && plr.GetAsFloatOrGameValue(valText, true, actionExecutor, out gameVal))
                {
                    opInfo.Val = gameVal;
                }
            }
            else
            {
                float v1, v2;
                // Single numbers and ranges both go through ParseAsFloatOrRange, which fills Val
                // and Val2.
                AGame.ParseAsFloatOrRange(valText, out v1, out v2);
                opInfo.Val = v1;
                opInfo.Val2 = v2;
            }
            // A parseable fourth part overrides Val2; for example "Gold,ADD,3,7" gives Val 3 and
            // Val2 7, while an unparseable one leaves Val2 as set above.
            if (parts.Length >= 4)
            {
                float v2;
                if (float.TryParse(parts[3].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v2))
                {
                    opInfo.Val2 = v2;
                }
            }
            return opInfo;
        }

        /// <summary>
        /// "[Exec:key]" the executor's value, "[Player:key]" the player's value, "[Challenge]" the
        /// current challenge result, "[#NAME]" a game value; anything else is read as a number.
        /// </summary>
        public float OnSpecialValueLookup(AEntity actionExecutor, string specialValText, APlayer currPlayerOverride)
        {
            // Trim removes every leading and trailing bracket, so "[Exec:Health]" becomes
            // "Exec:Health", which splits on ':' into the kind "Exec" and the key "Health".
            string inner = specialValText.Trim('[', ']');
            string kind, key;
            AGame.Split(inner, ':', out kind, out key);
            // The given executor is used first, then CurrentExecutor, which
            // DoCardEffectAdjustGameData sets only during its first parse.
            AEntity exec = actionExecutor != null ? actionExecutor : CurrentExecutor;
            APlayer plr = currPlayerOverride != null ? currPlayerOverride : AGame.Instance.CurrPlayer;
            // "[Exec:key]" with no executor at all falls through to the number parse below and
            // ends as 0 with a warning.
            if (kind == "Exec" && exec != null)
            {
                return exec.GetComponent<AGameData>().GetFloatValue(key, 0f);
            }
            if (kind == "Player" && plr != null)
            {
                return plr.GetComponent<AGameData>().GetFloatValue(key, 0f);
            }
            if (kind == "Challenge")
            {
                // Outside the adjust parse this holds -1, the unset value.
                return CurrentChallengeResult;
            }
            float val;
            if (inner.StartsWith("#") && plr != null && plr.GetAsFloatOrGameValue(inner, true, exec, out val))
            {
                return val;
            }
            // A plain number such as "[2.5]" is parsed in the invariant culture and gives 2.5.
            if (float.TryParse(inner, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val))
            {
                return val;
            }
            ALogger.LogWarningFormat("Unknown special value {0}", specialValText);
            return 0f;
        }

        public bool OnSpecialValueDisplayText(AEntity actionExecutor, string specialValText, APlayer currPlayerOverride, out string operatorResourceDisplay, out string specialValueOverrideText, string prefix)
        {
            // Special values show like plain ones: the default operator text is used.
            operatorResourceDisplay = "";
            specialValueOverrideText = "";
            return true;
        }

        public string OnSpecialValuePrefix(ACardOperatorInfo opInfo, float specialValue)
        {
            // The data name is empty, so only the operator and value remain; for example ADD with
            // 3 gives "+3 ", and Trim makes it "+3".
            return GetOperatorDisplay(opInfo.Op, "", specialValue, 0f).Trim();
        }

        public string GetOperatorDisplay(EffectOperator op, string data, float val, float val2)
        {
            // An empty data key shows no name, which the prefix text relies on.
            string dataName = string.IsNullOrEmpty(data) ? "" : AGame.Instance.GetGameDataDisplayName(data);
            // A nonzero Val2 shows a range, for example 2 and 4 give "2-4"; a Val2 of 0 looks the
            // same as no range and shows Val alone.
            string valText = val2 != 0f ? string.Format("{0}-{1}", val, val2) : val.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (DisplayAsPercentage)
            {
                // For example ADD 10 with percentages on gives "+10%" followed by the data's
                // display name.
                valText += "%";
            }
            switch (op)
            {
                case EffectOperator.ADD:
                    // DisplayWithoutOperator only drops the "+" of ADD; the other operators keep
                    // their sign.
                    return DisplayWithoutOperator ? string.Format("{0} {1}", valText, dataName) : string.Format("+{0} {1}", valText, dataName);
                case EffectOperator.SUB:
                    return string.Format("-{0} {1}", valText, dataName);
                case EffectOperator.MUL:
                    return string.Format("x{0} {1}", valText, dataName);
                case EffectOperator.DIV:
                    return string.Format("/{0} {1}", valText, dataName);
                case EffectOperator.SET:
                    // SET and CAP put the name first, for example "Gold = 5" and "Gold <= 5".
                    return string.Format("{1} = {0}", valText, dataName);
                case EffectOperator.CAP:
                    return string.Format("{1} <= {0}", valText, dataName);
                case EffectOperator.TOMAX:
                    return string.Format("{0} to max", dataName);
                case EffectOperator.TOMIN:
                    return string.Format("{0} to min", dataName);
                case EffectOperator.BOOL_TRUE:
                    return dataName;
                case EffectOperator.BOOL_FALSE:
                    return string.Format("no {0}", dataName);
            }
            // Operators without a case show the name, the operator's enum name and the value.
            return string.Format("{0} {1} {2}", dataName, op, valText);
        }

        /// <summary>
        /// "[key]" gives the executor's string data of that key, else the active player's.
        /// </summary>
        public string GetValueBracketNotationString(string rawText, AEntity effectExecutor, APlayer activePlayer, GameObject externalTarget)
        {
            string key = rawText.Trim('[', ']');
            string val = null;
            if (effectExecutor != null)
            {
                // The executor's value wins; an empty string there counts as missing, and the
                // active player's value is tried next.
                val = effectExecutor.GetComponent<AGameData>().GetStringValue(key);
            }
            if (string.IsNullOrEmpty(val) && activePlayer != null)
            {
                val = activePlayer.GetComponent<AGameData>().GetStringValue(key);
            }
            if (string.IsNullOrEmpty(val))
            {
                ALogger.LogWarningFormat("No string value for {0}", rawText);
                // The raw text comes back unchanged, brackets included, so the caller uses "[key]"
                // itself as the value.
                return rawText;
            }
            return val;
        }

        /// <summary>
        /// "[TARGET]" becomes the target's unique ID (entity) or player number, "[EXEC]" the
        /// executor's unique ID, so a buff name can be made per target or per source.
        /// </summary>
        public string ApplyBuffStringReplacements(string rawText, GameObject targetObj, AEntity effectExecutor)
        {
            string result = rawText;
            if (result.Contains("[TARGET]"))
            {
                string targetID = "";
                if (targetObj != null)
                {
                    AEntity e = targetObj.GetComponent<AEntity>();
                    APlayer p = targetObj.GetComponent<APlayer>();
                    // For example "Aura-[TARGET]" on player 2 gives "Aura-2"; an object that is
                    // neither an entity nor a player gives its GameObject name, and a null target
                    // gives an empty ID.
                    targetID = e != null ? e.GetUniqueID() : (p != null ? p.PlayerNum.ToString() : targetObj.name);
                }
                result = result.Replace("[TARGET]", targetID);
            }
            if (result.Contains("[EXEC]"))
            {
                // Every occurrence is replaced, and with no executor "[EXEC]" becomes empty text.
                result = result.Replace("[EXEC]", effectExecutor != null ? effectExecutor.GetUniqueID() : "");
            }
            return result;
        }

        /// <summary>
        /// PayloadParam holds "Key:Value" entries separated by ';' (a key alone has an empty value).
        /// </summary>
        public bool GetPayloadParamAsString(string paramKey, out string paramVal, bool allowEmpty)
        {
            paramVal = "";
            if (string.IsNullOrEmpty(PayloadParam))
            {
                return false;
            }
            // For example "SpawnRadius:2; SpawnPerRegion:3" gives "2" for SpawnRadius; spaces
            // around keys and values are trimmed, keys match exactly and case-sensitively, and the
            // first matching entry wins.
            foreach (string entry in PayloadParam.Split(';'))
            {
                string key = entry.Trim();
                string val = "";
                // Only the first ':' splits, so "Name:a:b" has the value "a:b".
                int idx = key.IndexOf(':');
                if (idx >= 0)
                {
                    val = key.Substring(idx + 1).Trim();
                    key = key.Substring(0, idx).Trim();
                }
                if (key == paramKey)
                {
                    paramVal = val;
                    // A key given without a value returns true only when allowEmpty is set;
                    // paramVal is "" in both cases.
                    return allowEmpty || !string.IsNullOrEmpty(val);
                }
            }
            return false;
        }

        public bool GetPayloadParamAsBool(string paramKey)
        {
            string val;
            if (!GetPayloadParamAsString(paramKey, out val, true))
            {
                return false;
            }
            // For example "ForceFloorValue" alone and "ForceFloorValue:yes" are true,
            // "ForceFloorValue:false" and "ForceFloorValue:0" are false, and an absent key is
            // false.
            if (string.IsNullOrEmpty(val))
            {
                return true;
            }
            bool b;
            if (bool.TryParse(val, out b))
            {
                return b;
            }
            return val != "0";
        }

        public bool GetPayloadParamAsFloat(string paramKey, out float paramVal)
        {
            paramVal = 0f;
            string val;
            // An empty value counts as absent here, and the number is read in the invariant
            // culture, so "0.5" parses on any locale.
            if (!GetPayloadParamAsString(paramKey, out val, false))
            {
                return false;
            }
            return float.TryParse(val, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out paramVal);
        }

        public bool GetPayloadParamAsInt(string paramKey, out int paramVal)
        {
            paramVal = 0;
            string val;
            if (!GetPayloadParamAsString(paramKey, out val, false))
            {
                return false;
            }
            // This overload reads a plain integer only; a "#NAME" value fails here, and the longer
            // overload below reads game values.
            return int.TryParse(val, out paramVal);
        }

        /// <summary>
        /// As GetPayloadParamAsInt; with allowGameValue a "#NAME" value is read as the active
        /// player's game value.
        /// </summary>
        public bool GetPayloadParamAsInt(string paramKey, bool allowGameValue, AEntity effectExecutor, APlayer activePlayer, GameObject externalTarget, GameObject standardTarget, out int paramVal)
        {
            paramVal = 0;
            string val;
            if (!GetPayloadParamAsString(paramKey, out val, false))
            {
                return false;
            }
            // For example "SpawnPerRegion:#Size" reads that game value of the player;
            // Mathf.RoundToInt rounds halves to the even number, so 2.5 gives 2 and 3.5 gives 4.
            if (allowGameValue && val.StartsWith("#"))
            {
                APlayer plr = activePlayer != null ? activePlayer : AGame.Instance.CurrPlayer;
                float gameVal;
                if (plr != null && plr.GetAsFloatOrGameValue(val, true, effectExecutor, out gameVal))
                {
                    paramVal = Mathf.RoundToInt(gameVal);
                    return true;
                }
                // A game value that cannot be read returns false with paramVal 0.
                return false;
            }
            return int.TryParse(val, out paramVal);
        }

        /// <summary>
        /// One tooltip line for the effect: the operator text of a game data change, else the
        /// effect's string-table entry for its payload.
        /// </summary>
        public string GetEffectDisplayText(AEntity effectExecutor, APlayer activePlayer, GameObject externalTarget)
        {
            if (EffectType == CardEffectType.CE_AdjustGameData)
            {
                if (PayloadWrapper == null)
                {
                    // The wrapper is created lazily, as ExecuteEffect also does, so tooltips work
                    // before the effect has ever run.
                    PayloadWrapper = new AStringWrapper(Payload);
                }
                ACardOperatorInfo opInfo = SplitOperatorPayloadSpecial(PayloadWrapper, OnSpecialValueLookup, true, effectExecutor, activePlayer, externalTarget);
                return opInfo != null ? GetOperatorDisplay(opInfo.Op, opInfo.Data, opInfo.Val, opInfo.Val2) : "";
            }
            if (EffectType == CardEffectType.CE_None || EffectType == CardEffectType.CE_DebugLog)
            {
                return "";
            }
            // For example CE_SpawnEntity looks up "Card-Effect-CE_SpawnEntity".
            return AStringTable.Instance.GetString(string.Format("Card-Effect-{0}", EffectType));
        }

        /// <summary>
        /// Every filter must hold: CEF_Worker an executor with the worker tag (or FilterParam's tag),
        /// CEF_Attachment an executor holding the card (or FilterParam's card) as an attachment.
        /// </summary>
        public bool PassesFilters(AEntity effectExecutor, ACard fromCard)
        {
            // An empty filter list passes, and filter kinds other than these two are not checked.
            foreach (AFilterEntry filter in EffectFilters)
            {
                switch (filter.Filter)
                {
                    case CardEffectFilter.CEF_Worker:
                        {
                            string tag = string.IsNullOrEmpty(filter.FilterParam) ? cFilterTagWorker : filter.FilterParam;
                            if (effectExecutor == null || !effectExecutor.HasTag(tag))
                            {
                                return false;
                            }
                        }
                        break;
                    case CardEffectFilter.CEF_Attachment:
                        {
                            // Without FilterParam the card itself must be attached; with no card
                            // either, an empty ID is searched for.
                            string cardID = string.IsNullOrEmpty(filter.FilterParam) ? (fromCard != null ? fromCard.ID : "") : filter.FilterParam;
                            if (effectExecutor == null || effectExecutor.Attachments == null || effectExecutor.Attachments.FindFirstCardByName(cardID, DeckZone.DZ_Current) == null)
                            {
                                return false;
                            }
                        }
                        break;
                }
            }
            return true;
        }

        public static string cFilterTagWorker = "Worker";

        /// <summary>
        /// Runs this effect through its registered handler. Returns the handler's result; false
        /// when no handler is registered for the effect type.
        /// </summary>
        public bool ExecuteEffect(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = false;
            // Handlers are registered before the lookup below, and the payload wrapper is made
            // next so that handlers can parse it.
            SafeSetupDelegates();
            if (PayloadWrapper == null)
            {
                PayloadWrapper = new AStringWrapper(Payload);
            }
            // A filtered-out effect returns before any handler runs and leaves clearUndoBuffer
            // false.
            if (!PassesFilters(effectExecutor, fromCard))
            {
                // A filtered-out effect is skipped, which counts as done
                return true;
            }
            CardEffectDelegate handler;
            if (!EffectDelegates.TryGetValue(EffectType, out handler))
            {
                ALogger.LogWarningFormat("No handler for card effect {0} on card {1}", EffectType, fromCard != null ? fromCard.ID : "");
                return false;
            }
            // A new seed is drawn on every execution, just before the handler runs, so each run of
            // the handler sees a fresh RandomSeed.
            RandomSeed = UnityEngine.Random.Range(0, int.MaxValue);
            return handler(effectExecutor, fromCard, choiceIndex, effectIndex, challengeResult, externalTarget, activePlayer, out clearUndoBuffer);
        }

        // PayloadParam of CE_PlayCard: turns until a delayed play
        public static string cPayloadParamDelay = "Delay";
        // PayloadParam of CE_PlayerMessage: the PlayerMessageType sent
        public static string cPayloadParamMessageType = "MessageType";
        // PayloadParam of CE_DataAlert: the fractions of the max that alert, '|' separated
        public static string cPayloadParamThresholds = "Thresholds";
        // Player data of a treaty with another player
        public static string cTreatyDataPrefix = "Treaty-";

        // The effect's targets; without a target the executor, else (playerFallback or no executor) the active player
        protected List<GameObject> GetEffectTargets(AEntity effectExecutor, ACard fromCard, GameObject externalTarget, APlayer activePlayer, bool playerFallback)
        {
            List<GameObject> targets = new List<GameObject>();
            ACardTargetInfo info = SplitTargetInfo(GetTargetInfoParams(effectExecutor, fromCard, false, activePlayer, externalTarget));
            // The fallbacks apply only when there is no target text; a target text that finds
            // nothing gives an empty list.
            if (info != null)
            {
                targets.AddRange(info.Targets);
            }
            else if (!playerFallback && effectExecutor != null)
            {
                targets.Add(effectExecutor.gameObject);
            }
            else if (activePlayer != null)
            {
                targets.Add(activePlayer.gameObject);
            }
            return targets;
        }

        protected static ALocation GetLocationOf(GameObject obj)
        {
            // obj must not be null; an object that is neither a location nor an entity gives null.
            ALocation loc = obj.GetComponent<ALocation>();
            if (loc == null)
            {
                AEntity e = obj.GetComponent<AEntity>();
                loc = e != null ? e.CurrentLoc : null;
            }
            return loc;
        }

        protected static void SetTreaty(APlayer player, int otherPlayerNum, string treaty)
        {
            AGameData gd = player.GetComponent<AGameData>();
            string suffix = "-" + otherPlayerNum;
            // For example "Peace" between player 1 and player 3 stores "Treaty-Peace-3" = 1 on
            // player 1.
            if (treaty == "Cancel")
            {
                // Matching keys are gathered first and removed afterwards, so the entries being
                // enumerated are not changed during the loop.
                List<string> keys = new List<string>();
                foreach (AGameDataEntry e in gd.FindAllWithPrefix(cTreatyDataPrefix))
                {
                    if (e.Key.EndsWith(suffix))
                    {
                        keys.Add(e.Key);
                    }
                }
                gd.RemoveBaseValues(keys, true);
                return;
            }
            gd.SetBaseValue(cTreatyDataPrefix + treaty + suffix, 1f);
        }

        // The slots of the target tiles keep their worker and take the modifier
        protected void SetSlotModifiers(AEntity effectExecutor, ACard fromCard, GameObject externalTarget, APlayer activePlayer, TileSlotModifier modifier)
        {
            foreach (GameObject obj in GetEffectTargets(effectExecutor, fromCard, externalTarget, activePlayer, false))
            {
                ALocation loc = GetLocationOf(obj);
                // A tile component on the target itself is used first, otherwise the tile of its
                // location.
                AEntityTile tile = obj.GetComponent<AEntityTile>();
                if (tile == null && loc != null)
                {
                    tile = loc.GetTile();
                }
                if (tile == null || tile.TileSlots == null)
                {
                    continue;
                }
                foreach (ATileSlot slot in tile.TileSlots)
                {
                    slot.SetWorker(slot.GetWorkerType(), slot.GetWorkerData(), modifier);
                }
            }
        }

        // ---- Effect handlers (registered in SafeSetupDelegates) ----

        // Handled elsewhere (display only): nothing to do here.
        public bool DoCardEffectNone(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = false;
            return true;
        }

        // Tooltip effects only add display text.
        public bool DoCardEffectNoEffect(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = false;
            return true;
        }

        public bool DoCardEffectDebugLog(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = false;
            ALogger.LogStatus(string.Format("Card {0} choice {1} effect {2}: {3}", fromCard != null ? fromCard.ID : "", choiceIndex, effectIndex, Payload));
            return true;
        }

        public bool DoCardEffectDestroyEntity(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            // Targets without an AEntity are skipped, and the result is true even when nothing was
            // destroyed.
            foreach (GameObject obj in GetEffectTargets(effectExecutor, fromCard, externalTarget, activePlayer, false))
            {
                AEntity e = obj.GetComponent<AEntity>();
                if (e != null)
                {
                    e.DestroyEntity();
                }
            }
            return true;
        }

        public bool DoCardEffectDestroyRegion(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            // A region is a city centre and every tile whose city centre it is
            foreach (GameObject obj in GetEffectTargets(effectExecutor, fromCard, externalTarget, activePlayer, false))
            {
                // Only targets that carry a tile themselves count; location and player targets are
                // skipped.
                AEntityTile tile = obj.GetComponent<AEntityTile>();
                if (tile == null)
                {
                    continue;
                }
                // A tile with no city centre is treated as a centre itself.
                AEntityTile center = tile.CityCenter != null ? tile.CityCenter : tile;
                APlayer owner = center.GetPlayer();
                if (owner != null)
                {
                    // A copy of the owner's entity list is walked, so destroying region tiles
                    // leaves the enumeration intact; the centre is destroyed last.
                    foreach (AEntity e in new List<AEntity>(owner.Entities))
                    {
                        AEntityTile regionTile = e != null ? e.GetComponent<AEntityTile>() : null;
                        if (regionTile != null && regionTile != center && regionTile.CityCenter == center)
                        {
                            regionTile.DestroyEntity();
                        }
                    }
                }
                center.DestroyEntity();
            }
            return true;
        }

        public bool DoCardEffectPlayCard(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            ADeck fromDeck = null;
            ACard card;
            // CE_DrawAndPlay draws from the deck named by Payload, and every other type looks the
            // card up by its text.
            if (EffectType == CardEffectType.CE_DrawAndPlay)
            {
                // Payload names the deck to draw from
                fromDeck = ADeckManager.Instance.GetDeckAuto(Payload, activePlayer.PlayerNum);
                card = fromDeck != null ? fromDeck.Draw(activePlayer) : null;
            }
            else
            {
                card = ACard.FindFromText(Payload, out fromDeck);
            }
            if (card == null)
            {
                ALogger.LogWarningFormat("{0}: no card from {1}", EffectType, Payload);
                return false;
            }
            int delay;
            // For example "Delay:2" on turn 10 schedules the card for turn 12 and skips the
            // targets; an absent or non-positive delay plays it now.
            if (GetPayloadParamAsInt(cPayloadParamDelay, out delay) && delay > 0)
            {
                AGame.Instance.AddDelayedCard(card.ID, activePlayer.PlayerNum, AGame.Instance.TurnCount + delay);
                return true;
            }
            // playerFallback is true, so with no target text the card goes to the active player
            // rather than to the executor.
            foreach (GameObject obj in GetEffectTargets(effectExecutor, fromCard, externalTarget, activePlayer, true))
            {
                AEntity targetEnt = obj.GetComponent<AEntity>();
                APlayer targetPlayer = obj.GetComponent<APlayer>();
                // An entity target becomes the executor and a player target the player; other
                // targets fall back to the effect's executor and the active player.
                AEntity exec = targetEnt != null ? targetEnt : effectExecutor;
                APlayer plr = targetPlayer != null ? targetPlayer : activePlayer;
                // A target that cannot play the card is skipped without a log.
                if (card.CanPlay(exec, false, externalTarget, true, plr) != CanPlayResult.CPR_CanPlay)
                {
                    continue;
                }
                // A card with choices goes to a human who plays his own turns through the card queue,
                // which shows its choices
                if (card.ExecutionType == CardEffectExecutionType.CX_Choice && plr != null && plr.PlayerType == APlayerType.PT_Human && !plr.IsAITurnDriven())
                {
                    AQueuedCard queued = new AQueuedCard();
                    queued.Card = card;
                    queued.PlayerNum = plr.PlayerNum;
                    queued.Entity = exec;
                    queued.PlayType = CardPlayType.CPT_Event;
                    queued.FromDeck = fromDeck;
                    AGame.Instance.AddToCardQueue(queued);
                    AGame.Instance.CheckCardQueue();
                    continue;
                }
                // AI players, and humans whose turns are driven by AI, play the card at once.
                card.Play(exec, externalTarget, plr);
            }
            return true;
        }

        public bool DoCardEffectWorldText(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = false;
            // The text is looked up once, and the same text flies off every target.
            string text = AStringTable.Instance.GetString(Payload);
            foreach (GameObject obj in GetEffectTargets(effectExecutor, fromCard, externalTarget, activePlayer, false))
            {
                AGame.Instance.CreateTextFlyoff(text, obj);
            }
            return true;
        }

        public bool DoCardEffectRemoveEntitySpawns(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            // Every entity of the target players spawned by the region named in the payload goes
            foreach (GameObject obj in GetEffectTargets(effectExecutor, fromCard, externalTarget, activePlayer, true))
            {
                APlayer plr = obj.GetComponent<APlayer>();
                if (plr == null)
                {
                    continue;
                }
                // The entity list is copied so entities can be destroyed while it is walked; the
                // spawn region string must equal the payload exactly.
                foreach (AEntity e in new List<AEntity>(plr.Entities))
                {
                    if (e != null && e.GetComponent<AGameData>().GetStringValue(AEntity.cSpawnRegion) == Payload)
                    {
                        e.DestroyEntity();
                    }
                }
            }
            return true;
        }

        public bool DoCardEffectFakeCard(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            // This is queued whether or not the active player is visualized, unlike the popup
            // handler below.
            AQueuedCard queued = new AQueuedCard();
            queued.IsFake = true;
            queued.FakeCard = Payload;
            queued.PlayerNum = activePlayer.PlayerNum;
            queued.Entity = effectExecutor;
            AGame.Instance.AddToCardQueue(queued);
            return true;
        }

        public bool DoCardEffectPopupText(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = false;
            // Shown to the visualized player only, as a fake card dialog with the payload's text
            if (activePlayer != null && activePlayer.IsVisualized())
            {
                AQueuedCard queued = new AQueuedCard();
                queued.IsFake = true;
                queued.FakeCard = Payload;
                queued.PlayerNum = activePlayer.PlayerNum;
                AGame.Instance.AddToCardQueue(queued);
            }
            return true;
        }

        public bool DoCardEffectPlaySound(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = false;
            // A missing sound manager or a non-visualized player is not an error; the effect still
            // succeeds.
            if (ASoundManager.Instance != null && activePlayer != null && activePlayer.IsVisualized())
            {
                ASoundManager.Instance.PlaySoundForEvent(Payload, 0.0f);
            }
            return true;
        }

        public bool DoCardEffectUseCount(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            // "cardID,delta": the executor's card gets delta more uses
            string cardID, deltaText;
            // For example "Scout,2" gives the executor's Scout card two more uses, and "Scout,-1"
            // one fewer.
            AGame.Split(Payload, ',', out cardID, out deltaText);
            int delta;
            if (effectExecutor == null || !int.TryParse(deltaText, out delta))
            {
                ALogger.LogWarningFormat("CE_UseCount bad payload {0}", Payload);
                return false;
            }
            ACard card = effectExecutor.GetActionCard(cardID);
            if (card == null)
            {
                // A card the executor does not have fails without a log.
                return false;
            }
            card.UseCount += delta;
            return true;
        }

        public bool DoCardEffectRevealTiles(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            // Payload: radius around each target revealed for the active player
            int radius;
            // An unparseable payload leaves the radius at 0.
            int.TryParse(Payload, out radius);
            foreach (GameObject obj in GetEffectTargets(effectExecutor, fromCard, externalTarget, activePlayer, false))
            {
                ALocation center = GetLocationOf(obj);
                if (center == null)
                {
                    continue;
                }
                // The area search uses MT_None with the active player's number, and each location
                // found is revealed to that player.
                foreach (ATileCoord coord in AMapController.Instance.FindTilesInAreaWithMovementType(center.TileCoord, radius, MovementType.MT_None, activePlayer.PlayerNum))
                {
                    ALocation loc = AMapController.Instance.GetLocation(coord);
                    if (loc != null)
                    {
                        loc.SetRevealed(true, activePlayer.PlayerNum);
                    }
                }
            }
            return true;
        }

        public bool DoCardEffectClearTile(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            // The tile improvements on the target locations are removed
            foreach (GameObject obj in GetEffectTargets(effectExecutor, fromCard, externalTarget, activePlayer, false))
            {
                ALocation loc = GetLocationOf(obj);
                if (loc == null)
                {
                    continue;
                }
                // The entity list is copied before destroying; only entities tagged as tile
                // improvements go.
                foreach (AEntity e in new List<AEntity>(loc.Entities))
                {
                    if (e != null && !e.IsRemoved && e.HasTag(AEntityTile.cTagTileImprovement))
                    {
                        e.DestroyEntity();
                    }
                }
            }
            return true;
        }

        public bool DoCardEffectApplySlotModifier(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            // Payload: the modifier every slot of the target tiles gets
            TileSlotModifier modifier;
            // The payload must name a TileSlotModifier member.
            if (!Enum.TryParse(Payload, out modifier))
            {
                ALogger.LogWarningFormat("CE_ApplySlotModifier bad payload {0}", Payload);
                return false;
            }
            SetSlotModifiers(effectExecutor, fromCard, externalTarget, activePlayer, modifier);
            return true;
        }

        public bool DoCardEffectClearSlotModifier(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            // Clearing is the same walk as applying, with TSM_Normal on every slot of the target
            // tiles.
            SetSlotModifiers(effectExecutor, fromCard, externalTarget, activePlayer, TileSlotModifier.TSM_Normal);
            return true;
        }

        public bool DoCardEffectPlayFX(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = false;
            foreach (GameObject obj in GetEffectTargets(effectExecutor, fromCard, externalTarget, activePlayer, false))
            {
                ALocation loc = GetLocationOf(obj);
                if (loc != null)
                {
                    // One effect per target location; entity targets use their location, and other
                    // targets are skipped.
                    AGame.Instance.CreateFXPrefab(Payload, loc, null);
                }
            }
            return true;
        }

        public bool DoCardEffectGatherResources(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            // What one worker would make on each target tile is gathered at once by the active
            // player, times the payload (1 when empty)
            float scale = 1f;
            // For example payload "0.5" with a yield of 4 of a resource adds 2 of it to the active
            // player's base value; an empty payload keeps the scale at 1.
            if (!string.IsNullOrEmpty(Payload) && !float.TryParse(Payload, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out scale))
            {
                ALogger.LogWarningFormat("CE_GatherResources bad payload {0}", Payload);
                return false;
            }
            AGameData playerData = activePlayer.GetComponent<AGameData>();
            bool any = false;
            foreach (GameObject obj in GetEffectTargets(effectExecutor, fromCard, externalTarget, activePlayer, false))
            {
                ALocation loc = GetLocationOf(obj);
                // A target's location tile is used first, else a tile component on the target
                // itself.
                AEntityTile tile = (loc != null) ? loc.GetTile() : obj.GetComponent<AEntityTile>();
                if (tile == null)
                {
                    continue;
                }
                AResourceManifest yield = new AResourceManifest();
                tile.GetWorkableYield(yield);
                foreach (AResourceEntry entry in yield.Contents)
                {
                    playerData.AdjustBaseValue(entry.ID, entry.Count * scale, true);
                    any = true;
                }
            }
            // False when no target tile yielded anything.
            return any;
        }

        public bool DoCardEffectCreateTile(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            // Payload: the tile type built on each target location for the active player (replacing an empty tile)
            AEntityInfo info = AEntityInfoManager.Instance.Get(Payload);
            if (info == null)
            {
                ALogger.LogWarningFormat("CE_CreateTile unknown tile {0}", Payload);
                return false;
            }
            bool any = false;
            foreach (GameObject obj in GetEffectTargets(effectExecutor, fromCard, externalTarget, activePlayer, false))
            {
                ALocation loc = GetLocationOf(obj);
                if (loc == null)
                {
                    continue;
                }
                AEntityTile existing = loc.GetTile();
                // Only an existing tile tagged as empty is removed first; any other existing tile
                // is left in place.
                if (existing != null && existing.HasTag(AEntityTile.cSpecialTileEmpty))
                {
                    existing.DestroyEntity();
                }
                // The new tile belongs to the active player, and the result is true if at least
                // one tile was created.
                AEntity created = AEntity.CreateEntity(AEntity.GetPrefabNameForEntityType(info, activePlayer, loc), info.ID, loc, activePlayer.PlayerNum, false);
                any |= created != null;
            }
            return any;
        }

        // The game names no special rule for a CE_Special effect: like an effect without a handler, it
        // warns with its payload and applies nothing.
        public bool DoCardEffectSpecial(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = false;
            ALogger.LogWarningFormat("No special rule for card effect {0} on card {1}: {2}", EffectType, fromCard != null ? fromCard.ID : "", Payload);
            return false;
        }

        public bool DoCardEffectUnlockContent(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            // Payload: the unlock key (an entity type or content) the target players gain
            foreach (GameObject obj in GetEffectTargets(effectExecutor, fromCard, externalTarget, activePlayer, true))
            {
                // Non-player targets are skipped, and true is returned even when none of the
                // targets was a player.
                APlayer plr = obj.GetComponent<APlayer>();
                if (plr != null)
                {
                    plr.UnlockEntity(Payload);
                }
            }
            return true;
        }

        public bool DoCardEffectResearchTech(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            // Payload: the tech to research for each target player
            clearUndoBuffer = true;
            // Targets come straight from SplitTargetInfo, without the executor or player fallback
            // of GetEffectTargets.
            ACardTargetInfo targetInfo = SplitTargetInfo(GetTargetInfoParams(effectExecutor, fromCard, false, activePlayer, externalTarget));
            bool any = false;
            foreach (GameObject target in targetInfo.Targets)
            {
                APlayer plr = (target != null) ? target.GetComponent<APlayer>() : null;
                if (plr == null)
                {
                    continue;
                }
                plr.SetResearched(Payload);
                any = true;
            }
            // False when no target was a player.
            return any;
        }

        public bool DoCardEffectChooseAge(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            // Payload: the age card the player chose; it is recorded and played for the player
            ACard ageCard = ACard.FindFromText(Payload);
            if (ageCard == null)
            {
                ALogger.LogWarningFormat("CE_ChooseAge unknown age {0}", Payload);
                return false;
            }
            // The age is recorded before it is played, for the active player, with no executor and
            // no target.
            activePlayer.OnAddChosenAge(ageCard.ID);
            ageCard.Play(null, null, activePlayer);
            return true;
        }

        public bool DoCardEffectChangeTerritoryControl(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            // The target locations pass to the active player (or, with payload NEUTRAL, to nobody)
            int newOwner = Payload == "NEUTRAL" ? 0 : activePlayer.PlayerNum;
            foreach (GameObject obj in GetEffectTargets(effectExecutor, fromCard, externalTarget, activePlayer, false))
            {
                ALocation loc = GetLocationOf(obj);
                // Locations already held by the new owner are left untouched.
                if (loc != null && loc.PlayerNum != newOwner)
                {
                    loc.SetPlayer(newOwner);
                }
            }
            return true;
        }

        public bool DoCardEffectRevealHiddenTile(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            // Payload: the hidden tile type the target players may now see (empty: the types of
            // the target tiles); the tiles of that type show their hidden data
            List<string> tileTypes = new List<string>();
            List<APlayer> players = new List<APlayer>();
            foreach (GameObject obj in GetEffectTargets(effectExecutor, fromCard, externalTarget, activePlayer, true))
            {
                APlayer plr = obj.GetComponent<APlayer>();
                if (plr != null)
                {
                    players.Add(plr);
                    continue;
                }
                ALocation loc = GetLocationOf(obj);
                AEntityTile tile = (loc != null) ? loc.GetTile() : null;
                if (tile != null && !tileTypes.Contains(tile.TypeID))
                {
                    tileTypes.Add(tile.TypeID);
                }
            }
            // For example payload "Ruins" reveals Ruins tiles whatever the targets held; an empty
            // payload uses the types of the target tiles, each listed once.
            if (!string.IsNullOrEmpty(Payload))
            {
                tileTypes.Clear();
                tileTypes.Add(Payload);
            }
            // With no player among the targets, the active player gains the reveal.
            if (players.Count == 0)
            {
                players.Add(activePlayer);
            }
            foreach (APlayer plr in players)
            {
                foreach (string tileType in tileTypes)
                {
                    // The reveal is stored as player data under cTileTypeRevealedRoot followed by
                    // the tile type, set to 1.
                    plr.GetComponent<AGameData>().SetBaseValue(APlayer.cTileTypeRevealedRoot + tileType, 1f);
                }
            }
            // The whole map is checked, not only the targets: each matching tile tagged
            // hidden-until-revealed applies its hidden data according to whether it is hidden to
            // the location's owner.
            foreach (ALocation loc in AMapController.Instance.Locations.Values)
            {
                AEntityTile tile = loc.GetTile();
                if (tile != null && tileTypes.Contains(tile.TypeID) && tile.HasTag(AEntityTile.cTagHiddenUntilRevealed, false))
                {
                    tile.ApplyRevealHiddenData(tile.IsHiddenTo(loc.PlayerNum));
                }
            }
            // False when no tile type was found, for example an empty payload and no tile among
            // the targets.
            return tileTypes.Count > 0;
        }

        public bool DoCardEffectRebuildVisuals(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = false;
            foreach (GameObject obj in GetEffectTargets(effectExecutor, fromCard, externalTarget, activePlayer, false))
            {
                ALocation loc = GetLocationOf(obj);
                if (loc != null)
                {
                    loc.RebuildVisuals(false);
                }
            }
            return true;
        }

        public bool DoCardEffectBorderVision(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            // Every location the target players own is revealed to the active player
            HashSet<int> owners = new HashSet<int>();
            foreach (GameObject obj in GetEffectTargets(effectExecutor, fromCard, externalTarget, activePlayer, true))
            {
                APlayer plr = obj.GetComponent<APlayer>();
                if (plr != null)
                {
                    owners.Add(plr.PlayerNum);
                }
            }
            // Every map location owned by a target player is revealed to the active player; with
            // no player targets nothing is revealed.
            foreach (ALocation loc in AMapController.Instance.Locations.Values)
            {
                if (owners.Contains(loc.PlayerNum))
                {
                    loc.SetRevealed(true, activePlayer.PlayerNum);
                }
            }
            return true;
        }

        public bool DoCardEffectAssignSpecialization(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            // Only the active player's domain manager is used, and the effect fails without one.
            ADomainManager dm = activePlayer.GetComponent<ADomainManager>();
            if (dm == null)
            {
                return false;
            }
            dm.SelectDomainSpecialization(Payload, true, false);
            return true;
        }

        public bool DoCardEffectRemoveSpecialization(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            ADomainManager dm = activePlayer.GetComponent<ADomainManager>();
            if (dm == null)
            {
                return false;
            }
            dm.RemoveDomainSpecialization(Payload, activePlayer);
            return true;
        }

        public bool DoCardEffectRefillCultureMeter(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            // Each target player's culture meter is filled to its max
            bool any = false;
            foreach (GameObject obj in GetEffectTargets(effectExecutor, fromCard, externalTarget, activePlayer, true))
            {
                APlayer plr = obj.GetComponent<APlayer>();
                if (plr == null)
                {
                    continue;
                }
                AGameData gd = plr.GetComponent<AGameData>();
                float max = plr.GetCultureMeterMax();
                // The meter is only raised: 30 of a max of 50 becomes 50, while 60 stays 60.
                if (gd.GetFloatValue(APlayer.cResCulture, 0f) < max)
                {
                    gd.SetBaseValue(APlayer.cResCulture, max);
                }
                // A player target counts as success even when the meter was already full.
                any = true;
            }
            return any;
        }

        public bool DoCardEffectShowDialog(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = false;
            // Payload: the dialog's code (DialogPanelBrowser: the government browser), shown to the player on screen
            if (AGame.Instance.IsVisualizedPlayer(activePlayer.PlayerNum))
            {
                // PayloadParam is passed whole to the dialog, along with the dialog code.
                AUIManager.Instance.DoShowDialogEffect(Payload, PayloadParam);
            }
            return true;
        }

        public bool DoCardEffectAdjustPopulation(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            int delta;
            // The payload is a signed whole number, such as "-2".
            if (!int.TryParse(Payload, out delta))
            {
                ALogger.LogWarningFormat("CE_AdjustPopulation bad payload {0}", Payload);
                return false;
            }
            foreach (GameObject obj in GetEffectTargets(effectExecutor, fromCard, externalTarget, activePlayer, false))
            {
                AGameData gd = obj.GetComponent<AGameData>();
                // Only targets that are cities with game data change; others are skipped silently.
                if (gd != null && obj.GetComponent<ACity>() != null)
                {
                    gd.AdjustBaseValue(ACity.cPopulation, delta, true);
                }
            }
            return true;
        }

        public bool DoCardEffectCityProduction(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            // Payload: the entity type put first in the target city's production queue
            bool any = false;
            foreach (GameObject obj in GetEffectTargets(effectExecutor, fromCard, externalTarget, activePlayer, false))
            {
                ACity city = obj.GetComponent<ACity>();
                // A tile target uses the city of its city centre.
                if (city == null)
                {
                    AEntityTile tile = obj.GetComponent<AEntityTile>();
                    if (tile != null && tile.CityCenter != null)
                    {
                        city = tile.CityCenter.GetComponent<ACity>();
                    }
                }
                if (city != null)
                {
                    // Position 0 puts the entry at the front of the primary queue.
                    city.PrimaryProductionQueue.AddToProductionQueue(Payload, 0);
                    any = true;
                }
            }
            return any;
        }

        public bool DoCardEffectPlayerMessage(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            // Payload: the card whose choices the active player offers each target player (the
            // PayloadParam "MessageType:<PlayerMessageType>" sets another kind, PMT_Choice by default)
            PlayerMessageType messageType = PlayerMessageType.PMT_Choice;
            string typeText;
            // A present but unknown MessageType fails the whole effect, while an absent one keeps
            // PMT_Choice.
            if (GetPayloadParamAsString(cPayloadParamMessageType, out typeText, false) && !Enum.TryParse(typeText, out messageType))
            {
                ALogger.LogWarningFormat("CE_PlayerMessage bad message type {0}", typeText);
                return false;
            }
            bool any = false;
            foreach (GameObject obj in GetEffectTargets(effectExecutor, fromCard, externalTarget, activePlayer, true))
            {
                APlayer other = obj.GetComponent<APlayer>();
                // The active player never sends a message to itself.
                if (other == null || other == activePlayer)
                {
                    continue;
                }
                APlayerMessage msg = new APlayerMessage();
                msg.FromPlayer = activePlayer.PlayerNum;
                msg.ToPlayer = other.PlayerNum;
                msg.MessageType = messageType;
                if (!string.IsNullOrEmpty(Payload))
                {
                    // The card is sent as the card-choice parameter in "key:payload" form; an
                    // empty payload sends no card.
                    msg.Params.Add(APlayerMessage.cParamMessageCardChoice + ":" + Payload);
                }
                other.ReceivePlayerMessage(msg, false);
                any = true;
            }
            return any;
        }

        public bool DoCardEffectDiplomaticRelationship(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            // Payload: the DiplomaticRelationship the playing player takes up with each target player
            clearUndoBuffer = true;
            DiplomaticRelationship relationship;
            if (activePlayer == null || !Enum.TryParse(Payload, out relationship))
            {
                ALogger.LogWarningFormat("Bad diplomatic relationship payload {0}", Payload);
                return false;
            }
            ACardTargetInfo targetInfo = SplitTargetInfo(GetTargetInfoParams(effectExecutor, fromCard, false, activePlayer, externalTarget));
            bool any = false;
            foreach (GameObject target in targetInfo.Targets)
            {
                APlayer other = (target != null) ? target.GetComponent<APlayer>() : null;
                if (other == null || other == activePlayer)
                {
                    continue;
                }
                // Only the active player's side of the relationship is set here, once toward each
                // other target player.
                activePlayer.SetDiplomaticRelationship(other.PlayerNum, relationship, true);
                any = true;
            }
            return any;
        }

        public bool DoCardEffectCrisisHistory(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            // Payload "Crisis,ChargeDelta": charge added to (or taken from) a crisis meter, with
            // the card as its source
            string crisisName, deltaText;
            // For example "Plague,-5" takes 5 charge from Plague; the card ID is recorded as the
            // source, empty when there is no card.
            AGame.Split(Payload, ',', out crisisName, out deltaText);
            float delta;
            if (string.IsNullOrEmpty(crisisName) || !float.TryParse(deltaText, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out delta))
            {
                ALogger.LogWarningFormat("CE_CrisisHistory bad payload {0}", Payload);
                return false;
            }
            ACrisisManager.Instance.AddCrisisHistory(ACrisisHistoryEntryType.CHE_Charge, crisisName, delta, fromCard != null ? fromCard.ID : "");
            return true;
        }

        public bool DoCardEffectMovementTypeOverride(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            // "terrainID,MovementType" for the target players
            string terrainID, mtText;
            // For example "Swamp,MT_Land" gives each target player that movement type for the
            // Swamp terrain.
            AGame.Split(Payload, ',', out terrainID, out mtText);
            MovementType mt;
            if (!Enum.TryParse(mtText, out mt))
            {
                ALogger.LogWarningFormat("CE_MovementTypeOverride bad payload {0}", Payload);
                return false;
            }
            foreach (GameObject obj in GetEffectTargets(effectExecutor, fromCard, externalTarget, activePlayer, true))
            {
                APlayer plr = obj.GetComponent<APlayer>();
                if (plr != null)
                {
                    plr.AddMovementTypeOverride(terrainID, mt);
                }
            }
            return true;
        }

        public bool DoCardEffectRecalculateMoveCosts(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = false;
            foreach (ALocation loc in AMapController.Instance.Locations.Values)
            {
                // Every map location is recomputed, for the active player only.
                loc.UpdateMoveCostForPlayer(activePlayer.PlayerNum);
            }
            return true;
        }

        public bool DoCardEffectAddHelpTopic(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = false;
            string topic, link;
            // Payload is "topic,link", and both go to every target player.
            AGame.Split(Payload, ',', out topic, out link);
            foreach (GameObject obj in GetEffectTargets(effectExecutor, fromCard, externalTarget, activePlayer, true))
            {
                APlayer plr = obj.GetComponent<APlayer>();
                if (plr != null)
                {
                    plr.AddHelpTopic(topic, link);
                }
            }
            return true;
        }

        public bool DoCardEffectInvokePower(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            // Payload: the culture power used by the active player on the external target (or the executor)
            ACulturePowerManager powerManager = activePlayer.GetComponent<ACulturePowerManager>();
            if (powerManager == null)
            {
                return false;
            }
            // The external target is used first, then the executor, else null.
            GameObject target = externalTarget != null ? externalTarget : (effectExecutor != null ? effectExecutor.gameObject : null);
            return powerManager.UsePower(Payload, activePlayer, target);
        }

        public bool DoCardEffectRemoveBuffs(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            // Payload: the buff ID root removed from every target (all buffs for an empty payload)
            foreach (GameObject obj in GetEffectTargets(effectExecutor, fromCard, externalTarget, activePlayer, false))
            {
                AGameData gd = obj.GetComponent<AGameData>();
                if (gd != null)
                {
                    gd.RemoveBuffs(Payload);
                }
            }
            return true;
        }

        public bool DoCardEffectSpawnLandmark(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            // Payload: the landmark placed on each target location that suits it (its map tile is
            // created there, neutral, and the landmark is recorded by coord)
            ALandmark landmark;
            if (ALandmarkManager.Instance == null || !ALandmarkManager.Instance.Landmarks.TryGetValue(Payload, out landmark))
            {
                ALogger.LogWarningFormat("CE_SpawnLandmark unknown landmark {0}", Payload);
                return false;
            }
            AEntityInfo info = AEntityInfoManager.Instance.Get(landmark.MapTile);
            if (info == null)
            {
                ALogger.LogWarningFormat("CE_SpawnLandmark {0}: unknown map tile {1}", Payload, landmark.MapTile);
                return false;
            }
            // A non-repeatable landmark that was placed anywhere before fails at once.
            if (!landmark.Repeatable && ALandmarkManager.Instance.PlacedLandmarks.ContainsValue(landmark.ID))
            {
                return false;
            }
            bool any = false;
            foreach (GameObject obj in GetEffectTargets(effectExecutor, fromCard, externalTarget, activePlayer, false))
            {
                ALocation loc = GetLocationOf(obj);
                // Locations whose coord the landmark rejects are skipped.
                if (loc == null || !landmark.IsValid(loc.TileCoord))
                {
                    continue;
                }
                AEntityTile existing = loc.GetTile();
                if (existing != null && existing.HasTag(AEntityTile.cSpecialTileEmpty))
                {
                    existing.DestroyEntity();
                }
                // The landmark tile belongs to the location's owner, not to the active player.
                AEntity created = AEntity.CreateEntity(AEntity.GetPrefabNameForEntityType(info, null, loc), info.ID, loc, loc.PlayerNum, false);
                if (created != null)
                {
                    // Placements are keyed by the coord's hash, so placing again on the same coord
                    // replaces the record.
                    ALandmarkManager.Instance.PlacedLandmarks[loc.TileCoord.GetHashCode()] = landmark.ID;
                    any = true;
                    if (!landmark.Repeatable)
                    {
                        // A non-repeatable landmark stops after its first successful placement.
                        break;
                    }
                }
            }
            return any;
        }

        public bool DoClearAlert(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = false;
            // Payload: the alert type cleared for the executor (all of that type)
            AGameAlertType alertType;
            if (!Enum.TryParse(Payload, out alertType))
            {
                ALogger.LogWarningFormat("CE_ClearAlert bad payload {0}", Payload);
                return false;
            }
            AAlertManager am = AAlertManager.Instance;
            if (am == null)
            {
                return false;
            }
            // Every alert of that type for the executor is cleared, and a null executor is passed
            // on as it is.
            am.ClearAlerts(alertType, effectExecutor);
            return true;
        }

        public bool DoCreateAlert(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = false;
            // Payload: the alert type raised for the active player, aimed at the executor
            AGameAlertType alertType;
            if (!Enum.TryParse(Payload, out alertType))
            {
                ALogger.LogWarningFormat("CE_CreateAlert bad payload {0}", Payload);
                return false;
            }
            AAlertManager am = AAlertManager.Instance;
            if (am == null)
            {
                return false;
            }
            AGameAlert alert = am.CreateGameAlert(AGameAlertSeverity.GAS_Normal, alertType, activePlayer.PlayerNum, false, true, fromCard != null ? fromCard.ID : "");
            if (alert == null)
            {
                // No alert from the manager still counts as success.
                return true;
            }
            alert.TargetEntity = effectExecutor;
            if (effectExecutor != null && effectExecutor.CurrentLoc != null)
            {
                // The alert points at the executor and, when it stands somewhere, at its tile.
                alert.TargetCoord = effectExecutor.CurrentLoc.TileCoord;
            }
            am.AddSafe(alert, true);
            return true;
        }

        public bool DoDataAlert(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = false;
            // Payload "DataKey,MaxVal,MessageKey": each target player is alerted as the value
            // reaches the fractions of MaxVal in the PayloadParam "Thresholds:0.5|1" (1 by default)
            string[] parts = Payload.Split(',');
            // For example "Gold,100,Msg-Gold" with "Thresholds:0.5|1" alerts at 50 and at 100.
            float maxVal;
            if (parts.Length < 3 || !float.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out maxVal))
            {
                ALogger.LogWarningFormat("CE_DataAlert bad payload {0}", Payload);
                return false;
            }
            List<float> thresholds = new List<float>();
            string thresholdText;
            if (GetPayloadParamAsString(cPayloadParamThresholds, out thresholdText, false))
            {
                foreach (string t in thresholdText.Split('|'))
                {
                    float frac;
                    // Unparseable thresholds are dropped, and if none remain a single threshold of
                    // 1 is used.
                    if (float.TryParse(t, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out frac))
                    {
                        thresholds.Add(frac);
                    }
                }
            }
            if (thresholds.Count == 0)
            {
                thresholds.Add(1f);
            }
            foreach (GameObject obj in GetEffectTargets(effectExecutor, fromCard, externalTarget, activePlayer, true))
            {
                APlayer plr = obj.GetComponent<APlayer>();
                if (plr != null)
                {
                    plr.AddDataAlert(parts[0].Trim(), thresholds, maxVal, parts[2].Trim());
                    // The data is checked right after the alert is added, not only at the next
                    // change.
                    plr.CheckDataAlerts(parts[0].Trim());
                }
            }
            return true;
        }

        public bool DoUnitDeploy(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            // The executing unit deploys into the tile it stands on (the target tile when given):
            // it leaves the map and works for that tile's region ("DeployedTile" holds the tile)
            AEntityCharacter unit = (effectExecutor != null) ? effectExecutor.GetComponent<AEntityCharacter>() : null;
            if (unit == null)
            {
                ALogger.LogWarningFormat("CE_UnitDeploy on card {0} has no unit executor", fromCard != null ? fromCard.ID : "");
                return false;
            }
            AEntityTile tile = null;
            // The first target that yields a tile wins, and later targets are ignored.
            foreach (GameObject obj in GetEffectTargets(effectExecutor, fromCard, externalTarget, activePlayer, false))
            {
                ALocation loc = GetLocationOf(obj);
                tile = obj.GetComponent<AEntityTile>();
                if (tile == null && loc != null)
                {
                    tile = loc.GetTile();
                }
                if (tile != null)
                {
                    break;
                }
            }
            if (tile == null)
            {
                return false;
            }
            AGameData gd = unit.GetComponent<AGameData>();
            // The tile is stored by its unique ID and the deployed flag set to 1 before income
            // projections are recomputed.
            gd.SetBaseValue(AEntity.cDeployedTile, tile.GetUniqueID());
            gd.SetBaseValue(AEntityCharacter.cIsDeployedKey, 1f);
            activePlayer.UpdateDeployedUnitIncomeProjections(false);
            // The city's frame lists the unit deployed there
            tile.CurrentLoc.UpdateCityStatus();
            return true;
        }

        public bool DoMessageDialog(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = false;
            // Payload: the text key shown to the active player in a message card
            AQueuedCard queued = new AQueuedCard();
            queued.IsFake = true;
            queued.FakeCard = Payload;
            queued.PlayerNum = activePlayer.PlayerNum;
            AGame.Instance.AddToCardQueue(queued);
            return true;
        }

        public bool DoCardEffectPlayerTreaty(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            // Treaties are kept on both players as "Treaty-<type>-<other player>"; "Cancel" ends them all
            foreach (GameObject obj in GetEffectTargets(effectExecutor, fromCard, externalTarget, activePlayer, true))
            {
                APlayer other = obj.GetComponent<APlayer>();
                if (other == null || other == activePlayer)
                {
                    continue;
                }
                SetTreaty(activePlayer, other.PlayerNum, Payload);
                // Both sides store the treaty, each keyed by the other player's number.
                SetTreaty(other, activePlayer.PlayerNum, Payload);
                if (Payload == "Cancel")
                {
                    // The borders close: armies on either side's land that may no longer stand there are pushed out
                    foreach (ALocation loc in AMapController.Instance.GetAllLocations())
                    {
                        if (loc.PlayerNum == activePlayer.PlayerNum || loc.PlayerNum == other.PlayerNum)
                        {
                            loc.DisplacePeacefulArmies(false);
                        }
                    }
                }
            }
            return true;
        }

        public static string cReligionPayloadCreate = "CREATE";

        public bool DoCardEffectAdjustReligion(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            // Payload CREATE: the target player founds a religion in its largest region (a human
            // names it in the create dialog, the AI picks a default one); any other payload is the
            // religion the target player takes up
            clearUndoBuffer = true;
            ACardTargetInfo targetInfo = SplitTargetInfo(GetTargetInfoParams(effectExecutor, fromCard, false, activePlayer, externalTarget));
            bool any = false;
            foreach (GameObject target in targetInfo.Targets)
            {
                APlayer plr = (target != null) ? target.GetComponent<APlayer>() : null;
                if (plr == null)
                {
                    continue;
                }
                if (Payload == cReligionPayloadCreate)
                {
                    // A city executor is used as the founding city; otherwise the target player's
                    // most populous city is used, and a player without one is skipped.
                    ACity city = (effectExecutor != null && effectExecutor.GetComponent<ACity>() != null) ? effectExecutor.GetComponent<ACity>() : plr.GetCityWithLargestPopulation();
                    if (city == null)
                    {
                        continue;
                    }
                    if (plr.PlayerType == APlayerType.PT_AI)
                    {
                        // AI players found the religion directly at that city's tile.
                        plr.GetComponent<APlayerAI>().CreateNewReligion(city.GetTileCoord());
                    }
                    else if (plr.IsVisualized())
                    {
                        // Only the dialog opens; the founding clears the history, so that Cancel still refunds
                        clearUndoBuffer = false;
                        ACommandManager.Instance.PendingReligionCity = city;
                        AUIManager.Instance.ShowReligionCreateDialog();
                        AUIManager.Instance.ReligionCreateDialog.GetComponent<AReligionCreateDialog>().CreateNewReligion(city.GetTileCoord());
                    }
                }
                else
                {
                    plr.SetReligion(Payload);
                }
                any = true;
            }
            return any;
        }

        public bool DoFakeConvertUnits(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            // The target units of other players are replaced by units of the same type for the
            // active player, where they stand (a conversion done by respawning, not by an owner change)
            bool any = false;
            foreach (GameObject obj in GetEffectTargets(effectExecutor, fromCard, externalTarget, activePlayer, false))
            {
                List<AEntityCharacter> units = new List<AEntityCharacter>();
                // A unit target converts itself, and a location target converts every unit
                // standing there.
                AEntityCharacter single = obj.GetComponent<AEntityCharacter>();
                if (single != null)
                {
                    units.Add(single);
                }
                else
                {
                    ALocation loc = obj.GetComponent<ALocation>();
                    if (loc != null)
                    {
                        foreach (AEntity e in loc.Entities)
                        {
                            AEntityCharacter ch = (e != null) ? e.GetComponent<AEntityCharacter>() : null;
                            if (ch != null)
                            {
                                units.Add(ch);
                            }
                        }
                    }
                }
                foreach (AEntityCharacter unit in units)
                {
                    // Units already removed, already owned by the active player, or off the map
                    // are left as they are.
                    if (unit.IsRemoved || unit.PlayerNum == activePlayer.PlayerNum || unit.CurrentLoc == null)
                    {
                        continue;
                    }
                    // The type and location are read before DestroyEntity, since the new unit is
                    // created from them afterwards.
                    AEntityInfo info = AEntityInfoManager.Instance.Get(unit.TypeID);
                    ALocation at = unit.CurrentLoc;
                    unit.DestroyEntity();
                    if (info != null && AEntity.CreateEntity(AEntity.GetPrefabNameForEntityType(info, activePlayer, at), info.ID, at, activePlayer.PlayerNum, false) != null)
                    {
                        any = true;
                    }
                }
            }
            return any;
        }

        public bool DoChangeTerrain(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            // Payload: the terrain type the target locations become
            foreach (GameObject obj in GetEffectTargets(effectExecutor, fromCard, externalTarget, activePlayer, false))
            {
                ALocation loc = GetLocationOf(obj);
                if (loc != null)
                {
                    // The visuals are rebuilt right after, so the new terrain shows.
                    loc.TerrainType = Payload;
                    loc.RebuildVisuals(false);
                }
            }
            return true;
        }

        public bool DoApplyDamage(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            // Payload: health taken from each target unit; a unit left with none dies
            float damage;
            if (!float.TryParse(Payload, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out damage))
            {
                ALogger.LogWarningFormat("CE_ApplyDamage bad payload {0}", Payload);
                return false;
            }
            foreach (GameObject obj in GetEffectTargets(effectExecutor, fromCard, externalTarget, activePlayer, false))
            {
                AEntityCharacter unit = obj.GetComponent<AEntityCharacter>();
                if (unit == null)
                {
                    continue;
                }
                AGameData gd = unit.GetComponent<AGameData>();
                // For example 10 health and a payload of 15 leaves 0, and the unit is queued as
                // dead.
                float health = Mathf.Max(0f, gd.GetFloatValue(AEntityCharacter.cStatHealth) - damage);
                gd.SetBaseValue(AEntityCharacter.cStatHealth, health);
                // This log reads the executor's name, so the handler expects an executor.
                ALogger.LogFormat("City attack of {0} on {1} at {2}: health {3}", effectExecutor.GetEntityName(), unit.GetDisplayName(), unit.CurrentLoc.TileCoord, health);
                if (health <= 0f)
                {
                    AGame.Instance.AddPendingDead(unit);
                }
            }
            // Deaths are processed once, after every target has taken its damage.
            AGame.Instance.ProcessPendingDead();
            return true;
        }

        public bool DoRebuildLighting(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = false;
            // Payload: the lighting profile to load; empty goes back to the current profile
            if (ALightingManager.Instance == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(Payload))
            {
                ALightingManager.Instance.ResetLightingProfile(true);
                return true;
            }
            // The result is whether the profile loaded.
            return ALightingManager.Instance.LoadLightingProfile(Payload);
        }
    }
}
