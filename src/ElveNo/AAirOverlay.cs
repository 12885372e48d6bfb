using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Decal overlay that draws the air-combat tile states from a per-tile shader buffer.
    /// </summary>
    public class AAirOverlay : ADecalOverlay
    {
        // CONSTRUCTOR
        public AAirOverlay(GameObject objectPrefab, int count, int stride)
            : base(objectPrefab, count, stride)
        {
        }

        // FUNCTIONS
        protected override bool SetExtents()
        {
            // The spatial partitioning hex tiles are the correct size.
            // For our purposes, we just need to ensure we are the first
            // renderered, so any subsequent overlays must render over us.
            return true;
		}
		
		/// <summary>
		/// The shader needs the hex size and the map width and height in tiles to locate each
		/// tile's entry in _TileData.
		/// </summary>
		protected override void SetMaterialParameters()
		{
            float hexWidth, hexLength;
            AMapController.Instance.GetHexDims(out hexWidth, out hexLength);
            List<Color> airOverlayColors = AAirCombatOverlay.Instance.GetAirOverlayColors();

            OverlayMaterial.SetVector("_HexDimensions", new Vector4(hexWidth, hexLength, 0, 0));
            OverlayMaterial.SetVector("_MapTileDimensions", new Vector4(AMapController.Instance.Width, AMapController.Instance.Height, 0, 0));
            OverlayMaterial.SetColorArray("_OverlayColors", airOverlayColors);
        }

        /// <summary>
        /// The tile data must fit the count and stride passed to the constructor, which set the
        /// buffer's size and layout.
        /// </summary>
        public override void SetBufferData()
        {
            Buffer.SetData(AAirCombatOverlay.Instance.GetOverlayTileData());
            OverlayMaterial.SetBuffer("_TileData", Buffer);
        }

        /// <summary>
        /// The bounds come from UpdateMinAndMaxPositions accumulated over the overlay tiles.
        /// </summary>
        public void SetMinAndMaxPositions(Vector3 minPos, Vector3 maxPos)
        {
            MinPosition = minPos;
            MaxPosition = maxPos;
		}
	}
}
