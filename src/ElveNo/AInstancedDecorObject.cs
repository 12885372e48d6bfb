/*
 * Draws many copies of decor meshes with GPU instancing. Each AInstancedMesh pairs an
 * AInstancedBatchSettings (mesh, material, property block, layer, shadow and light probe options)
 * with a list of world matrices. AInstancedMeshManager merges entries whose settings match and can
 * snap them to terrain or remove them by zone or collider. AInstancedMeshBatchManager then groups
 * them per settings object into collectors that split the matrices into arrays of at most 511,
 * issuing one DrawMeshInstanced call per array. Property blocks come from
 * AInstancedMeshPropertyBlock components built from NamedMaterialProperty entries.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace ElveNo
{
    public class AInstancedDecorObject : MonoBehaviour
    {
        // A list of submeshes that have build in AInstancedMeshPropertyBlocks
        [SerializeField]
        public List<AInstancedMesh> MeshesToInstance = new List<AInstancedMesh>();
    }

    // Each AInstancedMesh is a mesh that will be drawn with its own properties
    [System.Serializable]
    public class AInstancedMesh
    {
        // Contains all material information needed to create a batch
        [SerializeField]
        public AInstancedBatchSettings BatchSettings;

        // All transforms of the matched mesh/material combo
        [SerializeField]
        public List<Matrix4x4> Matrices = new List<Matrix4x4>();

        /// <summary>
        /// Shares the source's settings object rather than copying it, and rebuilds that object's
        /// property block from its Properties component; only the matrix list is new.
        /// </summary>
        public AInstancedMesh(AInstancedMesh copyFrom)
        {
            BatchSettings = copyFrom.BatchSettings;
            BatchSettings.UpdateMaterialPropertyBlock();

            Matrices = new List<Matrix4x4>(copyFrom.Matrices.Count);
            AddMatrices(copyFrom.Matrices);
        }

        /// <summary>
        /// Like the copy above, but each matrix is composed with parentTransform to place
        /// local-space instances under that parent.
        /// </summary>
        public AInstancedMesh(AInstancedMesh copyFrom, Matrix4x4 parentTransform)
        {
            BatchSettings = copyFrom.BatchSettings;
            BatchSettings.UpdateMaterialPropertyBlock();

            Matrices = new List<Matrix4x4>(copyFrom.Matrices.Count);
            AddMatrices(copyFrom.Matrices, parentTransform);
        }

        /// <summary>
        /// Starts an entry for one renderer, with settings read from it and a single matrix.
        /// </summary>
        public AInstancedMesh(Mesh mesh, MeshRenderer meshRenderer, Matrix4x4 localToWorld)
        {
            BatchSettings = new AInstancedBatchSettings(mesh, meshRenderer);

            Matrices = new List<Matrix4x4>();
            AddMatrix(localToWorld);
        }

        public void AddMatrix(Matrix4x4 matrix)
        {
            Matrices.Add(matrix);
        }

        public void AddMatrices(List<Matrix4x4> matricesToAdd)
        {
            if (matricesToAdd.Count == 0)
            {
                return;
            }

            Matrices.AddRange(matricesToAdd);
        }

        public void AddMatrices(List<Matrix4x4> matricesToAdd, Matrix4x4 parentTransform)
        {
            foreach (Matrix4x4 matrix in matricesToAdd)
            {                
                // parentTransform * matrix applies the instance's own transform first and the
                // parent's second.
                AddMatrix(parentTransform * matrix);
            }
        }

        public bool Equals(Mesh mesh, MeshRenderer meshRenderer)
        {
            return BatchSettings.Equals(mesh, meshRenderer);
        }

        public bool Equals(AInstancedMesh instancedMesh)
        {
            return BatchSettings.Equals(instancedMesh.BatchSettings);
        }
    }

    // All meshes will be drawn from the same draw call if all these settings match
    [System.Serializable]
    public class AInstancedBatchSettings
    {
        /// <summary>
        /// Null when there is no Properties component or it has no entries; instances then draw
        /// with the material alone.
        /// </summary>
        public MaterialPropertyBlock MatPropBlock;

        [SerializeField]
        public Mesh MeshToInstance;

        [SerializeField]
        public Material MeshMaterial;

        [SerializeField]
        public AInstancedMeshPropertyBlock Properties;

        [SerializeField]
        public int Layer;

        [SerializeField]
        public bool ReceiveShadows = true;

        [SerializeField]
        public ShadowCastingMode ShadowCasting = ShadowCastingMode.On;

        [SerializeField]
        public LightProbeUsage LightProbUsage = LightProbeUsage.BlendProbes;

        [SerializeField]
        public LightProbeProxyVolume LightProbeVolume = null;

        /// <summary>
        /// Copies the renderer's shared material, layer, shadow and light-probe settings, and picks
        /// up an AInstancedMeshPropertyBlock on the renderer's object if one is present.
        /// </summary>
        public AInstancedBatchSettings(Mesh mesh, MeshRenderer meshRenderer)
        {
            MeshToInstance = mesh;
            MeshMaterial = meshRenderer.sharedMaterial;
            if (meshRenderer.TryGetComponent(out AInstancedMeshPropertyBlock properties))
            {
                Properties = properties;
                Properties.GetMaterialPropertyBlock(ref MatPropBlock);
            }
            Layer = meshRenderer.gameObject.layer;
            ReceiveShadows = meshRenderer.receiveShadows;
            ShadowCasting = meshRenderer.shadowCastingMode;
            LightProbUsage = meshRenderer.lightProbeUsage;
            if (meshRenderer.lightProbeProxyVolumeOverride != null)
            {
                // The override is a GameObject, so the proxy volume component is fetched from it.
                LightProbeVolume = meshRenderer.lightProbeProxyVolumeOverride.GetComponent<LightProbeProxyVolume>();
            }
        }

        public bool Equals(Mesh mesh, MeshRenderer meshRenderer)
        {
            Material otherMaterial = meshRenderer.sharedMaterial;
            
            // The mesh and the material must be the same objects.
            if (!MeshToInstance.Equals(mesh) || !MeshMaterial.Equals(otherMaterial))
            {
                return false;
            }

            // A renderer carrying a property block can match only settings that have a Properties
            // component.
            if (meshRenderer.HasPropertyBlock())
            {
                if (Properties == null)
                {
                    return false;
                }

                MaterialPropertyBlock matBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(matBlock);
                if (!Properties.Equals(matBlock))
                {
                    return false;
                }
            }            

            return true;
        }

        /// <summary>
        /// Matches when the mesh, the material and the Properties component are all the same
        /// objects. Two settings with no Properties component match on mesh and material alone.
        /// </summary>
        public bool Equals(AInstancedBatchSettings batchSettings)
        {
            bool toReturn = true;
            Material otherMaterial = batchSettings.MeshMaterial;

            if (!MeshToInstance.Equals(batchSettings.MeshToInstance) || !MeshMaterial.Equals(otherMaterial))
            {
                toReturn = false;
            }

            if (Properties != batchSettings.Properties)
            {
                toReturn = false;
            }
            return toReturn;
        }

        /// <summary>
        /// Keeps MatPropBlock in step with Properties; without a component the block is cleared to
        /// null.
        /// </summary>
        public void UpdateMaterialPropertyBlock()
        {
            // If we want to have more than materialPropertyBlock assets use seperate batches
            if (Properties == null)
            {
                MatPropBlock = null;
                return;
            }

            Properties.GetMaterialPropertyBlock(ref MatPropBlock);
        }
    }

    /// <summary>
    /// One fixed array of BatchMaxSize matrices plus a fill count, drawn in a single instanced
    /// call.
    /// </summary>
    public class AInstanceMeshBatch
    {
        int Count = 0;
        Matrix4x4[] Matrices;

        public AInstanceMeshBatch(List<Matrix4x4> matrices, int startIndex = 0, int count = -1)
        {
            int batchMaxSize = AInstancedBatchCollector.BatchMaxSize;
            // The array size is read from BatchMaxSize at construction; later changes to that
            // static value do not resize existing batches.
            Matrices = new Matrix4x4[batchMaxSize];
            AddMatrices(matrices, startIndex, count);
        }

        public void Clear()
        {
            // Only the count resets. The array is kept and overwritten by the next additions.
            Count = 0;
        }

        public int GetCount()
        {
            return Count;
        }

        public void AddMatrices(List<Matrix4x4> matricesToAdd, int startIndex = 0, int copyCount = -1)
        {
            // -1 means copy everything from startIndex to the end; for example, 700 matrices from
            // index 511 copies 189.
            if (copyCount == -1)
            {
                copyCount = matricesToAdd.Count - startIndex;
            }

            // Copies in after the current contents. The collector limits copyCount so the total
            // stays within BatchMaxSize.
            matricesToAdd.CopyTo(startIndex, Matrices, Count, copyCount);
            Count += copyCount;
        }

        public void Draw(AInstancedBatchSettings batchSettings)
        {
            // Empty batches, such as those reset by Clear, make no draw call.
            if (Count == 0)
            {
                return;
            }

            // Draws submesh 0 only, for the first Count matrices, with a null camera so it goes to
            // all cameras.
            Graphics.DrawMeshInstanced(batchSettings.MeshToInstance, 0, batchSettings.MeshMaterial,
                Matrices, Count, batchSettings.MatPropBlock, batchSettings.ShadowCasting,
                batchSettings.ReceiveShadows, batchSettings.Layer, null, batchSettings.LightProbUsage,
                batchSettings.LightProbeVolume);
        }
    }

    /// <summary>
    /// Holds every matrix for one settings object, spread across as many fixed-size batches as
    /// needed.
    /// </summary>
    public class AInstancedBatchCollector
    {
        public AInstancedBatchSettings BatchSettings;
        List<AInstanceMeshBatch> Batches;

        /// <summary>
        /// Matrices per batch and per draw call.
        /// </summary>
        public static int BatchMaxSize = 511;

        public AInstancedBatchCollector(AInstancedMesh mesh) : this(mesh.BatchSettings, mesh.Matrices)
        {
            
        }

        public AInstancedBatchCollector(AInstancedBatchSettings batchSettings, List<Matrix4x4> matricesToAdd)
        {
            BatchSettings = batchSettings;
            Batches = new List<AInstanceMeshBatch>();

            AddMatrices(matricesToAdd);
        }

        public void Clear()
        {
            foreach (AInstanceMeshBatch batch in Batches)
            {
                batch.Clear();
            }
        }

        public uint GetSize()
        {
            uint matSize = 4 * 16;
            // A rough byte estimate. A matrix is 16 four-byte floats, or 64 bytes, so each batch
            // counts 511 × 64 + 4 = 32708 bytes however full it is; three batches give 98124.
            return (uint)(BatchMaxSize * matSize + 4) * (uint)Batches.Count;
        }

        /// <summary>
        /// Returns the first batch with room. After Clear this is the first emptied batch, so
        /// cleared arrays are refilled before new ones are made.
        /// </summary>
        public AInstanceMeshBatch GetFirstIncompleteBatch()
        {
            foreach (AInstanceMeshBatch batch in Batches)
            {
                if (batch.GetCount() < BatchMaxSize)
                {
                    return batch;
                }
            }

            return null;
        }

        public void AddMatrices(List<Matrix4x4> matricesToAdd)
        {
            int safetyCounter = 0;
            // The first call starts at index 0, and each further call continues from the returned
            // index, with at most ten further calls. Example with an empty collector and 1200
            // matrices: 511 fill a new batch, 511 fill another, and the last 178 go to a third,
            // returning 1200 and ending the loop.
            for (int index = AddMatricesToBatches(matricesToAdd); index < matricesToAdd.Count && safetyCounter < 10; index = AddMatricesToBatches(matricesToAdd, index), safetyCounter++) ;

            // Logged once all ten further calls have run; any matrices past that point are not
            // added.
            if (safetyCounter >= 10)
            {
                ALogger.LogWarning("Hit max instance batch count");
            }

        }

        // returns first number index not added to a batch
        int AddMatricesToBatches(List<Matrix4x4> matricesToAdd, int startIndex = 0)
        {
            int copyCount;

            int numMatricesLeftToCopy = matricesToAdd.Count - startIndex;
            AInstanceMeshBatch incompleteBatch = GetFirstIncompleteBatch();
            // When no batch has room, a new batch takes up to BatchMaxSize matrices. An empty
            // input list then still adds an empty batch.
            if (Batches.Count == 0 || incompleteBatch == null)
            {
                copyCount = Mathf.Min(BatchMaxSize, numMatricesLeftToCopy);
                AInstanceMeshBatch newBatch = new AInstanceMeshBatch(matricesToAdd, startIndex, copyCount);
                Batches.Add(newBatch);
            }
            else
            {
                int incompleteCount = incompleteBatch.GetCount();
                // Tops up the partly filled batch. For example, one holding 500 takes 11 more, and
                // the next call continues at startIndex + 11.
                copyCount = Mathf.Min((BatchMaxSize - incompleteCount), numMatricesLeftToCopy);
                incompleteBatch.AddMatrices(matricesToAdd, startIndex, copyCount);
            }

            return (startIndex + copyCount);
        }

        public void Draw()
        {
            foreach (AInstanceMeshBatch batch in Batches)
            {
                batch.Draw(BatchSettings);
            }
        }
    }

    // Collect all instanced meshes
    public class AInstancedMeshManager
    {
        public List<AInstancedMesh> InstancedMeshes = new List<AInstancedMesh>();
        /// <summary>
        /// Running total of matrices. AddInstancedMesh raises it and the removal methods lower it;
        /// AdjustToTerrain leaves it unchanged.
        /// </summary>
        private int Count = 0;

        public void Clear()
        {
            Count = 0;
            InstancedMeshes.Clear();
        }

        public int GetCount()
        {
            return Count;
        }

        public void AdjustToTerrain()
        {
            foreach (AInstancedMesh instancedMesh in InstancedMeshes)
            {
                for (int i = 0; i < instancedMesh.Matrices.Count; i++)
                {
                    Matrix4x4 mat = instancedMesh.Matrices[i];
                    Vector4 col = mat.GetColumn(3);
                    // Moves each instance's translation (column 3) to the terrain height at its
                    // position, keeping rotation and scale.
                    float height = AMeshTerrain.Instance.GetHeightAt(col);
                    col.y = height;
                    mat.SetColumn(3, col);
                    instancedMesh.Matrices[i] = mat;
                }
            }
        }

        public int RemoveForDecorSocketZone(ADecorRemovalZone drz, Vector3 offset)
        {
            int removedMeshes = 0;

            foreach (AInstancedMesh instancedMesh in InstancedMeshes)
            {
                // The index advances only when nothing was removed, because RemoveAt shifts the
                // next matrix into slot i.
                for (int i = 0; i < instancedMesh.Matrices.Count; )
                {
                    // The zone's local position plus offset gives its world position; only X and Z
                    // are compared.
                    Vector3 worldSpaceDrzPosition = drz.LocalPosition + offset;
                    Vector3 worldSpaceMeshPosition = instancedMesh.Matrices[i].GetColumn(3);
                    if (IsPositionInDisk(worldSpaceMeshPosition, worldSpaceDrzPosition, drz.Radius))
                    {
                        instancedMesh.Matrices.RemoveAt(i);
                        removedMeshes++;
                    }
                    else
                    {
                        i++;
                    }
                }
            }

            Count -= removedMeshes;
            return removedMeshes;
        }

        public int RemoveForBoxCollider(BoxCollider boxCollider)
        {
            int removedMeshes = 0;

            foreach (AInstancedMesh instancedMesh in InstancedMeshes)
            {
                for (int i = 0; i < instancedMesh.Matrices.Count;)
                {
                    Vector3 position = instancedMesh.Matrices[i].GetColumn(3);
                    // Both the instance position and the collider's closest point are flattened to
                    // y = 0. The instance is removed when that closest point has the same X and Z;
                    // a point inside the collider is its own closest point.
                    position.y = 0;
                    Vector3 closestPoint = boxCollider.ClosestPoint(position);
                    closestPoint.y = 0;
                    if (position == closestPoint)
                    {
                        instancedMesh.Matrices.RemoveAt(i);
                        removedMeshes++;
                    }
                    else
                    {
                        i++;
                    }
                }
            }

            Count -= removedMeshes;
            return removedMeshes;
        }

        public bool IsPositionInDisk(Vector3 pos, Vector3 diskPos, float radius)
        {
            pos.y = 0;
            diskPos.y = 0;

            // Squared distances avoid a square root, and the edge counts as inside. Example:
            // (3,y,4) against a disk at the origin with radius 5 gives 25 <= 25, so the result is
            // true.
            float distSquared = (pos - diskPos).sqrMagnitude;
            float radSquared = radius * radius;

            if (distSquared <= radSquared)
            {
                return true;
            }

            return false;
        }

        public void AddDecorObject(AInstancedDecorObject decorObject)
        {
            for (int i = 0; i < decorObject.MeshesToInstance.Count; i++)
            {
                AddInstancedMesh(decorObject.MeshesToInstance[i]);
            }
        }

        public void AddInstancedMesh(AInstancedMesh meshToAdd)
        {
            // Materials without GPU instancing are skipped with a warning and are not counted.
            if (!meshToAdd.BatchSettings.MeshMaterial.enableInstancing)
            {
                ALogger.LogWarningFormat("Material {0} does not have GPU Instancing enabled", meshToAdd.BatchSettings.MeshMaterial.name);
                return;
            }

            // Counted before the merge search, so Count grows the same whether the matrices join
            // an existing entry or a new one.
            Count += meshToAdd.Matrices.Count;
            foreach (AInstancedMesh instancedMesh in InstancedMeshes)
            {
                // The first entry whose mesh, material and Properties component match takes the
                // matrices.
                if (instancedMesh.Equals(meshToAdd))
                {
                    instancedMesh.AddMatrices(meshToAdd.Matrices);
                    return;
                }
            }

            // A copy is stored so later additions do not change the decor object's own list; the
            // settings object is still shared.
            AInstancedMesh instancedMeshObject = new AInstancedMesh(meshToAdd);
            InstancedMeshes.Add(instancedMeshObject);
        }
    }

    // Collect all instanced mesh batches
    public class AInstancedMeshBatchManager
    {
        /// <summary>
        /// Keys match by reference, since AInstancedBatchSettings neither overrides Equals(object)
        /// nor implements IEquatable. Meshes therefore share a collector only when they hold the
        /// same settings object, such as one shared through the copy constructor.
        /// </summary>
        public Dictionary<AInstancedBatchSettings, AInstancedBatchCollector> InstancedMeshBatches = new Dictionary<AInstancedBatchSettings, AInstancedBatchCollector>();
        private uint Size = 0;

        public void DrawInstancedMeshes()
        {
            foreach (AInstancedBatchCollector instancedMeshBatch in InstancedMeshBatches.Values)
            {
                instancedMeshBatch.Draw();
            }
        }

        public void Clear()
        {
            // Resets every batch's fill count for refilling and adds each collector's byte
            // estimate to Size.
            foreach (AInstancedBatchCollector instancedMeshBatch in InstancedMeshBatches.Values)
            {
                instancedMeshBatch.Clear();
                Size += instancedMeshBatch.GetSize();
            }
            // Converts to kilobytes. Above 15000 KB all collectors are dropped; for example, 500
            // batches × 32708 bytes comes to 15970 KB.
            Size /= 1024;
            if (Size > 15000)
            {
                ALogger.LogWarningFormat("Instanced Meshes Size is ~{0}KB", Size);
                InstancedMeshBatches.Clear();
            }
        }

        public void CollectInstancedMeshManager(AInstancedMeshManager meshManagerToAdd)
        {
            foreach (AInstancedMesh mesh in meshManagerToAdd.InstancedMeshes)
            {
                // A known settings object appends its matrices to the existing collector's
                // batches; otherwise a new collector is made and keyed by that settings object.
                if (InstancedMeshBatches.TryGetValue(mesh.BatchSettings, out AInstancedBatchCollector batch))
                {
                    batch.AddMatrices(mesh.Matrices);
                }
                else
                {
                    AInstancedBatchCollector newBatch = new AInstancedBatchCollector(mesh);
                    InstancedMeshBatches.Add(newBatch.BatchSettings, newBatch);
                }
            }
        }
    }

    [System.Serializable]
    public class NamedMaterialProperty
    {
        public string Name = "";
        public MaterialPropertyType Type;
        
        // Values that can be edited
        public float FloatValue = 0.0f;
        public Vector4 Vector4Value = Vector4.zero;
        public Color ColorValue = Color.black;

        public NamedMaterialProperty(string name, MaterialPropertyType type)
        {
            Name = name;
            Type = type;
        }

        public NamedMaterialProperty(string name, float value) : this(name, MaterialPropertyType.Float)
        {
            FloatValue = value;
        }

        public NamedMaterialProperty(string name, Vector4 value) : this(name, MaterialPropertyType.Vector)
        {
            Vector4Value = value;
        }

        public NamedMaterialProperty(string name, Color value) : this(name, MaterialPropertyType.Color)
        {
            ColorValue = value;
        }

        /// <summary>
        /// Writes only the value that matches Type, under Name; other types leave the block
        /// unchanged.
        /// </summary>
        public void SetProperty(MaterialPropertyBlock matBlock)
        {
            switch (Type)
            {
                case MaterialPropertyType.Float:
                    matBlock.SetFloat(Name, FloatValue);
                    break;
                case MaterialPropertyType.Vector:
                    matBlock.SetVector(Name, Vector4Value);
                    break;
                case MaterialPropertyType.Color:
                    matBlock.SetColor(Name, ColorValue);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns an entry with an empty name and default values for the given type.
        /// </summary>
        public static NamedMaterialProperty CreateMaterialProperty(MaterialPropertyType propType)
        {
            return new NamedMaterialProperty("", propType);
        }
    }

    public class AInstancedMeshPropertyBlock : MonoBehaviour
    {
        public List<NamedMaterialProperty> MaterialPropertyList = new List<NamedMaterialProperty>();

        public void SetMaterialPropertyBlock(ref MaterialPropertyBlock matBlock)
        {
            // With no entries the block becomes null, so instances draw without a property block.
            if (MaterialPropertyList.Count <= 0)
            {
                matBlock = null;
                return;
            }

            // An existing block is cleared and reused rather than reallocated.
            if (matBlock == null)
            {
                matBlock = new MaterialPropertyBlock();
            }
            else
            {
                matBlock.Clear();
            }

            foreach (NamedMaterialProperty namedMaterialProperty in MaterialPropertyList)
            {
                namedMaterialProperty.SetProperty(matBlock);
            }
        }

        /// <summary>
        /// True only when a non-empty block was produced; the block is written through ref either
        /// way.
        /// </summary>
        public bool GetMaterialPropertyBlock(ref MaterialPropertyBlock matBlock)
        {
            SetMaterialPropertyBlock(ref matBlock);
            if (matBlock == null)
            {
                return false;
            }

            if (matBlock.isEmpty)
            {
                return false;
            }

            return true;
        }
    }
}
