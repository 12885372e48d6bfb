namespace ElveNo
{
    /// <summary>
    /// What a path found at one location: the move result there and whose units stand there.
    /// </summary>
    public class APathLocContents
    {
        public ATileCoord Coords;
        public MoveResult LocationMoveResult;
        public int LocationUnitPlayerNum = -1;

        public APathLocContents(ALocation loc, MoveResult moveResult)
        {
            Coords = loc.TileCoord;
            LocationMoveResult = moveResult;
        }
    }
}
