using System;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using PRILALIO.SDK.Contracts.Service.Mods.Result;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Service.Mods;

namespace PRILALIO.SDK.Internal.Service.Mods
{
    /// <summary>
    /// Declared so the SDK builds and its container can create it; the members come with the
    /// mods services.
    /// </summary>
    internal class ModsService : IModsService
    {
        public ModsService(IModsCache modsCache)
        {
            ModsCache = modsCache;
        }

        /// <summary>
        /// The shared cache; Context.Init and CleanUpSyncedState reach it through here.
        /// </summary>
        internal IModsCache ModsCache { get; }

        public bool SyncOngoing()
        {
            throw new NotImplementedException("unwritten: ModsService.SyncOngoing");
        }

        public Task<Contracts.Result> Disable(int modId, int playsetId)
        {
            throw new NotImplementedException("unwritten: ModsService.Disable");
        }

        public Task<Contracts.Result> Disable(string modName, int playsetId)
        {
            throw new NotImplementedException("unwritten: ModsService.Disable");
        }

        public Task<Contracts.Result> DisableBulk(List<int> modIds, int playsetId)
        {
            throw new NotImplementedException("unwritten: ModsService.DisableBulk");
        }

        public Task<Contracts.Result> Enable(int modId, int playsetId)
        {
            throw new NotImplementedException("unwritten: ModsService.Enable");
        }

        public Task<Contracts.Result> Enable(string modName, int playsetId)
        {
            throw new NotImplementedException("unwritten: ModsService.Enable");
        }

        public Task<Contracts.Result> EnableBulk(List<int> modIds, int playsetId)
        {
            throw new NotImplementedException("unwritten: ModsService.EnableBulk");
        }

        public Task<ModDependenciesResult> GetAllDependencies(List<int> mods)
        {
            throw new NotImplementedException("unwritten: ModsService.GetAllDependencies");
        }

        public Task<ModDependenciesResult> GetDependencyCandidates(int modId, string searchQuery = null, int? amount = default)
        {
            throw new NotImplementedException("unwritten: ModsService.GetDependencyCandidates");
        }

        public Task<GetDetailsResult> GetDetails(int modId, string version = null, ModPlatform? os = default)
        {
            throw new NotImplementedException("unwritten: ModsService.GetDetails");
        }

        public Task<GetDetailsResult> GetDetails(IMod mod, ModPlatform? os = default)
        {
            throw new NotImplementedException("unwritten: ModsService.GetDetails");
        }

        public Task<GetDetailsResult> GetDetails(string modName)
        {
            throw new NotImplementedException("unwritten: ModsService.GetDetails");
        }

        public Task<ModInstallSizeResult> GetRequiredInstallSize(ModDetails modDetails, string versionToInstall)
        {
            throw new NotImplementedException("unwritten: ModsService.GetRequiredInstallSize");
        }

        public Task<GetGameDataResult> GetGameData()
        {
            throw new NotImplementedException("unwritten: ModsService.GetGameData");
        }

        public Task<GetUserRatingResult> GetUserRating(int modId)
        {
            throw new NotImplementedException("unwritten: ModsService.GetUserRating");
        }

        public Task<GetModVersionsResult> GetVersions(int modId)
        {
            throw new NotImplementedException("unwritten: ModsService.GetVersions");
        }

        public bool HasLocalChanges()
        {
            throw new NotImplementedException("unwritten: ModsService.HasLocalChanges");
        }

        public Task<PlaysetSyncConflict[]> GetSyncConflicts()
        {
            throw new NotImplementedException("unwritten: ModsService.GetSyncConflicts");
        }

        public Task<ModListResult> List(string searchQuery = null, InstalledModsSortMethod sortMethod = InstalledModsSortMethod.RecentFirst, List<string> filterTags = null)
        {
            throw new NotImplementedException("unwritten: ModsService.List");
        }

        public Task<PublishResult> PublishWIP(PublishWipData publishWipData)
        {
            throw new NotImplementedException("unwritten: ModsService.PublishWIP");
        }

        public Task<PublishUpdateResult> PublishNewModVersion(PublishUpdateData publishNewVersionData)
        {
            throw new NotImplementedException("unwritten: ModsService.PublishNewModVersion");
        }

        public Task<PublishUpdateResult> UpdatePublishedModVersion(PublishUpdateData publishUpdateData, string version = null)
        {
            throw new NotImplementedException("unwritten: ModsService.UpdatePublishedModVersion");
        }

        public Task<RateResult> Rate(int modId, int rating)
        {
            throw new NotImplementedException("unwritten: ModsService.Rate");
        }

        public Task<RegisterResult> RegisterWIP(string displayName, string shortDescription = null, string longDescription = null, ulong size = 0)
        {
            throw new NotImplementedException("unwritten: ModsService.RegisterWIP");
        }

        public Task<RegisterResult> RegisterExistingWIP(UpdateWipData wipData, string path, int? modId = default)
        {
            throw new NotImplementedException("unwritten: ModsService.RegisterExistingWIP");
        }

        public Task<Contracts.Result> Report(int modId, ReportReason reason, string description = null)
        {
            throw new NotImplementedException("unwritten: ModsService.Report");
        }

        public Task<LoadOrderResult> ResetLoadOrder(int playsetId)
        {
            throw new NotImplementedException("unwritten: ModsService.ResetLoadOrder");
        }

        public Task<ModSearchResult> Search(SearchData searchData)
        {
            throw new NotImplementedException("unwritten: ModsService.Search");
        }

