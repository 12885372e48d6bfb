/*
 * Decides which socket meshes appear at a map location and which mesh ID each managed socket
 * holds. ASocketManager gathers socket meshes from the location's active containers, seeds one
 * random generator from the location's stored seed, and runs override and placement passes.
 * Managed sockets are grouped by priority list, and their chosen IDs are kept in IndexedMeshIDs so
 * a captured state can be reapplied. ASocketMeshParams snapshots the location and its six
 * neighbours into ALocationSocketMeshParams and checks each mesh's parameter strings against that
 * snapshot. SetSocketMeshes must run before RebuildSocketMeshes or SetManagedSocket, because it
 * sets Location and fills the lists those methods read.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    public class ASocketManager
    {
        /// <summary>
        /// Set by SetSocketMeshes(ALocation); RebuildSocketMeshes and SetManagedSocket do nothing
        /// while it is null.
        /// </summary>
        ALocation Location;
        /// <summary>
        /// Reseeded from the location's stored seed on every rebuild, so each rebuild replays the
        /// same random sequence for overrides, placement and managed-socket picks.
        /// </summary>
        public System.Random SocketMeshSysRand;
        /// <summary>
        /// Set by MarkForReplacement and cleared after the next SetSocketMeshes uses it, so saved
        /// IDs are redistributed once instead of being restored by index.
        /// </summary>
        protected bool IsForReplacement;
        System.Collections.Generic.List<ASocketMesh> SocketMeshes;
        /// <summary>
        /// Holds one chosen ID per managed socket, in the same order as IndexedManagedSockets.
        /// Position i belongs to socket i, which is how SetFromIndexedMeshIDs restores them. It is
        /// the state returned by GetCaptureState and is not cleared when the sockets are
        /// recollected.
        /// </summary>
        protected System.Collections.Generic.List<string> IndexedMeshIDs = new List<string>();
        System.Collections.Generic.List<ASocketMeshManaged> IndexedManagedSockets;
        /// <summary>
        /// Keyed by PrioritizedListID, so managed sockets that share a priority list compete for
        /// that list's IDs as one group.
        /// </summary>
        System.Collections.Generic.Dictionary<string,AManagedSocketMeshes> ManagedSocketMeshes;
        /// <summary>
        /// Runs three separate passes over all meshes. Every override flag is reset before any
        /// overrides run, so a flag set by one mesh in the second pass is not cleared by a later
        /// mesh's reset. Placement runs only after all overrides are known. Child sockets are not
        /// placed in the third pass.
        /// </summary>
        public void RebuildSocketMeshes()
        {
            if( Location==null || SocketMeshes==null)
                return;
            // Reseeding here means a rebuild of an unchanged location draws the same random
            // numbers as the previous one.
            CreateSystemRandom(Location);
            ASocketMeshParams useParams = new ASocketMeshParams(Location);
            foreach (ASocketMesh socketMesh in SocketMeshes)
            {
                if (socketMesh != null)
                    socketMesh.SetIsOverridden(false);
            }
            foreach (ASocketMesh socketMesh2 in SocketMeshes)
            {
                if (socketMesh2 != null)
                    socketMesh2.DoSocketOverrides(SocketMeshSysRand, useParams, Location);
            }
            foreach (ASocketMesh socketMesh3 in SocketMeshes)
            {
                if (socketMesh3 != null && !socketMesh3.IsChildSocket)
                    socketMesh3.DoPlacement(SocketMeshSysRand, Location, true, true, useParams);
            }
        }
        /// <summary>
        /// Only takes effect once managed sockets have been grouped, that is after a
        /// SetSocketMeshes that found managed sockets.
        /// </summary>
        public void MarkForReplacement()
        {
            if (ManagedSocketMeshes != null)
                IsForReplacement = true;
        }
        public void CreateSystemRandom(ALocation useLoc)
        {
            var locData = useLoc.GetComponent<AGameData>();
            // A stored value of zero means no seed has been saved for this location yet.
            int seed = locData.GetFloatValueAsInt(ASocketMesh.cLocDataSeedKey);
            if(seed == 0)
            {
                //set new seed
                seed = (int)(System.DateTime.Now.Ticks % uint.MaxValue);
                locData.SetBaseValue(ASocketMesh.cLocDataSeedKey, seed);
            }
            SocketMeshSysRand = new System.Random(seed);
        }
        /// <summary>
        /// Rebuilds the mesh lists from scratch for a location. It skips disabled containers and
        /// containers under a removed entity, then restores managed-socket IDs. IndexedMeshIDs is
        /// left alone, so previously captured or applied IDs survive the rebuild.
        /// </summary>
        public void SetSocketMeshes(ALocation useLoc)
        {
            if (SocketMeshes != null)
                SocketMeshes.Clear();
            if (IndexedManagedSockets != null)
                IndexedManagedSockets.Clear();
            Location = useLoc;
            var socketMeshContainers = useLoc.GetComponentsInChildren<ASocketMeshContainer>();
            foreach (var container in socketMeshContainers)
            {
                if(container.isActiveAndEnabled==false)
                    continue;
                AEntity entity = container.GetComponentInParent<AEntity>();
                if (entity != null && entity.IsRemoved)
                    continue;
                SetSocketMeshes(container);
            }
            // With no managed sockets the dictionary and the saved IDs are left untouched.
            if (IndexedManagedSockets != null && IndexedManagedSockets.Count > 0)
            {
                CreateManagedSocketDictionary();
                if (IsForReplacement)
                {
                    ReassignExistingIDs();
                    IsForReplacement = false;
                }
                else
                    SetFromIndexedMeshIDs();
                
            }
        }
        /// <summary>
        /// Merges one container's meshes into the shared lists and skips entries already present.
        /// The order of IndexedManagedSockets follows the order of containers and their sockets,
        /// and that order is what the indices in IndexedMeshIDs refer to.
        /// </summary>
        void SetSocketMeshes(ASocketMeshContainer socketMeshContainer)
        {
            if (socketMeshContainer == null)
                return;
            // Both lists are created lazily and sized from the first container that contributes to
            // them.
            var socketMeshes = socketMeshContainer.GetSocketMeshes();
            var managedSockets = socketMeshContainer.IndexedManagedSockets;
            if (SocketMeshes == null)
                SocketMeshes = new System.Collections.Generic.List<ASocketMesh>(socketMeshes.Count);
            foreach (var sMesh in socketMeshes)
            {
                if( !SocketMeshes.Contains(sMesh) )
                    SocketMeshes.Add(sMesh);
            }
            if(managedSockets.Count > 0)
            {
                if(IndexedManagedSockets==null)
                    IndexedManagedSockets = new List<ASocketMeshManaged>(managedSockets.Count);
                foreach (var sMesh in managedSockets)
                {
                    if (IndexedManagedSockets==null || !IndexedManagedSockets.Contains(sMesh))
                        IndexedManagedSockets.Add(sMesh);
                }  
            }
        }
        /// <summary>
        /// Groups managed sockets by PrioritizedListID. Each socket starts as empty in its group;
        /// for example, three sockets sharing list "A" give one entry whose group holds three empty
        /// sockets.
        /// </summary>
        void CreateManagedSocketDictionary()
        {
            if (ManagedSocketMeshes == null)
                ManagedSocketMeshes = new Dictionary<string, AManagedSocketMeshes>();
            else
                ManagedSocketMeshes.Clear();
            foreach (var sMesh in IndexedManagedSockets)
            {
                if (ManagedSocketMeshes.ContainsKey(sMesh.PrioritizedListID) == false)
                {
                    //new managed socket id
                    AManagedSocketMeshes newManagedSockets = new AManagedSocketMeshes();
                    newManagedSockets.AddEmptyManagedSocket(sMesh);
                    ManagedSocketMeshes.Add(sMesh.PrioritizedListID, newManagedSockets);
                }
                else
                {
                    //add to existing list
                    ManagedSocketMeshes[sMesh.PrioritizedListID].AddEmptyManagedSocket(sMesh);
                }

            }
        }
        /// <summary>
        /// Returns the live list, not a copy, so a caller that keeps it sees later updates made by
        /// UpdateIndexedMeshIDs.
        /// </summary>
        public List<string> GetCaptureState()
        {
            return IndexedMeshIDs;
        }
        /// <summary>
        /// A null argument keeps the current IDs. Otherwise the given list itself is adopted and is
        /// cleared and refilled by later updates.
        /// </summary>
        public void ApplyState(List<string> indexedManagedMeshIDs)
        {
            if(indexedManagedMeshIDs!=null)
                IndexedMeshIDs = indexedManagedMeshIDs;
        }
        /// <summary>
        /// Refreshes the saved state from the sockets' current SocketID values, keeping the index
        /// alignment with IndexedManagedSockets.
        /// </summary>
        public void UpdateIndexedMeshIDs()
        {
            IndexedMeshIDs.Clear();
            for (int i=0;i< IndexedManagedSockets.Count;++i)
            {
                string socketID = IndexedManagedSockets[i].SocketID;
                IndexedMeshIDs.Add(socketID);
            }
        }

        /// <summary>
        /// Offers a building to every managed-socket group. A group takes it only when its priority
        /// list maps the building to a socket ID and a prefab for that ID can be picked under the
        /// current location parameters. The saved IDs are then refreshed.
        /// </summary>
        public void SetManagedSocket(string buildingID)
        {
            if (ManagedSocketMeshes == null || Location == null)
                return;
            ASocketMeshParams useParams = new ASocketMeshParams(Location);
            foreach (var managedSocketPriorityID in ManagedSocketMeshes.Keys)
            {
                var priorityList = ASocketMeshManager.Instance.GetPriorityList(managedSocketPriorityID);
                string meshIDToAssign;
                if (priorityList != null && IsPrefabPlaceable(buildingID, priorityList, useParams, out meshIDToAssign))
                    AssignIDToManagedMesh( meshIDToAssign , ManagedSocketMeshes[managedSocketPriorityID], priorityList);
            }
            UpdateIndexedMeshIDs();
        }

        /// <summary>
        /// Returns false when the building has no socket ID in this list, the ID has no registered
        /// entry, or no prefab entry passes the location parameters. The picked prefab is only
        /// tested for null and is not kept.
        /// </summary>
        bool IsPrefabPlaceable(string buildingID, ASocketMeshPriorityList priorityList, ASocketMeshParams useParams, out string socketID)
        {
            if (priorityList.TryGetSocketID(buildingID, out socketID) == false)
                return false;
            //this needs to check params to see if the desired mesh is actually placeable here
            var entry = ASocketMeshManager.Instance.GetEntry(socketID);
            if (entry == null)
                return false;
            // Receives the shared random generator along with the current parameters.
            var pickedPrefab = ASocketMeshManager.PickPrefabEntry(entry, useParams, SocketMeshSysRand);
            if (pickedPrefab == null)
                return false;
            return true;
        }
        /// <summary>
        /// Chooses a target socket in the group: a random empty one first, otherwise a random one
        /// among the lowest priority. The ID is written only if that socket agrees to be replaced
        /// at this priority. An ID missing from the priority list is ignored.
        /// </summary>
        void AssignIDToManagedMesh(string meshIDToAssign, AManagedSocketMeshes managedSockets, ASocketMeshPriorityList priorityList)
        {
            if (priorityList.TryGetPriorityFromSocketID(meshIDToAssign, out int priorityNum) == false)
                return;
            var managedSocket = managedSockets.GetRandomEmptyManagedSocket(SocketMeshSysRand);
            if (managedSocket == null)
                managedSocket = managedSockets.GetRandomLowestPriorityManagedSocket(SocketMeshSysRand);
            if (managedSocket != null && managedSocket.ShouldReplaceSocket(priorityNum))
            {
                managedSocket.SetPrioritySocket(meshIDToAssign, priorityNum);
                // After the socket takes the ID, the group is told it is filled, so it should no
                // longer be offered as empty.
                managedSockets.FillManagedSocket(managedSocket);
            }
        }

        /// <summary>
        /// Restores saved IDs by position. IDs beyond the number of managed sockets are dropped,
        /// and sockets whose list has no registered priority list keep their current state.
        /// </summary>
        void SetFromIndexedMeshIDs()
        {
            for (int socketIndex = 0; socketIndex < IndexedMeshIDs.Count; ++socketIndex)
            {
                if (socketIndex >= IndexedManagedSockets.Count)
                    return;
                string idAtIndex = IndexedMeshIDs[socketIndex];
                var managedSocket = IndexedManagedSockets[socketIndex];
                var priorityList = ASocketMeshManager.Instance.GetPriorityList(managedSocket.PrioritizedListID);
                if (priorityList != null)
                {
                    if (priorityList.TryGetPriorityFromSocketID(idAtIndex, out int priorityNum) )
                    {
                        if(ManagedSocketMeshes.TryGetValue(managedSocket.PrioritizedListID,out AManagedSocketMeshes socketList) )
                        {
                            // The socket is marked filled in its group before its ID and priority
                            // are set.
                            socketList.FillManagedSocket(managedSocket);
                            managedSocket.SetPrioritySocket(idAtIndex, priorityNum);
                        }
                    }
                    else
                    {
                        //we are attempting to set a desired prefab that doesnt exist, the prefab must have been removed. replace with an empty one
                        managedSocket.SocketID = idAtIndex;
                    }
                }
            }
            UpdateIndexedMeshIDs();
        }
        /// <summary>
        /// Ignores saved positions and pushes every saved ID back through the same pick used for
        /// new buildings, within the group whose priority list contains it. An ID can therefore
        /// land on a different socket than before; an ID that no priority list contains is lost at
        /// the final update.
        /// </summary>
        void ReassignExistingIDs()
        {
            if (ManagedSocketMeshes == null)
                return;
            foreach (var managedSocketPriorityID in ManagedSocketMeshes.Keys)
            {
                var priorityList = ASocketMeshManager.Instance.GetPriorityList(managedSocketPriorityID);
                if (priorityList != null)
                {
                    for (int i = 0; i < IndexedMeshIDs.Count; ++i)
                    {
                        string meshIDToAssign = IndexedMeshIDs[i];
                        // Only the ID's membership in the list is checked here; the priority
                        // itself is looked up again inside AssignIDToManagedMesh.
                        if( priorityList.PrioritiesBySocketID.ContainsKey(meshIDToAssign) )
                        {
                            AssignIDToManagedMesh(meshIDToAssign, ManagedSocketMeshes[managedSocketPriorityID], priorityList);
                        }
                    }
                }
            }
            UpdateIndexedMeshIDs();
        }
    }
    /// <summary>
    /// Snapshot of the data a socket mesh's parameter strings are checked against: the location
    /// itself, plus one entry per neighbour direction.
    /// </summary>
    [System.Serializable]
    public class ASocketMeshParams
    {
        public ALocationSocketMeshParams OnLocationParams;
        [SerializeField]
        private List<ALocationSocketMeshParams> AdjacentParams;
        public ASocketMeshParams(ALocation loc, bool setAdjacentParams=true)
        {
            OnLocationParams = new ALocationSocketMeshParams(loc);
            if (setAdjacentParams)
                SetAdjacentData(loc);
        }
        /// <summary>
        /// Builds six default neighbour entries with no location data; OnLocationParams is not set
        /// by this constructor.
        /// </summary>
        public ASocketMeshParams( bool setAdjacentParams = true)
        {
            if (setAdjacentParams)
            {
                AdjacentParams = new List<ALocationSocketMeshParams>(6);
                for(int i=0;i<6;++i)
                {
                    AdjacentParams.Add(new ALocationSocketMeshParams());
                }
            }
        }
        /// <summary>
        /// adjDir must be 0 to 5 and the list must exist; an entry can be null when that neighbour
        /// does not exist.
        /// </summary>
        public ALocationSocketMeshParams GetParamsForAdjacentLocation(int adjDir)
        {
            return AdjacentParams[adjDir];
        }

        public void SetAdjacentData(ALocation loc)
        {
            // Always holds exactly six entries, with null for each missing neighbour, so an index
            // is always a direction.
            AdjacentParams = new List<ALocationSocketMeshParams>(6);
            for (int dir=0;dir<6;++dir)
            {
                var adjLoc = loc.GetAdjacentLocation(dir);
                if(adjLoc == null)
                {
                    AdjacentParams.Add(null);
                }
                else
                {
                    ALocationSocketMeshParams newAdjData = new ALocationSocketMeshParams(adjLoc);
                    AdjacentParams.Add(newAdjData);
                }
            }
        }

        /// <summary>
        /// Splits one parameter string on ':' into the output list. A leading negate marker is
        /// stripped and added as its own first element, so a negated "type:value" becomes three
        /// entries and a plain one becomes two.
        /// </summary>
        public void SplitSocketMeshParam(List<string> splitString,string param)
        {
            string usedParam = param;
            if (param.StartsWith(ASocketMesh.cSocketParamNegate))
            {
                splitString.Add(ASocketMesh.cSocketParamNegate);
                usedParam = param.Remove(0, ASocketMesh.cSocketParamNegate.Length);
            }

            splitString.AddRange(AGame.Split(usedParam,':'));
        }

        /// <summary>
        /// Every parameter must pass, and the first failure returns false. Parameters that split to
        /// nothing are only warned about, so an empty list validates as true.
        /// </summary>
        public bool ValidateParams(List<string> paramsToValidate)
        {
            List<string> param = new List<string>();
            foreach (var pToValidate in paramsToValidate)
            {
                param.Clear();
                SplitSocketMeshParam(param, pToValidate);
                if (param.Count == 0)
                {
                    ALogger.LogWarning("Empty Parameter on socket mesh");
                    continue;
                }
                if (IsValidParam(param) == false)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Expects the two or three entries produced by SplitSocketMeshParam and removes the negate
        /// marker from the caller's list. Negation is passed on only for the min-pop, adjacent and
        /// on-location types; the other types ignore it.
        /// </summary>
        public bool IsValidParam(List<string> splitParam)
        {
            bool isParamNegated = false;
            //check if negated
            if (splitParam.Count==3 && splitParam[0]==ASocketMesh.cSocketParamNegate)
            {
                isParamNegated = true;
                splitParam.RemoveAt(0);
            }
            // Any size other than type plus value, after the marker is removed, rejects the
            // parameter.
            if (splitParam.Count != 2)
            {
                ALogger.LogWarning(string.Format("SocketMesh parameter is an invalid size of {0}",(splitParam.Count)));
                return false;
            }
            bool isValid = true;
            string joinedParam = splitParam[0];
            string joinedParamValue = splitParam[1];
            if( joinedParam==ASocketMesh.cSocketParamMinPop)
            {
                isValid = ValidatePopulationParam(joinedParamValue, isParamNegated);
            }
            else if (joinedParam == ASocketMesh.cSocketParamAdjacent)
            {
                isValid =  ValidateAdjacentParam(joinedParamValue, isParamNegated);
            }
            else if (joinedParam == ASocketMesh.cSocketParamOnLocation)
            {
                isValid =  ValidateOnLocationParam(joinedParamValue, isParamNegated);
            }
            else if(joinedParam==ASocketMesh.cSocketParamPlayerData)
            {
                isValid = OnLocationParams.HasPlayerDataRequirement(joinedParamValue);
            }
            else if (joinedParam == ASocketMesh.cTagRequiredBuilding)
            {
                isValid =  OnLocationParams.HasRequiredBuilding(joinedParamValue);
            }
            else if (joinedParam == ASocketMesh.cTagRequiredPopulation)
            {
                isValid = OnLocationParams.HasPopulationRequirement(joinedParamValue);
            }
            else if (joinedParam == ASocketMesh.cTagRequiredTerrainType)
            {
                isValid = OnLocationParams.HasTerrainTypeRequirement(joinedParamValue);
            }
            else
            {
                // An unrecognised type is logged, but isValid stays true, so it does not reject
                // the mesh.
                ALogger.LogWarningFormat("Invalid param type \"{0}\" on socket mesh", splitParam[0]);
            }

            return isValid;
        }

        /// <summary>
        /// Population stays -1 when no city was found, so any required value of zero or more fails;
        /// negated, it passes.
        /// </summary>
        public bool ValidatePopulationParam(string param, bool isParamNegated)
        {
            if (int.TryParse(param, out int reqPop) == false)
                return false;
            bool validParam = OnLocationParams.Population >= reqPop;
            if (isParamNegated)
                return !validParam;
            return validParam;
        }

        /// <summary>
        /// Splits only on the first '-', so a sub-parameter may itself contain dashes. For example,
        /// "SE-+forest" gives direction "SE", which is 2, and sub-parameter "+forest", which goes
        /// to the tag check on that neighbour.
        /// </summary>
        public bool ValidateAdjacentParam(string param, bool isParamNegated)
        {
            char[] charsToSplit = new char[] { '-' };
            string[] splitParam = param.Split(charsToSplit, 2);
            if (splitParam.Length != 2)
            {
                ALogger.LogWarning(string.Format("SocketMesh \"Adjacent\" parameter \"{0}\" is an invalid size of {1}", param, (splitParam.Length)));
                return false;
            }
            string direction = splitParam[0];
            string socketMeshParam = splitParam[1];
            int adjDir = -1;
            if (direction == "N")
                adjDir = 0;
            else if (direction == "NE")
                adjDir = 1;
            else if (direction == "SE")
                adjDir = 2;
            else if (direction == "S")
                adjDir = 3;
            else if (direction == "SW")
                adjDir = 4;
            else if (direction == "NW")
                adjDir = 5;

            if (adjDir == -1)
            {
                ALogger.LogWarning("Unsupported direction: " + direction + "\nSupported Types: N,NE,NW,S,SW,SE");
                return false;
            }
            var adjParams = GetParamsForAdjacentLocation(adjDir);
            // A missing neighbour fails the check before negation is applied, so a negated
            // adjacency to a missing neighbour still fails.
            if (adjParams == null)
                return false;
            return ValidateSocketMeshParamWithPrefix(socketMeshParam, isParamNegated, adjParams);
        }

        public bool ValidateOnLocationParam(string onLocationParam, bool isParamNegated)
        {
            return ValidateSocketMeshParamWithPrefix(onLocationParam, isParamNegated, OnLocationParams);
        }
        /// <summary>
        /// Chooses the check by prefix and passes the whole string, prefix included, to it. A
        /// string matching no prefix stays false, or true when negated. "TT" is tested before "B"
        /// and "MT", in that order.
        /// </summary>
        public bool ValidateSocketMeshParamWithPrefix(string socketMeshParam,bool isParamNegated, ALocationSocketMeshParams locParams)
        {
            bool isValid = false;
            if (socketMeshParam.StartsWith("TT")) // Terrain Type Sub Param
            {
                isValid = locParams.HasTerrainTypeRequirement(socketMeshParam);
            }
            else if (socketMeshParam.StartsWith("B")) // Building ID
            {
                isValid = locParams.HasRequiredBuilding(socketMeshParam);
            }
            else if (socketMeshParam.StartsWith("MT"))//Map Tile Sub Param
            {
                isValid = locParams.HasMapTileRequirement(socketMeshParam);
            }
            else if (socketMeshParam.StartsWith("+"))
            {
                isValid = locParams.HasTagRequirement(socketMeshParam);
            }

            if (isParamNegated)
                return !isValid;
            return isValid;
        }
    }
    /// <summary>
    /// Location data gathered once per check: population, tile and terrain IDs, tags, building IDs
    /// and the owning player's game data.
    /// </summary>
    [System.Serializable]
    public class ALocationSocketMeshParams
    {
        [UnityEngine.HideInInspector]
        public AGameData PlayerGameData; //optional because we check this per entity
        /// <summary>
        /// -1 marks that no city population was found for this location.
        /// </summary>
        public int Population = -1;
        public string TileTypeID = "";
        public string TerrainTypeID = "";
        public List<string> Tags = new List<string>();
        public List<string> BuildingIDs = new List<string>();
        public ALocationSocketMeshParams()
        {

        }
        /// <summary>
        /// Each setter returns early on missing data, leaving the defaults in place. Tags are
        /// gathered by the building, terrain and tile setters, in that order, into one list, and
        /// duplicates are kept.
        /// </summary>
        public ALocationSocketMeshParams(ALocation loc)
        {
            SetPopulation(loc);
            SetBuildingData(loc);
            SetTerrainTypeData(loc);
            SetTileData(loc);
            SetGameData(loc);
        }
        /// <summary>
        /// Passes when any listed building ID is present on the location. For example, "farm,mill"
        /// passes if a mill stands here; an empty list of candidates passes.
        /// </summary>
        public bool HasRequiredBuilding(string param)
        {
            var allowedBuildings = AGame.Split(param, ',');
            if (allowedBuildings.Count < 1)
                return true;
            if( BuildingIDs==null)
                return false;
            foreach (var building in allowedBuildings)
            {
                if (BuildingIDs.Contains(building))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// The parameter is a '|'-separated list of "comparison,number" clauses, and every clause
        /// must hold for the population. A number that does not parse fails the whole requirement.
        /// </summary>
        public bool HasPopulationRequirement(string popRequirementParams)
        {
            if (popRequirementParams == null)
                return true;
            //-1 represents must not have pop state
            if (Population == -1)
                return false;
            bool hasRequirements = true;
            var splitParams = AGame.Split(popRequirementParams, '|');
            foreach (var param in splitParams)
            {
                List<string> splitComparison = AGame.Split(param, ',');
                int reqPop = 0;
                if (!int.TryParse(splitComparison[1], out reqPop))
                    return false;
                bool meetsRequirement = AMath.CompareIntFromString(splitComparison[0], Population, reqPop);
                hasRequirements &= meetsRequirement;
            }
            return hasRequirements;
        }
        /// <summary>
        /// A leading '!' inverts the match. For example, "!desert" passes on a location whose
        /// terrain ID is "plains". A location with no terrain ID fails either way.
        /// </summary>
        public bool HasTerrainTypeRequirement(string requiredTerrainTypeParams)
        {
            if (requiredTerrainTypeParams == null)
                return true;
            if (requiredTerrainTypeParams == "")
                return true;
            if (TerrainTypeID == "")
                return false;
            bool isNegated = false;
            string cleanParam = requiredTerrainTypeParams;
            if (requiredTerrainTypeParams.StartsWith("!"))
            {
                cleanParam = requiredTerrainTypeParams.TrimStart('!');
                isNegated = true;
            }
            if (isNegated == false && TerrainTypeID == cleanParam)
                return true;
            else if (isNegated && TerrainTypeID != cleanParam)
                return true;

            return false;
        }
        public bool HasMapTileRequirement(string requiredMapTileType)
        {
            if (requiredMapTileType == null)
                return true;
            if (requiredMapTileType == "")
                return true;
            // An empty TileTypeID, which happens when the tile is hidden or removed, never matches
            // a non-empty requirement.
            if (TileTypeID != "" && TileTypeID == requiredMapTileType)
                return true;

            return false;
        }
        public bool HasTagRequirement(string requiredTag)
        {
            if (requiredTag == null)
                return true;
            if (requiredTag == "")
                return true;
            // The required tag is sanitized the same way stored tags are, so both sides compare in
            // the same form.
            string reqTag = AGame.SanitizeTag(requiredTag);
            return Tags.Contains(reqTag);

        }
        /// <summary>
        /// "key" passes when the player's data holds that key. "key,value" passes only when the
        /// stored value is non-empty and equal to the given value. More than two parts fails.
        /// </summary>
        public bool HasPlayerDataRequirement(string requiredGameData)
        {
            if (PlayerGameData == null)
                return false;
            var splitParams = AGame.Split(requiredGameData, ',');
            if (splitParams.Count < 1)
                return true;
            if (splitParams.Count > 2)
                return false;
            bool hasData = PlayerGameData.CheckForStringValue(splitParams[0],out string value);
            if (splitParams.Count == 1)
                return hasData;
            else
            {
                if (!string.IsNullOrEmpty(value) && string.Compare(splitParams[1], value)==0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Population comes from the city component of the entity the tile gathers to; if any link
        /// is missing, the value stays -1.
        /// </summary>
        public void SetPopulation(ALocation loc)
        {
            AEntityTile tile = loc.GetTile();
            if (tile == null)
                return;
            AEntity cityCenter = tile.GetCityGatherTarget();
            if (cityCenter == null)
                return;
            ACity city = cityCenter.GetComponent<ACity>();
            if(city==null)
            {
                ALogger.LogWarning( string.Format("location {0} is checking min pop but tile does not have a city component!",loc.TileCoord));
                return;
            }
            Population = city.GetPopulation(false);
        }
        /// <summary>
        /// Skipped when the tile is hidden from the player being visualised or is removed, so
        /// hidden tiles expose neither a tile type nor tile tags.
        /// </summary>
        void SetTileData(ALocation loc)
        {
            AEntityTile tile = loc.GetTile();
            if (tile == null)
                return;
            int playerNum = AGame.Instance.GetVisualizedPlayerNum();
            if (tile.IsHiddenTo(playerNum) )
                return;
            if (tile.IsRemoved)
                return;
            TileTypeID = tile.TypeID;
            foreach (string tag in tile.TagDict.Tags)
            {
                // Only tags the tile actually reports as held are collected; the second argument
                // false is passed through as given.
                if(tile.HasTag(tag,false))
                {
                    string cleanTag = AGame.SanitizeTag(tag);
                    Tags.Add(cleanTag);
                }
            }
        }
        /// <summary>
        /// Player data is taken from the player who owns the tile. An unowned tile (-1) leaves
        /// PlayerGameData null, which makes every player-data requirement fail.
        /// </summary>
        void SetGameData(ALocation loc)
        {
            AEntityTile tile = loc.GetTile();
            if (tile == null)
                return;
            int playerNum = tile.PlayerNum;
            if (playerNum == -1)
                return;
            APlayer player = AGame.Instance.GetPlayer(playerNum);
            if(player!=null)
            {
                PlayerGameData = player.GetComponent<AGameData>();
            }
        }

        void SetTerrainTypeData(ALocation loc)
        {
            ATerrainType terrainType = loc.GetTerrainType();
            if (terrainType == null)
                return;
            TerrainTypeID = terrainType.ID;
            foreach (string tag in terrainType.Tags)
            {
                string cleanTag = AGame.SanitizeTag(tag);
                Tags.Add(cleanTag);
            }
        }
        /// <summary>
        /// BuildingIDs is replaced only when buildings were found; otherwise the empty list from
        /// the field initializer stays. Removed or null buildings add neither an ID nor tags.
        /// </summary>
        void SetBuildingData(ALocation loc)
        {
            List<AEntity> buildings = new List<AEntity>();
            loc.GetBuildings(buildings);
            if (buildings.Count > 0)
                BuildingIDs = new List<string>();
            foreach (var building in buildings)
            {
                if (building == null || building.IsRemoved)
                    continue;
                BuildingIDs.Add(building.TypeID);
                foreach (string tag in building.TagDict.Tags)
                {
                    if (building.HasTag(tag, false))
                    {
                        string cleanTag = AGame.SanitizeTag(tag);
                        Tags.Add(cleanTag);
                    }
                }
            }
        }
    }
}
