// Stand-in for UnityEngine's Object (headless): Unity null semantics, Instantiate, deferred Destroy, FindObjectOfType.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private static int s_NextInstanceId = 1;

        private readonly int m_InstanceId;
        private string m_Name = "";
        internal bool m_Destroyed;
        internal bool m_DestroyQueued;

        public Object()
        {
            m_InstanceId = s_NextInstanceId++;
        }

        public virtual string name
        {
            get { return m_Name; }
            set { m_Name = value ?? ""; }
        }

        public int GetInstanceID()
        {
            return m_InstanceId;
        }

        internal static bool IsNullOrDestroyed(Object o)
        {
            return ReferenceEquals(o, null) || o.m_Destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNullOrDestroyed(a);
            bool bNull = IsNullOrDestroyed(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNullOrDestroyed(o);
        }

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return m_Destroyed;
            }
            Object o = other as Object;
            return !ReferenceEquals(o, null) && this == o;
        }

        public override int GetHashCode()
        {
            return m_InstanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        // Destruction -------------------------------------------------------------------------------------------

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (IsNullOrDestroyed(obj))
            {
                return;
            }
            HeadlessEngine.QueueDestroy(obj, t);
        }

        /// <summary>
        /// This body is empty in this stub, so the target is left as it is. Unity instead moves the
        /// target into a scene that survives scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        // Instantiate -------------------------------------------------------------------------------------------

        public static Object Instantiate(Object original)
        {
            return ObjectCloner.Clone(original, null, false, null, null);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return ObjectCloner.Clone(original, parent, false, null, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return ObjectCloner.Clone(original, null, true, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, parent);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        // Find --------------------------------------------------------------------------------------------------

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in HeadlessEngine.FindLiveObjects(type, false))
            {
                return o;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> result = new List<T>();
            foreach (Object o in HeadlessEngine.FindLiveObjects(typeof(T), false))
            {
                result.Add((T)o);
            }
            return result.ToArray();
        }
    }
}
