// Part of the stand-in server (see StubServer.cs): Google Drive's v2 REST API at www.googleapis.com,
// as far as the library calls it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace CloudStub
{
    /// <summary>
    /// Token, about, files by id, files searched by q (with maxResults and pageToken), folder
    /// creation, the resumable upload and the download address.
    /// </summary>
    public class GoogleDriveService : DriveStandIn
    {
        public const string Host = "www.googleapis.com";
        public const string FolderMime = "application/vnd.google-apps.folder";
        private const string Api = "https://" + Host + "/drive/v2/";
        private const string UploadPath = "/upload/drive/v2/files";

        /// <summary>
        /// One clause of q: 'ID' in parents, title = 'NAME' or trashed = false, each then "and".
        /// </summary>
        private static readonly Regex clauseRegex = new Regex(
            @"\G\s*(?:'(?<parent>(?:[^'\\]|\\.)*)'\s+in\s+parents|title\s*=\s*'(?<title>(?:[^'\\]|\\.)*)'|trashed\s*=\s*(?<trashed>true|false))\s*(?:and\b|$)");

        private readonly Dictionary<string, JObject> uploads = new Dictionary<string, JObject>();

        public GoogleDriveService(StubServer server)
            : base(server)
        {
        }

        protected override string NewRootId()
        {
            return "0A" + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        public void Handle(Exchange exchange)
        {
            if (exchange.Path == "/oauth2/v3/token")
            {
                Token(exchange);
                return;
            }
            var account = Bearer(exchange);
            if (account == null)
            {
                Error(exchange, 401, "Invalid Credentials");
                return;
            }
            var drive = DriveOf(account);
            if (exchange.Path == UploadPath)
            {
                Upload(exchange, drive);
                return;
            }
            var path = exchange.Path.StartsWith("/drive/v2/") ? exchange.Path.Substring("/drive/v2/".Length) : null;
            if (path == "about")
            {
                exchange.Reply(200, new JObject
                {
                    ["kind"] = "drive#about",
                    ["name"] = account.Firstname + " " + account.Lastname,
                    ["rootFolderId"] = drive.Root.Id,
                    ["quotaBytesTotal"] = AccountService.Capacity.ToString(CultureInfo.InvariantCulture),
                    ["quotaBytesUsed"] = drive.UsedSpace.ToString(CultureInfo.InvariantCulture),
                    ["user"] = new JObject { ["displayName"] = account.Firstname + " " + account.Lastname, ["emailAddress"] = account.Email }
                });
            }
            else if (path == "files" && exchange.Method == "GET")
            {
                Search(exchange, drive);
            }
            else if (path == "files" && exchange.Method == "POST")
            {
                var folder = Create(exchange, drive, exchange.Json);
                if (folder != null)
                {
                    exchange.Reply(200, ToJson(drive, folder));
                }
            }
            else if (path != null && path.StartsWith("files/") && exchange.Method == "GET")
            {
                var node = Find(drive, path.Substring("files/".Length));
                if (node == null)
                {
                    Error(exchange, 404, "File not found");
                }
                else if (exchange.Query["alt"] == "media" && !node.IsDir)
                {
                    exchange.Send(200, node.Content, node.MimeType);
                }
                else
                {
                    exchange.Reply(200, ToJson(drive, node));
                }
            }
            else
            {
                Error(exchange, 404, "Not found");
            }
        }

        private static void Error(Exchange exchange, int status, string message)
        {
            // Google Drive's own error body also carries an errors array of reasons, which this
            // stub leaves out.
            exchange.Reply(status, new JObject { ["error"] = new JObject { ["code"] = status, ["message"] = message } });
        }

        private static Node Find(Drive drive, string id)
        {
            return id == "root" ? drive.Root : drive.Find(id);
        }

        private void Search(Exchange exchange, Drive drive)
        {
            var q = exchange.Query["q"] ?? string.Empty;
            var found = drive.All;
            int end = 0;
            // Only the three clause kinds joined by and are understood, and trashed is matched but
            // never applied since nothing is trashed here; Drive's q also takes or, not, contains
            // and other fields, which end the loop early so the check below answers 400.
            for (var match = clauseRegex.Match(q); match.Success && match.Length > 0; match = match.NextMatch())
            {
                end = match.Index + match.Length;
                if (match.Groups["parent"].Success)
                {
                    var parent = Find(drive, Regex.Unescape(match.Groups["parent"].Value));
                    found = found.Where(node => parent != null && node.ParentId == parent.Id);
                }
                else if (match.Groups["title"].Success)
                {
                    var title = Regex.Unescape(match.Groups["title"].Value);
                    found = found.Where(node => node.Name == title);
                }
            }
            if (end != q.Length)
            {
                Error(exchange, 400, "Invalid query");
                return;
            }
            var all = found.OrderBy(node => node.Name, StringComparer.OrdinalIgnoreCase).ToList();
            // The page token is the decimal offset the previous reply handed out, not an opaque
            // token as in Drive; with 250 matches and maxResults 100, tokens 100 and 200 follow
            // and the third page has none.
            int offset = int.Parse(exchange.Query["pageToken"] ?? "0", CultureInfo.InvariantCulture);
            int max = int.Parse(exchange.Query["maxResults"] ?? "100", CultureInfo.InvariantCulture);
            var reply = new JObject { ["kind"] = "drive#fileList", ["items"] = new JArray(all.Skip(offset).Take(max).Select(node => ToJson(drive, node))) };
            if (offset + max < all.Count)
            {
                var next = (offset + max).ToString(CultureInfo.InvariantCulture);
                reply["nextPageToken"] = next;
                reply["nextLink"] = Api + "files?q=" + Uri.EscapeDataString(q) + "&maxResults=" + max + "&pageToken=" + next;
            }
            exchange.Reply(200, reply);
        }

        /// <summary>
        /// Creates a folder, or a file with content, from metadata: title, mimeType, parents.
        /// </summary>
        private Node Create(Exchange exchange, Drive drive, JObject metadata, byte[] content = null)
        {
            var parents = metadata["parents"] as JArray;
            var parent = Find(drive, parents == null ? "root" : (string)parents[0]["id"]);
            // A missing title is answered as a missing parent here, whereas Drive v2 names such a
            // file Untitled; only the first parent is read.
            if (parent == null || !parent.IsDir || string.IsNullOrEmpty((string)metadata["title"]))
            {
                Error(exchange, 404, "Parent not found");
                return null;
            }
            var mime = (string)metadata["mimeType"];
            var node = drive.Add(parent, (string)metadata["title"], mime == FolderMime);
            node.MimeType = mime ?? node.MimeType;
            node.Content = content ?? node.Content;
            if (metadata["modifiedDate"] != null)
            {
                node.Modified = DateTimeOffset.Parse((string)metadata["modifiedDate"], CultureInfo.InvariantCulture);
            }
            return node;
        }

        /// <summary>
        /// POST starts a resumable upload and answers its address in Location; PUT to that address
        /// with the content creates the file.
        /// </summary>
        private void Upload(Exchange exchange, Drive drive)
        {
            JObject metadata;
            if (exchange.Method == "POST" && exchange.Query["uploadType"] == "resumable")
            {
                var id = Guid.NewGuid().ToString("N");
                uploads[id] = exchange.Json;
                exchange.Reply(200, new JObject(), "Location: https://" + Host + UploadPath + "?uploadType=resumable&upload_id=" + id);
            }
            else if (exchange.Method == "PUT" && uploads.TryGetValue(exchange.Query["upload_id"] ?? string.Empty, out metadata))
            {
                // The whole content must come in this one PUT; Drive also takes it in chunks with
                // Content-Range, answering 308 until the last one, which this stub does not do.
                var node = Create(exchange, drive, metadata, exchange.Body);
                if (node != null)
                {
                    uploads.Remove(exchange.Query["upload_id"]);
                    exchange.Reply(200, ToJson(drive, node));
                }
            }
            else
            {
                Error(exchange, 404, "No such upload");
            }
        }

        private static JObject ToJson(Drive drive, Node node)
        {
            var file = new JObject
            {
                ["kind"] = "drive#file",
                ["id"] = node.Id,
                ["title"] = node.Name,
                ["mimeType"] = node.IsDir ? FolderMime : node.MimeType,
                ["createdDate"] = Date(node.Created),
                ["modifiedDate"] = Date(node.Modified),
                ["parents"] = node.ParentId == null ? new JArray()
                    : new JArray(new JObject { ["id"] = node.ParentId, ["isRoot"] = node.ParentId == drive.Root.Id })
            };
            if (!node.IsDir)
            {
                file["fileSize"] = node.Content.Length.ToString(CultureInfo.InvariantCulture);
                file["downloadUrl"] = Api + "files/" + node.Id + "?alt=media";
            }
            return file;
        }
    }
}
