// Replacement for TinyJson's member lookup: the fields and properties a type reads and writes, named by [DataMember(Name)], minus [IgnoreDataMember].
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace TinyJson
{
    internal sealed class JSONMember
    {
        public string Name;
        public Type Type;
        public FieldInfo Field;
        public PropertyInfo Property;
        public MethodInfo Getter;
        public MethodInfo Setter;

        public bool CanRead => Field != null || Getter != null;

        public bool CanWrite => Field != null || Setter != null;

        public object GetValue(object target)
        {
            return Field != null ? Field.GetValue(target) : Getter.Invoke(target, null);
        }

        public void SetValue(object target, object value)
        {
            if (Field != null)
            {
                Field.SetValue(target, value);
            }
            else
            {
                Setter.Invoke(target, new object[] { value });
            }
        }
    }

    internal static class JSONMembers
    {
        private static readonly ConcurrentDictionary<Type, List<JSONMember>> WriteMembers = new ConcurrentDictionary<Type, List<JSONMember>>();
        private static readonly ConcurrentDictionary<Type, Dictionary<string, JSONMember>> ReadMembers = new ConcurrentDictionary<Type, Dictionary<string, JSONMember>>();

        // Public instance fields and public readable properties, in declaration order, for writing.
        public static List<JSONMember> ForWriting(Type type)
        {
            return WriteMembers.GetOrAdd(type, t =>
            {
                List<JSONMember> list = new List<JSONMember>();
                foreach (JSONMember member in Collect(t))
                {
                    if (member.CanRead)
                    {
                        list.Add(member);
                    }
                }

                return list;
            });
        }

        // Public instance fields and public properties with a setter of any access, by JSON name, for reading.
        public static Dictionary<string, JSONMember> ForReading(Type type)
        {
            return ReadMembers.GetOrAdd(type, t =>
            {
                Dictionary<string, JSONMember> map = new Dictionary<string, JSONMember>(StringComparer.Ordinal);
                foreach (JSONMember member in Collect(t))
                {
                    if (member.CanWrite && !map.ContainsKey(member.Name))
                    {
                        map.Add(member.Name, member);
                    }
                }

                return map;
            });
        }

        private static List<JSONMember> Collect(Type type)
        {
            List<JSONMember> list = new List<JSONMember>();
            HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public;

            foreach (FieldInfo field in type.GetFields(flags))
            {
                if (field.IsDefined(typeof(IgnoreDataMemberAttribute), true) || !seen.Add(field.Name))
                {
                    continue;
                }

                list.Add(new JSONMember
                {
                    Name = GetJsonName(field, field.Name),
                    Type = field.FieldType,
                    Field = field
                });
            }

            foreach (PropertyInfo property in type.GetProperties(flags))
            {
                if (property.GetIndexParameters().Length > 0 || property.IsDefined(typeof(IgnoreDataMemberAttribute), true) || !seen.Add(property.Name))
                {
                    continue;
                }

                MethodInfo getter = property.GetGetMethod(false);
                MethodInfo setter = property.GetSetMethod(true);
                if (setter == null && property.DeclaringType != null && property.DeclaringType != property.ReflectedType)
                {
                    // A private setter declared in a base class is only visible from that class.
                    PropertyInfo declared = property.DeclaringType.GetProperty(property.Name, flags | BindingFlags.DeclaredOnly);
                    setter = declared?.GetSetMethod(true);
                }

                list.Add(new JSONMember
                {
                    Name = GetJsonName(property, property.Name),
                    Type = property.PropertyType,
                    Property = property,
                    Getter = getter,
                    Setter = setter
                });
            }

            return list;
        }

        private static string GetJsonName(MemberInfo member, string fallback)
        {
            DataMemberAttribute dataMember = member.GetCustomAttribute<DataMemberAttribute>(true);
            if (dataMember != null && !string.IsNullOrEmpty(dataMember.Name))
            {
                return dataMember.Name;
            }

            return fallback;
        }
    }
}
