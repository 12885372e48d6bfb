using System.Collections.Generic;
using UnityEngine;

namespace ElveNo {
    /// <summary>
    /// Manipulates AMeshTransitionData to do things for making terrain transition between location types
    /// </summary>
    public class ATerrainTransition {

        // Serialized terrain representations
        [System.Xml.Serialization.XmlArrayItem(ElementName = "Destination")]
        public List<string> DestinationTerrains;
        /// <summary>
        /// Invert which terrain system this transition starts on vs ends on.
        /// Air>Land is not the same as Land>Air
        /// </summary>
        public bool InvertTransition;

        /// <summary>
        /// Non-Serialized: Whether this is a representation of a transition that went through InvertInit
        /// </summary>
        bool IsInvertedTransition;

        //extend the transition outwards/inwards to meet the minimum terrain height of the adjacent terrain
        public bool ExtendTransition;

        //The min height difference between two terrains required for a transition between the two
        //Note that this concerns the total weighting value
        public float MinHeight = 0f;
        //Max extension distance, in world units
        public float ExtensionLength = 0f;

        /// <summary>
        /// Flags that pick which kinds of blending this transition applies: mesh swaps, height
        /// blending and texture blending.
        /// </summary>
        public bool TransitionMesh;
        public bool TransitionHeights = true;
        public bool TransitionTextures = true;

        /// <summary>
        /// Fraction along the navigation path for the transition
        /// Closest to source terrain = 0.0
        /// </summary>
        public float TransitionFrac = 0.5f;

        /// <summary>
        /// Empty until set; the copy constructor only computes AllowOverflow when the destination
        /// is non-empty.
        /// </summary>
        public string SourceTerrain = "";
        string DestinationTerrain = "";

        /// <summary>
        /// Texture variations are picked by index wrapped modulo the count, so this list must not
        /// be empty when strengths are read.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem(ElementName = "Variation")]
        public List<ATerrainVariation> Variations = new List<ATerrainVariation>();

        [System.Xml.Serialization.XmlArrayItem(ElementName = "MeshVariation")]
        public List<AMeshTransitionVariation> MeshVariations = new List<AMeshTransitionVariation>();

        //Related to the above, the max height difference between two terrains required for a transition 
        public float MaxHeight = 1f;

        /// <summary>
        /// World unit distance that the transition will extend over both source and destination terrain.
        /// </summary>
        public float TransitionLength = 3f;

        /// <summary>
        /// AllowOverflow is derived from these and the inverted flag; only a non-inverted
        /// transition that overflows toward its source allows overflow.
        /// </summary>
        public bool TransitionDoesOverflow = false;
        public bool OverflowToSource = false;
        public bool AllowOverflow = false;

        #region Construct
        /// <summary>
        /// Parameterless constructor kept for XML serialization.
        /// </summary>
        public ATerrainTransition() { }

        /// <summary>
        /// Clone settings from a definition
        /// </summary>
        /// <param name="copyFrom"></param>
        /// <param name="destinationTerrain"></param>
        /// <param name="invertValues">Create the transition for the reverse situation</param>
        public ATerrainTransition(ATerrainTransition copyFrom, string destinationTerrain, bool invertValues = false) : this(copyFrom, invertValues) {
            // The destination is set after the base copy, so AllowOverflow is recomputed here even
            // when the copied destination was empty.
            SetDestinationTerrain(destinationTerrain);
            AllowOverflow = DoesAllowOverflow();
        }

        /// <summary>
        /// The inverted copy swaps source and destination and mirrors the fraction and overflow
        /// direction; every other setting is copied unchanged.
        /// </summary>
        public ATerrainTransition(ATerrainTransition copyFrom, bool invertValues = false) {
            if (invertValues) {
                InvertInit(copyFrom);
            }
            else {
                CopyInit(copyFrom);
            }

            //Copy across all variation weights and also mesh variations
            Variations = new List<ATerrainVariation>(copyFrom.Variations);
            MeshVariations = new List<AMeshTransitionVariation>(copyFrom.MeshVariations);

            ExtendTransition = copyFrom.ExtendTransition;
            MinHeight = copyFrom.MinHeight;
            MaxHeight = copyFrom.MaxHeight;
            ExtensionLength = copyFrom.ExtensionLength;

            TransitionLength = copyFrom.TransitionLength;
            InvertTransition = copyFrom.InvertTransition;
            TransitionHeights = copyFrom.TransitionHeights;
            TransitionTextures = copyFrom.TransitionTextures;
            TransitionMesh = copyFrom.TransitionMesh;

            TransitionDoesOverflow = copyFrom.TransitionDoesOverflow;
            // Skipped while no destination is set, because overflow only has meaning once both
            // ends are known.
            if (DestinationTerrain != "") {
                AllowOverflow = DoesAllowOverflow();
            }
        }

