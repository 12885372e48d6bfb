/*
 * Holds the expansion state of one map tile for the region overlay and the scene objects that show
 * it: at most one arrow per city and one label with the total cost. UpdateLocationData decides
 * whether the tile still belongs in the overlay, fills progress, cost and settlement distance, and
 * creates or repositions the objects. SetOverlayData then copies those three values into the
 * caller's buffer cell. The arrow and cost prefabs are static, loaded from Resources on first need
 * and shared by every instance. ResetValues returns the values to -1 and destroys the objects.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace ElveNo {

    public class ARegionOverlayLocation {
        public ACity City;
        public ALocation Location;

        public static float MaxDisplayCost = 9999.0f;

        private bool isCreated = false;

        /// <summary>
        /// -1 in these three fields means no data; they are what SetOverlayData hands to the shader
        /// buffer.
        /// </summary>
        private int TileDistance = -1;
        private float ExpansionProgress = -1;
        private float TotalExpansionCost = -1;

        protected static Object ArrowPrefab = null;
        protected static Object ExpansionCostPrefab = null;

        public static string cExpansionArrowPrefabPath = "Misc/ExpansionArrow";
        public static string cExpansionCostPrefabPath = "Misc/ExpansionCostDisplay";

        private GameObject ExpansionCostDisplay = null;
        private TMP_Text ExpansionCostText = null;

        /// <summary>
        /// Keyed by the city an arrow belongs to, so each city gets at most one arrow on this tile.
        /// </summary>
        private Dictionary<ACity, GameObject> ExpansionArrows = new Dictionary<ACity, GameObject>();


        public ARegionOverlayLocation(ACity city, ALocation loc) {
            if (isCreated) return;
            // With a null city or location the fields stay unset and isCreated stays false.
            if (city == null || loc == null) return;

            City = city;
            Location = loc;
            isCreated = true;

            // Since -1 >= -1, this call always takes the invalid branch, so construction ends with
            // reset values and City chosen; real values come from the next UpdateLocationData
            // call.
            UpdateLocationData(city, -1, -1);
        }



        /// <summary>
        /// Returns the values to -1 and writes them into the given cell, so the shader shows
        /// nothing for this tile.
        /// </summary>
        public void Destroy(ref ARegionLocationData data) {
            ResetValues();
            SetOverlayData(ref data);
        }

        public void ResetValues() {
            TileDistance = -1;
            ExpansionProgress = -1;
            TotalExpansionCost = -1;

            DestroyExpansionArrows();
            Object.Destroy(ExpansionCostDisplay);
        }

        private void DestroyExpansionArrows() {
            foreach (GameObject obj in ExpansionArrows.Values) {
                Object.Destroy(obj);
            }
        }


        public void SetOverlayData(ref ARegionLocationData data) {

            data.ExpansionProgress = this.ExpansionProgress;
            data.TotalExpansionCost = this.TotalExpansionCost;
            data.TileDistanceToSettlement = this.TileDistance;
        }

        public void SetActive(bool isActive) {
            foreach (GameObject obj in ExpansionArrows.Values) {
                obj.SetActive(isActive);
            }

            if (ExpansionCostDisplay != null) ExpansionCostDisplay.SetActive(isActive);
        }

        /// <summary>
        /// Returns false after resetting everything when progress has reached the cost or no city
        /// is found; progress 30 against cost 30 is invalid, 29 against 30 is valid. The progress
        /// and cost passed in only decide this; the stored values are read again from City.
        /// </summary>
        public bool UpdateLocationData(ACity forCity, float progress, float cost) {

            // With a city given, the city with the strongest influence on this tile for that
            // city's player becomes City; with null, the previous City is kept.
            if (forCity != null) {
                City = Location.GetStrongestCityInfluence(forCity.PlayerNum);
            }

            if (City == null) {
                City = forCity;
            }

            if (progress >= cost || City == null) {
                ResetValues();
                return false;
            }

            // Progress comes from City, while the cost is computed by City for forCity's player.
            ExpansionProgress = City.GetExpansionProgress(Location.TileCoord);
            TotalExpansionCost = City.ComputeExpansionCost(Location, forCity.PlayerNum);
            UpdateTileDistance();

            CreateOrUpdateOverlayGameObjects(forCity);
            return true;
        }

        /// <summary>
        /// Computes the tile distance from this location to the closest settlement of the city
        /// </summary>
        private void UpdateTileDistance() {
            if (City == null || Location == null) {
                TileDistance = -1;
                return;
            }

            AEntityTile closestSettlement = City.FindClosestSettlement(Location.TileCoord);
            TileDistance = closestSettlement.CurrentLoc.TileCoord.TileDistance(Location.TileCoord, true);
        }

        /// <summary>
        /// Returns false, leaving direction forward and position zero, when there is no city,
        /// location or contiguous group; otherwise the direction points from the arrow position
        /// toward the tile centre. UpdateExpansionArrows applies the out values either way.
        /// </summary>
        private bool UpdateExpansionDirection(ACity forCity, out Vector3 expansionDirection, out Vector3 expansionPosition) {
            expansionDirection = Vector3.forward;
            expansionPosition = Vector3.zero;

            if (forCity == null || Location == null) return false;

            List<List<ALocation>> contiguousLocGroups = AMapController.Instance.GetContiguousLocationGroups(Location, 0, false, null, "", false, forCity.GetControlledLocations());
            if (contiguousLocGroups.Count <= 0) return false;

            // Only the first group returned by the map query is used.
            List<ALocation> contiguousLocGroup = contiguousLocGroups[0];

            expansionPosition = GetExpansionArrowPosition(forCity, contiguousLocGroup);

            expansionDirection = Location.transform.position - expansionPosition;
            expansionDirection.Normalize();

            return true;
        }

        private Vector3 GetExpansionArrowPosition(ACity forCity, List<ALocation> contiguousLocGroup) {
            int bestEdge;

            // An odd group size sends the arrow to the centre of an edge and an even size to a hex
            // vertex, per the branch below; a group of 6 asks GetBestEdgeToCity instead.
            bool preferVertex = (contiguousLocGroup.Count & 1) == 1;

            if (contiguousLocGroup.Count == 6) {
                //Override for when the ratio is 6:1.
                preferVertex = GetBestEdgeToCity(forCity, out bestEdge);
            }
            else {
                // The middle element, index Count / 2, picks the side: a group of 3 uses index 1,
                // a group of 4 index 2.
                ALocation lastLoc = contiguousLocGroup[contiguousLocGroup.Count / 2];
                bestEdge = AMapController.GetDeltaDirection(Location.TileCoord, lastLoc.TileCoord);
            }

            Vector3 expansionPosition;

            if (preferVertex) {
                expansionPosition = Location.transform.position + AMapController.GetHexEdgeCenterPos(bestEdge);
            }
            else {
                expansionPosition = AMapController.GetAdjustedHexVertex(Location.transform.position, bestEdge);
            }

            return expansionPosition;
        }

        /// <summary>
        /// Scores each of the six neighbour directions by its dot product with the vector to the
        /// city and keeps the highest. Returns false once any score comes within 0.1 of the best so
        /// far; the later direction then wins and the caller uses a vertex instead of an edge
        /// centre.
        /// </summary>
        private bool GetBestEdgeToCity(ACity forCity, out int bestEdge) {
            Vector3 cityPos = AMapController.Instance.GetWorldPos(forCity.GetTileCoord());
            Vector3 locPos = AMapController.Instance.GetWorldPos(Location.TileCoord);
            bestEdge = 0;

            bool noContest = true;
            float bestDot = float.NegativeInfinity;

            Vector3 toCity = cityPos - locPos;
            for (int i = 0; i < 6; i++) {

                Vector3 edgeDirection = AMeshTerrain.AdjacentDirectionTable[i];

                float alignment = Vector3.Dot(toCity, edgeDirection);

                if (AMath.IsApproximatelyEqual(alignment, bestDot, 0.1f)) {
                    noContest = false;
                    bestEdge = i;
                    bestDot = alignment;
                }
                else if (alignment > bestDot) {
                    bestEdge = i;
                    bestDot = alignment;
                }

            }
            return noContest;
        }



        public void CreateOverlayGameObjects(ACity forCity) {
            CreateArrowGameObject(forCity);
            CreateCostGameObject();
        }

        public void UpdateOverlayGameObjects(ACity forCity) {
            UpdateExpansionArrows(forCity);
            UpdateExpansionCostDisplay();
        }

        public void CreateOrUpdateOverlayGameObjects(ACity forCity) {

            // Both creation steps return early for objects that already exist, so calling this on
            // every update adds no duplicates.
            CreateOverlayGameObjects(forCity);
            UpdateOverlayGameObjects(forCity);
        }



        private void CreateArrowGameObject(ACity forCity) {

            LoadExpansionArrowPrefab();
            CreateExpansionArrows(forCity);

        }

        private void LoadExpansionArrowPrefab() {
            // The prefab is cached in a static field; after a failed load it stays null, so the
            // next call tries again and no arrows are made meanwhile.
            if (ArrowPrefab != null) return;

            ArrowPrefab = Resources.Load(cExpansionArrowPrefabPath);

            if (ArrowPrefab == null) {
                ALogger.LogWarningFormat("Failed to load prefab at {0}", cExpansionArrowPrefabPath);
                return;
            }
        }

        private void CreateExpansionArrows(ACity forCity) {
            if (ArrowPrefab == null) return;
            if (forCity == null) return;
            // One arrow per city, parented to the tile; nothing is made if the prefab is missing
            // or the city already has one.
            if (ExpansionArrows.ContainsKey(forCity)) return;

            GameObject arrow = Object.Instantiate(ArrowPrefab, Location.transform) as GameObject;

            // Instantiate followed by as GameObject yields null when the loaded asset is not a
            // GameObject.
            if (arrow == null) {
                ALogger.LogWarningFormat("Failed to Create Expansion Arrow prefab");
                return;
            }

            ExpansionArrows.Add(forCity, arrow);
        }

        private void UpdateExpansionArrows(ACity forCity) {
            if (forCity == null) return;

            GameObject arrow;
            if (!ExpansionArrows.TryGetValue(forCity, out arrow)) return;

            TMP_Text text = arrow.GetComponentInChildren<TMP_Text>();
            // An arrow without a TMP_Text child is neither relabelled nor moved.
            if (text == null) return;

            float pointsPerTile = forCity.GetExpansionPointsPerTile();
            // Shows the city's expansion points per tile to two decimals, for example 2.5 as 2.50.
            text.text = pointsPerTile.ToString("0.00");

            Vector3 dir;
            Vector3 pos;
            UpdateExpansionDirection(forCity, out dir, out pos);

            arrow.transform.position = pos;
            arrow.transform.forward = dir;

            // Set after the arrow is turned, so the label keeps a fixed world rotation whichever
            // way the arrow faces.
            text.transform.rotation = Quaternion.Euler(90, 0, 0);
        }



        private void CreateCostGameObject() {
            LoadExpansionCostPrefab();
            CreateExpansionCostDisplay();
        }

        private void LoadExpansionCostPrefab() {
            // Same static caching and retry-after-failure as the arrow prefab.
            if (ExpansionCostPrefab != null) return;

            ExpansionCostPrefab = Resources.Load(cExpansionCostPrefabPath);

            if (ExpansionCostPrefab == null) {
                ALogger.LogWarningFormat("Failed to load prefab at {0}", cExpansionCostPrefabPath);
                return;
            }
        }

        private void CreateExpansionCostDisplay() {
            if (ExpansionCostPrefab == null) return;
            // Only one cost label per tile, however many cities have arrows on it.
            if (ExpansionCostDisplay != null) return;

            ExpansionCostDisplay = Object.Instantiate(ExpansionCostPrefab, Location.transform) as GameObject;

            if (ExpansionCostDisplay == null) {
                ALogger.LogWarningFormat("Failed to Create Expansion Arrow prefab");
                return;
            }

            ExpansionCostText = ExpansionCostDisplay.GetComponentInChildren<TMP_Text>();
        }

        private void UpdateExpansionCostDisplay() {
            if (ExpansionCostDisplay == null || ExpansionCostText == null) return;

            string totalCost;
            // Costs up to MaxDisplayCost print with two decimals, e.g. 150.5 as 150.50; with the
            // default limit, 12000 prints as >9999.00.
            if (TotalExpansionCost <= MaxDisplayCost) {
                totalCost = TotalExpansionCost.ToString("0.00");
            }
            else {
                totalCost = string.Format(">{0}", MaxDisplayCost.ToString("0.00"));
            }

            // Reset to identity world rotation on each update, independent of the parent tile.
            ExpansionCostDisplay.transform.rotation = Quaternion.Euler(0, 0, 0);
            ExpansionCostText.text = totalCost;
        }



    }
}
