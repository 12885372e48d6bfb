using System;
using System.Threading;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods;

[Preserve]
internal interface IPlaysetsAndModsOperationCoordinator
{
    /// <summary>
    /// This is only a snapshot, since another caller may start a sync right after it reads false.
    /// Hold the lock through TryAcquireSync instead of relying on this check.
    /// </summary>
    bool IsSyncOngoing { get; }

    /// <summary>
    /// Try to ACQUIRE a LOCK which prevents a Sync or Read operation from running at the same time as all other Syncs and Reads.
    /// Use finally to guarantee the LOCK is RELEASED once the Sync is finished!
    /// </summary>
    Task<Result> TryAcquireSync(CancellationToken cancellationToken = default);
    /// <summary>
    /// RELEASES the LOCK which was acquired by calling <see cref="TryAcquireSync"/>
    /// Only call this once after a Sync and within a finally block to guarantee it is called!
    /// </summary>
    void ReleaseSync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Like TryAcquireSync, each successful acquire should be paired with exactly one ReleaseRead
    /// in a finally block.
    /// </summary>
    Task<Result> TryAcquireRead(CancellationToken cancellationToken = default);
    void ReleaseRead(CancellationToken cancellationToken = default);

    Task<T> ExecuteWithSyncLock<T>(Func<Task<T>> func, CancellationToken cancellationToken = default) where T : Result;
    Task<T> ExecuteIfNotSyncing<T>(Func<Task<T>> func, CancellationToken cancellationToken = default) where T : Result;
}
