/*
 * Data shapes for account-link replies. GetAccountLinksResponse is an HTTP body holding an array
 * of AccountLinkResponse entries, each with an account id, a user id and a universe string.
 */
using System;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.ThirdParty.Response
{
    [Preserve]
    [Serializable]
    internal class AccountLinkResponse
    {
        [Preserve]
        public string accountId { get; set; }

        [Preserve]
        public string userid { get; set; }

        [Preserve]
        public string universe { get; set; }
    }

    [Preserve]
    [Serializable]
    internal class GetAccountLinksResponse : HTTPBodyBase
    {
        [Preserve]
        public AccountLinkResponse[] connections { get; set; }
    }
}
