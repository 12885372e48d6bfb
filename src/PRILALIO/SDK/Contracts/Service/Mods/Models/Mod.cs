/*
 * Carries the core record of one mod that listing, search and detail results share: identity,
 * text, version strings, size, tags, rating, state, local files and dates. ModDetails and
 * ModSearch extend it with extra fields, and ModLoadOrder builds an empty one as its default. No
 * constructor is defined, so every reference property, lists included, starts null until a caller
 * assigns it.
 */
using System;
using System.Collections.Generic;
namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    public class Mod : IMod
    {
        public int                          Id                              { get; set; }
        public string                       Name                            { get; set; }
        public string                       DisplayName                     { get; set; }
        public string                       Author                          { get; set; }
        public string                       ShortDescription                { get; set; }
        public string                       LongDescription                 { get; set; }
        public string                       RequiredGameVersion             { get; set; }
        /// <summary>
        /// Three separate version strings are kept, and nothing in this class relates or checks
        /// them against each other.
        /// </summary>
        public string                       UserModVersion                  { get; set; }
        public string                       LatestVersion                   { get; set; }
        public string                       Version                         { get; set; }
        public string                       ThumbnailPath                   { get; set; }
        public ulong                        Size                            { get; set; }
        public List<ModTag>                 Tags                            { get; set; }
        public int                          Rating                          { get; set; }
        public int                          RatingsTotal                    { get; set; }
        public Enums.ModState               State                           { get; set; }
        /// <summary>
        /// Stays null unless assigned; this class never creates a LocalData of its own.
        /// </summary>
        public LocalData                    LocalData                       { get; set; }
        /// <summary>
        /// Nullable, so an absent date stays null instead of falling back to a default DateTime.
        /// </summary>
        public DateTime?                    LatestUpdate                    { get; set; }
        public DateTime?                    InstalledDate                   { get; set; }

        /// <summary>
        /// Lists the playsets this mod appears in, each with the mod's enabled flag, version and
        /// load order in that playset.
        /// </summary>
        public List<PlaysetInMod> Playsets                                  { get; set; }
    }
}
