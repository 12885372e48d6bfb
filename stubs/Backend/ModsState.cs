// Stand-in for the publisher backend's mods database: published mods and their versions, repositories, uploads, subscriptions, playsets and ratings, kept in memory.
using System;
using System.Collections.Generic;

namespace Backend
{
    /// <summary>
    /// Guard every use with BackendState.Lock. The signing key is made when the state is.
    /// </summary>
    public class ModsState
    {
        public RepositorySigner Signer { get; } = new RepositorySigner();

        public int NextModId { get; set; } = 1;

        public int NextPlaysetId { get; set; } = 1;

        public Dictionary<int, PublishedMod> Mods { get; } = new Dictionary<int, PublishedMod>();

        /// <summary>
        /// Repositories by name (a mod's repositoryPath).
        /// </summary>
        public Dictionary<string, ModRepository> Repositories { get; } = new Dictionary<string, ModRepository>();

        /// <summary>
        /// Presigned upload addresses by token.
        /// </summary>
        public Dictionary<string, ModUpload> Uploads { get; } = new Dictionary<string, ModUpload>();

        /// <summary>
        /// Repository download tokens: token to repository name and expiry.
        /// </summary>
        public Dictionary<string, KeyValuePair<string, DateTime>> DownloadTokens { get; } = new Dictionary<string, KeyValuePair<string, DateTime>>();

        /// <summary>
        /// Per account id: subscribed mod id to its subscription.
        /// </summary>
        public Dictionary<string, Dictionary<int, ModSubscription>> Subscriptions { get; } = new Dictionary<string, Dictionary<int, ModSubscription>>();

        public Dictionary<int, ModPlayset> Playsets { get; } = new Dictionary<int, ModPlayset>();

        public List<ModReport> Reports { get; } = new List<ModReport>();
    }

    public class PublishedMod
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Game { get; set; }
        public string Owner { get; set; }
        public string Author { get; set; }
        public string State { get; set; }
        public string Os { get; set; }
        public string Arch { get; set; }
        public string DisplayName { get; set; }
        public string ShortDescription { get; set; }
        public string LongDescription { get; set; }
        public string RequiredVersion { get; set; }
        public string BackgroundColor { get; set; }
        public List<string> Tags { get; set; } = new List<string>();
        public List<string> ForumLinks { get; set; } = new List<string>();
        public string Repository { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public List<ModVersionRecord> Versions { get; } = new List<ModVersionRecord>();
        /// <summary>
        /// Image files by name (thumbnail and screenshots), served without a session.
        /// </summary>
        public Dictionary<string, byte[]> Media { get; } = new Dictionary<string, byte[]>();
        public string Thumbnail { get; set; }
        public List<string> Screenshots { get; set; } = new List<string>();
        /// <summary>
        /// Rating 1..5 by account id.
        /// </summary>
        public Dictionary<string, int> Ratings { get; } = new Dictionary<string, int>();
    }

    public class ModVersionRecord
    {
        public int Number { get; set; }
        public string UserModVersion { get; set; }
        public string Changelog { get; set; }
        public DateTime Created { get; set; }
        public long Size { get; set; }
        /// <summary>
        /// Required mods: (type, value, version) as the publish request named them.
        /// </summary>
        public List<string[]> Dependencies { get; set; } = new List<string[]>();
    }

    public class ModUpload
    {
        public string AccountId { get; set; }
        public string Game { get; set; }
        public string ModName { get; set; }
        public string FileName { get; set; }
        public byte[] Content { get; set; }
    }

    public class ModSubscription
    {
        public int ModId { get; set; }
        /// <summary>
        /// The version asked for; null follows the latest.
        /// </summary>
        public int? Version { get; set; }
        public DateTime Subscribed { get; set; }
    }

    public class ModPlayset
    {
        public int Id { get; set; }
        public string Owner { get; set; }
        public string Game { get; set; }
        public string Name { get; set; }
        public DateTime Updated { get; set; }
        public List<PlaysetEntry> Mods { get; } = new List<PlaysetEntry>();
    }

    public class PlaysetEntry
    {
        public int ModId { get; set; }
        public int? Version { get; set; }
        public bool Enabled { get; set; }
        public int Order { get; set; }
        public DateTime Added { get; set; }
    }

    public class ModReport
    {
        public int ModId { get; set; }
        public string AccountId { get; set; }
        public string Reason { get; set; }
        public string Description { get; set; }
    }
}
