/*
 * Snaps a GameObject to the world surface. It sets the height either to the fixed water overlay
 * level or to the terrain height sampled at an offset point, and it can also tilt the object to
 * the terrain normal at its final position. Horizontal position is never changed; only the Y
 * component of PositionOffset is applied.
 */
using UnityEngine;

namespace ElveNo
{
    public class ATerrainAlignedMesh : MonoBehaviour
    {
        [HideInInspector] public bool IsDestroyed;
        public bool AlignRotation;
        public bool AlignToWater;
        public Vector3 PositionOffset = Vector3.zero;
        public Vector3 AlignmentPositionOffset = Vector3.zero;

        public void OnDestroy()
        {
            IsDestroyed = true;
        }

        public void AlignMeshToWorld(ATerrainType terrainType)
        {
            // Water alignment needs both the terrain type's water-overlay tag and this component's
            // AlignToWater flag.
            if (IsAlignedToWater(terrainType))
            {
                AlignHeightToWater();
            }
            else
            {
                AlignHeightToTerrain();
            }
        }

        /// <summary>
        /// The height is sampled at the position plus AlignmentPositionOffset, but the normal used
        /// for tilting is read at the final, snapped position.
        /// </summary>
        private void AlignHeightToTerrain()
        {
            Vector3 pos = gameObject.transform.position;
            Vector3 alignmentPosition = pos + AlignmentPositionOffset;
            float h = AMeshTerrain.Instance.GetHeightAt(alignmentPosition);
            pos.y = h;
            pos.y += PositionOffset.y;
            gameObject.transform.position = pos;
            AlignRotationToTerrain(pos);
        }

        public bool IsAlignedToWater(ATerrainType terrainType)
        {
            if (!terrainType.HasTag(ATerrainType.cTerrainTagUseWaterHexOverlay))
            {
                return false;
            }

            return AlignToWater;
        }

        private void AlignHeightToWater()
        {
            Vector3 pos = gameObject.transform.position;
            pos.y = ALocation.cWaterOverlayHeight;
            pos.y += PositionOffset.y;
            gameObject.transform.position = pos;
        }

        private void AlignRotationToTerrain(Vector3 position)
        {
            if (!AlignRotation)
            {
                return;
            }

            Vector3 n = AMeshTerrain.Instance.GetNormalAt(position);
            // The local rotation is reset first so repeated alignment does not stack tilts and
            // flat ground leaves none; the tilt is then applied in world space on top of the
            // parent's rotation.
            gameObject.transform.localRotation = Quaternion.identity;
            if (n != Vector3.up)
            {
                Quaternion oldRot = gameObject.transform.rotation;
                Quaternion localRot = Quaternion.FromToRotation(Vector3.up, n);
                gameObject.transform.rotation = localRot * oldRot;
            }
        }
    }
}
