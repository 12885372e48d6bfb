/*
 * Runs a two-way sync of cached playsets against the backend, plus a cleanup that drops subscribed
 * mods the backend has withdrawn. Sync and SyncPlayset both go through SyncPlaysets, which checks
 * login, takes the coordinator's exclusive sync lock and publishes ModSyncStatusChanged around the
 * work. Inside the lock, PushUp runs first unless the direction is Downstream, and PullDown runs
 * next unless it is Upstream. A playset's UpdatedSyncedWithBackend timestamp and the cache's dirty
 * flags are the shared state. A null timestamp means the playset was never sent, a dirty flag
 * means it has unsent edits, and both passes update them after each playset succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using PRILALIO.SDK.Contracts.Service.Mods.Result;
using PRILALIO.SDK.Events;
using PRILALIO.SDK.Internal.Events.Mods;
using PRILALIO.SDK.Internal.Service.Mods.Helpers;
using PRILALIO.SDK.Internal.Service.Mods.Models;
using PRILALIO.SDK.Internal.Mapper;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Service.Mods
{
    /// <summary>
    /// Syncs the cached playsets with the backend's. Upstream, every playset changed locally is
    /// sent: a playset the backend does not know yet is created there and takes the backend's
    /// id; its name, subscribed mods, enabled states and load order are set to the local ones.
    /// Downstream, every backend playset is taken over with its subscribed mods (installing
    /// the versions that are missing), except local playsets with unsent changes, which a
    /// forced downstream sync overwrites too; synced playsets gone from the backend are
    /// removed. Default goes upstream, then downstream. WIP and unmanaged mods stay local.
    /// </summary>
    [Preserve]
    internal class PlaysetAndModsSyncService : IPlaysetAndModsSyncService
    {
        private readonly IModsBackendApiService _backend;
        private readonly IModsCache _cache;
        private readonly IModsDownloaderService _downloader;
        private readonly IPlaysetsAndModsOperationCoordinator _coordinator;
        /// <summary>
        /// Held as the concrete Context. If the injected context is not a Context, this is null,
        /// LoggedIn returns false, and every public operation returns the NotLoggedIn failure.
        /// </summary>
        private readonly Context _context;
        private readonly IInternalEventHub _eventHub;
        private readonly ILogger _logger;

        [Preserve]
        public PlaysetAndModsSyncService(IModsBackendApiService backend, IModsCache cache, IModsDownloaderService downloader,
            IPlaysetsAndModsOperationCoordinator coordinator, IContext context, IInternalEventHub eventHub = null, ILogger logger = null)
        {
            _backend = backend;
            _cache = cache;
            _downloader = downloader;
            _coordinator = coordinator;
            _context = context as Context;
            _eventHub = eventHub;
            _logger = logger;
        }

        /// <summary>
        /// A null playset id means every playset in both passes, and it also enables the removal of
        /// synced playsets that are gone from the backend.
        /// </summary>
        public Task<Result> Sync(SyncDirection syncDirection = SyncDirection.Default, FlowData? flowData = null)
        {
            return SyncPlaysets(null, syncDirection, new FlowData(flowData));
        }

        public Task<Result> SyncPlayset(int playsetId, SyncDirection syncDirection, FlowData? flowData = null)
        {
            return SyncPlaysets(playsetId, syncDirection, new FlowData(flowData));
        }

        /// <summary>
        /// The backend list fetched here is used only for conflict detection. The push itself does
        /// not read it, because an Upstream sync never runs PullDown.
        /// </summary>
        public async Task<PlaysetSyncResult> AutomaticUpstreamSync(FlowData? flowData = null)
        {
            var fd = new FlowData(flowData);
            if (!await LoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<PlaysetSyncResult>();
            }

            ListAllPlaysetsResult online = await _backend.ListAllPlaysets(fd).ConfigureAwait(false);
            if (!online.Success)
            {
                return online.CastTo<PlaysetSyncResult>();
            }

            // Conflicts must be collected before the push, because PushUp resets the dirty flags
            // and the sync timestamps that DetectSyncConflicts relies on. The conflicts are only
            // reported; the push still overwrites the backend with the local state.
            PlaysetSyncConflict[] conflicts = await DetectSyncConflicts(online, fd).ConfigureAwait(false);
            Result synced = await Sync(SyncDirection.Upstream, fd).ConfigureAwait(false);
            return new PlaysetSyncResult
            {
                Success = synced.Success,
                Error = synced.Error,
                RequestId = synced.RequestId,
                PlaysetSyncConflicts = conflicts
            };
        }

        /// <summary>
        /// A conflict needs three things: the playset exists locally under its id key, it has
        /// unsent local edits, and the backend copy changed after the last sync. Playsets that
        /// exist only online or only locally never produce a conflict.
        /// </summary>
        public async Task<PlaysetSyncConflict[]> DetectSyncConflicts(ListAllPlaysetsResult onlinePlaysets, FlowData? flowData = null)
        {
            var conflicts = new List<PlaysetSyncConflict>();
            if (onlinePlaysets?.AllPlaysets == null)
            {
                return conflicts.ToArray();
            }

            ChangeTrackedConcurrentDictionary<CachedPlaysetMetaData> local = await _cache.GetAllPlaysets().ConfigureAwait(false);
            foreach (Playset online in onlinePlaysets.AllPlaysets)
            {
                if (!local.TryGetValue(online.PlaysetId.ToString(System.Globalization.CultureInfo.InvariantCulture), out CachedPlaysetMetaData playset)
                    || !await _cache.IsPlaysetDirty(playset.GetKey()).ConfigureAwait(false))
                {
                    continue;
                }

                PlaysetGeneralMetaData general = playset.GeneralDataTracked.TrackedObject;
                // Example: a playset is synced at 10:00 and edited locally, then the backend
                // reports Updated 10:05. Because 10:05 is later than 10:00, it is a conflict. If
                // either timestamp is null, it is never a conflict.
                if (online.Updated != null && general.UpdatedSyncedWithBackend != null && online.Updated > general.UpdatedSyncedWithBackend)
                {
                    conflicts.Add(new PlaysetSyncConflict
                    {
                        OnlinePlayset = new PlaysetSyncConflictMetadata { Id = online.PlaysetId, Name = online.Name, UpdatedDate = online.Updated.Value },
                        LocalPlayset = new PlaysetSyncConflictMetadata { Id = general.Id, Name = general.Name, UpdatedDate = general.Updated ?? DateTime.MinValue }
                    });
                }
            }

            return conflicts.ToArray();
        }

        /// <summary>
        /// Checks every subscribed mod against the backend one by one. Mods in a withdrawn state
        /// are detached from all their playsets and then cleaned out of the cache.
        /// </summary>
        public async Task<Result> CleanupReportedMods(FlowData? flowData = null)
        {
            var fd = new FlowData(flowData);
            if (!await LoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<Result>();
            }

            ChangeTrackedConcurrentDictionary<IMod> mods = await _cache.GetAllMods().ConfigureAwait(false);
            // Iterates a copy of the matching mods, since CleanUpSubscribedMod removes entries
            // while the loop runs.
            foreach (IMod mod in mods.Values.Where(m => m.IsSubscribedMod()).ToList())
            {
                GetDetailsResult details = await _backend.GetDetails(mod.Id, mod.Version, null, fd).ConfigureAwait(false);
                // A failed details call maps to Unknown, which is not in the removal set, so a
                // network error keeps the mod rather than deleting it.
                ModState state = details.Success ? details.Mod.State : ModState.Unknown;
                if (state != ModState.Removed && state != ModState.Rejected && state != ModState.AutoBlocked && state != ModState.Disabled)
                {
                    continue;
                }

                _logger?.Log("Removing mod " + mod.GetKey() + " in state " + state, LogLevel.L1_Debug, fd);
                // The mod is removed from every playset before its own cleanup, so no playset is
                // left referring to a mod that has been cleaned up.
                foreach (CachedPlaysetMetaData playset in await _cache.GetSubscribedModPlaysets(mod.Id, mod.Version).ConfigureAwait(false))
                {
                    await _cache.RemoveModFromPlayset(mod.GetKey(), playset).ConfigureAwait(false);
                }

                // Stops at the first cleanup failure. Mods processed before it stay removed, and
                // later mods are not checked.
                ModsCacheError cleaned = await _cache.CleanUpSubscribedMod(mod.Id, mod.Version).ConfigureAwait(false);
                if (!cleaned.Success)
                {
                    return cleaned;
                }
            }

            return Result.ResultSuccessful();
        }

        /// <summary>
        /// The login check happens before the lock is taken, so a logged-out caller never blocks or
        /// fails on a sync that is already running.
        /// </summary>
        private async Task<Result> SyncPlaysets(int? onlyPlaysetId, SyncDirection direction, FlowData fd)
        {
            if (!await LoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<Result>();
            }

            // When another sync is running, the coordinator refuses instead of waiting. The caller
            // then gets a SyncOngoing failure, and neither the events nor the passes run.
            return await _coordinator.ExecuteWithSyncLock(async () =>
            {
                // The finally block makes sure the matching IsSyncOngoing = false event is
                // published even when a pass fails or throws.
                _eventHub?.Publish(new ModSyncStatusChanged { IsSyncOngoing = true });
                try
                {
                    if (direction != SyncDirection.Downstream)
                    {
                        Result up = await PushUp(onlyPlaysetId, fd).ConfigureAwait(false);
                        if (!up.Success)
                        {
                            return up;
                        }
                    }

                    if (direction != SyncDirection.Upstream)
                    {
                        // Only an explicit Downstream sync forces. A Default sync has already
                        // pushed the dirty playsets, so a pull without force skips only those
                        // whose push did not clear them.
                        Result down = await PullDown(onlyPlaysetId, direction == SyncDirection.Downstream, fd).ConfigureAwait(false);
                        if (!down.Success)
                        {
                            return down;
                        }
                    }

                    return Result.ResultSuccessful();
                }
                finally
                {
                    _eventHub?.Publish(new ModSyncStatusChanged { IsSyncOngoing = false });
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Pushes each dirty playset in turn and stops at the first failing backend call. Playsets
        /// already pushed in this run keep their new sync state, and the failing one stays dirty so
        /// the next sync retries it.
        /// </summary>
        private async Task<Result> PushUp(int? onlyPlaysetId, FlowData fd)
        {
            List<CachedPlaysetMetaData> playsets = (await _cache.GetAllPlaysets().ConfigureAwait(false)).Values.ToList();
            foreach (CachedPlaysetMetaData playset in playsets)
            {
                PlaysetGeneralMetaData general = playset.GeneralDataTracked.TrackedObject;
                // Clean playsets are skipped entirely, so a playset with no local edits causes no
                // backend calls.
                if ((onlyPlaysetId != null && general.Id != onlyPlaysetId) || !await _cache.IsPlaysetDirty(playset.GetKey()).ConfigureAwait(false))
                {
                    continue;
                }

                List<KeyValuePair<int, string>> localMods = playset.SubscribedModsTracked
                    .Select(m => new KeyValuePair<int, string>(m.Id, m.Version)).ToList();
                int backendId;
                // A null sync timestamp marks a playset the backend has never seen. It is created
                // by name and given its mods before the backend id is written into the cache.
                if (general.UpdatedSyncedWithBackend == null)
                {
                    CreatePlaysetResult created = await _backend.CreatePlayset(general.Name, fd).ConfigureAwait(false);
                    if (!created.Success)
                    {
                        return created;
                    }

                    backendId = created.PlaysetId;
                    if (localMods.Count > 0)
                    {
                        MarkAsSubscribedResult marked = await _backend.MarkAsSubscribed(localMods, backendId, fd).ConfigureAwait(false);
                        if (!marked.Success)
                        {
                            return marked;
                        }
                    }

                    // If storing the backend id fails, the playset is already created on the
                    // backend but stays unsynced locally, and the push stops with a LocalError.
                    if (!await _cache.UpdatePlaysetId(playset.GetKey(), backendId).ConfigureAwait(false))
                    {
                        return Failure(Contracts.Enums.Errors.Mods.LocalError, "Could not store the backend id of playset " + general.Name);
                    }
                }
                else
                {
                    backendId = general.Id;
                    RenamePlaysetResult renamed = await _backend.RenamePlayset(backendId, general.Name, fd).ConfigureAwait(false);
                    if (!renamed.Success)
                    {
                        return renamed;
                    }

                    ListSubscribedModsInPlaysetResult online = await _backend.ListModsInPlayset(backendId, null, null, fd).ConfigureAwait(false);
                    if (!online.Success)
                    {
                        return online;
                    }

                    // Additions compare id and version, so a mod whose local version differs from
                    // the online one is subscribed again under the local version.
                    List<KeyValuePair<int, string>> toAdd = localMods
                        .Where(l => !online.Mods.Any(o => o.Id == l.Key && o.Version == l.Value)).ToList();
                    if (toAdd.Count > 0)
                    {
                        MarkAsSubscribedResult marked = await _backend.MarkAsSubscribed(toAdd, backendId, fd).ConfigureAwait(false);
                        if (!marked.Success)
                        {
                            return marked;
                        }
                    }

                    // Removals compare ids only, and each id is unsubscribed once. Example: local
                    // holds mod 5 v1.0, online holds 5 v0.9 and 7 v2. Then 5 v1.0 is added above
                    // and only mod 7 is unsubscribed here.
                    foreach (int modId in online.Mods.Where(o => !localMods.Any(l => l.Key == o.Id)).Select(o => o.Id).Distinct().ToList())
                    {
                        Result unsubscribed = await _backend.MarkAsUnsubscribed(modId, backendId, fd).ConfigureAwait(false);
                        if (!unsubscribed.Success)
                        {
                            return unsubscribed;
                        }
                    }
                }

                List<int> enabled = playset.SubscribedModsTracked.Where(m => m.IsEnabled).Select(m => m.Id).ToList();
                List<int> disabled = playset.SubscribedModsTracked.Where(m => !m.IsEnabled).Select(m => m.Id).ToList();
                // The state result chains the three calls: enable, then disable, then load order.
                // Each call runs only if the one before it succeeded, and an empty list skips its
                // call.
                Result state = enabled.Count > 0 ? await _backend.EnableBulk(enabled, backendId, fd).ConfigureAwait(false) : Result.ResultSuccessful();
                if (state.Success && disabled.Count > 0)
                {
                    state = await _backend.DisableBulk(disabled, backendId, fd).ConfigureAwait(false);
                }

                if (state.Success && playset.SubscribedModsTracked.Count > 0)
                {
                    // The full load order is sent sorted ascending by LoadOrder, with each mod
                    // carrying its local index.
                    state = await _backend.SetLoadOrder(playset.SubscribedModsTracked
                        .OrderBy(m => m.LoadOrder)
                        .Select(m => new ModLoadOrder { Mod = new Mod { Id = m.Id, Version = m.Version }, LoadOrder = m.LoadOrder })
                        .ToList(), backendId, fd).ConfigureAwait(false);
                }

                if (!state.Success)
                {
                    return state;
                }

                // The timestamp is set and the dirty flags are cleared only after every backend
                // call for this playset succeeded. This timestamp is what later conflict checks
                // compare the backend's Updated against.
                general.UpdatedSyncedWithBackend = DateTime.UtcNow;
                await _cache.ResetAllDirtyInPlayset(playset.GetKey()).ConfigureAwait(false);
            }

            return Result.ResultSuccessful();
        }

        /// <summary>
        /// Pulls backend playsets into the cache. Mod install failures do not stop the pass: the
        /// mod is left out, the pass continues, and the last such failure is returned at the end.
        /// Any other backend failure returns at once.
        /// </summary>
        private async Task<Result> PullDown(int? onlyPlaysetId, bool force, FlowData fd)
        {
            ListAllPlaysetsResult online = await _backend.ListAllPlaysets(fd).ConfigureAwait(false);
            if (!online.Success)
            {
                return online;
            }

            Result outcome = Result.ResultSuccessful();
            ChangeTrackedConcurrentDictionary<CachedPlaysetMetaData> local = await _cache.GetAllPlaysets().ConfigureAwait(false);
            // A null playset list from the backend is treated as empty. In a full sync, that marks
            // every synced, clean local playset for removal below.
            foreach (Playset set in online.AllPlaysets ?? new List<Playset>())
            {
                if (onlyPlaysetId != null && set.PlaysetId != onlyPlaysetId)
                {
                    continue;
                }

                string key = set.PlaysetId.ToString(System.Globalization.CultureInfo.InvariantCulture);
                local.TryGetValue(key, out CachedPlaysetMetaData playset);
                // Local playsets with unsent edits are kept as they are unless the pull is forced.
                // A backend playset not yet cached is always taken.
                if (playset != null && !force && await _cache.IsPlaysetDirty(key).ConfigureAwait(false))
                {
                    continue;
                }

                ListSubscribedModsInPlaysetResult mods = await _backend.ListModsInPlayset(set.PlaysetId, null, null, fd).ConfigureAwait(false);
                if (!mods.Success)
                {
                    return mods;
                }

                // New playsets are added to the cache under their backend id string, already
                // stamped as synced.
                if (playset == null)
                {
                    PlaysetGeneralMetaData created = ToSyncedGeneralMetaData(set);
                    playset = new CachedPlaysetMetaData(created);
                    await _cache.AddPlayset(key, playset).ConfigureAwait(false);
                }

                PlaysetGeneralMetaData general = playset.GeneralDataTracked.TrackedObject;
                general.Name = set.Name;
                general.DisplayImagePath = set.DisplayImagePath;
                // A backend playset with no Updated value keeps the local Updated rather than
                // clearing it.
                general.Updated = set.Updated ?? general.Updated;
                general.PlaysetModsLatestUpdated = set.LatestModUpdate;

                List<PlaysetSubscribedModMetaData> before = playset.SubscribedModsTracked.ToList();
                var after = new List<PlaysetSubscribedModMetaData>();
                ulong size = 0;
                foreach (PlaysetSubscribedMod mod in mods.Mods.OrderBy(m => m.LoadOrder))
                {
                    Result installed = Result.ResultSuccessful();
                    // A mod version not yet in the cache is fetched and installed. The playset's
                    // own version wins over the version in the details, so the exact version the
                    // playset lists is the one installed.
                    if (await _cache.GetSubscribedMod(mod.Id, mod.Version).ConfigureAwait(false) == null)
                    {
                        GetDetailsResult details = await _backend.GetDetails(mod.Id, mod.Version, null, fd).ConfigureAwait(false);
                        installed = details;
                        if (details.Success)
                        {
                            details.Mod.Version = mod.Version ?? details.Mod.Version;
                            installed = await ModsSubscriptionService.EnsureInstalled(_cache, _downloader, details.Mod, fd).ConfigureAwait(false);
                        }
                    }

                    // The failed mod is omitted from the rebuilt list, so the cached playset ends
                    // up without it. The sync still carries on with the remaining mods and
                    // playsets.
                    if (!installed.Success)
                    {
                        _logger?.Log("Mod " + mod.Id + " of playset " + set.Name + " not installed: " + installed.Error?.Details, LogLevel.L2_Warning, fd);
                        outcome = installed;
                        continue;
                    }

                    IMod cached = await _cache.GetSubscribedMod(mod.Id, mod.Version).ConfigureAwait(false);
                    // Size prefers the cached mod's size and falls back to the size the backend
                    // reports for the playset entry.
                    size += cached?.Size ?? mod.Size;
                    after.Add(new PlaysetSubscribedModMetaData
                    {
                        Id = mod.Id,
                        Version = cached?.Version ?? mod.Version,
                        IsEnabled = mod.IsEnabled,
                        LoadOrder = mod.LoadOrder
                    });
                }

                playset.SubscribedModsTracked.Clear();
                playset.SubscribedModsTracked.AddRange(after);
                // WIP and unmanaged mods are moved behind the subscribed ones, keeping their
                // relative order. Example: subscribed LoadOrders 0, 1 and 4 give next = 5. An
                // unmanaged mod at 0 becomes 5, and a WIP mod at 2 becomes 6.
                int next = after.Count == 0 ? 0 : after.Max(m => m.LoadOrder) + 1;
                foreach (IPlaysetModMetaData entry in playset.WipModsTracked.Cast<IPlaysetModMetaData>().Concat(playset.UnmanagedModsTracked).OrderBy(m => m.LoadOrder))
                {
                    entry.LoadOrder = next++;
                }

                // The count includes local-only WIP and unmanaged mods, while ModsSize sums only
                // the subscribed mods taken from the backend.
                general.ModsCount = after.Count + playset.WipModsTracked.Count + playset.UnmanagedModsTracked.Count;
                general.ModsSize = size;
                general.UpdatedSyncedWithBackend = DateTime.UtcNow;
                await _cache.UpdatePlayset(key, playset).ConfigureAwait(false);
                await _cache.ResetAllDirtyInPlayset(key).ConfigureAwait(false);
                // Mod versions that the backend playset no longer lists are cleaned up, but only
                // if no other playset still uses them.
                foreach (PlaysetSubscribedModMetaData gone in before.Where(b => !after.Any(a => a.Id == b.Id && a.Version == b.Version)))
                {
                    await CleanUpIfUnused(gone.Id, gone.Version).ConfigureAwait(false);
                }
            }

            // Removal runs only on a full sync. A single-playset sync must not delete other
            // playsets just because it ignored them.
            if (onlyPlaysetId == null)
            {
                foreach (KeyValuePair<string, CachedPlaysetMetaData> playset in local.ToList())
                {
                    PlaysetGeneralMetaData general = playset.Value.GeneralDataTracked.TrackedObject;
                    // Three kinds of playset are kept: local-only playsets (never synced),
                    // playsets still present online, and dirty playsets when the pull is not
                    // forced. Everything else was synced before and has since been deleted on the
                    // backend.
                    if (general.UpdatedSyncedWithBackend == null
                        || (online.AllPlaysets ?? new List<Playset>()).Any(p => p.PlaysetId == general.Id)
                        || (!force && await _cache.IsPlaysetDirty(playset.Key).ConfigureAwait(false)))
                    {
                        continue;
                    }

                    // The mod list is copied before the playset is removed, so CleanUpIfUnused no
                    // longer counts this playset as a user of its mods.
                    List<PlaysetSubscribedModMetaData> mods = playset.Value.SubscribedModsTracked.ToList();
                    await _cache.RemovePlayset(playset.Key).ConfigureAwait(false);
                    foreach (PlaysetSubscribedModMetaData mod in mods)
                    {
                        await CleanUpIfUnused(mod.Id, mod.Version).ConfigureAwait(false);
                    }
                }
            }

            return outcome;
        }

        /// <summary>
        /// Cleans up a mod version only when no cached playset references it any more.
        /// </summary>
        private async Task CleanUpIfUnused(int modId, string version)
        {
            if ((await _cache.GetSubscribedModPlaysets(modId, version).ConfigureAwait(false)).Count == 0)
            {
                await _cache.CleanUpSubscribedMod(modId, version).ConfigureAwait(false);
            }
        }

        private async Task<bool> LoggedIn()
        {
            return _context != null && await _context.GetLoggedIn().ConfigureAwait(false);
        }

        /// <summary>
        /// Builds the failure as the caller's own result type, so typed results such as
        /// PlaysetSyncResult carry the NotLoggedIn error.
        /// </summary>
        private static T NotLoggedIn<T>() where T : Result, new()
        {
            return new T
            {
                Success = false,
                Error = new Error(Contracts.Enums.Errors.InvalidState.NotLoggedIn, "In order to sync mods, you must first be logged in")
            };
        }

        private static Result Failure(Enum error, string details)
        {
            return new Result { Success = false, Error = new Error(error, details) };
        }

        /// <summary>
        /// The general metadata of a backend playset, marked as synced so it is keyed by its id.
        /// </summary>
        private static PlaysetGeneralMetaData ToSyncedGeneralMetaData(Playset playset)
        {
            PlaysetGeneralMetaData general = playset.ToPlaysetGeneralMetadata();
            general.Updated = playset.Updated;
            general.PlaysetModsLatestUpdated = playset.LatestModUpdate;
            // A non-null timestamp marks the playset as known to the backend, so PushUp later
            // renames it instead of creating it again. It also makes the playset eligible for
            // removal once the backend drops it.
            general.UpdatedSyncedWithBackend = DateTime.UtcNow;
            return general;
        }
    }
}
