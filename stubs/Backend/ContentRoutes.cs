// Stand-in for the publisher backend's legal, achievements, loyalty and inventory services.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Backend
{
    public partial class BackendServer
    {
        /// <summary>
        /// documents[/type[/title]]?lang= (no login needed) and viewed (GET the titles the player
        /// has viewed, POST {title, type} to add one).
        /// </summary>
        private Reply Legal(Call call)
        {
            lock (State.Lock)
            {
                if (call.Segment(1) == "documents" && call.Method == "GET" && call.Segments.Length <= 4)
                {
                    return Documents(call, call.Segment(2), call.Segment(3), call.Query["lang"]);
                }

                if (call.Segment(1) != "viewed" || call.Segments.Length != 2)
                {
                    return NoRoute(call);
                }

                Account account = RequireSession(call);
                if (call.Method == "GET")
                {
                    var viewed = new JsonArray();
                    foreach (string title in account.ViewedDocuments)
                    {
                        viewed.Add(title);
                    }

                    return Reply.Ok(new JsonObject { ["viewed"] = viewed });
                }

                if (call.Method != "POST")
                {
                    return NoRoute(call);
                }

                JsonNode body = call.Json();
                string docTitle = body?["title"]?.GetValue<string>();
                string docType = body?["type"]?.GetValue<string>();
                if (string.IsNullOrEmpty(docTitle) || string.IsNullOrEmpty(docType))
                {
                    return Reply.MissingParameter("A title and a type are required");
                }

                if (!State.LegalDocuments.Exists(d => d.Title == docTitle && d.Type == docType))
                {
                    return Reply.Error(404, "not-found", "no-document", "No " + docType + " document " + docTitle);
                }

                account.ViewedDocuments.Add(docTitle);
                return Reply.Ok();
            }
        }

        private Reply Documents(Call call, string type, string title, string lang)
        {
            var matching = new List<LegalDocument>();
            foreach (LegalDocument doc in State.LegalDocuments)
            {
                if ((doc.Language == null || lang == null || string.Equals(doc.Language, lang, StringComparison.OrdinalIgnoreCase))
                    && (type == null || doc.Type == type) && (title == null || doc.Title == title))
                {
                    matching.Add(doc);
                }
            }

            if (type == null)
            {
                var list = new JsonArray();
                foreach (LegalDocument doc in matching)
                {
                    list.Add(new JsonObject
                    {
                        ["title"] = doc.Title,
                        ["type"] = doc.Type,
                        ["required"] = doc.Required,
                        ["showOncePerInstall"] = doc.ShowOncePerInstall
                    });
                }

                return Reply.Ok(new JsonObject { ["documents"] = list });
            }

            if (title == null)
            {
                var list = new JsonArray();
                foreach (LegalDocument doc in matching)
                {
                    list.Add(FullDocument(doc, lang));
                }

                return Reply.Ok(new JsonObject { ["documents"] = list });
            }

            if (matching.Count == 0)
            {
                return Reply.Error(404, "not-found", "no-document", "No " + type + " document " + title);
            }

            return Reply.Ok(new JsonObject { ["document"] = FullDocument(matching[0], lang) });
        }

        private static JsonObject FullDocument(LegalDocument doc, string lang)
        {
            return new JsonObject
            {
                ["title"] = doc.Title,
                ["type"] = doc.Type,
                ["text"] = doc.Text,
                ["language"] = doc.Language ?? lang,
                ["url"] = doc.Url
            };
        }

        /// <summary>
        /// metadata and images (no login; etag-checked), progress (GET the player's, POST a list
        /// of {id, isAchieved, progress}).
        /// </summary>
        private Reply Achievements(Call call)
        {
            lock (State.Lock)
            {
                switch (call.Method + " " + call.Route)
                {
                    case "GET metadata":
                    {
                        var achievements = new JsonObject();
                        foreach (KeyValuePair<string, AchievementInfo> entry in State.Achievements)
                        {
                            achievements[entry.Key] = new JsonObject
                            {
                                ["name"] = entry.Value.Name,
                                ["titles"] = StringMap(entry.Value.Titles),
                                ["descriptions"] = StringMap(entry.Value.Descriptions),
                                ["hidden"] = entry.Value.Hidden,
                                ["progress_min"] = entry.Value.ProgressMin,
                                ["progress_max"] = entry.Value.ProgressMax
                            };
                        }

                        return WithETag(call, Reply.Ok(new JsonObject { ["achievements"] = achievements }));
                    }
                    case "GET images":
                    {
                        var images = new JsonArray();
                        foreach (KeyValuePair<string, AchievementInfo> entry in State.Achievements)
                        {
                            AddImage(images, entry.Key, true, entry.Value.AchievedImageBase64);
                            AddImage(images, entry.Key, false, entry.Value.UnachievedImageBase64);
                        }

                        return WithETag(call, Reply.Json(200, images));
                    }
                    case "GET progress":
                    {
                        Account account = RequireSession(call);
                        var achievements = new JsonObject();
                        foreach (KeyValuePair<string, AchievementProgress> entry in account.Achievements)
                        {
                            achievements[entry.Key] = new JsonObject
                            {
                                ["isAchieved"] = entry.Value.IsAchieved,
                                ["achieved"] = entry.Value.Achieved.HasValue ? Time(entry.Value.Achieved.Value) : null,
                                ["updated"] = Time(entry.Value.Updated),
                                ["progress"] = entry.Value.Progress
                            };
                        }

                        return Reply.Ok(new JsonObject { ["achievements"] = achievements });
                    }
                    case "POST progress":
                        return RegisterProgress(call);
                    default:
                        return NoRoute(call);
                }
            }
        }

        private Reply RegisterProgress(Call call)
        {
            Account account = RequireSession(call);
            if (!(call.Json() is JsonArray list) || list.Count == 0)
            {
                return Reply.MissingParameter("A list of {id, isAchieved, progress} is required");
            }

            // Checked as a whole first, so a bad entry leaves every progress unchanged.
            foreach (JsonNode item in list)
            {
                string id = item?["id"]?.GetValue<string>();
                if (id == null || !State.Achievements.TryGetValue(id, out AchievementInfo info))
                {
                    return Reply.Error(404, "not-found", "no-achievement", "No achievement " + id);
                }

                int progress = item["progress"]?.GetValue<int>() ?? 0;
                if (progress < info.ProgressMin || (info.ProgressMax > info.ProgressMin && progress > info.ProgressMax))
                {
                    return Reply.Error(400, "invalid-input", "invalid-format", "Progress of " + id + " out of range");
                }
            }

            DateTime now = DateTime.UtcNow;
            foreach (JsonNode item in list)
            {
                string id = item["id"].GetValue<string>();
                AchievementInfo info = State.Achievements[id];
                int progress = item["progress"]?.GetValue<int>() ?? 0;
                if (!account.Achievements.TryGetValue(id, out AchievementProgress state))
                {
                    state = new AchievementProgress();
                    account.Achievements[id] = state;
                }

                bool achieved = (item["isAchieved"]?.GetValue<bool>() ?? false)
                    || (info.ProgressMax > info.ProgressMin && progress >= info.ProgressMax);
                if (achieved && !state.IsAchieved)
                {
                    state.IsAchieved = true;
                    state.Achieved = now;
                }

                state.Progress = progress;
                state.Updated = now;
            }

            return Reply.Ok(new JsonObject { ["data"] = new JsonObject() });
        }

        private static void AddImage(JsonArray images, string id, bool achieved, string base64)
        {
            if (base64 != null)
            {
                images.Add(new JsonObject { ["Id"] = id, ["Achieved"] = achieved, ["Base64Data"] = base64 });
            }
        }

        private static JsonObject StringMap(Dictionary<string, string> map)
        {
            var result = new JsonObject();
            foreach (KeyValuePair<string, string> entry in map ?? new Dictionary<string, string>())
            {
                result[entry.Key] = entry.Value;
            }

            return result;
        }

        /// <summary>
        /// Tags the reply with the etag of its body; a request already holding it gets 304.
        /// </summary>
        private static Reply WithETag(Call call, Reply reply)
        {
            string etag = ETagOf(reply.Body);
            reply.Headers["ETag"] = etag;
            if (call.Headers["If-None-Match"] == etag)
            {
                reply.Status = 304;
                reply.Body = null;
            }

            return reply;
        }

        /// <summary>
        /// points[/type], status?event=&amp;type=, events (POST {namespace, event, type}: the rules of
        /// the running campaigns that match give their points).
        /// </summary>
        private Reply Loyalty(Call call)
        {
            lock (State.Lock)
            {
                Account account = RequireSession(call);
                string route = call.Method + " " + call.Segment(1);
                if (route == "GET points" && call.Segments.Length == 2)
                {
                    var points = new JsonArray();
                    foreach (KeyValuePair<string, int> point in account.LoyaltyPoints)
                    {
                        points.Add(new JsonObject { ["pointType"] = point.Key, ["sum"] = point.Value });
                    }

                    return Reply.Ok(new JsonObject { ["accountId"] = account.Id, ["namespace"] = call.Game, ["points"] = points });
                }

                if (route == "GET points" && call.Segments.Length == 3)
                {
                    string pointType = call.Segment(2);
                    account.LoyaltyPoints.TryGetValue(pointType, out int sum);
                    return Reply.Ok(new JsonObject { ["accountId"] = account.Id, ["namespace"] = call.Game, ["pointType"] = pointType, ["sum"] = sum });
                }

                if (route == "GET status" && call.Segments.Length == 2)
                {
                    return LoyaltyStatus(account, call.Query["event"], call.Query["type"]);
                }

                if (route == "POST events" && call.Segments.Length == 2)
                {
                    return LoyaltyEvent(account, call.Json());
                }

                return NoRoute(call);
            }
        }

        private static bool IsRunning(LoyaltyCampaign campaign, DateTime now)
        {
            return (campaign.Start == null || campaign.Start <= now) && (campaign.End == null || now <= campaign.End);
        }

        private Reply LoyaltyEvent(Account account, JsonNode body)
        {
            string eventName = body?["event"]?.GetValue<string>();
            string type = body?["type"]?.GetValue<string>();
            if (string.IsNullOrEmpty(eventName) || string.IsNullOrEmpty(type))
            {
                return Reply.MissingParameter("An event and a type are required");
            }

            DateTime now = DateTime.UtcNow;
            bool matchedInactive = false;
            bool matched = false;
            foreach (LoyaltyCampaign campaign in State.LoyaltyCampaigns)
            {
                foreach (LoyaltyRule rule in campaign.Rules)
                {
                    if (rule.Event != eventName || rule.Type != type)
                    {
                        continue;
                    }

                    if (!IsRunning(campaign, now))
                    {
                        matchedInactive = true;
                        continue;
                    }

                    matched = true;
                    account.LoyaltyPoints.TryGetValue(rule.PointType, out int sum);
                    account.LoyaltyPoints[rule.PointType] = sum + rule.Points;
                }
            }

            if (matched)
            {
                return Reply.Ok();
            }

            return matchedInactive
                ? Reply.Error(403, "forbidden", "inactive-campaign", "The campaign for " + eventName + " is not running")
                : Reply.Error(404, "not-found", "no-resource", "No loyalty rule for " + eventName + "/" + type);
        }

        private Reply LoyaltyStatus(Account account, string eventName, string type)
        {
            DateTime now = DateTime.UtcNow;
            var campaigns = new JsonArray();
            foreach (LoyaltyCampaign campaign in State.LoyaltyCampaigns)
            {
                if (!IsRunning(campaign, now))
                {
                    continue;
                }

                var rules = new JsonArray();
                foreach (LoyaltyRule rule in campaign.Rules)
                {
                    if ((eventName == null || rule.Event == eventName) && (type == null || rule.Type == type))
                    {
                        rules.Add(new JsonObject
                        {
                            ["id"] = rule.Id,
                            ["event"] = rule.Event,
                            ["type"] = rule.Type,
                            ["metadata"] = rule.Metadata,
                            ["description"] = rule.Description,
                            ["rewards"] = new JsonArray(new JsonObject { ["id"] = rule.Id, ["type"] = "Point", ["received"] = rule.Points })
                        });
                    }
                }

                campaigns.Add(new JsonObject
                {
                    ["id"] = campaign.Id,
                    ["name"] = campaign.Name,
                    ["startDate"] = campaign.Start.HasValue ? Time(campaign.Start.Value) : null,
                    ["endDate"] = campaign.End.HasValue ? Time(campaign.End.Value) : null,
                    ["description"] = campaign.Description,
                    ["rules"] = rules
                });
            }

            var reached = new Dictionary<string, JsonArray>();
            foreach (LoyaltyThreshold threshold in State.LoyaltyThresholds)
            {
                if (account.LoyaltyPoints.TryGetValue(threshold.PointType, out int sum) && sum >= threshold.Limit)
                {
                    if (!reached.TryGetValue(threshold.PointType, out JsonArray list))
                    {
                        list = new JsonArray();
                        reached[threshold.PointType] = list;
                    }

                    list.Add(new JsonObject { ["id"] = threshold.Id, ["limit"] = threshold.Limit, ["rewards"] = new JsonArray() });
                }
            }

            var thresholdsReached = new JsonArray();
            foreach (KeyValuePair<string, JsonArray> entry in reached)
            {
                thresholdsReached.Add(new JsonObject { ["pointType"] = entry.Key, ["thresholds"] = entry.Value });
            }

            return Reply.Ok(new JsonObject { ["campaigns"] = campaigns, ["userThresholdsReached"] = thresholdsReached });
        }

        /// <summary>
        /// items: the player's items grouped by game namespace.
        /// </summary>
        private Reply Inventory(Call call)
        {
            if (call.Method != "GET" || call.Route != "items")
            {
                return NoRoute(call);
            }

            lock (State.Lock)
            {
                Account account = RequireSession(call);
                var items = new JsonObject();
                foreach (InventoryGrant grant in State.InventoryGrants)
                {
                    if (!string.Equals(grant.Email, account.Email, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    string ns = grant.Namespace ?? "";
                    if (!(items[ns] is JsonObject group))
                    {
                        group = new JsonObject();
                        items[ns] = group;
                    }

                    group[grant.ItemId] = grant.Value;
                }

                return Reply.Ok(new JsonObject { ["items"] = items });
            }
        }
    }
}
