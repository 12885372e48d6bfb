// Part of the Ceras replacement: the built-in content formatter of List, HashSet, Dictionary and their subclasses.
using System.Collections.Generic;
using Ceras.Memory;

namespace Ceras.Formatters
{
    /// <summary>
    /// The count, then each item in enumeration order (a dictionary's items are key/value pairs).
    /// Reading clears the given collection and adds the items back.
    /// </summary>
    internal sealed class CollectionFormatter<TCollection, TItem> : IFormatter<TCollection> where TCollection : ICollection<TItem>
    {
        IFormatter<TItem> _itemFormatter;

        public void Serialize(ref byte[] buffer, ref int offset, TCollection value)
        {
            BinaryEncoding.WriteVarUInt64(ref buffer, ref offset, (ulong)value.Count);
            foreach (TItem item in value)
                _itemFormatter.Serialize(ref buffer, ref offset, item);
        }

        public void Deserialize(byte[] buffer, ref int offset, ref TCollection value)
        {
            value.Clear();
            int count = BinaryEncoding.ReadLength(buffer, ref offset);
            if (value is List<TItem> list && list.Capacity < count)
                list.Capacity = count;
            for (int i = 0; i < count; i++)
            {
                TItem item = default;
                _itemFormatter.Deserialize(buffer, ref offset, ref item);
                value.Add(item);
            }
        }
    }
}
