// Part of the Ceras replacement: the built-in formatter of dictionary entries (key, then value).
using System.Collections.Generic;

namespace Ceras.Formatters
{
    internal sealed class KeyValuePairFormatter<TKey, TValue> : IFormatter<KeyValuePair<TKey, TValue>>
    {
        IFormatter<TKey> _keyFormatter;
        IFormatter<TValue> _valueFormatter;

        public void Serialize(ref byte[] buffer, ref int offset, KeyValuePair<TKey, TValue> value)
        {
            _keyFormatter.Serialize(ref buffer, ref offset, value.Key);
            _valueFormatter.Serialize(ref buffer, ref offset, value.Value);
        }

        public void Deserialize(byte[] buffer, ref int offset, ref KeyValuePair<TKey, TValue> value)
        {
            TKey key = default;
            TValue item = default;
            _keyFormatter.Deserialize(buffer, ref offset, ref key);
            _valueFormatter.Deserialize(buffer, ref offset, ref item);
            value = new KeyValuePair<TKey, TValue>(key, item);
        }
    }
}
