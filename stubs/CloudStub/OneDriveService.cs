// Part of the stand-in server (see StubServer.cs): OneDrive through Microsoft Graph at
// graph.microsoft.com, with its token endpoint at login.microsoftonline.com, as far as the library
// calls them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace CloudStub
{
    /// <summary>
    /// Token, me, me/drive, the root, items, children (top and @odata.nextLink), folder creation,
    /// the one-request upload, upload sessions and download addresses. Session and download
    /// addresses carry their own key and need no bearer token.
    /// </summary>
    public class OneDriveService : DriveStandIn
    {
        public const string Host = "graph.microsoft.com";
        public const string LoginHost = "login.microsoftonline.com";
        private const string Api = "https://" + Host + "/v1.0/";
        private static readonly Regex childRegex = new Regex(@"^me/drive/items/([^/]+)/children\('(.*)'\)/(content|createUploadSession)$");

        private readonly Dictionary<string, UploadSession> sessions = new Dictionary<string, UploadSession>();
        private readonly Dictionary<string, Tuple<Drive, Node>> downloads = new Dictionary<string, Tuple<Drive, Node>>();

        public OneDriveService(StubServer server)
            : base(server)
        {
        }

        public class UploadSession
        {
            public Drive Drive;
            public Node Parent;
            public string Name;
            public List<byte> Received = new List<byte>();
        }

        /// <summary>
        /// The open upload sessions by their key.
        /// </summary>
        public IDictionary<string, UploadSession> Sessions
        {
            get { return sessions; }
        }

        protected override string NewRootId()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant() + "!101";
        }

        public void Handle(Exchange exchange)
        {
            if (exchange.Host == LoginHost && exchange.Path == "/common/oauth2/v2.0/token")
            {
                Token(exchange);
                return;
            }
            var key = exchange.Path.Substring(exchange.Path.LastIndexOf('/') + 1);
            if (exchange.Path.StartsWith("/upload/") && sessions.ContainsKey(key))
            {
                Session(exchange, key);
                return;
            }
            if (exchange.Path.StartsWith("/download/") && downloads.ContainsKey(key))
            {
                exchange.Send(200, downloads[key].Item2.Content, "application/octet-stream");
                return;
            }
            var account = Bearer(exchange);
            if (account == null)
            {
                Error(exchange, 401, "InvalidAuthenticationToken", "Access token is empty or invalid.");
                return;
            }
            var drive = DriveOf(account);
            var path = exchange.Path.StartsWith("/v1.0/") ? exchange.Path.Substring("/v1.0/".Length) : string.Empty;
            var child = childRegex.Match(path);
            var items = Regex.Match(path, "^me/drive/items/([^/]+)(/children)?$");
            if (path == "me")
            {
                // Microsoft Graph gives a user's id as an opaque identifier and answers with more
                // fields, where this stub puts the email address in the id.
                exchange.Reply(200, new JObject { ["id"] = account.Email, ["displayName"] = account.Firstname + " " + account.Lastname, ["givenName"] = account.Firstname, ["mail"] = account.Email });
            }
            else if (path == "me/drive")
            {
                // The quota's deleted is always 0 and its state always normal here, while Graph
                // reports the real recycle-bin size and moves the state to nearing, critical or
                // exceeded as space runs out; driveType is always personal, where Graph can also
                // answer business or documentLibrary.
                exchange.Reply(200, new JObject
                {
                    ["id"] = drive.Root.Id,
                    ["driveType"] = "personal",
                    ["quota"] = new JObject { ["total"] = AccountService.Capacity, ["remaining"] = AccountService.Capacity - drive.UsedSpace, ["deleted"] = 0, ["state"] = "normal" }
                });
            }
            else if (path == "me/drive/root")
            {
                exchange.Reply(200, ToJson(drive, drive.Root));
            }
            else if (child.Success && exchange.Method == "PUT" && child.Groups[3].Value == "content")
            {
                var parent = Find(drive, child.Groups[1].Value);
                if (Folder(exchange, parent))
                {
                    var node = drive.Children(parent).FirstOrDefault(item => item.Name == child.Groups[2].Value) ?? drive.Add(parent, child.Groups[2].Value, false);
                    node.Content = exchange.Body;
                    exchange.Reply(201, ToJson(drive, node));
                }
            }
            else if (child.Success && exchange.Method == "POST")
            {
                var parent = Find(drive, child.Groups[1].Value);
                if (Folder(exchange, parent))
                {
                    var sessionKey = Guid.NewGuid().ToString("N");
                    sessions[sessionKey] = new UploadSession { Drive = drive, Parent = parent, Name = child.Groups[2].Value.Replace("''", "'") };
                    // Graph upload sessions expire at the expirationDateTime they report, but this
                    // stub keeps a session open until its last byte arrives or it is deleted,
                    // whatever date it sends.
                    exchange.Reply(200, new JObject
                    {
                        ["uploadUrl"] = "https://" + Host + "/upload/" + sessionKey,
                        ["expirationDateTime"] = Date(DateTimeOffset.UtcNow.AddDays(1)),
                        ["nextExpectedRanges"] = new JArray("0-")
                    });
                }
            }
            else if (items.Success && items.Groups[2].Success && exchange.Method == "POST")
            {
                var parent = Find(drive, items.Groups[1].Value);
                var name = (string)exchange.Json["name"];
                if (Folder(exchange, parent))
                {
                    exchange.Reply(201, ToJson(drive, drive.Add(parent, name, true)));
                }
            }
            else if (items.Success && items.Groups[2].Success)
            {
                var parent = Find(drive, items.Groups[1].Value);
                if (Folder(exchange, parent))
                {
                    Page(exchange, drive, parent, path);
                }
            }
            else if (items.Success && Find(drive, items.Groups[1].Value) != null)
            {
                exchange.Reply(200, ToJson(drive, Find(drive, items.Groups[1].Value)));
            }
            else
            {
                Error(exchange, 404, "itemNotFound", "Item not found");
            }
        }

        private static void Error(Exchange exchange, int status, string code, string message)
        {
            exchange.Reply(status, new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = message } });
        }

        private static Node Find(Drive drive, string id)
        {
            return id == "root" ? drive.Root : drive.Find(id);
        }

        private static bool Folder(Exchange exchange, Node node)
        {
            if (node == null || !node.IsDir)
            {
                Error(exchange, 404, "itemNotFound", "Item not found");
                return false;
            }
            return true;
        }

        private void Page(Exchange exchange, Drive drive, Node folder, string path)
        {
            var all = drive.Children(folder).ToList();
            int offset = int.Parse(exchange.Query["skiptoken"] ?? "0", CultureInfo.InvariantCulture);
            int top = int.Parse(exchange.Query["top"] ?? "200", CultureInfo.InvariantCulture);
            var reply = new JObject { ["value"] = new JArray(all.Skip(offset).Take(top).Select(node => ToJson(drive, node))) };
            if (offset + top < all.Count)
            {
                reply["@odata.nextLink"] = Api + path + "?top=" + top + "&skiptoken=" + (offset + top);
            }
            exchange.Reply(200, reply);
        }

        /// <summary>
        /// PUT takes the next range in order; the item is answered when the last byte arrives.
        /// DELETE ends the session.
        /// </summary>
        private void Session(Exchange exchange, string key)
        {
            var session = sessions[key];
            if (exchange.Method == "DELETE")
            {
                sessions.Remove(key);
                exchange.Send(204, new byte[0], "text/plain");
                return;
            }
            var range = Regex.Match(exchange.Header("Content-Range") ?? string.Empty, @"^bytes (\d+)-(\d+)/(\d+)$");
            if (exchange.Method != "PUT" || !range.Success || long.Parse(range.Groups[1].Value) != session.Received.Count
                || long.Parse(range.Groups[2].Value) - long.Parse(range.Groups[1].Value) + 1 != exchange.Body.Length)
            {
                Error(exchange, 416, "invalidRange", "The range is not the one expected");
                return;
            }
            session.Received.AddRange(exchange.Body);
            long total = long.Parse(range.Groups[3].Value);
            if (session.Received.Count < total)
            {
                exchange.Reply(202, new JObject
                {
                    ["expirationDateTime"] = Date(DateTimeOffset.UtcNow.AddDays(1)),
                    ["nextExpectedRanges"] = new JArray(session.Received.Count + "-")
                });
                return;
            }
            sessions.Remove(key);
            var node = session.Drive.Children(session.Parent).FirstOrDefault(item => item.Name == session.Name) ?? session.Drive.Add(session.Parent, session.Name, false);
            node.Content = session.Received.ToArray();
            exchange.Reply(201, ToJson(session.Drive, node));
        }

        private JObject ToJson(Drive drive, Node node)
        {
            // Graph driveItems carry more properties, such as eTag, webUrl and createdBy; only
            // these are given here.
            var item = new JObject
            {
                ["id"] = node.Id,
                ["name"] = node.Name,
                ["size"] = node.Content.Length,
                ["createdDateTime"] = Date(node.Created),
                ["lastModifiedDateTime"] = Date(node.Modified),
            };
            if (node.ParentId != null)
            {
                item["parentReference"] = new JObject { ["id"] = node.ParentId, ["driveId"] = drive.Root.Id };
            }
            if (node == drive.Root)
            {
                item["root"] = new JObject();
            }
            if (node.IsDir)
            {
                item["folder"] = new JObject { ["childCount"] = drive.Children(node).Count() };
            }
            else
            {
                // Graph's download URLs are short-lived, pre-authenticated addresses, but here
                // each file keeps one key, reused in every reply, and the key never expires.
                var key = downloads.FirstOrDefault(pair => pair.Value.Item2 == node).Key ?? Guid.NewGuid().ToString("N");
                downloads[key] = Tuple.Create(drive, node);
                item["file"] = new JObject { ["mimeType"] = node.MimeType };
                item["@microsoft.graph.downloadUrl"] = "https://" + Host + "/download/" + key;
            }
            return item;
        }
    }
}
