/*
 * One tile slot: its modifier, worker type, slot position and worker data string.
 */
namespace ElveNo
{
    public class ATileSlotState
    {
        public TileSlotModifier WorkerSlotModifier;

        public WorkerType WorkerSlot;

        public int SlotIndex;
        public string WorkerData;
    }
}
