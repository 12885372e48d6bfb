// Part of the Ceras replacement: the built-in formatters of the primitive types and of string.
using System;
using Ceras.Memory;

namespace Ceras.Formatters
{
    /// <summary>
    /// Integers are varints (signed ones zigzag-encoded), floats are fixed little-endian, a bool is
    /// one byte and a string is a length-prefixed UTF-8 run with a null marker.
    /// </summary>
    internal static class PrimitiveFormatters
    {
        /// <summary>
        /// The built-in formatter of a primitive type or string, or null for any other type.
        /// </summary>
        public static IFormatter Get(Type type)
        {
            if (type == typeof(string)) return new StringFormatter();
            if (type == typeof(bool)) return new BoolFormatter();
            if (type == typeof(byte)) return new ByteFormatter();
            if (type == typeof(short)) return new Int16Formatter();
            if (type == typeof(ushort)) return new UInt16Formatter();
            if (type == typeof(int)) return new Int32Formatter();
            if (type == typeof(uint)) return new UInt32Formatter();
            if (type == typeof(long)) return new Int64Formatter();
            if (type == typeof(ulong)) return new UInt64Formatter();
            if (type == typeof(float)) return new SingleFormatter();
            if (type == typeof(double)) return new DoubleFormatter();
            if (type == typeof(char)) return new CharFormatter();
            return null;
        }
    }

    internal sealed class StringFormatter : IFormatter<string>
    {
        public void Serialize(ref byte[] buffer, ref int offset, string value)
        {
            BinaryEncoding.WriteString(ref buffer, ref offset, value);
        }

        public void Deserialize(byte[] buffer, ref int offset, ref string value)
        {
            value = BinaryEncoding.ReadString(buffer, ref offset);
        }
    }

    internal sealed class BoolFormatter : IFormatter<bool>
    {
        public void Serialize(ref byte[] buffer, ref int offset, bool value)
        {
            BinaryEncoding.WriteByte(ref buffer, ref offset, value ? (byte)1 : (byte)0);
        }

        public void Deserialize(byte[] buffer, ref int offset, ref bool value)
        {
            byte b = BinaryEncoding.ReadByte(buffer, ref offset);
            if (b > 1)
                throw new Ceras.Exceptions.CerasException("Invalid bool value " + b + " before offset " + offset);
            value = b == 1;
        }
    }

    internal sealed class ByteFormatter : IFormatter<byte>
    {
        public void Serialize(ref byte[] buffer, ref int offset, byte value)
        {
            BinaryEncoding.WriteByte(ref buffer, ref offset, value);
        }

        public void Deserialize(byte[] buffer, ref int offset, ref byte value)
        {
            value = BinaryEncoding.ReadByte(buffer, ref offset);
        }
    }

    internal sealed class Int16Formatter : IFormatter<short>
    {
        public void Serialize(ref byte[] buffer, ref int offset, short value)
        {
            BinaryEncoding.WriteVarInt64(ref buffer, ref offset, value);
        }

        public void Deserialize(byte[] buffer, ref int offset, ref short value)
        {
            value = (short)BinaryEncoding.ReadVarInt64InRange(buffer, ref offset, short.MinValue, short.MaxValue);
        }
    }

    internal sealed class UInt16Formatter : IFormatter<ushort>
    {
        public void Serialize(ref byte[] buffer, ref int offset, ushort value)
        {
            BinaryEncoding.WriteVarUInt64(ref buffer, ref offset, value);
        }

        public void Deserialize(byte[] buffer, ref int offset, ref ushort value)
        {
            value = (ushort)BinaryEncoding.ReadVarUInt64InRange(buffer, ref offset, ushort.MaxValue);
        }
    }

    internal sealed class Int32Formatter : IFormatter<int>
    {
        public void Serialize(ref byte[] buffer, ref int offset, int value)
        {
            BinaryEncoding.WriteVarInt64(ref buffer, ref offset, value);
        }

        public void Deserialize(byte[] buffer, ref int offset, ref int value)
        {
            value = (int)BinaryEncoding.ReadVarInt64InRange(buffer, ref offset, int.MinValue, int.MaxValue);
        }
    }

    internal sealed class UInt32Formatter : IFormatter<uint>
    {
        public void Serialize(ref byte[] buffer, ref int offset, uint value)
        {
            BinaryEncoding.WriteVarUInt64(ref buffer, ref offset, value);
        }

        public void Deserialize(byte[] buffer, ref int offset, ref uint value)
        {
            value = (uint)BinaryEncoding.ReadVarUInt64InRange(buffer, ref offset, uint.MaxValue);
        }
    }

    internal sealed class Int64Formatter : IFormatter<long>
    {
        public void Serialize(ref byte[] buffer, ref int offset, long value)
        {
            BinaryEncoding.WriteVarInt64(ref buffer, ref offset, value);
        }

        public void Deserialize(byte[] buffer, ref int offset, ref long value)
        {
            value = BinaryEncoding.ReadVarInt64(buffer, ref offset);
        }
    }

    internal sealed class UInt64Formatter : IFormatter<ulong>
    {
        public void Serialize(ref byte[] buffer, ref int offset, ulong value)
        {
            BinaryEncoding.WriteVarUInt64(ref buffer, ref offset, value);
        }

        public void Deserialize(byte[] buffer, ref int offset, ref ulong value)
        {
            value = BinaryEncoding.ReadVarUInt64(buffer, ref offset);
        }
    }

    internal sealed class SingleFormatter : IFormatter<float>
    {
        public void Serialize(ref byte[] buffer, ref int offset, float value)
        {
            BinaryEncoding.WriteFixed32(ref buffer, ref offset, BitConverter.SingleToUInt32Bits(value));
        }

        public void Deserialize(byte[] buffer, ref int offset, ref float value)
        {
            value = BitConverter.UInt32BitsToSingle(BinaryEncoding.ReadFixed32(buffer, ref offset));
        }
    }

    internal sealed class DoubleFormatter : IFormatter<double>
    {
        public void Serialize(ref byte[] buffer, ref int offset, double value)
        {
            BinaryEncoding.WriteFixed64(ref buffer, ref offset, BitConverter.DoubleToUInt64Bits(value));
        }

        public void Deserialize(byte[] buffer, ref int offset, ref double value)
        {
            value = BitConverter.UInt64BitsToDouble(BinaryEncoding.ReadFixed64(buffer, ref offset));
        }
    }

    internal sealed class CharFormatter : IFormatter<char>
    {
        public void Serialize(ref byte[] buffer, ref int offset, char value)
        {
            BinaryEncoding.WriteVarUInt64(ref buffer, ref offset, value);
        }

        public void Deserialize(byte[] buffer, ref int offset, ref char value)
        {
            value = (char)BinaryEncoding.ReadVarUInt64InRange(buffer, ref offset, char.MaxValue);
        }
    }
}
