/*
 * A string key paired with a string value.
 */
namespace ElveNo
{
    public class AGameDataStringEntry
    {
        public string Key;
        public string Value;
    }
}
