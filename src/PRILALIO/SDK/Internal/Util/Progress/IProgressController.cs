using System;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Internal.Enums;
using PRILALIO.SDK.Network.Models;
using TransferStatus = PRILALIO.SDK.Network.Models.TransferStatus;

namespace PRILALIO.SDK.Internal.Util.Progress;

/// <summary>
/// Interface for progress controllers.
/// Progress controller system is used to track progress of multiple concurrently running tasks in real-time.
/// It has the ability to create cumulative progress for a single task using multiple progress chunks.
/// </summary>
internal interface IProgressController
{
    /// <summary>
    /// Totals from GetTotalProgress are percentages from 0 to 100, not fractions from 0 to 1.
    /// Chunks record increments, not absolute values. For example, a chunk with Max 1000 given
    /// RecordProgress(250) three times has Current 750.
    /// </summary>
    public event EventHandler<float>? ProgressChanged;
    /// <summary>
    /// Returns reference to this object that has created this specific progress controller instance.
    /// You should place here the name of the method or class that has created this object.
    /// This will help debugging.
    /// </summary>
    public string Reference { get; }

    /// <summary>
    /// Gets total progress from all progress chunks. This is percentage from 0 to 100.
    /// Value is updated whenever some progress chunk progress changes.
    /// </summary>
    /// <returns>Value from 0 to 100</returns>
    public float GetTotalProgress();

    /// <summary>
    /// Gets or creates unique progress chunk to which you can populate progress.
    /// </summary>
    /// <param name="max">You can put here size of something, o.e size of a file in bytes.</param>
    /// <returns>Unique progress chunk instance object.</returns>
    public ISubProgressChunk GetSubProcessChunk(ulong max);

    /// <summary>
    /// Gets the transfer status that you can send to C# SDK as a result value, so that client
    /// knows which download status to track.
    /// </summary>
    /// <returns>Transfer status of the download that you are doing.</returns>
    public Network.Models.TransferStatus GetTransferStatus(
        ETransferType transferType = ETransferType.Download,
        ETransferServiceType serviceType = ETransferServiceType.NotSpecified, string? id = null);
}
