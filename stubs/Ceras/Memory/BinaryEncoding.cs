// Part of the Ceras replacement: the byte-level encoding (varints, zigzag, fixed widths, UTF-8 strings).
using System;
using System.Buffers.Binary;
using System.Text;
using Ceras.Exceptions;

namespace Ceras.Memory
{
    /// <summary>
    /// Writes grow the buffer as needed (it may be replaced); reads check the bounds and throw
    /// CerasException on truncated or malformed data.
    /// </summary>
    internal static class BinaryEncoding
    {
        public static void EnsureCapacity(ref byte[] buffer, int offset, int size)
        {
            if (buffer == null)
            {
                buffer = new byte[Math.Max(256, offset + size)];
                return;
            }
            int needed = offset + size;
            if (needed > buffer.Length)
            {
                int newSize = Math.Max(needed, buffer.Length * 2);
                Array.Resize(ref buffer, newSize);
            }
        }

        static void Require(byte[] buffer, int offset, int size)
        {
            if (buffer == null || offset < 0 || size < 0 || offset > buffer.Length - size)
                throw new CerasException("Unexpected end of data at offset " + offset);
        }

        public static void WriteByte(ref byte[] buffer, ref int offset, byte value)
        {
            EnsureCapacity(ref buffer, offset, 1);
            buffer[offset++] = value;
        }

        public static byte ReadByte(byte[] buffer, ref int offset)
        {
            Require(buffer, offset, 1);
            return buffer[offset++];
        }

        public static void WriteVarUInt64(ref byte[] buffer, ref int offset, ulong value)
        {
            EnsureCapacity(ref buffer, offset, 10);
            while (value >= 0x80)
            {
                buffer[offset++] = (byte)(value | 0x80);
                value >>= 7;
            }
            buffer[offset++] = (byte)value;
        }

        public static ulong ReadVarUInt64(byte[] buffer, ref int offset)
        {
            ulong result = 0;
            for (int shift = 0; shift < 70; shift += 7)
            {
                byte b = ReadByte(buffer, ref offset);
                if (shift == 63 && b > 1)
                    break;
                result |= (ulong)(b & 0x7F) << shift;
                if ((b & 0x80) == 0)
                    return result;
            }
            throw new CerasException("Malformed variable-length number before offset " + offset);
        }

        public static void WriteVarInt64(ref byte[] buffer, ref int offset, long value)
        {
            WriteVarUInt64(ref buffer, ref offset, (ulong)((value << 1) ^ (value >> 63)));
        }

        public static long ReadVarInt64(byte[] buffer, ref int offset)
        {
            ulong raw = ReadVarUInt64(buffer, ref offset);
            return (long)(raw >> 1) ^ -(long)(raw & 1);
        }

        /// <summary>
        /// A signed value that must fit the range [min, max] once read.
        /// </summary>
        public static long ReadVarInt64InRange(byte[] buffer, ref int offset, long min, long max)
        {
            long value = ReadVarInt64(buffer, ref offset);
            if (value < min || value > max)
                throw new CerasException("Stored number " + value + " is out of range before offset " + offset);
            return value;
        }

        public static ulong ReadVarUInt64InRange(byte[] buffer, ref int offset, ulong max)
        {
            ulong value = ReadVarUInt64(buffer, ref offset);
            if (value > max)
                throw new CerasException("Stored number " + value + " is out of range before offset " + offset);
            return value;
        }

        /// <summary>
        /// A count or length; it cannot exceed the bytes left, so bad data cannot force a huge
        /// allocation.
        /// </summary>
        public static int ReadLength(byte[] buffer, ref int offset)
        {
            ulong value = ReadVarUInt64(buffer, ref offset);
            if (value > (ulong)(buffer.Length - offset))
                throw new CerasException("Stored length " + value + " exceeds the remaining data at offset " + offset);
            return (int)value;
        }

        public static void WriteFixed32(ref byte[] buffer, ref int offset, uint value)
        {
            EnsureCapacity(ref buffer, offset, 4);
            BinaryPrimitives.WriteUInt32LittleEndian(buffer.AsSpan(offset), value);
            offset += 4;
        }

        public static uint ReadFixed32(byte[] buffer, ref int offset)
        {
            Require(buffer, offset, 4);
            uint value = BinaryPrimitives.ReadUInt32LittleEndian(buffer.AsSpan(offset));
            offset += 4;
            return value;
        }

        public static void WriteFixed64(ref byte[] buffer, ref int offset, ulong value)
        {
            EnsureCapacity(ref buffer, offset, 8);
            BinaryPrimitives.WriteUInt64LittleEndian(buffer.AsSpan(offset), value);
            offset += 8;
        }

        public static ulong ReadFixed64(byte[] buffer, ref int offset)
        {
            Require(buffer, offset, 8);
            ulong value = BinaryPrimitives.ReadUInt64LittleEndian(buffer.AsSpan(offset));
            offset += 8;
            return value;
        }

        /// <summary>
        /// Byte count + 1 (0 for null), then the UTF-8 bytes.
        /// </summary>
        public static void WriteString(ref byte[] buffer, ref int offset, string value)
        {
            if (value == null)
            {
                WriteVarUInt64(ref buffer, ref offset, 0);
                return;
            }
            int byteCount = Encoding.UTF8.GetByteCount(value);
            WriteVarUInt64(ref buffer, ref offset, (ulong)byteCount + 1);
            EnsureCapacity(ref buffer, offset, byteCount);
            offset += Encoding.UTF8.GetBytes(value, 0, value.Length, buffer, offset);
        }

        public static string ReadString(byte[] buffer, ref int offset)
        {
            ulong header = ReadVarUInt64(buffer, ref offset);
            if (header == 0)
                return null;
            ulong byteCount = header - 1;
            if (byteCount > (ulong)(buffer.Length - offset))
                throw new CerasException("Stored string length " + byteCount + " exceeds the remaining data at offset " + offset);
            string value = Encoding.UTF8.GetString(buffer, offset, (int)byteCount);
            offset += (int)byteCount;
            return value;
        }
    }
}
