// Part of the stand-in server (see StubServer.cs): the library's own storage service, at the
// api_host that the account service hands out with the storage token.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace CloudStub
{
    /// <summary>
    /// Lists, searches, reads and creates folders and files, and takes and gives the content of a
    /// file at the download address in its urls. A file's content is put with the header that its
    /// urls list.
    /// </summary>
    public class StorageService
    {
        public const string RootId = @"\";
        private const string UploadKeyHeader = "X-Upload-Key";
        private static readonly Regex termRegex = new Regex("^(\\w+)=\"(.*)\"$");

        private readonly AccountService accounts;
        private readonly Dictionary<Account, Drive> drives = new Dictionary<Account, Drive>();
        private readonly Dictionary<string, string> uploadKeys = new Dictionary<string, string>();

        public StorageService(AccountService accounts)
        {
            this.accounts = accounts;
            accounts.UsedSpace = account => DriveOf(account).UsedSpace;
        }

        public Drive DriveOf(Account account)
        {
            Drive drive;
            if (!drives.TryGetValue(account, out drive))
            {
                drive = drives[account] = new Drive(RootId);
            }
            return drive;
        }

        public void Handle(Exchange exchange)
        {
            Account account;
            var authorization = exchange.Header("Authorization") ?? string.Empty;
            if (!accounts.StorageTokens.TryGetValue(authorization.Replace("Bearer ", string.Empty), out account))
            {
                StubServer.Error(exchange, 401, "401", "Invalid or missing storage token");
                return;
            }
            var drive = DriveOf(account);
            var query = exchange.Query;
            if (exchange.Path.StartsWith("/content/"))
            {
                Content(exchange, drive.Find(exchange.Path.Substring("/content/".Length)));
                return;
            }
            switch (exchange.Path)
            {
                case "/files/list":
                    var folder = drive.Find(query["parentid"]);
                    if (folder == null || !folder.IsDir)
                    {
                        StubServer.Error(exchange, 404, "404", "No such folder");
                        return;
                    }
                    Page(exchange, drive.Children(folder).Where(node => query["filter"] == null || Matches(node, query["filter"])));
                    return;
                case "/files/search":
                    Page(exchange, drive.All.Where(node => Matches(node, query["searchcrit"] ?? string.Empty)).OrderBy(node => node.Name, StringComparer.OrdinalIgnoreCase));
                    return;
                case "/files/get":
                    var item = drive.Find(query["fileid"]);
                    if (item == null)
                    {
                        StubServer.Error(exchange, 404, "404", "No such file");
                        return;
                    }
                    exchange.Reply(200, new JObject { ["message"] = "OK", ["data"] = ToJson(item) });
                    return;
                case "/files/create":
                    Create(exchange, drive, exchange.Json);
                    return;
            }
            StubServer.Error(exchange, 404, "404", "Not found");
        }

        private void Page(Exchange exchange, IEnumerable<Node> found)
        {
            var query = exchange.Query;
            if (query["sortcrit"] != null && query["sortcrit"] != "name")
            {
                StubServer.Error(exchange, 400, "400", "Unknown sort");
                return;
            }
            var all = found.Where(node => query["showhidden"] == "1" || !node.Name.StartsWith(".")).ToList();
            int offset = int.Parse(query["offset"] ?? "0", CultureInfo.InvariantCulture);
            var page = all.Skip(offset).Take(int.Parse(query["num"] ?? "100", CultureInfo.InvariantCulture)).ToList();
            exchange.Reply(200, new JObject
            {
                ["message"] = "OK",
                ["data"] = new JArray(page.Select(ToJson)),
                ["details"] = new JObject { ["offset"] = offset, ["count"] = page.Count, ["total"] = all.Count }
            });
        }

        /// <summary>
        /// A criterion is terms name="value" joined by " and ", and such groups joined by " or ".
        /// </summary>
        private static bool Matches(Node node, string criterion)
        {
            return criterion.Split(new[] { " or " }, StringSplitOptions.None).Any(group =>
                group.Split(new[] { " and " }, StringSplitOptions.None).All(term =>
                {
                    var match = termRegex.Match(term.Trim());
                    if (!match.Success)
                    {
                        return false;
                    }
                    var value = match.Groups[2].Value;
                    switch (match.Groups[1].Value)
                    {
                        case "parentid":
                            return node.ParentId == value;
                        case "name":
                            return node.Name == value;
                        case "mediatype":
                            return node.MimeType.StartsWith(value + "/");
                        default:
                            return false;
                    }
                }));
        }

        private void Create(Exchange exchange, Drive drive, JObject body)
        {
            var parent = drive.Find((string)body["parentid"]);
            var name = (string)body["name"];
            if (parent == null || !parent.IsDir || string.IsNullOrEmpty(name))
            {
                StubServer.Error(exchange, 404, "404", "No such folder");
                return;
            }
            bool isDir = (bool?)body["isdir"] ?? false;
            var node = drive.Children(parent).FirstOrDefault(child => child.Name == name && child.IsDir == isDir) ?? drive.Add(parent, name, isDir);
            if (body["ctime"] != null)
            {
                node.Created = DateTimeOffset.Parse((string)body["ctime"], CultureInfo.InvariantCulture);
            }
            if (body["mtime"] != null)
            {
                node.Modified = DateTimeOffset.Parse((string)body["mtime"], CultureInfo.InvariantCulture);
            }
            if (!isDir && !uploadKeys.ContainsKey(node.Id))
            {
                uploadKeys[node.Id] = Guid.NewGuid().ToString("N");
            }
            exchange.Reply(200, new JObject { ["message"] = "OK", ["data"] = ToJson(node) });
        }

        private void Content(Exchange exchange, Node node)
        {
            if (node == null || node.IsDir)
            {
                StubServer.Error(exchange, 404, "404", "No such file");
            }
            else if (exchange.Method == "GET")
            {
                exchange.Send(200, node.Content, "application/octet-stream");
            }
            else if (exchange.Method == "PUT" && exchange.Header(UploadKeyHeader) == uploadKeys[node.Id])
            {
                node.Content = exchange.Body;
                node.Modified = DateTimeOffset.UtcNow;
                exchange.Reply(200, new JObject { ["message"] = "OK", ["data"] = ToJson(node) });
            }
            else
            {
                StubServer.Error(exchange, 403, "403", "Missing or wrong upload key");
            }
        }

        private JObject ToJson(Node node)
        {
            var item = new JObject
            {
                ["fileid"] = node.Id,
                ["parentid"] = node.ParentId,
                ["name"] = node.Name,
                ["isdir"] = node.IsDir,
                ["mimetype"] = node.MimeType,
                ["size"] = node.Content.Length,
                ["ctime"] = node.Created.ToString("o", CultureInfo.InvariantCulture),
                ["mtime"] = node.Modified.ToString("o", CultureInfo.InvariantCulture),
                ["metadata"] = new JObject { ["title"] = node.Name }
            };
            if (!node.IsDir)
            {
                var address = "https://" + AccountService.StorageHost + "/content/" + node.Id;
                item["urls"] = new JObject
                {
                    ["file"] = address,
                    ["download"] = address,
                    ["headers"] = new JArray(UploadKeyHeader + ": " + uploadKeys[node.Id])
                };
            }
            return item;
        }
    }
}