        public Task<LoadOrderResult> SetLoadOrder(List<ModLoadOrder> modLoadOrderList, int playsetId)
        {
            throw new NotImplementedException("unwritten: ModsService.SetLoadOrder");
        }

        public Task<LoadOrderResult> SetLoadOrder(SearchOrder orderBy, int playsetId)
        {
            throw new NotImplementedException("unwritten: ModsService.SetLoadOrder");
        }

        public Task<SubscribeResult> Subscribe(int modId, int? playsetId = default, string version = null)
        {
            throw new NotImplementedException("unwritten: ModsService.Subscribe");
        }

        public Task<SubscribeResult> Subscribe(string modName, int? playsetId = default)
        {
            throw new NotImplementedException("unwritten: ModsService.Subscribe");
        }

        public Task<SubscribeResult> SubscribeBulk(IEnumerable<KeyValuePair<int, string>> mods, int? playsetId = default)
        {
            throw new NotImplementedException("unwritten: ModsService.SubscribeBulk");
        }

        public Task<SubscribeResult> SubscribeBulk(IEnumerable<IMod> mods, int? playsetId = default)
        {
            throw new NotImplementedException("unwritten: ModsService.SubscribeBulk");
        }

        public Task<Contracts.Result> Sync(SyncDirection syncDirection = SyncDirection.Default)
        {
            throw new NotImplementedException("unwritten: ModsService.Sync");
        }

        public Task<Contracts.Result> SyncPlayset(int playsetId, SyncDirection syncDirection)
        {
            throw new NotImplementedException("unwritten: ModsService.SyncPlayset");
        }

        public Task<RegisterResult> SyncWIPMod(int modId, string version = null)
        {
            throw new NotImplementedException("unwritten: ModsService.SyncWIPMod");
        }

        public Task<Contracts.Result> Unpublish(int modId)
        {
            throw new NotImplementedException("unwritten: ModsService.Unpublish");
        }

        public Task<Contracts.Result> UnregisterWIP(string guid)
        {
            throw new NotImplementedException("unwritten: ModsService.UnregisterWIP");
        }

        public Task<Contracts.Result> Unsubscribe(int modId, int playsetId)
        {
            throw new NotImplementedException("unwritten: ModsService.Unsubscribe");
        }

        public Task<Contracts.Result> Unsubscribe(int modId)
        {
            throw new NotImplementedException("unwritten: ModsService.Unsubscribe");
        }

        public Task<Contracts.Result> Unsubscribe(string modName, int playsetId)
        {
            throw new NotImplementedException("unwritten: ModsService.Unsubscribe");
        }

        public Task<Contracts.Result> Unsubscribe(string modName)
        {
            throw new NotImplementedException("unwritten: ModsService.Unsubscribe");
        }

        public Task<Contracts.Result> UpdateWIP(UpdateWipData updateWipData)
        {
            throw new NotImplementedException("unwritten: ModsService.UpdateWIP");
        }

        public Task<CreatePlaysetResult> CreatePlayset(string playsetName)
        {
            throw new NotImplementedException("unwritten: ModsService.CreatePlayset");
        }

        public Task<RenamePlaysetResult> RenamePlayset(int playsetId, string playsetName)
        {
            throw new NotImplementedException("unwritten: ModsService.RenamePlayset");
        }

        public Task<Contracts.Result> DeletePlayset(int playsetId)
        {
            throw new NotImplementedException("unwritten: ModsService.DeletePlayset");
        }

        public Task<ListAllPlaysetsResult> ListAllPlaysets(bool includeOnline = false)
        {
            throw new NotImplementedException("unwritten: ModsService.ListAllPlaysets");
        }

        public Task<ListModsInPlaysetResult> ListModsInPlayset(int playsetId, int? limit = default, int? page = default, bool includeOnline = false)
        {
            throw new NotImplementedException("unwritten: ModsService.ListModsInPlayset");
        }

        public Task<CreatePlaysetResult> ClonePlayset(int playsetId)
        {
            throw new NotImplementedException("unwritten: ModsService.ClonePlayset");
        }

        public Task<Contracts.Result> ActivatePlayset(int playsetId)
        {
            throw new NotImplementedException("unwritten: ModsService.ActivatePlayset");
        }

        public Task<Contracts.Result> DeactivateActivePlayset()
        {
            throw new NotImplementedException("unwritten: ModsService.DeactivateActivePlayset");
        }

        public Task<GetActivePlaysetResult> GetActivePlayset()
        {
            throw new NotImplementedException("unwritten: ModsService.GetActivePlayset");
        }

        public Task<ModListResult> GetActivePlaysetEnabledMods()
        {
            throw new NotImplementedException("unwritten: ModsService.GetActivePlaysetEnabledMods");
        }

        public Task<Contracts.Result> RefreshUnmanagedMods()
        {
            throw new NotImplementedException("unwritten: ModsService.RefreshUnmanagedMods");
        }

        public Task<Contracts.Result> CleanupReportedMods()
        {
            throw new NotImplementedException("unwritten: ModsService.CleanupReportedMods");
        }

        public Task<Contracts.Result> CleanupAllPRILALIOMods()
        {
            throw new NotImplementedException("unwritten: ModsService.CleanupAllPRILALIOMods");
        }

        public Task<GetThirdPartyProfilesResult> GetThirdPartyProfiles(IEnumerable<string> userIds)
        {
            throw new NotImplementedException("unwritten: ModsService.GetThirdPartyProfiles");
        }
    }
}
