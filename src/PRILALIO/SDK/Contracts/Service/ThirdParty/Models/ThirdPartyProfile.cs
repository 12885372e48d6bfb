/*
 * Holds a user's display name and id as known to one third-party provider.
 */
using System;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Enums;

namespace PRILALIO.SDK.Contracts.Service.ThirdParty.Models
{
    public class ThirdPartyProfile
    {
        public Provider Provider { get; set; }
        public String DisplayName { get; set; }
        public String Id { get; set; }
    }
}
