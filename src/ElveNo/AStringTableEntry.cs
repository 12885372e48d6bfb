/*
 * Holds one string table row: a key, a value and an Import string.
 */
namespace ElveNo
{
    public struct AStringTableEntry
    {
        public string Key;
        public string Value;
        public string Import;
    }
}
