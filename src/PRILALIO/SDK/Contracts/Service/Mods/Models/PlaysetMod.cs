/*
 * Defines three kinds of playset entry behind IPlaysetMod, which ListModsInPlaysetResult holds in
 * one list. Subscribed entries use an int Id and carry catalogue fields, Wip entries use a string
 * Id with size, date, tags and image, and unmanaged entries keep only id, name, enabled flag, load
 * order and local data.
 */
using System;
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Service.Generic;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Models;
namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    /// <summary>
    /// The only kind with an int Id, version, state, description and third-party profiles;
    /// ListSubscribedModsInPlaysetResult lists it directly.
    /// </summary>
    public class PlaysetSubscribedMod : IPlaysetMod
    {
        public int Id { get; set; }
        public string ShortDescription { get; set; }
        public string RequiredGameVersion { get; set; }
        public Enums.ModState State { get; set; }
        public bool IsEnabled { get; set; }
        public string DisplayName { get; set; }
        public string Version { get; set; }
        public int LoadOrder { get; set; }
        public ulong Size { get; set; }
        public DateTime? Updated { get; set; }
        public ITag[] Tags { get; set; }
        public string DisplayImagePath { get; set; }
        public LocalData LocalData { get; set; }
        public List<ThirdPartyProfile> ThirdPartyProfiles { get; set; }
    }
    /// <summary>
    /// Its Id is a string, unlike PlaysetSubscribedMod, and it has no version or state.
    /// </summary>
    public class PlaysetWipMod : IPlaysetMod
    {
        public string Id { get; set; }
        public bool IsEnabled { get; set; }
        public string DisplayName { get; set; }
        public int LoadOrder { get; set; }
        public ulong Size { get; set; }
        public DateTime? Updated { get; set; }
        public ITag[] Tags { get; set; }
        public string DisplayImagePath { get; set; }
        public LocalData LocalData { get; set; }
    }
    /// <summary>
    /// The leanest entry kind, with no size, date, tags or image path.
    /// </summary>
    public class PlaysetUnmanagedMod : IPlaysetMod
    {
        public string Id { get; set; }
        public bool IsEnabled { get; set; }
        public string DisplayName { get; set; }
        public int LoadOrder { get; set; }
        public LocalData LocalData { get; set; }
    }
}
