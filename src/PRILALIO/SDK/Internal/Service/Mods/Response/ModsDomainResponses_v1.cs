/*
 * Declares the response shapes the mods domain reads back, as property bags with no logic.
 * SubscribeResponse and SubscribedResponse derive from HTTPBodyBase and are the outer bodies, each
 * holding an array of a per-item type defined here. ThirdPartyLinksResponse appears inside
 * SubscribedModResponse, and VersionResponse and SimplifiedDependencyResponse are not nested in
 * any type in this file.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;
using System.Collections.Generic;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
    [Preserve]
    internal class VersionResponse
    {
        [Preserve]
        public int id { get; set; }

        [Preserve]
        public string? created { get; set; }

        [Preserve]
        public ulong size { get; set; }
    }

    [Preserve]
    internal class SubscribeResponse : HTTPBodyBase
    {
        [Preserve]
        public SubscribeModResponse[]? mods { get; set; }

        [Preserve]
        public int activationSetId { get; set; }
    }

    [Preserve]
    internal class SubscribedResponse : HTTPBodyBase
    {
        [Preserve]
        public SubscribedModResponse[]? mods { get; set; }

        [Preserve]
        public string? latestUpdate { get; set; }
    }

    [Preserve]
    internal class SubscribedModResponse
    {
        [Preserve]
        public string? modId { get; set; }

        [Preserve]
        public string? state { get; set; }

        /// <summary>
        /// enabled and activationOrder are non-nullable, so a new instance starts with false and 0.
        /// </summary>
        [Preserve]
        public bool enabled { get; set; }

        [Preserve]
        public string? installed { get; set; }

        [Preserve]
        public string? displayName { get; set; }

        [Preserve]
        public string? displayImagePath { get; set; }

        [Preserve]
        public string? repositoryPath { get; set; }

        [Preserve]
        public string? name { get; set; }

        [Preserve]
        public string? shortDescription { get; set; }

        [Preserve]
        public string? latestVersion { get; set; }

        [Preserve]
        public string? requiredVersion { get; set; }

        [Preserve]
        public int activationSetId { get; set; }

        [Preserve]
        public string? activationSetName { get; set; }

        [Preserve]
        public Dictionary<string, string>? metadata { get; set; }

        [Preserve]
        public string[]? tags { get; set; }

        [Preserve]
        public int activationOrder { get; set; }

        [Preserve]
        public string? preferredVersion { get; set; }

        [Preserve]
        public string? latestUpdate { get; set; }

        [Preserve]
        public ThirdPartyLinksResponse[]? thirdPartyLinks { get; set; }
    }

    [Preserve]
    internal class SubscribeModResponse
    {
        [Preserve]
        public int id { get; set; }

        [Preserve]
        public int version { get; set; }
    }

    [Preserve]
    internal class SimplifiedDependencyResponse
    {
        [Preserve]
        public int id { get; set; }

        [Preserve]
        public string? name { get; set; }
    }

    [Preserve]
    internal class ThirdPartyLinksResponse
    {
        [Preserve]
        public string? platform { get; set; }

        [Preserve]
        public string? thirdPartyDisplayName { get; set; }

        [Preserve]
        public string? thirdPartyId { get; set; }
    }
}
