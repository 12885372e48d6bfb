using System.Collections.Generic;

namespace ElveNo {

    // A tile we need to place when we set up a biome environment
    public class ABiomePlacementEntry {
        /// <summary>
        /// Holds several data entries so that one set of tiles can draw from a pool of them by
        /// chance.
        /// </summary>
        public List<ABiomeDataEntry> DataEntry;  // list is in case we pool more than one biome data for a set of tiles for a chance (like houses)
        public ATileCoord Coord;
    }
    
    // List of tiles that should have a biome data attached to them for this player starting position
    public class ABiomePlacementSet {
        /// <summary>
        /// Identifies this player's start-position set.
        /// </summary>
        public string CacheKey;
        public List<ABiomePlacementEntry> Entries;
    }
}
