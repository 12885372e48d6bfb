/*
 * Routes each mods call either to the local mods cache or to the backend, subscription,
 * publishing, download and sync services. Nearly every call is wrapped in Guarded, so it passes
 * through the operation coordinator's ExecuteIfNotSyncing, and an exception comes back as a failed
 * result rather than being thrown. Playset, load order and WIP calls change the cache first; for
 * playsets that were synced, and only while logged in, they also send the change to the backend.
 * Reads such as details and search merge the backend's answer with what the cache knows about
 * installed mods. Each public call makes one FlowData and passes it down through all of its steps,
 * and changes to the active playset are announced on the optional event hub.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Contracts.Service.Mods;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using PRILALIO.SDK.Contracts.Service.Mods.Result;
using PRILALIO.SDK.Events;
using PRILALIO.SDK.Internal.Events.Internal.Mods;
using PRILALIO.SDK.Internal.Mapper;
using PRILALIO.SDK.Internal.Service.Mods.Helpers;
using PRILALIO.SDK.Internal.Service.Mods.Models;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Service.Mods
{
    /// <summary>
    /// The public mods API. Playsets, load orders and WIP mods are kept locally by the mods
    /// cache and reach the backend through Sync; subscriptions, searches, details, ratings and
    /// publishing go to the backend at once. Every call but the sync ones is refused while a
    /// sync runs.
    /// </summary>
    [Preserve]
    internal class ModsService : IModsService
    {
        private readonly IModsBackendApiService _backend;
        private readonly IModsSubscriptionService _subscriptions;
        private readonly IModsPublishService _publisher;
        private readonly IModsDownloaderService _downloader;
        /// <summary>
        /// Does the sync work itself. Sync and SyncPlayset call it without the coordinator's gate,
        /// while _coordinator only reports whether a sync is running and gates the other calls on
        /// it.
        /// </summary>
        private readonly IPlaysetAndModsSyncService _sync;
        private readonly IPlaysetsAndModsOperationCoordinator _coordinator;
        /// <summary>
        /// Filled by an as-cast, so it is null when the injected IContext is not a Context.
        /// LoggedIn and GetSyncConflicts then treat the user as logged out, and
        /// GetThirdPartyProfiles stops at its login check before it builds a request.
        /// </summary>
        private readonly Context _context;
        /// <summary>
        /// The constructor defaults both of these to null, and every use goes through ?., so
        /// publishing and logging are skipped when they are absent.
        /// </summary>
        private readonly IInternalEventHub _eventHub;
        private readonly ILogger _logger;

        /// <summary>
        /// Every dependency is stored as given, without null checks; only eventHub and logger are
        /// optional.
        /// </summary>
        [Preserve]
        public ModsService(IModsCache modsCache,
            IModsBackendApiService backend,
            IModsSubscriptionService subscriptions,
            IModsPublishService publisher,
            IModsDownloaderService downloader,
            IPlaysetAndModsSyncService sync,
            IPlaysetsAndModsOperationCoordinator coordinator,
            IContext context,
            IInternalEventHub eventHub = null,
            ILogger logger = null)
        {
            ModsCache = modsCache;
            _backend = backend;
            _subscriptions = subscriptions;
            _publisher = publisher;
            _downloader = downloader;
            _sync = sync;
            _coordinator = coordinator;
            _context = context as Context;
            _eventHub = eventHub;
            _logger = logger;
        }

        /// <summary>
        /// The shared cache; Context.Init and CleanUpSyncedState reach it through here.
        /// </summary>
        internal IModsCache ModsCache { get; }

        /// <summary>
        /// Not wrapped in Guarded, so it can be asked and answered while a sync is running.
        /// </summary>
        public bool SyncOngoing()
        {
            return _coordinator.IsSyncOngoing;
        }

        public Task<Contracts.Result> Disable(int modId, int playsetId)
        {
            return Guarded(() => _subscriptions.Disable(modId, playsetId, new FlowData()));
        }

        public Task<Contracts.Result> Disable(string modName, int playsetId)
        {
            return Guarded(() => _subscriptions.Disable(modName, playsetId, new FlowData()));
        }

        public Task<Contracts.Result> DisableBulk(List<int> modIds, int playsetId)
        {
            // Disables the mods one at a time and returns the first failure. Mods earlier in the
            // list stay disabled and later ones are not touched; a null or empty list succeeds.
            return Guarded(() => ForEach(modIds, id => _subscriptions.Disable(id, playsetId, new FlowData())));
        }

        public Task<Contracts.Result> Enable(int modId, int playsetId)
        {
            return Guarded(() => _subscriptions.Enable(modId, playsetId, new FlowData()));
        }

        public Task<Contracts.Result> Enable(string modName, int playsetId)
        {
            return Guarded(() => _subscriptions.Enable(modName, playsetId, new FlowData()));
        }

        public Task<Contracts.Result> EnableBulk(List<int> modIds, int playsetId)
        {
            // Uses the same stop-at-first-failure rule as DisableBulk, so a partial enable is
            // possible.
            return Guarded(() => ForEach(modIds, id => _subscriptions.Enable(id, playsetId, new FlowData())));
        }

        public Task<ModDependenciesResult> GetAllDependencies(List<int> mods)
        {
            return Guarded(() => _backend.GetAllDependencies(mods, new FlowData()));
        }

        public Task<ModDependenciesResult> GetDependencyCandidates(int modId, string searchQuery = null, int? amount = default)
        {
            // A null amount is passed on unchanged, which leaves the limit to the backend service.
            return Guarded(() => _backend.GetDependencyCandidates(modId, searchQuery, amount, new FlowData()));
        }

        public Task<GetDetailsResult> GetDetails(int modId, string version = null, ModPlatform? os = default)
        {
            return Guarded(async () =>
            {
                // The installed copy is looked up first, so that when the caller gives no version
                // the backend is asked about the version actually installed.
                IMod installed = await ModsCache.GetSubscribedMod(modId, version).ConfigureAwait(false);
                // Example: with version null and 1.2 installed, the backend is asked for 1.2; with
                // version null and nothing installed, null is passed on.
                string versionToAsk = version ?? installed?.Version;
                // A null os stays null; otherwise ModsPublishService.OsString turns the enum into
                // the string the backend call takes.
                GetDetailsResult result = await _backend.GetDetails(modId, versionToAsk, os == null ? null : ModsPublishService.OsString(os.Value), new FlowData()).ConfigureAwait(false);
                // Local fields are merged only when the lookup succeeded and the mod is installed,
                // and one of three things holds: the caller gave no version, no version went to
                // the backend, or the backend returned the installed version. Example: if the
                // caller asks for 2.0 while 1.0 is installed and the backend returns 2.0, the
                // result keeps its own data.
                if (result.Success && installed != null && (versionToAsk == null || installed.Version == result.Mod.Version || version == null))
                {
                    // Replaces the backend's version with the installed one, so a result merged
                    // with the install describes what is on disk.
                    result.Mod.Version = installed.Version;
                    result.Mod.LocalData = installed.LocalData;
                    result.Mod.InstalledDate = installed.InstalledDate;
                }

                return result;
            });
        }

        public Task<GetDetailsResult> GetDetails(IMod mod, ModPlatform? os = default)
        {
            // This check runs before any guard, so a null mod fails at once without consulting the
            // coordinator.
            if (mod == null)
            {
                return Task.FromResult(Failure<GetDetailsResult>(Contracts.Enums.Errors.InvalidInput.MissingParameter, "No mod given"));
            }

            // Passes the mod's own version, so details are fetched for that exact version rather
            // than for whatever is installed.
            return GetDetails(mod.Id, mod.Version, os);
        }

        /// <summary>
        /// The name lookup runs outside any guard; only the final call by id goes through Guarded.
        /// </summary>
        public async Task<GetDetailsResult> GetDetails(string modName)
        {
            int modId = await FindModId(modName).ConfigureAwait(false);
            // FindModId returns 0 for a blank name, a failed search or no exact match, so any
            // non-positive id is reported as not found.
            if (modId <= 0)
            {
                return Failure<GetDetailsResult>(Contracts.Enums.Errors.NotFound.NoMod, "No mod named " + modName);
            }

            return await GetDetails(modId).ConfigureAwait(false);
        }

        public Task<ModInstallSizeResult> GetRequiredInstallSize(ModDetails modDetails, string versionToInstall)
        {
            return Guarded(async () =>
            {
                // A null modDetails skips the cache lookup and is handed to the downloader
                // unchanged. When the mod is not installed, null goes along as the current
                // version.
                IMod installed = modDetails == null ? null : await ModsCache.GetSubscribedMod(modDetails.Id, null).ConfigureAwait(false);
                return await _downloader.GetRequiredInstallSize(modDetails, installed?.Version, versionToInstall, new FlowData()).ConfigureAwait(false);
            });
        }

        public Task<GetGameDataResult> GetGameData()
        {
            return Guarded(() => _backend.GetGameData(new FlowData()));
        }

        public Task<GetUserRatingResult> GetUserRating(int modId)
        {
            return Guarded(() => _backend.GetUserRating(modId, new FlowData()));
        }

        public Task<GetModVersionsResult> GetVersions(int modId)
        {
            return Guarded(() => _backend.GetVersions(modId, new FlowData()));
        }

        public bool HasLocalChanges()
        {
            // Not guarded. It reports whether the cache holds any entry marked dirty.
            return ModsCache.HasAnyDirty();
        }

        public async Task<PlaysetSyncConflict[]> GetSyncConflicts()
        {
            // Returns an empty array, never null, when the user is logged out, when the context is
            // not a Context, or when the online playset list cannot be fetched.
            if (_context == null || !await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return new PlaysetSyncConflict[0];
            }

            // One FlowData is shared by the playset fetch and by conflict detection, so both steps
            // belong to the same flow.
            var fd = new FlowData();
            ListAllPlaysetsResult online = await _backend.ListAllPlaysets(fd).ConfigureAwait(false);
            return online.Success ? await _sync.DetectSyncConflicts(online, fd).ConfigureAwait(false) : new PlaysetSyncConflict[0];
        }

        public Task<ModListResult> List(string searchQuery = null, InstalledModsSortMethod sortMethod = InstalledModsSortMethod.RecentFirst, List<string> filterTags = null)
        {
            return Guarded(async () =>
            {
                // Starts from every cached mod together with its playset data. The filters and the
                // sort below are deferred LINQ and run only at ToList.
                IEnumerable<Mod> mods = await ModsCache.GetAllModsWithPlaysetData().ConfigureAwait(false);
                if (!string.IsNullOrEmpty(searchQuery))
                {
                    // Matches a substring, ignoring case, in the display name, the name or the
                    // short description; a null field never matches. Example: the query "map"
                    // matches the DisplayName "Big Maps".
                    mods = mods.Where(m => Contains(m.DisplayName, searchQuery) || Contains(m.Name, searchQuery) || Contains(m.ShortDescription, searchQuery));
                }

                if (filterTags != null && filterTags.Count > 0)
                {
                    // A mod is kept when any of its tags matches a filter entry by id or by
                    // display name. List.Contains compares exactly and with case, and mods without
                    // tags are dropped.
                    mods = mods.Where(m => m.Tags != null && m.Tags.Any(t => filterTags.Contains(t.Id) || filterTags.Contains(t.DisplayName)));
                }

                switch (sortMethod)
                {
                    case InstalledModsSortMethod.OldestFirst:
                        // A mod with no install date falls back to its latest update and then to
                        // DateTime.MinValue. Such a mod comes first here and last in the default
                        // order.
                        mods = mods.OrderBy(m => m.InstalledDate ?? m.LatestUpdate ?? DateTime.MinValue);
                        break;
                    case InstalledModsSortMethod.AscendingName:
                        // The display name falls back to the name, and case is ignored. OrderBy is
                        // stable, so ties keep the order the cache returned.
                        mods = mods.OrderBy(m => m.DisplayName ?? m.Name, StringComparer.OrdinalIgnoreCase);
                        break;
                    case InstalledModsSortMethod.DescendingName:
                        mods = mods.OrderByDescending(m => m.DisplayName ?? m.Name, StringComparer.OrdinalIgnoreCase);
                        break;
                    case InstalledModsSortMethod.MostPlaysets:
                        // A null Playsets list counts as zero playsets.
                        mods = mods.OrderByDescending(m => m.Playsets?.Count ?? 0);
                        break;
                    case InstalledModsSortMethod.LeastPlaysets:
                        mods = mods.OrderBy(m => m.Playsets?.Count ?? 0);
                        break;
                    default:
                        // RecentFirst and any unknown enum value both end up here, with the newest
                        // install first.
                        mods = mods.OrderByDescending(m => m.InstalledDate ?? m.LatestUpdate ?? DateTime.MinValue);
                        break;
                }

                return new ModListResult { Success = true, Mods = mods.ToList() };
            });
        }

        public Task<PublishResult> PublishWIP(PublishWipData publishWipData)
        {
            return Guarded(() => _publisher.PublishWIP(publishWipData, new FlowData()));
        }

        public Task<PublishUpdateResult> PublishNewModVersion(PublishUpdateData publishNewVersionData)
        {
            return Guarded(() => _publisher.PublishNewModVersionV2(publishNewVersionData, new FlowData()));
        }

        public Task<PublishUpdateResult> UpdatePublishedModVersion(PublishUpdateData publishUpdateData, string version = null)
        {
            return Guarded(() => _publisher.UpdatePublishedModVersionV2(publishUpdateData, version, new FlowData()));
        }

        public Task<RateResult> Rate(int modId, int rating)
        {
            // Accepts 0 to 5 inclusive, and this check runs before the guard. Any other value
            // fails without reaching the backend.
            if (rating < 0 || rating > 5)
            {
                return Task.FromResult(Failure<RateResult>(Contracts.Enums.Errors.InvalidInput.InvalidFormat, "A rating is between 1 and 5, or 0 to remove it"));
            }

            return Guarded(() => _backend.Rate(modId, rating, new FlowData()));
        }

        public Task<RegisterResult> RegisterWIP(string displayName, string shortDescription = null, string longDescription = null, ulong size = 0)
        {
            // A name that is empty or only whitespace is refused before the cache is touched.
            if (string.IsNullOrWhiteSpace(displayName))
            {
                return Task.FromResult(Failure<RegisterResult>(Contracts.Enums.Errors.InvalidInput.MissingParameter, "A WIP mod needs a display name"));
            }

            return Guarded(() => ModsCache.RegisterWIP(displayName, shortDescription, longDescription, size, new FlowData()));
        }

        public Task<RegisterResult> RegisterExistingWIP(UpdateWipData wipData, string path, int? modId = default)
        {
            return Guarded(() => ModsCache.RegisterExistingWIP(wipData, path, modId, new FlowData()));
        }

        public Task<Contracts.Result> Report(int modId, ReportReason reason, string description = null)
        {
            return Guarded(() => _backend.Report(modId, reason, description, new FlowData()));
        }

        public Task<LoadOrderResult> ResetLoadOrder(int playsetId)
        {
            return Guarded(async () =>
            {
                var fd = new FlowData();
                // An unknown playset fails before any backend call is made.
                CachedPlaysetMetaData playset = await ModsCache.GetPlaysetOrNull(playsetId).ConfigureAwait(false);
                if (playset == null)
                {
                    return Failure<LoadOrderResult>(Contracts.Enums.Errors.NotFound.NoModPlayset, "No playset " + playsetId);
                }

                List<ModLoadOrder> backendOrder = null;
                // Only a playset with UpdatedSyncedWithBackend set goes to the backend, and only
                // while logged in. Otherwise backendOrder stays null and the reset is only local.
                if (IsSynced(playset) && await LoggedIn().ConfigureAwait(false))
                {
                    // A backend failure is returned at once, and the cache is left unchanged.
                    LoadOrderResult reset = await _backend.ResetLoadOrder(playsetId, fd).ConfigureAwait(false);
                    if (!reset.Success)
                    {
                        return reset;
                    }

                    backendOrder = reset.OrderList;
                }

                // Hands the cache the backend's order, or null for a local-only reset; what the
                // cache does with null is up to ModsCache.
                await ModsCache.ResetLoadOrderInPlayset(playsetId, backendOrder).ConfigureAwait(false);
                // Reads the order back from the cache, so the caller sees what was stored rather
                // than the backend's raw list.
                return await CurrentLoadOrder(playset).ConfigureAwait(false);
            });
        }

        public Task<ModSearchResult> Search(SearchData searchData)
        {
            return Guarded(async () =>
            {
                ModSearchResult result = await _backend.Search(searchData, new FlowData()).ConfigureAwait(false);
                if (result.Success)
                {
                    // Marks results the user has installed, with one cache lookup per result by id
                    // and no version given.
                    foreach (ModSearch mod in result.Mods)
                    {
                        IMod installed = await ModsCache.GetSubscribedMod(mod.Id, null).ConfigureAwait(false);
                        if (installed != null)
                        {
                            mod.IsSubscribed = true;
                            mod.LocalData = installed.LocalData;
                            mod.InstalledDate = installed.InstalledDate;
                        }
                    }
                }

                return result;
            });
        }

        public Task<LoadOrderResult> SetLoadOrder(List<ModLoadOrder> modLoadOrderList, int playsetId)
        {
            return Guarded(async () =>
            {
                CachedPlaysetMetaData playset = await ModsCache.GetPlaysetOrNull(playsetId).ConfigureAwait(false);
                if (playset == null)
                {
                    return Failure<LoadOrderResult>(Contracts.Enums.Errors.NotFound.NoModPlayset, "No playset " + playsetId);
                }

                // A null list is replaced by an empty one, so the cache always receives a list.
                await ModsCache.UpdateModsLoadOrderInPlayset(playset, modLoadOrderList ?? new List<ModLoadOrder>()).ConfigureAwait(false);
                // The order sent to the backend is rebuilt from the cache after the update, not
                // taken from the caller's list.
                LoadOrderResult order = await CurrentLoadOrder(playset).ConfigureAwait(false);
                if (IsSynced(playset) && await LoggedIn().ConfigureAwait(false))
                {
                    // Sends only the entries whose mod is a subscribed mod or has no LocalData;
                    // the others stay local. The cache has already been changed by now, so a
                    // failed send keeps the new local order and returns the failure.
                    Contracts.Result sent = await _backend.SetLoadOrder(order.OrderList.Where(o => o.Mod.IsSubscribedMod() || o.Mod.LocalData == null).ToList(), playsetId, new FlowData()).ConfigureAwait(false);
                    if (!sent.Success)
                    {
                        // CastTo carries the failure over into a LoadOrderResult, and the
                        // active-playset event is then not published.
                        return sent.CastTo<LoadOrderResult>();
                    }
                }

                // Raises ModLoadStatusChanged only when the changed playset is the active one.
                await PublishActivePlaysetChanged(playset).ConfigureAwait(false);
                return order;
            });
        }

        /// <summary>
        /// Not guarded itself. It reads the current order and then calls the guarded list overload,
        /// which loads the playset again.
        /// </summary>
        public async Task<LoadOrderResult> SetLoadOrder(SearchOrder orderBy, int playsetId)
        {
            CachedPlaysetMetaData playset = await ModsCache.GetPlaysetOrNull(playsetId).ConfigureAwait(false);
            if (playset == null)
            {
                return Failure<LoadOrderResult>(Contracts.Enums.Errors.NotFound.NoModPlayset, "No playset " + playsetId);
            }

            List<ModLoadOrder> current = (await CurrentLoadOrder(playset).ConfigureAwait(false)).OrderList;
            // Sorts by display name, falling back to name and ignoring case. Any value other than
            // Descending sorts ascending.
            IEnumerable<ModLoadOrder> sorted = orderBy == SearchOrder.Descending
                ? current.OrderByDescending(o => o.Mod.DisplayName ?? o.Mod.Name, StringComparer.OrdinalIgnoreCase)
                : current.OrderBy(o => o.Mod.DisplayName ?? o.Mod.Name, StringComparer.OrdinalIgnoreCase);
            // Renumbers from 0 in sorted order and drops the old LoadOrder values. Example: B at 0
            // and A at 1 become A at 0 and B at 1 when sorted ascending. The counter is captured
            // by Select, so the numbering holds because ToList enumerates the sequence exactly
            // once.
            int index = 0;
            List<ModLoadOrder> list = sorted.Select(o => new ModLoadOrder { Mod = o.Mod, LoadOrder = index++ }).ToList();
            return await SetLoadOrder(list, playsetId).ConfigureAwait(false);
        }

        public Task<SubscribeResult> Subscribe(int modId, int? playsetId = default, string version = null)
        {
            // Goes through SubscribeBulk with a single-item list, so single and bulk subscribes
            // share the playset and login checks.
            return SubscribeBulk(new IMod[] { new Mod { Id = modId, Version = version } }, playsetId);
        }

        public async Task<SubscribeResult> Subscribe(string modName, int? playsetId = default)
        {
            int modId = await FindModId(modName).ConfigureAwait(false);
            if (modId <= 0)
            {
                return Failure<SubscribeResult>(Contracts.Enums.Errors.NotFound.NoMod, "No mod named " + modName);
            }

            return await Subscribe(modId, playsetId).ConfigureAwait(false);
        }

        public Task<SubscribeResult> SubscribeBulk(IEnumerable<KeyValuePair<int, string>> mods, int? playsetId = default)
        {
            // A null sequence becomes empty, and each pair's key is the mod id and its value the
            // version.
            return SubscribeBulk((mods ?? new KeyValuePair<int, string>[0]).Select(m => (IMod)new Mod { Id = m.Key, Version = m.Value }).ToList(), playsetId);
        }

        public Task<SubscribeResult> SubscribeBulk(IEnumerable<IMod> mods, int? playsetId = default)
        {
            return Guarded(async () =>
            {
                // Without a playsetId, the active playset's id is used; with neither, the call
                // fails before the login check.
                int? id = playsetId ?? (await ModsCache.GetActivePlayset().ConfigureAwait(false))?.GeneralDataTracked.TrackedObject.Id;
                if (id == null)
                {
                    return Failure<SubscribeResult>(Contracts.Enums.Errors.NotFound.NoModPlayset, "No playset given and no playset is active");
                }

                // Subscribing needs a login, unlike the playset calls that only touch the cache.
                if (!await LoggedIn().ConfigureAwait(false))
                {
                    return NotLoggedIn<SubscribeResult>("subscribe to mods");
                }

                // A null mods sequence is passed as an empty list, and the sequence is enumerated
                // once here.
                return await _subscriptions.Subscribe(mods?.ToList() ?? new List<IMod>(), id.Value, new FlowData()).ConfigureAwait(false);
            });
        }

        public Task<Contracts.Result> Sync(SyncDirection syncDirection = SyncDirection.Default)
        {
            // Uses Caught instead of Guarded, so it is not gated by the coordinator's sync check,
            // while exceptions still become failed results.
            return Caught(() => _sync.Sync(syncDirection, new FlowData()));
        }

        public Task<Contracts.Result> SyncPlayset(int playsetId, SyncDirection syncDirection)
        {
            return Caught(() => _sync.SyncPlayset(playsetId, syncDirection, new FlowData()));
        }

        public Task<RegisterResult> SyncWIPMod(int modId, string version = null)
        {
            return Guarded(async () =>
            {
                var fd = new FlowData();
                // Fetches the published details first, without any os.
                GetDetailsResult details = await _backend.GetDetails(modId, version, null, fd).ConfigureAwait(false);
                if (!details.Success)
                {
                    return details.CastTo<RegisterResult>();
                }

                // A version the caller gives overrides the one the backend reported, and that
                // version is later written to the WIP entry.
                if (!string.IsNullOrEmpty(version))
                {
                    details.Mod.Version = version;
                }

                // Registers a new WIP entry from the backend's text and size. Its Guid identifies
                // the entry for the download and for any rollback.
                RegisterResult registered = await ModsCache.RegisterWIP(details.Mod.DisplayName, details.Mod.ShortDescription, details.Mod.LongDescription, details.Mod.Size, fd).ConfigureAwait(false);
                if (!registered.Success)
                {
                    return registered;
                }

                DownloadResult download = await _downloader.DownloadToWip(registered.Guid, ModDownloadMetadata.FromDetails(details.Mod), false, fd).ConfigureAwait(false);
                if (!download.Success)
                {
                    // On a failed download the WIP that was just registered is unregistered again,
                    // so no empty entry is left; the result of the unregister is not checked.
                    await ModsCache.UnregisterWIP(registered.Guid, fd).ConfigureAwait(false);
                    return download.CastTo<RegisterResult>();
                }

                // Copies the published id, version, author, tags and state onto the WIP entry,
                // together with the thumbnail and screenshot names from the download, to link it
                // to the published mod.
                IMod wip = await ModsCache.GetWipMod(registered.Guid).ConfigureAwait(false);
                wip.Id = modId;
                wip.Version = details.Mod.Version;
                wip.Author = details.Mod.Author;
                wip.Tags = details.Mod.Tags;
                wip.State = details.Mod.State;
                wip.LocalData.ThumbnailFilename = download.ThumbnailFilename;
                wip.LocalData.ScreenshotsFilenames = download.ScreenshotsFilenames;
                ModsCacheError updated = await ModsCache.UpdateMod(wip).ConfigureAwait(false);
                // If this final cache write fails, the WIP stays registered and the update error
                // is returned.
                return updated.Success ? registered : updated.CastTo<RegisterResult>();
            });
        }

        public Task<Contracts.Result> Unpublish(int modId)
        {
            return Guarded(() => _publisher.Unpublish(modId, new FlowData()));
        }

        public Task<Contracts.Result> UnregisterWIP(string guid)
        {
            return Guarded(() => ModsCache.UnregisterWIP(guid, new FlowData()));
        }

        public Task<Contracts.Result> Unsubscribe(int modId, int playsetId)
        {
            return Guarded(() => _subscriptions.Unsubscribe(modId, playsetId, new FlowData()));
        }

        public Task<Contracts.Result> Unsubscribe(int modId)
        {
            return Guarded(() => _subscriptions.Unsubscribe(modId, new FlowData()));
        }

        public Task<Contracts.Result> Unsubscribe(string modName, int playsetId)
        {
            return Guarded(() => _subscriptions.Unsubscribe(modName, playsetId, new FlowData()));
        }

        public Task<Contracts.Result> Unsubscribe(string modName)
        {
            return Guarded(() => _subscriptions.Unsubscribe(modName, new FlowData()));
        }

        public Task<Contracts.Result> UpdateWIP(UpdateWipData updateWipData)
        {
            return Guarded(() => ModsCache.UpdateWIP(updateWipData, new FlowData()));
        }

        public Task<CreatePlaysetResult> CreatePlayset(string playsetName)
        {
            // Checked before the guard; the trimmed name is what gets stored and returned.
            if (string.IsNullOrWhiteSpace(playsetName))
            {
                return Task.FromResult(Failure<CreatePlaysetResult>(Contracts.Enums.Errors.InvalidInput.MissingParameter, "A playset needs a name"));
            }

            return Guarded(async () =>
            {
                var playset = new CachedPlaysetMetaData(new PlaysetGeneralMetaData
                {
                    Name = playsetName.Trim(),
                    Updated = DateTime.UtcNow
                });
                // The cache assigns the id when the playset is added, so the id is read from the
                // same object afterwards.
                if (!await ModsCache.AddPlaysetWithAutoGeneratedPlaysetId(playset).ConfigureAwait(false))
                {
                    return Failure<CreatePlaysetResult>(Contracts.Enums.Errors.Mods.LocalError, "Could not create playset " + playsetName);
                }

                return new CreatePlaysetResult
                {
                    Success = true,
                    PlaysetId = playset.GeneralDataTracked.TrackedObject.Id,
                    Name = playset.GeneralDataTracked.TrackedObject.Name
                };
            });
        }

        public Task<RenamePlaysetResult> RenamePlayset(int playsetId, string playsetName)
        {
            if (string.IsNullOrWhiteSpace(playsetName))
            {
                return Task.FromResult(Failure<RenamePlaysetResult>(Contracts.Enums.Errors.InvalidInput.MissingParameter, "A playset needs a name"));
            }

            return Guarded(async () =>
            {
                // False from the cache is reported as a missing playset.
                if (!await ModsCache.RenameLocalPlayset(playsetId, playsetName.Trim(), new FlowData()).ConfigureAwait(false))
                {
                    return Failure<RenamePlaysetResult>(Contracts.Enums.Errors.NotFound.NoModPlayset, "No playset " + playsetId);
                }

                return new RenamePlaysetResult { Success = true, PlaysetId = playsetId, Name = playsetName.Trim() };
            });
        }

        public Task<Contracts.Result> DeletePlayset(int playsetId)
        {
            return Guarded(async () =>
            {
                var fd = new FlowData();
                CachedPlaysetMetaData playset = await ModsCache.GetPlaysetOrNull(playsetId).ConfigureAwait(false);
                if (playset == null)
                {
                    return Failure<Contracts.Result>(Contracts.Enums.Errors.NotFound.NoModPlayset, "No playset " + playsetId);
                }

                // A synced playset is deleted online first. A missing login or a backend failure
                // leaves the local playset in place.
                if (IsSynced(playset))
                {
                    if (!await LoggedIn().ConfigureAwait(false))
                    {
                        return NotLoggedIn<Contracts.Result>("delete a synced playset");
                    }

                    Contracts.Result deleted = await _backend.DeletePlayset(playsetId, fd).ConfigureAwait(false);
                    if (!deleted.Success)
                    {
                        return deleted;
                    }
                }

                // Copies the subscribed entries before the local delete, so the loop below still
                // has them.
                List<PlaysetSubscribedModMetaData> mods = playset.SubscribedModsTracked.ToList();
                ModsCacheError removed = await ModsCache.DeleteLocalPlayset(playsetId, fd).ConfigureAwait(false);
                if (!removed.Success)
                {
                    return removed;
                }

                // A subscribed mod version that is no longer in any playset is cleaned out of the
                // cache; WIP and unmanaged entries are not touched. Example: mod 7 v1 is in
                // playsets 1 and 2, and deleting playset 1 leaves a count of 1, so the mod stays.
                foreach (PlaysetSubscribedModMetaData mod in mods)
                {
                    if ((await ModsCache.GetSubscribedModPlaysets(mod.Id, mod.Version).ConfigureAwait(false)).Count == 0)
                    {
                        await ModsCache.CleanUpSubscribedMod(mod.Id, mod.Version).ConfigureAwait(false);
                    }
                }

                return Contracts.Result.ResultSuccessful();
            });
        }

        public Task<ListAllPlaysetsResult> ListAllPlaysets(bool includeOnline = false)
        {
            return Guarded(async () =>
            {
                // Local playsets, converted to the public model and sorted by id.
                List<Playset> playsets = (await ModsCache.GetAllPlaysets().ConfigureAwait(false)).Values
                    .Select(p => p.ToPlayset())
                    .OrderBy(p => p.PlaysetId)
                    .ToList();
                if (includeOnline && await LoggedIn().ConfigureAwait(false))
                {
                    ListAllPlaysetsResult online = await _backend.ListAllPlaysets(new FlowData()).ConfigureAwait(false);
                    if (!online.Success)
                    {
                        // A failed online fetch fails the whole call, and the local list is
                        // dropped.
                        return online;
                    }

                    ChangeTrackedConcurrentDictionary<CachedPlaysetMetaData> local = await ModsCache.GetAllPlaysets().ConfigureAwait(false);
                    // An online playset is added only if no local one has the same id, compared as
                    // the invariant-culture string of the id, which is the dictionary key. Online
                    // entries come after the local ones and are not sorted again.
                    playsets.AddRange(online.AllPlaysets.Where(p => !local.ContainsKey(p.PlaysetId.ToString(CultureInfo.InvariantCulture))));
                }

                return new ListAllPlaysetsResult { Success = true, AllPlaysets = playsets };
            });
        }

        public Task<ListModsInPlaysetResult> ListModsInPlayset(int playsetId, int? limit = default, int? page = default, bool includeOnline = false)
        {
            return Guarded(async () =>
            {
                CachedPlaysetMetaData playset = await ModsCache.GetPlaysetOrNull(playsetId).ConfigureAwait(false);
                // Goes online when the playset is not cached, or when it is synced and online data
                // was asked for. Without includeOnline, or without a login, this path fails as not
                // found.
                if (playset == null || (includeOnline && IsSynced(playset)))
                {
                    if (!includeOnline || !await LoggedIn().ConfigureAwait(false))
                    {
                        return Failure<ListModsInPlaysetResult>(Contracts.Enums.Errors.NotFound.NoModPlayset, "No playset " + playsetId);
                    }

                    ListSubscribedModsInPlaysetResult online = await _backend.ListModsInPlayset(playsetId, limit, page, new FlowData()).ConfigureAwait(false);
                    if (!online.Success)
                    {
                        return online.CastTo<ListModsInPlaysetResult>();
                    }

                    return new ListModsInPlaysetResult
                    {
                        Success = true,
                        Mods = online.Mods.Cast<IPlaysetMod>().ToList(),
                        TotalCount = online.TotalCount,
                        Page = online.Page,
                        Limit = online.Limit
                    };
                }

                List<IPlaysetMod> mods = await PlaysetMods(playset).ConfigureAwait(false);
                // Pages locally. A page below 1 becomes 1, and with no limit one page holds every
                // mod, with a size of at least 1. Example: with 25 mods, page 2 and limit 10,
                // items 10 to 19 are returned and TotalCount is 25.
                int pageNumber = Math.Max(page ?? Constants.DefaultPlaysetPage, 1);
                int pageSize = limit ?? Math.Max(mods.Count, 1);
                return new ListModsInPlaysetResult
                {
                    Success = true,
                    Mods = mods.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList(),
                    TotalCount = mods.Count,
                    Page = pageNumber,
                    Limit = pageSize
                };
            });
        }

        public Task<CreatePlaysetResult> ClonePlayset(int playsetId)
        {
            return Guarded(async () =>
            {
                CachedPlaysetMetaData source = await ModsCache.GetPlaysetOrNull(playsetId).ConfigureAwait(false);
                if (source == null)
                {
                    return Failure<CreatePlaysetResult>(Contracts.Enums.Errors.NotFound.NoModPlayset, "No playset " + playsetId);
                }

                PlaysetGeneralMetaData general = source.GeneralDataTracked.TrackedObject;
                var clone = new CachedPlaysetMetaData(new PlaysetGeneralMetaData
                {
                    Name = Constants.PlaysetCloneNamePrefix + general.Name,
                    DisplayImagePath = general.DisplayImagePath,
                    ModsCount = general.ModsCount,
                    ModsSize = general.ModsSize,
                    Updated = DateTime.UtcNow,
                    PlaysetModsLatestUpdated = general.PlaysetModsLatestUpdated
                });
                // Each entry is copied into a new object with its enabled flag and load order, so
                // later edits to the clone do not touch the source's entries.
                clone.SubscribedModsTracked.AddRange(source.SubscribedModsTracked.Select(m => new PlaysetSubscribedModMetaData { Id = m.Id, Version = m.Version, IsEnabled = m.IsEnabled, LoadOrder = m.LoadOrder }));
                clone.WipModsTracked.AddRange(source.WipModsTracked.Select(m => new PlaysetWipModMetaData { Id = m.Id, IsEnabled = m.IsEnabled, LoadOrder = m.LoadOrder }));
                clone.UnmanagedModsTracked.AddRange(source.UnmanagedModsTracked.Select(m => new PlaysetUnmanagedModMetaData { Path = m.Path, IsEnabled = m.IsEnabled, LoadOrder = m.LoadOrder }));
                if (!await ModsCache.AddPlaysetWithAutoGeneratedPlaysetId(clone).ConfigureAwait(false))
                {
                    return Failure<CreatePlaysetResult>(Contracts.Enums.Errors.Mods.LocalError, "Could not clone playset " + playsetId);
                }

                return new CreatePlaysetResult
                {
                    Success = true,
                    PlaysetId = clone.GeneralDataTracked.TrackedObject.Id,
                    Name = clone.GeneralDataTracked.TrackedObject.Name
                };
            });
        }

        public Task<Contracts.Result> ActivatePlayset(int playsetId)
        {
            return Guarded(async () =>
            {
                // False from the cache is reported as an unknown playset, and the event fires only
                // after the change is stored.
                if (!await ModsCache.SetActivePlayset(playsetId).ConfigureAwait(false))
                {
                    return Failure<Contracts.Result>(Contracts.Enums.Errors.NotFound.NoModPlayset, "No playset " + playsetId);
                }

                _eventHub?.Publish(new ModLoadStatusChanged { EventId = Guid.NewGuid(), IsActivePlaysetUpdated = true });
                return Contracts.Result.ResultSuccessful();
            });
        }

        public Task<Contracts.Result> DeactivateActivePlayset()
        {
            return Guarded(async () =>
            {
                // Passing null clears the active playset.
                if (!await ModsCache.SetActivePlayset(null).ConfigureAwait(false))
                {
                    return Failure<Contracts.Result>(Contracts.Enums.Errors.Mods.LocalError, "Could not store the active playset");
                }

                _eventHub?.Publish(new ModLoadStatusChanged { EventId = Guid.NewGuid(), IsActivePlaysetUpdated = true });
                return Contracts.Result.ResultSuccessful();
            });
        }

        public Task<GetActivePlaysetResult> GetActivePlayset()
        {
            return Guarded(async () =>
            {
                CachedPlaysetMetaData active = await ModsCache.GetActivePlayset().ConfigureAwait(false);
                if (active == null)
                {
                    return Failure<GetActivePlaysetResult>(Contracts.Enums.Errors.NotFound.NoModPlayset, "No playset is active");
                }

                return new GetActivePlaysetResult { Success = true, PlaysetId = active.GeneralDataTracked.TrackedObject.Id };
            });
        }

        public Task<ModListResult> GetActivePlaysetEnabledMods()
        {
            return Guarded(async () =>
            {
                CachedPlaysetMetaData active = await ModsCache.GetActivePlayset().ConfigureAwait(false);
                if (active == null)
                {
                    return Failure<ModListResult>(Contracts.Enums.Errors.NotFound.NoModPlayset, "No playset is active");
                }

                ChangeTrackedConcurrentDictionary<IMod> mods = await ModsCache.GetAllMods().ConfigureAwait(false);
                var result = new ModListResult { Success = true };
                // Takes only enabled entries, in load order. An entry with no cached mod is
                // skipped, whereas CurrentLoadOrder puts a placeholder in its place.
                foreach (KeyValuePair<string, IPlaysetModMetaData> entry in Entries(active).Where(e => e.Value.IsEnabled).OrderBy(e => e.Value.LoadOrder))
                {
                    if (mods.TryGetValue(entry.Key, out IMod mod))
                    {
                        // ModsCache.ToMod converts the cached IMod to the public Mod type.
                        result.Mods.Add(ModsCache_ToMod(mod));
                    }
                }

                return result;
            });
        }

        public Task<Contracts.Result> RefreshUnmanagedMods()
        {
            // The cache's result is cast to Contracts.Result, so the lambda matches the type
            // Guarded expects.
            return Guarded(async () => (Contracts.Result)await ModsCache.RefreshUnmanagedModsCache().ConfigureAwait(false));
        }

        public Task<Contracts.Result> CleanupReportedMods()
        {
            return Guarded(() => _sync.CleanupReportedMods(new FlowData()));
        }

        public Task<Contracts.Result> CleanupAllPRILALIOMods()
        {
            return Guarded(() => ModsCache.CleanUpSyncedModState(true));
        }

        public Task<GetThirdPartyProfilesResult> GetThirdPartyProfiles(IEnumerable<string> userIds)
        {
            return Guarded(async () =>
            {
                var fd = new FlowData();
                if (!await LoggedIn().ConfigureAwait(false))
                {
                    return NotLoggedIn<GetThirdPartyProfilesResult>("get third-party profiles");
                }

                // Builds a GET to "profiles" on the mods host, with the ids joined by commas and
                // the session auth header. A null id list sends an empty value.
                RequestBuilder builder = await new RequestBuilder(_context, fd)
                    .SetHostType(HostTypes.HostType.Mods)
                    .SetPath("profiles")
                    .SetMethod(Network.Enums.RESTMethod.GET)
                    .AddQuery("userIds", string.Join(",", userIds ?? new string[0]))
                    .SetSessionAuthHeader()
                    .ConfigureAwait(false);
                Network.Models.Response response = await builder.Send().ConfigureAwait(false);
                // The parser builds the result's success and error from the response; profiles are
                // mapped only on success, and a missing list gives an empty one.
                var parser = new PRILALIOResponseParser<Response.ThirdPartyProfilesResponse>(_context, response, true, fd);
                GetThirdPartyProfilesResult result = parser.GetResultObject<GetThirdPartyProfilesResult>();
                if (result.Success)
                {
                    result.UserProfiles = (parser.GetResponse()?.profiles ?? new Response.ThirdPartyLinksResponse[0]).Select(p => new Contracts.Service.ThirdParty.Models.ThirdPartyProfile
                    {
                        Provider = p.platform.GetProvider(),
                        Id = p.thirdPartyId,
                        DisplayName = p.thirdPartyDisplayName
                    }).ToList();
                }

                return result;
            });
        }

        /// <summary>
        /// Runs the call unless a sync is running, and turns an exception into a failed result.
        /// </summary>
        private Task<T> Guarded<T>(Func<Task<T>> call) where T : Contracts.Result, new()
        {
            // Caught sits outside the coordinator call, so an exception thrown by the coordinator
            // itself also becomes a failed result.
            return Caught(() => _coordinator.ExecuteIfNotSyncing(call));
        }

        /// <summary>
        /// Turns an exception of the call into a failed result.
        /// </summary>
        private async Task<T> Caught<T>(Func<Task<T>> call) where T : Contracts.Result, new()
        {
            // Catches every exception type. It is logged in full at error level, and only its
            // message goes into the error details.
            try
            {
                return await call().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger?.Log("Mods: " + ex, LogLevel.L3_Error);
                return Failure<T>(Contracts.Enums.Errors.InternalError.InternalError, ex.Message);
            }
        }

        /// <summary>
        /// Runs the calls one after another rather than in parallel and returns the first failure;
        /// a null list counts as empty and succeeds.
        /// </summary>
        private static async Task<Contracts.Result> ForEach(List<int> modIds, Func<int, Task<Contracts.Result>> call)
        {
            foreach (int id in modIds ?? new List<int>())
            {
                Contracts.Result result = await call(id).ConfigureAwait(false);
                if (!result.Success)
                {
                    return result;
                }
            }

            return Contracts.Result.ResultSuccessful();
        }

        private async Task<int> FindModId(string modName)
        {
            if (string.IsNullOrWhiteSpace(modName))
            {
                return 0;
            }

            // Only mods with a positive id count, and Name or DisplayName must match exactly; the
            // first hit in dictionary order wins.
            IMod cached = (await ModsCache.GetAllMods().ConfigureAwait(false)).Values
                .FirstOrDefault(m => m.Id > 0 && (m.Name == modName || m.DisplayName == modName));
            if (cached != null)
            {
                return cached.Id;
            }

            // Falls back to a backend search with the name as the query. Among the results, an
            // exact Name match wins over a DisplayName match, and 0 means nothing matched.
            ModSearchResult found = await _backend.Search(new SearchData { searchQuery = modName }, new FlowData()).ConfigureAwait(false);
            if (!found.Success)
            {
                return 0;
            }

            ModSearch match = found.Mods.FirstOrDefault(m => m.Name == modName) ?? found.Mods.FirstOrDefault(m => m.DisplayName == modName);
            return match?.Id ?? 0;
        }

        /// <summary>
        /// The playset's mods in load order, as the public models, keyed by their cache keys.
        /// </summary>
        private async Task<List<IPlaysetMod>> PlaysetMods(CachedPlaysetMetaData playset)
        {
            ChangeTrackedConcurrentDictionary<IMod> mods = await ModsCache.GetAllMods().ConfigureAwait(false);
            var result = new List<KeyValuePair<int, IPlaysetMod>>();
            foreach (PlaysetSubscribedModMetaData entry in playset.SubscribedModsTracked)
            {
                // A subscribed entry with no cached mod gets a placeholder holding its id and
                // version, so the entry still appears in the list.
                IMod mod = mods.TryGetValue(entry.GetKey(), out IMod found) ? found : new Mod { Id = entry.Id, Version = entry.Version };
                result.Add(new KeyValuePair<int, IPlaysetMod>(entry.LoadOrder, entry.ToPlaysetMod(mod)));
            }

            foreach (PlaysetWipModMetaData entry in playset.WipModsTracked)
            {
                // A WIP placeholder carries the entry's Id as its Name, and an unmanaged one below
                // carries the path.
                IMod mod = mods.TryGetValue(entry.GetKey(), out IMod found) ? found : new Mod { Name = entry.Id };
                result.Add(new KeyValuePair<int, IPlaysetMod>(entry.LoadOrder, entry.ToPlaysetMod(mod)));
            }

            foreach (PlaysetUnmanagedModMetaData entry in playset.UnmanagedModsTracked)
            {
                IMod mod = mods.TryGetValue(entry.GetKey(), out IMod found) ? found : new Mod { Name = entry.Path };
                result.Add(new KeyValuePair<int, IPlaysetMod>(entry.LoadOrder, entry.ToPlaysetMod(mod)));
            }

            // Merges the three kinds by LoadOrder. OrderBy is stable, so equal orders keep
            // subscribed first, then WIP, then unmanaged.
            return result.OrderBy(r => r.Key).Select(r => r.Value).ToList();
        }

        private async Task<LoadOrderResult> CurrentLoadOrder(CachedPlaysetMetaData playset)
        {
            ChangeTrackedConcurrentDictionary<IMod> mods = await ModsCache.GetAllMods().ConfigureAwait(false);
            var result = new LoadOrderResult { Success = true };
            // Sorts every kind together by LoadOrder; the stored values are kept, not renumbered.
            foreach (KeyValuePair<string, IPlaysetModMetaData> entry in Entries(playset).OrderBy(e => e.Value.LoadOrder))
            {
                // A missing mod becomes a placeholder named by its cache key. For a subscribed
                // entry that placeholder is then replaced by one holding its id and version.
                IMod mod = mods.TryGetValue(entry.Key, out IMod found) ? found : new Mod { Name = entry.Key };
                if (entry.Value is PlaysetSubscribedModMetaData subscribed && !mods.ContainsKey(entry.Key))
                {
                    mod = new Mod { Id = subscribed.Id, Version = subscribed.Version };
                }

                result.OrderList.Add(new ModLoadOrder { Mod = mod, LoadOrder = entry.Value.LoadOrder });
            }

            return result;
        }

        private static IEnumerable<KeyValuePair<string, IPlaysetModMetaData>> Entries(CachedPlaysetMetaData playset)
        {
            // Yields subscribed, then WIP, then unmanaged entries, each keyed by GetKey, the same
            // key the mods dictionary uses in the lookups above.
            return playset.SubscribedModsTracked.Select(m => new KeyValuePair<string, IPlaysetModMetaData>(m.GetKey(), m))
                .Concat(playset.WipModsTracked.Select(m => new KeyValuePair<string, IPlaysetModMetaData>(m.GetKey(), m)))
                .Concat(playset.UnmanagedModsTracked.Select(m => new KeyValuePair<string, IPlaysetModMetaData>(m.GetKey(), m)));
        }

        private async Task PublishActivePlaysetChanged(CachedPlaysetMetaData playset)
        {
            CachedPlaysetMetaData active = await ModsCache.GetActivePlayset().ConfigureAwait(false);
            // The two playsets are matched by GetKey.
            if (active != null && active.GetKey() == playset.GetKey())
            {
                _eventHub?.Publish(new ModLoadStatusChanged { EventId = Guid.NewGuid(), IsActivePlaysetUpdated = true });
            }
        }

        private static Mod ModsCache_ToMod(IMod mod)
        {
            return Mods.ModsCache.ToMod(mod);
        }

        private static bool IsSynced(CachedPlaysetMetaData playset)
        {
            // A playset counts as synced as soon as UpdatedSyncedWithBackend has any value.
            return playset.GeneralDataTracked.TrackedObject.UpdatedSyncedWithBackend != null;
        }

        private async Task<bool> LoggedIn()
        {
            // A missing Context counts as logged out instead of throwing.
            return _context != null && await _context.GetLoggedIn().ConfigureAwait(false);
        }

        private static bool Contains(string text, string query)
        {
            // A null text never matches. List only calls this with a non-empty query.
            return text != null && text.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static T NotLoggedIn<T>(string action) where T : Contracts.Result, new()
        {
            return Failure<T>(Contracts.Enums.Errors.InvalidState.NotLoggedIn, "In order to " + action + ", you must first be logged in");
        }

        private static T Failure<T>(Enum error, string details) where T : Contracts.Result, new()
        {
            // The new() constraint lets one helper build a failed result of any Result type, all
            // with the same shape.
            return new T { Success = false, Error = new Error(error, details) };
        }
    }
}
