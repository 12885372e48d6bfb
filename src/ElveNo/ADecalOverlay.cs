/*
 * Abstract base for an overlay drawn by instantiating a prefab and giving it a private copy of its
 * material. Subclasses supply the bounds through SetExtents and the shader values through
 * SetMaterialParameters, and may fill a compute buffer through SetBufferData. The constructor
 * builds the object and material and leaves them hidden; each time the overlay is shown, the box
 * is sized from MinPosition and MaxPosition. Public methods return early when construction failed.
 */
using UnityEngine;

namespace ElveNo
{
    public abstract class ADecalOverlay
    {
        protected Vector3 MinPosition = Vector3.zero;
        protected Vector3 MaxPosition = Vector3.one;

        /// <summary>
        /// Returns false when there are no bounds to show, which makes SetActive keep the overlay
        /// hidden.
        /// </summary>
        protected abstract bool SetExtents();
        protected abstract void SetMaterialParameters();

        bool IsInstantiated = false, IsBufferCreated = false;

        protected Material OverlayMaterial;
        protected GameObject OverlayObject;
        protected bool IsActive = false;

        protected ComputeBuffer Buffer;

        public ADecalOverlay(GameObject objectPrefab)
        {
            // If instantiation fails nothing is built; if the material step fails the new object
            // is destroyed. In both cases IsInstantiated stays false.
            if (!CreateOverlayObject(objectPrefab))
            {
                return;
            }
            else if (!CreateOverlayMaterial())
            {
                Object.Destroy(OverlayObject);
                return;
            }

            IsInstantiated = true;

            // These overrides run before the subclass constructor body, so they see only the
            // subclass's field initializers.
            SetMaterialParameters();
            SetActive(false);
        }

        public ADecalOverlay(GameObject objectPrefab, int count, int stride) : this(objectPrefab)
        {
            CreateBufferData(count, stride);
        }

        /// <summary>
        /// True only when both the object and the buffer exist, so an overlay made with the
        /// one-argument constructor reports false.
        /// </summary>
        public virtual bool IsCreated() { return IsInstantiated && IsBufferCreated; }        

        public void DestroyBuffer()
        {
            if (Buffer != null)
            {
                Buffer.Release();
            }

            // Can be called when no buffer exists; the state ends up the same.
            Buffer = null;
            IsBufferCreated = false;
        }

        public void ToggleIsActive()
        {
            if (!IsInstantiated)
            {
                return;
            }

            // Flips the object's actual active state rather than the IsActive field.
            bool toggle = OverlayObject.activeSelf;
            SetActive(!toggle);
        }

        public virtual void SetActive(bool isActive)
        {
            if (!IsInstantiated)
            {
                return;
            }

            IsActive = isActive;

            // The overlay is shown only when asked to and SetExtents finds bounds. In every other
            // case the object is hidden and IsActive is reset to false.
            if (isActive && SetExtents())
            {
                OverlayObject.SetActive(isActive);

                SetSizeAndPosition();
            }
            else
            {
                OverlayObject.SetActive(false);
                IsActive = false;
            }
        }

        public void SetSizeAndPosition()
        {
            if (!IsInstantiated)
            {
                return;
            }

            // The vertical extent is fixed: it starts at the water overlay height and spans 20
            // units, whatever SetExtents wrote to y.
            MinPosition.y = ALocation.cWaterOverlayHeight;
            MaxPosition.y = MinPosition.y + 20;

            // Example: Min (0,h,0) and Max (10,h+20,4) give a position of (5,h+10,2) and a scale
            // of (10,20,4), the centre and size of the box.
            Vector3 position = MinPosition + (MaxPosition - MinPosition) * 0.5f;
            Vector3 size = MaxPosition - MinPosition;

            OverlayObject.transform.position = position;
            OverlayObject.transform.localScale = size;
        }

        bool CreateOverlayObject(GameObject objectPrefab)
        {
            if (objectPrefab == null)
            {
                ALogger.LogWarningFormat("Object Prefab on Decal Overlay was null");
                return false;
            }

            OverlayObject = Object.Instantiate(objectPrefab);
            if (OverlayObject == null)
            {
                ALogger.LogWarningFormat("Failed to Instantiate DecalOverlay");
                return false;
            }

            return true;
        }

        bool CreateOverlayMaterial()
        {
            MeshRenderer meshRenderer = OverlayObject.GetComponent<MeshRenderer>();
            if (meshRenderer == null)
            {
                ALogger.LogWarningFormat("Failed to find a mesh renderer on {0}. Destroying Object", OverlayObject.name);
                return false;
            }

            Material oldMaterial = meshRenderer.sharedMaterial;
            if (oldMaterial == null)
            {
                ALogger.LogWarningFormat("Failed to find a material on {0}. Destroying Object", OverlayObject.name);
                return false;
            }

            // The copy lets SetMaterialParameters change this overlay without touching the
            // material asset or other objects that share it.
            OverlayMaterial = new Material(oldMaterial);

            meshRenderer.sharedMaterial = OverlayMaterial;

            return true;
        }

        protected void CreateBufferData(int count, int stride)
        {
            // A non-positive size drops any existing buffer and leaves IsBufferCreated false.
            if (count <= 0 || stride <= 0)
            {
                ALogger.LogWarning(string.Format("Unexpected count {0} or stride {1}", count, stride));
                DestroyBuffer();
                return;
            }

            if (Buffer != null)
            {
                // A buffer of a different shape is released before the new one is made.
                if (Buffer.count != count || Buffer.stride != stride)
                {
                    DestroyBuffer();
                }
            }

            Buffer = new ComputeBuffer(count, stride);
            IsBufferCreated = true;
        }

        public abstract void SetBufferData();
    }
}
