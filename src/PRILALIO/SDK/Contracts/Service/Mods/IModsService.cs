using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using PRILALIO.SDK.Contracts.Service.Mods.Result;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRILALIO.SDK.Contracts.Service.Mods
{
    /// <summary>
    /// Mod, playset, WIP publishing and sync operations. Preserve keeps the interface from being
    /// stripped. Most calls take a playset id.
    /// </summary>
    [Preserve]
    public interface IModsService
    {
        /// <summary>
        /// Returns true if there's an ongoing sync operation.
        /// </summary>
        bool SyncOngoing();

        /// <summary>
        /// Disables the mod for a specified playset.
        /// </summary>
        /// <param name="modId">The concerned mod Id.</param>
        /// <param name="playsetId">The playset id to apply the disable into.</param>
        Task<Contracts.Result> Disable(int modId, int playsetId);
        /// <summary>
        /// Disable the desired mod in a particular playset by name
        /// </summary>
        /// <param name="modName">The mod name to disable</param>
        /// <param name="playsetId">Playset Id wherein the disable will be performed</param>
        Task<Contracts.Result> Disable(string modName, int playsetId);
        /// <summary>
        /// Bulk form of Disable(int, int) for several mods in one playset.
        /// </summary>
        Task<Contracts.Result> DisableBulk(List<int> modIds, int playsetId);

        /// <summary>
        /// Enables the mod for a specified playset.
        /// </summary>
        /// <param name="modId">The concerned mod Id.</param>
        /// <param name="playsetId">The playset id to apply the enable into.</param>
        Task<Contracts.Result> Enable(int modId, int playsetId);

        /// <summary>
        /// Immediately enables the mod into the active playset. If the mod is already subscribed, it will be downloaded immediately after this call.
        /// </summary>
        /// <param name="modName">The mod name to enable</param>
        /// <param name="playsetId">Playset Id wherein the enable will be performed</param>
        /// <returns>On success the name and foldername of the mod will be provided.<br/>
        /// If the mod can't be found in the user subscription, name and foldername will be returned as null but reason WILL_BE_DOWNLOADED will be given</returns>
        Task<Contracts.Result> Enable(string modName, int playsetId);

        /// <summary>
        /// Bulk form of Enable(int, int) for several mods in one playset.
        /// </summary>
        Task<Contracts.Result> EnableBulk(List<int> modIds, int playsetId);

        /// <summary>
        /// Returns the optional and extra required mods
        /// </summary>
        Task<ModDependenciesResult> GetAllDependencies(List<int> mods);

        /// <summary>
        /// List all potentional dependency candidates for a particular mod
        /// </summary>
        /// <param name="modId">The mod Id to search for dependencies</param>
        /// <param name="searchQuery">Candidate dependency discovery search query</param>
        /// <param name="amount">Amount of candidates to return. Capped by <c>GetDependencyCandidateCap</c> <seealso cref="GetDependencyCandidateCap"/></param>
        Task<ModDependenciesResult> GetDependencyCandidates(int modId, string searchQuery = null, int? amount = default);

        /// <param name="modId"></param>
        /// <param name="os">Operating System to filter</param>
        /// <param name="version">The version will default to the version installed locally (or the latest version if the mod is not installed)</param>
        Task<GetDetailsResult> GetDetails(int modId, string version = null, ModPlatform? os = default);

        /// <summary>
        /// Takes an IMod in place of an id and version.
        /// </summary>
        Task<GetDetailsResult> GetDetails(IMod mod, ModPlatform? os = default);

        /// <summary>
        /// Looks up the details by mod name.
        /// </summary>
        Task<GetDetailsResult> GetDetails(string modName);

        /// <summary>
        /// Needs both the details and the version to install, because the size depends on the
        /// version.
        /// </summary>
        Task<ModInstallSizeResult> GetRequiredInstallSize(ModDetails modDetails, string versionToInstall);

        /// <summary>
        /// Returns game data.
        /// </summary>
        Task<GetGameDataResult> GetGameData();

        /// <summary>
        /// This function retrieves the rating given by the current user to the mod, if he has rated it.
        /// </summary>
        /// <param name="modId">Id of the mod</param>
        /// <returns>The user rating for that mod if he has voted.</returns>
        Task<GetUserRatingResult> GetUserRating(int modId);

        /// <summary>
        /// Lists the versions of one mod.
        /// </summary>
        Task<GetModVersionsResult> GetVersions(int modId);

        /// <summary>
        /// Will check for local changes. This function is quicker than a sync operation, as it won't check what has
        /// changed on the server, only locally, thus being useful if the core wants to either display or skip the
        /// execution of a full sync.
        /// </summary>
        /// <returns>False if nothing was changed</returns>
        bool HasLocalChanges();

        /// <summary>
        /// Retrieves any sync conflicts since the last sync operation returning a list of
        /// conflicts with their playset ids. If no sync conflict to be resolved this will
        /// return an empty array
        /// </summary>
        /// <returns>Array of sync conflicts, empty array if none.</returns>
        Task<PlaysetSyncConflict[]> GetSyncConflicts();

        /// <summary>
        /// List all mods in chronological order, subscription date (newest first)
        /// </summary>
        Task<ModListResult> List(string searchQuery = null, InstalledModsSortMethod sortMethod = InstalledModsSortMethod.RecentFirst, List<string> filterTags = null);

        /// <summary>
        /// Publishes the actual mod files stored locally for a WIP using the provided publishing data.
        /// Once the publish operation is complete the WIP data will be disposed, the local path to the mod files will be returned in the
        /// response.
        /// The mod will be tagged with the supplied guid until it can be subscribed to, at which point the guid can be disregarded.
        /// The guid can be used to cancel publishing using UnregisterWIP(guid), if the provided path to mod files is inaccessible or invalid
        /// an 400 error will be returned.
        /// </summary>
        Task<PublishResult> PublishWIP(PublishWipData publishWipData);

        /// <summary>
        /// Publishes a new version of a mod, all data in field 'update' are optional
        ///
        /// Update Notes as Content Manager
        /// Request body example:
        /// { "update": { "version": "1.0.1", "notes": "Content Manager", "platform":"osx" } }
        ///
        /// Update Notes as game publisher
        /// Request body example:
        /// { "update": { "version": "1.0.1", "notes": "Game Publisher", "platform":"osx"} }
        /// </summary>
        Task<PublishUpdateResult> PublishNewModVersion(PublishUpdateData publishNewVersionData);

        /// <summary>
        /// Update an existing mod version by updating the changelog
        /// </summary>
        Task<PublishUpdateResult> UpdatePublishedModVersion(PublishUpdateData publishUpdateData, string version = null);

        /// <summary>
        /// Rate a mod between 1 and 5. Rate 0 to revert back to unrated.
        /// </summary>
        /// <param name="modId">The id of the mod being rated.</param>
        /// <param name="rating">The rating amount which should be between 1 and 5, or 0 to revert to unrated.</param>
        Task<RateResult> Rate(int modId, int rating);

        /// <summary>
        /// Register a new WIP mod
        /// On a PKS instance this will create a new local Mod record with LocalType: 'wip'
        /// Returns: guid The unique id which groups all data related to this mod.
        /// Use the '/wip/update' endpoint to provide information about the mod.
        /// </summary>
        Task<RegisterResult> RegisterWIP(string displayName, string shortDescription = null, string longDescription = null, ulong size = 0);
        /// <summary>
        /// Registers a new or existing WIP mod
        /// One of two things can happen here:
        /// 1. On a PKS instance this will create a new local Mod record with LocalType: 'wip'
        ///    Returns: guid The unique id which groups all data related to this mod.
        ///    Use the '/wip/update' endpoint to provide information about the mod.
        /// 2. Publish a new version of the provided mod that is detected to be already synced.
        ///    Returns: guid The unique id which groups all data related to this mod.
        ///    Use the '/wip/update' endpoint to provide information about the mod.
        /// </summary>
        Task<RegisterResult> RegisterExistingWIP(UpdateWipData wipData, string path, int? modId = default);

        /// <summary>
        /// Report a mod for moderation.
        /// </summary>
        /// <param name="modId">The id of the mod to be reported</param>
        /// <param name="reason">Reason for report</param>
        /// <param name="description">Additional information</param>
        Task<Contracts.Result> Report(int modId, ReportReason reason, string description = null);

        /// <summary>
        /// Resets the load order of one playset.
        /// </summary>
        Task<LoadOrderResult> ResetLoadOrder(int playsetId);

        /// <summary>
        /// Searches using the SearchData criteria.
        /// </summary>
        Task<ModSearchResult> Search(SearchData searchData);

        /// <summary>
        /// Sets an explicit load order for one playset.
        /// </summary>
        Task<LoadOrderResult> SetLoadOrder(List<ModLoadOrder> modLoadOrderList, int playsetId);
        /// <summary>
        /// Orders the playset mods by SearchOrder in place of an explicit list.
        /// </summary>
        Task<LoadOrderResult> SetLoadOrder(SearchOrder orderBy, int playsetId);

        /// <summary>
        /// Add a mod to a playset.
        /// </summary>
        /// <remarks>
        /// Currently has blocking support of version param (update path only subscribes to latest version of the mod)
        /// </remarks>
        /// <param name="version">Version hash to subscribe</param>
        Task<SubscribeResult> Subscribe(int modId, int? playsetId = default, string version = null);

        /// <summary>
        /// Subscribe to a mod requested by its name.
        /// </summary>
        /// <param name="playsetId">The playset to subscribe config.</param>
        /// <param name="modName">The name of the mod to subscribe.</param>
        /// <returns>On success the version downloading task.</returns>
        Task<SubscribeResult> Subscribe(string modName, int? playsetId = default);

        /// <summary>
        /// Each pair holds a mod id and a version string. The playset id defaults to null.
        /// </summary>
        Task<SubscribeResult> SubscribeBulk(IEnumerable<KeyValuePair<int, string>> mods, int? playsetId = default);

        /// <summary>
        /// Subscribes to several mods given as IMod instances.
        /// </summary>
        Task<SubscribeResult> SubscribeBulk(IEnumerable<IMod> mods, int? playsetId = default);

        /// <summary>
        /// Sync the local mods library folder with PDS/the platform
        /// Resolving conflicts:
        /// * Always default to upstream when PRILALIO Mod files need updating, remove them if they're unsubscribed from the PDS backend
        /// * For unmanaged mods it's the local being the truth if there's conflicts
        /// * For WIP mods which the user is currently uploading, downstream (local update) matters above all
        /// * For existing WIP mods, the mod is disabled in the game until user resolves conflict and chooses to upload or download it
        /// * Use playset django command get_local_mods to get all mods without playset connection
        /// NOTE: Be mindful when mod management is added to the game, as that will probably need a new sync as well
        /// </summary>
        Task<Contracts.Result> Sync(SyncDirection syncDirection = SyncDirection.Default);

        /// <summary>
        /// Sync limited to one playset. The direction must be passed, since it has no default here.
        /// </summary>
        Task<Contracts.Result> SyncPlayset(int playsetId, SyncDirection syncDirection);

        /// <summary>
        /// Sync a WIP mod that has been added to the list of platform mods with no working copy
        /// </summary>
        /// <param name="version">The version to set into the workingcopy</param>
        Task<RegisterResult> SyncWIPMod(int modId, string version = null);

        /// <summary>
        /// Unpublish a WIP mod
        ///
        /// ⚠️ This will:
        /// - Unsubscribe the WIP mod in all the playsets where the original Platform Mod is enabled (If the
        /// user wants to unsubscribe but not unpublish a WIP mod, then this will be handled by calling /unsubscribe
        /// directly).
        /// - Revert any mod block on all playsets previously warning the mod is blocked.
        /// - Mods will show as unpublished, mod versions will remain.
        /// - Any changelogs of subsequent versions will be lost.
        /// </summary>
        Task<Contracts.Result> Unpublish(int modId);

        /// <summary>
        /// Takes the guid returned when registering a WIP; it can also cancel publishing.
        /// </summary>
        Task<Contracts.Result> UnregisterWIP(string guid);

        /// <summary>
        /// The overloads without a playset id are not limited to one playset.
        /// </summary>
        Task<Contracts.Result> Unsubscribe(int modId, int playsetId);
        Task<Contracts.Result> Unsubscribe(int modId);
        Task<Contracts.Result> Unsubscribe(string modName, int playsetId);
        Task<Contracts.Result> Unsubscribe(string modName);

        /// <summary>
        /// Register updated data for an existing WIP
        /// </summary>
        Task<Contracts.Result> UpdateWIP(UpdateWipData updateWipData);

        /// <summary>
        /// Creates a playset in dist/4.0/data/playsets/.
        /// NOTE: The default Steam/(other) playset always has ID 0.
        /// NOTE: You can use a non-integer ID! Max length 20 chars, e.g. 'Beta playset'
        /// NOTE: Remove Non alphanumeric characters except space or underscore and also lower(playsetId) that doesn't start with 'prilalio_', return error 'invalid_playset_name
        /// </summary>
        /// <param name="playsetName"></param>
        Task<CreatePlaysetResult> CreatePlayset(string playsetName);

        /// <summary>
        /// Rename a playset
        /// </summary>
        /// <remarks>Rename playset functions differently as it's altering only the display name, not the playset name/id</remarks>
        Task<RenamePlaysetResult> RenamePlayset(int playsetId, string playsetName);
        /// <summary>
        /// Deletes a playset by id.
        /// </summary>
        Task<Contracts.Result> DeletePlayset(int playsetId);
        /// <summary>
        /// List all locally existing playsets
        /// </summary>
        /// <param name="includeOnline">Default false. If a user is online and passes this param,  playsets are returned together with mods</param>
        Task<ListAllPlaysetsResult> ListAllPlaysets(bool includeOnline = false);
        /// <summary>
        /// Retrieve the remote and local data for all mods in a playset
        /// NOTE: Returns different fields depending on whether a playset should be local or not
        /// NOTE: BREAKING CHANGE: Pagination pass now amount instead of limit
        /// NOTE: BREAKING CHANGE: Removed thumbnail hashes, removed local dates except
        ///       installation date, removed dependency data
        /// </summary>
        /// <param name="playsetId"></param>
        /// <param name="limit"></param>
        /// <param name="page"></param>
        /// <param name="includeOnline">Default false. If a user is online and passes true, the platform is queried to return the user's playsets with their mods</param>
        Task<ListModsInPlaysetResult> ListModsInPlayset(int playsetId, int? limit = default, int? page = default, bool includeOnline = false);
        /// <summary>
        /// Returns CreatePlaysetResult because cloning creates a new playset.
        /// </summary>
        Task<CreatePlaysetResult> ClonePlayset(int playsetId);
        /// <summary>
        /// Makes the given playset the active one.
        /// </summary>
        Task<Contracts.Result> ActivatePlayset(int playsetId);
        /// <summary>
        /// Deactivates the active playset; takes no id.
        /// </summary>
        Task<Contracts.Result> DeactivateActivePlayset();
        /// <summary>
        /// Returns the active playset.
        /// </summary>
        Task<GetActivePlaysetResult> GetActivePlayset();
        /// <summary>
        /// Returns the enabled mods of the active playset.
        /// </summary>
        Task<ModListResult> GetActivePlaysetEnabledMods();
        /// <summary>
        /// Refreshes the mods that are not managed by the platform.
        /// </summary>
        Task<Contracts.Result> RefreshUnmanagedMods();
        /// <summary>
        /// Cleans up mods that have been reported.
        /// </summary>
        Task<Contracts.Result> CleanupReportedMods();
        /// <summary>
        /// Cleans up all PRILALIO mods.
        /// </summary>
        Task<Contracts.Result> CleanupAllPRILALIOMods();
        /// <summary>
        /// Fetches third-party profiles for the given user ids.
        /// </summary>
        Task<GetThirdPartyProfilesResult> GetThirdPartyProfiles(IEnumerable<string> userIds);
    }
}
