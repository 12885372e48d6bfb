// Part of the Ceras replacement: the built-in formatter of enums (the underlying value as a zigzag varint).
using System;
using System.Runtime.CompilerServices;
using Ceras.Memory;

namespace Ceras.Formatters
{
    internal sealed class EnumFormatter<T> : IFormatter<T> where T : struct, Enum
    {
        public void Serialize(ref byte[] buffer, ref int offset, T value)
        {
            long raw;
            switch (Unsafe.SizeOf<T>())
            {
                case 1: raw = Unsafe.As<T, sbyte>(ref value); break;
                case 2: raw = Unsafe.As<T, short>(ref value); break;
                case 4: raw = Unsafe.As<T, int>(ref value); break;
                default: raw = Unsafe.As<T, long>(ref value); break;
            }
            BinaryEncoding.WriteVarInt64(ref buffer, ref offset, raw);
        }

        public void Deserialize(byte[] buffer, ref int offset, ref T value)
        {
            switch (Unsafe.SizeOf<T>())
            {
                case 1: Unsafe.As<T, sbyte>(ref value) = (sbyte)BinaryEncoding.ReadVarInt64InRange(buffer, ref offset, sbyte.MinValue, sbyte.MaxValue); break;
                case 2: Unsafe.As<T, short>(ref value) = (short)BinaryEncoding.ReadVarInt64InRange(buffer, ref offset, short.MinValue, short.MaxValue); break;
                case 4: Unsafe.As<T, int>(ref value) = (int)BinaryEncoding.ReadVarInt64InRange(buffer, ref offset, int.MinValue, int.MaxValue); break;
                default: Unsafe.As<T, long>(ref value) = BinaryEncoding.ReadVarInt64(buffer, ref offset); break;
            }
        }
    }
}
