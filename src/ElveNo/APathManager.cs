/*
 * Runs grid pathfinding over map tiles with two searches: a best-first search from one tile to
 * another, and a cost-limited flood outward from one tile that yields a cost for every tile it
 * reaches. FindPath runs the point-to-point search as a coroutine, one request at a time, and
 * queues requests that arrive while a search is running. FindPathImmediate runs the search to
 * completion within the call and puts an interrupted coroutine request back at the head of the
 * queue. Both searches keep their progress in shared Frontier/CameFrom/CostSoFar (or Field*)
 * state, which PrepPath or FindPathingDistanceField resets before each run; OnPathComplete then
 * walks CameFrom backwards to build a start-first result. The flood fill also labels connected
 * land or water regions per player, and CheckTransportRegionMatch uses these labels to reject
 * paths between different regions up front.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Priority_Queue;

namespace ElveNo
{
    public class APathManager : MonoBehaviour
    {
        public static float cPathCostUnlimited = Single.MaxValue;

        /// <summary>
        /// Set in Awake; if a scene holds more than one manager, the last one to wake is the one
        /// reached through this field.
        /// </summary>
        public static APathManager Instance;

        /// <summary>
        /// Priority queue of tile-hash nodes for the point-to-point search, ordered by cost so far
        /// plus ComputePathHeuristic, holding at most 2048 nodes at once. A tile whose cost
        /// improves is enqueued again, so the same tile can appear in the queue more than once.
        /// </summary>
        protected Priority_Queue.FastPriorityQueue<ATileCoordHashNode> Frontier = new Priority_Queue.FastPriorityQueue<ATileCoordHashNode>(1024 * 2);

        /// <summary>
        /// Maps each reached tile hash to the hash of the tile it was reached from. PrepPath maps
        /// the start tile to a sentinel coordinate, and OnPathComplete stops backtracking there.
        /// </summary>
        protected Dictionary<int, int> CameFrom = new Dictionary<int, int>();
        /// <summary>
        /// Best known accumulated cost per reached tile hash. A tile first enters with
        /// float.MaxValue, and AddLocationToPathCost overwrites that value in the same call.
        /// </summary>
        protected Dictionary<int, float> CostSoFar = new Dictionary<int, float>();

        /// <summary>
        /// Parameters of the search in progress, read by PathInternal. They are passed by ref into
        /// the helpers, so the helpers work on this field directly.
        /// </summary>
        protected APathParams InternalPathParams;
        /// <summary>
        /// Seconds spent expanding neighbours, summed only while TrackPathingTime is set.
        /// OnPathComplete logs it when it is positive, and PrepPath zeroes it.
        /// </summary>
        protected float PathTimeTaken = 0f;
        /// <summary>
        /// True while a search owns the shared search state. While it is set, FindPath queues new
        /// requests instead of starting them, and FindPathImmediate interrupts the running search.
        /// </summary>
        protected bool PathingInProgress = false;

        /// <summary>
        /// Callback that receives the finished path. FindPathImmediate replaces it with its own
        /// collector, after first copying the interrupted request's callback into the re-queued
        /// request.
        /// </summary>
        protected PathCompleteDelegate PathCompleteDelegate;
        protected Dictionary<int, float> PathResultBuffer;
        protected AEntityCharacter PathingEntity;
        protected bool DoesPathShowWarnings = true;

        /// <summary>
        /// Pending coroutine requests, served front first by CheckQueuedRequests. FindPath appends
        /// to the end; FindPathImmediate inserts an interrupted request at index 0.
        /// </summary>
        protected List<APathRequest> QueuedRequests = new List<APathRequest>();

        /// <summary>
        /// Handle of the running PathIter coroutine, kept so FindPathImmediate can stop it; null
        /// when no coroutine search is running.
        /// </summary>
        protected Coroutine PathingCoroutine;
        /// <summary>
        /// Endpoints of the running coroutine search, kept so an interrupted request can be rebuilt
        /// and re-queued.
        /// </summary>
        private ATileCoord PathFromCoord;
        private ATileCoord PathToCoord;

        public bool ShowDebugMarkers = false;

        public bool FieldShowDebugMarkers = false;

        /// <summary>
        /// Result list of FindPathImmediate. The same instance is cleared and returned on every
        /// call, so a caller holding it sees it change on the next immediate search.
        /// </summary>
        private List<ATileCoord> ImmediatePath = new List<ATileCoord>();

        // each distinct region on a transport type has one unique ID for the region.
        //  walled off regions on land need a boat to get there.
        protected Dictionary<int, bool> HasBuiltTransportRegions = new Dictionary<int, bool>();

        // distance field (infinite radius pathing).
        private Priority_Queue.FastPriorityQueue<ATileCoordHashNode> FieldFrontier = new Priority_Queue.FastPriorityQueue<ATileCoordHashNode>(1024 * 2);
        /// <summary>
        /// Cost from the start to each tile hash in the distance field. FindPathingDistanceField
        /// returns this dictionary itself, so its contents last only until the next field search
        /// clears it.
        /// </summary>
        private Dictionary<int, float> FieldCostSoFar = new Dictionary<int, float>();

        /// <summary>
        /// Scratch collections reused across searches to avoid allocation. TempReversePath is the
        /// dictionary handed to the completion callback, so it is valid only until the next
        /// completion.
        /// </summary>
        private List<ATileCoord> TempPathInternalNeighbors = new List<ATileCoord>();
        private Dictionary<int, float> TempPathCompleteRet = new Dictionary<int, float>();
        private Dictionary<int, float> TempReversePath = new Dictionary<int, float>();
        private List<int> TempPathKeys = new List<int>();

        /// <summary>
        /// Turns on per-neighbour timing in PathInternal, which is accumulated into PathTimeTaken.
        /// </summary>
        [NonSerialized]
        private bool TrackPathingTime = false;

        /// <summary>
        /// Separate node pools for Frontier and FieldFrontier. Clearing one pool for a new search
        /// leaves the other pool's nodes alone, so a distance field can be built while a coroutine
        /// search is paused between frames.
        /// </summary>
        private ATileCoordHashNodePool NodeHashPool = new ATileCoordHashNodePool();
        private ATileCoordHashNodePool NodeHashPoolField = new ATileCoordHashNodePool();

        /// <summary>
        /// Registers the singleton and sizes both node pools to 16384 nodes; neither is ready for
        /// pathing calls made before Awake.
        /// </summary>
        public void Awake()
        {
            Instance = this;
            NodeHashPool.Init(16384);
            NodeHashPoolField.Init(16384);
        }

#region immediate
        /// <summary>
        /// True only when FindPathImmediate returns a non-empty list. A null result (transport
        /// regions differ) and an empty one (no route) both give false. A path from a tile to
        /// itself has one entry, the start, so it counts as reachable.
        /// </summary>
        public bool CanPathImmediate(ATileCoord fromCoord, ATileCoord toCoord, APathParams pathParams)
        {
            float cost = 0f;
            List<ATileCoord> path = FindPathImmediate(fromCoord, toCoord, pathParams, out cost);
            if (path != null && path.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the destination's accumulated cost for a found path. When there is no path it
        /// returns Int32.MaxValue converted to float, not cPathCostUnlimited.
        /// </summary>
        public float FindPathCost(ATileCoord fromCoord, ATileCoord toCoord, APathParams pathParams)
        {
            float cost = 0f;
            List<ATileCoord> path = FindPathImmediate(fromCoord, toCoord, pathParams, out cost);
            if (path != null && path.Count > 0)
            {
                return cost;
            }
            return Int32.MaxValue;
        }

        /// <summary>
        /// Decides whether the terrain of nextLoc can be entered with the current move type and
        /// reports any extra cost for using transport. The checks run in this order: unrevealed
        /// tiles are refused unless black-map pathing is allowed; MT_None accepts every tile;
        /// unrevealed tiles count as clear when BlackMapPathAsClear is set; then the location's own
        /// CanMoveToByType test runs; finally come the amphibious and naval exceptions.
        /// </summary>
        public bool CanMoveToLocation(AEntityCharacter pathUnit, ALocation nextLoc, ref APathParams pathParams, 
          MovementType moveType1, MovementType moveType2, out float transportCost, MoveResult moveResult = MoveResult.MV_Invalid)
        {
            transportCost = 0;
            bool isRevealed = nextLoc.GetIsRevealed(pathParams.PlayerNum);

            if (!pathParams.AllowPathThroughBlackmap && !isRevealed)
            {
                return false;
            }

            // locations must be land or sea, so it can be assumed it's valid just based on move type
            if (pathParams.MoveType == MovementType.MT_None)
            {
                return true;
            }

            if (!isRevealed && pathParams.BlackMapPathAsClear)
            {
                return true;
            }

            // A transport cost is charged only when the tile needs transport and neither move type
            // of the tile being left equals the transport move type. For example, with
            // TransportMoveCost 2, the first step that needs transport adds 2, while later steps
            // from a tile whose move types include the transport type add 0.
            if (nextLoc.CanMoveToByType(pathParams.MoveType, pathParams.TransportMoveType, pathParams.PlayerNum, out bool requiresTransport))
            {
                if (requiresTransport && moveType1 != pathParams.TransportMoveType && moveType2 != pathParams.TransportMoveType)
                {
                    transportCost = pathParams.TransportMoveCost;
                }
                return true;
            }

            // check for special attacks that are allowed with transports
            if ((int)moveResult >= (int)MoveResult.MV_BeginCombat &&
                pathUnit != null)
            {
                if (pathParams.AllowAmphibiousAssault &&
                  AEntityCharacter.DoesMoveCauseAmphibiousAssault(pathUnit, nextLoc, pathParams.AllowPathThroughBlackmap) == true)
                {
                    return true;
                }

                if (pathParams.AllowNavalBombardment &&
                    AEntityCharacter.DoesMoveCauseNavalBombardment(pathUnit))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Says whether revealed units on locToAdd end the search there. Enemies stop it unless
        /// AllowPathThroughEnemies is set, and friendlies stop it unless AllowPathThroughFriendlies
        /// is set. Unrevealed tiles never stop it. This method does not exempt the destination;
        /// AddValidMoveLocation does that before calling it.
        /// </summary>
        private bool DoLocationUnitsStopPathing(ALocation locToAdd, ref APathParams pathParams)
        {
            if (!locToAdd.GetIsRevealed(pathParams.PlayerNum))
            {
                return false;
            }

            // if we have units at the location we're going to and 
            //  said units will stop our pathing, then we need to add the location but B-line
            //  through the rest of the path.
            if (locToAdd.Entities.Count > 0)
            {
                // stopping due to enemies
                // do NOT halt here if this is our destination.  the pathing system needs to run long enough for cameFrom to include it
                if (!pathParams.AllowPathThroughEnemies &&
                    locToAdd.HasAnyUnits(PlayerRelationshipQuery.PRQ_NotMatch, pathParams.PlayerNum))
                {
                    return true;
                }

                // stopping due to friendlies
                // do NOT halt here if this is our destination.  the pathing system needs to run long enough for cameFrom to include it
                if (!pathParams.AllowPathThroughFriendlies &&
                    locToAdd.HasAnyUnits(PlayerRelationshipQuery.PRQ_Match, pathParams.PlayerNum))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false when units stop pathing at locToAdd, which tells every Add...Location
        /// caller to drop the tile. Contents are built only when a pathContents collector is given;
        /// with a null collector locContents stays null, and the callers' null checks skip contents
        /// work.
        /// </summary>
        private bool CreatePathLocationContents(MoveResult moveResult, ALocation locToAdd, ref APathParams pathParams,
          out APathLocContents locContents, APathContents pathContents = null, AEntityCharacter pathUnit = null)
        {
            locContents = null;
            if (DoLocationUnitsStopPathing(locToAdd, ref pathParams))
            {
                return false;
            }
            if (pathContents != null)
            {
                locContents = new APathLocContents(locToAdd, moveResult);
                // we really only need this for the unit layer v unit layer pathing right now
                if (pathUnit != null)
                {
                    // LocationUnitPlayerNum is set only when the tile has a representative on the
                    // pathing unit's layer; otherwise it keeps its default.
                    AEntity rep = locToAdd.GetArmyRep(pathUnit.UnitLayer);
                    if (rep != null)
                    {
                        locContents.LocationUnitPlayerNum = rep.PlayerNum;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Dijkstra relaxation for the distance field. The new cost is the current tile's field
        /// cost plus one step: the step is 1 unless terrain cost is used, in which case it is
        /// GetCost plus transportCost. There is no heuristic, so the queue priority equals the
        /// cost. Example: current cost 3, terrain step 2 and transport 1 give 6; with MaxCost 5 the
        /// tile is dropped, with MaxCost -1 it is kept.
        /// </summary>
        private void AddLocationToFieldCost(float transportCost, bool didEncounterEnemy, AEntityCharacter pathUnit, ATileCoord currentTileCoord,
          ATileCoord nextTileCoord, ref APathParams pathParams, bool ignoreMoveCost = false, APathLocContents pathLocContents = null, APathContents pathContents = null)
        {
            int curHash = currentTileCoord.GetHashCode();
            int nextHash = nextTileCoord.GetHashCode();

            // calculate the cost of this path
            float cost = 0f;
            float terrainCost = 1;
            if (pathParams.UseTerrainCost && !ignoreMoveCost)
            {
                terrainCost = GetCost(pathUnit, curHash, nextHash) + transportCost;
            }
            // FieldCostSoFar always holds curHash here, because every dequeued tile was written
            // into it when it was enqueued.
            cost = FieldCostSoFar[curHash] + terrainCost;

            // A negative MaxCost means there is no limit.
            if (pathParams.MaxCost >= 0 &&
                cost > pathParams.MaxCost)
            {
                return;
            }

            bool addToFrontier = false;

            // A new tile is seeded with float.MaxValue and overwritten below, so the first visit
            // always counts as an improvement.
            if (!FieldCostSoFar.ContainsKey(nextHash))
            {
                addToFrontier = true;
                FieldCostSoFar.Add(nextHash, float.MaxValue);
            }
            else if (cost < FieldCostSoFar[nextHash])
            {
                addToFrontier = true;
            }

            if (addToFrontier)
            {
                // With LimitEnemyTraversal, a tile reached through an enemy is recorded at
                // float.MaxValue. Any step onward from it also costs float.MaxValue, which every
                // non-negative MaxCost rejects, so the field does not extend past such tiles.
                if (pathParams.LimitEnemyTraversal & didEncounterEnemy)
                {
                    cost = float.MaxValue;
                }

                float heuristic = cost;
                // Each enqueue takes a fresh pooled node, so a tile improved twice has two queue
                // entries and is expanded twice.
                ATileCoordHashNode node = NodeHashPoolField.Alloc(nextHash);

                FieldFrontier.Enqueue(node, heuristic);
                FieldCostSoFar[nextHash] = cost;

                // Contents are recorded only when the tile is added or its cost improves, so
                // pathContents only sees tiles that made it into the field.
                if (pathContents != null && pathLocContents != null)
                {
                    pathContents.AddOrUpdateLocationContents(pathLocContents);
                }

                if (FieldShowDebugMarkers)
                {
                    AGame.Instance.AddDebugMarker(nextTileCoord, cost.ToString());
                }
            }
        }

        /// <summary>
        /// Plain move into nextLoc: after the terrain and unit-stop checks pass, the tile is
        /// recorded as MV_Allowed with no enemy flag.
        /// </summary>
        private void AddAllowedMoveLocation(MovementType moveType1, MovementType moveType2, AEntityCharacter pathUnit, ATileCoord currentTileCoord,
          ALocation nextLoc, ref APathParams pathParams, APathContents pathContents = null)
        {
            bool canMove = CanMoveToLocation(pathUnit, nextLoc, ref pathParams, moveType1, moveType2, out float transportCost);
            if (!canMove)
            {
                return;
            }

            APathLocContents pathLocContents;
            bool addLocation = CreatePathLocationContents(MoveResult.MV_Allowed, nextLoc, ref pathParams, out pathLocContents, pathContents);
            if (!addLocation)
            {
                return;
            }
            AddLocationToFieldCost(transportCost, false, pathUnit, currentTileCoord, nextLoc.TileCoord, ref pathParams, false, pathLocContents, pathContents);
        }

        /// <summary>
        /// Same as AddAllowedMoveLocation, except the tile is marked MV_StackLimit, or
        /// MV_PossibleAir for air movement.
        /// </summary>
        private void AddStackLimitMoveLocation(MovementType moveType1, MovementType moveType2, AEntityCharacter pathUnit, ATileCoord currentTileCoord,
          ALocation nextLoc, ref APathParams pathParams, APathContents pathContents = null)
        {
            bool canMove = CanMoveToLocation(pathUnit, nextLoc, ref pathParams, moveType1, moveType2, out float transportCost);
            if (!canMove)
            {
                return;
            }

            MoveResult moveResult = MoveResult.MV_StackLimit;
            if (pathParams.MoveType == MovementType.MT_Air)
            {
                moveResult = MoveResult.MV_PossibleAir;
            }

            // STACK LIMIT ON AIR EXCEPTION
            // this will allow pathing to a location where the player has an army that is in "general" or with their air unit
            //  and path back if pathing into that army would normally fail due to air stack limit
            APathLocContents pathLocContents;
            bool addLocation = CreatePathLocationContents(moveResult, nextLoc, ref pathParams, out pathLocContents, pathContents);
            if (!addLocation)
            {
                return;
            }
            AddLocationToFieldCost(transportCost, false, pathUnit, currentTileCoord, nextLoc.TileCoord, ref pathParams, false, pathLocContents, pathContents);
        }

        /// <summary>
        /// Combat step. The terrain check is made as MV_BeginCombat so the amphibious and naval
        /// exceptions in CanMoveToLocation apply, and the unit is passed to
        /// CreatePathLocationContents so the occupying player is recorded. The tile counts as an
        /// enemy encounter unless it is revealed but not currently visible and has neither a
        /// settlement nor a camp; in that case its contents are downgraded to MV_Allowed. The
        /// downgrade needs a contents collector; without one, every combat tile counts as an
        /// encounter.
        /// </summary>
        private void AddCombatMoveLocation(MoveResult moveResult, MovementType moveType1, MovementType moveType2, AEntityCharacter pathUnit, ATileCoord currentTileCoord,
          ALocation nextLoc, ref APathParams pathParams, APathContents pathContents = null)
        {
            bool canMove = CanMoveToLocation(pathUnit, nextLoc, ref pathParams, moveType1, moveType2, out float transportCost, MoveResult.MV_BeginCombat);
            if (!canMove)
            {
                return;
            }

            APathLocContents pathLocContents;
            bool addLocation = CreatePathLocationContents(MoveResult.MV_BeginCombat, nextLoc, ref pathParams, out pathLocContents, pathContents, pathUnit);
            if (!addLocation)
            {
                return;
            }

            bool didEncounterEnemy = true;
            if (pathLocContents != null)
            {
                bool isVisible = nextLoc.GetIsVisible(pathUnit.PlayerNum);
                if (nextLoc.GetIsRevealed(pathUnit.PlayerNum) && !isVisible)
                {
                    bool hasSettlement = nextLoc.HasSettlement();
                    bool hasCamp = nextLoc.HasCampOrNeutralTown();

                    if (!hasSettlement && !hasCamp)
                    {
                        didEncounterEnemy = false;
                        pathLocContents.LocationMoveResult = MoveResult.MV_Allowed;
                    }
                }
            }

            // Under LimitEnemyTraversal, a water-to-ground combat step costs 1 instead of the
            // terrain cost. The encounter flag still makes AddLocationToFieldCost store
            // float.MaxValue for it.
            bool ignoreCost = false;
            if (didEncounterEnemy)
            {
                if (pathParams.LimitEnemyTraversal && moveResult == MoveResult.MV_WaterToGroundCombat)
                {
                    ignoreCost = true;
                }
            }

            AddLocationToFieldCost(transportCost, didEncounterEnemy, pathUnit, currentTileCoord, nextLoc.TileCoord, ref pathParams, ignoreCost, pathLocContents, pathContents);
        }

        /// <summary>
        /// Same flow as AddCombatMoveLocation, for steps that send non-combatants home. Here any
        /// tile that is revealed but not visible counts as no encounter, with no settlement or camp
        /// test, and the terrain check uses the incoming moveResult rather than MV_BeginCombat.
        /// </summary>
        private void AddSendHomeMoveLocation(MoveResult moveResult, MovementType moveType1, MovementType moveType2, AEntityCharacter pathUnit, ATileCoord currentTileCoord,
          ALocation nextLoc, ref APathParams pathParams, APathContents pathContents = null)
        {
            bool canMove = CanMoveToLocation(pathUnit, nextLoc, ref pathParams, moveType1, moveType2, out float transportCost, moveResult);
            if (!canMove)
            {
                return;
            }

            APathLocContents pathLocContents;
            bool addLocation = CreatePathLocationContents(MoveResult.MV_SendNonComHome, nextLoc, ref pathParams, out pathLocContents, pathContents, pathUnit);
            if (!addLocation)
            {
                return;
            }

            bool didEncounterEnemy = true;
            if (pathLocContents != null)
            {
                bool isVisible = nextLoc.GetIsVisible(pathUnit.PlayerNum);
                if (nextLoc.GetIsRevealed(pathUnit.PlayerNum) && !isVisible)
                {
                    didEncounterEnemy = false;
                    pathLocContents.LocationMoveResult = MoveResult.MV_Allowed;
                }
            }

            bool ignoreCost = false;
            if (didEncounterEnemy)
            {
                if (pathParams.LimitEnemyTraversal && moveResult == MoveResult.MV_SendNonComHomeWaterToGround)
                {
                    ignoreCost = true;
                }
            }

            AddLocationToFieldCost(transportCost, didEncounterEnemy, pathUnit, currentTileCoord, nextLoc.TileCoord, ref pathParams, ignoreCost, pathLocContents, pathContents);
        }

        /// <summary>
        /// Step for a field built with no pathing unit, as in transport-region fills. Terrain cost
        /// goes through GetCost with a null unit, which returns 999, so with UseTerrainCost each
        /// step costs 999 plus transport. The tile is always flagged as an enemy encounter, so
        /// under LimitEnemyTraversal every reached tile is stored at float.MaxValue.
        /// </summary>
        private void AddNoUnitLocation(MovementType moveType1, MovementType moveType2, ATileCoord currentTileCoord,
          ALocation nextLoc, ref APathParams pathParams, APathContents pathContents = null)
        {
            bool canMove = CanMoveToLocation(null, nextLoc, ref pathParams, moveType1, moveType2, out float transportCost);
            if (!canMove)
            {
                return;
            }

            APathLocContents pathLocContents;
            bool addLocation = CreatePathLocationContents(MoveResult.MV_Allowed, nextLoc, ref pathParams, out pathLocContents, pathContents);
            if (!addLocation)
            {
                return;
            }
            AddLocationToFieldCost(transportCost, true, null, currentTileCoord, nextLoc.TileCoord, ref pathParams, false, pathLocContents, pathContents);
        }

        /// <summary>
        /// Recorded as MV_InvalidAir and always flagged as an enemy encounter, so under
        /// LimitEnemyTraversal the tile is stored at float.MaxValue.
        /// </summary>
        private void AddInvalidAirMoveLocation(MovementType moveType1, MovementType moveType2, AEntityCharacter pathUnit, ATileCoord currentTileCoord,
          ALocation nextLoc, ref APathParams pathParams, APathContents pathContents = null)
        {           
            bool canMove = CanMoveToLocation(pathUnit, nextLoc, ref pathParams, moveType1, moveType2, out float transportCost);
            if (!canMove)
            {
                return;
            }

            // we can attack an army with only one air unit in it.
            APathLocContents pathLocContents;
            bool addLocation = CreatePathLocationContents(MoveResult.MV_InvalidAir, nextLoc, ref pathParams, out pathLocContents, pathContents);
            if (!addLocation)
            {
                return;
            }
            AddLocationToFieldCost(transportCost, true, pathUnit, currentTileCoord, nextLoc.TileCoord, ref pathParams, false, pathLocContents, pathContents);
        }

        /// <summary>
        /// this is infinite radius pathing that is limited purely by the maxCost of the entity
        /// </summary>
        public Dictionary<int, float> FindPathingDistanceField(List<AEntityCharacter> pathingUnits, ATileCoord fromCoord, APathParams pathParams, APathContents pathContents = null)
        {
            // The search state is reset at the start of the call, not at the end, so the
            // dictionary returned by the previous call stays readable until the next call.
            FieldFrontier.Clear();
            FieldCostSoFar.Clear();
            NodeHashPoolField.Clear();

            if (FieldShowDebugMarkers)
            {
                AGame.Instance.ClearAllDebugMarkers();
            }

            // Seeds the start tile at cost 0; because the start is in FieldCostSoFar, the returned
            // field always includes it.
            int startHash = fromCoord.GetHashCode();
            ATileCoordHashNode node = NodeHashPoolField.Alloc(startHash);
            FieldFrontier.Enqueue(node, 0f);
            FieldCostSoFar.Add(startHash, 0f);

            // Only the first unit feeds GetCost and the move checks, while the whole list is still
            // passed to GetMoveResultForLocation.
            AEntityCharacter pathUnit = null;
            if (pathingUnits != null && pathingUnits.Count > 0)
            {
                pathUnit = pathingUnits[0];
            }

            // pathFound is never set, so the loop runs until the frontier empties or 10000
            // dequeues have happened. The warning marks a field cut short by that cap.
            int failSafe = 0;
            int cMaxIter = 10000;

            bool pathFound = false;
            List<ATileCoord> neighbors = new List<ATileCoord>();
            while (FieldFrontier.Count > 0 && !pathFound)
            {
                ++failSafe;
                if (failSafe >= cMaxIter)
                {
                    ALogger.LogWarningFormat("pathing field failsafe hit {0}", fromCoord);
                    break;
                }

                ATileCoordHashNode curNode = FieldFrontier.Dequeue();
                ATileCoord current = ATileCoord.FromHash(curNode.TileHash);
                // The node goes back to the pool once its hash has been read, and the tile itself
                // is rebuilt from the hash.
                NodeHashPoolField.Dealloc(curNode);

                MovementType curMoveType1;
                MovementType curMoveType2;
                ALocation curLocation = AMapController.Instance.GetLocation(current);
                // The move types of the tile being left are passed along so CanMoveToLocation can
                // tell whether a step newly needs transport.
                curLocation.GetMoveTypes(pathParams.PlayerNum, out curMoveType1, out curMoveType2);

                neighbors.Clear();
                AMapController.GetAdjacentCoords(neighbors, current);
                foreach (ATileCoord next in neighbors)
                {
                    ALocation nextLoc = AMapController.Instance.GetLocation(next);
                    if (nextLoc == null)
                    {
                        continue;
                    }

                    // no unit path special cases get moved here
                    // -- includes path worker moving to build location
                    if (pathUnit == null)
                    {
                        AddNoUnitLocation(curMoveType1, curMoveType2, current, nextLoc, ref pathParams, pathContents);
                        continue;
                    }

                    MoveResult moveResult = AEntityCharacter.GetMoveResultForLocation(pathingUnits, nextLoc, -1, false, true, false,
                        pathParams.AllowAmphibiousAssault, pathParams.AllowNavalBombardment, false, true);

                    // Each move result maps to one helper, which decides whether the neighbour
                    // joins the field and at what cost. Results not listed are ignored, just like
                    // MV_Invalid.
                    switch (moveResult)
                    {
                        // pathing to here is impossible
                        case MoveResult.MV_Invalid:
                            continue;

                        // free movement cases
                        case MoveResult.MV_AlreadyPresent:
                        case MoveResult.MV_Allowed:
                        case MoveResult.MV_AllowedAir:
                        case MoveResult.MV_PossibleAir:
                            AddAllowedMoveLocation(curMoveType1, curMoveType2, pathUnit, current, nextLoc, ref pathParams, pathContents);
                            break;

                        case MoveResult.MV_StackLimit:
                            AddStackLimitMoveLocation(curMoveType1, curMoveType2, pathUnit, current, nextLoc, ref pathParams, pathContents);
                            break;

                        // blending in with combat moves because you'll still need a worker pathed to the location
                        case MoveResult.MV_WaterToGroundCombat:
                        case MoveResult.MV_BeginCombat:
                        case MoveResult.MV_BeginAirCombat:
                            AddCombatMoveLocation(moveResult, curMoveType1, curMoveType2, pathUnit, current, nextLoc, ref pathParams, pathContents);
                            break;
                        case MoveResult.MV_SendNonComHome:
                        case MoveResult.MV_SendNonComHomeWaterToGround:
                            AddSendHomeMoveLocation(moveResult, curMoveType1, curMoveType2, pathUnit, current, nextLoc, ref pathParams, pathContents);
                            break;
                        case MoveResult.MV_InvalidAir:
                            AddInvalidAirMoveLocation(curMoveType1, curMoveType2, pathUnit, current, nextLoc, ref pathParams, pathContents);
                            break;
                    }
                }
            }
            return FieldCostSoFar;
        }

        /// <summary>
        /// Territory rule for a step into checkLoc: no player, or the player's own territory,
        /// passes. When borders are not respected, the only refusal is a revealed settlement whose
        /// owner's relationship holds under the LTE comparison against DR_Hostile. Otherwise,
        /// unrevealed tiles pass when black-map pathing is allowed, and the rest depend on
        /// CanEnterDiplomatically.
        /// </summary>
        private bool ValidateLocationForTerritoryControl(ALocation checkLoc, ATileCoord finalPathCoord, APlayer pathingPlayer, ref APathParams pathParams)
        {
            if (pathingPlayer == null)
            {
                return true;
            }

            if (checkLoc.PlayerNum == pathingPlayer.PlayerNum)
            {
                return true;
            }

            if (!pathParams.RespectBorders)
            {
                bool fogConcealsEnemyTown = checkLoc.GetIsRevealed(pathingPlayer.PlayerNum);
                if (checkLoc.HasSettlement() && fogConcealsEnemyTown &&
                    APlayer.CompareRelationships(pathingPlayer.GetDiplomaticRelationship(checkLoc.PlayerNum), DiplomaticRelationship.DR_Hostile, EffectOperator.LTE))
                {
                    return false;
                }

                return true;
            }

            if (pathParams.AllowPathThroughBlackmap && checkLoc.GetIsRevealed(pathingPlayer.PlayerNum) == false)
            {
                return true;
            }

            if (checkLoc.CanEnterDiplomatically(pathingPlayer.PlayerNum))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unit rule for a step into checkLoc, which also reports whether enemies were seen there.
        /// A valid destination always passes, as do unrevealed tiles, with no encounter reported.
        /// When both enemies and friendlies may be passed and LimitEnemyTraversal is off, the tile
        /// passes and only the flag is computed. Otherwise enemies set the flag and block only when
        /// passing them is not allowed, so LimitEnemyTraversal alone flags them without blocking;
        /// friendlies block when passing them is not allowed.
        /// </summary>
        private bool ValidateLocationForOtherUnits(ALocation checkLoc, ref APathParams pathParams, ATileCoord destCoord, out bool didEncounterEnemy)
        {
            didEncounterEnemy = false;
            bool pathPastEnemies = pathParams.AllowPathThroughEnemies;
            bool pathPastFriendlies = pathParams.AllowPathThroughFriendlies;
            bool cancelEnemyPass = pathParams.LimitEnemyTraversal;

            if (destCoord.IsValid() && checkLoc.TileCoord.IsEqual(destCoord))
            {
                return true;
            }            

            // A negative player number cannot be checked against units, so the tile is let through
            // after a warning.
            if (pathParams.PlayerNum < 0)
            {
                ALogger.LogWarning(string.Format("ValidateLocationForEnemies called with path param player {0}", pathParams.PlayerNum));
                return true;
            }

            if (!checkLoc.GetIsRevealed(pathParams.PlayerNum))
            {
                return true;
            }

            if (pathPastEnemies && pathPastFriendlies && !cancelEnemyPass)
            {
                didEncounterEnemy = checkLoc.HasAnyUnits(PlayerRelationshipQuery.PRQ_NotMatch, pathParams.PlayerNum);
                return true;
            }

            if (checkLoc.Entities.Count > 0)
            {
                if ((!pathPastEnemies || cancelEnemyPass) && checkLoc.HasAnyUnits(PlayerRelationshipQuery.PRQ_NotMatch, pathParams.PlayerNum))
                {
                    didEncounterEnemy = true;
                    if (!pathPastEnemies)
                    {
                        return false;
                    }
                }

                if (!pathPastFriendlies && checkLoc.HasAnyUnits(PlayerRelationshipQuery.PRQ_Match, pathParams.PlayerNum, false, false))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A* relaxation for the point-to-point search. The new cost is the current tile's
        /// CostSoFar plus the terrain step plus transportCost, and the queue priority adds
        /// ComputePathHeuristic toward pathToCoord. Example: current cost 4, terrain 2 and
        /// transport 0 give 6; at 3 tiles from the goal, the priority is 9 plus the small
        /// coordinate term.
        /// </summary>
        private void AddLocationToPathCost(ATileCoord currentTile, ATileCoord nextTile, ATileCoord pathToCoord, 
          float transportCost, ref APathParams pathParams, bool ignoreMoveCost = false)
        {
            int curHash = currentTile.GetHashCode();
            int nextHash = nextTile.GetHashCode();

            // calculate the cost of this path
            float cost = 0f;
            float terrainCost = 1;
            if (pathParams.UseTerrainCost && !ignoreMoveCost)
            {
                // Terrain cost here is taken by player, because this search runs without a unit;
                // ignoreMoveCost keeps the step at 1.
                terrainCost = GetCost(pathParams.PlayerNum, curHash, nextHash);            
            }
            // If the current tile has no cost entry, the step is skipped with a warning instead of
            // failing on a dictionary lookup.
            if (!CostSoFar.TryGetValue(curHash, out cost))
            {
                ALogger.LogWarning("Current hash is not in CostSoFar");
                return;
            }
            cost = cost + terrainCost + transportCost;

            if (pathParams.MaxCost >= 0 &&
                cost > pathParams.MaxCost)
            {
                return;
            }

            bool addToFrontier = false;

            if (!CostSoFar.ContainsKey(nextHash))
            {
                addToFrontier = true;
                CostSoFar.Add(nextHash, float.MaxValue);
            }
            else if (cost < CostSoFar[nextHash])
            {
                addToFrontier = true;
            }
            
            if (addToFrontier)
            {
                float heuristic = cost + ComputePathHeuristic(nextTile, pathToCoord);
                ATileCoordHashNode node = NodeHashPool.Alloc(nextHash);

                Frontier.Enqueue(node, heuristic);
                CostSoFar[nextHash] = cost;

                // CameFrom is updated together with the cost, so the backtrack in OnPathComplete
                // follows the cheapest predecessor known when the search ended.
                if (CameFrom.ContainsKey(nextHash))
                {
                    CameFrom[nextHash] = curHash;
                }
                else
                {
                    CameFrom.Add(nextHash, curHash);
                }

                if (ShowDebugMarkers)
                {
                    AGame.Instance.AddDebugMarker(nextTile, cost.ToString());
                }
            }
        }

        /// <summary>
        /// Filters a neighbour for the point-to-point search. CanMoveToLocation is called without a
        /// unit, so its own assault exceptions never apply. Instead, any combat result lets the
        /// step through, with the terrain step fixed at 1, when amphibious assault or naval
        /// bombardment is allowed. A non-combatant army can never take a combat step, even with
        /// those flags set. The destination skips the unit-stop check so the search can still reach
        /// it.
        /// </summary>
        private void AddValidMoveLocation(ATileCoord currentTile,
          ATileCoord pathToCoord, MovementType moveType1, MovementType moveType2, ALocation nextLoc, ref APathParams pathParams, 
          MoveResult moveResult)
        {
            bool ignoreMoveCost = false;
            bool canMove = CanMoveToLocation(null, nextLoc, ref pathParams, moveType1, moveType2, out float transportCost, moveResult);
            if ((int)moveResult >= (int)MoveResult.MV_BeginCombat)
            {
                if (pathParams.AllowAmphibiousAssault || pathParams.AllowNavalBombardment)
                {
                    ignoreMoveCost = true;
                    canMove = true;
                }

                if (pathParams.IsNonCombatantArmy)
                {
                    canMove = false;
                }
            }

            if (canMove)
            {
                // as long as its not a location that stops our pathing for units, then we can calculate the path cost
                if (nextLoc.TileCoord.IsEqual(pathToCoord) || !DoLocationUnitsStopPathing(nextLoc, ref pathParams))
                {
                    AddLocationToPathCost(currentTile, nextLoc.TileCoord, pathToCoord, transportCost, ref pathParams, ignoreMoveCost);
                }
            }
        }

        /// <summary>
        /// Expands one dequeued tile. Each neighbour whose move result appears in the case list
        /// goes to AddValidMoveLocation; stack-limit, invalid-air, already-present and invalid
        /// results are skipped. The method returns right after handling the neighbour equal to
        /// toCoord, leaving any later neighbours of this tile unexpanded.
        /// </summary>
        private void PathInternal(ATileCoord current, ATileCoord toCoord)
        {
            // A missing player aborts the expansion, so no neighbours are added; if nothing else
            // is in the frontier, the search ends without a path.
            APlayer pathingPlayer = AGame.Instance.GetPlayer(InternalPathParams.PlayerNum);
            if (pathingPlayer == null)
            {
                ALogger.LogWarning(string.Format("Attempting to path for invalid player {0}", InternalPathParams.PlayerNum));
                return;
            }

            MovementType curMoveType1;
            MovementType curMoveType2;
            ALocation curLocation = AMapController.Instance.GetLocation(current);
            curLocation.GetMoveTypes(pathingPlayer.PlayerNum, out curMoveType1, out curMoveType2);

            AMapController.GetAdjacentCoords(TempPathInternalNeighbors, current);
            foreach (ATileCoord next in TempPathInternalNeighbors)
            {
                long pathingTimeTicks = 0;
                if (TrackPathingTime)
                {
                    pathingTimeTicks = DateTime.Now.Ticks;
                }

                ALocation nextLoc = AMapController.Instance.GetLocation(next);

                if (nextLoc == null)
                {
                    continue;
                }

                bool valiadMoveArea = false;                
                MoveResult moveResult = AEntityCharacter.GetMoveResultForLocation(null, nextLoc, InternalPathParams.PlayerNum, false, true, false, 
                    InternalPathParams.AllowAmphibiousAssault, InternalPathParams.AllowNavalBombardment, false, true, InternalPathParams);
                // Only these results are handed on; this case list decides which kinds of step the
                // point-to-point search may take.
                switch (moveResult)
                {
                    case MoveResult.MV_Allowed:
                    case MoveResult.MV_AllowedAir:
                    case MoveResult.MV_PossibleAir:
                    case MoveResult.MV_WaterToGroundCombat:
                    case MoveResult.MV_BeginCombat:
                    case MoveResult.MV_BeginAirCombat:
                    case MoveResult.MV_SendNonComHome:
                    case MoveResult.MV_SendNonComHomeWaterToGround:
                        valiadMoveArea = true;
                        break;
                }

                if (valiadMoveArea)
                {
                    AddValidMoveLocation(current, toCoord, curMoveType1, curMoveType2, nextLoc, ref InternalPathParams, moveResult);
                }

                if (TrackPathingTime)
                {
                    var span = TimeSpan.FromTicks(DateTime.Now.Ticks - pathingTimeTicks);
                    PathTimeTaken += (float)span.TotalSeconds;
                }

                if (ATileCoord.IsEqual(next, toCoord))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Coroutine form of the search. It dequeues the cheapest node, expands it, and stops once
        /// the destination has a CameFrom entry, that is, when the destination is first reached
        /// from a neighbour rather than when it is dequeued. The work is spread over frames in
        /// batches.
        /// </summary>
        IEnumerator PathIter(ATileCoord fromCoord, ATileCoord toCoord)
        {
            int failSafe = 0;
            int cMaxIter = 10000;
            bool allowYield = true;

            bool pathFound = false;
            int toCoordHash = toCoord.GetHashCode();

            // pathing search batch items per frame            
            int pathBatchCount = 0;
            // The counter yields once it passes 200, so each frame expands 200 nodes. The node
            // dequeued as the count passes 200 is held across the yield and expanded on the next
            // frame.
            int cBatchCount = 200;

            while (Frontier.Count > 0 && !pathFound)
            {
                ++failSafe;
                if (failSafe >= cMaxIter)
                {
                    ALogger.LogWarningFormat("pathing failsafe hit {0} to {1}", fromCoord, toCoord);
                    break;
                }

                ATileCoordHashNode curNode = Frontier.Dequeue();
                ATileCoord current = ATileCoord.FromHash(curNode.TileHash);
                NodeHashPool.Dealloc(curNode);

                ++pathBatchCount;
                if (pathBatchCount > cBatchCount)
                {
                    pathBatchCount = 0;
                    if (allowYield)
                    {
                        yield return null;
                    }
                }

                PathInternal(current, toCoord);

                if (CameFrom.ContainsKey(toCoordHash))
                {
                    pathFound = true;
                    break;
                }
            }

            // Cleared before OnPathComplete, because OnPathComplete may start the next queued
            // request, and that request's new coroutine handle must not be overwritten.
            PathingCoroutine = null;
            OnPathComplete(pathFound, fromCoord, toCoord, false, PathingEntity, DoesPathShowWarnings);
            yield break;
        }

        /// <summary>
        /// Same loop as PathIter but without yielding; used by FindPathImmediate. It reports with
        /// fromImmediate set, so OnPathComplete skips marker colouring and queue draining.
        /// </summary>
        private void PathIterImmediate(ATileCoord fromCoord, ATileCoord toCoord)
        {
            int failSafe = 0;
            int cMaxIter = 10000;

            bool pathFound = false;
            int toCoordHash = toCoord.GetHashCode();

            while (Frontier.Count > 0 && !pathFound)
            {
                ++failSafe;
                if (failSafe >= cMaxIter)
                {
                    ALogger.LogWarningFormat("pathing failsafe hit {0} to {1}", fromCoord, toCoord);
                    break;
                }

                ATileCoordHashNode curNode = Frontier.Dequeue();
                ATileCoord current = ATileCoord.FromHash(curNode.TileHash);
                NodeHashPool.Dealloc(curNode);

                PathInternal(current, toCoord);

                if (CameFrom.ContainsKey(toCoordHash))
                {
                    pathFound = true;
                    break;
                }
            }

            OnPathComplete(pathFound, fromCoord, toCoord, true, PathingEntity, DoesPathShowWarnings);
        }
        
        /// <summary>
        /// Step cost for a unit: 999 with no unit, 1 when the unit's player cannot be found,
        /// otherwise the player's move cost for that unit entering the destination tile. Only the
        /// destination hash is passed on.
        /// </summary>
        public float GetCost(AEntityCharacter forUnit, int fromTileHash, int toTileHash)
        {
            if (forUnit == null)
            {
                return 999f;
            }

            int forPlayerNum = forUnit.PlayerNum;
            APlayer pathPlayer = AGame.Instance.GetPlayer(forPlayerNum);
            if (pathPlayer == null)
            {
                return 1f;
            }

            return pathPlayer.GetMoveCost(forUnit, toTileHash);
        }

        /// <summary>
        /// Player-only step cost used by the point-to-point search: 1 when the player cannot be
        /// found, otherwise the player's move cost, with no unit, for the destination tile.
        /// </summary>
        public float GetCost(int playerNum, int fromTileHash, int toTileHash)
        {
            APlayer pathPlayer = AGame.Instance.GetPlayer(playerNum);
            if (pathPlayer == null)
            {
                return 1f;
            }

            return pathPlayer.GetMoveCost(null, toTileHash);
        }

        /// <summary>
        /// Priority estimate: tile distance to the destination plus a tiny coordinate term that
        /// separates tiles at equal distance, weighted toward X over Y. Example: tile (10, 5) at
        /// distance 3 scores 3 + 0.01 + 0.00005 = 3.01005.
        /// </summary>
        public float ComputePathHeuristic(ATileCoord checkCoord, ATileCoord destinationCoord)
        {
            float tileCost = checkCoord.TileDistance(destinationCoord);
            float underCost = ((float)checkCoord.X) * 0.001f + ((float)checkCoord.Y) * 0.00001f;

            return tileCost + underCost;
        }

        /// <summary>
        /// True when multiple regions are allowed, when the destination is unrevealed and black-map
        /// tiles count as clear, or when both endpoints share a transport region for the path's
        /// player. Region IDs come from ComputeTransportRegions.
        /// </summary>
        public bool CheckTransportRegionMatch(ATileCoord fromCoord, ATileCoord toCoord, APathParams pathParams)
        {
            if (!pathParams.AllowMultipleTransportRegions)
            {
                ALocation toLoc = AMapController.Instance.GetLocation(toCoord);
                if (pathParams.BlackMapPathAsClear && !toLoc.GetIsRevealed(pathParams.PlayerNum))
                {
                    return true;
                }

                // these connectivity regions are only relevant for extended navmeshes
                //  so its convenient they use the same move type as the extended navmesh since having the correct boat for that is what matters
                int fromRegion = AMapController.Instance.GetLocation(fromCoord).GetTransportRegion(pathParams.PlayerNum);
                int toRegion = toLoc.GetTransportRegion(pathParams.PlayerNum);
                if (fromRegion != toRegion)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs a point-to-point search to completion within the call and returns the tiles
        /// start-first, with pathCost set to the destination's accumulated cost. It returns null
        /// with pathCost -1 when transport regions differ; when no route is found it returns an
        /// empty list with pathCost 0. A coroutine search that was running is stopped and
        /// re-queued, and the queue is drained before returning.
        /// </summary>
        public List<ATileCoord> FindPathImmediate(ATileCoord fromCoord, ATileCoord toCoord, APathParams pathParams, out float pathCost, AEntityCharacter requestingEntity = null, bool showWarnings = true)
        {
            pathCost = -1f;

            // A running coroutine path is cancelled and its request is put back at the front of
            // the queue, which is drained once the immediate path is done.
            bool requeued = false;
            if (PathingInProgress)
            {
                // The interrupted entity's path visuals are cleared only when a different entity
                // asked for this immediate path.
                if (requestingEntity != null && requestingEntity != PathingEntity)
                {
                    if (PathingEntity != null)
                    {
                        APathDrawer.ClearVisuals(PathingEntity, "Immediate path interrupts");
                    }
                }

                if (PathingCoroutine != null)
                {
                    StopCoroutine(PathingCoroutine);
                    APathRequest request = new APathRequest();
                    request.FromCoord = PathFromCoord;
                    request.ToCoord = PathToCoord;
                    request.PathParams = InternalPathParams;
                    request.PathingEntity = PathingEntity;
                    request.ResultDelegate = PathCompleteDelegate;
                    request.ResultBuffer = PathResultBuffer;
                    request.ShowWarnings = DoesPathShowWarnings;
                    QueuedRequests.Insert(0, request);
                    requeued = true;
                }
                PathingCoroutine = null;

                PathingInProgress = false;

                if (requestingEntity != null)
                {
                    APathDrawer.ClearVisuals(requestingEntity, "Immediate path interrupts");
                }
            }

            float foundCost = 0f;
            // This collector runs inside OnPathComplete during PathIterImmediate. It copies the
            // start-first keys into ImmediatePath and takes the cost stored for the last key,
            // which is the destination.
            PathCompleteDelegate = delegate (bool pathFound, Dictionary<int, float> foundPathWithCosts, ATileCoord pathFromCoord, ATileCoord pathToCoord, AEntity PathingEntity, bool doesShowWarnings)
            {
                if (pathFound)
                {
                    int lastKey = -1;
                    foreach (int hash in foundPathWithCosts.Keys)
                    {
                        ATileCoord pathedTile = ATileCoord.FromHash(hash);
                        ImmediatePath.Add(pathedTile);
                        lastKey = hash;
                    }
                    foundCost = foundPathWithCosts[lastKey];
                }
            };

            // This check comes before the search state is reset; on this early return, the
            // re-queued request is still started.
            if (!pathParams.AllowMultipleTransportRegions)
            {
                if (!CheckTransportRegionMatch(fromCoord, toCoord, pathParams))
                {
                    if (requeued)
                    {
                        CheckQueuedRequests();
                    }
                    return null;
                }
            }
            
            // PathingEntity is cleared for the immediate search. PrepPath then resets the shared
            // state, so the interrupted coroutine's progress is discarded, and it restarts from
            // scratch when it is re-queued.
            PathingInProgress = true;
            PathingEntity = null;
            PrepPath(fromCoord);

            InternalPathParams = pathParams;
            DoesPathShowWarnings = showWarnings;
            ImmediatePath.Clear();

            // immediate should run to completion before the path is returned
            PathIterImmediate(fromCoord, toCoord);            

            PathingInProgress = false;
            pathCost = foundCost;
            // Draining here restarts the interrupted request as a new coroutine search.
            if (requeued)
            {
                CheckQueuedRequests();
            }

            return ImmediatePath;
        }

        /// <summary>
        /// Starts an asynchronous search, or queues the request when a search is already running.
        /// The result reaches resultDelegate from OnPathComplete, possibly several frames later.
        /// </summary>
        public void FindPath(ATileCoord fromCoord, ATileCoord toCoord, APathParams pathParams, AEntityCharacter pathingEnt, PathCompleteDelegate resultDelegate, Dictionary<int, float> pathResultBuffer, 
          bool showWarnings = true)
        {
            // A busy manager appends the request, which starts once the running search completes
            // and CheckQueuedRequests reaches it.
            if (PathingInProgress)
            {                
                APathRequest request = new APathRequest();
                request.FromCoord = fromCoord;
                request.ToCoord = toCoord;
                request.PathParams = pathParams;
                request.PathingEntity = pathingEnt;
                request.ResultDelegate = resultDelegate;
                request.ResultBuffer = pathResultBuffer;
                request.ShowWarnings = showWarnings;
                QueuedRequests.Add(request);

                return;
            }

            if (!pathParams.AllowMultipleTransportRegions)
            {
                if (!CheckTransportRegionMatch(fromCoord, toCoord, pathParams))
                {
                    // A region mismatch fails synchronously with a null path. The queue is then
                    // drained if no other path has started.
                    resultDelegate?.Invoke(false, null, fromCoord, toCoord, pathingEnt, showWarnings);
                    if (!PathingInProgress)
                    {
                        CheckQueuedRequests();
                    }
                    return;
                }
            }

            // Unity runs a coroutine up to its first yield inside StartCoroutine, so a short
            // search can complete and call OnPathComplete before StartCoroutine returns. These
            // fields must already be set by then.
            PathCompleteDelegate = resultDelegate;
            PathResultBuffer = pathResultBuffer;
            PathingInProgress = true;
            PathingEntity = pathingEnt;

            InternalPathParams = pathParams;
            DoesPathShowWarnings = showWarnings;
            PathFromCoord = fromCoord;
            PathToCoord = toCoord;

            PrepPath(fromCoord);
            PathingCoroutine = StartCoroutine(PathIter(fromCoord, toCoord));
        }

        /// <summary>
        /// Resets the point-to-point search state and seeds the start tile with cost 0 and the
        /// sentinel predecessor.
        /// </summary>
        protected void PrepPath(ATileCoord fromCoord)
        {
            if (ShowDebugMarkers)
            {
                AGame.Instance.ClearAllDebugMarkers();
            }

            Frontier.Clear();
            CameFrom.Clear();
            CostSoFar.Clear();
            PathTimeTaken = 0;

            NodeHashPool.Clear();

            int curHash = fromCoord.GetHashCode();
            ATileCoordHashNode curNode = NodeHashPool.Alloc(curHash);

            Frontier.Enqueue(curNode, 0f);

            // legacy addition of default first to last pathing
            ATileCoord blankToCoord = new ATileCoord(Int16.MaxValue, Int16.MaxValue);
            CameFrom.Add(curHash, blankToCoord.GetHashCode());
            CostSoFar.Add(curHash, 0f);
        }

        /// <summary>
        /// Builds the result by walking CameFrom back from toCoord and recording each tile's
        /// CostSoFar, then rebuilds the dictionary from the reversed key list so the start comes
        /// first. The callback runs before PathingInProgress is cleared. A path found from a tile
        /// to itself yields a single entry: the start, at cost 0.
        /// </summary>
        protected void OnPathComplete(bool pathFound, ATileCoord fromCoord, ATileCoord toCoord, bool fromImmediate, AEntity pathingEntity,
          bool showWarnings = true)
        {
            // reverse output             
            TempPathCompleteRet.Clear();

            int failSafe = 0;
            // The backtrack breaks once the counter reaches 1000, so at most 999 tiles are
            // collected, and a longer route is cut short with a warning.
            int cMaxIter = 1000;
            if (pathFound)
            {
                bool isValid = true;
                ATileCoord backtrackCoord = toCoord;
                while (isValid)
                {
                    ++failSafe;
                    if (failSafe >= cMaxIter)
                    {
                        ALogger.LogWarningFormat("pathing assembly failsafe!");
                        break;
                    }

                    int backHash = backtrackCoord.GetHashCode();
                    TempPathCompleteRet.Add(backHash, CostSoFar[backHash]);

                    if (!fromImmediate)
                    {
                        // Coroutine paths colour each route tile's debug marker green.
                        AGame.Instance.SetMarkerColor(backtrackCoord, Color.green);
                    }

                    backtrackCoord = ATileCoord.FromHash(CameFrom[backtrackCoord.GetHashCode()]);
                    if (backtrackCoord.X == Int16.MaxValue && backtrackCoord.Y == Int16.MaxValue)
                    {
                        break;
                    }
                }
            }

            // When no path is found, the key list is empty, and the callback receives an empty
            // dictionary with pathFound false.
            var pathKeys = TempPathKeys;
            pathKeys.Clear();
            pathKeys.AddRange(TempPathCompleteRet.Keys);
            pathKeys.Reverse();

            TempReversePath.Clear();
            foreach (int key in pathKeys)
            {
                TempReversePath.Add(key, TempPathCompleteRet[key]);
            }
           

            if (PathTimeTaken > 0)
            {
                ALogger.LogFormat("Pathing time taken = {0}, Entity {1}", PathTimeTaken, pathingEntity);
            }

            // The callback receives TempReversePath itself, which the next completion clears, so a
            // caller must copy anything it keeps.
            PathCompleteDelegate?.Invoke(pathFound, TempReversePath, fromCoord, toCoord, pathingEntity, showWarnings);
            PathingInProgress = false;

            if (!fromImmediate)
            {
                // An immediate path does not drain the queue here. FindPathImmediate drains it
                // when it has re-queued an interrupted path.
                CheckQueuedRequests();
            }
        }

        /// <summary>
        /// Starts the oldest queued request through FindPath. A request that fails its region check
        /// calls back into this method, so consecutive failing requests are served in one chain
        /// until one starts a search or the queue is empty.
        /// </summary>
        protected void CheckQueuedRequests()
        {
            if (QueuedRequests.Count > 0)
            {
                APathRequest request = QueuedRequests[0];
                QueuedRequests.Remove(request);
                FindPath(request.FromCoord, request.ToCoord, request.PathParams, request.PathingEntity, request.ResultDelegate, request.ResultBuffer, request.ShowWarnings);
            }
        }

        /// <summary>
        /// Labels every location with a per-player connectivity region, building once per player
        /// unless force is set. Each location still marked -1 after earlier fills seeds a new
        /// region ID and a flood fill. The ID is claimed before the fill, so a seed that
        /// AssignTransportRegionsFrom rejects still uses up an ID.
        /// </summary>
        public void ComputeTransportRegions(int forPlayer, bool force = false)
        {
            bool builtTransportRegions;
            if (HasBuiltTransportRegions.TryGetValue(forPlayer, out builtTransportRegions) && 
              builtTransportRegions &&
              !force)
            {
                return;
            }

            // The player is marked as built before the work starts.
            HasBuiltTransportRegions[forPlayer] = true;

            List<ALocation> allLocs = AMapController.Instance.GetAllLocations();           
            APlayer regionPlayer = AGame.Instance.GetPlayer(forPlayer);
            regionPlayer.ResetTransportRegionIDs();

            foreach (ALocation loc in allLocs)
            {
                if (loc.GetTransportRegion(forPlayer) == -1)
                {
                    int regionID = regionPlayer.ClaimNextTransportRegionID();
                    AssignTransportRegionsFrom(loc, regionID, forPlayer);
                }
            }
        }

        /// <summary>
        /// Flood-fills the region reachable from startLoc with its first move type and assigns
        /// regionID to every tile reached. A starting tile with no move type, blocked movement, or
        /// a move type other than land or water is left unassigned.
        /// </summary>
        public void AssignTransportRegionsFrom(ALocation startLoc, int regionID, int forPlayer)
        {
            MovementType moveType1, moveType2;
            startLoc.GetMoveTypes(forPlayer, out moveType1, out moveType2);

            if (moveType1 == MovementType.MT_None)
            {
                return;
            }

            if (startLoc.BlockMovement)
            {
                return;
            }

            // These parameters ignore units and borders, use unit step costs and set no cost
            // limit, so the field covers every connected tile the terrain checks accept, up to the
            // field's 10000-dequeue cap.
            APathParams pathParams = new APathParams();
            pathParams.PlayerNum = forPlayer;
            pathParams.UseTerrainCost = false;
            pathParams.BlackMapPathAsClear = false;
            pathParams.AllowPathThroughBlackmap = true;
            pathParams.AllowPathThroughEnemies = true;
            pathParams.AllowPathThroughFriendlies = true;
            pathParams.RespectBorders = false;
            pathParams.MaxCost = -1f;

            pathParams.MoveType = moveType1;
            if (pathParams.MoveType != MovementType.MT_Water && pathParams.MoveType != MovementType.MT_Land)
            {
                ALogger.LogWarning(string.Format("Invalid transport region move type {0} for {1}", pathParams.MoveType, startLoc.TileCoord.ToString()));
                return;
            }

            // Passing no units sends every neighbour through AddNoUnitLocation.
            Dictionary<int, float> regionPath = FindPathingDistanceField(null, startLoc.TileCoord, pathParams);
            APlayer assignPlayer = AGame.Instance.GetPlayer(forPlayer);
            foreach (int regionTileHash in regionPath.Keys)
            {
                AMapController.Instance.GetLocation(regionTileHash).SetTransportRegion(forPlayer, regionID);
                // Every tile of the region receives the same count: the number of tiles in the
                // field, including the start.
                assignPlayer.SetTransportRegionNumTiles(regionID, regionPath.Keys.Count);
            }
        }
#endregion
    }
}
