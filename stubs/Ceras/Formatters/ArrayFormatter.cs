// Part of the Ceras replacement: the built-in content formatter of one-dimensional arrays.
using Ceras.Memory;

namespace Ceras.Formatters
{
    /// <summary>
    /// The length, then each item. The instance is created from the stored length.
    /// </summary>
    internal sealed class ArrayFormatter<TItem> : IFormatter<TItem[]>, IInstanceFactory
    {
        IFormatter<TItem> _itemFormatter;

        public object CreateInstance(byte[] buffer, int offset)
        {
            return new TItem[BinaryEncoding.ReadLength(buffer, ref offset)];
        }

        public void Serialize(ref byte[] buffer, ref int offset, TItem[] value)
        {
            BinaryEncoding.WriteVarUInt64(ref buffer, ref offset, (ulong)value.Length);
            for (int i = 0; i < value.Length; i++)
                _itemFormatter.Serialize(ref buffer, ref offset, value[i]);
        }

        public void Deserialize(byte[] buffer, ref int offset, ref TItem[] value)
        {
            int length = BinaryEncoding.ReadLength(buffer, ref offset);
            if (value == null || value.Length != length)
                value = new TItem[length];
            for (int i = 0; i < length; i++)
                _itemFormatter.Deserialize(buffer, ref offset, ref value[i]);
        }
    }
}
