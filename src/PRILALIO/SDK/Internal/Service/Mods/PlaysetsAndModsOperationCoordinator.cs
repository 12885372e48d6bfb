/*
 * Coordinates the mods services through one lock object guarding two fields: a sync flag and a
 * count of running reads. A sync claims the flag first, so new reads are refused straight away,
 * and then polls until the read count drains to zero. Reads only increment and decrement the
 * counter. The Execute helpers pair each acquire with a release in a finally block, and they
 * release only after a successful acquire.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Service.Mods
{
    /// <summary>
    /// Keeps a sync apart from the reads and writes of the mods services: any number of reads
    /// may run together, a sync runs alone. A sync that starts waits for the running reads to
    /// finish; a read or second sync that starts while a sync runs is refused with
    /// Mods.SyncOngoing rather than queued.
    /// </summary>
    [Preserve]
    internal class PlaysetsAndModsOperationCoordinator : IPlaysetsAndModsOperationCoordinator
    {
        private readonly object _lock = new object();
        private bool _syncOngoing;
        private int _readsOngoing;

        [Preserve]
        public PlaysetsAndModsOperationCoordinator()
        {
        }

        public bool IsSyncOngoing
        {
            get
            {
                lock (_lock)
                {
                    return _syncOngoing;
                }
            }
        }

        public async Task<Result> TryAcquireSync(CancellationToken cancellationToken = default)
        {
            lock (_lock)
            {
                if (_syncOngoing)
                {
                    return SyncOngoingResult();
                }

                // The flag is set before waiting for reads, so reads that arrive during the wait
                // are refused and cannot starve the sync.
                _syncOngoing = true;
            }

            try
            {
                while (true)
                {
                    lock (_lock)
                    {
                        if (_readsOngoing == 0)
                        {
                            return Result.ResultSuccessful();
                        }
                    }

                    // Polls every 10 ms instead of being signalled. Cancelling this delay throws
                    // OperationCanceledException, which is handled below.
                    await Task.Delay(10, cancellationToken).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                lock (_lock)
                {
                    // A cancelled wait clears the flag, so reads and later syncs are not locked
                    // out by a sync that never started.
                    _syncOngoing = false;
                }

                return new Result
                {
                    Success = false,
                    Error = new Error(Contracts.Enums.Errors.Cancelled.ByUser, "Waiting for the mods operations to finish was cancelled")
                };
            }
        }

        /// <summary>
        /// The token is ignored; the flag is cleared unconditionally.
        /// </summary>
        public void ReleaseSync(CancellationToken cancellationToken = default)
        {
            lock (_lock)
            {
                _syncOngoing = false;
            }
        }

        public Task<Result> TryAcquireRead(CancellationToken cancellationToken = default)
        {
            lock (_lock)
            {
                if (_syncOngoing)
                {
                    return Task.FromResult(SyncOngoingResult());
                }

                _readsOngoing++;
                return Task.FromResult(Result.ResultSuccessful());
            }
        }

        public void ReleaseRead(CancellationToken cancellationToken = default)
        {
            lock (_lock)
            {
                // The guard keeps the counter from going negative if a release has no matching
                // acquire.
                if (_readsOngoing > 0)
                {
                    _readsOngoing--;
                }
            }
        }

        public async Task<T> ExecuteWithSyncLock<T>(Func<Task<T>> func, CancellationToken cancellationToken = default) where T : Result
        {
            Result acquired = await TryAcquireSync(cancellationToken).ConfigureAwait(false);
            if (!acquired.Success)
            {
                // When acquiring fails, the release in finally is never reached, so another sync's
                // flag or the read count is left untouched.
                return Fail<T>(acquired);
            }

            try
            {
                return await func().ConfigureAwait(false);
            }
            finally
            {
                ReleaseSync(cancellationToken);
            }
        }

        public async Task<T> ExecuteIfNotSyncing<T>(Func<Task<T>> func, CancellationToken cancellationToken = default) where T : Result
        {
            Result acquired = await TryAcquireRead(cancellationToken).ConfigureAwait(false);
            if (!acquired.Success)
            {
                return Fail<T>(acquired);
            }

            try
            {
                return await func().ConfigureAwait(false);
            }
            finally
            {
                ReleaseRead(cancellationToken);
            }
        }

        private static Result SyncOngoingResult()
        {
            return new Result
            {
                Success = false,
                Error = new Error(Contracts.Enums.Errors.Mods.SyncOngoing, "A mods sync is running")
            };
        }

        /// <summary>
        /// T has no new() constraint here, so the failure is built by reflection.
        /// </summary>
        private static T Fail<T>(Result failure) where T : Result
        {
            // Activator.CreateInstance(Type) throws MissingMethodException when T has no public
            // parameterless constructor.
            var result = (T)Activator.CreateInstance(typeof(T));
            result.Success = false;
            result.Error = failure.Error;
            result.RequestId = failure.RequestId;
            return result;
        }
    }
}
