/*
 * Read-only snapshot of cached player state: the user id and login flag, a cache UUID, documents
 * not yet viewed, the third-party auto-login prompt state and pseudonymized user data.
 */
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.Legal.Models;
using PRILALIO.SDK.Internal.Cache.Models;
using PRILALIO.SDK.Contracts.Attributes;
using System.Collections.Generic;

namespace PRILALIO.SDK.Internal.Cache
{
    internal interface IPlayerData
    {
        string UserId { get; }
        string CacheUUId { get; }
        bool LoggedIn { get; }
        List<Document> UnviewedDocuments { get; }
        AutoLoginPromptState ThirdPartyAutoLoginPromptState { get; }
        PseudonymizedUserData PseudonymizedUserData { get; }
    }
}
