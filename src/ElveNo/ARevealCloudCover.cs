using System.Collections.Generic;
using UnityEngine;

namespace ElveNo {
    //Changes the coverage values on the uv coordinates and the vert colors

    public class ARevealCloudCover : MonoBehaviour {
        private UnityEngine.Mesh CloudOverlayMesh;
        private MaterialPropertyBlock PropertyBlock;
        private MeshRenderer Overlay;

        //Player that the revealer is revealing a tile for
        private int PlayerToRevealFor = -1;

        private AEntityCharacter RevealingEntity;
        private ALocation Location;
        [HideInInspector]
        public UnityEngine.Vector3 DestinationPosition;
        private int TileRadius;
        [HideInInspector]
        public float InnerViewRadius;
        [HideInInspector]
        public float ViewRadius;

        private float RadiusError = 1.0f;
        private float TimeToFade = 0.325f;

        private float DeltaTime;
        private bool IsRevealing;
        public bool IsComplete;
        private bool IsPositionReached;



        public void Initialize(AEntityCharacter revealingEntity, ALocation location, ALocation fromLoc, ALocation toLoc, int playerToRevealFor, int tileRadius, 
                                                            List<ATileCoord> unrevealedCoords, List<ATileCoord> revealedCoords, List<ATileCoord> extraCoords) {
            // A pending reveal cannot be overridden by an unreveal. Any other combination
            // re-targets this component.
            bool isReveal = revealedCoords.Contains(location.TileCoord);

            if (IsRevealing && !isReveal) {
                return;
            }

            IsRevealing = isReveal;
            IsComplete = false;

            // Moves registration from the old entity to the new one, so that only one entity
            // tracks this tile.
            if (RevealingEntity != null) {
                RevealingEntity.RemoveRevealingTile(this);
            }
            RevealingEntity = revealingEntity;
            RevealingEntity.AddRevealingTile(this);

            Location = location;
            DestinationPosition = toLoc.transform.position;             //Destination
            PlayerToRevealFor = playerToRevealFor;

            TileRadius = tileRadius;
            InnerViewRadius = GetInnerViewRadius(tileRadius);
            ViewRadius = GetViewRadius(tileRadius);

            // The fade takes half the time a unit needs to move one hex.
            TimeToFade = (0.5f) * AEntityCharacter.OptionSecondsToMoveOneHex;
            DeltaTime = 0.0f;

            IsPositionReached = false;

            Overlay = GetComponent<MeshRenderer>();
            CloudOverlayMesh = GetComponent<MeshFilter>().mesh;
            Color[] centerColors;
            Vector2[] fullCoverages;
            Vector2[] partialCoverages;
            Vector2[] skirtCoverages;
            GetTargetHeights(unrevealedCoords, revealedCoords, out centerColors, out fullCoverages, out partialCoverages, out skirtCoverages);
            CloudOverlayMesh.uv2 = fullCoverages;          //Center fade and rev
            CloudOverlayMesh.uv3 = partialCoverages;       //Inner Edge rev and fade
            CloudOverlayMesh.uv4 = skirtCoverages;         //Outter region rev and fade
            CloudOverlayMesh.colors = centerColors;        //Full and Parital coverage

            PropertyBlock = new MaterialPropertyBlock();
            PropertyBlock.SetFloat("_IsUpdating", 1.0f);
        }

        public void GetTargetHeights(List<ATileCoord> unrevealedCoords, List<ATileCoord> revealedCoords,
                                            out Color[] centerColors, out Vector2[] fullCoverages, out Vector2[] partialCoverages, out Vector2[] skirtCoverages) {

            bool isLocRevealed = IsLocationRevealed(Location, revealedCoords);
            bool isLocVisible = IsLocationVisible(Location, unrevealedCoords, revealedCoords);
            if (Location.IsFakeRevealState()) {
                isLocRevealed = false;
                isLocVisible = false;
            }

            // These are the mesh's existing arrays. Only their .y values and the b/a colour
            // channels are changed, and the rest is kept.
            fullCoverages = CloudOverlayMesh.uv2;
            partialCoverages = CloudOverlayMesh.uv3;
            skirtCoverages = CloudOverlayMesh.uv4;
            centerColors = CloudOverlayMesh.colors;

            int vertOffset = 0;
            for (int vertIndex = 0; vertIndex < 7; vertIndex++) {
                //vertIndex = 0 is the center vertex on the hexagrams submesh
                //vertIndex 1-6 will be the vertex index on the submesh + vertOffset to account for orientation. (i.e. top vertex is index 7 when the submesh has the flat-side on top)
                ACloudRevealState targetVisibilities;
                if (vertIndex == 0) {
                    targetVisibilities = new ACloudRevealState(isLocRevealed, isLocVisible);
                }
                else {
                    targetVisibilities = GetCloudCoverageForOutterVertex(unrevealedCoords, revealedCoords, vertIndex, vertOffset, isLocRevealed, isLocVisible);
                }

                fullCoverages[vertIndex].y = targetVisibilities.FullCoverage;
                partialCoverages[vertIndex].y = targetVisibilities.PartialCoverage;
                skirtCoverages[vertIndex].y = targetVisibilities.SkirtCoverage;

                centerColors[vertIndex].b = targetVisibilities.CenterFullCoverage;
                centerColors[vertIndex].a = targetVisibilities.CenterPartialCoverage;

            }

        }

