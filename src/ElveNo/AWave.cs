/*
 * Gives the wave's shared material to AMeshTerrain on Start and writes the wave's world position
 * into a property block kept per component. SetRenderer caches the renderer and its shared
 * material and reports whether both exist. UpdatePosition stores the position in the cached block
 * and applies it to the renderer, leaving the shared material unchanged.
 */
using UnityEngine;


namespace ElveNo
{
  // Make sure this component is on the wave prefab.
  public class AWave : MonoBehaviour
  {
    Renderer WaveRenderer;
    Material WaveMaterial;
    MaterialPropertyBlock MaterialProperties;


    private void Start()
    {
      SetRenderer();
      // SetRenderer runs first so that WaveMaterial is cached before it is passed on.
      AMeshTerrain.Instance.AddTerrainMapsToMaterial(WaveMaterial);
    }


    // Idempotent method for retrieving this object's renderer and
    // shared material.
    bool SetRenderer()
    {
      if (WaveRenderer == null)
      {
        WaveRenderer = gameObject.GetComponent<Renderer>();
      }
      if (WaveRenderer != null && WaveMaterial == null)
      {
        WaveMaterial = WaveRenderer.sharedMaterial;
      }
      // The bool casts use Unity's existence check, so destroyed objects count as missing.
      return ((bool)WaveRenderer  && ((bool)WaveMaterial));
    }


    public void UpdatePosition()
    {
      MaterialPropertyBlock propertyBlock = GetPropertyBlock();
      propertyBlock.SetVector("_WaveStartPos", transform.position);
      SetPropertyBlock();
    }


    public float GetWaveSize()
    {
      float waveSize = 0;
      if (SetRenderer())
      {
         // Reads from the shared material, so values set only in the property block are not seen
         // here.
         waveSize = WaveMaterial.GetFloat("_WaveSize");
      }
      else
      {
        Debug.LogWarning("AWave could not find wave size on material");
      }
      return waveSize;
    }


    public MaterialPropertyBlock GetPropertyBlock()
    {
      if (MaterialProperties == null)
      {
        MaterialProperties = new MaterialPropertyBlock();
      }
      return MaterialProperties;
    }


    public void SetPropertyBlock(MaterialPropertyBlock propertyBlock = null)
    {
      // With no argument the cached block is applied. If GetPropertyBlock has never created one,
      // nothing happens.
      if (propertyBlock == null)
      {
        propertyBlock = MaterialProperties;
      }
      if (propertyBlock == null)
      {
        return;
      }
      WaveRenderer.SetPropertyBlock(propertyBlock);
    }
  } // end of AWave class

} // end of ElveNo namespace
