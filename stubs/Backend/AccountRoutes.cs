// Stand-in for the publisher backend's account, profile and third-party link services.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Backend
{
    public partial class BackendServer
    {
        private static readonly string[] Universes = { "psn", "psnv2", "xbox", "nintendo", "apple", "google", "stadia" };

        private static readonly string[] DetailKeys =
        {
            "language", "country", "dateOfBirth", "firstName", "lastName", "addressLine1", "addressLine2", "city", "state", "zipCode"
        };

        private Reply Accounts(Call call)
        {
            string route = call.Route;
            lock (State.Lock)
            {
                switch (call.Method + " " + route)
                {
                    case "POST ":
                        return CreateAccount(call);
                    case "POST sessions":
                        return Login(call);
                    case "POST sessions/renew":
                        return Renew(call);
                    case "DELETE sessions":
                        return Logout(call);
                    case "GET details":
                        return GetDetails(call);
                    case "PATCH details":
                        return UpdateDetails(call);
                    case "GET exists":
                        return FindAccountByCredential(call) != null
                            ? Reply.Ok()
                            : Reply.Error(404, "not-found", "no-resource", "No such account");
                    case "POST password-reset":
                        return PasswordReset(call);
                    default:
                        return NoRoute(call);
                }
            }
        }

        private Reply CreateAccount(Call call)
        {
            JsonNode body = call.Json();
            string email = body?["email"]?.GetValue<string>();
            string password = body?["password"]?.GetValue<string>();
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
            {
                return Reply.MissingParameter("An email and a password are required");
            }

            if (State.FindAccountByEmail(email) != null)
            {
                return Reply.Error(409, "duplicate-entry", "account-exists", "An account exists for " + email);
            }

            var account = new Account
            {
                Id = Guid.NewGuid().ToString("N"),
                Email = email,
                PasswordHash = Sha256Hex(password + State.PasswordSalt),
                Created = DateTime.UtcNow,
                Source = body["source"]?.GetValue<string>(),
                Referer = body["referer"]?.GetValue<string>()
            };
            SetDetails(account, body["details"]);
            State.Accounts[account.Id] = account;
            return IssueSession(call, account, "Maximum");
        }

        /// <summary>
        /// Signs in with the credential in the Authorization header: hawk (email and password
        /// hash), a refresh token, or a linked third-party account.
        /// </summary>
        private Reply Login(Call call)
        {
            JsonNode auth = call.AuthJson();
            if (auth?["renewal"] != null)
            {
                return Renew(call);
            }

            if (auth?["hawk"] != null)
            {
                string email = auth["hawk"]["email"]?.GetValue<string>();
                string hash = auth["hawk"]["sha256(password+salt)"]?.GetValue<string>();
                Account account = State.FindAccountByEmail(email);
                if (account == null || hash == null || !string.Equals(account.PasswordHash, hash, StringComparison.OrdinalIgnoreCase))
                {
                    return Reply.Error(401, "not-authorized", "invalid-authentication", "Wrong email or password");
                }

                return IssueSession(call, account, "Maximum");
            }

            (string universe, string userId) = ThirdPartyIdentity(call);
            if (universe == null)
            {
                return Reply.Error(400, "invalid-input", "auth-missing", "No credential in the Authorization header");
            }

            Account linked = FindLinkedAccount(universe, userId);
            if (linked == null)
            {
                return Reply.Error(403, "forbidden", "missing-third-party-connection", "No account is linked to this " + universe + " account");
            }

            return IssueSession(call, linked, "ThirdParty");
        }

        private Reply Renew(Call call)
        {
            string refresh = call.AuthJson()?["renewal"]?["token"]?.GetValue<string>();
            if (string.IsNullOrEmpty(refresh) || !State.RefreshTokens.Remove(refresh, out string accountId))
            {
                return Reply.Error(401, "not-authorized", "expired-refresh-token", "The refresh token is not valid");
            }

            RemoveSessions(s => s.RefreshToken == refresh);
            return IssueSession(call, State.Accounts[accountId], "LimitedWrite");
        }

        private Reply Logout(Call call)
        {
            RequireSession(call);
            string token = call.AuthJson()["session"]["token"].GetValue<string>();
            Session session = State.Sessions[token];
            State.Sessions.Remove(token);
            if (session.RefreshToken != null)
            {
                State.RefreshTokens.Remove(session.RefreshToken);
            }

            return Reply.Ok();
        }

        private Reply GetDetails(Call call)
        {
            Account account = RequireSession(call);
            var details = new JsonObject();
            foreach (KeyValuePair<string, string> detail in account.Details)
            {
                details[detail.Key] = detail.Value;
            }

            return Reply.Ok(new JsonObject
            {
                ["account"] = new JsonObject
                {
                    ["email"] = account.Email,
                    ["isEmailVerified"] = false,
                    ["creationDate"] = Time(account.Created),
                    ["referer"] = account.Referer,
                    ["source"] = account.Source
                },
                ["accountDetails"] = details
            });
        }

        private Reply UpdateDetails(Call call)
        {
            Account account = RequireSession(call);
            SetDetails(account, call.Json());
            return Reply.Ok();
        }

        private Reply PasswordReset(Call call)
        {
            string email = call.Json()?["email"]?.GetValue<string>();
            if (string.IsNullOrEmpty(email))
            {
                return Reply.MissingParameter("An email is required");
            }

            // Answered alike whether or not the account exists, so the call reveals nothing.
            State.PasswordResetRequests.Add(email);
            return Reply.Ok();
        }

        private static void SetDetails(Account account, JsonNode details)
        {
            if (details == null)
            {
                return;
            }

            foreach (string key in DetailKeys)
            {
                string value = details[key]?.GetValue<string>();
                if (value != null)
                {
                    account.Details[key] = value;
                }
            }
        }

        private Reply IssueSession(Call call, Account account, string trustLevel)
        {
            string token = NewToken();
            string refresh = NewToken();
            State.Sessions[token] = new Session
            {
                AccountId = account.Id,
                RefreshToken = refresh,
                Expires = DateTime.UtcNow + State.SessionLifetime,
                TrustLevel = trustLevel
            };
            State.RefreshTokens[refresh] = account.Id;
            return Reply.Ok(new JsonObject
            {
                ["session"] = new JsonObject
                {
                    ["userid"] = account.Id,
                    ["namespace"] = call.Game,
                    ["token"] = token,
                    ["timestamp"] = Time(DateTime.UtcNow),
                    ["trustLevel"] = new JsonObject { ["name"] = trustLevel },
                    ["refresh_token"] = refresh
                }
            });
        }

        private void RemoveSessions(Predicate<Session> match)
        {
            var tokens = new List<string>();
            foreach (KeyValuePair<string, Session> session in State.Sessions)
            {
                if (match(session.Value))
                {
                    tokens.Add(session.Key);
                }
            }

            foreach (string token in tokens)
            {
                State.Sessions.Remove(token);
            }
        }

        private Account FindAccountByCredential(Call call)
        {
            JsonNode auth = call.AuthJson();
            if (auth?["hawk"] != null)
            {
                return State.FindAccountByEmail(auth["hawk"]["email"]?.GetValue<string>());
            }

            (string universe, string userId) = ThirdPartyIdentity(call);
            return universe == null ? null : FindLinkedAccount(universe, userId);
        }

        private Account FindLinkedAccount(string universe, string userId)
        {
            foreach (Account account in State.Accounts.Values)
            {
                if (account.Links.TryGetValue(universe, out string linked) && linked == userId)
                {
                    return account;
                }
            }

            return null;
        }

        /// <summary>
        /// The third-party account named by the Authorization header: {"&lt;universe&gt;":{...token...}}
        /// or, for Xbox, the raw token with a Signature header. The token stands for the user id,
        /// since a stand-in cannot ask the platform.
        /// </summary>
        private static (string, string) ThirdPartyIdentity(Call call)
        {
            JsonNode auth = call.AuthJson();
            if (auth is JsonObject obj)
            {
                foreach (string universe in Universes)
                {
                    if (obj[universe] != null)
                    {
                        string id = FirstString(obj[universe]);
                        return id == null ? (null, null) : (universe == "psnv2" ? "psn" : universe, id);
                    }
                }

                return (null, null);
            }

            string raw = call.Headers["Authorization"];
            if (auth == null && !string.IsNullOrEmpty(raw) && !string.IsNullOrEmpty(call.Headers["Signature"]))
            {
                return ("xbox", raw);
            }

            return (null, null);
        }

        /// <summary>
        /// The first string value in document order (the token of a credential body).
        /// </summary>
        private static string FirstString(JsonNode node)
        {
            switch (node)
            {
                case JsonObject obj:
                    foreach (KeyValuePair<string, JsonNode> member in obj)
                    {
                        string found = FirstString(member.Value);
                        if (found != null)
                        {
                            return found;
                        }
                    }

                    return null;
                case JsonArray array:
                    foreach (JsonNode element in array)
                    {
                        string found = FirstString(element);
                        if (found != null)
                        {
                            return found;
                        }
                    }

                    return null;
                case JsonValue value when value.TryGetValue(out string text) && text.Length > 0:
                    return text;
                default:
                    return null;
            }
        }

        private Reply Profile(Call call)
        {
            string kind = call.Segment(1);
            if (call.Segments.Length != 2 || (kind != "social" && kind != "game"))
            {
                return NoRoute(call);
            }

            lock (State.Lock)
            {
                Account account = RequireSession(call);
                if (call.Method == "POST")
                {
                    JsonNode body = call.Json();
                    string name = body?["username"]?.GetValue<string>();
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        return Reply.MissingParameter("A username is required");
                    }

                    if (kind == "social")
                    {
                        account.SocialName = name;
                    }
                    else
                    {
                        account.GameNames[body["namespace"]?.GetValue<string>() ?? call.Game] = name;
                    }

                    return Reply.Ok();
                }

                if (call.Method != "GET")
                {
                    return NoRoute(call);
                }

                string username = kind == "social" ? account.SocialName : (account.GameNames.TryGetValue(call.Game, out string game) ? game : null);
                if (username == null)
                {
                    return Reply.Error(404, "not-found", "no-profile", "No " + kind + " profile");
                }

                return Reply.Ok(new JsonObject
                {
                    ["guid"] = account.Id,
                    ["franchise"] = kind == "game" ? call.Game : "",
                    ["username"] = username,
                    ["isBanned"] = "false",
                    ["developer"] = "false"
                });
            }
        }

        private Reply ThirdParty(Call call)
        {
            if (call.Segment(1) != "links" || call.Segments.Length > 3)
            {
                return NoRoute(call);
            }

            string universe = call.Segment(2);
            lock (State.Lock)
            {
                if (universe == null && call.Method == "GET")
                {
                    Account owner = call.AuthJson()?["session"] != null ? RequireSession(call) : FindAccountByCredential(call);
                    if (owner == null)
                    {
                        return Reply.Error(403, "forbidden", "missing-third-party-connection", "No account is linked to this credential");
                    }

                    var connections = new JsonArray();
                    foreach (KeyValuePair<string, string> link in owner.Links)
                    {
                        connections.Add(new JsonObject { ["accountId"] = owner.Id, ["userid"] = link.Value, ["universe"] = link.Key });
                    }

                    return Reply.Ok(new JsonObject { ["connections"] = connections });
                }

                if (universe == null || Array.IndexOf(Universes, universe) < 0)
                {
                    return NoRoute(call);
                }

                Account account = RequireSession(call);
                if (call.Method == "POST")
                {
                    // The first string in the body is taken as the third-party user id without
                    // checking it, whereas a real link service validates the credential with the
                    // platform before storing the link.
                    string userId = FirstString(call.Json());
                    if (userId == null)
                    {
                        return Reply.MissingParameter("A third-party credential is required");
                    }

                    Account other = FindLinkedAccount(universe, userId);
                    if (other != null && other != account)
                    {
                        return Reply.Error(403, "forbidden", "duplicate-third-party-connection", "This " + universe + " account is linked to another account");
                    }

                    account.Links[universe] = userId;
                    return Reply.Ok();
                }

                if (call.Method == "DELETE")
                {
                    return account.Links.Remove(universe)
                        ? Reply.Ok()
                        : Reply.Error(403, "forbidden", "missing-third-party-connection", "No " + universe + " link");
                }

                return NoRoute(call);
            }
        }
    }
}
