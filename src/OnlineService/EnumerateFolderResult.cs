/*
 * Pairs a folder id with the files listed under it; both are fixed at construction.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace BackItUp.OnlineService
{
    public class EnumerateFolderResult
    {
        public EnumerateFolderResult(string id, IEnumerable<ICloudFile> children)
        {
            FolderId = id;
            Children = children;
        }
        public string FolderId { get; private set; }
        public IEnumerable<ICloudFile> Children { get; private set; }
    }
}
