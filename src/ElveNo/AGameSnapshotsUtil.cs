using System;

namespace ElveNo
{
    /// <summary>
    /// Fills the debug snapshot collection of a game (see ADevConfig.MakeDebugSnapshots).
    /// </summary>
    public static class AGameSnapshotsUtil
    {
        public static AGameSnapshot CreateSnapshotCollection(AGame game)
        {
            throw new NotImplementedException("unwritten: AGameSnapshotsUtil.CreateSnapshotCollection");
        }

        public static void TakeTurnSnapshot(AGameSnapshot snapshots, AGame game)
        {
            throw new NotImplementedException("unwritten: AGameSnapshotsUtil.TakeTurnSnapshot");
        }
    }
}
