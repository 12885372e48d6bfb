// Stand-in for Unity's Instantiate machinery: deep copy of a hierarchy or asset, references inside the copy remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Copies like Unity's serializer: on game scripts the public and [SerializeField] fields of serializable types
    /// (primitives, enums, strings, engine objects, engine structs, [Serializable] classes, arrays and lists of those);
    /// on engine (stand-in) types every field. Engine objects referenced from inside the copied hierarchy are replaced by
    /// their copies; others (assets, outside objects) are shared. UnityEvents come out fresh (runtime listeners are not copied).
    /// </summary>
    internal static class ObjectCloner
    {
        private const int MaxDepth = 10;
        private const BindingFlags InstanceFields =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<Type, List<FieldInfo>> s_FieldCache = new Dictionary<Type, List<FieldInfo>>();

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNullOrDestroyed(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceRoot = original as GameObject;
            if (sourceRoot == null && original is Component comp)
            {
                sourceRoot = comp.gameObject;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            if (sourceRoot == null)
            {
                Object copy = (Object)CreateInstance(original.GetType());
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            GameObject root = CreateHierarchy(sourceRoot, map);
            foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
            {
                if (pair.Key is Component)
                {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }
            root.name = sourceRoot.name + "(Clone)";

            Transform src = sourceRoot.transform;
            Transform dst = root.transform;
            Vector3 worldPos = position ?? src.position;
            Quaternion worldRot = rotation ?? src.rotation;
            if (parent != null)
            {
                dst.m_Parent = parent;
                parent.m_Children.Add(dst);
                if (worldSpace || position.HasValue)
                {
                    dst.position = worldPos;
                    dst.rotation = worldRot;
                }
            }
            else
            {
                dst.localPosition = worldPos;
                dst.localRotation = worldRot;
            }
            HeadlessEngine.ActivateSubtree(dst);
            return map[original];
        }

        private static GameObject CreateHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.m_ActiveSelf = source.m_ActiveSelf;
            copy.layer = source.layer;
            map[source] = copy;
            Transform srcTransform = source.transform;
            if (srcTransform.GetType() != typeof(Transform))
            {
                copy.ReplaceTransform((Transform)CreateInstance(srcTransform.GetType()));
            }
            Transform dstTransform = copy.transform;
            dstTransform.localPosition = srcTransform.localPosition;
            dstTransform.localRotation = srcTransform.localRotation;
            dstTransform.localScale = srcTransform.localScale;
            map[srcTransform] = dstTransform;
            foreach (Component c in source.m_Components)
            {
                if (c is Transform || c.m_Destroyed)
                {
                    continue;
                }
                Component cc = (Component)CreateInstance(c.GetType());
                if (c is Behaviour b)
                {
                    ((Behaviour)cc).m_Enabled = b.m_Enabled;
                }
                copy.AttachInternal(cc);
                map[c] = cc;
            }
            foreach (Transform child in srcTransform.m_Children)
            {
                if (child.m_Destroyed)
                {
                    continue;
                }
                GameObject childCopy = CreateHierarchy(child.gameObject, map);
                childCopy.transform.m_Parent = dstTransform;
                dstTransform.m_Children.Add(childCopy.transform);
            }
            return copy;
        }

        private static object CreateInstance(Type type)
        {
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, Type.EmptyTypes, null);
            if (ctor != null)
            {
                return ctor.Invoke(null);
            }
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        // Fields ------------------------------------------------------------------------------------------------

        private static bool IsEngineBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(Transform) || t == typeof(GameObject) || t == typeof(ScriptableObject) || t == typeof(object);
        }

        private static bool IsEngineDeclared(Type t)
        {
            string ns = t.Namespace;
            return ns != null && !ns.StartsWith("ElveNo", StringComparison.Ordinal) && !ns.StartsWith("PRILALIO", StringComparison.Ordinal);
        }

        private static List<FieldInfo> CopiedFields(Type type)
        {
            List<FieldInfo> fields;
            if (s_FieldCache.TryGetValue(type, out fields))
            {
                return fields;
            }
            fields = new List<FieldInfo>();
            for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
            {
                bool engine = IsEngineDeclared(t) && typeof(Object).IsAssignableFrom(t);
                foreach (FieldInfo f in t.GetFields(InstanceFields))
                {
                    if (engine)
                    {
                        fields.Add(f);
                    }
                    else if (IsSerializedField(f))
                    {
                        fields.Add(f);
                    }
                }
            }
            s_FieldCache[type] = fields;
            return fields;
        }

        private static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
            {
                return false;
            }
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)
            {
                return false;
            }
            return IsSerializableType(f.FieldType, true);
        }

        private static bool IsSerializableType(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal))
            {
                return true;
            }
            if (typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return allowCollection && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), false);
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return allowCollection && IsSerializableType(t.GetGenericArguments()[0], false);
            }
            if (t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t) || t.IsPointer)
            {
                return false;
            }
            string ns = t.Namespace ?? "";
            if (t.IsValueType && ns.StartsWith("UnityEngine", StringComparison.Ordinal))
            {
                return true;
            }
            return t.IsSerializable && !ns.StartsWith("System", StringComparison.Ordinal);
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            ISerializationCallbackReceiver receiver = source as ISerializationCallbackReceiver;
            if (receiver != null)
            {
                receiver.OnBeforeSerialize();
            }
            foreach (FieldInfo f in CopiedFields(source.GetType()))
            {
                f.SetValue(target, CopyValue(f.GetValue(source), f.FieldType, map, 0));
            }
            if (receiver != null)
            {
                ((ISerializationCallbackReceiver)target).OnAfterDeserialize();
            }
        }

        private static object CopyValue(object value, Type declared, Dictionary<Object, Object> map, int depth)
        {
            if (value == null)
            {
                if (typeof(UnityEventBase).IsAssignableFrom(declared) && !declared.IsAbstract)
                {
                    return CreateInstance(declared);
                }
                // Any other null stays null, including a field whose type is a [Serializable]
                // class. Unity's serializer fills such a field with a new instance when it copies
                // an object.
                return null;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is decimal)
            {
                return value;
            }
            if (value is Object obj)
            {
                Object mapped;
                return map.TryGetValue(obj, out mapped) ? mapped : obj;
            }
            if (value is UnityEventBase)
            {
                // The fresh event drops every listener of the source, including any held in
                // serialized form. Unity's Instantiate copies an event's persistent listeners and
                // leaves out only the runtime ones.
                return CreateInstance(t);
            }
            if (value is Delegate)
            {
                return null;
            }
            if (depth >= MaxDepth)
            {
                return t.IsValueType ? value : null;
            }
            if (value is Array array)
            {
                Type elem = t.GetElementType();
                Array copy = Array.CreateInstance(elem, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), elem, map, depth + 1), i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type elem = t.GetGenericArguments()[0];
                IList copy = (IList)CreateInstance(t);
                foreach (object item in (IList)value)
                {
                    copy.Add(CopyValue(item, elem, map, depth + 1));
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                Type valueType = t.GetGenericArguments()[1];
                object comparer = t.GetProperty("Comparer").GetValue(value);
                IDictionary copy = (IDictionary)Activator.CreateInstance(t, comparer);
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    copy[entry.Key] = CopyValue(entry.Value, valueType, map, depth + 1);
                }
                return copy;
            }
            string ns = t.Namespace ?? "";
            if (ns.StartsWith("System", StringComparison.Ordinal) || !t.IsSerializable)
            {
                // Values that reach this point are handed over by reference, so the source and its
                // copy share one object and a change through either shows in both. Examples are a
                // HashSet, or an instance of a class without [Serializable] held in a field of an
                // engine-declared type. Objects made by Unity's Instantiate share no such state.
                return value;
            }
            if (t.IsValueType && ns.StartsWith("UnityEngine", StringComparison.Ordinal))
            {
                return value;
            }
            object nested = CreateInstance(t);
            for (Type bt = t; bt != null && bt != typeof(object) && bt != typeof(ValueType); bt = bt.BaseType)
            {
                foreach (FieldInfo f in bt.GetFields(InstanceFields))
                {
                    if (IsSerializedField(f))
                    {
                        f.SetValue(nested, CopyValue(f.GetValue(value), f.FieldType, map, depth + 1));
                    }
                }
            }
            return nested;
        }
    }
}
