namespace ElveNo
{
    /// <summary>
    /// Developer switches (from config/devconfig.xml). All are off unless set.
    /// </summary>
    public static class ADevConfig
    {
        /// <summary>
        /// Game values that replace the ones loaded from the game values XML; null for none.
        /// </summary>
        public static AGameValuesWrapper GameValueOverrides = null;

        /// <summary>
        /// Takes a debug snapshot of the game every turn.
        /// </summary>
        public static bool MakeDebugSnapshots = false;

        /// <summary>
        /// Writes the debug snapshots to disk every turn (needs MakeDebugSnapshots).
        /// </summary>
        public static bool OutputRunningGameSnapshot = false;

        /// <summary>
        /// Echoes log lines to the on-screen logger window.
        /// </summary>
        public static bool EnableLoggerWindow = false;
    }
}
