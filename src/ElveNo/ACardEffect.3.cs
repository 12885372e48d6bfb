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
            List<ALocation> locations = new List<ALocation>();
            int numSpawnsPerRegion = 1; // spawn this many places in each target region
            int radius = 0;
            GetPayloadParamAsInt(cPayloadParamSpawnPerRegion, true, effectExecutor, activePlayer, externalTargetObj, standardTargetObj, out numSpawnsPerRegion);
            GetPayloadParamAsInt(cPayloadParamSpawnRadius, out radius);
            foreach (GameObject targetIter in targetInfo.Targets)
            {
                APlayer player = targetIter.GetComponent<APlayer>();
                if (player != null)
                {
                    List<ACity> cities = player.GetAllCities();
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
                            List<ATileCoord> tileCoords = AMapController.Instance.FindTilesInAreaWithMovementType(iterTile.CurrentLoc.TileCoord, radius, mt, player.PlayerNum);
                            // The candidate tiles are shuffled so that the first tile passing the
                            // filter is a random pick. Repeated picks around the same city can
                            // still land on the same tile.
                            ACard.ShuffleList(tileCoords, null);
                            ALocation location = null;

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
            APlayer player = AGame.Instance.GetPlayer(forPlayer);
            List<ALocation> locations = GenerateSpawnEffectLocations(targetInfo, effectExecutor, player, externalTargetObj, null);
            foreach (ALocation loc in locations)
            {
                if (loc == null)
                {
                    continue;
                }
                ACardTargetInfo entityTargetInfo = new ACardTargetInfo();
                entityTargetInfo.TargetType = CardTargetType.LOC;
                entityTargetInfo.Targets.Add(loc.gameObject);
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
            CurrentChallengeResult = challengeResult;
            CurrentExecutor = effectExecutor;

            ACardTargetInfo targetInfo = SplitTargetInfo(GetTargetInfoParams(effectExecutor, fromCard, false, activePlayer, externalTarget));
            ACardOperatorInfo opInfo = SplitOperatorPayloadSpecial(PayloadWrapper, new SpecialDataValueDelegate(OnSpecialValueLookup), true, effectExecutor, activePlayer, externalTarget, null);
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
                bool checkEntBuffer = true;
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

            bool evalOpMarkup = GetPayloadParamAsBool(cPayloadParamEvaluateOpMarkup);
            foreach (GameObject objIter in targetInfo.Targets)
            {
                // With op markup evaluation on, the operator is re-parsed per target, so values
                // can depend on the current object.
                if (evalOpMarkup)
                {
                    opInfo = SplitOperatorPayloadSpecial(PayloadWrapper, new SpecialDataValueDelegate(OnSpecialValueLookup), true, effectExecutor, activePlayer, externalTarget, objIter);
                }
                bool buffResult = false;
                bool addAsBuff = false;
                string buffReplacementName = "";

                if (fromCard != null)
                {
                    if (fromCard.ExecutionType == CardEffectExecutionType.CX_Passive ||
                        fromCard.CardTags.HasTag(cTagForceEffectAsBuff))
                    {
                        addAsBuff = true;
                    }
                }

                if (GetPayloadParamAsBool(cPayloadParamForceEffectNotAsBuff))
                {
                    addAsBuff = false;
                }

                string forceBuffParamName;
                if (GetPayloadParamAsString(cPayloadParamForceBuffName, out forceBuffParamName, true))
                {
                    addAsBuff = true;
                    buffReplacementName = ApplyBuffStringReplacements(forceBuffParamName, objIter, effectExecutor);
                }

                // Resources on players are never buffed, so they change permanently. The
                // temporary-internal parameter also forces a direct change.
                if (addAsBuff)
                {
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
                    gd.RemoveBuff(clearBuffName, true);
                    continue;
                }
                else if (addAsBuff)
                {
                    float value = gd.GetFloatValue(opInfo.Data, 0.0f);
                    string buffName = "";
                    if (String.IsNullOrEmpty(buffReplacementName))
                    {
                        buffName = ACardEffects.GetBuffEffectName(fromCard.ID, choiceIndex, effectIndex);
                    }
                    else
                    {
                        buffName = buffReplacementName;
                    }
                    
                    // The buff goes on the target object's own game data, even for LOC targets
                    // whose undo capture used the tile's data.
                    AGameData iterGd = objIter.GetComponent<AGameData>();
                    AGame.Instance.SafeSetBuffBaseValue(opInfo.Data, iterGd);

                    string srcName = string.Format("{0}-CardTitle", fromCard.ID);

                    ABuff newBuff = ACardEffects.ExecuteEffectAdjustGameDataBuff(iterGd, opInfo, buffName, srcName, ReverseOnPassive, DisplayAsPercentage);
                    // A card duration of 0 or less leaves the buff's default duration unchanged.
                    if (newBuff != null && fromCard.Duration > 0)
                    {
                        iterGd.RefreshBuffDuration(newBuff.ID, fromCard.Duration);
                    }
                    if (newBuff != null)
                    {
                        newBuff.IconName = fromCard.CardSpriteName;
                        float decayPerTurn;
                        if (GetPayloadParamAsFloat(cPayloadParamBuffDecay, out decayPerTurn))
                        {
                            // Decay is anchored to the target's current effective turn count. A
                            // missing decay limit leaves decayLimit at its out value.
                            int turnNum = AGame.Instance.GetEffectiveTurnCountForObject(objIter);
                            float decayLimit;
                            GetPayloadParamAsFloat(cPayloadParamBuffDecayLimit, out decayLimit);
                            newBuff.SetDecay(decayPerTurn, decayLimit, turnNum);
                        }
                        buffResult = true;
                    }
                }
                else
                {
                    GameObject execGameObject = null;
                    if (effectExecutor != null)
                    {
                        execGameObject = effectExecutor.gameObject;
                    }
                    if (opInfo == null)
                    {
                        ALogger.LogWarningFormat("super WTF opinfo is null from payload {0}, obj {1}", Payload, objIter);
                        continue;
                    }

                    float valueBeforeChange = gd.GetFloatValue(opInfo.Data, 0.0f);
                    bool forceFloorValue = GetPayloadParamAsBool(cPayloadParamForceFloorValue);
                    buffResult = ACardEffects.ExecuteEffectAdjustGameData(gd, opInfo, execGameObject, fromCard, forceFloorValue);
                    float newValue = gd.GetFloatValue(opInfo.Data, 0f);

                    // The change is measured after the operator is applied, so sound, entity and
                    // notification hooks see the real delta, including any floor clamping.
                    float valueChange = newValue - valueBeforeChange;
                    ASoundManager.Instance.OnGameDataChange(objIter, opInfo.Data, valueChange);
                    AEntity entIter = objIter.GetComponent<AEntity>();
                    if (entIter != null)
                    {
                        entIter.OnGameDataChange(opInfo.Data, valueChange);
                    }
                    if (valueChange != 0.0f)
                    {
                        APlayer iterPlayer = objIter.GetComponent<APlayer>();
                        if (iterPlayer != null && iterPlayer.PlayerNum == AGame.Instance.GetVisualizedPlayerNum())
                        {
                            string notifyParam;
                            if (GetPayloadParamAsString(cPayloadParamPopupNotify, out notifyParam, true))
                            {
                                AUIManager.Instance.ShowGameDataNotification(notifyParam, opInfo.Data, valueBeforeChange, newValue, fromCard);
                            }

                            string flyoffNotifyParam;
                            if (GetPayloadParamAsString(cPayloadParamFlyoffNotify, out flyoffNotifyParam, true))
                            {
                                GameObject flyoffTargetObj = null;
                                if (flyoffNotifyParam == "EXEC")
                                {
                                    flyoffTargetObj = objIter;
                                } else if (flyoffNotifyParam == "EXTTARGET")
                                {
                                    flyoffTargetObj = externalTarget;
                                }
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

                if (!buffResult)
                {
                    result = false;
                }
            }

            return result;
        }

        private bool DoCardEffectSetStringData(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            // Defaults to clearing undo. Only a plain set from a card tagged as undoable keeps the
            // buffer.
            clearUndoBuffer = true;
            ACardTargetInfo targetInfo = SplitTargetInfo(GetTargetInfoParams(effectExecutor, fromCard, false, activePlayer, externalTarget));
            List<string> payloadSplit = AGame.Split(Payload, ',');
            if (payloadSplit.Count != 2 && payloadSplit.Count != 3)
            {
                ALogger.LogWarningFormat("Bad payload {0}", Payload);
                return false;
            }

            // Multi mode appends the value under the first free "key-N" slot. A slot counts as
            // free when it is missing or holds an empty string. After 1000 filled slots, nothing
            // is written.
            bool multiValue = false;
            if (payloadSplit.Count == 3 && payloadSplit[2] == cSpecialSetStringParamMulti)
            {
                multiValue = true;
            }

            foreach (GameObject gameObject in targetInfo.Targets)
            {
                AGameData gd = gameObject.GetComponent<AGameData>();
                if (!multiValue)
                {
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

        private bool DoCardEffectSpawnEntity(AEntity effectExecutor, ElveNo.ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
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
            GetPayloadParamAsInt(cPayloadParamWeightedMultiValString, true, effectExecutor, activePlayer, externalTarget, null, out spawnCountNum);

            int maxSpawnDistance;
            GetPayloadParamAsInt(cPayloadParamMaxSpawnDistance, true, effectExecutor, activePlayer, externalTarget, (GameObject)null, out maxSpawnDistance);
            string requiredTerrainTag;
            GetPayloadParamAsString(cPayloadParamSpawnRequiredTerrainTag, out requiredTerrainTag, true);
            string excludeTag;
            GetPayloadParamAsString(cPayloadParamSpawnExcludeTag, out excludeTag, true);
            string magnetTag;
            GetPayloadParamAsString(cPayloadParamSpawnMagnetTag, out magnetTag, true);
            float boostAquaticWeights;
            GetPayloadParamAsFloat(cPayloadParamBoostAquaticWeights, out boostAquaticWeights);
            if (!string.IsNullOrEmpty(requiredTerrainTag))
            {
                requiredTerrainTag = AGame.SanitizeTag(requiredTerrainTag);
            }
            // A max distance of 0 means "use the default". A negative value clamps to 0, which
            // allows placement only on the target itself.
            if (maxSpawnDistance == 0)
            {
                maxSpawnDistance = cDefaultMaxPlacementDist;
            }
            else if (maxSpawnDistance < 0)
            {
                maxSpawnDistance = 0;
            }

            bool warnOnFailure = GetPayloadParamAsBool(cPayloadParamWarnOnFailure); ;

            int limitCount;
            GetPayloadParamAsInt(cPayloadParamSpawnLimit, true, effectExecutor, activePlayer, externalTarget, (GameObject)null, out limitCount);

            APlayer spawnPlayer = AGame.Instance.GetPlayer(ownPlayerNum);
            Func<string, float> entityPreviewWeightModifierCB = null;
            if (effectExecutor != null && effectExecutor.CurrentLoc != null &&
                !Mathf.Approximately(boostAquaticWeights, 0f))
            {
                List<ALocation> adjacentLocs = effectExecutor.CurrentLoc.GetAdjacentLocations();

                // Compute lake bias for spawn results
                float averageShoreLakeBiasPerTile = 0f;
                int maxWaterTransportRegionSize = 0;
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
            ALogger.LogWarningFormat("card effect {0} failed from card {1}, choice {2}, effect {3}", EffectType.ToString(), fromCard.ID, choiceIndex, effectIndex);
            return false;
        }

        private bool DoCardEffectGameOver(AEntity effectExecutor, ElveNo.ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            ACardTargetInfo targetInfo = SplitTargetInfo(GetTargetInfoParams(effectExecutor, fromCard, false, activePlayer, externalTarget));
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
            foreach (GameObject objIter in targetInfo.Targets)
            {
                objIter.GetComponent<AEntity>().CardEffectMessage(Payload);
            }
            return true;
        }

        private bool DoCardEffectAddCard(AEntity effectExecutor, ElveNo.ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
            List<string> payloadSplit = AGame.Split(Payload, ',');
            string newCardStr = payloadSplit[0];

            string cardExtraInfo = "";
            if (payloadSplit.Count > 1)
            {
                cardExtraInfo = payloadSplit[1];
            }
            ADeck fromDeck;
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
                deckTargetString = deckTargetString.Remove(0, CardTargetType.DECK.ToString().Length + 1);
            }
            ADeck targetDeck = ADeckManager.Instance.GetDeckByPlayer(deckTargetString, false, playerNum);
            string tag = AGame.SanitizeTag(payloadSplit[1]);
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
                AUIManager.Instance.SetMultiCardDialogData(this, effectExecutor.gameObject);
            }
            else
            {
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
                queuedCard.FromDeck = deck;

                queuedCard.PlayerNum = activePlayer.PlayerNum;
                AGame.Instance.AddToCardQueue(queuedCard);
            }
            return true;
        }

        private bool DoCardEffectRemoveCardOrReshuffle(AEntity effectExecutor, ElveNo.ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            clearUndoBuffer = true;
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
            return true;
        }

        #region Members used by the other parts (declared from their callers)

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

        public static ACardTargetInfo SplitTargetInfo(ASplitTargetInfoParams splitParams)
        {
            throw new NotImplementedException("unwritten: ACardEffect.SplitTargetInfo");
        }

        public static ACardOperatorInfo SplitOperatorPayload(AStringWrapper payload, AEntity actionExecutor, APlayer currPlayerOverride, GameObject externalTargetObj, GameObject standardTargetObj)
        {
            throw new NotImplementedException("unwritten: ACardEffect.SplitOperatorPayload");
        }

        public static ACardOperatorInfo SplitOperatorPayloadSpecial(AStringWrapper payload, SpecialDataValueDelegate specialValueLookup, bool evaluateSpecialValue, AEntity actionExecutor, APlayer currPlayerOverride, GameObject externalTargetObj, GameObject standardTargetObj = null)
        {
            throw new NotImplementedException("unwritten: ACardEffect.SplitOperatorPayloadSpecial");
        }

        public float OnSpecialValueLookup(AEntity actionExecutor, string specialValText, APlayer currPlayerOverride)
        {
            throw new NotImplementedException("unwritten: ACardEffect.OnSpecialValueLookup");
        }

        public bool OnSpecialValueDisplayText(AEntity actionExecutor, string specialValText, APlayer currPlayerOverride, out string operatorResourceDisplay, out string specialValueOverrideText, string prefix)
        {
            throw new NotImplementedException("unwritten: ACardEffect.OnSpecialValueDisplayText");
        }

        public string OnSpecialValuePrefix(ACardOperatorInfo opInfo, float specialValue)
        {
            throw new NotImplementedException("unwritten: ACardEffect.OnSpecialValuePrefix");
        }

        public string GetOperatorDisplay(EffectOperator op, string data, float val, float val2)
        {
            throw new NotImplementedException("unwritten: ACardEffect.GetOperatorDisplay");
        }

        public string GetValueBracketNotationString(string rawText, AEntity effectExecutor, APlayer activePlayer, GameObject externalTarget)
        {
            throw new NotImplementedException("unwritten: ACardEffect.GetValueBracketNotationString");
        }

        public string ApplyBuffStringReplacements(string rawText, GameObject targetObj, AEntity effectExecutor)
        {
            throw new NotImplementedException("unwritten: ACardEffect.ApplyBuffStringReplacements");
        }

        public bool GetPayloadParamAsString(string paramKey, out string paramVal, bool allowEmpty)
        {
            throw new NotImplementedException("unwritten: ACardEffect.GetPayloadParamAsString");
        }

        public bool GetPayloadParamAsBool(string paramKey)
        {
            throw new NotImplementedException("unwritten: ACardEffect.GetPayloadParamAsBool");
        }

        public bool GetPayloadParamAsFloat(string paramKey, out float paramVal)
        {
            throw new NotImplementedException("unwritten: ACardEffect.GetPayloadParamAsFloat");
        }

        public bool GetPayloadParamAsInt(string paramKey, out int paramVal)
        {
            throw new NotImplementedException("unwritten: ACardEffect.GetPayloadParamAsInt");
        }

        public bool GetPayloadParamAsInt(string paramKey, bool allowGameValue, AEntity effectExecutor, APlayer activePlayer, GameObject externalTarget, GameObject standardTarget, out int paramVal)
        {
            throw new NotImplementedException("unwritten: ACardEffect.GetPayloadParamAsInt");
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
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectDebugLog");
        }

        public bool DoCardEffectDestroyEntity(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectDestroyEntity");
        }

        public bool DoCardEffectDestroyRegion(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectDestroyRegion");
        }

        public bool DoCardEffectPlayCard(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectPlayCard");
        }

        public bool DoCardEffectWorldText(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectWorldText");
        }

        public bool DoCardEffectRemoveEntitySpawns(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectRemoveEntitySpawns");
        }

        public bool DoCardEffectFakeCard(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectFakeCard");
        }

        public bool DoCardEffectPopupText(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectPopupText");
        }

        public bool DoCardEffectPlaySound(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectPlaySound");
        }

        public bool DoCardEffectUseCount(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectUseCount");
        }

        public bool DoCardEffectRevealTiles(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectRevealTiles");
        }

        public bool DoCardEffectClearTile(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectClearTile");
        }

        public bool DoCardEffectApplySlotModifier(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectApplySlotModifier");
        }

        public bool DoCardEffectClearSlotModifier(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectClearSlotModifier");
        }

        public bool DoCardEffectPlayFX(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectPlayFX");
        }

        public bool DoCardEffectGatherResources(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectGatherResources");
        }

        public bool DoCardEffectCreateTile(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectCreateTile");
        }

        public bool DoCardEffectSpecial(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectSpecial");
        }

        public bool DoCardEffectUnlockContent(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectUnlockContent");
        }

        public bool DoCardEffectResearchTech(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectResearchTech");
        }

        public bool DoCardEffectChooseAge(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectChooseAge");
        }

        public bool DoCardEffectChangeTerritoryControl(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectChangeTerritoryControl");
        }

        public bool DoCardEffectRevealHiddenTile(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectRevealHiddenTile");
        }

        public bool DoCardEffectRebuildVisuals(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectRebuildVisuals");
        }

        public bool DoCardEffectBorderVision(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectBorderVision");
        }

        public bool DoCardEffectAssignSpecialization(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectAssignSpecialization");
        }

        public bool DoCardEffectRemoveSpecialization(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectRemoveSpecialization");
        }

        public bool DoCardEffectRefillCultureMeter(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectRefillCultureMeter");
        }

        public bool DoCardEffectShowDialog(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectShowDialog");
        }

        public bool DoCardEffectAdjustPopulation(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectAdjustPopulation");
        }

        public bool DoCardEffectCityProduction(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectCityProduction");
        }

        public bool DoCardEffectPlayerMessage(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectPlayerMessage");
        }

        public bool DoCardEffectDiplomaticRelationship(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectDiplomaticRelationship");
        }

        public bool DoCardEffectCrisisHistory(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectCrisisHistory");
        }

        public bool DoCardEffectMovementTypeOverride(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectMovementTypeOverride");
        }

        public bool DoCardEffectRecalculateMoveCosts(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectRecalculateMoveCosts");
        }

        public bool DoCardEffectAddHelpTopic(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectAddHelpTopic");
        }

        public bool DoCardEffectInvokePower(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectInvokePower");
        }

        public bool DoCardEffectRemoveBuffs(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectRemoveBuffs");
        }

        public bool DoCardEffectSpawnLandmark(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectSpawnLandmark");
        }

        public bool DoClearAlert(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoClearAlert");
        }

        public bool DoCreateAlert(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCreateAlert");
        }

        public bool DoDataAlert(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoDataAlert");
        }

        public bool DoUnitDeploy(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoUnitDeploy");
        }

        public bool DoMessageDialog(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoMessageDialog");
        }

        public bool DoCardEffectPlayerTreaty(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectPlayerTreaty");
        }

        public bool DoCardEffectAdjustReligion(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoCardEffectAdjustReligion");
        }

        public bool DoFakeConvertUnits(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoFakeConvertUnits");
        }

        public bool DoChangeTerrain(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoChangeTerrain");
        }

        public bool DoApplyDamage(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoApplyDamage");
        }

        public bool DoRebuildLighting(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer)
        {
            throw new NotImplementedException("unwritten: ACardEffect.DoRebuildLighting");
        }

        #endregion
    }
}
