/*
 * Keeps the mods and playsets state both in memory and on disk. The two journals load lazily, on
 * the first call that needs each one. Every change updates the dictionaries and the dirty-key sets
 * under one lock, then rewrites the affected journal through a one-slot write gate. Playset
 * entries refer to mods only by key, so removing a mod reaches the playsets only through
 * RemoveModFromPlayset, UnregisterWIP, RefreshUnmanagedModsCache or CleanUpSyncedModState.
 * Unmanaged mods are never written to the mods journal and are rescanned from their folders on
 * every load, and without a mods journal the subscribed and WIP mods are rebuilt from their
 * per-folder metadata. Load orders inside a playset are kept as a dense 0..n-1 sequence by
 * Renumber after each reorder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Configuration;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using PRILALIO.SDK.Contracts.Service.Mods.Result;
using PRILALIO.SDK.Internal.Service.Mods.Models;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Internal.Cache;
using PRILALIO.SDK.Internal.Mapper;
using PRILALIO.SDK.Internal.Service.Mods.Helpers;

namespace PRILALIO.SDK.Internal.Service.Mods
{
    /// <summary>
    /// The local state of the mods part: the playsets with their subscribed, WIP and unmanaged
    /// mods (journal "playsets"), the known mods (journal "mods") and the active playset. Both
    /// journals are JSON files under the mods root's journals folder, read on first use and
    /// written after every change. Every playset and mod changed locally is marked dirty until a
    /// sync resets it. Subscribed mods live in "&lt;modId&gt;_&lt;version&gt;" folders of the
    /// subscribed mods folder, WIP mods in their guid's folder, unmanaged mods are the folders
    /// of the unmanaged mods folder; subscribed and WIP mods keep a copy of their record in
    /// .metadata/metadata.json inside their folder.
    /// </summary>
    [Preserve]
    internal class ModsCache : IModsCache
    {
        /// <summary>
        /// Guards dictionary membership, both dirty sets, the active playset id and the local id
        /// counter. Because it is a Monitor lock it cannot span an await, so every method changes
        /// state under it, releases it, and only then awaits the save.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Lets only one journal write run at a time across both journals, so two saves triggered
        /// by separate changes cannot write a file at the same time. The snapshots themselves are
        /// built under _lock before the gate is entered.
        /// </summary>
        private readonly System.Threading.SemaphoreSlim _writeGate = new System.Threading.SemaphoreSlim(1, 1);
        /// <summary>
        /// Keyed by the playset's GetKey, which is derived from its id. It stays null until
        /// EnsurePlaysetsLoaded or LoadPlaysetsCache replaces it as a whole, so every reader goes
        /// through one of them first.
        /// </summary>
        private ChangeTrackedConcurrentDictionary<CachedPlaysetMetaData> _playsets;
        /// <summary>
        /// Subscribed mods are looked up with id.GetKey(version) and WIP mods with their guid, so
        /// the key shape depends on the kind of mod. Null until EnsureModsLoaded or LoadModsCache
        /// installs a new dictionary.
        /// </summary>
        private ChangeTrackedConcurrentDictionary<IMod> _mods;
        /// <summary>
        /// Keys of playsets changed locally since the last ResetAllDirtyInPlayset. They are saved
        /// as each record's dirty flag and restored from it on load, so the mark survives a
        /// restart.
        /// </summary>
        private readonly HashSet<string> _dirtyPlaysets = new HashSet<string>();
        /// <summary>
        /// Keys of mods changed locally; saved as the mods journal's dirty list and, on load, kept
        /// only for keys that still exist.
        /// </summary>
        private readonly HashSet<string> _dirtyMods = new HashSet<string>();
        /// <summary>
        /// Holds the playset's numeric id, not its key; null means no playset is active.
        /// UpdatePlaysetId moves it along when an id changes, and removal of that playset clears
        /// it.
        /// </summary>
        private int? _activePlaysetId;
        /// <summary>
        /// Next candidate for a locally generated id. CreateNewLocalPlaysetId skips taken ids and
        /// advances it past the one handed out. Id 0 belongs to the initial playset, so local ids
        /// start at 1.
        /// </summary>
        private int _nextLocalPlaysetId = 1;

        private readonly string _namespace;
        private readonly IPathFactory _pathFactory;
        private readonly IFileIO _fileIO;
        private readonly ILogger _logger;

        /// <summary>
        /// Only stores the dependencies; no file access happens until Init or the first method that
        /// loads a journal.
        /// </summary>
        public ModsCache(string @namespace, IPathFactory pathFactory, IFileIO fileIO, ILogger logger)
        {
            _namespace = @namespace;
            _pathFactory = pathFactory;
            _fileIO = fileIO;
            _logger = logger;
        }

        /// <summary>
        /// Creates the folders the mods cache keeps its journals and metadata in; nothing is
        /// loaded until the mods services read them.
        /// </summary>
        public async Task Init()
        {
            // Two folders: the parent directory of the playsets journal path, and the playsets
            // metadata path.
            foreach (string folder in new[]
                     {
                         System.IO.Path.GetDirectoryName(_pathFactory.GetJournalPath(DefaultJournalNames.PlaysetJournalName)),
                         _pathFactory.GetModPlaysetsMetadataPath()
                     })
            {
                // Each folder is attempted even if the other fails.
                FileIOStatus status = await _fileIO.CreateDirectory(folder).ConfigureAwait(false);
                // A failure is only logged; Init completes either way and returns nothing to the
                // caller.
                if (!status.Success)
                {
                    _logger?.Log("Could not create mods cache folder " + folder + ": " + status.Message, LogLevel.L2_Warning);
                }
            }
        }

        /// <summary>
        /// Reads the in-memory sets without loading anything, so it answers false before the
        /// journals are read. Unlike IsPlaysetDirty it does not consult the tracked general data's
        /// own IsDirty flag.
        /// </summary>
        public bool HasAnyDirty()
        {
            lock (_lock)
            {
                return _dirtyPlaysets.Count > 0 || _dirtyMods.Count > 0;
            }
        }

        /// <summary>
        /// A playset has two dirty sources, the key in _dirtyPlaysets and the tracked general
        /// data's flag, and both are cleared here. The journal is rewritten so the clean state
        /// persists; an unknown key only removes nothing and still saves.
        /// </summary>
        public async Task ResetAllDirtyInPlayset(string key)
        {
            await EnsurePlaysetsLoaded().ConfigureAwait(false);
            lock (_lock)
            {
                _dirtyPlaysets.Remove(key);
                if (_playsets.TryGetValue(key, out CachedPlaysetMetaData playset))
                {
                    playset.GeneralDataTracked.MarkClean();
                }
            }

            await SavePlaysets().ConfigureAwait(false);
        }

        /// <summary>
        /// Only the dirty mark is dropped; the mod stays cached. The mods journal is saved even
        /// when the key was not marked.
        /// </summary>
        public async Task ResetDirtyMod(string key)
        {
            await EnsureModsLoaded().ConfigureAwait(false);
            lock (_lock)
            {
                _dirtyMods.Remove(key);
            }

            await SaveMods().ConfigureAwait(false);
        }

        /// <summary>
        /// True when either the key was marked by a cache operation or the tracked general data
        /// reports changes of its own.
        /// </summary>
        public async Task<bool> IsPlaysetDirty(string key)
        {
            await EnsurePlaysetsLoaded().ConfigureAwait(false);
            lock (_lock)
            {
                return _dirtyPlaysets.Contains(key)
                       || (_playsets.TryGetValue(key, out CachedPlaysetMetaData playset) && playset.GeneralDataTracked.IsDirty);
            }
        }

        /// <summary>
        /// Returns the live dictionary, not a copy. Changes a caller makes through it are neither
        /// marked dirty nor saved until a cache method does so.
        /// </summary>
        public async Task<ChangeTrackedConcurrentDictionary<CachedPlaysetMetaData>> GetAllPlaysets()
        {
            await EnsurePlaysetsLoaded().ConfigureAwait(false);
            return _playsets;
        }

        /// <summary>
        /// The dictionary is keyed by GetKey, not by id, so this scans every playset and returns
        /// the first whose general data has the id, or null.
        /// </summary>
        public async Task<CachedPlaysetMetaData?> GetPlaysetOrNull(int key)
        {
            await EnsurePlaysetsLoaded().ConfigureAwait(false);
            return _playsets.Values.FirstOrDefault(p => p.GeneralDataTracked.TrackedObject.Id == key);
        }

        /// <summary>
        /// Live dictionary as well; unmanaged mods in it are the ones scanned from disk at load or
        /// refresh.
        /// </summary>
        public async Task<ChangeTrackedConcurrentDictionary<IMod>> GetAllMods()
        {
            await EnsureModsLoaded().ConfigureAwait(false);
            return _mods;
        }

        /// <summary>
        /// Loads mods and then playsets, because both are read. Each cached mod becomes a new Mod
        /// via ToMod, and its Playsets lists every playset whose entries contain the mod's key.
        /// Each playset is converted according to the mod's local type. The work grows with mods ×
        /// playsets × entries.
        /// </summary>
        public async Task<List<Mod>> GetAllModsWithPlaysetData()
        {
            await EnsureModsLoaded().ConfigureAwait(false);
            await EnsurePlaysetsLoaded().ConfigureAwait(false);
            var result = new List<Mod>();
            foreach (KeyValuePair<string, IMod> pair in _mods)
            {
                Mod mod = ToMod(pair.Value);
                // The cache key, not a recomputed one, is used both to match entries and to build
                // the per-mod playset view.
                mod.Playsets = _playsets.Values.Where(p => IsModInPlayset(p, pair.Key)).Select(p => ToPlaysetInMod(p, pair.Value, pair.Key)).ToList();
                result.Add(mod);
            }

            return result;
        }

        /// <summary>
        /// A null key gives null without a lookup. The result is a ToMod copy, so setting its
        /// fields does not change the cached object, except through the shared LocalData and Tags
        /// references.
        /// </summary>
        public async Task<Mod?> GetModOrNull(string key)
        {
            await EnsureModsLoaded().ConfigureAwait(false);
            return key != null && _mods.TryGetValue(key, out IMod mod) ? ToMod(mod) : null;
        }

        /// <summary>
        /// The playset lookup triggers the playsets load first, then mods are loaded.
        /// </summary>
        public async Task<List<IMod>> GetModsInPlayset(int playsetId)
        {
            CachedPlaysetMetaData playset = await GetPlaysetOrNull(playsetId).ConfigureAwait(false);
            await EnsureModsLoaded().ConfigureAwait(false);
            var result = new List<IMod>();
            // An unknown playset id gives an empty list rather than null.
            if (playset == null)
            {
                return result;
            }

            // Keys are gathered in list order (subscribed, then WIP, then unmanaged), not in load
            // order.
            IEnumerable<string> keys = playset.SubscribedModsTracked.Select(m => m.GetKey())
                .Concat(playset.WipModsTracked.Select(m => m.GetKey()))
                .Concat(playset.UnmanagedModsTracked.Select(m => m.GetKey()));
            foreach (string key in keys)
            {
                // Entries whose mod is no longer cached are skipped silently, so the result can be
                // shorter than the playset.
                if (_mods.TryGetValue(key, out IMod mod))
                {
                    result.Add(mod);
                }
            }

            return result;
        }

        public async Task<List<CachedPlaysetMetaData>> GetSubscribedModPlaysets(int modId, string? version = null)
        {
            await EnsurePlaysetsLoaded().ConfigureAwait(false);
            // With version null, any version of modId matches. Each playset appears at most once
            // even if it holds several versions.
            return _playsets.Values.Where(p => p.SubscribedModsTracked.Any(m => m.Id == modId && (version == null || m.Version == version))).ToList();
        }

        public async Task<List<CachedPlaysetMetaData>> GetWipModPlaysets(string name)
        {
            await EnsurePlaysetsLoaded().ConfigureAwait(false);
            // WIP entries keep the mod's guid in Id, so name is matched against that guid.
            return _playsets.Values.Where(p => p.WipModsTracked.Any(m => m.Id == name)).ToList();
        }

        public async Task<List<CachedPlaysetMetaData>> GetUnmanagedModPlaysets(string path)
        {
            await EnsurePlaysetsLoaded().ConfigureAwait(false);
            // Exact string match on the stored path, with no normalization of case or separators.
            return _playsets.Values.Where(p => p.UnmanagedModsTracked.Any(m => m.Path == path)).ToList();
        }

        /// <summary>
        /// Compares the key against each entry's GetKey in all three lists; a null playset or key
        /// gives false. Monitor locks are reentrant, so AddToPlayset can call this while it already
        /// holds _lock.
        /// </summary>
        public bool IsModInPlayset(CachedPlaysetMetaData playset, string modKey)
        {
            if (playset == null || modKey == null)
            {
                return false;
            }

            lock (_lock)
            {
                return playset.SubscribedModsTracked.Any(m => m.GetKey() == modKey)
                       || playset.WipModsTracked.Any(m => m.GetKey() == modKey)
                       || playset.UnmanagedModsTracked.Any(m => m.GetKey() == modKey);
            }
        }

        /// <summary>
        /// A duplicate key returns false before anything is marked or saved. True reports the
        /// in-memory add only; the journal write's status is not part of the return value.
        /// </summary>
        public async Task<bool> AddPlayset(string key, CachedPlaysetMetaData playsetMetaData, CancellationToken cancellationToken = default)
        {
            await EnsurePlaysetsLoaded().ConfigureAwait(false);
            lock (_lock)
            {
                if (!_playsets.TryAdd(key, playsetMetaData))
                {
                    return false;
                }

                _dirtyPlaysets.Add(key);
            }

            await SavePlaysets().ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// Overwrites the id in the caller's general data with a fresh local one. It also clears
        /// UpdatedSyncedWithBackend, which is the field hard clean uses to decide which playsets
        /// came from the backend.
        /// </summary>
        public async Task<bool> AddPlaysetWithAutoGeneratedPlaysetId(CachedPlaysetMetaData playsetMetaData, CancellationToken cancellationToken = default)
        {
            int id = await CreateNewLocalPlaysetId(cancellationToken).ConfigureAwait(false);
            PlaysetGeneralMetaData general = playsetMetaData.GeneralDataTracked.TrackedObject;
            general.Id = id;
            general.UpdatedSyncedWithBackend = null;
            // The key is computed after the id change, so it matches the new id. Example: with the
            // counter at 3 and key 3 free, the playset is stored under the key for 3 and the
            // counter becomes 4.
            return await AddPlayset(general.GetKey(), playsetMetaData, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Replaces the stored object under an existing key and never adds one. The key is not
        /// recomputed from playsetMetaData, so the caller has to pass the key that matches its id.
        /// </summary>
        public async Task<bool> UpdatePlayset(string key, CachedPlaysetMetaData playsetMetaData, CancellationToken cancellationToken = default)
        {
            await EnsurePlaysetsLoaded().ConfigureAwait(false);
            lock (_lock)
            {
                if (!_playsets.ContainsKey(key))
                {
                    return false;
                }

                _playsets[key] = playsetMetaData;
                _dirtyPlaysets.Add(key);
            }

            await SavePlaysets().ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// Moves a playset to the key of a new id. Its dirty mark and active status follow it, and
        /// it counts as synced from then on.
        /// </summary>
        public async Task<bool> UpdatePlaysetId(string key, int newPlaysetId, CancellationToken cancellationToken = default)
        {
            await EnsurePlaysetsLoaded().ConfigureAwait(false);
            lock (_lock)
            {
                // The record leaves the dictionary before its id changes, because its key is
                // derived from that id.
                if (!_playsets.TryRemove(key, out CachedPlaysetMetaData playset))
                {
                    return false;
                }

                PlaysetGeneralMetaData general = playset.GeneralDataTracked.TrackedObject;
                // Compared before the id is overwritten; afterwards the old id is gone.
                bool wasActive = _activePlaysetId == general.Id;
                // HashSet.Remove reports whether the old key was marked, so the mark can be
                // carried over to the new key.
                bool wasDirty = _dirtyPlaysets.Remove(key);
                general.Id = newPlaysetId;
                // Sets the synced timestamp to now unless it is already set. Hard clean then
                // treats this playset as a backend one.
                general.UpdatedSyncedWithBackend = general.UpdatedSyncedWithBackend ?? DateTime.UtcNow;
                // If another playset already has the new key, it is overwritten.
                _playsets[general.GetKey()] = playset;
                if (wasDirty)
                {
                    _dirtyPlaysets.Add(general.GetKey());
                }

                if (wasActive)
                {
                    _activePlaysetId = newPlaysetId;
                }
            }

            await SavePlaysets().ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// The entries' mods stay cached. The dirty mark goes, and an active playset becomes none.
        /// On success the result is the journal write's status.
        /// </summary>
        public async Task<ModsCacheError> RemovePlayset(string key, CancellationToken cancellationToken = default)
        {
            await EnsurePlaysetsLoaded().ConfigureAwait(false);
            lock (_lock)
            {
                if (!_playsets.TryRemove(key, out CachedPlaysetMetaData removed))
                {
                    return Error(Contracts.Enums.Errors.NotFound.NoModPlayset, "No playset " + key);
                }

                _dirtyPlaysets.Remove(key);
                if (_activePlaysetId == removed.GeneralDataTracked.TrackedObject.Id)
                {
                    _activePlaysetId = null;
                }
            }

            return await SavePlaysets().ConfigureAwait(false);
        }

        /// <summary>
        /// Replaces the in-memory playsets as a whole. When the journal file is absent it creates a
        /// single initial playset and saves. A read error returns FileIOError and leaves earlier
        /// state untouched, including a null _playsets.
        /// </summary>
        public async Task<Result> LoadPlaysetsCache(CancellationToken cancellationToken = default)
        {
            string path = _pathFactory.GetJournalPath(DefaultJournalNames.PlaysetJournalName);
            var playsets = new ChangeTrackedConcurrentDictionary<CachedPlaysetMetaData>();
            if (_fileIO.PathExists(path))
            {
                OperationResult<PlaysetsJournal> read = await _fileIO.ReadJSON<PlaysetsJournal>(path).ConfigureAwait(false);
                if (!read.Status.Success || read.Result == null)
                {
                    return Error(Contracts.Enums.Errors.InternalError.FileIOError, "Could not read the playsets journal: " + read.Status.Message);
                }

                lock (_lock)
                {
                    _dirtyPlaysets.Clear();
                    // A null list in the journal is read as no playsets.
                    foreach (PlaysetRecord record in read.Result.playsets ?? new List<PlaysetRecord>())
                    {
                        // Records without general data cannot produce a key, so they are dropped;
                        // the next save removes them from the file.
                        if (record?.general == null)
                        {
                            continue;
                        }

                        var playset = new CachedPlaysetMetaData(record.general);
                        playset.SubscribedModsTracked.AddRange(record.subscribed ?? new List<PlaysetSubscribedModMetaData>());
                        playset.WipModsTracked.AddRange(record.wip ?? new List<PlaysetWipModMetaData>());
                        playset.UnmanagedModsTracked.AddRange(record.unmanaged ?? new List<PlaysetUnmanagedModMetaData>());
                        // The journal stores no keys; each key is rebuilt from the general data's
                        // id.
                        string key = record.general.GetKey();
                        playsets[key] = playset;
                        // Restores the saved dirty flag. The merged value was written by
                        // SavePlaysets, so the general data's own flag comes back through this
                        // set.
                        if (record.dirty)
                        {
                            _dirtyPlaysets.Add(key);
                        }
                    }

                    _activePlaysetId = read.Result.activePlaysetId;
                    // A counter missing from the journal reads as 0. It is raised to 1 so a new
                    // local id can never be 0, the initial playset's id.
                    _nextLocalPlaysetId = Math.Max(1, read.Result.nextLocalPlaysetId);
                    // Assigned last, under the lock, so _playsets switches from the old dictionary
                    // to the fully filled new one in one step.
                    _playsets = playsets;
                }

                return Result.ResultSuccessful();
            }

            // First use: one local playset, active.
            var initial = new CachedPlaysetMetaData(new PlaysetGeneralMetaData
            {
                Id = 0,
                Name = Constants.InitialPlaysetName,
                Updated = DateTime.UtcNow
            });
            // The initial playset is marked dirty and made active, and the counter restarts at 1
            // because id 0 is now taken.
            lock (_lock)
            {
                _nextLocalPlaysetId = 1;
                _playsets = playsets;
                _playsets[initial.GetKey()] = initial;
                _dirtyPlaysets.Add(initial.GetKey());
                _activePlaysetId = 0;
            }

            // Written at once, so the next start takes the journal branch instead of creating
            // another initial playset.
            return await SavePlaysets().ConfigureAwait(false);
        }

        /// <summary>
        /// With a version this is an exact key lookup. Without one, the subscribed copy with the
        /// latest InstalledDate wins; null dates sort last in the descending order.
        /// </summary>
        public async Task<IMod?> GetSubscribedMod(int id, string version)
        {
            await EnsureModsLoaded().ConfigureAwait(false);
            if (version != null)
            {
                // A cached mod under that key that is not a subscribed mod gives null.
                return _mods.TryGetValue(id.GetKey(version), out IMod mod) && mod.IsSubscribedMod() ? mod : null;
            }

            return _mods.Values.Where(m => m.Id == id && m.IsSubscribedMod()).OrderByDescending(m => m.InstalledDate).FirstOrDefault();
        }

        public async Task<IMod?> GetWipMod(string guid)
        {
            await EnsureModsLoaded().ConfigureAwait(false);
            // Requires both the guid key and a WIP local type, so any other mod stored under the
            // same key gives null.
            return guid != null && _mods.TryGetValue(guid, out IMod mod) && mod.LocalData?.LocalType == LocalType.WorkInProgress ? mod : null;
        }

        public async Task<IMod?> GetUnmanagedMod(string path)
        {
            await EnsureModsLoaded().ConfigureAwait(false);
            // Matches either the folder name, which is the Name set by the disk scan, or the
            // absolute folder path.
            return _mods.Values.FirstOrDefault(m => m.LocalData?.LocalType == LocalType.Unmanaged && (m.Name == path || m.LocalData.FolderAbsolutePath == path));
        }

        /// <summary>
        /// A duplicate key returns InvalidData and nothing is written. Otherwise the metadata file
        /// is written first, then the journal, and only the journal write decides the result; a
        /// failed metadata write is only logged.
        /// </summary>
        public async Task<ModsCacheError> AddMod(IMod mod, CancellationToken cancellationToken = default)
        {
            await EnsureModsLoaded().ConfigureAwait(false);
            string key = mod.GetKey();
            lock (_lock)
            {
                if (!_mods.TryAdd(key, mod))
                {
                    return Error(Contracts.Enums.Errors.BadInput.InvalidData, "Mod " + key + " is already cached");
                }

                _dirtyMods.Add(key);
            }

            await WriteModMetadata(mod).ConfigureAwait(false);
            return await SaveMods().ConfigureAwait(false);
        }

        /// <summary>
        /// Replaces the cached object by its key. A mod whose id, version or name changed has a
        /// different key and so gets NotFound instead.
        /// </summary>
        public async Task<ModsCacheError> UpdateMod(IMod mod, CancellationToken cancellationToken = default)
        {
            await EnsureModsLoaded().ConfigureAwait(false);
            string key = mod.GetKey();
            lock (_lock)
            {
                if (!_mods.ContainsKey(key))
                {
                    return Error(Contracts.Enums.Errors.NotFound.NoMod, "Mod " + key + " is not cached");
                }

                _mods[key] = mod;
                _dirtyMods.Add(key);
            }

            await WriteModMetadata(mod).ConfigureAwait(false);
            return await SaveMods().ConfigureAwait(false);
        }

        /// <summary>
        /// Removes only the cache record and its dirty mark. The mod's folder and any playset
        /// entries with the key stay; the soft pass of CleanUpSyncedModState drops such entries
        /// later.
        /// </summary>
        public async Task<ModsCacheError> DeleteMod(string key, CancellationToken cancellationToken = default)
        {
            await EnsureModsLoaded().ConfigureAwait(false);
            lock (_lock)
            {
                if (!_mods.TryRemove(key, out IMod _))
                {
                    return Error(Contracts.Enums.Errors.NotFound.NoMod, "Mod " + key + " is not cached");
                }

                _dirtyMods.Remove(key);
            }

            return await SaveMods().ConfigureAwait(false);
        }

        /// <summary>
        /// Rebuilds subscribed and WIP mods from the metadata files in their folders. It never
        /// fails as a whole: missing roots, a failed listing and unreadable files are all skipped,
        /// so Success stays true.
        /// </summary>
        public async Task<LoadModsResult> GetSubscribedAndWipModsFromDisk(CancellationToken cancellationToken = default)
        {
            var result = new LoadModsResult { Success = true };
            foreach (LocalType type in new[] { LocalType.Subscribed, LocalType.WorkInProgress })
            {
                // An empty name gives the root folder for that type.
                string root = _pathFactory.GetModsPath("", type);
                if (!_fileIO.PathExists(root))
                {
                    continue;
                }

                OperationResult<List<string>> folders = await _fileIO.ListDirectories(root).ConfigureAwait(false);
                // A failed listing leaves Result null, which is read as no folders.
                foreach (string folder in folders.Result ?? new List<string>())
                {
                    // Relative entries are joined to the root; rooted ones are kept as they are.
                    string folderPath = Path.IsPathRooted(folder) ? folder : Path.Combine(root, folder);
                    // Skips folders whose name starts with the temporary prefix followed by the
                    // id/version delimiter. Also skips folders where ModPath cannot verify a
                    // metadata file; that check provides metadataPath.
                    if (Path.GetFileName(folderPath).StartsWith(Constants.TemporaryFolderPrefix + Constants.ModIdVersionFoldernameDelimiter, StringComparison.Ordinal)
                        || !ModPath.VerifyModResourceAbsolutePath(_fileIO, folderPath, Constants.MetadataFileName, out string metadataPath))
                    {
                        continue;
                    }

                    OperationResult<Mod> mod = await _fileIO.ReadJSON<Mod>(metadataPath).ConfigureAwait(false);
                    if (!mod.Status.Success || mod.Result == null)
                    {
                        _logger?.Log("Unreadable mod metadata " + metadataPath, LogLevel.L2_Warning);
                        continue;
                    }

                    // The scanned type and folder overwrite whatever the metadata file recorded,
                    // so a moved folder is registered under its current path.
                    mod.Result.LocalData = mod.Result.LocalData ?? new LocalData();
                    mod.Result.LocalData.LocalType = type;
                    mod.Result.LocalData.FolderAbsolutePath = folderPath;
                    // Later folders with the same key overwrite earlier ones.
                    result.Mods[mod.Result.GetKey()] = mod.Result;
                }
            }

            return result;
        }

        /// <summary>
        /// Every direct subfolder of the unmanaged root becomes a mod named after the folder, with
        /// nothing inside it read except file sizes. Id and Version keep their defaults, so the key
        /// comes from the other fields.
        /// </summary>
        public async Task<LoadModsResult> GetUnmanagedModsFromDisk(CancellationToken cancellationToken = default)
        {
            var result = new LoadModsResult { Success = true };
            string root = _pathFactory.GetModsPath("", LocalType.Unmanaged);
            if (!_fileIO.PathExists(root))
            {
                return result;
            }

            OperationResult<List<string>> folders = await _fileIO.ListDirectories(root).ConfigureAwait(false);
            foreach (string folder in folders.Result ?? new List<string>())
            {
                string folderPath = Path.IsPathRooted(folder) ? folder : Path.Combine(root, folder);
                string name = Path.GetFileName(folderPath);
                var mod = new Mod
                {
                    Name = name,
                    DisplayName = name,
                    Size = FolderSize(folderPath),
                    State = ModState.Unknown,
                    Tags = new List<ModTag>(),
                    LocalData = new LocalData
                    {
                        LocalType = LocalType.Unmanaged,
                        FolderAbsolutePath = folderPath,
                        ContentFileOrFolder = folderPath
                    }
                };
                result.Mods[mod.GetKey()] = mod;
            }

            return result;
        }

        /// <summary>
        /// Brings cached unmanaged mods in line with the folders. Cached ones missing on disk are
        /// removed from the cache and from every playset, new folders are added, and known ones get
        /// only a fresh size.
        /// </summary>
        public async Task<LoadUnmanagedModsResult> RefreshUnmanagedModsCache(CancellationToken cancellationToken = default)
        {
            await EnsureModsLoaded().ConfigureAwait(false);
            LoadModsResult onDisk = await GetUnmanagedModsFromDisk(cancellationToken).ConfigureAwait(false);
            var result = new LoadUnmanagedModsResult { Success = true };
            lock (_lock)
            {
                // ToList takes a snapshot, so removing from _mods inside the loop does not change
                // the sequence being enumerated.
                foreach (KeyValuePair<string, IMod> cached in _mods.Where(m => m.Value.LocalData?.LocalType == LocalType.Unmanaged).ToList())
                {
                    if (!onDisk.Mods.ContainsKey(cached.Key))
                    {
                        _mods.TryRemove(cached.Key, out IMod _);
                        result.ModsRemoved.Add(cached.Value);
                    }
                }

                foreach (KeyValuePair<string, IMod> found in onDisk.Mods)
                {
                    if (!_mods.ContainsKey(found.Key))
                    {
                        _mods[found.Key] = found.Value;
                        result.ModsAdded.Add(found.Value);
                    }
                    else
                    {
                        // Only Size is refreshed, in place on the cached object; its other fields
                        // are kept.
                        _mods[found.Key].Size = found.Value.Size;
                    }
                }
            }

            // Playset cleanup runs after the lock is released because RemoveModFromPlayset awaits.
            // Only playsets that actually held a removed mod are saved.
            if (result.ModsRemoved.Count > 0)
            {
                await EnsurePlaysetsLoaded().ConfigureAwait(false);
                foreach (IMod removed in result.ModsRemoved)
                {
                    foreach (CachedPlaysetMetaData playset in _playsets.Values.ToList())
                    {
                        await RemoveModFromPlayset(removed.GetKey(), playset, cancellationToken).ConfigureAwait(false);
                    }
                }
            }

            // SaveMods leaves unmanaged mods out, so this persists the other mods' state; on a
            // failed write the added and removed lists are not returned.
            ModsCacheError saved = await SaveMods().ConfigureAwait(false);
            if (!saved.Success)
            {
                return new LoadUnmanagedModsResult { Success = false, Error = saved.Error };
            }

            return result;
        }

        /// <summary>
        /// Builds a new dictionary. Subscribed and WIP mods come from the journal if it exists,
        /// otherwise from a folder scan; unmanaged mods are then added from disk in both cases.
        /// Nothing is saved here, so the folder-scan branch runs again on every load until some
        /// change writes a mods journal.
        /// </summary>
        public async Task<Result> LoadModsCache(CancellationToken cancellationToken = default)
        {
            string path = _pathFactory.GetJournalPath(DefaultJournalNames.ModsJournalName);
            var mods = new ChangeTrackedConcurrentDictionary<IMod>();
            var dirty = new List<string>();
            if (_fileIO.PathExists(path))
            {
                OperationResult<ModsJournal> read = await _fileIO.ReadJSON<ModsJournal>(path).ConfigureAwait(false);
                if (!read.Status.Success || read.Result == null)
                {
                    return Error(Contracts.Enums.Errors.InternalError.FileIOError, "Could not read the mods journal: " + read.Status.Message);
                }

                foreach (Mod mod in read.Result.mods ?? new List<Mod>())
                {
                    if (mod != null)
                    {
                        // Keys are recomputed from each stored mod; a later duplicate overwrites
                        // an earlier one.
                        mods[mod.GetKey()] = mod;
                    }
                }

                dirty.AddRange(read.Result.dirty ?? new List<string>());
            }
            else
            {
                foreach (KeyValuePair<string, IMod> mod in (await GetSubscribedAndWipModsFromDisk(cancellationToken).ConfigureAwait(false)).Mods)
                {
                    mods[mod.Key] = mod.Value;
                }
            }

            foreach (KeyValuePair<string, IMod> mod in (await GetUnmanagedModsFromDisk(cancellationToken).ConfigureAwait(false)).Mods)
            {
                // TryAdd, so a journal mod with the same key keeps precedence over the folder
                // scan.
                mods.TryAdd(mod.Key, mod.Value);
            }

            lock (_lock)
            {
                _dirtyMods.Clear();
                // Dirty keys of mods that are no longer present are dropped. Example: dirty [a, b]
                // with only a loaded keeps a.
                foreach (string key in dirty.Where(mods.ContainsKey))
                {
                    _dirtyMods.Add(key);
                }

                _mods = mods;
            }

            return Result.ResultSuccessful();
        }

        /// <summary>
        /// Example: counter 1 with the keys for 1 and 2 already used returns 3 and leaves the
        /// counter at 4. The new counter reaches disk with the next SavePlaysets.
        /// </summary>
        public async Task<int> CreateNewLocalPlaysetId(CancellationToken cancellationToken = default)
        {
            await EnsurePlaysetsLoaded().ConfigureAwait(false);
            lock (_lock)
            {
                int id = _nextLocalPlaysetId;
                while (_playsets.ContainsKey(id.GetLocalPlaysetKey()))
                {
                    id++;
                }

                _nextLocalPlaysetId = id + 1;
                return id;
            }
        }

        /// <summary>
        /// Only Name and Updated are set here; the id is filled in by
        /// AddPlaysetWithAutoGeneratedPlaysetId.
        /// </summary>
        public async Task<bool> CreateLocalPlayset(string playsetName, FlowData? flowData = null, CancellationToken cancellationToken = default)
        {
            var playset = new CachedPlaysetMetaData(new PlaysetGeneralMetaData
            {
                Name = playsetName,
                Updated = DateTime.UtcNow
            });
            return await AddPlaysetWithAutoGeneratedPlaysetId(playset, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Edits the tracked general data in place and passes it back through Update. Then
        /// UpdatePlayset stores the same object under its existing key, which marks it dirty and
        /// saves it.
        /// </summary>
        public async Task<bool> RenameLocalPlayset(int playsetId, string playsetName, FlowData? flowData = null, CancellationToken cancellationToken = default)
        {
            CachedPlaysetMetaData playset = await GetPlaysetOrNull(playsetId).ConfigureAwait(false);
            if (playset == null)
            {
                return false;
            }

            PlaysetGeneralMetaData general = playset.GeneralDataTracked.TrackedObject;
            general.Name = playsetName;
            general.Updated = DateTime.UtcNow;
            playset.GeneralDataTracked.Update(general);
            return await UpdatePlayset(playset.GetKey(), playset, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Looks up the playset by id to get its key, then removes it by key, so an active playset
        /// also stops being active.
        /// </summary>
        public async Task<ModsCacheError> DeleteLocalPlayset(int playsetId, FlowData? flowData = null, CancellationToken cancellationToken = default)
        {
            CachedPlaysetMetaData playset = await GetPlaysetOrNull(playsetId).ConfigureAwait(false);
            if (playset == null)
            {
                return Error(Contracts.Enums.Errors.NotFound.NoModPlayset, "No playset " + playsetId);
            }

            return await RemovePlayset(playset.GetKey(), cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Copies the mod with ToMod and replaces its LocalData with a Subscribed one carrying the
        /// download's file names. It then updates the mod if its key is cached, otherwise adds it.
        /// The copy shares Tags with the incoming mod.
        /// </summary>
        public async Task<ModsCacheError> CacheNewSubscribedMod(IMod mod, DownloadResult downloadResult)
        {
            await EnsureModsLoaded().ConfigureAwait(false);
            Mod cached = ToMod(mod);
            cached.LocalData = new LocalData
            {
                LocalType = LocalType.Subscribed,
                FolderAbsolutePath = mod.LocalData?.FolderAbsolutePath ?? _pathFactory.GetModsPath(ModPath.GetModFolderName(mod.Id, mod.Version, false, _logger)),
                ContentFileOrFolder = downloadResult?.ContentFileOrFolder,
                ThumbnailFilename = downloadResult?.ThumbnailFilename,
                ScreenshotsFilenames = downloadResult?.ScreenshotsFilenames ?? new List<string>()
            };
            // An install date already present is kept.
            cached.InstalledDate = cached.InstalledDate ?? DateTime.UtcNow;
            return _mods.ContainsKey(cached.GetKey())
                ? await UpdateMod(cached).ConfigureAwait(false)
                : await AddMod(cached).ConfigureAwait(false);
        }

        /// <summary>
        /// The new guid names the folder, is stored as Name and is the cache key. The folder is
        /// created before anything is cached.
        /// </summary>
        public async Task<RegisterResult> RegisterWIP(string displayName, string? shortDescription = null, string? longDescription = null, ulong size = 0, FlowData? flowData = null, CancellationToken cancellationToken = default)
        {
            string guid = Guid.NewGuid().ToString();
            string folder = _pathFactory.GetModsPath(guid, LocalType.WorkInProgress);
            FileIOStatus created = await _fileIO.CreateDirectory(folder).ConfigureAwait(false);
            if (!created.Success)
            {
                // A failed folder creation returns at once; nothing is cached.
                return created.ToResult<RegisterResult>();
            }

            var mod = new Mod
            {
                Name = guid,
                DisplayName = displayName,
                ShortDescription = shortDescription,
                LongDescription = longDescription,
                Size = size,
                State = ModState.Unknown,
                Tags = new List<ModTag>(),
                LatestUpdate = DateTime.UtcNow,
                LocalData = new LocalData
                {
                    LocalType = LocalType.WorkInProgress,
                    FolderAbsolutePath = folder
                }
            };
            ModsCacheError added = await AddMod(mod, cancellationToken).ConfigureAwait(false);
            if (!added.Success)
            {
                return added.CastTo<RegisterResult>();
            }

            return new RegisterResult { Success = true, Guid = guid, Path = folder };
        }

        /// <summary>
        /// Adopts an existing folder as a WIP mod without creating or checking it. It reuses
        /// wipData.guid if one is given, otherwise makes a new one, and then adds or replaces the
        /// cached record.
        /// </summary>
        public async Task<RegisterResult> RegisterExistingWIP(UpdateWipData wipData, string path, int? modId = null, FlowData? flowData = null, CancellationToken cancellationToken = default)
        {
            if (wipData == null || string.IsNullOrEmpty(path))
            {
                return new RegisterResult { Success = false, Error = new Error(Contracts.Enums.Errors.InvalidInput.MissingParameter, "WIP data and a folder are required") };
            }

            string guid = string.IsNullOrEmpty(wipData.guid) ? Guid.NewGuid().ToString() : wipData.guid;
            var mod = new Mod
            {
                Id = modId ?? 0,
                Name = guid,
                State = ModState.Unknown,
                Tags = new List<ModTag>(),
                LocalData = new LocalData
                {
                    LocalType = LocalType.WorkInProgress,
                    FolderAbsolutePath = path
                }
            };
            // The LocalData built above is kept, so the type stays WIP and FolderAbsolutePath
            // stays path.
            ApplyWipData(mod, wipData);
            // Existence is decided by GetWipMod, so a non-WIP mod under the same key leads to
            // AddMod, which then fails on the duplicate key.
            IMod existing = await GetWipMod(guid).ConfigureAwait(false);
            ModsCacheError stored = existing == null
                ? await AddMod(mod, cancellationToken).ConfigureAwait(false)
                : await UpdateMod(mod, cancellationToken).ConfigureAwait(false);
            if (!stored.Success)
            {
                return stored.CastTo<RegisterResult>();
            }

            return new RegisterResult { Success = true, Guid = guid, Path = path };
        }

        public async Task<Result> UpdateWIP(UpdateWipData updateWipData, FlowData? flowData = null, CancellationToken cancellationToken = default)
        {
            // A null updateWipData gives a null guid, which GetWipMod answers with null, so the
            // call ends in NotFound.
            IMod mod = await GetWipMod(updateWipData?.guid).ConfigureAwait(false);
            if (mod == null)
            {
                return Error(Contracts.Enums.Errors.NotFound.NoMod, "No WIP mod " + updateWipData?.guid);
            }

            // The cached object is changed in place before UpdateMod stores and saves it.
            ApplyWipData(mod, updateWipData);
            return await UpdateMod(mod, cancellationToken).ConfigureAwait(false);
        }

        public async Task<Result> UnregisterWIP(string guid, FlowData? flowData = null, CancellationToken cancellationToken = default)
        {
            IMod mod = await GetWipMod(guid).ConfigureAwait(false);
            if (mod == null)
            {
                return Error(Contracts.Enums.Errors.NotFound.NoMod, "No WIP mod " + guid);
            }

            // Every playset holding the guid loses its entry, each with its own save, before the
            // cache record goes.
            foreach (CachedPlaysetMetaData playset in await GetWipModPlaysets(guid).ConfigureAwait(false))
            {
                await RemoveModFromPlayset(guid, playset, cancellationToken).ConfigureAwait(false);
            }

            // The WIP folder is the author's work and stays on disk.
            return await DeleteMod(guid, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The entry key is modId.GetKey(version), the same shape as the mod cache key. The entry
        /// is enabled and placed after the current highest load order.
        /// </summary>
        public Task<bool> AddSubscribedModToPlayset(int modId, string version, ulong size, CachedPlaysetMetaData cachedPlayset, CancellationToken cancellationToken = default)
        {
            return AddToPlayset(cachedPlayset, modId.GetKey(version), size, order => cachedPlayset.SubscribedModsTracked.Add(new PlaysetSubscribedModMetaData
            {
                Id = modId,
                Version = version,
                IsEnabled = true,
                LoadOrder = order
            }));
        }

        /// <summary>
        /// The WIP entry stores the guid-based name as Id, which is the WIP mod's cache key.
        /// </summary>
        public Task<bool> AddWipModToPlayset(string modName, ulong size, CachedPlaysetMetaData cachedPlayset, CancellationToken cancellationToken = default)
        {
            return AddToPlayset(cachedPlayset, modName, size, order => cachedPlayset.WipModsTracked.Add(new PlaysetWipModMetaData
            {
                Id = modName,
                IsEnabled = true,
                LoadOrder = order
            }));
        }

        /// <summary>
        /// The unmanaged entry stores modPath as Path; GetUnmanagedModPlaysets matches on this
        /// exact string.
        /// </summary>
        public Task<bool> AddUnmanagedModToPlayset(string modPath, ulong size, CachedPlaysetMetaData cachedPlayset, CancellationToken cancellationToken = default)
        {
            return AddToPlayset(cachedPlayset, modPath, size, order => cachedPlayset.UnmanagedModsTracked.Add(new PlaysetUnmanagedModMetaData
            {
                Path = modPath,
                IsEnabled = true,
                LoadOrder = order
            }));
        }

        /// <summary>
        /// Removes every entry with the key from all three lists. The mod's cached size, or 0 if
        /// uncached, is passed to UpdateMetaFromRemovedMod capped at ModsSize, so the unsigned
        /// total is never asked to drop below zero. Example: size 150 with ModsSize 100 passes 100.
        /// Returns false without saving when nothing matched.
        /// </summary>
        public async Task<bool> RemoveModFromPlayset(string modKey, CachedPlaysetMetaData cachedPlayset, CancellationToken cancellationToken = default)
        {
            await EnsureModsLoaded().ConfigureAwait(false);
            lock (_lock)
            {
                int removed = cachedPlayset.SubscribedModsTracked.RemoveAll(m => m.GetKey() == modKey)
                              + cachedPlayset.WipModsTracked.RemoveAll(m => m.GetKey() == modKey)
                              + cachedPlayset.UnmanagedModsTracked.RemoveAll(m => m.GetKey() == modKey);
                if (removed == 0)
                {
                    return false;
                }

                PlaysetGeneralMetaData general = cachedPlayset.GeneralDataTracked.TrackedObject;
                ulong size = _mods.TryGetValue(modKey, out IMod mod) ? mod.Size : 0;
                general.UpdateMetaFromRemovedMod(Math.Min(size, general.ModsSize));
                cachedPlayset.GeneralDataTracked.Update(general);
                // Closes the gap left by the removed entry, so load orders stay 0..n-1.
                Renumber(cachedPlayset);
                _dirtyPlaysets.Add(cachedPlayset.GetKey());
            }

            await SavePlaysets().ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// Deletes the folder first, then the cache record. The folder is the cached path or, when
        /// the mod is uncached, the ModPath-derived name under the mods path. With version null,
        /// GetSubscribedMod supplies the latest installed copy.
        /// </summary>
        public async Task<ModsCacheError> CleanUpSubscribedMod(int modId, string version, CancellationToken cancellationToken = default)
        {
            IMod mod = await GetSubscribedMod(modId, version).ConfigureAwait(false);
            string folder = mod?.LocalData?.FolderAbsolutePath ?? _pathFactory.GetModsPath(ModPath.GetModFolderName(modId, version, false, _logger) ?? "");
            // A folder string equal to the bare mods root is not deleted, nor is an empty one.
            if (!string.IsNullOrEmpty(folder) && folder != _pathFactory.GetModsPath() && _fileIO.PathExists(folder))
            {
                FileIOStatus deleted = await _fileIO.DeleteDirectory(folder, true).ConfigureAwait(false);
                if (!deleted.Success)
                {
                    // A failed deletion keeps the cache record and returns the file status.
                    return new ModsCacheError(deleted.ToResult()) { FileIoStatus = deleted };
                }
            }

            // Without a cached record the call still succeeds, so it also removes folders that
            // have no record.
            if (mod == null)
            {
                return new ModsCacheError { Success = true };
            }

            return await DeleteMod(mod.GetKey(), cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Applies the requested positions to the matching entries and ignores negative values and
        /// unknown mods. It then renumbers; ties are resolved by list order because OrderBy is
        /// stable. Example: A0 B1 C2 with C set to 0 gives A0 B1 C0, which renumbers to A0 C1 B2.
        /// </summary>
        public async Task UpdateModsLoadOrderInPlayset(CachedPlaysetMetaData cachedPlayset, List<ModLoadOrder> modLoadOrder, CancellationToken cancellationToken = default)
        {
            lock (_lock)
            {
                foreach (ModLoadOrder order in modLoadOrder ?? new List<ModLoadOrder>())
                {
                    // The lookup depends on the requested mod's local type; see FindEntry.
                    IPlaysetModMetaData entry = FindEntry(cachedPlayset, order.Mod);
                    if (entry != null && order.LoadOrder >= 0)
                    {
                        entry.LoadOrder = order.LoadOrder;
                    }
                }

                Renumber(cachedPlayset);
                PlaysetGeneralMetaData general = cachedPlayset.GeneralDataTracked.TrackedObject;
                general.Updated = DateTime.UtcNow;
                cachedPlayset.GeneralDataTracked.Update(general);
                _dirtyPlaysets.Add(cachedPlayset.GetKey());
            }

            await SavePlaysets().ConfigureAwait(false);
        }

        /// <summary>
        /// With a subscribed order, it sets subscribed entries by mod id, so every version of an id
        /// gets the same value. Without one, each entry gets its list index. Then WIP and unmanaged
        /// entries are moved after the highest subscribed position, and everything is renumbered.
        /// </summary>
        public async Task<bool> ResetLoadOrderInPlayset(int playsetId, List<ModLoadOrder> subscribedModLoadOrder, CancellationToken cancellationToken = default)
        {
            CachedPlaysetMetaData playset = await GetPlaysetOrNull(playsetId).ConfigureAwait(false);
            if (playset == null)
            {
                return false;
            }

            lock (_lock)
            {
                if (subscribedModLoadOrder != null && subscribedModLoadOrder.Count > 0)
                {
                    foreach (ModLoadOrder order in subscribedModLoadOrder)
                    {
                        // A ModLoadOrder with a null Mod compares against null and matches no
                        // entry.
                        foreach (PlaysetSubscribedModMetaData entry in playset.SubscribedModsTracked.Where(m => m.Id == order.Mod?.Id))
                        {
                            entry.LoadOrder = order.LoadOrder;
                        }
                    }
                }
                else
                {
                    // No order given: the order the mods were added in.
                    int index = 0;
                    foreach (IPlaysetModMetaData entry in AllEntries(playset).ToList())
                    {
                        entry.LoadOrder = index++;
                    }
                }

                // WIP and unmanaged mods load after the subscribed ones.
                int next = playset.SubscribedModsTracked.Count == 0 ? 0 : playset.SubscribedModsTracked.Max(m => m.LoadOrder) + 1;
                // Sorting by the current values keeps WIP and unmanaged in their relative order
                // while moving them to the end.
                foreach (IPlaysetModMetaData entry in playset.WipModsTracked.Cast<IPlaysetModMetaData>().Concat(playset.UnmanagedModsTracked).OrderBy(m => m.LoadOrder).ToList())
                {
                    entry.LoadOrder = next++;
                }

                Renumber(playset);
                _dirtyPlaysets.Add(playset.GetKey());
            }

            await SavePlaysets().ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// null clears the active playset, while a non-null id must belong to an existing playset.
        /// Returns whether the journal write succeeded.
        /// </summary>
        public async Task<bool> SetActivePlayset(int? playsetId)
        {
            await EnsurePlaysetsLoaded().ConfigureAwait(false);
            if (playsetId != null && await GetPlaysetOrNull(playsetId.Value).ConfigureAwait(false) == null)
            {
                return false;
            }

            lock (_lock)
            {
                _activePlaysetId = playsetId;
            }

            return (await SavePlaysets().ConfigureAwait(false)).Success;
        }

        /// <summary>
        /// Copies the id under the lock, then resolves it; an id whose playset no longer exists
        /// gives null.
        /// </summary>
        public async Task<CachedPlaysetMetaData?> GetActivePlayset()
        {
            await EnsurePlaysetsLoaded().ConfigureAwait(false);
            int? id;
            lock (_lock)
            {
                id = _activePlaysetId;
            }

            return id == null ? null : await GetPlaysetOrNull(id.Value).ConfigureAwait(false);
        }

        /// <summary>
        /// Hard clean removes subscribed mods together with their folders, drops playsets that have
        /// a sync timestamp, and empties the subscribed entries of the others. Soft clean only
        /// drops playset entries whose mod key is no longer cached. Both save playsets, then mods,
        /// and skip the mods save if the playsets save failed.
        /// </summary>
        public async Task<Result> CleanUpSyncedModState(bool hardClean = false)
        {
            await EnsurePlaysetsLoaded().ConfigureAwait(false);
            await EnsureModsLoaded().ConfigureAwait(false);
            if (hardClean)
            {
                // The player's backend state goes: subscribed mods (files too) and the playsets
                // that came from the backend. Local playsets, WIP and unmanaged mods stay.
                foreach (IMod mod in _mods.Values.Where(m => m.IsSubscribedMod()).ToList())
                {
                    // Stops at the first failed deletion. Earlier mods are already gone from disk
                    // and from the cache, and the playsets are not yet changed.
                    ModsCacheError cleaned = await CleanUpSubscribedMod(mod.Id, mod.Version).ConfigureAwait(false);
                    if (!cleaned.Success)
                    {
                        return cleaned;
                    }
                }

                lock (_lock)
                {
                    foreach (KeyValuePair<string, CachedPlaysetMetaData> playset in _playsets.ToList())
                    {
                        // Only the sync timestamp decides, not the id; see UpdatePlaysetId and
                        // AddPlaysetWithAutoGeneratedPlaysetId.
                        if (playset.Value.GeneralDataTracked.TrackedObject.UpdatedSyncedWithBackend != null)
                        {
                            _playsets.TryRemove(playset.Key, out CachedPlaysetMetaData _);
                            _dirtyPlaysets.Remove(playset.Key);
                        }
                        else
                        {
                            playset.Value.SubscribedModsTracked.Clear();
                            // Renumbering closes the gaps left by the removed subscribed entries.
                            Renumber(playset.Value);
                        }
                    }

                    // The active id is cleared only if no remaining playset has it.
                    if (_activePlaysetId != null && !_playsets.Values.Any(p => p.GeneralDataTracked.TrackedObject.Id == _activePlaysetId))
                    {
                        _activePlaysetId = null;
                    }
                }
            }
            else
            {
                // Entries whose mod is no longer cached are dropped.
                lock (_lock)
                {
                    foreach (CachedPlaysetMetaData playset in _playsets.Values)
                    {
                        // Load orders keep their values here, which can leave gaps, and the
                        // playsets are not marked dirty.
                        playset.SubscribedModsTracked.RemoveAll(m => !_mods.ContainsKey(m.GetKey()));
                        playset.WipModsTracked.RemoveAll(m => !_mods.ContainsKey(m.GetKey()));
                        playset.UnmanagedModsTracked.RemoveAll(m => !_mods.ContainsKey(m.GetKey()));
                    }
                }
            }

            ModsCacheError saved = await SavePlaysets().ConfigureAwait(false);
            return saved.Success ? await SaveMods().ConfigureAwait(false) : saved;
        }

        /// <summary>
        /// Shared by the three add methods. It rejects a null playset or a key already present,
        /// then gives the new entry max+1 as load order, or 0 when the playset is empty. The
        /// caller's delegate appends the typed entry, and the size is added to the general
        /// metadata. Example: orders 0, 1, 4 give the new entry 5.
        /// </summary>
        private async Task<bool> AddToPlayset(CachedPlaysetMetaData cachedPlayset, string modKey, ulong size, Action<int> add)
        {
            if (cachedPlayset == null)
            {
                return false;
            }

            await EnsurePlaysetsLoaded().ConfigureAwait(false);
            lock (_lock)
            {
                if (IsModInPlayset(cachedPlayset, modKey))
                {
                    return false;
                }

                List<IPlaysetModMetaData> entries = AllEntries(cachedPlayset).ToList();
                add(entries.Count == 0 ? 0 : entries.Max(e => e.LoadOrder) + 1);
                PlaysetGeneralMetaData general = cachedPlayset.GeneralDataTracked.TrackedObject;
                general.UpdateMetaFromAddedMod(size);
                cachedPlayset.GeneralDataTracked.Update(general);
                _dirtyPlaysets.Add(cachedPlayset.GetKey());
            }

            await SavePlaysets().ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// Fixed sequence of subscribed, then WIP, then unmanaged; the stable sorts in Renumber and
        /// in the load-order methods fall back on it for ties.
        /// </summary>
        private static IEnumerable<IPlaysetModMetaData> AllEntries(CachedPlaysetMetaData playset)
        {
            return playset.SubscribedModsTracked.Cast<IPlaysetModMetaData>()
                .Concat(playset.WipModsTracked)
                .Concat(playset.UnmanagedModsTracked);
        }

        /// <summary>
        /// Load orders become 0..n-1 in their current order, so positions stay unique.
        /// </summary>
        private static void Renumber(CachedPlaysetMetaData playset)
        {
            int index = 0;
            // ToList fixes the sorted order before any LoadOrder value changes.
            foreach (IPlaysetModMetaData entry in AllEntries(playset).OrderBy(e => e.LoadOrder).ToList())
            {
                entry.LoadOrder = index++;
            }
        }

        /// <summary>
        /// WIP entries match the guid held in Name, and unmanaged entries match the folder name or
        /// the absolute path. Otherwise subscribed entries match by id, and by version only when
        /// one is given. A mod without a WIP or unmanaged type falls back to a WIP match, then an
        /// unmanaged match, on Name.
        /// </summary>
        private static IPlaysetModMetaData FindEntry(CachedPlaysetMetaData playset, IMod mod)
        {
            if (mod == null)
            {
                return null;
            }

            if (mod.LocalData?.LocalType == LocalType.WorkInProgress)
            {
                return playset.WipModsTracked.FirstOrDefault(m => m.Id == mod.Name);
            }

            if (mod.LocalData?.LocalType == LocalType.Unmanaged)
            {
                return playset.UnmanagedModsTracked.FirstOrDefault(m => m.Path == mod.Name || m.Path == mod.LocalData.FolderAbsolutePath);
            }

            return playset.SubscribedModsTracked.FirstOrDefault(m => m.Id == mod.Id && (string.IsNullOrEmpty(mod.Version) || m.Version == mod.Version))
                   ?? (IPlaysetModMetaData)playset.WipModsTracked.FirstOrDefault(m => m.Id == mod.Name)
                   ?? playset.UnmanagedModsTracked.FirstOrDefault(m => m.Path == mod.Name);
        }

        private static PlaysetInMod ToPlaysetInMod(CachedPlaysetMetaData playset, IMod mod, string key)
        {
            // A mod without LocalData is treated as subscribed.
            switch (mod.LocalData?.LocalType)
            {
                case LocalType.WorkInProgress:
                    return playset.ToPlaysetInWipMod(key);
                case LocalType.Unmanaged:
                    return playset.ToPlaysetInUnmanagedMod(key);
                default:
                    return playset.ToPlaysetInSubscribedMod(key);
            }
        }

        private static void ApplyWipData(IMod mod, UpdateWipData data)
        {
            // Only non-null fields are merged, and size only when positive, so sending 0 keeps the
            // current size.
            mod.DisplayName = data.displayName ?? mod.DisplayName;
            mod.ShortDescription = data.shortDescription ?? mod.ShortDescription;
            mod.LongDescription = data.longDescription ?? mod.LongDescription;
            if (data.size > 0)
            {
                mod.Size = data.size;
            }

            mod.Tags = data.tags ?? mod.Tags ?? new List<ModTag>();
            // LatestUpdate is always refreshed, even when nothing else changed.
            mod.LatestUpdate = DateTime.UtcNow;
            // Missing LocalData is created as WIP; existing LocalData keeps its type and folder.
            mod.LocalData = mod.LocalData ?? new LocalData { LocalType = LocalType.WorkInProgress };
            mod.LocalData.ContentFileOrFolder = data.contentFileOrFolderName ?? mod.LocalData.ContentFileOrFolder;
            mod.LocalData.ThumbnailFilename = data.thumbnailFilename ?? mod.LocalData.ThumbnailFilename;
            mod.LocalData.ScreenshotsFilenames = data.screenshotsFilenames ?? mod.LocalData.ScreenshotsFilenames ?? new List<string>();
        }

        /// <summary>
        /// A plain Mod copy of any IMod, so the journals hold one shape.
        /// </summary>
        internal static Mod ToMod(IMod mod)
        {
            // null maps to null.
            if (mod == null)
            {
                return null;
            }

            // Shallow copy: Tags and LocalData stay shared with the source, so later edits to
            // either one show up in both.
            return new Mod
            {
                Id = mod.Id,
                Version = mod.Version,
                Name = mod.Name,
                DisplayName = mod.DisplayName,
                Author = mod.Author,
                ShortDescription = mod.ShortDescription,
                LongDescription = mod.LongDescription,
                RequiredGameVersion = mod.RequiredGameVersion,
                UserModVersion = mod.UserModVersion,
                LatestVersion = mod.LatestVersion,
                ThumbnailPath = mod.ThumbnailPath,
                Size = mod.Size,
                Tags = mod.Tags,
                Rating = mod.Rating,
                RatingsTotal = mod.RatingsTotal,
                State = mod.State,
                LatestUpdate = mod.LatestUpdate,
                InstalledDate = mod.InstalledDate,
                LocalData = mod.LocalData
            };
        }

        private static ulong FolderSize(string folder)
        {
            try
            {
                // Sums the length of every file in all subfolders; any exception, such as a
                // missing folder or denied access, yields 0 so the scan goes on.
                return (ulong)new DirectoryInfo(folder).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Loads the playsets on first use. If loading fails it logs the error and installs an
        /// empty dictionary, so later calls stop retrying.
        /// </summary>
        private async Task EnsurePlaysetsLoaded()
        {
            if (_playsets == null)
            {
                Result loaded = await LoadPlaysetsCache().ConfigureAwait(false);
                if (!loaded.Success || _playsets == null)
                {
                    _logger?.Log("Playsets cache not loaded: " + loaded.Error?.Details, LogLevel.L3_Error);
                    lock (_lock)
                    {
                        _playsets = _playsets ?? new ChangeTrackedConcurrentDictionary<CachedPlaysetMetaData>();
                    }
                }
            }
        }

        /// <summary>
        /// The same for mods: a failed load leaves an empty dictionary and is not retried.
        /// </summary>
        private async Task EnsureModsLoaded()
        {
            if (_mods == null)
            {
                Result loaded = await LoadModsCache().ConfigureAwait(false);
                if (!loaded.Success || _mods == null)
                {
                    _logger?.Log("Mods cache not loaded: " + loaded.Error?.Details, LogLevel.L3_Error);
                    lock (_lock)
                    {
                        _mods = _mods ?? new ChangeTrackedConcurrentDictionary<IMod>();
                    }
                }
            }
        }

        /// <summary>
        /// Writes nothing for unmanaged mods, mods without LocalData or a folder, and folders that
        /// do not exist. Otherwise it writes a ToMod copy as the metadata file inside the folder's
        /// metadata folder, and a failure is only logged.
        /// </summary>
        private async Task WriteModMetadata(IMod mod)
        {
            string folder = mod.LocalData?.FolderAbsolutePath;
            if (mod.LocalData == null || mod.LocalData.LocalType == LocalType.Unmanaged || string.IsNullOrEmpty(folder) || !_fileIO.PathExists(folder))
            {
                return;
            }

            FileIOStatus written = await _fileIO.WriteJSON(Path.Combine(folder, Constants.MetadataFolderName, Constants.MetadataFileName), ToMod(mod)).ConfigureAwait(false);
            if (!written.Success)
            {
                _logger?.Log("Could not write the metadata of mod " + mod.GetKey() + ": " + written.Message, LogLevel.L2_Warning);
            }
        }

        /// <summary>
        /// Builds the snapshot under _lock and writes it outside the lock. Entry lists are copied
        /// with ToList, and each record's dirty flag merges both dirty sources.
        /// </summary>
        private async Task<ModsCacheError> SavePlaysets()
        {
            PlaysetsJournal journal;
            lock (_lock)
            {
                journal = new PlaysetsJournal
                {
                    activePlaysetId = _activePlaysetId,
                    nextLocalPlaysetId = _nextLocalPlaysetId,
                    playsets = (_playsets ?? new ChangeTrackedConcurrentDictionary<CachedPlaysetMetaData>()).Select(p => new PlaysetRecord
                    {
                        general = p.Value.GeneralDataTracked.TrackedObject,
                        subscribed = p.Value.SubscribedModsTracked.ToList(),
                        wip = p.Value.WipModsTracked.ToList(),
                        unmanaged = p.Value.UnmanagedModsTracked.ToList(),
                        dirty = _dirtyPlaysets.Contains(p.Key) || p.Value.GeneralDataTracked.IsDirty
                    }).ToList()
                };
            }

            return await WriteJournal(DefaultJournalNames.PlaysetJournalName, journal).ConfigureAwait(false);
        }

        /// <summary>
        /// Unmanaged mods are left out because every load rebuilds them from their folders.
        /// </summary>
        private async Task<ModsCacheError> SaveMods()
        {
            ModsJournal journal;
            lock (_lock)
            {
                journal = new ModsJournal
                {
                    mods = (_mods ?? new ChangeTrackedConcurrentDictionary<IMod>()).Values.Where(m => m.LocalData?.LocalType != LocalType.Unmanaged).Select(ToMod).ToList(),
                    dirty = _dirtyMods.ToList()
                };
            }

            return await WriteJournal(DefaultJournalNames.ModsJournalName, journal).ConfigureAwait(false);
        }

        private async Task<ModsCacheError> WriteJournal(string name, object journal)
        {
            // The wait and release sit around a try/finally, so a write that throws still frees
            // the gate.
            await _writeGate.WaitAsync().ConfigureAwait(false);
            try
            {
                FileIOStatus status = await _fileIO.WriteJSON(_pathFactory.GetJournalPath(name), journal).ConfigureAwait(false);
                // The file status is carried both as the Result and as FileIoStatus.
                return new ModsCacheError(status.ToResult()) { FileIoStatus = status };
            }
            finally
            {
                _writeGate.Release();
            }
        }

        /// <summary>
        /// Every error path of the cache goes through here, always with Success false.
        /// </summary>
        private static ModsCacheError Error(Enum error, string details)
        {
            return new ModsCacheError
            {
                Success = false,
                Error = new Error(error, details)
            };
        }

        /// <summary>
        /// The playsets journal as stored on disk.
        /// </summary>
        internal class PlaysetsJournal
        {
            public List<PlaysetRecord> playsets { get; set; }
            public int? activePlaysetId { get; set; }
            /// <summary>
            /// Saved copy of _nextLocalPlaysetId; read back with a floor of 1.
            /// </summary>
            public int nextLocalPlaysetId { get; set; }
        }

        internal class PlaysetRecord
        {
            public PlaysetGeneralMetaData general { get; set; }
            public List<PlaysetSubscribedModMetaData> subscribed { get; set; }
            public List<PlaysetWipModMetaData> wip { get; set; }
            public List<PlaysetUnmanagedModMetaData> unmanaged { get; set; }
            /// <summary>
            /// The merged dirty state at save time; on load it puts the key back into
            /// _dirtyPlaysets.
            /// </summary>
            public bool dirty { get; set; }
        }

        /// <summary>
        /// The mods journal as stored on disk; unmanaged mods are read from their folder instead.
        /// </summary>
        internal class ModsJournal
        {
            /// <summary>
            /// Subscribed and WIP mods only, each stored as a ToMod copy.
            /// </summary>
            public List<Mod> mods { get; set; }
            /// <summary>
            /// Dirty keys; on load only those found among the loaded mods are kept.
            /// </summary>
            public List<string> dirty { get; set; }
        }
    }
}