        private ACloudRevealState GetCloudCoverageForOutterVertex(List<ATileCoord> unrevealedCoords, List<ATileCoord> revealedCoords, int vertIndex, int vertOffset, bool isRev, bool isVis) {

            //Compute the hex adjacent indices for the current vertex submesh index
            int newIndex = (vertIndex - 1 + vertOffset) % 6;
            int newIndex2 = (newIndex + 5) % 6;

            ALocation adjLoc = Location.GetAdjacentLocation(newIndex);
            ALocation adjLoc2 = Location.GetAdjacentLocation(newIndex2);

            bool isAdjRevealed = false;
            bool isAdjVisible = false;
            bool isAdjRevealed2 = false;
            bool isAdjVisible2 = false;

            // The first and last rows are treated as map edges. There, a missing neighbour or one
            // in a fake reveal state is skipped and left as hidden.
            bool isAtTop = (Location.TileCoord.Y == 0 || Location.TileCoord.Y == AMapController.Instance.Height - 1);

            bool hasCorrectAdj1 = (adjLoc != null && !adjLoc.IsFakeRevealState());
            bool hasCorrectAdj2 = (adjLoc2 != null && !adjLoc2.IsFakeRevealState());

            if (hasCorrectAdj1 || !isAtTop) {
                isAdjRevealed = IsLocationRevealed(adjLoc, revealedCoords);
                isAdjVisible = IsLocationVisible(adjLoc, unrevealedCoords, revealedCoords);
            }

            if (hasCorrectAdj2 || !isAtTop) {
                isAdjRevealed2 = IsLocationRevealed(adjLoc2, revealedCoords);
                isAdjVisible2 = IsLocationVisible(adjLoc2, unrevealedCoords, revealedCoords);
            }

            return ALocation.GetCloudOverlayColor(isRev, isVis, isAdjRevealed, isAdjVisible, isAdjRevealed2, isAdjVisible2);
        }

        /// <summary>
        /// Check if this location should have it's cloudcoverage hidden.
        /// </summary>
        public bool IsLocationVisible(ALocation loc, List<ATileCoord> unrevealedCoords, List<ATileCoord> revealedCoords) {
            if (revealedCoords.Contains(loc.TileCoord)) return true;
            if (!unrevealedCoords.Contains(loc.TileCoord)) return loc.GetIsVisible(PlayerToRevealFor);
            
            int visibleCount = 0;
            if (loc.IsVisibleStorage.ContainsKey(PlayerToRevealFor)) {
                visibleCount = loc.IsVisibleStorage[PlayerToRevealFor];
            }
            // The tile's own count includes this move's pending visibility, so a count of 1 alone
            // does not make it visible.
            visibleCount--;     //Need to check for 1 rather than 0 due to a revealer checking if it's own month of its next move should be considered

            if (visibleCount >= 1) return true;
            return false;
        }

        /// <summary>    
        /// Check if this location should have it's cloudcoverage hidden.
        /// </summary>
        public bool IsLocationRevealed(ALocation loc, List<ATileCoord> revealedCoords) {
            if (revealedCoords.Contains(loc.TileCoord)) return true;

            return loc.GetIsRevealed(PlayerToRevealFor, false);
        }




        /// <summary>
        /// Sets the shader's "_IsUpdating" flag to 0 before the component is removed, then makes
        /// the tile redraw its overlay for the player currently shown.
        /// </summary>
        public void SafeDestroy() {
            IsComplete = true;
            PropertyBlock.SetFloat("_IsUpdating", 0.0f);
            Overlay.SetPropertyBlock(PropertyBlock);
            Destroy(this);
            Location.UpdateOverlay(AGame.Instance.GetVisualizedPlayerNum(), true);
        }


        /// <summary>
        /// Sets whether the final position has been achieved
        /// </summary>
        public void SetPositionReached(bool isPositionReached) {
            IsPositionReached = isPositionReached;
        }

