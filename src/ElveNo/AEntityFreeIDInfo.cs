using System;

namespace ElveNo
{
    /// <summary>
    /// Next free instance ID for an entity type (saved with the game state).
    /// </summary>
    [Serializable]
    public class AEntityFreeIDInfo
    {
        public int FreeID;
        public string TypeID;
    }
}
