// Stand-in for the publisher backend's cloud-save file store and key-value store (per account and game).
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Backend
{
    public partial class BackendServer
    {
        /// <summary>
        /// files (list, delete), files/upload and files/download (hand out a one-time transfer
        /// URL), and blob/&lt;id&gt; (the transfer URL itself: PUT the bytes, GET them back; a public
        /// file can be read without a token).
        /// </summary>
        private Reply Cloud(Call call)
        {
            lock (State.Lock)
            {
                switch (call.Method + " " + call.Segment(1) + (call.Segments.Length > 2 ? "/" + call.Segment(2) : ""))
                {
                    case "GET files":
                        return ListFiles(call);
                    case "DELETE files":
                        return DeleteFile(call);
                    case "POST files/upload":
                        return TransferLink(call, true);
                    case "POST files/download":
                        return TransferLink(call, false);
                }

                if (call.Segment(1) == "blob" && call.Segments.Length == 3)
                {
                    if (call.Method == "PUT")
                    {
                        return PutBlob(call);
                    }

                    if (call.Method == "GET")
                    {
                        return GetBlob(call);
                    }
                }

                return NoRoute(call);
            }
        }

        private static Dictionary<string, CloudFile> FilesOf(Account account, string game)
        {
            if (!account.CloudFiles.TryGetValue(game, out Dictionary<string, CloudFile> files))
            {
                files = new Dictionary<string, CloudFile>();
                account.CloudFiles[game] = files;
            }

            return files;
        }

        private Reply ListFiles(Call call)
        {
            Account account = RequireSession(call);
            var list = new JsonArray();
            foreach (CloudFile file in FilesOf(account, call.Game).Values)
            {
                list.Add(new JsonObject
                {
                    ["etag"] = file.ETag,
                    ["private_edit"] = false,
                    ["path"] = file.Path,
                    ["public"] = file.Public,
                    ["user_agent"] = file.UserAgent,
                    ["modified"] = Time(file.Modified),
                    ["id"] = file.Id,
                    ["official"] = false,
                    ["owner"] = file.Owner,
                    ["content_length"] = file.Content.Length,
                    ["game"] = file.Game,
                    ["created"] = Time(file.Created)
                });
            }

            return Reply.Ok(new JsonObject { ["list"] = list });
        }

        private Reply DeleteFile(Call call)
        {
            Account account = RequireSession(call);
            string path = call.Query["path"];
            if (string.IsNullOrEmpty(path))
            {
                return Reply.MissingParameter("A path is required");
            }

            return FilesOf(account, call.Game).Remove(path)
                ? Reply.Ok()
                : Reply.Error(404, "not-found", "no-resource", "No file " + path);
        }

        private Reply TransferLink(Call call, bool upload)
        {
            Account account = RequireSession(call);
            string path = call.Query["path"];
            if (string.IsNullOrEmpty(path))
            {
                return Reply.MissingParameter("A path is required");
            }

            FilesOf(account, call.Game).TryGetValue(path, out CloudFile existing);
            if (!upload && existing == null)
            {
                return Reply.Error(404, "not-found", "no-resource", "No file " + path);
            }

            string token = NewToken();
            string fileId = existing?.Id ?? Guid.NewGuid().ToString("N");
            State.CloudTransfers[token] = new CloudTransfer
            {
                FileId = fileId,
                Upload = upload,
                AccountId = account.Id,
                Game = call.Game,
                Path = path,
                Public = string.Equals(call.Query["public"], "true", StringComparison.OrdinalIgnoreCase)
            };
            return Reply.Ok(new JsonObject { ["uri"] = call.BaseUrl + "/cloud/blob/" + fileId + "?token=" + token });
        }

        private CloudTransfer TakeTransfer(Call call, bool upload)
        {
            string token = call.Query["token"];
            if (token == null || !State.CloudTransfers.TryGetValue(token, out CloudTransfer transfer)
                || transfer.Upload != upload || transfer.FileId != call.Segment(2))
            {
                return null;
            }

            State.CloudTransfers.Remove(token);
            return transfer;
        }

        private Reply PutBlob(Call call)
        {
            CloudTransfer transfer = TakeTransfer(call, true);
            if (transfer == null)
            {
                return Reply.Error(403, "not-authorized", "forbidden-access", "No upload is pending for this address");
            }

            Account account = State.Accounts[transfer.AccountId];
            Dictionary<string, CloudFile> files = FilesOf(account, transfer.Game);
            DateTime now = DateTime.UtcNow;
            if (!files.TryGetValue(transfer.Path, out CloudFile file))
            {
                file = new CloudFile { Id = transfer.FileId, Owner = account.Id, Game = transfer.Game, Path = transfer.Path, Created = now };
                files[transfer.Path] = file;
            }

            file.Content = call.Body;
            file.ETag = ETagOf(call.Body);
            file.Public = transfer.Public;
            file.UserAgent = call.Headers["User-Agent"];
            file.Modified = now;
            Reply reply = Reply.Ok();
            reply.Headers["ETag"] = file.ETag;
            return reply;
        }

        private Reply GetBlob(Call call)
        {
            CloudFile file;
            if (call.Query["token"] != null)
            {
                CloudTransfer transfer = TakeTransfer(call, false);
                if (transfer == null)
                {
                    return Reply.Error(403, "not-authorized", "forbidden-access", "No download is pending for this address");
                }

                if (!FilesOf(State.Accounts[transfer.AccountId], transfer.Game).TryGetValue(transfer.Path, out file))
                {
                    return Reply.Error(404, "not-found", "no-resource", "No file " + transfer.Path);
                }
            }
            else
            {
                file = FindPublicFile(call.Segment(2));
                if (file == null)
                {
                    return Reply.Error(404, "not-found", "no-resource", "No public file " + call.Segment(2));
                }
            }

            var reply = new Reply { ContentType = "application/octet-stream", Body = file.Content };
            reply.Headers["ETag"] = file.ETag;
            if (call.Headers["If-None-Match"] == file.ETag)
            {
                reply.Status = 304;
                reply.Body = null;
            }

            return reply;
        }

        private CloudFile FindPublicFile(string fileId)
        {
            foreach (Account account in State.Accounts.Values)
            {
                foreach (Dictionary<string, CloudFile> files in account.CloudFiles.Values)
                {
                    foreach (CloudFile file in files.Values)
                    {
                        if (file.Id == fileId && file.Public)
                        {
                            return file;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// entries: GET (the "path" keys given, or all), PUT a list of {path, value}, DELETE the
        /// "path" keys given, or all with all=true.
        /// </summary>
        private Reply KeyValue(Call call)
        {
            if (call.Segment(1) != "entries" || call.Segments.Length != 2)
            {
                return NoRoute(call);
            }

            lock (State.Lock)
            {
                Account account = RequireSession(call);
                if (!account.KeyValues.TryGetValue(call.Game, out Dictionary<string, KeyValueEntry> store))
                {
                    store = new Dictionary<string, KeyValueEntry>();
                    account.KeyValues[call.Game] = store;
                }

                string[] keys = call.Query.GetValues("path") ?? new string[0];
                switch (call.Method)
                {
                    case "GET":
                    {
                        var entries = new JsonArray();
                        IEnumerable<string> wanted = keys.Length > 0 ? keys : new List<string>(store.Keys);
                        foreach (string key in wanted)
                        {
                            if (store.TryGetValue(key, out KeyValueEntry entry))
                            {
                                entries.Add(new JsonObject { ["path"] = key, ["value"] = entry.Value, ["timestamp"] = Time(entry.Timestamp) });
                            }
                        }

                        return Reply.Ok(new JsonObject { ["entries"] = entries });
                    }
                    case "PUT":
                    {
                        if (!(call.Json() is JsonArray pairs) || pairs.Count == 0)
                        {
                            return Reply.MissingParameter("A list of {path, value} is required");
                        }

                        var update = new Dictionary<string, string>();
                        foreach (JsonNode pair in pairs)
                        {
                            string path = pair?["path"]?.GetValue<string>();
                            if (string.IsNullOrEmpty(path))
                            {
                                return Reply.MissingParameter("Every entry needs a path");
                            }

                            update[path] = pair["value"]?.GetValue<string>();
                        }

                        foreach (KeyValuePair<string, string> pair in update)
                        {
                            store[pair.Key] = new KeyValueEntry { Value = pair.Value, Timestamp = DateTime.UtcNow };
                        }

                        return Reply.Ok();
                    }
                    case "DELETE":
                        if (call.Query["all"] == "true")
                        {
                            store.Clear();
                            return Reply.Ok();
                        }

                        if (keys.Length == 0)
                        {
                            return Reply.MissingParameter("A path or all=true is required");
                        }

                        foreach (string key in keys)
                        {
                            store.Remove(key);
                        }

                        return Reply.Ok();
                    default:
                        return NoRoute(call);
                }
            }
        }
    }
}
