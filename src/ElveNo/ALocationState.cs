/*
 * Serializable snapshot of one map location that holds its game data, coordinates, terrain, roads,
 * sculpting and visibility as plain fields and lists for saving.
 */
using System;
using System.Collections.Generic;

namespace ElveNo
{
    /// <summary>
    /// Save state of one ALocation (fields in the order of ALocationStateFormatter).
    /// </summary>
    [Serializable]
    public class ALocationState
    {
        public AGameDataState GameData;
        public ATileCoord TileCoord;
        public bool BlockMovement;
        /// <summary>
        /// The lists start empty, not null, so a new state can be filled and read without null
        /// checks.
        /// </summary>
        public List<ADecorRemovalZoneState> DecorSocketRemovalZones = new List<ADecorRemovalZoneState>();
        public List<ARoadTrackerEntry> RoadTrackers = new List<ARoadTrackerEntry>();
        public List<ATerrainChunkRegenData> ChunkSculptStates = new List<ATerrainChunkRegenData>();
        public List<int> EdgeInfoState = new List<int>();
        public List<int> IsVisibleStorageCount = new List<int>();
        public List<int> IsVisibleStoragePlayers = new List<int>();
        public List<int> TransportRegionPlayers = new List<int>();
        public List<int> TransportRegionValues = new List<int>();
        public List<string> IndexedMeshIDs = new List<string>();
        public int PlayerNum;
        public int TerrainVariation;
        public string ID;
        public string TerrainType;
        public ushort RoadState;
        /// <summary>
        /// A single 64-bit field, so whatever is packed into it is limited to 64 bits.
        /// </summary>
        public ulong IsRevealedStorage;
    }
}
