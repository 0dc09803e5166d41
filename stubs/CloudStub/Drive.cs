// Part of the stand-in server (see StubServer.cs): the folders and files of one account on one
// service, held in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace CloudStub
{
    public class Node
    {
        public string Id { get; set; }
        public string ParentId { get; set; }
        public string Name { get; set; }
        public bool IsDir { get; set; }
        public byte[] Content { get; set; } = new byte[0];
        public DateTimeOffset Created { get; set; }
        public DateTimeOffset Modified { get; set; }
        public string MimeType { get; set; }
    }

    public class Drive
    {
        private readonly Dictionary<string, Node> nodes = new Dictionary<string, Node>();

        public Drive(string rootId)
        {
            Root = new Node { Id = rootId, Name = "", IsDir = true, Created = DateTimeOffset.UtcNow, Modified = DateTimeOffset.UtcNow };
            nodes[rootId] = Root;
        }

        public Node Root { get; private set; }

        public IEnumerable<Node> All
        {
            get { return nodes.Values.Where(node => node != Root); }
        }

        public long UsedSpace
        {
            get { return nodes.Values.Sum(node => (long)node.Content.Length); }
        }

        public Node Find(string id)
        {
            Node node;
            return id != null && nodes.TryGetValue(id, out node) ? node : null;
        }

        public IEnumerable<Node> Children(Node folder)
        {
            return nodes.Values.Where(node => node.ParentId == folder.Id).OrderBy(node => node.Name, StringComparer.OrdinalIgnoreCase);
        }

        public Node Add(Node parent, string name, bool isDir)
        {
            var node = new Node
            {
                Id = Guid.NewGuid().ToString("N"),
                ParentId = parent.Id,
                Name = name,
                IsDir = isDir,
                MimeType = isDir ? "folder" : MimeMapping.GetMimeMapping(name),
                Created = DateTimeOffset.UtcNow,
                Modified = DateTimeOffset.UtcNow
            };
            nodes[node.Id] = node;
            return node;
        }
    }
}
