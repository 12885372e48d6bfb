/*
 * Links a user id to a third-party user id for one provider.
 */
using PRILALIO.SDK.Contracts.Service.ThirdParty.Enums;

namespace PRILALIO.SDK.Contracts.Service.ThirdParty.Models
{
    public class AccountLink
    {
        public string ParadoxUserId { get; set; }
        public string ThirdPartyUserId { get; set; }
        public Provider Provider { get; set; }
    }
}
