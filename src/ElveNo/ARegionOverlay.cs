/*
 * Keeps a per-tile GPU buffer and a set of per-tile entries that show how far the player's
 * non-outpost cities have progressed in expanding onto their border tiles. Updates from
 * UpdateExpansionProgressForPlayer, UpdateExpansionProgressForCity or ClearLocationFromCities all
 * pass through UpdateExpansionProgress. There an ARegionOverlayLocation decides whether the tile
 * still counts, its values are copied into TileBufferData and the whole array is uploaded to the
 * shader. The decal's bounds are recomputed from the tracked tiles only when an entry is added or
 * removed, so OverlayLocations and TileBufferData must change together.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo {
    public class ARegionOverlay : ADecalOverlay {
        
        /// <summary>
        /// Set by the first update that leaves a valid entry; from then on
        /// UpdateExpansionProgressForPlayer does nothing unless forced.
        /// </summary>
        private bool isDataApplied = false;

        APlayer Player;
        /// <summary>
        /// Invalid entries are removed in UpdateExpansionProgress, so the keys are exactly the
        /// tiles SetExtents measures.
        /// </summary>
        Dictionary<ALocation, ARegionOverlayLocation> OverlayLocations = new Dictionary<ALocation, ARegionOverlayLocation>();
        
        /// <summary>
        /// One cell per map tile, addressed as X * Height + Y; on a map 10 tiles high, tile (2, 3)
        /// is cell 23. Cells with no entry hold -1 in every field so the shader reads them as
        /// empty.
        /// </summary>
        private ARegionLocationData[] TileBufferData;


        public ARegionOverlay(GameObject objectPrefab, APlayer forPlayer) : base(objectPrefab) {
            Player = forPlayer;
            int locCnt = AMapController.Instance.Width * AMapController.Instance.Height;
            TileBufferData = new ARegionLocationData[locCnt];

            for (int i = 0; i < locCnt; i++) {
                TileBufferData[i].ExpansionProgress = -1.0f;
                TileBufferData[i].TotalExpansionCost = -1.0f;
                TileBufferData[i].TileDistanceToSettlement = -1;
            }
            CreateBufferData(locCnt, 12);

            // Fills the buffer and entries at once, so a new overlay already shows the player's
            // current cities.
            UpdateExpansionProgressForPlayer();
        }


        protected override void SetMaterialParameters() {
            float hexWidth, hexHeight;
            AMapController.Instance.GetHexDims(out hexWidth, out hexHeight);
            OverlayMaterial.SetVector("_HexDimensions", new Vector4(hexWidth, hexHeight, 0, 0));
            OverlayMaterial.SetVector("_MapTileDimensions", new Vector4(AMapController.Instance.Width, AMapController.Instance.Height));
        }

        /// <summary>
        /// Uploads the entire array on every call, even when only one cell changed.
        /// </summary>
        public override void SetBufferData() {
            Buffer.SetData(TileBufferData);
            OverlayMaterial.SetBuffer("_TileData", Buffer);
        }



        public override void SetActive(bool isActive) {
            base.SetActive(isActive);

            foreach (ARegionOverlayLocation overlay in OverlayLocations.Values) {
                overlay.SetActive(isActive);
            }
        }

        /// <summary>
        /// Sets the Min and Max Extents that encapsulate all the current overlay locations
        /// </summary>
        /// <returns>True if has any locations to figure the extents</returns>
        protected override bool SetExtents() {
            // Opposite infinities let the first location set both bounds; only x and z are
            // updated, so y keeps these infinite values.
            MinPosition = Vector3.positiveInfinity;
            MaxPosition = Vector3.negativeInfinity;

            bool isOverlayComplete = false;
            // The flag turns true as soon as one location exists, so with no locations this
            // returns false and callers leave size and position unchanged.
            foreach (ALocation overlayLoc in OverlayLocations.Keys) {
                UpdateMinAndMaxPositionsForLocation(overlayLoc);

                isOverlayComplete = true;
            }

            return isOverlayComplete;
        }

        /// <summary>
        /// Only widens the current bounds, using the x of hex vertices 5 and 2 and the z of
        /// vertices 3 and 0; SetExtents resets the bounds first so that they can shrink.
        /// </summary>
        public void UpdateMinAndMaxPositionsForLocation(ALocation loc) {

            Vector3 locPos = loc.transform.position;
            Vector3 top = AMapController.GetAdjustedHexVertex(locPos, 0);
            Vector3 r = AMapController.GetAdjustedHexVertex(locPos, 2);
            Vector3 bot = AMapController.GetAdjustedHexVertex(locPos, 3);
            Vector3 l = AMapController.GetAdjustedHexVertex(locPos, 5);

            if (l.x < MinPosition.x)
                MinPosition.x = l.x;
            if (r.x > MaxPosition.x)
                MaxPosition.x = r.x;
            if (bot.z < MinPosition.z)
                MinPosition.z = bot.z;
            if (top.z > MaxPosition.z)
                MaxPosition.z = top.z;
        }



        public void UpdateExpansionProgressForPlayer(bool isForceUpdate = false) {
            if (isDataApplied && !isForceUpdate) return;

            // A forced update rebuilds from scratch: every entry is removed and its cell reset to
            // -1 before the cities are walked again.
            if (isForceUpdate) {
                ClearOverlayLocations();
            }

            foreach (ACity city in Player.GetAllCities()) {
                if (city.IsOutpost()) continue;

                UpdateExpansionProgressForCity(city);
            }
        }

        /// <summary>
        /// Each entry's Destroy writes -1 into its cell and removes its arrows and cost label; the
        /// buffer is not uploaded here.
        /// </summary>
        private void ClearOverlayLocations() {

            foreach (ARegionOverlayLocation overlayLoc in OverlayLocations.Values) {
                ATileCoord tileCoord = overlayLoc.Location.TileCoord;
                int i = tileCoord.X * AMapController.Instance.Height + tileCoord.Y;
                overlayLoc.Destroy(ref TileBufferData[i]);
            }
            OverlayLocations.Clear();
        }

        public void UpdateExpansionProgressForCity(ACity forCity) {

            if (!forCity.GetIsExpansionAllowed()) {
                return;
            }

            AGameData cityGameData = forCity.GetComponent<AGameData>();
            foreach (ALocation borderLoc in forCity.GetAllBorderLocations()) {
                string expansionKey = ACity.GetExpansionProgressKey(borderLoc.TileCoord);
                // Progress is stored on the city under a per-tile key and defaults to 0 when the
                // tile has none yet.
                float progress = cityGameData.GetFloatValue(expansionKey, 0);
                float expansionCost = forCity.ComputeExpansionCost(borderLoc, Player.PlayerNum);

                UpdateExpansionProgress(forCity, borderLoc, progress, expansionCost);
            }
        }

        public void ClearLocationFromCities(ALocation loc) {
            if (!OverlayLocations.ContainsKey(loc)) return;

            // With -1 for both progress and cost, progress >= cost holds, so the entry resets,
            // reports itself invalid and is removed, clearing its cell.
            UpdateExpansionProgress(null, loc, -1, -1);
        }

        public void UpdateExpansionProgress(ACity forCity, ALocation loc, float progress, float expansionCost) {
            bool hasModifiedBounds = false;

            ARegionOverlayLocation overlayLoc;
            // A new entry means the tile set grew, so the bounds must be recomputed.
            if (!OverlayLocations.TryGetValue(loc, out overlayLoc)) {
                overlayLoc = new ARegionOverlayLocation(forCity, loc);
                OverlayLocations.Add(loc, overlayLoc);

                hasModifiedBounds = true;
            }

            ATileCoord tileCoord = loc.TileCoord;
            int i = tileCoord.X * AMapController.Instance.Height + tileCoord.Y;
            bool isValid = overlayLoc.UpdateLocationData(forCity, progress, expansionCost);

            // Also written for an invalid entry, whose reset values put -1 into the cell.
            overlayLoc.SetOverlayData(ref TileBufferData[i]);
            overlayLoc.SetActive(IsActive);


            if (!isValid) {
                OverlayLocations.Remove(loc);
                hasModifiedBounds = true;
            }

            // Size, position and every entry's game objects are refreshed only when the tile set
            // changed and at least one tile remains.
            if (hasModifiedBounds && SetExtents()) {
                SetSizeAndPosition();
                UpdateOverlayGameObjects(forCity);
            }

            SetBufferData();

            if (!isDataApplied & isValid) {
                isDataApplied = true;
            }
        }

        public void UpdateOverlayGameObjects(ACity forCity) {
            foreach (ARegionOverlayLocation overlayLoc in OverlayLocations.Values) {
                overlayLoc.UpdateOverlayGameObjects(forCity);
            }
        }
    }
}
