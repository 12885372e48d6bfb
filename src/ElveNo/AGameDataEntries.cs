
namespace ElveNo
{
  // serializable class designed to hold game data (replacing the dictionary)
  [System.Serializable]
  public class AGameDataEntry
  {
    // value and amount
    public string Key;
    public float Value;
  }

  // this version holds strings instead of floats
  [System.Serializable]
  public class AGameDataStringEntry
  {
    // value and amount
    public string Key;
    public string Value;
  }
}
