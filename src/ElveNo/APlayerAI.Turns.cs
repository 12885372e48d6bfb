/*
 * Runs one computer player's turn and keeps that player's AI state across saves. BeginTurn creates
 * the player's AI random generator, runs Setup once, and starts the RunTurn coroutine. RunTurn
 * waits a frame, calls TakeTurn, waits again and calls EndTurn, and before each step it checks
 * through IsStillMyTurn that the game, turn, player and phase have not changed. TakeTurn refreshes
 * the DataView of the other players' units, runs the Behaviors delegate (explore or attack) for
 * each army group in a behavior role, picks research, and fills idle city queues; the commands it
 * queues are run by AGame.ExecuteCommands. Capture and Apply copy goal lists, operations and the
 * data view to and from an APlayerState, and WriteStateToLastTurnDebug writes a nested snapshot of
 * all of this into the player's debug log.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;
using System.Linq;
using UnityEngine.UI;

namespace ElveNo
{
    public partial class APlayerAI : MonoBehaviour
    {
        /// <summary>
        /// Build IDs that Capture saves into the AI state and Apply restores from it.
        /// </summary>
        public List<string> StartingBuilds=new List<string>();
        /// <summary>
        /// Filled by Setup and looked up by TakeTurn using each group's Role.BehaviorType. A
        /// behaviour type with no entry here makes its group do nothing that turn.
        /// </summary>
        protected Dictionary<BehaviorType,UnitBehaviorDelegate> Behaviors=new Dictionary<BehaviorType,UnitBehaviorDelegate>();
        protected Dictionary<CultureEffectType,PowerScoreDelegate> PowerScoreDelegates=new Dictionary<CultureEffectType,PowerScoreDelegate>();
        protected Dictionary<CultureEffectType,PowerScoreSimpleDelegate> PowerScoreEarlyDelegates=new Dictionary<CultureEffectType,PowerScoreSimpleDelegate>();
        [System.NonSerialized]
        public List<AStackCompositionInfo> StackCompositionScores=new List<AStackCompositionInfo>();
        protected Dictionary<string,float> DesiredUnitWeights=new Dictionary<string,float>();
        protected Dictionary<string,float> CurrentRegionBuildWeights=new Dictionary<string,float>();
        protected Dictionary<string,float> CurrentRegionResourceWeights=new Dictionary<string,float>();
        protected List<int> StackSplitOrphanCoords=new List<int>();
        public APlayerAIDataView DataView=new APlayerAIDataView();
        /// <summary>
        /// Saved and restored with the AI state so that choices still waiting for an answer survive
        /// a load.
        /// </summary>
        public List<int> PendingChoiceMessages=new List<int>();
        List<BehaviorType> TempBehaviors=new List<BehaviorType>();
        protected List<VectorLine> DebugArrows=new List<VectorLine>();
        List<AEntity> TempAttackEntityList=new List<AEntity>();
        List<AEntityInfo> TempEntityInfo=new List<AEntityInfo>();
        Dictionary<int,bool> TempEnvoyDeployedCache=new Dictionary<int,bool>();
        List<int> TempTileScoreTileHashes=new List<int>();
        List<AEntityCharacter> TempTileScoreUnitList=new List<AEntityCharacter>();
        List<AEntityCharacter> TempExploreStackUnitList=new List<AEntityCharacter>();
        AWeightedValueTable<string> TempWVT=new AWeightedValueTable<string>();
        List<string> TempImportGoods=new List<string>();
        List<string> TempExportGoods=new List<string>();
        List<string> TempOutputResources=new List<string>();
        List<string> TempOutputGoods=new List<string>();
        List<AEntityCharacter> TempHarvestCharacterList=new List<AEntityCharacter>();
        List<AEntityCharacter> TempAirUnitQueryList=new List<AEntityCharacter>();
        List<AEntityCharacter> TempAirUnitList=new List<AEntityCharacter>();
        List<AEntityCharacter> TempAttackAirStack=new List<AEntityCharacter>();
        Dictionary<ACity,List<AEntityCharacter>> TempAirUnitsByRegion=new Dictionary<ACity,List<AEntityCharacter>>();
        Dictionary<int,float> TempAirAttackEvalTargets=new Dictionary<int,float>();
        List<AEntityCharacter> TempEvaluateAirTargetUnitList=new List<AEntityCharacter>();
        List<AEntityCharacter> TempEvaluateAirTargetUnitList2=new List<AEntityCharacter>();
        HashSet<int> TempAirTargetHashCoords=new HashSet<int>();
        /// <summary>
        /// GoalTags, ActiveGoalCards and InactiveGoalCards are saved together. Apply restores them
        /// only when the saved GoalTags list exists; otherwise it sets RebuildGoalTags.
        /// </summary>
        public List<string> GoalTags=new List<string>();
        public List<string> ActiveGoalCards=new List<string>();
        public List<string> InactiveGoalCards=new List<string>();
        [System.NonSerialized]
        protected List<ACard> TempGoalCardsToApply=new List<ACard>();
        [System.NonSerialized]
        protected List<ACard> TempGoalCardsToUnapply=new List<ACard>();
        [System.NonSerialized]
        protected List<string> TempGoalCardsToRemove=new List<string>();
        protected Dictionary<string,Action> AIAgeRuleHandlers=new Dictionary<string,Action>();
        /// <summary>
        /// Listed in the debug dump, saved and restored by Capture and Apply, and given PostLoad
        /// after a load. NextOperationID is saved alongside it.
        /// </summary>
        public List<APlayerAIOperationBase> Operations=new List<APlayerAIOperationBase>();
        [System.NonSerialized]
        protected Dictionary<string,float> TempWeightsByTag=new Dictionary<string, float>();
        [System.NonSerialized]
        protected Dictionary<string,string> TempPowerUseReservations=new Dictionary<string, string>();
        /// <summary>
        /// Each pool is built with a factory for new lists and an action that empties a list.
        /// </summary>
        protected AObjectPool<List<string>> TempStringListPool=new AObjectPool<List<string>>(()=>new List<string>(),x=>x.Clear());
        [System.NonSerialized]
        protected List<AArmyGroup> TempArmyList=new List<AArmyGroup>();
        [System.NonSerialized]
        protected Dictionary<StackTypePreference,List<AEntityCharacter>> TempArmyStackPrefs=new Dictionary<StackTypePreference, List<AEntityCharacter>>();
        [System.NonSerialized]
        protected Dictionary<AEntityCharacter,StackTypePreference> TempEntityStackPrefs=new Dictionary<AEntityCharacter,StackTypePreference>();
        [System.NonSerialized]
        protected AObjectPool<List<AEntityCharacter>> TempCharacterListPool=new AObjectPool<List<AEntityCharacter>>(()=>new List<AEntityCharacter>(),x=>x.Clear());
        [System.NonSerialized]
        protected AObjectPool<List<AArmyStack>> TempStackListPool=new AObjectPool<List<AArmyStack>>(()=>new List<AArmyStack>(),x=>x.Clear());
        [System.NonSerialized]
        protected List<StackTypePreference> TempStackPrefList=new List<StackTypePreference>();
        [System.NonSerialized]
        protected AObjectPool<List<AEntity>> TempEntityPool=new AObjectPool<List<AEntity>>(()=>new List<AEntity>(),x=>x.Clear());
        [System.NonSerialized]
        protected List<APlayerAIDiplomaticDynamicWeight> TempDiploDynamicWeights=new List<APlayerAIDiplomaticDynamicWeight>();
        [System.NonSerialized]
        public List<APlayerAIDelayedCulturePower> DelayedCulturePowers=new List<APlayerAIDelayedCulturePower>();
        [System.NonSerialized]
        protected Dictionary<int,float> TempWarningWeights=new Dictionary<int, float>();
        /// <summary>
        /// Writes a tree of debug messages: each AddMessage(...).Push() opens a child level that a
        /// later Pop closes. Every Push below is paired with a Pop, so the tree ends back at the
        /// level where it began. Any new section has to keep that pairing, or the sections after it
        /// will be nested under the wrong parent.
        /// </summary>
        protected void WriteStateToLastTurnDebug(string title)
        {
            var pl=GetComponent<APlayer>();
            // Debug logging is optional: with no log attached, nothing is gathered at all.
            if(pl.LastTurnDebug==null) return;
            var game=GetComponent<AGameData>();
            pl.LastTurnDebug.AddMessage(title).Push();
            pl.LastTurnDebug.AddMessage("Resources").Push();
            {
                pl.LastTurnDebug.AddMessage($"Coin: {game.GetFloatValue(APlayer.cResCoin,0)}");
                pl.LastTurnDebug.AddMessage($"Culture: {game.GetFloatValue(APlayer.cResCulture,0)}/{pl.GetCultureMeterMax()}");
                pl.LastTurnDebug.AddMessage($"IP: {game.GetFloatValue(APlayer.cResImprovementPoints,0)}");
                pl.LastTurnDebug.AddMessage($"Knowledge: {game.GetFloatValue(APlayer.cResKnowledge,0)}");
            }
            var domm=pl.GetComponent<ADomainManager>();
            foreach(var id in domm.DomainXPTypes)
            {
                var str=id+": ";
                if(domm.IsDomainUnlocked(id)) {str+=string.Format("{0}",domm.GetDomainXP(id));}
                else {str+="Locked";}
                pl.LastTurnDebug.AddMessage(str);
            }
            pl.LastTurnDebug.Pop();
            pl.LastTurnDebug.AddMessage("Cities").Push();
            {
                foreach(var city in pl.GetAllCities())
                {
                    // Each city becomes a node tied to its tile coordinate. A null display name is
                    // written as an empty string.
                    pl.LastTurnDebug.AddMessageAtCoord(city.GetTileCoord(),city.GetDisplayName()??"").Push();
                    {
                        {
                            pl.LastTurnDebug.AddMessage($"Population: {city.GetPopulation(false)}");
                            pl.LastTurnDebug.AddMessage($"MaxPop: {city.GetMaximumPopulation()}");
                            pl.LastTurnDebug.AddMessage($"Region Level: {city.GetRegionLevel()}");
                        }
                        // For vassal cities only the population lines are written; production,
                        // buildings and improvements are skipped.
                        if(!city.IsVassal())
                        {
                            {
                                // Only the item at the head of the primary queue is shown, as
                                // points gathered over total cost.
                                var cqi=city.PrimaryProductionQueue.GetQueuedItem(0);
                                if(cqi!=null)
                                {
                                    var cost=city.PrimaryProductionQueue.GetCost(cqi,city);
                                    var pts=city.PrimaryProductionQueue.GetProductionPoints(cqi);
                                    pl.LastTurnDebug.AddMessage($"Production: {cqi.ID}, {pts}/{cost}");
                                }
                                else
                                {
                                    pl.LastTurnDebug.AddMessage("Production: NULL");
                                }
                                var buildings=city.GetBuildings(true);
                                pl.LastTurnDebug.AddMessage($"Buildings ({buildings.Count})").Push();
                                {
                                    foreach(var ob in buildings)
                                    {
                                        var bng=ob as AEntityBuilding;
                                        if(bng!=null) {pl.LastTurnDebug.AddMessage($"{bng.TypeID}");}
                                        else {pl.LastTurnDebug.AddMessage($"Non-building??? {ob.GetEntityName()}");}
                                    }
                                }
                                pl.LastTurnDebug.Pop();
                                var bimps=city.GetTileImprovements("",true,false);
                                pl.LastTurnDebug.AddMessage($"Improvements ({bimps.Count})").Push();
                                {
                                    foreach(var bng in bimps)
                                    {
                                        var str=$"{bng.TypeID}";
                                        if(bng.IsRazed()) str+=" (Razed)";
                                        pl.LastTurnDebug.AddMessage(str);
                                    }
                                }
                                pl.LastTurnDebug.Pop();
                            }
                        }
                    }
                    pl.LastTurnDebug.Pop();
                }
            }
            pl.LastTurnDebug.Pop();
            pl.LastTurnDebug.AddMessage("Diplomatic Relationships").Push();
            {
                foreach(var pl2 in AGame.Instance.Players)
                {
                    if(pl2==pl) continue;
                    // Neutral players are always written as at war. Their relationship is not
                    // looked up.
                    if(pl2.PlayerType==APlayerType.PT_Neutral)
                    {
                        pl.LastTurnDebug.AddMessage($"p{pl2.PlayerNum} / {APlayerType.PT_Neutral} / {DiplomaticRelationship.DR_War}");
                        continue;
                    }
                    var rel=pl.GetDiplomaticRelationship(pl2.PlayerNum);
                    var val=pl.GetRelationshipValue(pl2.PlayerNum,null);
                    pl.LastTurnDebug.AddMessage($"p{pl2.PlayerNum} / {pl2.PlayerType} / {rel} / {val}");
                }
            }
            pl.LastTurnDebug.Pop();
            // Names the "Units" node. The PushNamedNode("Units") calls further down can then add a
            // note for each unit under it, while the same unit also appears under its army's
            // stack.
            pl.LastTurnDebug.AddMessage("Units").NameLast("Units");
            pl.LastTurnDebug.AddMessage("Armies").Push();
            var addedUnits=new HashSet<AEntityCharacter>();
            var agGroups=GetComponent<AArmyGroupController>().GetAllGroups();
            var agUnits=new List<AEntityCharacter>();
            foreach(var ag in agGroups)
            {
                // The unit count and power are summed per group for its header line.
                int total=0;
                float power=0f;
                foreach(var stk in ag.Stacks)
                {
                    total+=stk.GetUnitCount();
                    // The check uses the running total. Stacks are skipped only until the first
                    // one that has units. For example, with stack counts 0, 3, 0, the power of the
                    // first stack is left out, but the power of the third is added.
                    if(total==0) continue;
                    power+=stk.GetCombatPower();
                }
                pl.LastTurnDebug.AddMessage($"Army {ag.ID} ({ag.Stacks.Count} stacks, {total} units, {power} power) Front: {ag.Role.FrontID} Role: {ag.Role.DebugRoleName()}").Push();
                if(ag.Role.OperationID>=0)
                {
                    pl.LastTurnDebug.AddMessage($"Operation: {ag.Role.OperationID}");
                }
                pl.LastTurnDebug.AddMessage($"Front: {ag.Role.FrontID}");
                pl.LastTurnDebug.AddMessage($"Role: {ag.Role.RoleType}");
                if(ag.Role.RoleType==AArmyGroupRoleType.AGR_Behavior) pl.LastTurnDebug.AddMessage($"Behavior: {ag.Role.BehaviorType}");
                if(ag.CurrentTask!=null) pl.LastTurnDebug.AddMessage($"Task: {ag.CurrentTask.TaskType} @ {ag.CurrentTask.TargetCoord}");
                foreach(var stk in ag.Stacks)
                {
                    stk.GetUnits(agUnits);
                    float power2=0f;
                    // An empty stack is shown with zero power; its GetCombatPower is not called.
                    if(agUnits.Count>0) power2=stk.GetCombatPower();
                    pl.LastTurnDebug.AddMessageAtCoord(stk.TileCoord,$"Stack {stk.StackID} ({agUnits.Count} units, {power2} power)").Push().SetFoldout(true);
                    foreach(var uu in agUnits)
                    {
                        // Units listed under an army are remembered, so that the "Unassigned"
                        // section can leave them out.
                        addedUnits.Add(uu);
                        pl.LastTurnDebug.AddEntityNote(uu,null);
                        pl.LastTurnDebug.PushNamedNode("Units").AddEntityNote(uu,$"Army {ag.ID} Stack {stk.StackID}").Pop();
                    }
                    pl.LastTurnDebug.Pop();
                }
                pl.LastTurnDebug.Pop();
            }
            agUnits=pl.GetUnits();
            // Walking backward lets RemoveAt run without shifting the indices still to be visited.
            for(int i=agUnits.Count-1;i>=0;i--){if(addedUnits.Contains(agUnits[i])) agUnits.RemoveAt(i);}
            if(agUnits.Count>0)
            {
                pl.LastTurnDebug.AddMessage("Unassigned").Push();
                foreach(var uu in agUnits)
                {
                    pl.LastTurnDebug.AddEntityNote(uu,null);
                    pl.LastTurnDebug.PushNamedNode("Units").AddEntityNote(uu,"Unassigned").Pop();
                }
                pl.LastTurnDebug.Pop();
            }
            pl.LastTurnDebug.Pop();
            pl.LastTurnDebug.AddMessage("Operations").Push();
            {
                foreach(var opb in Operations)
                {
                    // Only TakeCity operations are written. Any other operation type gets no
                    // entry.
                    var ctc=opb as APlayerAIOperation_TakeCity;
                    if(ctc!=null)
                    {
                        pl.LastTurnDebug.AddMessage($"TakeCity {ctc.OperationID}").Push();
                        pl.LastTurnDebug.AddMessage($"Current state - {ctc.CurrentState}");
                        pl.LastTurnDebug.AddMessage($"Target front - {ctc.TargetFront}");
                        pl.LastTurnDebug.AddMessage($"Assigned army - {ctc.AssignedArmy}");
                        pl.LastTurnDebug.AddMessage($"Staging location - {ATileCoord.FromHash(ctc.StagingLocation)}");
                        pl.LastTurnDebug.AddMessage($"Fight commit turns - {ctc.FightCommitTurns}");
                        foreach(var r in ctc.ReinforcingArmies)
                        {
                            pl.LastTurnDebug.AddMessage($"Reinforcing with army {r}");
                        }
                        pl.LastTurnDebug.Pop();
                    }
                }
            }
            pl.LastTurnDebug.Pop();
            pl.LastTurnDebug.AddMessage("DataView").Push();
            {
                pl.LastTurnDebug.AddMessage("Fronts").Push();
                {
                    foreach(var front in DataView.Fronts)
                    {
                        string str="";
                        AEntityTile frToTile=null;
                        // The front is named after its region's tile when it has a region.
                        // Otherwise it uses the tile at the front's own coordinate, if there is
                        // one.
                        if(front.FrontRegion!=null) frToTile=front.FrontRegion.GetTile();
                        else
                        {
                            var trgLoc=AMapController.Instance.GetLocation(front.TileCoord);
                            if(trgLoc!=null) frToTile=trgLoc.GetTile();
                        }
                        if(frToTile!=null)
                        {
                            str=frToTile.GetEntityName();
                            // An empty entity name falls back to the tile's display name.
                            if(string.IsNullOrEmpty(str)) str=frToTile.GetDisplayName();
                        }
                        // The coordinate shown is the tile's location when a tile was found, and
                        // otherwise the front's stored coordinate.
                        var trg=frToTile!=null ? frToTile.GetLocation(true,true).TileCoord : front.TileCoord;
                        pl.LastTurnDebug.AddMessage($"({front.FrontID}) {str} @ {trg}, {front.FrontType}").Push();
                        pl.LastTurnDebug.AddMessage($"Radius: {front.TileRadius}");
                        pl.LastTurnDebug.AddMessage($"Priority: {front.Priority}");
                        pl.LastTurnDebug.AddMessage($"City Defenses: {front.CityDefenses}");
                        foreach(var tl in front.ThreatLevels)
                        {
                            pl.LastTurnDebug.AddMessage($"Threat Level from P{tl.Key}: {tl.Value}");
                        }
                        foreach(var dae in front.Threats)
                        {
                            pl.LastTurnDebug.AddMessage($"Threat Army P{dae.PlayerNum} @ {dae.GetTileCoord()}, {dae.EntityCount} units, {dae.ArmyStrength} strong");
                        }
                        pl.LastTurnDebug.AddMessage("Attack Targets").Push();
                        {
                            foreach(var tg in front.AttackTargets)
                            {
                                // Attack targets are stored as coordinate hashes and turned back
                                // into coordinates here.
                                var ptl=ATileCoord.FromHash(tg);
                                var ptt=AMapController.Instance.GetTile(ptl);
                                if(ptt!=null)
                                {
                                    pl.LastTurnDebug.AddMessageAtCoord(ptl,ptt.GetEntityName()??"");
                                }
                                else
                                {
                                    pl.LastTurnDebug.AddMessage($"{ptl} not found???");
                                }
                            }
                        }
                        pl.LastTurnDebug.Pop();
                        pl.LastTurnDebug.Pop();
                    }
                }
                pl.LastTurnDebug.Pop();
                pl.LastTurnDebug.AddMessage("Armies").Push();
                {
                    foreach(var arm in DataView.Armies)
                    {
                        pl.LastTurnDebug.AddMessage($"Army P{arm.PlayerNum} @ {arm.GetTileCoord()}, {arm.EntityCount} units, {arm.ArmyStrength} strong");
                    }
                }
                pl.LastTurnDebug.Pop();
                pl.LastTurnDebug.AddMessage("Entities").Push();
                {
                    foreach(var ent in DataView.Entities)
                    {
                        if(ent.Value!=null)
                        {
                            // The power value is printed only when GetCombatPower reports
                            // hasSupply as false; otherwise the line leaves it out.
                            float power=ent.Value.GetCombatPower(out bool hasSupply);
                            if(!hasSupply) pl.LastTurnDebug.AddMessage($"P{ent.Value.PlayerNum} {ent.Key}, last seen: {ent.Value.LastSeen}, known pos: {ent.Value.KnownPosition}, power: {power}");
                            else pl.LastTurnDebug.AddMessage($"P{ent.Value.PlayerNum} {ent.Key}, last seen: {ent.Value.LastSeen}, known pos: {ent.Value.KnownPosition}");
                        }
                    }
                }
                pl.LastTurnDebug.Pop();
            }
            pl.LastTurnDebug.Pop();
            pl.LastTurnDebug.Pop();
        }
        /// <summary>
        /// A unit whose path fails is logged and then removed from the game.
        /// </summary>
        public void OnPathFailed(AEntityCharacter forUnit,ATileCoord toCoord)
        {
            ALogger.LogWarningFormat("!!!! Path failed for unit {0} to go to coord {1}!",forUnit.GetUniqueID(),toCoord.ToString());
            forUnit.DestroyEntity(false,false,false,false);
        }
        public void OnUnitDestroyed(AEntityCharacter deadUnit)
        {
            // Group bookkeeping for the lost unit is handed to the army group controller.
            GetComponent<AArmyGroupController>().OnUnitDestroyed(deadUnit);
        }
        public void OnUnitSpawned(AEntityCharacter newEntChar)
        {
            // Units tagged to be ignored by army groups, and units not on the map, get no group.
            if(newEntChar.HasTag(AArmyGroup.cArmyGroupIgnoreUnit,false)) return;
            if(newEntChar.CurrentLoc==null) return;
            var agc=GetComponent<AArmyGroupController>();
            // A group is made only when no group is found at the spawn tile. A unit that appears
            // where a group already is gets no new group here.
            if(agc.FindGroup(newEntChar.CurrentLoc.TileCoord)==null)
            {
                var grp=agc.CreateGroup(newEntChar.CurrentLoc.TileCoord,true);
                // HomeCoord is the point that DoBehaviorExplore measures distance from, so the new
                // group spreads out from where its first unit appeared.
                grp.HomeCoord=newEntChar.CurrentLoc.TileCoord;
                // A new group sets out exploring
                grp.Role.RoleType=AArmyGroupRoleType.AGR_Behavior;
                grp.Role.BehaviorType=BehaviorType.BT_Explore;
            }
        }
        public void Capture(APlayerState pst)
        {
            // Builds a fresh state object every time. The Clear calls before each AddRange make
            // sure each saved list holds only the current entries.
            pst.AIState=new APlayerAIState();
            pst.AIState.StartingBuilds.AddRange(StartingBuilds);
            // The data view is stored through its copy constructor. Each army in that stored view
            // then has Capture called on it.
            pst.AIState.DataView=new APlayerAIDataView(DataView);
            pst.AIState.PendingChoiceMessages.Clear();
            pst.AIState.PendingChoiceMessages.AddRange(PendingChoiceMessages);
            pst.AIState.RebuildGoalTags=RebuildGoalTags;
            pst.AIState.GoalTags.Clear();
            pst.AIState.GoalTags.AddRange(GoalTags);
            pst.AIState.ActiveGoalCards.Clear();
            pst.AIState.ActiveGoalCards.AddRange(ActiveGoalCards);
            pst.AIState.InactiveGoalCards.Clear();
            pst.AIState.InactiveGoalCards.AddRange(InactiveGoalCards);
            pst.AIState.NextOperationID=NextOperationID;
            pst.AIState.Operations.Clear();
            pst.AIState.Operations.AddRange(Operations);
            foreach(var arm in pst.AIState.DataView.Armies) {arm.Capture();}
        }
        public void Apply(APlayerState pst)
        {
            // Setup(true) registers the behaviours and data view links but does not read the
            // difficulty from SetupState. Calling it first means the fields restored afterwards
            // are not overwritten.
            Setup(true);
            DoneSetup=true;
            StartingBuilds.Clear();
            StartingBuilds.AddRange(pst.AIState.StartingBuilds);
            PendingChoiceMessages.Clear();
            PendingChoiceMessages.AddRange(pst.AIState.PendingChoiceMessages);
            NumTurnsNoDomain=pst.AIState.NumTurnsNoDomain;
            // A saved state with no goal tags still loads: the goal lists keep their current
            // contents, and RebuildGoalTags asks for the goals to be worked out again.
            if(pst.AIState.GoalTags!=null)
            {
                RebuildGoalTags=pst.AIState.RebuildGoalTags;
                GoalTags.Clear();
                GoalTags.AddRange(pst.AIState.GoalTags);
                ActiveGoalCards.Clear();
                ActiveGoalCards.AddRange(pst.AIState.ActiveGoalCards);
                InactiveGoalCards.Clear();
                InactiveGoalCards.AddRange(pst.AIState.InactiveGoalCards);
            }
            else RebuildGoalTags=true;
            NextOperationID=pst.AIState.NextOperationID;
            // Guards against a null list before it is cleared and refilled. A null saved
            // operations list leaves it empty.
            if(Operations==null) Operations=new List<APlayerAIOperationBase>();
            Operations.Clear();
            if(pst.AIState.Operations!=null) Operations.AddRange(pst.AIState.Operations);
            // The view is rebuilt from the saved one. Its armies then get Apply, it is linked back
            // to this AI, and SetupEntityDictionary is called on it before anything reads from it.
            DataView=new APlayerAIDataView(pst.AIState.DataView);
            foreach(var arm in DataView.Armies) {arm.Apply();}
            DataView.PlayerAI=this;
            DataView.SetupEntityDictionary();
        }
        public void PostLoad()
        {
            // Passes the post-load step on to each restored operation and each front of the data
            // view.
            foreach(var op in Operations) {op.PostLoad();}
            foreach(var f in DataView.Fronts) {f.PostLoad();}
        }
        public static string GetBehaviorTag(BehaviorType bt)
        {
            // For example, BT_Explore gives "AIBehavior-BT_Explore": the behavior root, a hyphen,
            // then the enum name.
            return string.Format("{0}-{1}",cTagAIBehaviorRoot,bt.ToString());
        }
        public static PlayerAIPersonality GetRandomPersonality(System.Random useRand)
        {
            // System.Random.Next(1,ct) excludes its upper bound. With ct=9 the result is 1 to 8,
            // so enum value 0 is never returned and only eight personalities can come out.
            int ct=9;
            return (PlayerAIPersonality)(useRand.Next(1,ct));
        }

        // Game data keys and tags
        public static string cPlayerAIAttribute = "PlayerAIAttribute";
        public static string cAIPersonality = "AIPersonality";
        /// <summary>
        /// Entity info ID root of an AI's free units per difficulty ("AI_FREEUNITS_ADL_Hard").
        /// </summary>
        public static string cFreeUnitsEntityRoot = "AI_FREEUNITS_";
        public static string cWarDesireGeneral = "WarDesireGeneral";
        public static string cWarningIssuedRoot = "AIWarningIssued-";
        public static string cWarPreparationPlayer = "AIWarPreparationPlayer";
        public static string cAIAttackTarget = "AIAttackTarget";
        public static string cApprenticeGenerated = "ApprenticeGenerated";
        public static string cTagAIBehaviorRoot = "AIBehavior";
        public static string cTagAILimitType = "AILimitType";
        public static string cTagAIIgnoreLimitType = "AIIgnoreLimitType";
        // Card tags and tag roots read by the AI
        public static string cCardTagAIUseUnitAction = "AIUseUnitAction";
        public static string cCardTagAIUseCondition = "AIUseCondition";
        public static string cCardTagAIUseActionConditionHealer = "Healer";
        public static string cAIResourceMinimum = "AIResourceMinimum";
        public static string cAIChaosResponseWeight = "AIChaosResponseWeight";
        public static string cAIResponseWeights = "AIResponseWeights";
        // Game values
        public static string cGameValueUnitCountLimitRoot = "AIUnitCountLimit-";
        public static string cGameValueUnitTagCountLimitRoot = "AIUnitTagCountLimit-";
        public static string cGameValueAIWarPreparationBaseRequirement = "AIWarPreparationBaseRequirement";
        public static string cGameValueAIWarPreparationPerAge = "AIWarPreparationPerAge";

        // Raw war desire is clamped to plus or minus this before it is normalized
        public static float cMaxWarDesireRaw = 100.0f;

        /// <summary>
        /// Set by Setup and by Apply. BeginTurn runs Setup and ResetArmies only while this is
        /// false.
        /// </summary>
        public bool DoneSetup = false;
        public bool RebuildGoalTags = false;
        public bool TransportRegionDirty = false;
        public int NextOperationID = 0;
        public int NumTurnsNoDomain = 0;

        /// <summary>
        /// Set from the player's SetupState in Setup when not loading, or through SetDifficulty.
        /// Apply does not set it from the saved state.
        /// </summary>
        protected AIDifficultyLevel Difficulty;

        public APlayerAIDataView GetDataView()
        {
            return DataView;
        }

        public AIDifficultyLevel GetDifficulty()
        {
            return Difficulty;
        }

        public void SetDifficulty(AIDifficultyLevel difficulty)
        {
            Difficulty = difficulty;
        }

        /// <summary>
        /// Prepares the AI: its data view, its difficulty and the behaviours its army groups run.
        /// From a save, the saved state is applied afterwards (see Apply).
        /// </summary>
        public void Setup(bool fromLoad)
        {
            APlayer plr=GetComponent<APlayer>();
            DataView.PlayerAI=this;
            DataView.PlayerNum=plr.PlayerNum;
            // On a load, or when the player has no SetupState, Difficulty keeps whatever value it
            // already had.
            if(!fromLoad && plr.SetupState!=null)
            {
                Difficulty=(AIDifficultyLevel)plr.SetupState.AIDifficulty;
            }
            // Clearing first leaves exactly the two behaviours registered below, even when Setup
            // runs again.
            Behaviors.Clear();
            Behaviors[BehaviorType.BT_Explore]=DoBehaviorExplore;
            Behaviors[BehaviorType.BT_Attack]=DoBehaviorAttack;
            DoneSetup=true;
        }

        /// <summary>
        /// Starts this AI's turn (at its player action phase). The turn runs over the next frames
        /// and ends itself, unless AI players are being watched or the game was stopped.
        /// </summary>
        public void BeginTurn()
        {
            APlayer plr=GetComponent<APlayer>();
            // Drawn on every machine (online too), so that the game's generator stays the same on all
            if(plr.AIRand==null)
            {
                plr.AIRand=new System.Random(AGame.Instance.GameRand.Next());
            }
            // Online machines without AI authority leave here, after the generator has been
            // created, so they do not run this AI's turn themselves.
            if(ANetworkManager.CheckIsOnline() && !ANetworkManager.CheckHasAIAuthority())
            {
                return;
            }
            if(!DoneSetup)
            {
                Setup(false);
                // The starting units get their army groups
                ResetArmies();
            }
            // The turn number is passed in, so that the coroutine can tell whether the turn moved
            // on while it was waiting.
            StartCoroutine(RunTurn(AGame.Instance.TurnCount));
        }

        protected IEnumerator RunTurn(int turnCount)
        {
            // One frame for the phase change to settle (the UI shows whose turn it is)
            yield return null;
            // If the game ended or the turn, player or phase changed, the coroutine stops without
            // acting or ending the turn.
            if(!IsStillMyTurn(turnCount)) yield break;
            TakeTurn();
            // Moves and cards issued this turn run before the turn is handed on
            yield return null;
            if(!IsStillMyTurn(turnCount)) yield break;
            EndTurn();
        }

        protected bool IsStillMyTurn(int turnCount)
        {
            AGame game=AGame.Instance;
            // All four must hold: the game is not over, the turn number matches, this player is
            // current, and the phase is player action.
            return !game.IsGameOver && game.TurnCount==turnCount && game.CurrPlayer==GetComponent<APlayer>() && game.CurrentPhase==GamePhase.cPhasePlayerAction;
        }

        /// <summary>
        /// What the AI does in its turn: answer the choices sent to it, let every army group run
        /// its behaviour, pick research and keep its cities building.
        /// </summary>
        public void TakeTurn()
        {
            APlayer plr=GetComponent<APlayer>();
            AArmyGroupController agc=GetComponent<AArmyGroupController>();
            // Data view positions are refreshed before the groups act, because DoBehaviorAttack
            // picks its targets from DataView.Entities.
            DoPendingChoiceMessages();
            UpdateDataView();
            agc.RecheckGroups(plr);
            // The loop runs over a copy of the group list. Groups created or removed while
            // commands execute inside a behaviour, for example by NotifyForcedMovement, then do
            // not break the loop.
            foreach(AArmyGroup group in new List<AArmyGroup>(agc.GetAllGroups()))
            {
                // A delay counts down by one each turn. For example, a group with DelayTurns=2
                // skips this turn (down to 1) and the next (down to 0), and acts on the third.
                if(group.DelayTurns>0)
                {
                    group.DelayTurns--;
                    continue;
                }
                // Groups in any other role are not run here.
                if(group.Role.RoleType!=AArmyGroupRoleType.AGR_Behavior) continue;
                UnitBehaviorDelegate behavior;
                if(Behaviors.TryGetValue(group.Role.BehaviorType,out behavior))
                {
                    behavior(group);
                }
            }
            // Research goes on: the first tech open to the player (an age advance only toward an
            // age still open: once another advance of its tier is chosen, it is locked)
            if(plr.GetCurrentTech()==null)
            {
                // List.Find takes the first matching tech in GetAllTechs order: not completed, its
                // requirements met, and valid. If none matches, no research is set.
                ACard tech=ATechManager.Instance.GetAllTechs().Find(t=>!plr.HasCompletedTech(t) && ATechManager.Instance.CheckTechRequirement(t,plr) && ATechManager.Instance.ValidateTech(t,out bool _));
                if(tech!=null) ACommandManager.Instance.CommandSetCurrentTech(plr.PlayerNum,tech);
            }
            // An idle city builds something it can (a unit within the AI's limits)
            foreach(ACity city in plr.GetAllCities())
            {
                // Vassal cities, and cities whose primary queue already holds something, are left
                // alone.
                if(city.IsVassal() || !city.PrimaryProductionQueue.IsEmpty()) continue;
                List<AEntityInfoCollectionEntry> builds=plr.GetPossibleBuilds(ACity.cTagCityBuilding,false,city.GetLocation(),UpgradeFilterType.UFT_None,ProductionFilter.PF_None,false,false,false,false);
                builds.AddRange(plr.GetPossibleBuilds(ACity.cTagTrainableUnit,true,city.GetLocation(),UpgradeFilterType.UFT_None,ProductionFilter.PF_None,false,false,false,false));
                // Candidates that fail CheckUnitLimit are dropped, so that limited units are not
                // queued past the AI's limits.
                builds.RemoveAll(b=>!CheckUnitLimit(b.EntityInfo,plr));
                // The choice is uniform through AIRand. With 5 candidates, Next(5) gives an index
                // from 0 to 4.
                if(builds.Count>0) ACommandManager.Instance.CommandSetProduction(city,builds[plr.AIRand.Next(builds.Count)].EntityInfo.ID,0);
            }
            // Runs the commands queued above, including research and production, before the
            // end-of-turn state is checked.
            AGame.Instance.ExecuteCommands(false);
            ValidateEndOfTurnState();
        }

        /// <summary>
        /// Ends the AI's player action phase, as the next-turn button does for a human. A watched
        /// AI (or a stopped game) waits for the watcher to end it.
        /// </summary>
        public void EndTurn()
        {
            APlayer plr=GetComponent<APlayer>();
            // The auto-turn callback is told first, even when the turn is then left open.
            if(plr.AutoEndTurn && plr.OnAutoTurnCompleteDelegate!=null)
            {
                plr.OnAutoTurnCompleteDelegate(plr);
            }
            AGame game=AGame.Instance;
            // Only players of AI type wait here. Other player types go on to end the phase.
            if(plr.PlayerType==APlayerType.PT_AI && (game.DebugViewAIPlayers || game.IsEmergencyStopped))
            {
                return;
            }
            // Online, the player only signals that it is ready. Offline, the phase is advanced
            // directly.
            if(ANetworkManager.CheckIsOnline())
            {
                ANetworkManager.Instance.SetReadyForNextPhase();
            }
            else
            {
                game.NextPhaseSinglePlayer("AI end turn");
            }
        }

        /// <summary>
        /// Refreshes what the AI knows of the other players' units: where it last saw them.
        /// </summary>
        protected void UpdateDataView()
        {
            APlayer plr=GetComponent<APlayer>();
            int turn=AGame.Instance.TurnCount;
            foreach(APlayer other in AGame.Instance.Players)
            {
                // Only other players' entities are recorded.
                if(other==plr) continue;
                foreach(AEntity ent in other.Entities)
                {
                    // Null entities, entities not on the map, and entities without an
                    // AEntityCharacter component are skipped.
                    if(ent==null || ent.CurrentLoc==null || ent.GetComponent<AEntityCharacter>()==null) continue;
                    string id=ent.GetUniqueID();
                    ADataViewEntity dve;
                    // A new unit is added both to the Entities lookup and to the RawEntities list,
                    // so the two stay matched.
                    if(!DataView.Entities.TryGetValue(id,out dve))
                    {
                        dve=new ADataViewEntity();
                        dve.EntityID=id;
                        dve.PlayerNum=other.PlayerNum;
                        DataView.Entities[id]=dve;
                        DataView.RawEntities.Add(dve);
                    }
                    // Position and LastSeen are overwritten on every call. A unit read this turn
                    // therefore has LastSeen equal to the current turn number.
                    dve.KnownPosition=ent.CurrentLoc.TileCoord;
                    dve.LastSeen=turn;
                }
            }
            // Forget what no longer exists
            List<string> gone=new List<string>();
            foreach(KeyValuePair<string,ADataViewEntity> kv in DataView.Entities)
            {
                if(kv.Value==null || !kv.Value.IsValid()) gone.Add(kv.Key);
            }
            foreach(string id in gone)
            {
                DataView.RemoveEntity(id);
            }
        }

        /// <summary>
        /// Explore: each stack of the group steps to a neighbouring tile it can enter, preferring
        /// tiles away from home.
        /// </summary>
        protected bool DoBehaviorExplore(AArmyGroup forGroup)
        {
            APlayer plr=GetComponent<APlayer>();
            bool moved=false;
            foreach(AArmyStack stk in forGroup.Stacks)
            {
                List<AEntityCharacter> units=new List<AEntityCharacter>();
                stk.GetUnits(units);
                // Empty stacks, and stacks with no moves left, do nothing.
                if(units.Count==0 || !stk.HasMovesRemaining()) continue;
                // An action the AI may use (found a city...) is played where it can be, one a turn
                List<APlayerAIPotentialAction> actions=new List<APlayerAIPotentialAction>();
                // Gathers the stack's action cards tagged for AI use into the list passed by ref.
                stk.GetActionCardsByTag(cCardTagAIUseUnitAction,false,ref actions);
                // The first card that can be played now is played instead of moving. The stack
                // then stays put for the turn.
                APlayerAIPotentialAction action=actions.Find(a=>a.Card.CanPlay(a.Entity,false,null,true,plr,false,true)==CanPlayResult.CPR_CanPlay);
                if(action!=null)
                {
                    ACommandManager.Instance.CommandPlayCard(action.Entity,action.Card);
                    moved=true;
                    continue;
                }
                ALocation best=null;
                int bestDist=-1;
                foreach(ALocation loc in AMapController.Instance.GetAdjacentLocations(stk.TileCoord))
                {
                    // The first unit's movement check stands for the whole stack.
                    if(units[0].CanMoveTo(loc,false,true)!=MoveResult.MV_Allowed) continue;
                    // Stacks don't merge: a tile another stack holds is left alone
                    if(GetComponent<AArmyGroupController>().FindGroup(loc.TileCoord)!=null) continue;
                    // Distance is weighted by 100, and a random 0 to 99 is added. For example, a
                    // tile 3 steps from home scores 300 to 399 and always beats a tile 2 steps
                    // away (200 to 299); among tiles at the same distance, the random part
                    // decides.
                    int dist=loc.TileCoord.TileDistance(forGroup.HomeCoord)*100+plr.AIRand.Next(100);
                    if(dist>bestDist)
                    {
                        bestDist=dist;
                        best=loc;
                    }
                }
                // With no enterable, unoccupied neighbour, the stack waits this turn.
                if(best==null) continue;
                MoveStackTo(stk,units,best,plr);
                moved=true;
            }
            return moved;
        }

        /// <summary>
        /// The stack's units step to the location; the move runs now, and the stack is where its units ended up.
        /// </summary>
        protected void MoveStackTo(AArmyStack stk, List<AEntityCharacter> units, ALocation loc, APlayer plr)
        {
            // The character list is converted into an AEntity list to fit CommandMoveTo.
            List<AEntity> moveEnts=new List<AEntity>(units.ConvertAll(u=>(AEntity)u));
            ACommandManager.Instance.CommandMoveTo(moveEnts,loc,false,false,true,true,false,plr.PlayerNum);
            // The move is executed at once, so that the unit's CurrentLoc already shows the result
            // on the next line.
            AGame.Instance.ExecuteCommands(false);
            // The stack takes the first unit's new tile. If that unit is gone or off the map,
            // TileCoord keeps its old value.
            if(units[0]!=null && units[0].CurrentLoc!=null) stk.TileCoord=units[0].CurrentLoc.TileCoord;
        }

        /// <summary>
        /// Attack: the group heads for the closest enemy unit it knows of (its task target when it
        /// has one), one tile per turn.
        /// </summary>
        protected bool DoBehaviorAttack(AArmyGroup forGroup)
        {
            APlayer plr=GetComponent<APlayer>();
            bool moved=false;
            foreach(AArmyStack stk in forGroup.Stacks)
            {
                List<AEntityCharacter> units=new List<AEntityCharacter>();
                stk.GetUnits(units);
                if(units.Count==0 || !stk.HasMovesRemaining()) continue;
                bool hasTarget=false;
                // The stack's own tile is the default, with hasTarget false until a real target is
                // found.
                ATileCoord target=stk.TileCoord;
                // A group task target takes precedence over any unit seen in the data view.
                if(forGroup.CurrentTask!=null)
                {
                    target=forGroup.CurrentTask.TargetCoord;
                    hasTarget=true;
                }
                else
                {
                    int bestDist=int.MaxValue;
                    foreach(ADataViewEntity dve in DataView.Entities.Values)
                    {
                        // Only units of players this AI is at war with are considered.
                        if(dve==null || plr.GetDiplomaticRelationship(dve.PlayerNum)!=DiplomaticRelationship.DR_War) continue;
                        int d=stk.TileCoord.TileDistance(dve.KnownPosition);
                        // The strict less-than keeps the first entry found when distances tie.
                        if(d<bestDist)
                        {
                            bestDist=d;
                            target=dve.KnownPosition;
                            hasTarget=true;
                        }
                    }
                }
                // Stacks with no target, or already standing on their target, stay where they are.
                if(!hasTarget || target.Equals(stk.TileCoord)) continue;
                ALocation best=null;
                int bestStep=int.MaxValue;
                foreach(ALocation loc in AMapController.Instance.GetAdjacentLocations(stk.TileCoord))
                {
                    if(units[0].CanMoveTo(loc,false,true)!=MoveResult.MV_Allowed) continue;
                    int d=loc.TileCoord.TileDistance(target);
                    // This is a greedy step to the neighbour closest to the target. For example,
                    // at distance 4 with neighbours at 3, 4 and 5, it steps to the one at 3.
                    // Unlike exploring, tiles held by other groups are not skipped.
                    if(d<bestStep)
                    {
                        bestStep=d;
                        best=loc;
                    }
                }
                if(best==null) continue;
                MoveStackTo(stk,units,best,plr);
                moved=true;
            }
            return moved;
        }

        public void CreateFreeUnits(AIDifficultyLevel difficulty, ATileCoord spawnCoord)
        {
            // The AI's handicap for the difficulty: what the entity info "AI_FREEUNITS_<difficulty>" names in its
            // "StartEntity:" tags appears at the spawn coord (none when the data has no such entry).
            AEntityInfo freeUnitsInfo = AEntityInfoManager.Instance.Get(cFreeUnitsEntityRoot + difficulty);
            // With no entry for this difficulty, no units are created and nothing is logged.
            if (freeUnitsInfo == null)
            {
                return;
            }
            ALocation spawnLoc = AMapController.Instance.GetLocation(spawnCoord);
            if (spawnLoc == null)
            {
                ALogger.LogWarning("CreateFreeUnits: no location at " + spawnCoord);
                return;
            }
            APlayer player = GetComponent<APlayer>();
            foreach (string tag in freeUnitsInfo.Tags)
            {
                // Only tags beginning with the start-entity root name a unit; the rest are
                // ignored.
                if (!tag.StartsWith(AMapController.cStartEntityTagRoot))
                {
                    continue;
                }
                // Removing the root leaves the entity type ID. Each matching tag creates one
                // entity, so a type named in two tags is created twice.
                string typeID = tag.Substring(AMapController.cStartEntityTagRoot.Length);
                AEntityInfo info = AEntityInfoManager.Instance.Get(typeID);
                if (info == null)
                {
                    ALogger.LogWarning("CreateFreeUnits: no entity info " + typeID);
                    continue;
                }
                // Every free unit is created on the same spawn location, owned by this player.
                AEntity.CreateEntity(AEntity.GetPrefabNameForEntityType(info, player, spawnLoc), typeID, spawnLoc, player.PlayerNum, false);
            }
        }

        /// <summary>
        /// A unit is about to be moved away without the AI asking (e.g. pushed out of a tile):
        /// the stack holding it goes along, and the group looks over its units again next turn. A
        /// unit in no group gets a new group where it lands.
        /// </summary>
        public void NotifyForcedMovement(AEntityCharacter movedUnit, ALocation toLocation)
        {
            AArmyGroupController agc=GetComponent<AArmyGroupController>();
            foreach(AArmyGroup group in agc.GetAllGroups())
            {
                foreach(AArmyStack stk in group.Stacks)
                {
                    // Only the first stack that holds the unit is updated, and the method returns
                    // there.
                    if(stk.ContainsUnit(movedUnit))
                    {
                        stk.TileCoord=toLocation.TileCoord;
                        // The stack's stuck state is reset, and RecheckGroup is set so the group
                        // looks over its units again.
                        stk.ResetStuck();
                        group.RecheckGroup=true;
                        return;
                    }
                }
            }
            // The ignore tag is checked only for units that no stack holds.
            if(movedUnit.HasTag(AArmyGroup.cArmyGroupIgnoreUnit,false)) return;
            // As with spawned units, a group is created only when none is found at the landing
            // tile.
            if(agc.FindGroup(toLocation.TileCoord)==null)
            {
                agc.CreateGroup(toLocation.TileCoord,true);
            }
        }

        /// <summary>
        /// Tells the player the AI is preparing a war against them (a war target message).
        /// </summary>
        public void SendWarTargetWarning(int targetPlayerNum)
        {
            APlayerMessage msg=new APlayerMessage();
            // The message goes from this AI's player to the target player as a war target message,
            // and is sent as a player message command.
            msg.FromPlayer=GetComponent<APlayer>().PlayerNum;
            msg.ToPlayer=targetPlayerNum;
            msg.MessageType=PlayerMessageType.PMT_WarTarget;
            ACommandManager.Instance.CommandPlayerMessage(msg,false);
        }
    }
}
