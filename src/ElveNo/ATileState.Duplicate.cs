/*
 * Tile state: a construction slot, the state of each slot, a worker pool, a sprite variation
 * index, and city and recipe names.
 */
using System.Collections.Generic;

namespace ElveNo
{
    public class ATileState
    {

        public ATileSlotState ConstructionSlotState;

        public List<ATileSlotState> TileSlotStates = new List<ATileSlotState>();

        public List<WorkerInfo> WorkerPoolInfo = new List<WorkerInfo>();

        // Indexes into the MasterData.Compendium[GameDataAsset.Workers.GetName()] string entry list of all workers
        public List<int> WorkerPoolData = new List<int>();

        /// <summary>
        /// -1 only when built by the constructor. A zero-initialized instance reads 0 here.
        /// </summary>
        public int SpriteVariationIndex = -1;

        public string CityCenter;
        public string RecipeName;
        }
    }
