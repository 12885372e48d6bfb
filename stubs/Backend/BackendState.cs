// Stand-in for the publisher backend's storage: what the server has been given, kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Backend
{
    /// <summary>
    /// The public members are what the server "has" before any player arrives (set by the caller
    /// or read from a data file); the rest is what players have given it since. Guard every use
    /// with Lock.
    /// </summary>
    public class BackendState
    {
        [JsonIgnore]
        public readonly object Lock = new object();

        /// <summary>
        /// Appended to the password before hashing, as the SDK does for its sign-in header.
        /// </summary>
        public string PasswordSalt { get; set; } = "<SALT_KEY>";

        public TimeSpan SessionLifetime { get; set; } = TimeSpan.FromHours(1);

        public List<LegalDocument> LegalDocuments { get; set; } = new List<LegalDocument>();

        /// <summary>
        /// Achievement metadata by achievement id.
        /// </summary>
        public Dictionary<string, AchievementInfo> Achievements { get; set; } = new Dictionary<string, AchievementInfo>();

        public List<LoyaltyCampaign> LoyaltyCampaigns { get; set; } = new List<LoyaltyCampaign>();

        /// <summary>
        /// Points per point type at which a player reaches a threshold.
        /// </summary>
        public List<LoyaltyThreshold> LoyaltyThresholds { get; set; } = new List<LoyaltyThreshold>();

        /// <summary>
        /// Items owned by the account with the given email.
        /// </summary>
        public List<InventoryGrant> InventoryGrants { get; set; } = new List<InventoryGrant>();

        /// <summary>
        /// Telemetry event names accepted; empty accepts every name.
        /// </summary>
        public List<string> TelemetryWhitelist { get; set; } = new List<string>();

        /// <summary>
        /// Accounts the server has from the start (email and password), made when it starts.
        /// </summary>
        public List<SeedAccount> SeedAccounts { get; set; } = new List<SeedAccount>();

        [JsonIgnore]
        public Dictionary<string, Account> Accounts { get; } = new Dictionary<string, Account>();

        [JsonIgnore]
        public Dictionary<string, Session> Sessions { get; } = new Dictionary<string, Session>();

        /// <summary>
        /// Refresh token to account id.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, string> RefreshTokens { get; } = new Dictionary<string, string>();

        [JsonIgnore]
        public List<TelemetryRecord> TelemetryEvents { get; } = new List<TelemetryRecord>();

        /// <summary>
        /// Pending cloud transfers by one-time token.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, CloudTransfer> CloudTransfers { get; } = new Dictionary<string, CloudTransfer>();

        [JsonIgnore]
        public List<string> PasswordResetRequests { get; } = new List<string>();

        /// <summary>
        /// The mod tags the games allow, by game namespace.
        /// </summary>
        public Dictionary<string, List<string>> ModTags { get; set; } = new Dictionary<string, List<string>>();

        [JsonIgnore]
        public ModsState Mods { get; } = new ModsState();

        public static BackendState Load(string path)
        {
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            return JsonSerializer.Deserialize<BackendState>(File.ReadAllText(path), options) ?? new BackendState();
        }

        /// <summary>
        /// Makes an account for each seed whose email has none yet, its password hashed with
        /// PasswordSalt as a sign-up's is.
        /// </summary>
        public void AddSeedAccounts()
        {
            lock (Lock)
            {
                foreach (SeedAccount seed in SeedAccounts)
                {
                    if (string.IsNullOrEmpty(seed.Email) || string.IsNullOrEmpty(seed.Password) || FindAccountByEmail(seed.Email) != null)
                    {
                        continue;
                    }

                    var account = new Account
                    {
                        Id = Guid.NewGuid().ToString("N"),
                        Email = seed.Email,
                        PasswordHash = BackendServer.Sha256Hex(seed.Password + PasswordSalt),
                        Created = DateTime.UtcNow
                    };
                    Accounts[account.Id] = account;
                }
            }
        }

        public Account FindAccountByEmail(string email)
        {
            foreach (Account account in Accounts.Values)
            {
                if (string.Equals(account.Email, email, StringComparison.OrdinalIgnoreCase))
                {
                    return account;
                }
            }

            return null;
        }
    }

    public class SeedAccount
    {
        public string Email { get; set; }
        public string Password { get; set; }
    }

    public class LegalDocument
    {
        public string Title { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// IETF tag such as "en"; null serves every language.
        /// </summary>
        public string Language { get; set; }
        public string Text { get; set; }
        public string Url { get; set; }
        public bool Required { get; set; }
        public bool ShowOncePerInstall { get; set; }
    }

    public class AchievementInfo
    {
        public string Name { get; set; }
        public Dictionary<string, string> Titles { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Descriptions { get; set; } = new Dictionary<string, string>();
        public bool Hidden { get; set; }
        public int ProgressMin { get; set; }
        public int ProgressMax { get; set; }
        public string AchievedImageBase64 { get; set; }
        public string UnachievedImageBase64 { get; set; }
    }

    public class LoyaltyCampaign
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime? Start { get; set; }
        public DateTime? End { get; set; }
        public List<LoyaltyRule> Rules { get; set; } = new List<LoyaltyRule>();
    }

    /// <summary>
    /// Registering Event with Type gives Points of PointType.
    /// </summary>
    public class LoyaltyRule
    {
        public int Id { get; set; }
        public string Event { get; set; }
        public string Type { get; set; }
        public string PointType { get; set; }
        public int Points { get; set; }
        public string Description { get; set; }
        public string Metadata { get; set; }
    }

    public class LoyaltyThreshold
    {
        public int Id { get; set; }
        public string PointType { get; set; }
        public int Limit { get; set; }
    }

    public class InventoryGrant
    {
        public string Email { get; set; }
        public string Namespace { get; set; }
        public string ItemId { get; set; }
        public string Value { get; set; }
    }

    public class Account
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public string PasswordHash { get; set; }
        public DateTime Created { get; set; }
        public string Source { get; set; }
        public string Referer { get; set; }
        /// <summary>
        /// language, country, dateOfBirth, firstName, lastName, addressLine1, addressLine2, city,
        /// state, zipCode.
        /// </summary>
        public Dictionary<string, string> Details { get; } = new Dictionary<string, string>();
        public string SocialName { get; set; }
        /// <summary>
        /// Game display name by game namespace.
        /// </summary>
        public Dictionary<string, string> GameNames { get; } = new Dictionary<string, string>();
        /// <summary>
        /// Third-party user id by universe ("psn", "xbox", ...).
        /// </summary>
        public Dictionary<string, string> Links { get; } = new Dictionary<string, string>();
        public HashSet<string> ViewedDocuments { get; } = new HashSet<string>();
        /// <summary>
        /// Per game namespace: key-value entries and cloud files by path.
        /// </summary>
        public Dictionary<string, Dictionary<string, KeyValueEntry>> KeyValues { get; } = new Dictionary<string, Dictionary<string, KeyValueEntry>>();
        public Dictionary<string, Dictionary<string, CloudFile>> CloudFiles { get; } = new Dictionary<string, Dictionary<string, CloudFile>>();
        public Dictionary<string, AchievementProgress> Achievements { get; } = new Dictionary<string, AchievementProgress>();
        public Dictionary<string, int> LoyaltyPoints { get; } = new Dictionary<string, int>();
    }

    public class Session
    {
        public string AccountId { get; set; }
        public string RefreshToken { get; set; }
        public DateTime Expires { get; set; }
        public string TrustLevel { get; set; }
    }

    public class KeyValueEntry
    {
        public string Value { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class CloudFile
    {
        public string Id { get; set; }
        public string Owner { get; set; }
        public string Game { get; set; }
        public string Path { get; set; }
        public byte[] Content { get; set; }
        public string ETag { get; set; }
        public bool Public { get; set; }
        public string UserAgent { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
    }

    public class CloudTransfer
    {
        public string FileId { get; set; }
        public bool Upload { get; set; }
        public string AccountId { get; set; }
        public string Game { get; set; }
        public string Path { get; set; }
        public bool Public { get; set; }
    }

    public class AchievementProgress
    {
        public bool IsAchieved { get; set; }
        public int Progress { get; set; }
        public DateTime? Achieved { get; set; }
        public DateTime Updated { get; set; }
    }

    /// <summary>
    /// One telemetry event as received; Payload is the event_payload JSON text.
    /// </summary>
    public class TelemetryRecord
    {
        public string EventName { get; set; }
        public string Payload { get; set; }
        public string SchemaVersion { get; set; }
        public string UserId { get; set; }
        public string UserIdType { get; set; }
        public string AccountId { get; set; }
        public string AppSessionId { get; set; }
        public string AppVersion { get; set; }
        public string Ecosystem { get; set; }
    }
}