        void CopyInit(ATerrainTransition copyFrom) {
            SourceTerrain = copyFrom.SourceTerrain;
            DestinationTerrain = copyFrom.DestinationTerrain;
            IsInvertedTransition = false;

            TransitionFrac = copyFrom.TransitionFrac;
            OverflowToSource = copyFrom.OverflowToSource;
        }

        void InvertInit(ATerrainTransition copyFrom) {
            SourceTerrain = copyFrom.DestinationTerrain;
            DestinationTerrain = copyFrom.SourceTerrain;
            // Mirrors the split point so the same physical boundary is kept, e.g. a fraction of
            // 0.3 becomes 0.7 when seen from the other side.
            TransitionFrac = 1f - copyFrom.TransitionFrac;  //Invert the dist traveled to the intersection, but keep the axis the same for transitioning both mesh objects and textures
            IsInvertedTransition = true;
            // The overflow direction flips so it still points at the same physical terrain after
            // source and destination swap.
            OverflowToSource = !copyFrom.OverflowToSource;  //Invert the overflow direction for this new transition, copy all other data the same
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Inverted copies never allow overflow, so an overflowing edge is applied from one side
        /// only.
        /// </summary>
        bool DoesAllowOverflow() {
            if ((IsInverted() == false) && TransitionDoesOverflow && OverflowToSource) {
                return true;
            }
            return false;
        }

        public void SetDestinationTerrain(string terrainType) {
            DestinationTerrain = terrainType;
        }

        public string GetDestinationTerrain() {
            return DestinationTerrain;
        }

        /// <summary>
        /// Makes sure the layers for this transition texture variation are set up for the input biome
        /// </summary>
        /// <param name="forBiome"></param>
        public void SetCurrentBiome(ABiomeData forBiome) {
            for (int i = 0; i < Variations.Count; i++) {
                Variations[i].SetupLayers(forBiome, "Transition");
            }
        }

        /// <summary>
        /// Return if this transition uses a texture layer
        /// </summary>
        /// <param name="layerIndex">index for the layer</param>
        /// <param name="variationIndex">index for the variation</param>
        public bool UsesLayer(int layerIndex, int variationIndex) {
            return Variations[variationIndex].UsesLayer(layerIndex);
        }

        public void NormalizeVariationWeights() {
            for (int i = 0; i < Variations.Count; i++) {
                Variations[i].NormalizeLayerWeights();
            }
        }

        /// <summary>
        /// Total transition distance between two terrain types - the sum of extension lengths from both terrain types
        /// </summary>
        /// <returns><see cref="TransitionLength"/></returns>
        public float GetTransitionLength() {
            return TransitionLength;
        }

        public float GetTransitionLengthOnHex() {
            // The share of the transition on this hex, e.g. a length of 3 with a fraction of 0.5
            // gives 1.5 units.
            return GetTransitionLength() * TransitionFrac;
        }

        public float GetTransitionLengthOnOtherHex() {
            return GetTransitionLength() * (1f - TransitionFrac);
        }

        /// <summary>
        /// Take in the dist inside a hex that is being corrected for transitioning.
        /// Since we calculate with min distance value at the minimum number of steps for a location, the input dist may not consider the correct amount of repeated extension looping.
        /// 
        /// This converts from min distance into a linear value on the amount of hex to transition on without making fractions something like ((transition length * 2) * 0.3333) for 3 transition steps.
        /// Instead, it is the quantity (transition length) * 0.3333
        /// Then it makes sure the distance is normalized relative to the global maximum
        /// </summary>
        /// <param name="distToEdge">The distance to door to normalize into correct transition range.  May not normalize to the min possible extended distance.</param>
        /// <returns></returns>
        public float GetDistanceOnTransition(float distToEdge) {
            // An inverted transition measures from the other hex's share, since its fraction was
            // mirrored.
            float normalizeToDist = 0;
            if (IsInverted()) {
                normalizeToDist = GetTransitionLengthOnOtherHex();
            }
            else {
                normalizeToDist = GetTransitionLengthOnHex();
            }
            // The result falls as distToEdge grows and goes negative beyond the transition span,
            // e.g. a span of 1.5 with a distance of 2 gives -0.5.
            return normalizeToDist - distToEdge; //Convert from distance to door to be relative to transition length.
        }

        public string GetMeshTransitionID() {
            // Only the first mesh variation identifies the mesh transition; null when none exist.
            if ((MeshVariations != null) && (MeshVariations.Count > 0)) {
                return MeshVariations[0].MeshTransitionID;
            }
            return null;
        }

        public bool AreMeshTransitionsEqual(ATerrainTransition toCompare) {
            if (toCompare == null) {
                return false;
            }
            if (this == toCompare) {
                return true;
            }
            string thisMeshID = GetMeshTransitionID();
            // A missing or empty ID never counts as equal, even when both sides lack one, unless
            // both are the same object.
            if (string.IsNullOrEmpty(thisMeshID)) {
                return false;
            }
            string compareID = toCompare.GetMeshTransitionID();
            if (string.IsNullOrEmpty(compareID)) {
                return false;
            }
            return (compareID == thisMeshID);
        }

        public bool IsInverted() {
            return IsInvertedTransition;
        }

        /// <summary>
        /// Get the cloud level base height that terrain should align to for a transition between the two terrain types
        /// </summary>
        /// <returns>World space height for the cloud level</returns>
        public float GetTransitionHeight() {

            // Both terrain names must resolve through the map controller; the higher flat height
            // wins.
            ATerrainType a = AMapController.Instance.GetTerrain(SourceTerrain);
            ATerrainType b = AMapController.Instance.GetTerrain(DestinationTerrain);

            float hA = a.FlatHeight;
            float hB = b.FlatHeight;
            return hA > hB ? hA : hB;
        }
        #endregion

        #region Main

        /// <summary>
        /// Return the strength of a transition for a distance from the center of this edge
        /// </summary>
        /// <param name="dist">Distance in world unit from the center of the edge</param>
        /// <param name="linearFrac">Fraction along the edge connection position (direct triangle function "x" value)</param>
        /// <returns></returns>
        public float GetStrength(float dist, float linearFrac, ALocation useLoc, int edge, ATerrainTransition terrainTransition) {
            //There has to be a useLoc
            if (useLoc == null) {
                // Without a location there is no cached edge data, so the strength is zero.
                return 0;
            }

            //Since there was a useLoc, the cache value for this edge should exist.
            AEdgeTransition cacheVal = useLoc.GetOrCreateCachedEdgeTransitionValues(edge, true);
            if (!cacheVal.IsWeightedEdge) {
                return 0;
            }
            // The strength is the horizontal distance between the two cached edge positions at
            // this fraction; height is ignored.
            Vector3 start = cacheVal.GetPositionAtLinearFraction(linearFrac, true);
            Vector3 end = cacheVal.GetPositionAtLinearFraction(linearFrac, false);
            start.y = 0;
            end.y = 0;
            return (start - end).magnitude;
        }

        public float GetTransitionExtendedWeight(int terrainLayerIndex, int variationIndex, ALocation adjLoc, Vector3 worldPosition) {
            
            float weight = GetStrengthByTextureLayer(terrainLayerIndex, variationIndex);
            // Without extension the weight is the plain variation weight.
            if (!ExtendTransition) {
                return weight;
            }

            string terrainTypeName = SourceTerrain;
            // A non-inverted transition compares against the destination terrain and its variation
            // on the adjacent location; an inverted one compares against the source terrain with
            // the given index.
            if (this.IsInverted() == false) {
                terrainTypeName = GetDestinationTerrain();
                variationIndex = adjLoc.TerrainVariation;
            }

            //Get the terrain type to compare this weight against
            ATerrainType adjType = AMapController.Instance.GetTerrain(terrainTypeName);
            float adjWeight = adjType.GetLayerWeight(terrainLayerIndex, variationIndex);

            //Get the lerp value to compare against between min/max heights
            float height = worldPosition.y / AMeshTerrain.Instance.TerrainHeight;

            // Clamped so that heights outside the MinHeight to MaxHeight range keep the weight at
            // one end, e.g. a height of 0.25 with a range of 0 to 0.5 blends halfway.
            float noramlized = Mathf.Clamp01(AMath.RangeMap(MinHeight, MaxHeight, 0, 1f, height));

            return Mathf.Lerp(weight, adjWeight, noramlized);
        }

        bool DoesAdjacentLocationShareTerrainType(ALocation useLoc, int checkEdge) {
            ALocation adjLoc = useLoc.GetAdjacentLocation(checkEdge);
            // A missing neighbour counts as a different terrain.
            if (adjLoc == null) {
                return false;
            }
            if (adjLoc.TerrainType != useLoc.TerrainType) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Count how many straighten neighbors a location has
        /// </summary>
        /// <param name="useLoc"></param>
        /// <returns></returns>
        int CountPossibleEdgeStraightening(ALocation useLoc) {
            int numStraighteningEdges = 0;
            // Six neighbours, one per hex edge.
            for (int i = 0; i < 6; ++i) {
                if (!DoesAdjacentLocationShareTerrainType(useLoc, i)) {
                    //No adjacent location, so this is a potential straighten edge.
                    numStraighteningEdges++;
                }
            }
            return numStraighteningEdges;
        }

        public float GetStrengthByTextureLayer(int terrainLayer, int variationIndex) {
            // The variation index wraps, so any non-negative index maps onto an existing
            // variation.
            int variationWrapped = variationIndex % Variations.Count;
            return Variations[variationWrapped].GetStrengthByTextureLayer(terrainLayer);
        }

        #endregion
    }
}
