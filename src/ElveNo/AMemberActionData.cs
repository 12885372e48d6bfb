using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo {
    /// <summary>
    /// Designer settings for what a member does visually during one action.
    /// </summary>
    [Serializable]
    public class AMemberActionData {
        // Action this is connected to. e.g. AUnitMemberActionType.Attack
        public AUnitMemberActionType ActionType;
        // Animations to play during this action. Will be chosen randomly.
        public List<AnimationClip> Anims = new List<AnimationClip>();
        // Particle system to fire. Looping ones are okay, they'll
        // turn off when action changes.
        public ParticleSystem FX;
        // Should the animation loop?
        public bool LoopAnim;
        // Animation playback layer. Lower # = lower priority. 0, 1, 2...
        public int AnimLayer;
        // Alpha blending of animation.
        public float CrossfadeSeconds;
        // Whether this action is shared - used so projectile monsters don't overlap anim starts.
        public bool Shared;
    }
}
