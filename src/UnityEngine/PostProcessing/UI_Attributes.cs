/*
 * Declares four editor-only field attributes for post-processing settings. Each carries data a
 * property drawer can read: a property name with a dirty flag, a float minimum, a method name, or
 * nothing. Because of [Conditional("UNITY_EDITOR")], the compiler drops their uses wherever that
 * symbol is undefined.
 */
using System;
using System.Diagnostics;

namespace UnityEngine.PostProcessing
{
    [Conditional("UNITY_EDITOR")]
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class GetSetAttribute : PropertyAttribute
    {
        public readonly string name;
        public bool dirty;

        public GetSetAttribute(string name)
        {
            this.name = name;
        }
    }

    [Conditional("UNITY_EDITOR")]
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class MinAttribute : PropertyAttribute
    {
        public readonly float min;

        public MinAttribute(float min)
        {
            this.min = min;
        }
    }

    [Conditional("UNITY_EDITOR")]
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class TrackballAttribute : PropertyAttribute
    {
        public readonly string method;

        public TrackballAttribute(string method)
        {
            this.method = method;
        }
    }

    [Conditional("UNITY_EDITOR")]
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class TrackballGroupAttribute : PropertyAttribute
    {
    }
}   // namespace UnityEngine.PostProcessing
