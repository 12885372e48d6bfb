/*
 * Extension methods that map mods-backend responses onto the public mod models. String IDs go
 * through ParseId, tag arrays through ToTags, third-party links through ToProfiles, and date
 * strings through ParseDateTime with the calling operation, field name and mapper name. Missing
 * collections mostly become empty lists. The exceptions are ToProfiles, which returns null when
 * there are no links, and the details' Actions and Playsets, which stay null when absent.
 */
using System.Collections.Generic;
using System.Linq;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using PRILALIO.SDK.Contracts.Service.Mods.Result;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Models;
using PRILALIO.SDK.Internal.Service.Mods.Helpers;
using PRILALIO.SDK.Internal.Service.Mods.Response;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Mapper
{
    /// <summary>
    /// Converts the mods backend's search, details, subscription and dependency responses to the
    /// public mod models.
    /// </summary>
    internal static class ModMapper
    {
        /// <summary>
        /// Passed to every ParseDateTime call as the mapper's name.
        /// </summary>
        private const string Mapper = "ModMapper";

        /// <summary>
        /// Maps one search hit; rating, install count and enabled flag are copied as the response
        /// gives them.
        /// </summary>
        internal static ModSearch ToModSearch(this SearchModResponse response)
        {
            // Version uses preferredVersion when it is non-empty, so a preferred "" with
            // modVersion "1.2" gives "1.2". The installed string drives three fields: non-empty
            // means subscribed, and it is parsed as both the install date and the subscription
            // date. Size is 0 when metadata is missing.
            return new ModSearch
            {
                Id = ParseId(response.modId),
                Name = response.name,
                DisplayName = response.displayName,
                Author = response.author,
                ShortDescription = response.shortDescription,
                RequiredGameVersion = response.requiredVersion,
                UserModVersion = response.userModVersion,
                LatestVersion = response.modVersion,
                Version = string.IsNullOrEmpty(response.preferredVersion) ? response.modVersion : response.preferredVersion,
                ThumbnailPath = response.displayImagePath,
                Size = response.metadata?.ParseSizeInMemory(ParseId(response.modId)) ?? 0,
                Tags = ToTags(response.tags),
                Rating = response.rating,
                RatingsTotal = response.ratingsTotal,
                State = response.state.GetModState(),
                InstalledDate = response.installed.ParseDateTime("Mods.Search", "mod.installed", Mapper),
                IsSubscribed = !string.IsNullOrEmpty(response.installed),
                SubscriptionDate = response.installed.ParseDateTime("Mods.Search", "mod.installed", Mapper),
                IsEnabled = response.enabled,
                InstalledCount = response.installedCount,
                ThirdPartyProfiles = ToProfiles(response.thirdPartyLinks)
            };
        }

        /// <summary>
        /// Maps the full details response, including screenshots, dependencies, changelog,
        /// permitted actions and playset memberships.
        /// </summary>
        internal static ModDetails ToModDetails(this ModDetailsResponse response)
        {
            // Parsed once and reused for the size lookup.
            int id = ParseId(response.modId);
            // Here Version is always modVersion, whatever the preferred version. A dependency with
            // a non-numeric ID gets a null Id, and one without a product type gets Unknown.
            // Dependency and changelog versions use the invariant culture, so a decimal always has
            // a point. ForumLinks takes the forumLinks array if present, otherwise wraps the
            // single forumLink, otherwise is empty.
            return new ModDetails
            {
                Id = id,
                Name = response.name,
                DisplayName = response.displayName,
                Author = response.author,
                ShortDescription = response.shortDescription,
                LongDescription = response.longDescription,
                RequiredGameVersion = response.requiredVersion,
                UserModVersion = response.userModVersion,
                LatestVersion = response.modVersion,
                Version = response.modVersion,
                ThumbnailPath = response.displayImagePath,
                Size = response.metadata?.ParseSizeInMemory(id) ?? 0,
                Tags = ToTags(response.tags?.ToArray()),
                Rating = response.rating,
                RatingsTotal = response.ratingsTotal,
                State = response.state.GetModState(),
                RepositoryPath = response.repositoryPath,
                Screenshots = response.screenshots?.Select(s => new Screenshot { Image = s.image, Thumbnail = s.thumbnail }).ToList() ?? new List<Screenshot>(),
                Background = response.background,
                Dependencies = response.requirements?.Select(r => new ModDependency
                {
                    Id = int.TryParse(r.id, out int dependencyId) ? dependencyId : (int?)null,
                    DisplayName = r.name,
                    Version = r.version.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    Type = r.productType == null ? DependencyType.Unknown : r.productType.GetDependencyType()
                }).ToList() ?? new List<ModDependency>(),
                Changelog = response.changelog?.Select(c => new Change
                {
                    Version = c.modVersion.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    ReleasedDate = c.released.ParseDateTime("Mods.GetDetails", "changelog.released", Mapper),
                    Details = c.details,
                    Size = c.size,
                    UserModVersion = c.userModVersion
                }).ToList() ?? new List<Change>(),
                ForumLinks = response.forumLinks ?? (response.forumLink == null ? new string[0] : new[] { response.forumLink }),
                Actions = response.actions == null ? null : new ActionsAllowed
                {
                    Edit = response.actions.canEdit,
                    Install = response.actions.canInstall,
                    Enable = response.actions.canEnable,
                    Rate = response.actions.canRate,
                    Upload = response.actions.canUpload,
                    Download = response.actions.canDownload,
                    ViewDisabled = response.actions.canViewDisabled,
                    SelectVersion = response.actions.canSelectVersion,
                    Reorder = response.actions.canReorder,
                    Playsets = response.actions.activationSets
                },
                SubscriptionsTotal = response.subscriptions,
                ThirdPartyProfiles = ToProfiles(response.thirdPartyLinks),
                Playsets = response.installedActivationSets?.Select(p => new PlaysetInMod
                {
                    PlaysetId = p.id,
                    SubscribedDate = p.installed.ParseDateTime("Mods.GetDetails", "set.installed", Mapper),
                    ModIsEnabled = p.enabled,
                    Version = p.preferredVersion
                }).ToList()
            };
        }

        /// <summary>
        /// Maps one subscription entry, which ties a mod to one playset, so Playsets always holds
        /// exactly one entry built from that activation set.
        /// </summary>
        internal static ModDetails ToModDetails(this SubscribedModResponse response)
        {
            int id = ParseId(response.modId);
            // Version uses preferredVersion over latestVersion when it is non-empty. Author,
            // ratings and long description are not set from this response.
            return new ModDetails
            {
                Id = id,
                Name = response.name,
                DisplayName = response.displayName,
                ShortDescription = response.shortDescription,
                RequiredGameVersion = response.requiredVersion,
                LatestVersion = response.latestVersion,
                Version = string.IsNullOrEmpty(response.preferredVersion) ? response.latestVersion : response.preferredVersion,
                ThumbnailPath = response.displayImagePath,
                RepositoryPath = response.repositoryPath,
                Size = response.metadata?.ParseSizeInMemory(id) ?? 0,
                Tags = ToTags(response.tags),
                State = response.state.GetModState(),
                InstalledDate = response.installed.ParseDateTime("Mods.GetAllSubscribed", "mod.installed", Mapper),
                LatestUpdate = response.latestUpdate.ParseDateTime("Mods.GetAllSubscribed", "mod.latestUpdate", Mapper),
                ThirdPartyProfiles = ToProfiles(response.thirdPartyLinks),
                Playsets = new List<PlaysetInMod>
                {
                    new PlaysetInMod
                    {
                        // The playset's load order comes from activationOrder and its version from
                        // preferredVersion, even when that is empty.
                        PlaysetId = response.activationSetId,
                        Name = response.activationSetName,
                        ModIsEnabled = response.enabled,
                        LoadOrder = response.activationOrder,
                        Version = response.preferredVersion
                    }
                }
            };
        }

        internal static ModDependencyResult ToModDependency(this DependencyResponse response)
        {
            // Type is always Mod; load order, subscription flag and size are taken as the response
            // gives them.
            return new ModDependencyResult
            {
                Id = response.modId,
                DisplayName = response.displayName,
                Type = DependencyType.Mod,
                Size = response.size,
                LoadOrder = response.activationOrder,
                IsSubscribed = response.installed,
                State = response.state.GetModState()
            };
        }

        internal static List<ModLoadOrder> ToLoadOrder(this ModOrderPairResponse[] pairs)
        {
            // A null array gives an empty list, and each pair becomes a Mod holding only its Id,
            // along with its order.
            return (pairs ?? new ModOrderPairResponse[0])
                .Select(p => new ModLoadOrder { Mod = new Mod { Id = p.id }, LoadOrder = p.order })
                .ToList();
        }

        internal static int ParseId(string id)
        {
            // Null, non-numeric or out-of-range text gives 0: "42" gives 42, while "abc" and
            // "9999999999" give 0. So 0 also stands for an ID that could not be read.
            return int.TryParse(id, out int parsed) ? parsed : 0;
        }

        private static List<ModTag> ToTags(string[] tags)
        {
            // Tags carry no separate display name, so the tag string fills both Id and
            // DisplayName; a null array gives an empty list.
            return tags?.Select(t => new ModTag { Id = t, DisplayName = t }).ToList() ?? new List<ModTag>();
        }

        private static List<ThirdPartyProfile> ToProfiles(ThirdPartyLinksResponse[] links)
        {
            // Null or empty input gives null, not an empty list.
            if (links == null || links.Length == 0)
            {
                return null;
            }

            // Each link's platform is mapped to a provider, and the ID and display name are copied
            // as given.
            return links.Select(l => new ThirdPartyProfile
            {
                Provider = l.platform.GetProvider(),
                Id = l.thirdPartyId,
                DisplayName = l.thirdPartyDisplayName
            }).ToList();
        }
    }
}
