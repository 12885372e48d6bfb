/*
 * Serializable flag-plus-value structs for float, Vector3, Material, Color and HDR colour
 * settings. Each has an implicit conversion from the generic AToggleData<T> that copies its
 * IsEnabled and Value fields. The colour and HDR colour structs hold the same data and both
 * convert from AToggleData<Color>.
 */
using System;
using UnityEngine;

namespace ElveNo
{
    // Used to turn values on/off in materials
    [System.Serializable]
    public struct AFloatToggleData
    {
        public bool IsEnabled;
        public float Value;

        public AFloatToggleData(bool isEnabled, float value)
        {
            IsEnabled = isEnabled;
            Value = value;
        }

        /// <summary>
        /// Lets an AToggleData&lt;float&gt; be assigned wherever AFloatToggleData is expected, with
        /// no cast.
        /// </summary>
        public static implicit operator AFloatToggleData(AToggleData<float> copyFrom)
        {
            return new AFloatToggleData(copyFrom.IsEnabled, copyFrom.Value);
        }
    }

    [System.Serializable]
    public struct AVector3ToggleData
    {
        public bool IsEnabled;
        public Vector3 Value;

        public AVector3ToggleData(bool isEnabled, Vector3 value)
        {
            IsEnabled = isEnabled;
            Value = value;
        }

        /// <summary>
        /// Copies the flag and the Vector3 value unchanged.
        /// </summary>
        public static implicit operator AVector3ToggleData(AToggleData<Vector3> copyFrom)
        {
            return new AVector3ToggleData(copyFrom.IsEnabled, copyFrom.Value);
        }
    }

    [System.Serializable]
    public struct AMaterialToggleData
    {
        public bool IsEnabled;
        public Material Value;

        public AMaterialToggleData(bool isEnabled, Material value)
        {
            IsEnabled = isEnabled;
            Value = value;
        }

        public static implicit operator AMaterialToggleData(AToggleData<Material> copyFrom)
        {
            // The Material reference is copied, not the material itself.
            return new AMaterialToggleData(copyFrom.IsEnabled, copyFrom.Value);
        }
    }

    [System.Serializable]
    public struct AColorToggleData
    {
        public bool IsEnabled;
        public Color Value;

        public AColorToggleData(bool isEnabled, Color value)
        {
            IsEnabled = isEnabled;
            Value = value;
        }

        public static implicit operator AColorToggleData(AToggleData<Color> copyFrom)
        {
            return new AColorToggleData(copyFrom.IsEnabled, copyFrom.Value);
        }
    }

    [System.Serializable]
    public struct AHDRColorToggleData
    {
        public bool IsEnabled;
        public Color Value;

        public AHDRColorToggleData(bool isEnabled, Color value)
        {
            IsEnabled = isEnabled;
            Value = value;
        }

        /// <summary>
        /// Shares its source type with AColorToggleData, so an AToggleData&lt;Color&gt; converts to
        /// either struct depending on the target type.
        /// </summary>
        public static implicit operator AHDRColorToggleData(AToggleData<Color> copyFrom)
        {
            return new AHDRColorToggleData(copyFrom.IsEnabled, copyFrom.Value);
        }
    }
}
