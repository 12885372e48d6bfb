/*
 * Holds the cached session, player and machine state in one object that implements all three data
 * interfaces, so each view reads and writes the same instance. Its list and pseudonym members
 * start out non-null, so code working on a freshly created object needs no null checks.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.Legal.Models;

namespace PRILALIO.SDK.Internal.Cache.Models
{
    internal class CachedData : IPlayerData, IMachineData, ISessionData
    {
        //ISessionData
        public string SessionToken { get; set; }
        public string RefreshToken { get; set; }
        public TrustLevel TrustLevel { get; set; }
        public string Namespace { get; set; }

        //IPlayerData
        public string UserId { get; set; }
        public string CacheUUId { get; set; }
        public bool LoggedIn { get; set; }
        public List<string> ViewedDocuments { get; set; } = new List<string>();
        /// <summary>
        /// Marked IgnoreDataMember, so serializers that honor this attribute leave the unviewed
        /// document list out, unlike ViewedDocuments.
        /// </summary>
        [IgnoreDataMember] public List<Document> UnviewedDocuments { get; set; } = new List<Document>();
        public PseudonymizedUserData PseudonymizedUserData { get; set; } = new PseudonymizedUserData();
        // Used for the third party auto-login
        public AutoLoginPromptState ThirdPartyAutoLoginPromptState { get; set; } = AutoLoginPromptState.PromptNotShown;
    }
    /// <summary>
    /// Pairs a pseudonymized id with its id type; SetPseudonymizedUserId always writes both
    /// together.
    /// </summary>
    internal class PseudonymizedUserData
    {
        public string PseudonymizedUserId { get; set; }
        public string IdType { get; set; }
    }
}
