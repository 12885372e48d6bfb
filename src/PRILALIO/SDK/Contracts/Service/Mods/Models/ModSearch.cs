/*
 * Extends Mod with per-user search fields: subscription flag and date, enabled flag, installed
 * count and third-party profiles; ModSearchResult returns a list of these.
 */
using System;
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Models;
namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    public class ModSearch : Mod
    {
        public bool             IsSubscribed                { get; set; }
        public DateTime?        SubscriptionDate            { get; set; }
        public bool             IsEnabled                   { get; set; }
        public int              InstalledCount              { get; set; }
        public List<ThirdPartyProfile> ThirdPartyProfiles   { get; set; }
    }
}
