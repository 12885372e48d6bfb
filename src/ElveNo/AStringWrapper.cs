/*
 * Wraps a string and remembers its emptiness and the results of splitting it on each character, so
 * repeated GetSplit calls on the same separator reuse one array until Set replaces the value.
 */
using System.Collections.Generic;

namespace ElveNo
{
    public class AStringWrapper
    {
        private string _value;
        public string Value { get { return _value; } }
        public bool IsEmpty;
        private Dictionary<char, string[]> SplitCache = new Dictionary<char, string[]>();

        public AStringWrapper(string v)
        {
            Set(v);
        }

        public void Set(string v)
        {
            _value = v;
            IsEmpty = string.IsNullOrEmpty(v);
            // Cached splits belong to the old value, so they must be dropped here.
            SplitCache.Clear();
        }

        /// <summary>
        /// The cached array is returned to every caller for that separator, so callers must not
        /// modify it.
        /// </summary>
        public string[] GetSplit(char splitChar)
        {
            string[] retval;
            if (SplitCache.TryGetValue(splitChar, out retval))
            {
                return retval;
            }
            else
            {
                var chars = new char[] { splitChar };
                string[] parts = _value.Split(chars);
                SplitCache.Add(splitChar, parts);
                return parts;
            }
        }
    }
}
