// Stand-in for UnityEngine's MonoBehaviour (headless): lifecycle flags and coroutines, run by HeadlessEngine.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_Started;
        internal bool m_EnabledCalled;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return HeadlessEngine.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            HeadlessEngine.StopCoroutine(routine);
        }
    }
}
