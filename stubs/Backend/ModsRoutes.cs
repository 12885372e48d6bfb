// Stand-in for the publisher backend's mods service and its platypatch repository host: search, details, versions, publishing, subscriptions, playsets, ratings, and the signed repositories the SDK installs from.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace Backend
{
    public partial class BackendServer
    {
        private static readonly TimeSpan RepositoryLinkLifetime = TimeSpan.FromHours(1);

        /// <summary>
        /// mods/...: every route needs the player's session but media/&lt;modId&gt;/&lt;file&gt; (the
        /// published images).
        /// </summary>
        private Reply Mods(Call call)
        {
            lock (State.Lock)
            {
                if (call.Method == "GET" && call.Segment(1) == "media" && call.Segments.Length == 4)
                {
                    return Media(call);
                }

                Account account = RequireSession(call);
                string first = call.Segment(1) ?? "";
                int length = call.Segments.Length;
                switch (call.Method + " " + first + (length > 2 ? "/" + call.Segment(2) : ""))
                {
                    case "POST search":
                        return SearchMods(call, account);
                    case "GET game":
                        return GameData(call);
                    case "GET dependencies":
                        return Dependencies(call, account);
                    case "POST dependencies/candidates":
                        return DependencyCandidates(call);
                    case "POST subscriptions":
                        return Subscribe(call, account);
                    case "GET subscriptions":
                        return ListSubscriptions(call, account);
                    case "POST files/presigned":
                        return PresignedUrl(call, account);
                    case "POST publish":
                        return Publish(call, account);
                    case "POST v2/publish":
                        return Publish(call, account);
                    case "POST publish/update":
                        return PublishUpdate(call, account);
                    case "POST unpublish":
                        return Unpublish(call, account);
                    case "GET profiles":
                        return Profiles(call);
                    case "POST playsets":
                        return CreatePlayset(call, account);
                    case "GET playsets":
                        return ListPlaysets(call, account);
                }

                if (first == "subscriptions" && length == 3 && call.Method == "DELETE")
                {
                    return Unsubscribe(call, account, ParseInt(call.Segment(2)));
                }

                if (first == "playsets" && length >= 3)
                {
                    return PlaysetRoute(call, account, RequirePlayset(account, ParseInt(call.Segment(2))));
                }

                int modId = ParseInt(first);
                if (modId <= 0)
                {
                    return NoRoute(call);
                }

                string rest = string.Join("/", call.Segments.Skip(2));
                switch (call.Method + " " + rest)
                {
                    case "GET ":
                        return ModDetails(call, account, RequireVisibleMod(account, modId));
                    case "GET versions":
                        return ModVersions(RequireVisibleMod(account, modId));
                    case "POST versions":
                        return NewModVersion(call, account, RequireOwnMod(account, modId));
                    case "POST report":
                        return ReportMod(call, account, RequireVisibleMod(account, modId));
                    case "GET rating":
                        return Reply.Ok(new JsonObject { ["rating"] = RequireVisibleMod(account, modId).Ratings.TryGetValue(account.Id, out int mine) ? mine : 0 });
                    case "POST rating":
                        return RateMod(call, account, RequireVisibleMod(account, modId));
                }

                if (call.Method == "PATCH" && length == 4 && call.Segment(2) == "versions")
                {
                    return PatchModVersion(call, RequireOwnMod(account, modId), ParseInt(call.Segment(3)));
                }

                return NoRoute(call);
            }
        }

        /// <summary>
        /// platypatch/repository?name= hands out the signed address pieces of a repository (a
        /// file's URL is prepend + path + append); platypatch/files/&lt;name&gt;/&lt;path&gt;?token= serves
        /// the files to whoever holds a live token.
        /// </summary>
        private Reply Platypatch(Call call)
        {
            lock (State.Lock)
            {
                ModsState mods = State.Mods;
                if (call.Method == "GET" && call.Segment(1) == "repository" && call.Segments.Length == 2)
                {
                    Account account = RequireSession(call);
                    string name = call.Query["name"];
                    if (string.IsNullOrEmpty(name))
                    {
                        return Reply.MissingParameter("name is required");
                    }

                    PublishedMod mod = mods.Mods.Values.FirstOrDefault(m => m.Repository == name);
                    if (mod == null || !mods.Repositories.ContainsKey(name) || !(CanSee(account, mod) || SubscriptionsOf(account).ContainsKey(mod.Id)))
                    {
                        return Reply.Error(404, "not-found", "no-resource", "No repository " + name);
                    }

                    string token = NewToken();
                    mods.DownloadTokens[token] = new KeyValuePair<string, DateTime>(name, DateTime.UtcNow + RepositoryLinkLifetime);
                    return Reply.Ok(new JsonObject
                    {
                        ["prepend"] = call.BaseUrl + "/platypatch/files/" + Uri.EscapeDataString(name) + "/",
                        ["append"] = "?token=" + token,
                        ["ttl"] = ((int)RepositoryLinkLifetime.TotalSeconds).ToString(CultureInfo.InvariantCulture)
                    });
                }

                if (call.Method == "GET" && call.Segment(1) == "files" && call.Segments.Length > 3)
                {
                    string name = call.Segment(2);
                    string token = call.Query["token"] ?? "";
                    if (!mods.DownloadTokens.TryGetValue(token, out KeyValuePair<string, DateTime> grant) || grant.Key != name || grant.Value < DateTime.UtcNow)
                    {
                        return Reply.Error(403, "not-authorized", "invalid-authentication", "No valid token for repository " + name);
                    }

                    string path = string.Join("/", call.Segments.Skip(3));
                    if (!mods.Repositories.TryGetValue(name, out ModRepository repository) || !repository.Files.TryGetValue(path, out byte[] file))
                    {
                        return Reply.Error(404, "not-found", "no-resource", "No file " + path + " in repository " + name);
                    }

                    return new Reply { Body = file, ContentType = "application/octet-stream" };
                }

                return NoRoute(call);
            }
        }

        /// <summary>
        /// uploads/&lt;token&gt;: the presigned address itself; a PUT stores the bytes.
        /// </summary>
        private Reply PresignedUpload(Call call)
        {
            lock (State.Lock)
            {
                if (call.Method != "PUT" || call.Segments.Length != 2)
                {
                    return NoRoute(call);
                }

                if (!State.Mods.Uploads.TryGetValue(call.Segment(1), out ModUpload upload))
                {
                    return Reply.Error(403, "not-authorized", "invalid-authentication", "No upload address " + call.Segment(1));
                }

                upload.Content = call.Body;
                return new Reply { Status = 200, Body = new byte[0] };
            }
        }

        private Reply Media(Call call)
        {
            if (State.Mods.Mods.TryGetValue(ParseInt(call.Segment(2)), out PublishedMod mod) && mod.Media.TryGetValue(call.Segment(3), out byte[] image))
            {
                return new Reply { Body = image, ContentType = ImageType(call.Segment(3)) };
            }

            return Reply.Error(404, "not-found", "no-resource", "No image " + call.Path);
        }

        private Reply SearchMods(Call call, Account account)
        {
            JsonNode body = call.Json();
            List<string> games = Strings(body?["gameNames"]);
            string query = Str(body, "searchQuery");
            string author = Str(body, "author");
            string requiredVersion = Str(body, "requiredVersion");
            List<string> tags = Strings(body?["tags"]);
            List<string> states = Strings(body?["states"]);
            bool mine = Bool(body, "onlyModsByMe");
            bool onlyInstalled = Bool(body, "onlyInstalled");
            Dictionary<int, ModSubscription> subscriptions = SubscriptionsOf(account);
            IEnumerable<PublishedMod> found = State.Mods.Mods.Values.Where(m =>
                (games.Count == 0 || games.Contains(m.Game))
                && (mine ? m.Owner == account.Id : CanSee(account, m))
                && (states.Count > 0 ? states.Contains(m.State) : (m.State == "published" || (mine && m.State != "removedByUser")))
                && (string.IsNullOrEmpty(query) || Matches(m.DisplayName, query) || Matches(m.Name, query) || Matches(m.ShortDescription, query))
                && (string.IsNullOrEmpty(author) || string.Equals(m.Author, author, StringComparison.OrdinalIgnoreCase))
                && (string.IsNullOrEmpty(requiredVersion) || m.RequiredVersion == requiredVersion)
                && tags.All(t => m.Tags.Contains(t))
                && (!onlyInstalled || subscriptions.ContainsKey(m.Id)));

            string sortBy = Str(body, "sortBy");
            bool descending = Str(body, "orderBy") == "desc" || (Str(body, "orderBy") != "asc" && sortBy != "displayName" && !string.IsNullOrEmpty(sortBy));
            Func<PublishedMod, IComparable> key;
            switch (sortBy)
            {
                case "displayName":
                    key = m => m.DisplayName ?? "";
                    break;
                case "updated":
                    key = m => m.Updated;
                    break;
                case "rating":
                    key = m => AverageRating(m);
                    break;
                case "popularity":
                    key = m => SubscriberCount(m.Id);
                    break;
                default:
                    key = m => m.Created;
                    break;
            }

            List<PublishedMod> sorted = (descending ? found.OrderByDescending(key) : found.OrderBy(key)).ThenBy(m => m.Id).ToList();
            int pageSize = Math.Max(1, Int(body, "pageSize") ?? Math.Max(sorted.Count, 1));
            int page = Math.Max(1, Int(body, "page") ?? 1);
            var list = new JsonArray();
            foreach (PublishedMod mod in sorted.Skip((page - 1) * pageSize).Take(pageSize))
            {
                list.Add(SearchEntry(call, account, mod));
            }

            return Reply.Ok(new JsonObject { ["mods"] = list, ["totalCount"] = sorted.Count });
        }

        private JsonObject SearchEntry(Call call, Account account, PublishedMod mod)
        {
            ModSubscription subscription = SubscriptionsOf(account).TryGetValue(mod.Id, out ModSubscription s) ? s : null;
            ModVersionRecord latest = mod.Versions.Last();
            return new JsonObject
            {
                ["modId"] = mod.Id.ToString(CultureInfo.InvariantCulture),
                ["name"] = mod.Name,
                ["os"] = mod.Os,
                ["arch"] = mod.Arch,
                ["game"] = mod.Game,
                ["displayName"] = mod.DisplayName,
                ["shortDescription"] = mod.ShortDescription,
                ["displayImagePath"] = MediaUrl(call, mod, mod.Thumbnail),
                ["repositoryPath"] = mod.Repository,
                ["author"] = mod.Author,
                ["requiredVersion"] = mod.RequiredVersion,
                ["modVersion"] = latest.Number.ToString(CultureInfo.InvariantCulture),
                ["tags"] = JsonStrings(mod.Tags),
                ["rating"] = AverageRating(mod),
                ["ratingsTotal"] = mod.Ratings.Count,
                ["metadata"] = SizeMetadata(latest.Size),
                ["installed"] = subscription == null ? null : Time(subscription.Subscribed),
                ["preferredVersion"] = subscription?.Version?.ToString(CultureInfo.InvariantCulture),
                ["enabled"] = PlaysetsOf(account, mod.Game).Any(p => p.Mods.Any(e => e.ModId == mod.Id && e.Enabled)),
                ["dependants"] = new JsonArray(),
                ["state"] = mod.State,
                ["installedCount"] = SubscriberCount(mod.Id),
                ["userModVersion"] = latest.UserModVersion,
                ["thirdPartyLinks"] = new JsonArray()
            };
        }

        private Reply ModDetails(Call call, Account account, PublishedMod mod)
        {
            ModVersionRecord version = RequireVersion(mod, call.Query["version"]);
            var screenshots = new JsonArray();
            foreach (string screenshot in mod.Screenshots)
            {
                screenshots.Add(new JsonObject { ["image"] = MediaUrl(call, mod, screenshot), ["thumbnail"] = MediaUrl(call, mod, screenshot) });
            }

            var requirements = new JsonArray();
            foreach (string[] dependency in version.Dependencies)
            {
                PublishedMod required = State.Mods.Mods.TryGetValue(ParseInt(dependency[1]), out PublishedMod r) ? r : null;
                requirements.Add(new JsonObject
                {
                    ["id"] = dependency[1],
                    ["productType"] = dependency[0],
                    ["name"] = required?.DisplayName ?? dependency[1],
                    ["version"] = ParseInt(dependency[2])
                });
            }

            var changelog = new JsonArray();
            foreach (ModVersionRecord record in mod.Versions)
            {
                changelog.Add(new JsonObject
                {
                    ["modVersion"] = record.Number,
                    ["released"] = Time(record.Created),
                    ["details"] = record.Changelog,
                    ["size"] = record.Size,
                    ["userModVersion"] = record.UserModVersion
                });
            }

            var sets = new JsonArray();
            foreach (ModPlayset playset in PlaysetsOf(account, mod.Game))
            {
                PlaysetEntry entry = playset.Mods.FirstOrDefault(e => e.ModId == mod.Id);
                if (entry != null)
                {
                    sets.Add(new JsonObject
                    {
                        ["id"] = playset.Id,
                        ["installed"] = Time(entry.Added),
                        ["preferredVersion"] = entry.Version?.ToString(CultureInfo.InvariantCulture),
                        ["enabled"] = entry.Enabled
                    });
                }
            }

            bool owner = mod.Owner == account.Id;
            bool live = mod.State == "published";
            JsonObject detail = SearchEntry(call, account, mod);
            detail["modVersion"] = version.Number.ToString(CultureInfo.InvariantCulture);
            detail["userModVersion"] = version.UserModVersion;
            detail["metadata"] = SizeMetadata(version.Size);
            detail["longDescription"] = mod.LongDescription;
            detail["screenshots"] = screenshots;
            detail["background"] = mod.BackgroundColor;
            detail["requirements"] = requirements;
            detail["changelog"] = changelog;
            detail["actions"] = new JsonObject
            {
                ["canEdit"] = owner,
                ["canInstall"] = live,
                ["canEnable"] = live,
                ["canRate"] = live,
                ["canUpload"] = owner,
                ["canDownload"] = live || owner,
                ["canViewDisabled"] = owner,
                ["canSelectVersion"] = true,
                ["canReorder"] = true,
                ["activationSets"] = true
            };
            detail["installedActivationSets"] = sets;
            detail["forumLinks"] = JsonStrings(mod.ForumLinks);
            detail["subscriptions"] = SubscriberCount(mod.Id);
            return Reply.Ok(new JsonObject { ["modDetail"] = detail });
        }

        private static Reply ModVersions(PublishedMod mod)
        {
            var versions = new JsonArray();
            foreach (ModVersionRecord record in mod.Versions)
            {
                versions.Add(new JsonObject { ["id"] = record.Number, ["created"] = Time(record.Created), ["size"] = record.Size });
            }

            return Reply.Ok(new JsonObject { ["modVersions"] = versions });
        }

        private Reply GameData(Call call)
        {
            string game = call.Query["game"] ?? call.Game;
            var tags = new JsonArray();
            foreach (string tag in State.ModTags.TryGetValue(game, out List<string> allowed) ? allowed : new List<string>())
            {
                tags.Add(new JsonObject { ["id"] = tag, ["displayName"] = tag });
            }

            // The actions this backend carries out for every game.
            var actions = new JsonObject();
            foreach (string action in new[] { "install", "enable", "rate", "publish", "download", "report", "selectVersion", "setActivationOrder", "activationSets", "view", "modDependencies", "multipleForumThreads", "looseModFilesSupport" })
            {
                actions[action] = true;
            }

            return Reply.Ok(new JsonObject
            {
                ["game"] = new JsonObject { ["name"] = game, ["id"] = game, ["appId"] = game, ["extension"] = null, ["tags"] = tags, ["actions"] = actions }
            });
        }

        private Reply Dependencies(Call call, Account account)
        {
            var list = new JsonArray();
            var seen = new HashSet<int>();
            foreach (string id in (call.Query["modIds"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                if (!State.Mods.Mods.TryGetValue(ParseInt(id), out PublishedMod mod) || !CanSee(account, mod))
                {
                    continue;
                }

                foreach (string[] dependency in mod.Versions.Last().Dependencies.Where(d => string.Equals(d[0], "mod", StringComparison.OrdinalIgnoreCase)))
                {
                    if (State.Mods.Mods.TryGetValue(ParseInt(dependency[1]), out PublishedMod required) && seen.Add(required.Id))
                    {
                        PlaysetEntry entry = PlaysetsOf(account, required.Game).SelectMany(p => p.Mods).FirstOrDefault(e => e.ModId == required.Id);
                        list.Add(new JsonObject
                        {
                            ["modId"] = required.Id,
                            ["displayName"] = required.DisplayName,
                            ["activationOrder"] = entry?.Order ?? 0,
                            ["size"] = required.Versions.Last().Size,
                            ["installed"] = SubscriptionsOf(account).ContainsKey(required.Id),
                            ["state"] = required.State
                        });
                    }
                }
            }

            return Reply.Ok(new JsonObject { ["mods"] = list });
        }

        private Reply DependencyCandidates(Call call)
        {
            JsonNode body = call.Json();
            int modId = Int(body, "modId") ?? 0;
            string query = Str(body, "searchString");
            string game = State.Mods.Mods.TryGetValue(modId, out PublishedMod mod) ? mod.Game : call.Game;
            var list = new JsonArray();
            foreach (PublishedMod candidate in State.Mods.Mods.Values
                         .Where(m => m.Id != modId && m.Game == game && m.State == "published" && (string.IsNullOrEmpty(query) || Matches(m.DisplayName, query) || Matches(m.Name, query)))
                         .OrderBy(m => m.DisplayName, StringComparer.OrdinalIgnoreCase)
                         .Take(Math.Max(0, Int(body, "amount") ?? 10)))
            {
                list.Add(new JsonObject { ["id"] = candidate.Id, ["name"] = candidate.DisplayName });
            }

            return Reply.Ok(new JsonObject { ["mods"] = list });
        }

        /// <summary>
        /// Subscribes the player to the listed mods (a missing version follows the latest); a
        /// non-zero activationSetId also puts them in that playset, replacing another version of
        /// the same mod there.
        /// </summary>
        private Reply Subscribe(Call call, Account account)
        {
            JsonNode body = call.Json();
            int setId = Int(body, "activationSetId") ?? 0;
            ModPlayset playset = setId == 0 ? null : RequirePlayset(account, setId);
            var subscribed = new JsonArray();
            var checkedMods = new List<KeyValuePair<PublishedMod, ModVersionRecord>>();
            foreach (JsonNode item in body?["mods"] as JsonArray ?? new JsonArray())
            {
                PublishedMod mod = RequireVisibleMod(account, Int(item, "id") ?? 0);
                int? asked = Int(item, "version");
                checkedMods.Add(new KeyValuePair<PublishedMod, ModVersionRecord>(mod, RequireVersion(mod, asked?.ToString(CultureInfo.InvariantCulture))));
            }

            Dictionary<int, ModSubscription> subscriptions = SubscriptionsOf(account);
            DateTime now = DateTime.UtcNow;
            foreach (KeyValuePair<PublishedMod, ModVersionRecord> pair in checkedMods)
            {
                int modId = pair.Key.Id;
                if (!subscriptions.TryGetValue(modId, out ModSubscription subscription))
                {
                    subscription = new ModSubscription { ModId = modId, Subscribed = now };
                    subscriptions[modId] = subscription;
                }

                subscription.Version = pair.Value.Number;
                if (playset != null)
                {
                    PlaysetEntry entry = playset.Mods.FirstOrDefault(e => e.ModId == modId);
                    if (entry == null)
                    {
                        entry = new PlaysetEntry { ModId = modId, Enabled = true, Added = now, Order = playset.Mods.Count == 0 ? 0 : playset.Mods.Max(e => e.Order) + 1 };
                        playset.Mods.Add(entry);
                    }

                    entry.Version = pair.Value.Number;
                    playset.Updated = now;
                }

                subscribed.Add(new JsonObject { ["id"] = modId, ["version"] = pair.Value.Number });
            }

            return Reply.Ok(new JsonObject { ["activationSetId"] = setId, ["mods"] = subscribed });
        }

        /// <summary>
        /// activationSetId 0 ends the subscription and takes the mod out of every playset;
        /// another id takes it out of that playset, and ends the subscription when no other
        /// playset holds it.
        /// </summary>
        private Reply Unsubscribe(Call call, Account account, int modId)
        {
            if (!State.Mods.Mods.ContainsKey(modId))
            {
                return Reply.Error(404, "not-found", "no-mod", "No mod " + modId);
            }

            int setId = ParseInt(call.Query["activationSetId"]);
            List<ModPlayset> playsets = setId == 0 ? PlaysetsOf(account, null).ToList() : new List<ModPlayset> { RequirePlayset(account, setId) };
            foreach (ModPlayset playset in playsets)
            {
                if (playset.Mods.RemoveAll(e => e.ModId == modId) > 0)
                {
                    playset.Updated = DateTime.UtcNow;
                }
            }

            if (setId == 0 || !PlaysetsOf(account, null).Any(p => p.Mods.Any(e => e.ModId == modId)))
            {
                SubscriptionsOf(account).Remove(modId);
            }

            return Reply.Ok();
        }

        private Reply ListSubscriptions(Call call, Account account)
        {
            string game = call.Query["game"] ?? call.Game;
            var list = new JsonArray();
            DateTime latest = DateTime.MinValue;
            foreach (ModSubscription subscription in SubscriptionsOf(account).Values.OrderBy(s => s.Subscribed))
            {
                PublishedMod mod = State.Mods.Mods[subscription.ModId];
                if (mod.Game != game)
                {
                    continue;
                }

                ModPlayset playset = PlaysetsOf(account, game).FirstOrDefault(p => p.Mods.Any(e => e.ModId == mod.Id));
                PlaysetEntry entry = playset?.Mods.First(e => e.ModId == mod.Id);
                latest = mod.Updated > latest ? mod.Updated : latest;
                list.Add(new JsonObject
                {
                    ["modId"] = mod.Id.ToString(CultureInfo.InvariantCulture),
                    ["state"] = mod.State,
                    ["enabled"] = entry?.Enabled ?? false,
                    ["installed"] = Time(subscription.Subscribed),
                    ["displayName"] = mod.DisplayName,
                    ["displayImagePath"] = MediaUrl(call, mod, mod.Thumbnail),
                    ["repositoryPath"] = mod.Repository,
                    ["name"] = mod.Name,
                    ["shortDescription"] = mod.ShortDescription,
                    ["latestVersion"] = mod.Versions.Last().Number.ToString(CultureInfo.InvariantCulture),
                    ["requiredVersion"] = mod.RequiredVersion,
                    ["activationSetId"] = playset?.Id ?? 0,
                    ["activationSetName"] = playset?.Name,
                    ["metadata"] = SizeMetadata(mod.Versions.Last().Size),
                    ["tags"] = JsonStrings(mod.Tags),
                    ["activationOrder"] = entry?.Order ?? 0,
                    ["preferredVersion"] = subscription.Version?.ToString(CultureInfo.InvariantCulture),
                    ["latestUpdate"] = Time(mod.Updated),
                    ["thirdPartyLinks"] = new JsonArray()
                });
            }

            return Reply.Ok(new JsonObject { ["mods"] = list, ["latestUpdate"] = latest == DateTime.MinValue ? null : Time(latest) });
        }

        private Reply PresignedUrl(Call call, Account account)
        {
            JsonNode body = call.Json();
            string modName = Str(body, "modName");
            string fileName = Str(body, "fileName");
            if (string.IsNullOrEmpty(modName) || string.IsNullOrEmpty(fileName) || fileName.Contains('/') || fileName.Contains('\\'))
            {
                return Reply.MissingParameter("modName and a plain fileName are required");
            }

            string token = NewToken();
            State.Mods.Uploads[token] = new ModUpload { AccountId = account.Id, Game = Str(body, "gameName") ?? call.Game, ModName = modName, FileName = fileName };
            return Reply.Ok(new JsonObject
            {
                ["modName"] = modName,
                ["fileName"] = fileName,
                ["presignedUrl"] = call.BaseUrl + "/uploads/" + token,
                ["contentType"] = fileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) ? "application/zip" : ImageType(fileName)
            });
        }

        /// <summary>
        /// publish and v2/publish: a new mod whose version 1 is the uploaded content archive.
        /// </summary>
        private Reply Publish(Call call, Account account)
        {
            JsonNode body = call.Json();
            string modName = Str(body, "modName");
            string game = Str(body, "gameName") ?? call.Game;
            if (string.IsNullOrEmpty(modName) || string.IsNullOrEmpty(Str(body, "displayName")) || string.IsNullOrEmpty(Str(body, "contentFileName")))
            {
                return Reply.MissingParameter("modName, displayName and contentFileName are required");
            }

            if (State.Mods.Mods.Values.Any(m => m.Game == game && m.Name == modName && m.State != "removedByUser"))
            {
                return Reply.Error(409, "invalid-input", "invalid-format", "A mod named " + modName + " is published already");
            }

            byte[] content = TakeUpload(account, modName, Str(body, "contentFileName"));
            DateTime now = DateTime.UtcNow;
            var mod = new PublishedMod
            {
                Id = State.Mods.NextModId,
                Name = modName,
                Game = game,
                Owner = account.Id,
                Author = account.GameNames.TryGetValue(game, out string gameName) ? gameName : account.SocialName ?? account.Id,
                State = "published",
                Created = now
            };
            mod.Repository = game + "-mod-" + mod.Id.ToString(CultureInfo.InvariantCulture);
            var repository = new ModRepository(mod.Repository, State.Mods.Signer);
            ApplyMetadata(mod, body);
            mod.Os = Str(body, "os");
            mod.Arch = Str(body, "arch");
            mod.BackgroundColor = Str(body, "backgroundColor");
            AddForumLinks(mod, body, "forumLinks");
            AddForumLinks(mod, body, "forumLink");
            TakeImages(account, mod, body, "screenshotNames");
            AddVersion(mod, repository, content, body);
            State.Mods.NextModId++;
            State.Mods.Mods[mod.Id] = mod;
            State.Mods.Repositories[mod.Repository] = repository;
            return Reply.Ok(new JsonObject { ["modId"] = mod.Id, ["state"] = mod.State });
        }

        /// <summary>
        /// publish/update: new metadata, and a new version when a content archive is named.
        /// </summary>
        private Reply PublishUpdate(Call call, Account account)
        {
            JsonNode body = call.Json();
            PublishedMod mod = RequireOwnMod(account, ParseInt(Str(body, "modId")));
            string contentFile = Str(body, "contentFileName");
            byte[] content = string.IsNullOrEmpty(contentFile) ? null : TakeUpload(account, mod.Name, contentFile);
            ApplyMetadata(mod, body);
            mod.Os = Str(body, "os") ?? mod.Os;
            mod.Arch = Str(body, "arch") ?? mod.Arch;
            mod.BackgroundColor = Str(body, "backgroundColor") ?? mod.BackgroundColor;
            AddForumLinks(mod, body, "forumLink");
            AddForumLinks(mod, body, "forumLinksToAdd");
            mod.ForumLinks.RemoveAll(l => Strings(body?["forumLinksToRemove"]).Contains(l));
            foreach (string removed in Strings(body?["screenshotsToRemove"]))
            {
                mod.Screenshots.Remove(removed);
                mod.Media.Remove(removed);
            }

            TakeImages(account, mod, body, "screenshotsToAdd");
            if (content != null)
            {
                AddVersion(mod, State.Mods.Repositories[mod.Repository], content, body);
            }
            else
            {
                UpdateVersionRecord(mod.Versions.Last(), body);
            }

            mod.Updated = DateTime.UtcNow;
            return Reply.Ok(new JsonObject { ["modVersion"] = mod.Versions.Last().Number, ["state"] = mod.State });
        }

        private Reply NewModVersion(Call call, Account account, PublishedMod mod)
        {
            JsonNode body = call.Json();
            if (string.IsNullOrEmpty(Str(body, "contentFileName")))
            {
                return Reply.MissingParameter("contentFileName is required");
            }

            byte[] content = TakeUpload(account, mod.Name, Str(body, "contentFileName"));
            ApplyMetadata(mod, body);
            mod.Os = Str(body, "os") ?? mod.Os;
            mod.Arch = Str(body, "arch") ?? mod.Arch;
            if (body?["screenshotNames"] is JsonArray)
            {
                mod.Screenshots.Clear();
                TakeImages(account, mod, body, "screenshotNames");
            }
            else
            {
                TakeImages(account, mod, body, null);
            }

            AddForumLinks(mod, body, "forumLinks");
            ModVersionRecord version = AddVersion(mod, State.Mods.Repositories[mod.Repository], content, body);
            return Reply.Ok(new JsonObject
            {
                ["modId"] = mod.Id,
                ["version"] = version.Number,
                ["userNamedVersion"] = version.UserModVersion,
                ["state"] = mod.State
            });
        }

        private Reply PatchModVersion(Call call, PublishedMod mod, int number)
        {
            ModVersionRecord version = RequireVersion(mod, number.ToString(CultureInfo.InvariantCulture));
            JsonNode body = call.Json();
            ApplyMetadata(mod, body);
            if (body?["forumLinks"] is JsonArray)
            {
                mod.ForumLinks = Strings(body["forumLinks"]);
            }

            if (body?["screenshotNames"] is JsonArray)
            {
                mod.Screenshots = Strings(body["screenshotNames"]).Where(s => mod.Media.ContainsKey(s)).ToList();
            }

            UpdateVersionRecord(version, body);
            mod.Updated = DateTime.UtcNow;
            return Reply.Ok(new JsonObject { ["modId"] = mod.Id, ["version"] = version.Number });
        }

        private Reply Unpublish(Call call, Account account)
        {
            PublishedMod mod = RequireOwnMod(account, ParseInt(Str(call.Json(), "modId")));
            mod.State = "removedByUser";
            mod.Updated = DateTime.UtcNow;
            return Reply.Ok();
        }

        private Reply ReportMod(Call call, Account account, PublishedMod mod)
        {
            JsonNode body = call.Json();
            if (string.IsNullOrEmpty(Str(body, "reason")))
            {
                return Reply.MissingParameter("reason is required");
            }

            State.Mods.Reports.Add(new ModReport { ModId = mod.Id, AccountId = account.Id, Reason = Str(body, "reason"), Description = Str(body, "description") });
            return Reply.Ok();
        }

        private Reply RateMod(Call call, Account account, PublishedMod mod)
        {
            int rating = Int(call.Json(), "rating") ?? -1;
            if (rating < 0 || rating > 5)
            {
                return Reply.Error(400, "invalid-input", "invalid-format", "A rating is 1 to 5, or 0 to remove it");
            }

            if (rating == 0)
            {
                mod.Ratings.Remove(account.Id);
            }
            else
            {
                mod.Ratings[account.Id] = rating;
            }

            return Reply.Ok(new JsonObject { ["rating"] = AverageRating(mod) });
        }

        private Reply Profiles(Call call)
        {
            var profiles = new JsonArray();
            foreach (string userId in (call.Query["userIds"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                if (State.Accounts.TryGetValue(userId, out Account user))
                {
                    foreach (KeyValuePair<string, string> link in user.Links)
                    {
                        profiles.Add(new JsonObject { ["platform"] = link.Key, ["thirdPartyId"] = link.Value, ["thirdPartyDisplayName"] = null });
                    }
                }
            }

            return Reply.Ok(new JsonObject { ["profiles"] = profiles });
        }

        private Reply CreatePlayset(Call call, Account account)
        {
            JsonNode body = call.Json();
            string name = Str(body, "name");
            if (string.IsNullOrWhiteSpace(name))
            {
                return Reply.MissingParameter("name is required");
            }

            var playset = new ModPlayset { Id = State.Mods.NextPlaysetId++, Owner = account.Id, Game = Str(body, "game") ?? call.Game, Name = name, Updated = DateTime.UtcNow };
            State.Mods.Playsets[playset.Id] = playset;
            return Reply.Ok(new JsonObject { ["id"] = playset.Id, ["name"] = playset.Name, ["game"] = playset.Game });
        }

        private Reply ListPlaysets(Call call, Account account)
        {
            var sets = new JsonArray();
            foreach (ModPlayset playset in PlaysetsOf(account, call.Query["game"] ?? call.Game).OrderBy(p => p.Id))
            {
                List<PublishedMod> mods = playset.Mods.Select(e => State.Mods.Mods[e.ModId]).ToList();
                sets.Add(new JsonObject
                {
                    ["id"] = playset.Id,
                    ["name"] = playset.Name,
                    ["gameName"] = playset.Game,
                    ["displayImagePath"] = null,
                    ["modsCount"] = playset.Mods.Count,
                    ["modsSize"] = playset.Mods.Sum(e => VersionOf(State.Mods.Mods[e.ModId], e.Version).Size),
                    ["updated"] = Time(playset.Updated),
                    ["latestModUpdate"] = mods.Count == 0 ? null : Time(mods.Max(m => m.Updated))
                });
            }

            return Reply.Ok(new JsonObject { ["sets"] = sets });
        }

        private Reply PlaysetRoute(Call call, Account account, ModPlayset playset)
        {
            string rest = string.Join("/", call.Segments.Skip(3));
            JsonNode body;
            switch (call.Method + " " + rest)
            {
                case "PUT ":
                    string name = Str(call.Json(), "name");
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        return Reply.MissingParameter("name is required");
                    }

                    playset.Name = name;
                    playset.Updated = DateTime.UtcNow;
                    return Reply.Ok(new JsonObject { ["id"] = playset.Id, ["name"] = playset.Name, ["game"] = playset.Game });
                case "DELETE ":
                    State.Mods.Playsets.Remove(playset.Id);
                    return Reply.Ok();
                case "GET mods":
                    return PlaysetMods(call, playset);
                case "POST enable":
                case "POST disable":
                    body = call.Json();
                    var ids = new List<int>();
                    foreach (JsonNode item in body?["mods"] as JsonArray ?? new JsonArray())
                    {
                        ids.Add(Int(item, "id") ?? 0);
                    }

                    return SetEnabled(playset, ids, rest == "enable");
                case "POST order":
                    body = call.Json();
                    var order = new List<KeyValuePair<PlaysetEntry, int>>();
                    foreach (JsonNode item in body?["mods"] as JsonArray ?? new JsonArray())
                    {
                        order.Add(new KeyValuePair<PlaysetEntry, int>(RequireEntry(playset, Int(item, "id") ?? 0), Int(item, "order") ?? 0));
                    }

                    foreach (KeyValuePair<PlaysetEntry, int> pair in order)
                    {
                        pair.Key.Order = pair.Value;
                    }

                    playset.Updated = DateTime.UtcNow;
                    return Reply.Ok(new JsonObject { ["activationSetId"] = playset.Id, ["mods"] = OrderPairs(playset) });
                case "POST order/reset":
                    int index = 0;
                    foreach (PlaysetEntry entry in playset.Mods.OrderBy(e => e.Added))
                    {
                        entry.Order = index++;
                    }

                    playset.Updated = DateTime.UtcNow;
                    return Reply.Ok(new JsonObject { ["activationSetId"] = playset.Id, ["gameName"] = playset.Game, ["mods"] = OrderPairs(playset) });
            }

            if (call.Method == "POST" && call.Segments.Length == 6 && call.Segment(3) == "mods" && (call.Segment(5) == "enable" || call.Segment(5) == "disable"))
            {
                return SetEnabled(playset, new List<int> { ParseInt(call.Segment(4)) }, call.Segment(5) == "enable");
            }

            return NoRoute(call);
        }

        private Reply PlaysetMods(Call call, ModPlayset playset)
        {
            List<PlaysetEntry> entries = playset.Mods.OrderBy(e => e.Order).ToList();
            int page = Math.Max(1, ParseInt(call.Query["page"] ?? "1"));
            int limit = call.Query["limit"] == null ? Math.Max(entries.Count, 1) : Math.Max(1, ParseInt(call.Query["limit"]));
            var list = new JsonArray();
            foreach (PlaysetEntry entry in entries.Skip((page - 1) * limit).Take(limit))
            {
                PublishedMod mod = State.Mods.Mods[entry.ModId];
                list.Add(new JsonObject
                {
                    ["modId"] = mod.Id,
                    ["shortDescription"] = mod.ShortDescription,
                    ["requiredVersion"] = mod.RequiredVersion,
                    ["state"] = mod.State,
                    ["enabled"] = entry.Enabled,
                    ["displayName"] = mod.DisplayName,
                    ["preferredVersion"] = entry.Version,
                    ["latestVersion"] = mod.Versions.Last().Number.ToString(CultureInfo.InvariantCulture),
                    ["loadOrder"] = entry.Order,
                    ["size"] = VersionOf(mod, entry.Version).Size,
                    ["installed"] = Time(entry.Added),
                    ["updated"] = Time(mod.Updated),
                    ["tags"] = JsonStrings(mod.Tags),
                    ["displayImagePath"] = MediaUrl(call, mod, mod.Thumbnail),
                    ["thirdPartyLinks"] = new JsonArray()
                });
            }

            return Reply.Ok(new JsonObject { ["mods"] = list, ["limit"] = limit, ["page"] = page, ["count"] = entries.Count });
        }

        private static Reply SetEnabled(ModPlayset playset, List<int> modIds, bool enabled)
        {
            List<PlaysetEntry> entries = modIds.Select(id => RequireEntry(playset, id)).ToList();
            foreach (PlaysetEntry entry in entries)
            {
                entry.Enabled = enabled;
            }

            playset.Updated = DateTime.UtcNow;
            return Reply.Ok();
        }

        private static JsonArray OrderPairs(ModPlayset playset)
        {
            var pairs = new JsonArray();
            foreach (PlaysetEntry entry in playset.Mods.OrderBy(e => e.Order))
            {
                pairs.Add(new JsonObject { ["id"] = entry.ModId, ["order"] = entry.Order });
            }

            return pairs;
        }

        private ModVersionRecord AddVersion(PublishedMod mod, ModRepository repository, byte[] content, JsonNode body)
        {
            var version = new ModVersionRecord { Number = mod.Versions.Count + 1, Created = DateTime.UtcNow };
            try
            {
                repository.AddVersion(version.Number.ToString(CultureInfo.InvariantCulture), content);
            }
            catch (InvalidDataException e)
            {
                throw new Fault(Reply.Error(400, "invalid-input", "invalid-format", "The content archive is not usable: " + e.Message));
            }

            version.Size = repository.CompleteSize(version.Number.ToString(CultureInfo.InvariantCulture));
            UpdateVersionRecord(version, body);
            mod.Versions.Add(version);
            mod.Updated = version.Created;
            return version;
        }

        private static void UpdateVersionRecord(ModVersionRecord version, JsonNode body)
        {
            version.UserModVersion = Str(body, "userModVersion") ?? version.UserModVersion;
            version.Changelog = Str(body, "changelogEntry") ?? version.Changelog;
            if (body?["dependencies"] is JsonArray dependencies)
            {
                version.Dependencies = dependencies.Select(d => new[] { Str(d, "type") ?? "mod", Str(d, "value") ?? "", Str(d, "version") ?? "" }).ToList();
            }
        }

        private static void ApplyMetadata(PublishedMod mod, JsonNode body)
        {
            mod.DisplayName = Str(body, "displayName") ?? mod.DisplayName;
            mod.ShortDescription = Str(body, "shortDescription") ?? mod.ShortDescription;
            mod.LongDescription = Str(body, "longDescription") ?? mod.LongDescription;
            mod.RequiredVersion = Str(body, "recommendedGameVersion") ?? mod.RequiredVersion;
            if (body?["tags"] is JsonArray)
            {
                mod.Tags = Strings(body["tags"]);
            }
        }

        private static void AddForumLinks(PublishedMod mod, JsonNode body, string key)
        {
            List<string> links = body?[key] is JsonArray ? Strings(body[key]) : new List<string>();
            if (body?[key] is JsonValue && Str(body, key) != null)
            {
                links.Add(Str(body, key));
            }

            mod.ForumLinks.AddRange(links.Where(l => !mod.ForumLinks.Contains(l)));
        }

        /// <summary>
        /// Moves the thumbnail and the listed screenshots from the player's uploads to the mod.
        /// </summary>
        private void TakeImages(Account account, PublishedMod mod, JsonNode body, string screenshotsKey)
        {
            string thumbnail = Str(body, "thumbnail");
            if (!string.IsNullOrEmpty(thumbnail))
            {
                mod.Media[thumbnail] = TakeUpload(account, mod.Name, thumbnail);
                mod.Thumbnail = thumbnail;
            }

            foreach (string screenshot in screenshotsKey == null ? new List<string>() : Strings(body?[screenshotsKey]))
            {
                mod.Media[screenshot] = TakeUpload(account, mod.Name, screenshot);
                if (!mod.Screenshots.Contains(screenshot))
                {
                    mod.Screenshots.Add(screenshot);
                }
            }
        }

        /// <summary>
        /// The bytes the player uploaded for the mod under that file name; a missing upload ends
        /// the request.
        /// </summary>
        private byte[] TakeUpload(Account account, string modName, string fileName)
        {
            KeyValuePair<string, ModUpload> upload = State.Mods.Uploads.LastOrDefault(u =>
                u.Value.AccountId == account.Id && u.Value.ModName == modName && u.Value.FileName == fileName && u.Value.Content != null);
            if (upload.Value == null)
            {
                throw new Fault(Reply.Error(400, "invalid-input", "missing-parameter", "Nothing was uploaded as " + fileName + " for " + modName));
            }

            State.Mods.Uploads.Remove(upload.Key);
            return upload.Value.Content;
        }

        private bool CanSee(Account account, PublishedMod mod)
        {
            return mod.State == "published" || mod.Owner == account.Id;
        }

        private PublishedMod RequireVisibleMod(Account account, int modId)
        {
            if (!State.Mods.Mods.TryGetValue(modId, out PublishedMod mod) || !CanSee(account, mod))
            {
                throw new Fault(Reply.Error(404, "not-found", "no-mod", "No mod " + modId));
            }

            return mod;
        }

        private PublishedMod RequireOwnMod(Account account, int modId)
        {
            PublishedMod mod = RequireVisibleMod(account, modId);
            if (mod.Owner != account.Id)
            {
                throw new Fault(Reply.Error(403, "not-authorized", "invalid-authentication", "Mod " + modId + " is not yours"));
            }

            return mod;
        }

        private static ModVersionRecord RequireVersion(PublishedMod mod, string version)
        {
            if (string.IsNullOrEmpty(version))
            {
                return mod.Versions.Last();
            }

            ModVersionRecord record = mod.Versions.FirstOrDefault(v => v.Number.ToString(CultureInfo.InvariantCulture) == version);
            if (record == null)
            {
                throw new Fault(Reply.Error(404, "not-found", "no-mod-version", "Mod " + mod.Id + " has no version " + version));
            }

            return record;
        }

        private static ModVersionRecord VersionOf(PublishedMod mod, int? version)
        {
            return mod.Versions.FirstOrDefault(v => v.Number == version) ?? mod.Versions.Last();
        }

        private ModPlayset RequirePlayset(Account account, int playsetId)
        {
            if (!State.Mods.Playsets.TryGetValue(playsetId, out ModPlayset playset) || playset.Owner != account.Id)
            {
                throw new Fault(Reply.Error(404, "not-found", "no-mod-playset", "No playset " + playsetId));
            }

            return playset;
        }

        private static PlaysetEntry RequireEntry(ModPlayset playset, int modId)
        {
            PlaysetEntry entry = playset.Mods.FirstOrDefault(e => e.ModId == modId);
            if (entry == null)
            {
                throw new Fault(Reply.Error(404, "not-found", "no-mod", "Mod " + modId + " is not in playset " + playset.Id));
            }

            return entry;
        }

        private IEnumerable<ModPlayset> PlaysetsOf(Account account, string game)
        {
            return State.Mods.Playsets.Values.Where(p => p.Owner == account.Id && (game == null || p.Game == game));
        }

        private Dictionary<int, ModSubscription> SubscriptionsOf(Account account)
        {
            if (!State.Mods.Subscriptions.TryGetValue(account.Id, out Dictionary<int, ModSubscription> subscriptions))
            {
                subscriptions = new Dictionary<int, ModSubscription>();
                State.Mods.Subscriptions[account.Id] = subscriptions;
            }

            return subscriptions;
        }

        private int SubscriberCount(int modId)
        {
            return State.Mods.Subscriptions.Values.Count(s => s.ContainsKey(modId));
        }

        private static int AverageRating(PublishedMod mod)
        {
            return mod.Ratings.Count == 0 ? 0 : (int)Math.Round(mod.Ratings.Values.Average(), MidpointRounding.AwayFromZero);
        }

        private static string MediaUrl(Call call, PublishedMod mod, string file)
        {
            return string.IsNullOrEmpty(file) ? null : call.BaseUrl + "/mods/media/" + mod.Id.ToString(CultureInfo.InvariantCulture) + "/" + Uri.EscapeDataString(file);
        }

        private static string ImageType(string fileName)
        {
            string extension = Path.GetExtension(fileName ?? "").ToLowerInvariant();
            return extension == ".png" ? "image/png" : extension == ".jpg" || extension == ".jpeg" ? "image/jpeg" : "application/octet-stream";
        }

        private static JsonObject SizeMetadata(long size)
        {
            return new JsonObject { ["size_in_memory"] = size.ToString(CultureInfo.InvariantCulture) };
        }

        private static JsonArray JsonStrings(IEnumerable<string> values)
        {
            var array = new JsonArray();
            foreach (string value in values)
            {
                array.Add(value);
            }

            return array;
        }

        private static bool Matches(string text, string query)
        {
            return text != null && text.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static int ParseInt(string text)
        {
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : 0;
        }

        private static string Str(JsonNode node, string key)
        {
            JsonNode value = node?[key];
            return value is JsonValue ? value.ToString() : null;
        }

        private static int? Int(JsonNode node, string key)
        {
            JsonNode value = node?[key];
            if (value is JsonValue json)
            {
                if (json.TryGetValue(out int number))
                {
                    return number;
                }

                if (int.TryParse(json.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                {
                    return number;
                }
            }

            return null;
        }

        private static bool Bool(JsonNode node, string key)
        {
            return node?[key] is JsonValue value && value.TryGetValue(out bool flag) && flag;
        }

        private static List<string> Strings(JsonNode node)
        {
            return node is JsonArray array ? array.Where(n => n is JsonValue).Select(n => n.ToString()).ToList() : new List<string>();
        }
    }
}
