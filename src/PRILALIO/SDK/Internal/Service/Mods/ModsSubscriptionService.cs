/*
 * Handles the public subscribe, unsubscribe, enable and disable requests for mods in playsets.
 * Each entry point first resolves a playset by id or a mod by name, then hands off to
 * SubscribeOne, UnsubscribeManaged, RemoveLocalMod or SetEnabled. In those paths the backend is
 * called before the cache changes, so a backend failure returns before the local entries are
 * touched. Installed files are only removed through CleanUpIfUnused, and only after the playset
 * entry has gone. Events go out through the optional hub once the cache has changed.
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
using PRILALIO.SDK.Internal.Events.Internal.Mods;
using PRILALIO.SDK.Internal.Service.Mods.Helpers;
using PRILALIO.SDK.Internal.Service.Mods.Models;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Service.Mods
{
    /// <summary>
    /// Subscribing puts a mod version into a playset: the backend records the subscription, the
    /// version is downloaded and installed, the mods cache keeps the mod and the playset entry.
    /// Unsubscribing takes the entry out again and removes the installed files once no playset
    /// uses the version any more. Enabling and disabling change the entry only. Playsets that
    /// were never synced are unknown to the backend, so their subscriptions go to the backend's
    /// default set (id 0).
    /// </summary>
    [Preserve]
    internal class ModsSubscriptionService : IModsSubscriptionService
    {
        private readonly IModsBackendApiService _backend;
        private readonly IModsCache _cache;
        private readonly IModsDownloaderService _downloader;
        private readonly IPathFactory _pathFactory;
        /// <summary>
        /// Both are optional, and every use goes through ?. so a null hub or logger silently skips
        /// events and logging.
        /// </summary>
        private readonly IInternalEventHub _eventHub;
        private readonly ILogger _logger;

        [Preserve]
        public ModsSubscriptionService(IModsBackendApiService backend, IModsCache cache, IModsDownloaderService downloader,
            IPathFactory pathFactory, IInternalEventHub eventHub = null, ILogger logger = null)
        {
            _backend = backend;
            _cache = cache;
            _downloader = downloader;
            _pathFactory = pathFactory;
            _eventHub = eventHub;
            _logger = logger;
        }

        /// <summary>
        /// Mods are processed one at a time in order, and one failure does not stop the rest. Each
        /// mod gets a status entry whether or not it succeeds. A null or empty sequence returns
        /// Success true with an empty status list.
        /// </summary>
        public async Task<SubscribeResult> Subscribe(IEnumerable<IMod> mods, int playsetId, FlowData? flowData = null)
        {
            // A single FlowData is built per call and shared by every backend request and download
            // for all the mods.
            var fd = new FlowData(flowData);
            CachedPlaysetMetaData playset = await _cache.GetPlaysetOrNull(playsetId).ConfigureAwait(false);
            if (playset == null)
            {
                return Failure<SubscribeResult>(Contracts.Enums.Errors.NotFound.NoModPlayset, "No playset " + playsetId);
            }

            var result = new SubscribeResult
            {
                Success = true,
                PlaysetId = playsetId,
                ModsSubscribedStatus = new List<ModSubscribeStatus>()
            };
            // The active playset is read once before the loop and decides whether SubscribeOne
            // raises load-status events.
            CachedPlaysetMetaData active = await _cache.GetActivePlayset().ConfigureAwait(false);
            foreach (IMod mod in mods ?? new IMod[0])
            {
                Result subscribed = await SubscribeOne(mod, playset, active, result, fd).ConfigureAwait(false);
                // Only the first failure is kept, because result.Success is already false
                // afterwards. For example, with A failing with NoMod, B succeeding and C failing
                // otherwise, the result is Success false with A's error and request id.
                if (!subscribed.Success && result.Success)
                {
                    result.Success = false;
                    result.Error = subscribed.Error;
                    result.RequestId = subscribed.RequestId;
                }
            }

            return result;
        }

        public async Task<Result> Unsubscribe(int modId, int playsetId, FlowData? flowData = null)
        {
            CachedPlaysetMetaData playset = await _cache.GetPlaysetOrNull(playsetId).ConfigureAwait(false);
            if (playset == null)
            {
                return Failure<Result>(Contracts.Enums.Errors.NotFound.NoModPlayset, "No playset " + playsetId);
            }

            // Only this playset is affected. Other playsets that hold the mod keep it.
            return await UnsubscribeManaged(modId, new List<CachedPlaysetMetaData> { playset }, new FlowData(flowData)).ConfigureAwait(false);
        }

        public async Task<Result> Unsubscribe(int modId, FlowData? flowData = null)
        {
            // This covers every playset that holds any version of the mod. If there are none, the
            // empty list makes UnsubscribeManaged return a NoMod failure.
            return await UnsubscribeManaged(modId, await _cache.GetSubscribedModPlaysets(modId).ConfigureAwait(false), new FlowData(flowData)).ConfigureAwait(false);
        }

        public async Task<Result> Unsubscribe(string modName, int playsetId, FlowData? flowData = null)
        {
            CachedPlaysetMetaData playset = await _cache.GetPlaysetOrNull(playsetId).ConfigureAwait(false);
            if (playset == null)
            {
                return Failure<Result>(Contracts.Enums.Errors.NotFound.NoModPlayset, "No playset " + playsetId);
            }

            IMod mod = await FindByName(modName).ConfigureAwait(false);
            if (mod == null)
            {
                return Failure<Result>(Contracts.Enums.Errors.NotFound.NoMod, "No mod named " + modName);
            }

            // Subscribed mods go through the backend. Local mods only lose their playset entry,
            // with no backend call and no files deleted.
            if (mod.IsSubscribedMod())
            {
                return await UnsubscribeManaged(mod.Id, new List<CachedPlaysetMetaData> { playset }, new FlowData(flowData)).ConfigureAwait(false);
            }

            return await RemoveLocalMod(mod, new List<CachedPlaysetMetaData> { playset }).ConfigureAwait(false);
        }

        public async Task<Result> Unsubscribe(string modName, FlowData? flowData = null)
        {
            IMod mod = await FindByName(modName).ConfigureAwait(false);
            if (mod == null)
            {
                return Failure<Result>(Contracts.Enums.Errors.NotFound.NoMod, "No mod named " + modName);
            }

            if (mod.IsSubscribedMod())
            {
                // This delegates to the id overload, so every playset that holds the mod is
                // affected, not just one.
                return await Unsubscribe(mod.Id, flowData).ConfigureAwait(false);
            }

            // Work-in-progress and unmanaged mods are looked up by key in different cache lists. A
            // mod without LocalData falls to the unmanaged lookup.
            List<CachedPlaysetMetaData> playsets = mod.LocalData?.LocalType == LocalType.WorkInProgress
                ? await _cache.GetWipModPlaysets(mod.GetKey()).ConfigureAwait(false)
                : await _cache.GetUnmanagedModPlaysets(mod.GetKey()).ConfigureAwait(false);
            return await RemoveLocalMod(mod, playsets).ConfigureAwait(false);
        }

        public Task<Result> Enable(int modId, int playsetId, FlowData? flowData = null)
        {
            // Only subscribed entries match a numeric id, and that id is passed on so SetEnabled
            // can tell the backend.
            return SetEnabled(playsetId, p => p.SubscribedModsTracked.Where(m => m.Id == modId), modId, true, new FlowData(flowData));
        }

        public async Task<Result> Enable(string modName, int playsetId, FlowData? flowData = null)
        {
            IMod mod = await FindByName(modName).ConfigureAwait(false);
            if (mod == null)
            {
                return Failure<Result>(Contracts.Enums.Errors.NotFound.NoMod, "No mod named " + modName);
            }

            // A local mod passes 0 as the managed id, which makes SetEnabled skip the backend and
            // change only the cached entries.
            return await SetEnabled(playsetId, p => Entries(p, mod), mod.IsSubscribedMod() ? mod.Id : 0, true, new FlowData(flowData)).ConfigureAwait(false);
        }

        public Task<Result> Disable(int modId, int playsetId, FlowData? flowData = null)
        {
            return SetEnabled(playsetId, p => p.SubscribedModsTracked.Where(m => m.Id == modId), modId, false, new FlowData(flowData));
        }

        public async Task<Result> Disable(string modName, int playsetId, FlowData? flowData = null)
        {
            IMod mod = await FindByName(modName).ConfigureAwait(false);
            if (mod == null)
            {
                return Failure<Result>(Contracts.Enums.Errors.NotFound.NoMod, "No mod named " + modName);
            }

            return await SetEnabled(playsetId, p => Entries(p, mod), mod.IsSubscribedMod() ? mod.Id : 0, false, new FlowData(flowData)).ConfigureAwait(false);
        }

        /// <summary>
        /// The id the backend knows a playset by: its own id once synced, the default set before.
        /// </summary>
        internal static int BackendPlaysetId(CachedPlaysetMetaData playset)
        {
            PlaysetGeneralMetaData general = playset.GeneralDataTracked.TrackedObject;
            return general.UpdatedSyncedWithBackend == null ? 0 : general.Id;
        }

        /// <summary>
        /// Downloads, installs and caches one subscribed mod version unless it is installed
        /// already; the details must name the version.
        /// </summary>
        internal static async Task<Result> EnsureInstalled(IModsCache cache, IModsDownloaderService downloader, ModDetails details, FlowData fd)
        {
            // The check is by id and version, so a different cached version of the same mod still
            // leads to a download.
            if (await cache.GetSubscribedMod(details.Id, details.Version).ConfigureAwait(false) != null)
            {
                return Result.ResultSuccessful();
            }

            DownloadResult download = await downloader.Download(ModDownloadMetadata.FromDetails(details), false, fd).ConfigureAwait(false);
            if (!download.Success)
            {
                return download;
            }

            // The cache's own error result is returned as is, so its Success decides the outcome.
            ModsCacheError cached = await cache.CacheNewSubscribedMod(details, download).ConfigureAwait(false);
            return cached;
        }

        private async Task<Result> SubscribeOne(IMod mod, CachedPlaysetMetaData playset, CachedPlaysetMetaData active, SubscribeResult result, FlowData fd)
        {
            // The status is added before any backend call. A mod that fails therefore still
            // appears, with IsSubscribed false and the IMod as given.
            var status = new ModSubscribeStatus { Mod = mod, IsSubscribed = false };
            result.ModsSubscribedStatus.Add(status);
            // An empty version is sent as null, and the version in the returned details is used.
            GetDetailsResult details = await _backend.GetDetails(mod.Id, string.IsNullOrEmpty(mod.Version) ? null : mod.Version, null, fd).ConfigureAwait(false);
            if (!details.Success)
            {
                return details;
            }

            ModDetails modDetails = details.Mod;
            // A requested version overrides the one in the details, so the backend mark, install
            // and playset entry all use it.
            if (!string.IsNullOrEmpty(mod.Version))
            {
                modDetails.Version = mod.Version;
            }

            status.Mod = modDetails;
            int backendPlaysetId = BackendPlaysetId(playset);
            // The backend is marked before anything is downloaded. The unmark below undoes this
            // when the install fails.
            MarkAsSubscribedResult marked = await _backend.MarkAsSubscribed(new[] { new KeyValuePair<int, string>(modDetails.Id, modDetails.Version) }, backendPlaysetId, fd).ConfigureAwait(false);
            if (!marked.Success)
            {
                return marked;
            }

            // This must run before EnsureInstalled so that the copied folder already exists when
            // the download starts.
            await PrepareUpgrade(modDetails, playset, fd).ConfigureAwait(false);
            Result installed = await EnsureInstalled(_cache, _downloader, modDetails, fd).ConfigureAwait(false);
            if (!installed.Success)
            {
                // The backend keeps no subscription to a version that could not be installed.
                await _backend.MarkAsUnsubscribed(modDetails.Id, backendPlaysetId, fd).ConfigureAwait(false);
                return installed;
            }

            // Another version of the mod in this playset is replaced.
            foreach (PlaysetSubscribedModMetaData other in playset.SubscribedModsTracked.Where(m => m.Id == modDetails.Id && m.Version != modDetails.Version).ToList())
            {
                // Old entries are removed only after a successful install, so a failed install
                // leaves the previous version in the playset. The cleanup result is ignored here,
                // and files stay if another playset still holds that version.
                await _cache.RemoveModFromPlayset(other.GetKey(), playset).ConfigureAwait(false);
                await CleanUpIfUnused(other.Id, other.Version).ConfigureAwait(false);
            }

            // The mod is re-read from the cache to get its installed size. The details size is
            // used when the lookup returns null.
            IMod cachedMod = await _cache.GetSubscribedMod(modDetails.Id, modDetails.Version).ConfigureAwait(false);
            await _cache.AddSubscribedModToPlayset(modDetails.Id, modDetails.Version, cachedMod?.Size ?? modDetails.Size, playset).ConfigureAwait(false);
            status.Mod = cachedMod ?? modDetails;
            status.IsSubscribed = true;
            _eventHub?.Publish(new ModSubscribed { EventId = Guid.NewGuid(), ManagedModId = modDetails.Id });
            // Playsets are compared by key, so the event fires only when the target is the active
            // playset.
            if (active != null && active.GetKey() == playset.GetKey())
            {
                _eventHub?.Publish(new ModLoadStatusChanged { EventId = Guid.NewGuid(), IsActivePlaysetUpdated = true, NewModToLoad = status.Mod });
            }

            return Result.ResultSuccessful();
        }

        /// <summary>
        /// When the playset moves from an installed version of the mod to a new one, the old
        /// install is copied to the new version's folder first, so platypatch updates the copy
        /// (with the repository's patch when it has one) instead of downloading every file. A
        /// failed download removes the copy; the old install is left as it was.
        /// </summary>
        private async Task PrepareUpgrade(ModDetails modDetails, CachedPlaysetMetaData playset, FlowData fd)
        {
            // A version that is already installed needs no seed copy.
            if (await _cache.GetSubscribedMod(modDetails.Id, modDetails.Version).ConfigureAwait(false) != null)
            {
                return;
            }

            string folderName = ModPath.GetModFolderName(modDetails.Id, modDetails.Version, false, _logger);
            string target = folderName == null ? null : _pathFactory.GetModsPath(folderName);
            // An existing target folder is never overwritten, and a null folder name skips the
            // copy.
            if (target == null || System.IO.Directory.Exists(target))
            {
                return;
            }

            // Only the first old version with an existing folder is used, because the method
            // returns after one copy attempt whether it succeeds or fails. Entries without a
            // folder are skipped.
            foreach (PlaysetSubscribedModMetaData old in playset.SubscribedModsTracked.Where(m => m.Id == modDetails.Id && m.Version != modDetails.Version).ToList())
            {
                string source = (await _cache.GetSubscribedMod(old.Id, old.Version).ConfigureAwait(false))?.LocalData?.FolderAbsolutePath;
                if (string.IsNullOrEmpty(source) || !System.IO.Directory.Exists(source))
                {
                    continue;
                }

                try
                {
                    CopyFolder(source, target);
                }
                catch (Exception ex)
                {
                    _logger?.Log("Copying " + source + " for the update failed: " + ex.Message, LogLevel.L2_Warning, fd);
                    if (System.IO.Directory.Exists(target))
                    {
                        System.IO.Directory.Delete(target, true);
                    }
                }

                return;
            }
        }

        /// <summary>
        /// Directories are created first so empty ones are kept too. Files are overwritten. Paths
        /// are mapped through their relative path, so source/a/b.txt becomes target/a/b.txt.
        /// </summary>
        private static void CopyFolder(string source, string target)
        {
            System.IO.Directory.CreateDirectory(target);
            foreach (string directory in System.IO.Directory.GetDirectories(source, "*", System.IO.SearchOption.AllDirectories))
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(target, System.IO.Path.GetRelativePath(source, directory)));
            }

            foreach (string file in System.IO.Directory.GetFiles(source, "*", System.IO.SearchOption.AllDirectories))
            {
                System.IO.File.Copy(file, System.IO.Path.Combine(target, System.IO.Path.GetRelativePath(source, file)), true);
            }
        }

        private async Task<Result> UnsubscribeManaged(int modId, List<CachedPlaysetMetaData> playsets, FlowData fd)
        {
            // Both null and empty count as the mod not being in any playset.
            if (playsets == null || playsets.Count == 0)
            {
                return Failure<Result>(Contracts.Enums.Errors.NotFound.NoMod, "Mod " + modId + " is in no playset");
            }

            CachedPlaysetMetaData active = await _cache.GetActivePlayset().ConfigureAwait(false);
            foreach (CachedPlaysetMetaData playset in playsets)
            {
                // This snapshot is taken before any removal begins. Playsets with no entry for the
                // mod are skipped without a backend call.
                List<PlaysetSubscribedModMetaData> entries = playset.SubscribedModsTracked.Where(m => m.Id == modId).ToList();
                if (entries.Count == 0)
                {
                    continue;
                }

                // The backend is unsubscribed per playset, using the default set id for unsynced
                // ones. On failure the method returns immediately, and playsets handled earlier in
                // the loop stay changed.
                Result backend = await _backend.MarkAsUnsubscribed(modId, BackendPlaysetId(playset), fd).ConfigureAwait(false);
                if (!backend.Success)
                {
                    return backend;
                }

                foreach (PlaysetSubscribedModMetaData entry in entries)
                {
                    // The mod is fetched before removal and cleanup, so the unload event can still
                    // carry the mod object.
                    IMod mod = await _cache.GetSubscribedMod(entry.Id, entry.Version).ConfigureAwait(false);
                    await _cache.RemoveModFromPlayset(entry.GetKey(), playset).ConfigureAwait(false);
                    if (active != null && active.GetKey() == playset.GetKey())
                    {
                        _eventHub?.Publish(new ModLoadStatusChanged { EventId = Guid.NewGuid(), IsActivePlaysetUpdated = true, ModToUnload = mod });
                    }

                    Result cleaned = await CleanUpIfUnused(entry.Id, entry.Version).ConfigureAwait(false);
                    if (!cleaned.Success)
                    {
                        return cleaned;
                    }
                }
            }

            // This is published once after every playset has been handled, even when all of them
            // were skipped because they had no entry.
            _eventHub?.Publish(new ModUnsubscribed { EventId = Guid.NewGuid(), ManagedModId = modId });
            return Result.ResultSuccessful();
        }

        /// <summary>
        /// A subscribed version that no playset holds any more is uninstalled and forgotten.
        /// </summary>
        private async Task<Result> CleanUpIfUnused(int modId, string version)
        {
            // The count is per version, so another version being held elsewhere does not keep this
            // one installed.
            if ((await _cache.GetSubscribedModPlaysets(modId, version).ConfigureAwait(false)).Count > 0)
            {
                return Result.ResultSuccessful();
            }

            return await _cache.CleanUpSubscribedMod(modId, version).ConfigureAwait(false);
        }

        private async Task<Result> RemoveLocalMod(IMod mod, List<CachedPlaysetMetaData> playsets)
        {
            foreach (CachedPlaysetMetaData playset in playsets)
            {
                // Entries are matched by the mod's key. The event then names the mod by that key
                // instead of a managed id.
                await _cache.RemoveModFromPlayset(mod.GetKey(), playset).ConfigureAwait(false);
            }

            _eventHub?.Publish(new ModUnsubscribed { EventId = Guid.NewGuid(), UnmanagedOrWipModName = mod.GetKey() });
            return Result.ResultSuccessful();
        }

        /// <summary>
        /// The backend is told only when managedModId is above 0 and the playset has been synced.
        /// In that case playsetId is the id the backend knows. Because the backend goes first, a
        /// backend failure leaves every entry as it was.
        /// </summary>
        private async Task<Result> SetEnabled(int playsetId, Func<CachedPlaysetMetaData, IEnumerable<IPlaysetModMetaData>> select, int managedModId, bool enabled, FlowData fd)
        {
            CachedPlaysetMetaData playset = await _cache.GetPlaysetOrNull(playsetId).ConfigureAwait(false);
            if (playset == null)
            {
                return Failure<Result>(Contracts.Enums.Errors.NotFound.NoModPlayset, "No playset " + playsetId);
            }

            // An empty selection fails with NoMod before anything is written.
            List<IPlaysetModMetaData> entries = select(playset).ToList();
            if (entries.Count == 0)
            {
                return Failure<Result>(Contracts.Enums.Errors.NotFound.NoMod, "The mod is not in playset " + playsetId);
            }

            if (managedModId > 0 && playset.GeneralDataTracked.TrackedObject.UpdatedSyncedWithBackend != null)
            {
                Result backend = enabled
                    ? await _backend.MarkAsEnabled(managedModId, playsetId, fd).ConfigureAwait(false)
                    : await _backend.MarkAsDisabled(managedModId, playsetId, fd).ConfigureAwait(false);
                if (!backend.Success)
                {
                    return backend;
                }
            }

            foreach (IPlaysetModMetaData entry in entries)
            {
                // Every matched entry is set, which covers all versions of a subscribed mod or
                // both local lists for a name.
                entry.IsEnabled = enabled;
            }

            // Updated is stamped and pushed through GeneralDataTracked.Update, so the tracked
            // change is saved by UpdatePlayset.
            PlaysetGeneralMetaData general = playset.GeneralDataTracked.TrackedObject;
            general.Updated = DateTime.UtcNow;
            playset.GeneralDataTracked.Update(general);
            await _cache.UpdatePlayset(playset.GetKey(), playset).ConfigureAwait(false);
            // The active playset is read after saving, and the event tells the loader only that
            // the active playset changed, without naming a mod.
            CachedPlaysetMetaData active = await _cache.GetActivePlayset().ConfigureAwait(false);
            if (active != null && active.GetKey() == playset.GetKey())
            {
                _eventHub?.Publish(new ModLoadStatusChanged { EventId = Guid.NewGuid(), IsActivePlaysetUpdated = true });
            }

            return Result.ResultSuccessful();
        }

        private static IEnumerable<IPlaysetModMetaData> Entries(CachedPlaysetMetaData playset, IMod mod)
        {
            string key = mod.GetKey();
            // Subscribed mods match by id, so all versions match. Local mods match by key in both
            // the work-in-progress and unmanaged lists.
            if (mod.IsSubscribedMod())
            {
                return playset.SubscribedModsTracked.Where(m => m.Id == mod.Id);
            }

            return playset.WipModsTracked.Where(m => m.GetKey() == key).Cast<IPlaysetModMetaData>()
                .Concat(playset.UnmanagedModsTracked.Where(m => m.GetKey() == key));
        }

        /// <summary>
        /// A mod by its name, display name or (unmanaged) folder; subscribed mods first.
        /// </summary>
        private async Task<IMod> FindByName(string modName)
        {
            // A null or empty name returns null, which callers report as NoMod.
            if (string.IsNullOrEmpty(modName))
            {
                return null;
            }

            ChangeTrackedConcurrentDictionary<IMod> mods = await _cache.GetAllMods().ConfigureAwait(false);
            // OrderBy is stable, so among matches of the same kind the first one in dictionary
            // enumeration order wins. A subscribed match always beats a local one.
            return mods.Values
                .Where(m => m.Name == modName || m.DisplayName == modName || m.LocalData?.FolderAbsolutePath == modName)
                .OrderBy(m => m.IsSubscribedMod() ? 0 : 1)
                .FirstOrDefault();
        }

        /// <summary>
        /// This creates the requested result type with Success false and the given error. RequestId
        /// stays unset.
        /// </summary>
        private static T Failure<T>(Enum error, string details) where T : Result, new()
        {
            return new T { Success = false, Error = new Error(error, details) };
        }
    }
}
