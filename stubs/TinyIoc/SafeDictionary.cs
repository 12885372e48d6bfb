// Replacement for TinyIoC's SafeDictionary: a dictionary guarded by a lock.
using System.Collections.Generic;

namespace External.TinyIoc
{
    public class SafeDictionary<TKey, TValue>
    {
        private readonly object padlock = new object();
        private readonly Dictionary<TKey, TValue> dictionary = new Dictionary<TKey, TValue>();

        public TValue this[TKey key]
        {
            set
            {
                lock (padlock)
                {
                    // Unlike TinyIoC, a replaced IDisposable value is not disposed here.
                    dictionary[key] = value;
                }
            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (padlock)
            {
                return dictionary.TryGetValue(key, out value);
            }
        }
    }
}
