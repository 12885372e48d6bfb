/*
 * Returns ThirdPartyProfile entries in UserProfiles; the list stays null until assigned, as no
 * constructor creates it.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Models;
using System.Collections.Generic;
namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class GetThirdPartyProfilesResult : PRILALIO.SDK.Contracts.Result
    {
        [Preserve]
        public List<ThirdPartyProfile> UserProfiles { get; set; }
    }
}
