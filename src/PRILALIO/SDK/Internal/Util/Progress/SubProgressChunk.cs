using System;

namespace PRILALIO.SDK.Internal.Util.Progress
{
    /// <summary>
    /// A counter-based chunk whose progress only grows through RecordProgress, never past a reset.
    /// </summary>
    internal class SubProgressChunk : ISubProgressChunk
    {
        private readonly Action? _onProgressChanged;

        /// <inheritDoc />
        public ulong Max { get; }

        /// <inheritdoc />
        public ulong Current { get; private set; }

        /// <summary>
        /// Construct a new Sub Progress Chunk object
        /// </summary>
        /// <param name="max">The maximum value for completion of this chunk</param>
        /// <param name="onProgressChanged">An <see cref="Action"/> subscribed to progress notifications</param>
        public SubProgressChunk(ulong max, Action? onProgressChanged = null)
        {
            _onProgressChanged = onProgressChanged;
            Max = max;
        }

        /// <inheritdoc />
        public void RecordProgress(ulong increment)
        {
            // Current is not clamped to Max, so overshooting increments can push this chunk's
            // share above its worth.
            Current += increment;
            // Notifies after updating, so the handler reads the new Current.
            _onProgressChanged?.Invoke();
        }
    }
}
