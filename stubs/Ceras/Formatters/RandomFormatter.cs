// Part of the Ceras replacement: stores the exact state of a System.Random, so a loaded game draws the same numbers.
using System;
using System.Reflection;
using Ceras.Exceptions;
using Ceras.Memory;

namespace Ceras.Formatters
{
    /// <summary>
    /// System.Random keeps its state in a private implementation object: a seeded one
    /// (new Random(seed)) holds a 56-int seed array and two indices, an unseeded one holds the
    /// xoshiro words. A kind byte (0 seeded, 1 unseeded) is followed by that state; the instance is
    /// created of the same kind and its state overwritten.
    /// </summary>
    internal sealed class RandomFormatter : IFormatter<Random>, IInstanceFactory
    {
        const BindingFlags cFieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        const byte cKindSeeded = 0;
        const byte cKindUnseeded = 1;
        static readonly string[] cUnseededFields = { "_s0", "_s1", "_s2", "_s3" };

        static readonly FieldInfo s_implField = typeof(Random).GetField("_impl", cFieldFlags);

        static object GetImpl(Random value)
        {
            object impl = s_implField?.GetValue(value);
            if (impl == null)
                throw new CerasException("The state of System.Random is not reachable on this runtime");
            return impl;
        }

        static FieldInfo GetField(Type type, string name)
        {
            FieldInfo field = type.GetField(name, cFieldFlags);
            if (field == null)
                throw new CerasException("The state of System.Random is not reachable on this runtime (" + type.FullName + "." + name + ")");
            return field;
        }

        static byte GetKind(object impl)
        {
            Type implType = impl.GetType();
            if (implType.GetField("_prng", cFieldFlags) != null)
                return cKindSeeded;
            if (implType.GetField(cUnseededFields[0], cFieldFlags) != null)
                return cKindUnseeded;
            throw new CerasException("Cannot store the state of a System.Random using " + implType.FullName);
        }

        public object CreateInstance(byte[] buffer, int offset)
        {
            byte kind = BinaryEncoding.ReadByte(buffer, ref offset);
            if (kind == cKindSeeded)
                return new Random(0);
            if (kind == cKindUnseeded)
                return new Random();
            throw new CerasException("Unknown System.Random kind " + kind);
        }

        public void Serialize(ref byte[] buffer, ref int offset, Random value)
        {
            object impl = GetImpl(value);
            byte kind = GetKind(impl);
            BinaryEncoding.WriteByte(ref buffer, ref offset, kind);
            Type implType = impl.GetType();
            if (kind == cKindSeeded)
            {
                FieldInfo prngField = GetField(implType, "_prng");
                object prng = prngField.GetValue(impl);
                Type prngType = prng.GetType();
                int[] seedArray = (int[])GetField(prngType, "_seedArray").GetValue(prng);
                BinaryEncoding.WriteVarUInt64(ref buffer, ref offset, (ulong)seedArray.Length);
                for (int i = 0; i < seedArray.Length; i++)
                    BinaryEncoding.WriteVarInt64(ref buffer, ref offset, seedArray[i]);
                BinaryEncoding.WriteVarInt64(ref buffer, ref offset, (int)GetField(prngType, "_inext").GetValue(prng));
                BinaryEncoding.WriteVarInt64(ref buffer, ref offset, (int)GetField(prngType, "_inextp").GetValue(prng));
            }
            else
            {
                foreach (string name in cUnseededFields)
                    BinaryEncoding.WriteFixed64(ref buffer, ref offset, Convert.ToUInt64(GetField(implType, name).GetValue(impl)));
            }
        }

        public void Deserialize(byte[] buffer, ref int offset, ref Random value)
        {
            byte kind = BinaryEncoding.ReadByte(buffer, ref offset);
            if (value == null)
                value = kind == cKindSeeded ? new Random(0) : new Random();
            object impl = GetImpl(value);
            if (GetKind(impl) != kind)
                throw new CerasException("Stored System.Random kind " + kind + " does not match the instance");
            Type implType = impl.GetType();
            if (kind == cKindSeeded)
            {
                FieldInfo prngField = GetField(implType, "_prng");
                object prng = prngField.GetValue(impl);
                Type prngType = prng.GetType();
                int[] seedArray = (int[])GetField(prngType, "_seedArray").GetValue(prng);
                int length = BinaryEncoding.ReadLength(buffer, ref offset);
                if (length != seedArray.Length)
                    throw new CerasException("Stored System.Random state has " + length + " words, expected " + seedArray.Length);
                for (int i = 0; i < length; i++)
                    seedArray[i] = (int)BinaryEncoding.ReadVarInt64InRange(buffer, ref offset, int.MinValue, int.MaxValue);
                // The indices live in a struct: set them on the boxed copy, then store it back.
                GetField(prngType, "_inext").SetValue(prng, (int)BinaryEncoding.ReadVarInt64InRange(buffer, ref offset, 0, length));
                GetField(prngType, "_inextp").SetValue(prng, (int)BinaryEncoding.ReadVarInt64InRange(buffer, ref offset, 0, length));
                prngField.SetValue(impl, prng);
            }
            else
            {
                foreach (string name in cUnseededFields)
                {
                    FieldInfo field = GetField(implType, name);
                    field.SetValue(impl, Convert.ChangeType(BinaryEncoding.ReadFixed64(buffer, ref offset), field.FieldType));
                }
            }
        }
    }
}
