// Stand-in for UnityEngine's animation types (Animator, AnimatorStateInfo, Animation, AnimationClip, AnimationEvent): parameters kept as data.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime { get; internal set; }
    }

    public class Animator : Behaviour
    {
        /// <summary>
        /// Any name is accepted and stored, whereas Unity warns when the controller has no
        /// parameter of that name.
        /// </summary>
        private readonly Dictionary<string, object> m_Parameters = new Dictionary<string, object>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public float speed { get; set; } = 1f;

        public void SetBool(string name, bool value)
        {
            m_Parameters[name] = value;
        }

        public void SetInteger(string name, int value)
        {
            m_Parameters[name] = value;
        }

        public void SetFloat(string name, float value)
        {
            m_Parameters[name] = value;
        }

        public void SetTrigger(string name)
        {
            // In Unity a trigger resets once a transition consumes it; here the stored true stays
            // until it is overwritten.
            m_Parameters[name] = true;
        }

        /// <summary>No clips play headless: every state counts as finished (normalizedTime 1).</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { normalizedTime = 1f };
        }
    }

    public class Animation : Behaviour
    {
    }

    public class AnimationClip : Object
    {
    }

    public sealed class AnimationEvent
    {
        public Object objectReferenceParameter { get; set; }
    }
}
