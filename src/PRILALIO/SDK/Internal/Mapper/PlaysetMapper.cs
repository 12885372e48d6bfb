/*
 * Extension methods that convert playset data between three forms: API responses, cached metadata
 * and the in-memory Playset and PlaysetMod models. Server responses are parsed here, with
 * timestamps going through ParseDateTime and state, provider and tag strings turned into typed
 * values. Subscribed, WIP and unmanaged mods each have a metadata form that keeps only id,
 * enablement and load order (plus version for subscribed mods). Their display fields come from a
 * separately supplied IMod when the mod is rebuilt. The ToPlaysetIn* methods look up one mod
 * inside a cached playset by key and describe its membership.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Models;
using PRILALIO.SDK.Internal.Service.Mods.Helpers;
using PRILALIO.SDK.Internal.Service.Mods.Models;
using PRILALIO.SDK.Internal.Service.Mods.Response;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Mapper
{
    internal static class PlaysetMapper
    {
        /// <summary>
        /// Every value is read from GeneralDataTracked.TrackedObject of the cached entry.
        /// </summary>
        internal static Playset ToPlayset(this CachedPlaysetMetaData cachedPlaysetMetaData)
        {
            return new Playset
            {
                PlaysetId = cachedPlaysetMetaData.GeneralDataTracked.TrackedObject.Id,
                Name = cachedPlaysetMetaData.GeneralDataTracked.TrackedObject.Name,
                Updated = cachedPlaysetMetaData.GeneralDataTracked.TrackedObject.Updated,
                LatestModUpdate = cachedPlaysetMetaData.GeneralDataTracked.TrackedObject.PlaysetModsLatestUpdated,
                ModsCount = cachedPlaysetMetaData.GeneralDataTracked.TrackedObject.ModsCount,
                ModsSize = cachedPlaysetMetaData.GeneralDataTracked.TrackedObject.ModsSize,
                DisplayImagePath = cachedPlaysetMetaData.GeneralDataTracked.TrackedObject.DisplayImagePath,
            };
        }

        /// <summary>
        /// Copies only id, name, counts, size and image path; Updated and LatestModUpdate are not
        /// carried into the metadata.
        /// </summary>
        internal static PlaysetGeneralMetaData ToPlaysetGeneralMetadata(this Playset playset)
        {
            return new PlaysetGeneralMetaData
            {
                Id = playset.PlaysetId,
                Name = playset.Name,
                ModsCount = playset.ModsCount,
                ModsSize = playset.ModsSize,
                DisplayImagePath = playset.DisplayImagePath,
            };
        }

        /// <summary>
        /// Both timestamps are parsed from the response strings by ParseDateTime, which is given
        /// labels that describe the calling context.
        /// </summary>
        internal static Playset ToPlayset(this ListPlaysetResponse playsetResponse)
        {
            return new Playset()
            {
                PlaysetId = playsetResponse.id,
                Name = playsetResponse.name,
                DisplayImagePath = playsetResponse.displayImagePath,
                ModsCount = playsetResponse.modsCount,
                ModsSize = playsetResponse.modsSize,
                Updated = playsetResponse.updated.ParseDateTime("Mods.ListAllPlaysets", "set.updated", "ModMapper"),
                LatestModUpdate = playsetResponse.latestModUpdate.ParseDateTime("Mods.ListAllPlaysets", "set.updated", "ModMapper"),
            };
        }

        internal static PlaysetSubscribedMod ToPlaysetMod(this ModInPlaysetResponse modInPlaysetResponse)
        {
            // Version prefers preferredVersion: for example, preferredVersion null and
            // latestVersion "1.2" gives "1.2"; otherwise preferredVersion.ToString() is used. Each
            // tag string becomes a ModTag whose Id and DisplayName both equal it, and null tags
            // stay null.
            var playsetMod = new PlaysetSubscribedMod
            {
                Id = modInPlaysetResponse.modId,
                ShortDescription = modInPlaysetResponse.shortDescription,
                RequiredGameVersion = modInPlaysetResponse.requiredVersion,
                DisplayName = modInPlaysetResponse.displayName,
                Version = modInPlaysetResponse.preferredVersion==null ? modInPlaysetResponse.latestVersion : modInPlaysetResponse.preferredVersion.ToString(),
                IsEnabled = modInPlaysetResponse.enabled,
                LoadOrder = modInPlaysetResponse.loadOrder,
                DisplayImagePath = modInPlaysetResponse.displayImagePath,
                Size = modInPlaysetResponse.size,
                Tags = modInPlaysetResponse.tags?.Select(t => new ModTag() { Id = t, DisplayName = t }).ToArray(),
                Updated = modInPlaysetResponse.updated.ParseDateTime("Mods.GetModsInPlayset", "mod.updated", "ModMapper"),
                State = modInPlaysetResponse.state.GetModState()
            };

            // ThirdPartyProfiles is left unset when links are null or empty; otherwise a new list
            // gets one profile per link, in response order.
            if (modInPlaysetResponse.thirdPartyLinks != null && modInPlaysetResponse.thirdPartyLinks.Length > 0)
            {
                playsetMod.ThirdPartyProfiles = new List<ThirdPartyProfile>();
                // Each link's platform string is resolved through GetProvider, while its id and
                // display name are copied unchanged.
                foreach (ThirdPartyLinksResponse tpl in modInPlaysetResponse.thirdPartyLinks)
                    playsetMod.ThirdPartyProfiles.Add(new ThirdPartyProfile()
                    {
                        Provider = tpl.platform.GetProvider(),
                        Id = tpl.thirdPartyId,
                        DisplayName = tpl.thirdPartyDisplayName,
                    });
            }

            return playsetMod;
        }

        /// <summary>
        ///     While we are still returning the local file path in the Id, but internally the ID have all sorts of IDs, we will
        ///     need to browse our local path and subscribed client to retrieve the ID that was meant for the destination.
        /// </summary>
        /// <param name="playsetSubscribedModMetaData"></param>
        /// <param name="mod"></param>
        /// <returns></returns>
        internal static PlaysetSubscribedMod ToPlaysetMod(this PlaysetSubscribedModMetaData playsetSubscribedModMetaData,
            IMod mod)
        {
            // Playset-specific fields (Id, Version, IsEnabled, LoadOrder) come from the metadata
            // and all display and state fields come from mod. mod is dereferenced without a check,
            // so it must not be null. Tags is copied into a new array.
            var playsetMod = new PlaysetSubscribedMod
            {
                Id = playsetSubscribedModMetaData.Id,
                DisplayName = mod.DisplayName,
                Version = playsetSubscribedModMetaData.Version,
                IsEnabled = playsetSubscribedModMetaData.IsEnabled,
                LoadOrder = playsetSubscribedModMetaData.LoadOrder,
                DisplayImagePath = mod.ThumbnailPath,
                Size = mod.Size,
                Tags = mod.Tags?.ToArray(),
                Updated = mod.LatestUpdate,
                State = mod.State,
                LocalData = mod.LocalData,
                ShortDescription = mod.ShortDescription,
                RequiredGameVersion = mod.RequiredGameVersion,
            };
            return playsetMod;
        }

        /// <summary>
        /// Keeps only the four playset-specific fields, so rebuilding a full mod from this metadata
        /// needs an IMod for everything else.
        /// </summary>
        internal static PlaysetSubscribedModMetaData ToPlaysetSubscribedModMetaData(
            this PlaysetSubscribedMod subscribedMod)
        {
            return new PlaysetSubscribedModMetaData
            {
                Id = subscribedMod.Id,
                Version = subscribedMod.Version,
                IsEnabled = subscribedMod.IsEnabled,
                LoadOrder = subscribedMod.LoadOrder,
            };
        }


        /// <summary>
        ///     While we are still returning the local file path in the Id, but internally the ID have all sorts of IDs, we will
        ///     need to browse our local path and subscribed client to retrieve the ID that was meant for the destination.
        /// </summary>
        /// <param name="playsetWipModMetaData"></param>
        /// <param name="mod"></param>
        /// <returns></returns>
        internal static PlaysetWipMod ToPlaysetMod(this PlaysetWipModMetaData playsetWipModMetaData, IMod mod)
        {
            // Unlike the subscribed overload, it sets no Version, State, ShortDescription or
            // RequiredGameVersion; mod must not be null.
            var playsetMod = new PlaysetWipMod
            {
                Id = playsetWipModMetaData.Id,
                DisplayName = mod.DisplayName,
                IsEnabled = playsetWipModMetaData.IsEnabled,
                LoadOrder = playsetWipModMetaData.LoadOrder,
                DisplayImagePath = mod.ThumbnailPath,
                Size = mod.Size,
                Tags = mod.Tags?.ToArray(),
                Updated = mod.LatestUpdate,
                LocalData = mod.LocalData,
            };
            return playsetMod;
        }

        /// <summary>
        /// The stored Path is used as both Id and DisplayName, and only LocalData is taken from
        /// mod.
        /// </summary>
        internal static PlaysetUnmanagedMod ToPlaysetMod(this PlaysetUnmanagedModMetaData playsetUnmanagedModMetaData,
            IMod mod)
        {
            var playsetMod = new PlaysetUnmanagedMod
            {
                Id = playsetUnmanagedModMetaData.Path,
                DisplayName = playsetUnmanagedModMetaData.Path,
                IsEnabled = playsetUnmanagedModMetaData.IsEnabled,
                LoadOrder = playsetUnmanagedModMetaData.LoadOrder,
                LocalData = mod.LocalData,
            };
            return playsetMod;
        }

        internal static PlaysetInMod ToPlaysetInSubscribedMod(this CachedPlaysetMetaData cachedPlaysetMetaData,
            string modKey)
        {
            // First throws InvalidOperationException when no subscribed entry has a key equal to
            // modKey; if several match, the earliest one is used.
            PlaysetSubscribedModMetaData subs = cachedPlaysetMetaData.SubscribedModsTracked.First(m =>
                m.GetKey() == modKey);
            return new PlaysetInMod
            {
                PlaysetId = cachedPlaysetMetaData.GeneralDataTracked.TrackedObject.Id,
                Name = cachedPlaysetMetaData.GeneralDataTracked.TrackedObject.Name,
                Version = subs.Version,
                ModIsEnabled = subs.IsEnabled,
                LoadOrder = subs.LoadOrder
            };
        }

        internal static PlaysetInMod ToPlaysetInWipMod(this CachedPlaysetMetaData cachedPlaysetMetaData, string modKey)
        {
            // Same lookup over the WIP list; a missing key throws, and the result carries no
            // Version.
            PlaysetWipModMetaData wipMod = cachedPlaysetMetaData.WipModsTracked.First(m => m.GetKey() == modKey);
            return new PlaysetInMod
            {
                PlaysetId = cachedPlaysetMetaData.GeneralDataTracked.TrackedObject.Id,
                Name = cachedPlaysetMetaData.GeneralDataTracked.TrackedObject.Name,
                ModIsEnabled = wipMod.IsEnabled,
                LoadOrder = wipMod.LoadOrder,
            };
        }

        internal static PlaysetInMod ToPlaysetInUnmanagedMod(this CachedPlaysetMetaData cachedPlaysetMetaData,
            string modKey)
        {
            // Same lookup over the unmanaged list; a missing key throws, and the result carries no
            // Version.
            PlaysetUnmanagedModMetaData unmanagedMod = cachedPlaysetMetaData.UnmanagedModsTracked.First(m => m.GetKey() == modKey);
            return new PlaysetInMod
            {
                PlaysetId = cachedPlaysetMetaData.GeneralDataTracked.TrackedObject.Id,
                Name = cachedPlaysetMetaData.GeneralDataTracked.TrackedObject.Name,
                ModIsEnabled = unmanagedMod.IsEnabled,
                LoadOrder = unmanagedMod.LoadOrder,
            };
        }
    }
}
