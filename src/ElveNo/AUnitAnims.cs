/*
 * Holds a dictionary of animation clips keyed by string, with no behaviour of its own.
 */
namespace ElveNo
{
    using System.Collections.Generic;
    using UnityEngine;

    public class AUnitAnims
    {
        public Dictionary<string, AnimationClip> AnimsDictionary;
    }
}
