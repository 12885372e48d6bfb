/*
 * Holds one option as a pair of strings: a key and a value.
 */
namespace ElveNo
{
    public struct AOptionsValueEntry
    {
        public string Key;
        public string Value;
    }
}
