/*
 * Declares the request payloads for the mods domain as plain classes with no logic: each public
 * field or property holds one input value of a call. Nearly every member is nullable, so a caller
 * fills only what a call needs and leaves the rest null instead of zero, false or empty.
 * PublishDependencyRequest is nested as an array in the publish and patch shapes.
 * ModSubscribeRequest and ModOrderPairRequest are the element types of the two arrays sent
 * alongside an activation set id.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Internal.Service.Mods.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Request
{
    [Preserve]
    internal class SearchRequest
    {
        [Preserve]
        public string[]? osList;
        [Preserve]
        public string? arch;
        [Preserve]
        public string[]? gameNames;
        [Preserve]
        public string? searchQuery;
        [Preserve]
        public string? author;
        [Preserve]
        public string? requiredVersion;
        [Preserve]
        public string[]? tags;
        [Preserve]
        public int? page;
        [Preserve]
        public int? pageSize;
        [Preserve]
        public string? sortBy;
        [Preserve]
        public string? orderBy;
        [Preserve]
        public bool? onlyModsByMe;
        [Preserve]
        public bool? onlyInstalled;
        /// <summary>
        /// Nullable here, unlike the plain int activationSetId in MarkAsSubscribedRequest,
        /// ActivationOrderRequest and ResetActivationOrderRequest.
        /// </summary>
        [Preserve]
        public int? activationSetId;
        [Preserve]
        public bool? includeDependants;
        [Preserve]
        public string[]? states;
    }

    [Preserve]
    internal class PublishRequest
    {
        [Preserve]
        public string? modName;
        [Preserve]
        public string? displayName;
        [Preserve]
        public string? gameName;
        [Preserve]
        public string? os;
        [Preserve]
        public string? arch;
        [Preserve]
        public string? recommendedGameVersion;
        [Preserve]
        public string? shortDescription;
        [Preserve]
        public string? longDescription;
        [Preserve]
        public string[]? tags;
        [Preserve]
        public string? contentFileName;
        [Preserve]
        public string? thumbnail;
        [Preserve]
        public string[]? screenshotNames;
        [Preserve]
        public PublishDependencyRequest[]? dependencies;
        [Preserve]
        public string[]? forumLinks;
        [Preserve]
        public string? userModVersion;
    }

    [Preserve]
    internal class PublishUpdateRequest
    {
        [Preserve]
        public string? modId;
        [Preserve]
        public string? displayName;
        [Preserve]
        public string? os;
        [Preserve]
        public string? arch;
        [Preserve]
        public string? recommendedGameVersion;
        [Preserve]
        public string? shortDescription;
        [Preserve]
        public string? longDescription;
        [Preserve]
        public string[]? tags;
        [Preserve]
        public string? contentFileName;
        [Preserve]
        public string? thumbnail;
        [Preserve]
        public string[]? screenshotsToAdd;
        [Preserve]
        public string[]? screenshotsToRemove;
        [Preserve]
        public string? backgroundColor;
        [Preserve]
        public PublishDependencyRequest[]? dependencies;
        [Preserve]
        public string? changelogEntry;
        [Preserve]
        public string? forumLink;
        [Preserve]
        public string[]? forumLinksToAdd;
        [Preserve]
        public string[]? forumLinksToRemove;
        [Preserve]
        public string? userModVersion;
    }

    [Preserve]
    internal class PublishNewModVersionRequest
    {
        [Preserve]
        public string? displayName;
        [Preserve]
        public string? os;
        [Preserve]
        public string? arch;
        [Preserve]
        public string? recommendedGameVersion;
        [Preserve]
        public string? shortDescription;
        [Preserve]
        public string? longDescription;
        [Preserve]
        public string[]? tags;
        [Preserve]
        public string? contentFileName;
        [Preserve]
        public string? thumbnail;
        [Preserve]
        public string[]? screenshotNames;
        [Preserve]
        public PublishDependencyRequest[]? dependencies;
        [Preserve]
        public string[]? forumLinks;
        [Preserve]
        public string? userModVersion;
        [Preserve]
        public string? changelogEntry;
    }

    [Preserve]
    internal class PatchModVersionRequest
    {
        [Preserve]
        public string? displayName;
        [Preserve]
        public string? recommendedGameVersion;
        [Preserve]
        public string? shortDescription;
        [Preserve]
        public string? longDescription;
        [Preserve]
        public string[]? tags;
        [Preserve]
        public string? contentFileName;
        [Preserve]
        public string? thumbnail;
        [Preserve]
        public string[]? screenshotNames;
        [Preserve]
        public PublishDependencyRequest[]? dependencies;
        [Preserve]
        public string[]? forumLinks;
        [Preserve]
        public string? userModVersion;
        [Preserve]
        public string? changelogEntry;
    }

    [Preserve]
    internal class PublishV1Request : PublishRequest
    {
        [Preserve]
        public string? backgroundColor;
        [Preserve]
        public string? forumLink;
    }

    [Preserve]
    internal class UnpublishRequest
    {
        [Preserve]
        public string? modId;
    }

    [Preserve]
    internal class ReportRequest
    {
        [Preserve]
        public string? modId;
        [Preserve]
        public string? reason;
        [Preserve]
        public string? description;
    }

    [Preserve]
    internal class ModSubscribeRequest
    {
        [Preserve]
        public int id { get; set; }

        [Preserve]
        public int? version { get; set; }
    }

    [Preserve]
    internal class MarkAsSubscribedRequest
    {
        [Preserve]
        public int activationSetId { get; set; }

        /// <summary>
        /// Has no initializer, so it is null until a caller assigns an array, despite its
        /// non-nullable type.
        /// </summary>
        [Preserve]
        public ModSubscribeRequest[] mods { get; set; }
    }

    [Preserve]
    internal class UserRatingRequest
    {
        [Preserve]
        public int rating;
    }

    [Preserve]
    internal class CreatePlaysetRequest
    {
        [Preserve]
        public string? name;
        [Preserve]
        public string? game;
    }

    [Preserve]
    internal class RenamePlaysetRequest
    {
        [Preserve]
        public string? name;
    }

    [Preserve]
    internal class ListModsInPlaysetRequest
    {
        [Preserve]
        public int? limit;
        [Preserve]
        public int? page;
    }

    [Preserve]
    internal class ModOrderPairRequest
    {
        [Preserve]
        public int id { get; set; }

        [Preserve]
        public int order { get; set; }
    }

    [Preserve]
    internal class ActivationOrderRequest
    {
        [Preserve]
        public int activationSetId { get; set; }

        /// <summary>
        /// Like MarkAsSubscribedRequest.mods, this has no initializer and stays null until
        /// assigned.
        /// </summary>
        [Preserve]
        public ModOrderPairRequest[] mods { get; set; }
    }

    [Preserve]
    internal class GetPresignedUrlRequest
    {
        [Preserve]
        public string gameName { get; set; }

        [Preserve]
        public string modName { get; set; }

        [Preserve]
        public string fileName { get; set; }
    }

    [Preserve]
    internal class DependencyCandidatesRequest
    {
        [Preserve]
        public int? modId;
        [Preserve]
        public string? searchString;
        [Preserve]
        public int? amount;
    }

    [Preserve]
    internal class PublishDependencyRequest
    {
        [Preserve]
        public string? type;
        [Preserve]
        public string? value;
        [Preserve]
        public string? version;
    }

    [Preserve]
    internal class GameDataRequest
    {
        [Preserve]
        public string? name { get; set; }

        [Preserve]
        public string? appId { get; set; }

        [Preserve]
        public string? id { get; set; }

        [Preserve]
        public string? extension { get; set; }

        [Preserve]
        public InternalModTag? tags { get; set; }

        [Preserve]
        public InternalModGameActions? actions { get; set; }
    }

    [Preserve]
    internal class ResetActivationOrderRequest
    {
        [Preserve]
        public int activationSetId { get; set; }

        [Preserve]
        public string? gameName { get; set; }
    }
}
