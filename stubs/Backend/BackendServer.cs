// Stand-in for the publisher's backend service: an HTTP server on 127.0.0.1 answering the SDK's requests.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Backend
{
    /// <summary>
    /// Routes are &lt;base&gt;/&lt;service&gt;/&lt;path&gt;, as the SDK's RequestBuilder builds them. Replies
    /// carry "result":"OK"; failures carry the v2 error body
    /// {"result":"Failure","error":{"category","subCategory","detail"}}.
    /// </summary>
    public partial class BackendServer : IDisposable
    {
        public const int DefaultPort = 8642;

        private HttpListener _listener;
        private Task _loop;

        public BackendServer(BackendState state = null)
        {
            State = state ?? new BackendState();
        }

        public BackendState State { get; }

        public int Port { get; private set; }

        public string BaseUrl => "http://127.0.0.1:" + Port;

        /// <summary>
        /// Listens on 127.0.0.1:port; port 0 picks a free port (see Port).
        /// </summary>
        public void Start(int port)
        {
            if (_listener != null)
            {
                throw new InvalidOperationException("The backend is already running");
            }

            State.AddSeedAccounts();
            Port = port == 0 ? FindFreePort() : port;
            _listener = new HttpListener();
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            _loop = Task.Run(Listen);
        }

        public void Stop()
        {
            HttpListener listener = _listener;
            _listener = null;
            if (listener != null)
            {
                listener.Close();
                try
                {
                    _loop?.Wait(TimeSpan.FromSeconds(5));
                }
                catch (AggregateException)
                {
                }
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private static int FindFreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task Listen()
        {
            HttpListener listener = _listener;
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            Reply reply;
            try
            {
                Call call = Call.Read(context.Request, BaseUrl);
                reply = Route(call);
            }
            catch (Fault fault)
            {
                reply = fault.Reply;
            }
            catch (Exception e)
            {
                reply = Reply.Error(500, "internal-error", "undefined", e.Message);
            }

            try
            {
                HttpListenerResponse response = context.Response;
                response.StatusCode = reply.Status;
                foreach (KeyValuePair<string, string> header in reply.Headers)
                {
                    response.Headers[header.Key] = header.Value;
                }

                if (reply.Body != null && reply.Status != 304 && reply.Status != 204)
                {
                    response.ContentType = reply.ContentType;
                    response.ContentLength64 = reply.Body.Length;
                    response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                }

                response.Close();
            }
            catch (Exception)
            {
                // The client went away; nothing to answer.
            }
        }

        private Reply Route(Call call)
        {
            string service = call.Segments.Length > 0 ? call.Segments[0] : "";
            switch (service)
            {
                case "accounts":
                    return Accounts(call);
                case "profile":
                    return Profile(call);
                case "thirdparty":
                    return ThirdParty(call);
                case "cloud":
                    return Cloud(call);
                case "keyvalue":
                    return KeyValue(call);
                case "telemetry":
                    return Telemetry(call);
                case "legal":
                    return Legal(call);
                case "achievements":
                    return Achievements(call);
                case "loyalty":
                    return Loyalty(call);
                case "inventory":
                    return Inventory(call);
                case "mods":
                    return Mods(call);
                case "platypatch":
                    return Platypatch(call);
                case "uploads":
                    return PresignedUpload(call);
                default:
                    return NoRoute(call);
            }
        }

        private static Reply NoRoute(Call call)
        {
            return Reply.Error(404, "not-found", "no-resource", "No route " + call.Method + " " + call.Path);
        }

        /// <summary>
        /// The account of the session named in the Authorization header
        /// ({"session":{"token":...}}); throws a not-authorized fault otherwise. Call under the
        /// state lock.
        /// </summary>
        private Account RequireSession(Call call)
        {
            JsonNode auth = call.AuthJson();
            string token = auth?["session"]?["token"]?.GetValue<string>();
            if (string.IsNullOrEmpty(token) || !State.Sessions.TryGetValue(token, out Session session))
            {
                throw new Fault(Reply.Error(401, "not-authorized", "invalid-authentication", "No valid session"));
            }

            if (session.Expires < DateTime.UtcNow)
            {
                State.Sessions.Remove(token);
                throw new Fault(Reply.Error(401, "not-authorized", "expired-session-token", "The session has expired"));
            }

            return State.Accounts[session.AccountId];
        }

        private static string NewToken()
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
        }

        internal static string Sha256Hex(string text)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }

        internal static string ETagOf(byte[] content)
        {
            return "\"" + Convert.ToHexString(SHA256.HashData(content)).Substring(0, 32).ToLowerInvariant() + "\"";
        }

        internal static string Time(DateTime time)
        {
            return time.ToUniversalTime().ToString("o", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A request as the routes see it: method, unescaped path segments, query, headers, body.
        /// </summary>
        internal class Call
        {
            public string Method;
            public string Path;
            public string[] Segments;
            public NameValueCollection Query;
            public NameValueCollection Headers;
            public byte[] Body;
            public string BaseUrl;

            /// <summary>
            /// The game's namespace, from the SDK's X-PRILALIO-Game-Name header.
            /// </summary>
            public string Game => Headers["X-PRILALIO-Game-Name"] ?? "";

            public static Call Read(HttpListenerRequest request, string baseUrl)
            {
                var body = new MemoryStream();
                if (request.HasEntityBody)
                {
                    request.InputStream.CopyTo(body);
                }

                string path = request.Url.AbsolutePath.Trim('/');
                string[] segments = path.Length == 0 ? new string[0] : path.Split('/');
                for (int i = 0; i < segments.Length; i++)
                {
                    segments[i] = Uri.UnescapeDataString(segments[i]);
                }

                return new Call
                {
                    Method = request.HttpMethod,
                    Path = path,
                    Segments = segments,
                    Query = request.QueryString,
                    Headers = request.Headers,
                    Body = body.ToArray(),
                    BaseUrl = baseUrl
                };
            }

            public string Segment(int index)
            {
                return index < Segments.Length ? Segments[index] : null;
            }

            /// <summary>
            /// The route under the service prefix, e.g. "files/upload".
            /// </summary>
            public string Route => string.Join("/", Segments, 1, Math.Max(0, Segments.Length - 1));

            public JsonNode Json()
            {
                try
                {
                    return Body.Length == 0 ? null : JsonNode.Parse(Body);
                }
                catch (JsonException e)
                {
                    throw new Fault(Reply.Error(400, "invalid-input", "invalid-format", "Body is not JSON: " + e.Message));
                }
            }

            /// <summary>
            /// The Authorization header read as JSON, or null when it is absent or not JSON.
            /// </summary>
            public JsonNode AuthJson()
            {
                string value = Headers["Authorization"];
                if (string.IsNullOrEmpty(value))
                {
                    return null;
                }

                try
                {
                    return JsonNode.Parse(value);
                }
                catch (JsonException)
                {
                    return null;
                }
            }
        }

        internal class Reply
        {
            public int Status = 200;
            public byte[] Body;
            public string ContentType = "application/json";
            public Dictionary<string, string> Headers = new Dictionary<string, string>();

            public static Reply Ok(JsonObject body = null)
            {
                body = body ?? new JsonObject();
                body["result"] = "OK";
                return Json(200, body);
            }

            public static Reply Json(int status, JsonNode body)
            {
                return new Reply { Status = status, Body = Encoding.UTF8.GetBytes(body.ToJsonString()) };
            }

            public static Reply Error(int status, string category, string subCategory, string detail)
            {
                var body = new JsonObject
                {
                    ["result"] = "Failure",
                    ["error"] = new JsonObject
                    {
                        ["category"] = category,
                        ["subCategory"] = subCategory,
                        ["detail"] = detail
                    }
                };
                return Json(status, body);
            }

            public static Reply MissingParameter(string detail)
            {
                return Error(400, "invalid-input", "missing-parameter", detail);
            }
        }

        /// <summary>
        /// Ends a request early with the given reply.
        /// </summary>
        internal class Fault : Exception
        {
            public Fault(Reply reply) : base("backend fault")
            {
                Reply = reply;
            }

            public Reply Reply { get; }
        }
    }
}
