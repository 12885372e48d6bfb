using System.Collections.Generic;

namespace ElveNo
{
    /// <summary>
    /// The contents of every location a path search visited, by coord hash.
    /// </summary>
    public class APathContents
    {
        public Dictionary<int, APathLocContents> PathLocations = new Dictionary<int, APathLocContents>();

        public void AddOrUpdateLocationContents(APathLocContents contents)
        {
            PathLocations[contents.Coords.GetHashCode()] = contents;
        }
    }
}
