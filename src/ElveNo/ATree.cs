using UnityEngine;
using System;
using System.Collections.Generic;


namespace ElveNo
{
  // Make sure this component is on the tree prefab.
  public class ATree : MonoBehaviour
  {
    /// <summary>
    /// Shared by all trees, so each shared material gets its wind properties set once, however many
    /// trees use it.
    /// </summary>
    static List< Material > UpdatedMaterials;

    private void Start()
    {
      if (UpdatedMaterials == null)
      {
        UpdatedMaterials = new List<Material>();
      }
      // If the environment manager does not exist yet, the material is not recorded, and a later
      // call can still apply the values.
      ApplyPropertyBlockValues();
    }

    public void ApplyPropertyBlockValues()
    {
      // Changes the shared material, so every renderer using it is affected, not just this tree.
      Material mat = gameObject.GetComponent<MeshRenderer>().sharedMaterial;
      if (! UpdatedMaterials.Contains(mat))
      {
        if (AEnvironmentActorManager.Instance == null)
        {
          return;
        }
        AEnvironmentActorManager.Instance.WindData.SetMaterialProperties(mat);
        UpdatedMaterials.Add(mat);
      }
    }


  } // end of ATree class

} // end of ElveNo namespace
