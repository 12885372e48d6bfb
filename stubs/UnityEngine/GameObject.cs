// Stand-in for UnityEngine's GameObject (headless): component list, active state with propagation, Find by name/path.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        private Transform m_Transform;

        public GameObject()
            : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            m_Transform = new Transform();
            AttachInternal(m_Transform);
            HeadlessEngine.RegisterGameObject(this);
        }

        public GameObject(string name, params Type[] components)
            : this(name)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any int is stored here, unlike Unity, which accepts only layers 0 to 31 and logs an
        /// error otherwise.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_ActiveSelf)
                {
                    return false;
                }
                Transform p = m_Transform.m_Parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            m_ActiveSelf = value;
            HeadlessEngine.OnHierarchyActiveChanged(m_Transform, wasActive);
        }

        internal void AttachInternal(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
        }

        internal void ReplaceTransform(Transform newTransform)
        {
            Transform old = m_Transform;
            newTransform.m_GameObject = this;
            newTransform.CopyFrom(old);
            int index = m_Components.IndexOf(old);
            m_Components[index] = newTransform;
            m_Transform = newTransform;
            old.m_GameObject = null;
            old.m_Destroyed = true;
        }

        // AddComponent ------------------------------------------------------------------------------------------

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (m_Destroyed)
            {
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(m_Transform))
                {
                    return m_Transform;
                }
                ReplaceTransform((Transform)Activator.CreateInstance(componentType, true));
                return m_Transform;
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            AttachInternal(c);
            HeadlessEngine.OnComponentAdded(c);
            return c;
        }

        // GetComponent ------------------------------------------------------------------------------------------

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
            {
                if (c is T t && !c.m_Destroyed)
                {
                    return t;
                }
            }
            return default(T);
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null && !(component is Object o && o == null);
        }

        public T[] GetComponents<T>()
        {
            List<T> results = new List<T>();
            GetComponents(results);
            return results.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            AppendComponents(results);
        }

        private void AppendComponents<T>(List<T> results)
        {
            foreach (Component c in m_Components)
            {
                if (c is T t && !c.m_Destroyed)
                {
                    results.Add(t);
                }
            }
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (includeInactive || activeInHierarchy)
            {
                T own = GetComponent<T>();
                if (own != null)
                {
                    return own;
                }
            }
            foreach (Transform child in m_Transform.m_Children)
            {
                T found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> results = new List<T>();
            GetComponentsInChildren(includeInactive, results);
            return results.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            GetComponentsInChildren(false, results);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectInChildren(includeInactive, results);
        }

        private void CollectInChildren<T>(bool includeInactive, List<T> results)
        {
            if (includeInactive || activeInHierarchy)
            {
                AppendComponents(results);
            }
            foreach (Transform child in m_Transform.m_Children)
            {
                child.gameObject.CollectInChildren(includeInactive, results);
            }
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        // Find --------------------------------------------------------------------------------------------------

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            if (name.Contains("/"))
            {
                bool fromRoot = name.StartsWith("/");
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string first = slash < 0 ? path : path.Substring(0, slash);
                string rest = slash < 0 ? null : path.Substring(slash + 1);
                foreach (GameObject go in HeadlessEngine.LiveGameObjects())
                {
                    if (go.name != first || !go.activeInHierarchy)
                    {
                        continue;
                    }
                    if (fromRoot && go.transform.parent != null)
                    {
                        continue;
                    }
                    Transform t = rest == null ? go.transform : go.transform.Find(rest);
                    if (t != null && t.gameObject.activeInHierarchy)
                    {
                        return t.gameObject;
                    }
                }
                return null;
            }
            foreach (GameObject go in HeadlessEngine.LiveGameObjects())
            {
                if (go.name == name && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }
    }
}
