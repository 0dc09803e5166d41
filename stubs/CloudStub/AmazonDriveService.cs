// Part of the stand-in server (see StubServer.cs): Amazon Drive's REST API, with tokens and the
// profile at api.amazon.com, metadata at drive.amazonaws.com and content at
// content-na.drive.amazonaws.com, as far as the library calls them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace CloudStub
{
    public class AmazonDriveService : DriveStandIn
    {
        public const string ApiHost = "api.amazon.com";
        public const string MetadataHost = "drive.amazonaws.com";
        public const string ContentHost = "content-na.drive.amazonaws.com";

        public AmazonDriveService(StubServer server)
            : base(server)
        {
        }

        protected override string NewRootId()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 22);
        }

        public void Handle(Exchange exchange)
        {
            if (exchange.Host == ApiHost && exchange.Path == "/auth/o2/token")
            {
                Token(exchange);
                return;
            }
            var account = Bearer(exchange);
            if (account == null)
            {
                Error(exchange, 401, "Token is invalid or expired");
                return;
            }
            var drive = DriveOf(account);
            var path = exchange.Host + exchange.Path;
            var node = Regex.Match(path, "^(?:" + MetadataHost + "/drive/v1|" + ContentHost + "/cdproxy)/nodes/([^/]+)(/children|/content)?$");
            var found = node.Success ? drive.Find(node.Groups[1].Value) : null;
            if (path == ApiHost + "/user/profile")
            {
                exchange.Reply(200, new JObject { ["user_id"] = account.Email, ["name"] = account.Firstname + " " + account.Lastname, ["email"] = account.Email });
            }
            else if (path == MetadataHost + "/drive/v1/account/quota")
            {
                exchange.Reply(200, new JObject { ["quota"] = AccountService.Capacity, ["available"] = AccountService.Capacity - drive.UsedSpace, ["lastCalculated"] = Date(DateTimeOffset.UtcNow) });
            }
            else if (path == MetadataHost + "/drive/v1/nodes" && exchange.Method == "GET" && exchange.Query["filters"] == "isRoot:true")
            {
                exchange.Reply(200, new JObject { ["count"] = 1, ["data"] = new JArray(ToJson(drive, drive.Root)) });
            }
            else if (path == MetadataHost + "/drive/v1/nodes" && exchange.Method == "POST")
            {
                Create(exchange, drive, exchange.Json, true, null);
            }
            else if (path == ContentHost + "/cdproxy/nodes" && exchange.Method == "POST")
            {
                var parts = Multipart(exchange);
                if (parts != null && parts.ContainsKey("metadata") && parts.ContainsKey("content"))
                {
                    Create(exchange, drive, JObject.Parse(Encoding.UTF8.GetString(parts["metadata"])), false, parts["content"]);
                }
            }
            else if (found == null)
            {
                Error(exchange, 404, "Node not found");
            }
            else if (node.Groups[2].Value == "/children" && found.IsDir)
            {
                Children(exchange, drive, found);
            }
            else if (node.Groups[2].Value == "/content" && exchange.Method == "PUT" && !found.IsDir)
            {
                var parts = Multipart(exchange);
                if (parts != null && parts.ContainsKey("content"))
                {
                    found.Content = parts["content"];
                    found.Modified = DateTimeOffset.UtcNow;
                    exchange.Reply(200, ToJson(drive, found));
                }
            }
            else if (node.Groups[2].Value == "/content" && !found.IsDir)
            {
                exchange.Send(200, found.Content, found.MimeType);
            }
            else if (!node.Groups[2].Success)
            {
                exchange.Reply(200, ToJson(drive, found));
            }
            else
            {
                Error(exchange, 400, "Invalid request");
            }
        }

        private static void Error(Exchange exchange, int status, string message)
        {
            exchange.Reply(status, new JObject { ["code"] = status.ToString(CultureInfo.InvariantCulture), ["message"] = message });
        }

        private void Create(Exchange exchange, Drive drive, JObject metadata, bool isDir, byte[] content)
        {
            var name = (string)metadata["name"];
            var parents = metadata["parents"] as JArray;
            // Only the first entry of parents is read, and each node here keeps a single parent,
            // whereas Amazon Drive lets a node have several.
            var parent = parents == null ? null : drive.Find((string)parents[0]);
            if (parent == null || !parent.IsDir || string.IsNullOrEmpty(name) || (string)metadata["kind"] != (isDir ? "FOLDER" : "FILE"))
            {
                Error(exchange, 400, "Invalid node");
            }
            else if (drive.Children(parent).Any(child => child.Name == name))
            {
                Error(exchange, 409, "Node with that name exists");
            }
            else
            {
                var node = drive.Add(parent, name, isDir);
                node.Content = content ?? node.Content;
                exchange.Reply(201, ToJson(drive, node));
            }
        }

        /// <summary>
        /// A page of children from startToken, at most limit, or the ones whose name matches.
        /// </summary>
        private void Children(Exchange exchange, Drive drive, Node folder)
        {
            var all = drive.Children(folder);
            var filters = exchange.Query["filters"];
            // Only a filter that begins with name: is applied, and all text after the prefix is
            // taken as the name; Amazon Drive also accepts several filters joined by AND, which
            // this stub neither splits nor applies.
            if (filters != null && filters.StartsWith("name:"))
            {
                var name = Regex.Replace(filters.Substring("name:".Length), @"\\(.)", "$1");
                all = all.Where(node => node.Name == name);
            }
            var list = all.ToList();
            // Tokens here are plain decimal offsets into the sorted list, unlike Amazon Drive's
            // opaque nextToken; with 5 children and limit 2, pages start at 0, 2 and 4, and only
            // the first two replies carry a nextToken.
            int start = int.Parse(exchange.Query["startToken"] ?? "0", CultureInfo.InvariantCulture);
            int limit = int.Parse(exchange.Query["limit"] ?? "200", CultureInfo.InvariantCulture);
            var reply = new JObject { ["count"] = list.Count, ["data"] = new JArray(list.Skip(start).Take(limit).Select(node => ToJson(drive, node))) };
            if (start + limit < list.Count)
            {
                reply["nextToken"] = (start + limit).ToString(CultureInfo.InvariantCulture);
            }
            exchange.Reply(200, reply);
        }

        /// <summary>
        /// The parts of a multipart/form-data body by name; null, answered, when it is not one.
        /// </summary>
        private static Dictionary<string, byte[]> Multipart(Exchange exchange)
        {
            var boundary = Regex.Match(exchange.Header("Content-Type") ?? string.Empty, "boundary=(.+)$");
            if (!boundary.Success)
            {
                Error(exchange, 400, "Not multipart");
                return null;
            }
            var body = exchange.Body;
            var text = Encoding.GetEncoding("ISO-8859-1").GetString(body);
            var parts = new Dictionary<string, byte[]>();
            var separator = "--" + boundary.Groups[1].Value;
            foreach (var part in text.Split(new[] { separator }, StringSplitOptions.None).Skip(1))
            {
                int headersEnd = part.IndexOf("\r\n\r\n");
                var name = Regex.Match(part, "name=\"([^\"]*)\"");
                if (headersEnd < 0 || !name.Success)
                {
                    continue;
                }
                var data = part.Substring(headersEnd + 4, part.Length - headersEnd - 6);
                parts[name.Groups[1].Value] = Encoding.GetEncoding("ISO-8859-1").GetBytes(data);
            }
            return parts;
        }

        private JObject ToJson(Drive drive, Node node)
        {
            // The status is always AVAILABLE because nothing is ever trashed or deleted here,
            // while Amazon Drive also reports trashed nodes.
            var item = new JObject
            {
                ["id"] = node.Id,
                ["name"] = node == drive.Root ? null : node.Name,
                ["kind"] = node.IsDir ? "FOLDER" : "FILE",
                ["parents"] = node.ParentId == null ? new JArray() : new JArray(node.ParentId),
                ["status"] = "AVAILABLE",
                ["isRoot"] = node == drive.Root,
                ["createdDate"] = Date(node.Created),
                ["modifiedDate"] = Date(node.Modified)
            };
            if (!node.IsDir)
            {
                item["contentProperties"] = new JObject { ["size"] = node.Content.Length, ["contentType"] = node.MimeType };
            }
            return item;
        }
    }
}
