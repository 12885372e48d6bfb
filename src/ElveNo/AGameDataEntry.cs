/*
 * A string key paired with a float value.
 */
namespace ElveNo
{
    public class AGameDataEntry
    {
        public string Key;
        public float Value;
    }
}
