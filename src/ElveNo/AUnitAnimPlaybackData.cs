using System;
using UnityEngine;

namespace ElveNo {
    /// <summary>
    /// Designer-set playback settings for one animation clip.
    /// </summary>
    [Serializable]
    public class AUnitAnimPlaybackData {
      // AnimationClip name, which must also be the key in an Animation.
      public string Name;
      // Layer of this animation.
      public int Layer;
      // Crossfade between animations by this much time.
      public float CrossfadeSeconds = 0.1f;
      // Whether to loop, or play once then return to idle.
      public bool Loop = true;
    }
}