        /// <summary>
        /// Returns wether the revealer has reached it's destination tile
        /// </summary>
        public bool IsDestinationReached() {
            if (IsPositionReached) {
                return true;
            }

            // This is an exact Vector3 comparison, so it relies on Unity's approximate equality.
            if (GetPositionToRevealFrom() == DestinationPosition) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// To be used for forcing the position to reveal from, returns either the revealer's position or forced position 
        /// </summary>
        public Vector3 GetPositionToRevealFrom() {
            if (IsPositionReached) {
                return DestinationPosition;
            }

            return RevealingEntity.transform.position;
        }

        /// <summary>
        /// Returns whether the player to vis changed after this revealer was created
        /// </summary>
        public bool DidPlayerChange() {
            if (AGame.Instance.GetVisualizedPlayerNum() != PlayerToRevealFor) return true;

            return false;
        }



        /// <summary>
        /// Destroys any objects after enough time has passed for their fade effect to have completed
        /// </summary>
        private bool CheckEndFade() {
            DeltaTime += Time.deltaTime;

            if (DeltaTime > TimeToFade) {
                SafeDestroy();
                return true;
            }

            return false;
        }

        private void Update() {
            ALogger.LogSpamStatus("UPDATE BEGIN ARevealCloudCover");

            // Stops at once if the entity is gone or the player being shown has changed, because
            // the reveal values belong to another player.
            if (RevealingEntity == null || DidPlayerChange()) {
                SafeDestroy();
                ALogger.LogSpamStatus("UPDATE END A ARevealCloudCover");
                return;
            }

            UpdateTransitionValues();

            PropertyBlock.SetVector("_UnitPos", GetPositionToRevealFrom());
            PropertyBlock.SetFloat("_RevealRadiusOuter", ViewRadius);
            PropertyBlock.SetFloat("_RevealRadiusInner", InnerViewRadius);
            PropertyBlock.SetFloat("_RevealFade", DeltaTime / TimeToFade);
            Overlay.SetPropertyBlock(PropertyBlock);

            ALogger.LogSpamStatus("UPDATE END B ARevealCloudCover");
        }

        private void UpdateTransitionValues() {
            //check if destination reached, then fade is complete.
            if (IsDestinationReached()) {
                SetPositionReached(true);
                CheckEndFade();
                return;
            }

        }

        /// <summary>
        /// Lerps the revealer ranges to differing values for when a revealer begins to move in or away.
        /// </summary>
        public void UpdateRevealRadius(float moveDirAlignment) {

            // Only lerps after arrival, while DeltaTime / TimeToFade goes from 0 to 1.
            if (!IsPositionReached) return;

            if (moveDirAlignment >= 0) {
                //Reveal
                InnerViewRadius = Mathf.Lerp(GetInnerViewRadius(TileRadius), ViewRadius, DeltaTime / TimeToFade);
            }
            else {
                //Unreveal
                ViewRadius = Mathf.Lerp(GetViewRadius(TileRadius), InnerViewRadius, DeltaTime / TimeToFade);
            }
        }



        /// <summary>
        /// Returns the distance out to the outer vertex where the location edges are at max(revealed/unrevealed).
        /// </summary>
        public float GetViewRadius(int tileRadius) {
            float radius = AMapController.Instance.GetHexVertexRadius();
            float hexDiameter = radius * 2.0f;
            // Reaches the far vertex of the ring tileRadius tiles away, plus a 1.0 margin. For
            // example, with a vertex radius of 1 and tileRadius 2, that is 1 + 4 + 1 = 6.
            return radius + tileRadius * hexDiameter + RadiusError;
        }

        /// <summary>
        /// Returns the distance out to the inner vertex where the location edge is at revealed values after a full move in.
        /// </summary>
        public float GetInnerViewRadius(int tileRadius) {
            // A radius of 0 gives no inner ring, so the whole view band runs from the centre out.
            if (tileRadius <= 0) return 0;

            return GetViewRadius(tileRadius - 1);
        }



        /// <summary>
        /// For compute reveal effect, returns value based off which radius the revealed entity is at ranging frmo 0 - 1.
        /// 
        /// fullCoverageVal will be; positive - entity moving in	a position 0 or 1 belonging to the outer radius on the triangle being considered
        ///                          0        - stationary  		only 1 when the entity has completed the move
        ///                          negative - entity moving out	a position 0 or 1 belonging to the outer radius on the triangle being considered
        /// </summary>
        public void GetRevealValue(float distanceToRevealer, float moveDirAlignment, out float fullCoverageVal, out float partialCoverageVal) {
            // Distances inside InnerViewRadius map to 0 and distances beyond ViewRadius map to 1,
            // with a linear ramp in between.
            float val = AMath.RangeMap(InnerViewRadius, ViewRadius, 0.0f, 1.0f, distanceToRevealer);
            val = Mathf.Clamp(val, 0.0f, 1.0f);
            fullCoverageVal = val;
            partialCoverageVal = val;

            if (moveDirAlignment <= 0) {
                fullCoverageVal = 0.0f;
            }
        }

        /// <summary>
        /// For compute unreveal effect, returns value based off which radius the revealed entity is at ranging frmo 0 - 1.
        /// 
        /// fullCoverageVal will be; positive - entity moving in	a position 0 or 1 belonging to the outer radius on the triangle being considered
        ///                          0        - stationary  		only 1 when the entity has completed the move
        ///                          negative - entity moving out	a position 0 or 1 belonging to the outer radius on the triangle being considered
        /// </summary>
        public void GetUnrevealValue(float distanceToRevealer, float moveDirAlignment, out float fullCoverageVal, out float partialCoverageVal) {
            float val = AMath.RangeMap(InnerViewRadius, ViewRadius, 0.0f, 1.0f, distanceToRevealer);
            val = Mathf.Clamp(val, 0.0f, 1.0f);

            if (moveDirAlignment >= 0) {
                fullCoverageVal = 0.0f;
                partialCoverageVal = 0.0f;
            }
            else {
                fullCoverageVal = val;
                partialCoverageVal = val;
            }
        }




    }
}
