// Stand-in for the publisher backend's telemetry service: pseudonyms, event whitelist, event intake.
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace Backend
{
    public partial class BackendServer
    {
        /// <summary>
        /// Per server run, so a pseudonym cannot be recomputed from the id alone.
        /// </summary>
        private readonly string _pseudonymKey = System.Convert.ToHexString(RandomNumberGenerator.GetBytes(16));

        private Reply Telemetry(Call call)
        {
            lock (State.Lock)
            {
                switch (call.Method + " " + call.Route)
                {
                    case "POST pseudonymize":
                    {
                        JsonNode body = call.Json();
                        string idType = body?["idType"]?.GetValue<string>();
                        string id = body?["thirdPartyId"]?.GetValue<string>();
                        if (string.IsNullOrEmpty(idType) || string.IsNullOrEmpty(id))
                        {
                            return Reply.MissingParameter("idType and thirdPartyId are required");
                        }

                        return Reply.Ok(new JsonObject { ["pseudonymId"] = Sha256Hex(_pseudonymKey + "|" + idType + "|" + id) });
                    }
                    case "GET whitelist":
                    {
                        var events = new JsonArray();
                        foreach (string name in State.TelemetryWhitelist)
                        {
                            events.Add(name);
                        }

                        return Reply.Ok(new JsonObject { ["events"] = events });
                    }
                    case "POST events":
                        return ReceiveEvents(call);
                    default:
                        return NoRoute(call);
                }
            }
        }

        private Reply ReceiveEvents(Call call)
        {
            JsonNode body = call.Json();
            string userId = body?["user_id"]?.GetValue<string>();
            if (string.IsNullOrEmpty(userId) || !(body["events"] is JsonArray events))
            {
                return Reply.MissingParameter("user_id and events are required");
            }

            int accepted = 0;
            var rejected = new JsonArray();
            foreach (JsonNode e in events)
            {
                string name = e?["event_name"]?.GetValue<string>();
                if (string.IsNullOrEmpty(name))
                {
                    rejected.Add(new JsonObject { ["field"] = "event_name", ["value"] = "missing" });
                    continue;
                }

                if (State.TelemetryWhitelist.Count > 0 && !State.TelemetryWhitelist.Contains("*") && !State.TelemetryWhitelist.Contains(name))
                {
                    rejected.Add(new JsonObject { ["field"] = name, ["value"] = "not whitelisted" });
                    continue;
                }

                State.TelemetryEvents.Add(new TelemetryRecord
                {
                    EventName = name,
                    Payload = e["event_payload"]?.ToJsonString(),
                    SchemaVersion = e["event_schema_version"]?.GetValue<string>(),
                    UserId = userId,
                    UserIdType = body["user_id_type"]?.GetValue<string>(),
                    AccountId = body["paradox_account_id"]?.GetValue<string>(),
                    AppSessionId = body["app_session_id"]?.GetValue<string>(),
                    AppVersion = body["app_version"]?.GetValue<string>(),
                    Ecosystem = body["app_ecosystem"]?.GetValue<string>()
                });
                accepted++;
            }

            return Reply.Ok(new JsonObject { ["accepted"] = accepted, ["rejected"] = rejected });
        }
    }
}
