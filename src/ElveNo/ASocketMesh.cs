/*
 * Places a prefab at this socket's transform. DoPlacement looks up the socket's entry by SocketID
 * in ASocketMeshManager, checks the socket's own params and picks a weighted prefab entry. It then
 * instantiates that prefab as a child, sets its position, scale and rotation, and may register a
 * worked socket on the tile. Afterwards it places sockets found inside the new instance, one level
 * deep, and adds a decor removal zone to the location. DoSocketOverrides is a separate pass: a
 * socket that would spawn, or is already overridden, marks its SocketsToOverride as overridden, so
 * their DoPlacement clears old meshes and spawns nothing.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace ElveNo
{
    public class ASocketMesh : MonoBehaviour
    {
        /// <summary>
        /// When true, CreateWorkedSocket builds an AWorkedSocket of WorkableSocketType on each
        /// spawned instance; when false no worked socket is made.
        /// </summary>
        public bool IsWorkable = false;
        public WorkedSocketType WorkableSocketType;
        /// <summary>
        /// Checked by ASocketMeshParams.ValidateParams in IsValidPlacement before any prefab is
        /// picked; a failing check means nothing spawns here.
        /// </summary>
        public List<string> SocketParams = new List<string>();
        /// <summary>
        /// Key passed to ASocketMeshManager.GetEntry. An empty value makes DoSocketOverrides skip
        /// this socket's own spawn check, so such a socket only passes overrides on when it is
        /// itself overridden.
        /// </summary>
        public string SocketID; // index in table
        /// <summary>
        /// Sockets this one suppresses through DoSocketOverrides when it would spawn something or
        /// is already overridden itself.
        /// </summary>
        public List<ASocketMesh> SocketsToOverride = new List<ASocketMesh>();

        // Transform Changes
        public bool UsePrefabRotation = false;
        /// <summary>
        /// When true, the instance keeps its own local scale unless the prefab entry supplies a
        /// positive scale. When false, the scale starts at one.
        /// </summary>
        public bool UsePrefabScale = false;
        /// <summary>
        /// Each enabled axis adds an angle from AMath.GetRandomRange between 0 and 360. With all
        /// three false, SetPlacementRotation leaves the instance's rotation as it was instantiated.
        /// </summary>
        public bool RandomRotationX = false;
        public bool RandomRotationY = false;
        public bool RandomRotationZ = false;

        // Decor Removal
        public float DecorRemovalRadius = 0f;
        /// <summary>
        /// When set, the removal zone is added at the socket's own position even if no prefab was
        /// spawned, for example when an override or a "None" pick yields nothing.
        /// </summary>
        public bool DecorRemovalEvenWhenEmpty = false;

        // keyword constants
        public static string cLocDataSeedKey            = "SocketMeshRandomSeed";
        public static string cTagRequiredBuilding       = "RequiredBuilding";
        public static string cTagRequiredPopulation     = "RequiredPopulation";
        public static string cTagRequiredTerrainType    = "RequiredTerrainType";
        public static string cSocketParamMinPop         = "MinPop";
        public static string cSocketParamAdjacent       = "Adjacent";
        public static string cSocketParamOnLocation     = "OnLocation";
        public static string cSocketParamNegate         = "!";
        public static string cSocketParamPlayerData     = "PlayerData";
        public static string cSpecialPrefabNameNone     = "None";
        
        // state-dependent params
        private bool IsOverridden = false;

        // Cache
        private ALocation TileLoc = null;

        // used to ignore things (ie: stone/wood) at the same loc in the decor removal loop
        [HideInInspector] public bool IsChildSocket = false;

        /// <summary>
        /// Instances created by DoPlacementForSocketMeshEntry, kept so ClearSpawnedMeshes can
        /// destroy them before a fresh placement.
        /// </summary>
        private List<GameObject> SpawnedMeshes = new List<GameObject>();

        public void SetIsOverridden(bool isOverridden)
        {
            IsOverridden = isOverridden;
        }

        public void ClearSpawnedMeshes()
        {
            // Unity's Destroy takes effect at the end of the frame, so the destroyed objects may
            // still be found by queries until then; the list itself is emptied at once.
            foreach (GameObject spawnedMesh in SpawnedMeshes)
            {
                Destroy(spawnedMesh);
            }
            SpawnedMeshes.Clear();
        }

        /// <summary>
        /// Order matters: child sockets are looked for inside the placed instance, and decor
        /// removal uses its position, so both run after the prefab is placed and both still run
        /// when placement returned null.
        /// </summary>
        public GameObject DoPlacement(System.Random sysRand, ALocation useLoc, bool destroyPreviousMeshes, bool placeChildrenSockets, ASocketMeshParams paramOverload = null)
        {
            // An overridden socket spawns nothing, places no children and adds no removal zone. It
            // only drops its old meshes if asked to.
            if (IsOverridden)
            {
                if (destroyPreviousMeshes)
                {
                    ClearSpawnedMeshes();
                }
                return null;
            }

            ASocketMeshEntry socketEntry = ASocketMeshManager.Instance.GetEntry(SocketID);

            GameObject placedObject = DoPlacementForSocketMeshEntry(socketEntry, sysRand, useLoc, destroyPreviousMeshes, paramOverload);

            PlaceChildSockets(sysRand, placedObject, useLoc, destroyPreviousMeshes, placeChildrenSockets);

            DoDecorRemoval(placedObject, useLoc);

            return placedObject;
        }

        /// <summary>
        /// Suppression spreads along SocketsToOverride chains. Example: if A overrides B and B
        /// overrides C, and A would spawn, then B is marked, and B, now overridden, marks C at
        /// depth 1.
        /// </summary>
        public void DoSocketOverrides(System.Random sysRand, ASocketMeshParams useParams, ALocation onLoc, int depthCounter = 0)
        {
            if (SocketsToOverride.Count == 0)
            {
                return;
            }

            // Depths 0 to 10 are processed, so a chain is cut after eleven levels with a warning.
            if (depthCounter > 10)
            {
                ALogger.LogWarningFormat("Socket Override Max Recursion Depth Reached on {0}", onLoc.TileCoord);
                return;
            }

            // determine if the socket would have spawned
            bool socketWouldHaveSpawnedNonOverride = false;
            // Runs the same check as placement would, so a socket only suppresses others when it
            // would really have produced a prefab entry.
            if (SocketID != "" && !IsOverridden)
            {
                ASocketMeshEntry socketEntry = ASocketMeshManager.Instance.GetEntry(SocketID);
                if (socketEntry == null)
                {
                    ALogger.LogWarningFormat("SocketMeshEntry is null for SocketID: {0} on {1}", SocketID, onLoc.TileCoord);
                }

                ASocketMeshPrefabEntry prefabEntry = null;
                socketWouldHaveSpawnedNonOverride = IsValidPlacement(socketEntry, sysRand, useParams, out prefabEntry);
            }

            // An overridden socket passes its overrides on even though it spawns nothing itself.
            bool anyOverrides = IsOverridden || socketWouldHaveSpawnedNonOverride;
            if (anyOverrides)
            {
                foreach (ASocketMesh socketMesh in SocketsToOverride)
                {
                    if (socketMesh == null)
                    {
                        ALogger.LogWarningFormat("Socket To Override was null for {0} on {1}", gameObject.name, onLoc.TileCoord);
                        continue ;
                    }

                    // Already overridden sockets are not revisited, which also stops cycles in
                    // SocketsToOverride from recursing again.
                    if (socketMesh.IsOverridden == false)
                    {
                        socketMesh.IsOverridden = true;
                        socketMesh.DoSocketOverrides(sysRand, useParams, onLoc, depthCounter + 1);
                    }
                }
            }
        }

        /// <summary>
        /// Succeeds only when params exist, the socket's own SocketParams validate, and a prefab
        /// entry with positive total table weight is picked; prefabEntry is null on every failure.
        /// </summary>
        public bool IsValidPlacement(ASocketMeshEntry socketMesh, System.Random sysRand, ASocketMeshParams useParams, out ASocketMeshPrefabEntry prefabEntry)
        {
            prefabEntry = null;

            if (useParams == null || socketMesh == null)
            {
                return false;
            }

            if (!useParams.ValidateParams(SocketParams))
            {
                return false;
            }

            prefabEntry = ASocketMeshManager.PickPrefabEntry(socketMesh, useParams, sysRand);
            if (prefabEntry == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Core function that places a prefab into the world at the position of this socket mesh.
        /// </summary>
        public GameObject DoPlacementForSocketMeshEntry(ASocketMeshEntry socketMesh, System.Random sysRand, ALocation useLoc, bool destroyPreviousMeshes, ASocketMeshParams paramOverload = null)
        {
            // Stored before the null check because CreateWorkedSocket reads TileLoc to find the
            // tile.
            TileLoc = useLoc;

            if (socketMesh == null)
            {
                return null;
            }

            if (destroyPreviousMeshes)
            {
                ClearSpawnedMeshes();
            }

            // param setup/determination
            ASocketMeshParams useParams = null;
            // An explicit overload wins over params built from useLoc. If both are null, useParams
            // stays null, IsValidPlacement fails and nothing is placed.
            if (paramOverload != null)
            {
                useParams = paramOverload;
            }
            else if (useLoc != null)
            {
                useParams = new ASocketMeshParams(useLoc, true);
            }

            // create the socket mesh structure
            ASocketMeshPrefabEntry prefabEntry;
            if (IsValidPlacement(socketMesh, sysRand, useParams, out prefabEntry))
            {
                // A picked entry named "None" is a deliberate empty result: the pick succeeds but
                // no instance is created or recorded.
                if (prefabEntry.Prefab.CompareTo(cSpecialPrefabNameNone) == 0)
                {
                    return null;
                }

                GameObject prefabInstance = PlaceSocketPrefab(prefabEntry, sysRand);

                if (prefabInstance != null)
                {
                    // Only instances that loaded successfully get a worked socket and are recorded
                    // in SpawnedMeshes.
                    CreateWorkedSocket(prefabInstance);

                    // save record of mesh
                    SpawnedMeshes.Add(prefabInstance);

                    return prefabInstance;
                }

            }

            return null;
        }

        /// <summary>
        /// Position is set before scale and rotation, and all three act on the instance already
        /// parented under this socket.
        /// </summary>
        protected GameObject PlaceSocketPrefab(ASocketMeshPrefabEntry prefabEntry, System.Random sysRand)
        {
            GameObject placedObject = InstantiateSocketPrefab(prefabEntry);
            if (placedObject == null)
            {
                return null;
            }

            SetPlacementPosition(placedObject);
            SetPlacementScale(placedObject, prefabEntry, sysRand);
            SetPlacementRotation(placedObject, sysRand);

            return placedObject;
        }

        protected void PlaceChildSockets(System.Random sysRand, GameObject parentSocketObj, ALocation useLoc, bool destroyPreviousMeshes, bool placeChildSockets)
        {
            if (parentSocketObj == null)
            {
                return;
            }

            List<ASocketMesh> childSocketMeshes = new List<ASocketMesh>();
            // Collects every ASocketMesh under the placed instance, including deeper descendants.
            parentSocketObj.GetComponentsInChildren<ASocketMesh>(childSocketMeshes);

            // Decor Braches etc. have child sockets intentionally
            if (!placeChildSockets && childSocketMeshes.Count > 0)
            {   
                // consider this warning as identifying non desirable mistakes by child
                // sockets that do not belong in the parent socket.
                ALogger.LogWarningFormat("Unable to place children sockets on {0} at {1}", parentSocketObj.name, useLoc);
                // With placeChildSockets false, any sockets found are left unplaced and only a
                // warning is logged.
                return;
            }

            // for each found children Socket Mesh, place them
            foreach (ASocketMesh childSocketMesh in childSocketMeshes)
            {
                if (childSocketMesh == null)
                {
                    ALogger.LogWarning(string.Format("null socket child at {0}!", useLoc));
                    continue;
                }

                // allow for different distribution
                childSocketMesh.IsChildSocket = true;

                // Children are placed with placeChildrenSockets false, so a socket inside a
                // child's prefab is not placed and logs the warning above instead.
                childSocketMesh.DoPlacement(sysRand, useLoc, destroyPreviousMeshes, false);
            }
        }

        protected void CreateWorkedSocket(GameObject placedObject)
        {
            if (!IsWorkable)
            {
                return;
            }

            AWorkedSocket workedSocket = AWorkedSocket.CreateWorkedSocket(placedObject, WorkableSocketType);   

            // If the location has no tile, the worked socket is still created but disabled rather
            // than registered.
            AEntityTile useTile = TileLoc.GetTile();
            if (workedSocket != null && useTile != null)
            {
                useTile.AddWorkedSocket(workedSocket);
            }
            else if (workedSocket != null)
            {
                workedSocket.SetEnabled(false);
            }
        }

        protected void DoDecorRemoval(GameObject placedObject, ALocation atLoc)
        {
            if (DecorRemovalRadius <= 0f)
            {
                return;
            }

            // A zero or negative radius turns decor removal off completely.
            if (placedObject == null && DecorRemovalEvenWhenEmpty == false)
            {
                return;
            }

            Vector3 worldPos = this.transform.position;
            if (placedObject != null)
            {
                worldPos = placedObject.transform.position;
            }

            // Example: with radius 2 and a spawned instance, the zone is centred on the instance;
            // with no instance and DecorRemovalEvenWhenEmpty set, it is centred on this socket.
            atLoc.AddDecorRemovalZone(worldPos, DecorRemovalRadius);
        }

        protected GameObject InstantiateSocketPrefab(ASocketMeshPrefabEntry prefabEntry)
        {
            // get the prefab to instantiate
            GameObject prefab = Resources.Load(prefabEntry.Prefab) as GameObject;
            if (prefab == null)
            {
                ALogger.LogWarning("Could not create socket mesh prefab " + prefabEntry.Prefab + "!");
                return null;
            }

            // Parented under this socket, so the local position, scale and rotation set next are
            // relative to the socket.
            GameObject prefabInstance = Instantiate<GameObject>(prefab, this.transform);

            return prefabInstance;
        }

        protected void SetPlacementPosition(GameObject placedObject)
        {
            // Puts the instance exactly at the socket's origin, discarding any offset the prefab
            // had.
            placedObject.transform.localPosition = Vector3.zero;
        }

        protected void SetPlacementScale(GameObject placedObject, ASocketMeshPrefabEntry prefabEntry, System.Random sysRand)
        {
            Vector3 finalScale = Vector3.one;
            if (UsePrefabScale)
            {
                finalScale = placedObject.transform.localScale;
            }

            float floatScale = 0f;
            // A min/max range wins over a fixed Scale. Example: ScaleMin 0.8, ScaleMax 1.2 and
            // NextDouble 0.5 give 0.8 + 0.4 × 0.5 = 1.0 on all axes.
            if (prefabEntry.ScaleMax > 0f && prefabEntry.ScaleMin > 0f)
            {
                float normalizedSeed = (float)sysRand.NextDouble();
                float range = prefabEntry.ScaleMax - prefabEntry.ScaleMin;
                floatScale = prefabEntry.ScaleMin + (range * normalizedSeed);
            }
            else if (prefabEntry.Scale > 0f)
            {
                floatScale = prefabEntry.Scale;
            }

            // Scaling is uniform. If no positive value was found, the base scale stays: one, or
            // the prefab's own scale when UsePrefabScale is set.
            if (floatScale > 0f)
            {
                finalScale = new Vector3(floatScale, floatScale, floatScale);
            }

            placedObject.transform.localScale = finalScale;
        }

        protected void SetPlacementRotation(GameObject placedObject, System.Random sysRand)
        {
            if (!RandomRotationX && !RandomRotationY && !RandomRotationZ)
            {
                return;
            }

            Vector3 finalRot = Vector3.zero;
            // Starts from the world rotation the instance received under the socket; otherwise the
            // random angles are added to zero, so the socket's own rotation is not kept.
            if (UsePrefabRotation)
            {
                finalRot = placedObject.transform.rotation.eulerAngles;
            }

            if (RandomRotationX)
            {
                finalRot.x += AMath.GetRandomRange(sysRand, 0f, 360f);
            }
            if (RandomRotationY)
            {
                finalRot.y += AMath.GetRandomRange(sysRand, 0f, 360f);
            }
            if (RandomRotationZ)
            {
                finalRot.z += AMath.GetRandomRange(sysRand, 0f, 360f);
            }

            Quaternion finalQuat = Quaternion.Euler(finalRot);
            placedObject.transform.rotation = finalQuat;
        }

        /// <summary>
        /// Rebuilds the socket meshes of each location adjacent to currentLoc, passing false to
        /// RebuildSocketMeshes.
        /// </summary>
        public static void UpdateSubmeshesForAdjacentLocations(ALocation currentLoc, System.Random sysRand)
        {
            foreach (ALocation onLoc in currentLoc.GetAdjacentLocations())
            {
                onLoc.RebuildSocketMeshes(false);
            }
        }
    }
}
