namespace PRILALIO.SDK.Internal.Util.Progress;

/// <summary>
/// This represents one part of the full progress. For example, file downloader
/// may create this progress chunk object with Max being a file size in bytes.
/// </summary>
internal interface ISubProgressChunk
{
    /// <summary>
    /// This can be used for the chunk value. o.e file size in bytes.
    /// </summary>
    public ulong Max { get; }

    /// <summary>
    /// Represents current value. o.e file size in bytes.
    /// </summary>
    public ulong Current { get; }

    /// <summary>
    /// Records progress change. For example, you can record here how many bytes we done streaming.
    /// </summary>
    /// <param name="increment">How much we progressed since last recorded value.</param>
    public void RecordProgress(ulong increment);
}
