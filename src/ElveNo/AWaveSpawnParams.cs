using System;

namespace ElveNo
{
    /// <summary>
    /// Parameters for spawning water waves.
    /// </summary>
    [Serializable]
    public class AWaveSpawnParams
    {
    }
}
