using UnityEngine;

namespace ElveNo
{
  // basic constant handler
  public class AGameConstants : MonoBehaviour
  {
    // force a seed
    public int Seed;

    // static instance
    public static AGameConstants Instance;

    // cheat flags - used to enable debug behaviors
    public ACheatFlags Cheats;

    // allows or disallows debug keyboard commands
    public bool AllowDebugKeys = true;

    // Smallest floating point number to check against for changes
    [HideInInspector]
    public static float cSmallFloatCompare = 0.000001f;

    // Use this for initialization
    private void Start()
    {
    }

    /// <summary>
    /// Each Awake overwrites the static instance, so the last constants object to wake up is the
    /// one other code sees.
    /// </summary>
    void Awake()
    {
      Instance = this;
    }

    // Sets the seed used by things like unit rands and township picks.
    public void SetSeed(int seed)
    {
      // This only stores the value; nothing here reseeds any generator.
      Seed = seed;
    }

    // Returns the seed value.
    public int GetSeed()
    {
      return Seed;
    }

  }

  // cheat flag class - used to enable debug behaviors
  [System.Serializable]
  public class ACheatFlags
  {
    // playtest world flag
    [Header("Debug Playtest")]
    public bool DebugTestWorld;

    // all libram entries flag
    [Header("Debug Cheats")]
    public bool DebugAllLibramEntries;

    // deck mouseover display for cards
    [Header("Debug Mouseover")]
    public bool DebugGameDataMouseover;
    public bool DebugBehaviorMouseover;

    // whether we should visualize the quad tree query
    [Header("Debug Visualizers")]
    public bool DebugQuadTree;
  }
}
