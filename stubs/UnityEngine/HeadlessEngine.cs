// Stand-in for Unity's player loop: the start program calls HeadlessEngine.RunFrame() to run one frame headless.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    /// <summary>
    /// The frame loop of the headless engine. One call of <see cref="RunFrame"/> does, in order:
    /// advance <see cref="Time"/>; Start for behaviours not started yet; Update; coroutines waiting for the next
    /// frame / seconds / a condition; LateUpdate; WaitForEndOfFrame coroutines; destroys queued by Object.Destroy;
    /// then the keys put down for this frame through <see cref="Input"/> go up again.
    /// Awake/OnEnable run when a component is added to (or its object becomes) active, as in Unity.
    /// Exceptions thrown by game messages are logged and the loop goes on, unless <see cref="RethrowExceptions"/>.
    /// </summary>
    public static class HeadlessEngine
    {
        private struct PendingDestroy
        {
            public Object Target;
            public float DueTime;
        }

        private static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<PendingDestroy> s_Destroys = new List<PendingDestroy>();
        private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_MessageCache =
            new Dictionary<Type, Dictionary<string, MethodInfo>>();
        private static bool s_HasDestroyedObjects;

        /// <summary>When true, an exception thrown by a game message (Awake, Update, a coroutine...) is rethrown
        /// out of the engine call instead of being logged.</summary>
        public static bool RethrowExceptions { get; set; }

        /// <summary>Runs one frame.</summary>
        public static void RunFrame()
        {
            // A destroy the host queued between frames is done before this frame, as Unity ends it with the frame it was called in.
            ProcessDestroys();
            Time.BeginFrame();

            // No FixedUpdate is sent and no physics step runs here, unlike Unity's frame, which
            // calls FixedUpdate zero or more times before Update.
            foreach (MonoBehaviour mb in SnapshotBehaviours())
            {
                if (!mb.m_Destroyed && mb.m_Awoken && !mb.m_Started && mb.isActiveAndEnabled)
                {
                    mb.m_Started = true;
                    object result = SendMessage(mb, "Start");
                    if (result is IEnumerator routine)
                    {
                        StartCoroutine(mb, routine);
                    }
                }
            }

            List<MonoBehaviour> started = SnapshotBehaviours();
            foreach (MonoBehaviour mb in started)
            {
                if (!mb.m_Destroyed && mb.m_Started && mb.isActiveAndEnabled)
                {
                    SendMessage(mb, "Update");
                }
            }

            StepCoroutines(false);

            foreach (MonoBehaviour mb in SnapshotBehaviours())
            {
                if (!mb.m_Destroyed && mb.m_Started && mb.isActiveAndEnabled)
                {
                    SendMessage(mb, "LateUpdate");
                }
            }

            // Nothing is rendered between LateUpdate and the end-of-frame coroutines, unlike
            // Unity, which renders the frame at this point.
            StepCoroutines(true);
            ProcessDestroys();
            Input.EndFrame();
        }

        /// <summary>Runs <paramref name="count"/> frames, fewer if the application quits.</summary>
        public static void RunFrames(int count)
        {
            for (int i = 0; i < count && !Application.quitRequested; i++)
            {
                RunFrame();
            }
        }

        /// <summary>Destroys every object at once and resets time and input (for a fresh run in the same process).</summary>
        public static void Reset()
        {
            foreach (GameObject go in new List<GameObject>(s_GameObjects))
            {
                if (!go.m_Destroyed && go.transform.m_Parent == null)
                {
                    DestroyNow(go);
                }
            }
            s_GameObjects.Clear();
            s_Coroutines.Clear();
            s_Destroys.Clear();
            Time.ResetClock();
            Input.ResetState();
        }

        /// <summary>Host side: the live objects that have no parent, active or not, in creation order (what a scene's
        /// root list would be; use transform.Find from them to reach inactive objects, which GameObject.Find skips).</summary>
        public static GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in LiveGameObjects())
            {
                if (go.transform.m_Parent == null)
                {
                    roots.Add(go);
                }
            }
            return roots.ToArray();
        }

        // Registry ----------------------------------------------------------------------------------------------

        internal static void RegisterGameObject(GameObject go)
        {
            s_GameObjects.Add(go);
        }

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (!go.m_Destroyed)
                {
                    yield return go;
                }
            }
        }

        internal static IEnumerable<Object> FindLiveObjects(Type type, bool includeInactive)
        {
            foreach (GameObject go in LiveGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                    continue;
                }
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (!c.m_Destroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        private static List<MonoBehaviour> SnapshotBehaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (go.m_Destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go.m_Components)
                {
                    if (c is MonoBehaviour mb)
                    {
                        list.Add(mb);
                    }
                }
            }
            return list;
        }

        // Activation --------------------------------------------------------------------------------------------

        internal static void OnComponentAdded(Component c)
        {
            if (c.gameObject.activeInHierarchy)
            {
                AwakeAndEnable(c);
            }
        }

        private static void AwakeAndEnable(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null)
            {
                return;
            }
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                SendMessage(mb, "Awake");
            }
            if (!mb.m_Destroyed && mb.enabled && !mb.m_EnabledCalled && mb.gameObject.activeInHierarchy)
            {
                mb.m_EnabledCalled = true;
                SendMessage(mb, "OnEnable");
            }
        }

        private static void Disable(MonoBehaviour mb)
        {
            if (mb.m_EnabledCalled)
            {
                mb.m_EnabledCalled = false;
                SendMessage(mb, "OnDisable");
            }
        }

        internal static void OnHierarchyActiveChanged(Transform root, bool wasActive)
        {
            bool isActive = root.gameObject.activeInHierarchy;
            if (wasActive == isActive)
            {
                return;
            }
            if (isActive)
            {
                ActivateSubtree(root);
            }
            else
            {
                DeactivateSubtree(root);
            }
        }

        /// <summary>Runs Awake/OnEnable for every active object under <paramref name="root"/> (used after Instantiate).</summary>
        internal static void ActivateSubtree(Transform root)
        {
            GameObject go = root.gameObject;
            if (go == null || !go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!c.m_Destroyed && go.activeInHierarchy)
                {
                    AwakeAndEnable(c);
                }
            }
            foreach (Transform child in root.m_Children.ToArray())
            {
                if (child.m_Parent == root)
                {
                    ActivateSubtree(child);
                }
            }
        }

        private static void DeactivateSubtree(Transform root)
        {
            GameObject go = root.gameObject;
            if (go == null)
            {
                return;
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    Disable(mb);
                    StopCoroutinesOf(mb);
                }
            }
            foreach (Transform child in root.m_Children.ToArray())
            {
                if (child.gameObject.m_ActiveSelf)
                {
                    DeactivateSubtree(child);
                }
            }
        }

        internal static void OnBehaviourEnabledChanged(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null || mb.m_Destroyed || !mb.m_Awoken || mb.gameObject == null || !mb.gameObject.activeInHierarchy)
            {
                return;
            }
            if (mb.enabled)
            {
                AwakeAndEnable(mb);
            }
            else
            {
                Disable(mb);
            }
        }

        // Destroy -----------------------------------------------------------------------------------------------

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (obj.m_DestroyQueued)
            {
                return;
            }
            obj.m_DestroyQueued = delay <= 0f;
            s_Destroys.Add(new PendingDestroy { Target = obj, DueTime = delay <= 0f ? float.NegativeInfinity : Time.time + delay });
        }

        private static void ProcessDestroys()
        {
            if (s_Destroys.Count > 0)
            {
                List<PendingDestroy> due = new List<PendingDestroy>();
                for (int i = 0; i < s_Destroys.Count; i++)
                {
                    if (s_Destroys[i].DueTime <= Time.time)
                    {
                        due.Add(s_Destroys[i]);
                        s_Destroys.RemoveAt(i);
                        i--;
                    }
                }
                foreach (PendingDestroy d in due)
                {
                    if (!d.Target.m_Destroyed)
                    {
                        DestroyNow(d.Target);
                    }
                }
            }
            if (s_HasDestroyedObjects)
            {
                s_GameObjects.RemoveAll(g => g.m_Destroyed);
                s_HasDestroyedObjects = false;
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                {
                    DeactivateSubtree(go.transform);
                }
                DestroySubtree(go.transform);
                go.transform.DetachFromParentSilently();
                s_HasDestroyedObjects = true;
            }
            else if (obj is Transform)
            {
                Debug.LogWarning("Destroying the transform component is not permitted.");
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    Disable(mb);
                    StopCoroutinesOf(mb);
                    if (mb.m_Awoken)
                    {
                        SendMessage(mb, "OnDestroy");
                    }
                }
                c.m_Destroyed = true;
                if (!ReferenceEquals(c.m_GameObject, null))
                {
                    c.m_GameObject.m_Components.Remove(c);
                }
            }
            else
            {
                obj.m_Destroyed = true;
            }
        }

        private static void DestroySubtree(Transform t)
        {
            GameObject go = t.gameObject;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    StopCoroutinesOf(mb);
                    if (mb.m_Awoken)
                    {
                        SendMessage(mb, "OnDestroy");
                    }
                }
            }
            foreach (Transform child in t.m_Children.ToArray())
            {
                DestroySubtree(child);
            }
            foreach (Component c in go.m_Components)
            {
                c.m_Destroyed = true;
            }
            go.m_Destroyed = true;
        }

        // Coroutines --------------------------------------------------------------------------------------------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (owner.gameObject == null || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(owner, routine);
            s_Coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            if (co == null || co.m_Done)
            {
                return;
            }
            co.m_Done = true;
            s_Coroutines.Remove(co);
        }

        private static void StopCoroutinesOf(MonoBehaviour mb)
        {
            for (int i = s_Coroutines.Count - 1; i >= 0; i--)
            {
                if (s_Coroutines[i].m_Owner == (object)mb)
                {
                    s_Coroutines[i].m_Done = true;
                    s_Coroutines.RemoveAt(i);
                }
            }
        }

        private static void Advance(Coroutine co)
        {
            while (true)
            {
                if (co.m_Done)
                {
                    return;
                }
                bool more;
                try
                {
                    more = co.m_Routine.MoveNext();
                }
                catch (Exception e)
                {
                    co.m_Done = true;
                    s_Coroutines.Remove(co);
                    Report(e);
                    return;
                }
                if (!more)
                {
                    Finish(co);
                    return;
                }
                object current = co.m_Routine.Current;
                co.m_Wait = current;
                co.m_ResumeFrame = Time.frameCount + 1;
                if (current is Coroutine child)
                {
                    if (child.m_Done)
                    {
                        continue;
                    }
                    child.m_WaitingParent = co;
                    return;
                }
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    Coroutine sub = new Coroutine(co.m_Owner, nested);
                    s_Coroutines.Add(sub);
                    co.m_Wait = sub;
                    sub.m_WaitingParent = co;
                    Advance(sub);
                    if (sub.m_Done)
                    {
                        continue;
                    }
                    return;
                }
                if (current is WaitForSeconds wait)
                {
                    co.m_ResumeTime = Time.time + wait.m_Seconds;
                }
                return;
            }
        }

        private static void Finish(Coroutine co)
        {
            co.m_Done = true;
            s_Coroutines.Remove(co);
            Coroutine parent = co.m_WaitingParent;
            if (parent != null && !parent.m_Done && parent.m_Wait == (object)co)
            {
                parent.m_Wait = null;
                Advance(parent);
            }
        }

        private static void StepCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done)
                {
                    continue;
                }
                object wait = co.m_Wait;
                bool ready;
                if (endOfFrame)
                {
                    ready = wait is WaitForEndOfFrame;
                }
                else if (wait is WaitForEndOfFrame || wait is Coroutine)
                {
                    ready = false;
                }
                else if (Time.frameCount < co.m_ResumeFrame)
                {
                    ready = false;
                }
                else if (wait is WaitForSeconds)
                {
                    ready = Time.time >= co.m_ResumeTime - 1e-5f;
                }
                else if (wait is CustomYieldInstruction custom)
                {
                    try
                    {
                        ready = !custom.keepWaiting;
                    }
                    catch (Exception e)
                    {
                        StopCoroutine(co);
                        Report(e);
                        continue;
                    }
                }
                else
                {
                    ready = true;
                }
                if (ready)
                {
                    Advance(co);
                }
            }
        }

        // Messages ----------------------------------------------------------------------------------------------

        private static MethodInfo FindMessage(Type type, string message)
        {
            Dictionary<string, MethodInfo> byName;
            if (!s_MessageCache.TryGetValue(type, out byName))
            {
                byName = new Dictionary<string, MethodInfo>();
                s_MessageCache[type] = byName;
            }
            MethodInfo method;
            if (!byName.TryGetValue(message, out method))
            {
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                    if (method != null)
                    {
                        break;
                    }
                }
                byName[message] = method;
            }
            return method;
        }

        /// <summary>Calls the parameterless message method <paramref name="message"/> of <paramref name="target"/>
        /// if it has one; returns its result.</summary>
        internal static object SendMessage(Component target, string message)
        {
            MethodInfo method = FindMessage(target.GetType(), message);
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException ?? e);
                return null;
            }
        }

        private static void Report(Exception e)
        {
            if (RethrowExceptions)
            {
                ExceptionDispatchInfo.Capture(e).Throw();
            }
            Debug.LogException(e);
        }
    }
}
