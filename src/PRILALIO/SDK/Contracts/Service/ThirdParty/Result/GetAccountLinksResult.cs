/*
 * Result of an account-link query; AccountLinks stays null unless the code filling the result
 * assigns a list.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Models;

namespace PRILALIO.SDK.Contracts.Service.ThirdParty.Result
{
    [Preserve]
    public class GetAccountLinksResult : Contracts.Result
    {
        [Preserve]
        public List<AccountLink> AccountLinks { get; set; }
    }
}
