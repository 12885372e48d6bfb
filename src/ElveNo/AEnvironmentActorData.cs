using System;
using System.Collections.Generic;

namespace ElveNo
{
    /// <summary>
    /// Settings of the ambient environment actors (birds), read from XML.
    /// </summary>
    [Serializable]
    public class AEnvironmentActorData
    {
        public int MaxEnvironmentActors;
        public int MaxBirdActors;
        public float MinBirdSpawnDelaySeconds;
        public float MaxBirdSpawnDelaySeconds;
        public string BirdRoot;
        public List<string> BirdPaths = new List<string>();
    }
}
