/*
 * Json.NET shapes of Amazon Drive replies. AmazonDriveResponse.Read turns a reply object into one
 * of them through the JsonProperty names. A NodeList page links to the next page through
 * NextToken, which ListNodesRequest.CreateChildrenRequest takes back as startToken. Properties
 * that a reply leaves out keep their default values.
 */
using System;
using Newtonsoft.Json;

namespace BackItUp.Network.Requesting.CloudDrive
{
    /// <summary>
    /// A file or folder of Amazon Drive.
    /// </summary>
    public class AmazonNode
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// FILE or FOLDER.
        /// </summary>
        [JsonProperty("kind")]
        public string Kind { get; set; }

        /// <summary>
        /// The ids of the folders that hold this node; a folder created through NodeRequest gets
        /// one.
        /// </summary>
        [JsonProperty("parents")]
        public string[] Parents { get; set; }

        /// <summary>
        /// Null when a reply has no contentProperties object.
        /// </summary>
        [JsonProperty("contentProperties")]
        public ContentPropertiesData ContentProperties { get; set; }

        /// <summary>
        /// HttpConnection keeps dates as text, so this conversion from text happens when the node
        /// is read from the reply object.
        /// </summary>
        [JsonProperty("createdDate")]
        public DateTimeOffset CreatedDate { get; set; }

        [JsonProperty("modifiedDate")]
        public DateTimeOffset ModifiedDate { get; set; }

        public class ContentPropertiesData
        {
            [JsonProperty("size")]
            public long Size { get; set; }

            [JsonProperty("contentType")]
            public string ContentType { get; set; }
        }
    }

    /// <summary>
    /// One page of nodes; NextToken is null on the last page.
    /// </summary>
    public class NodeList
    {
        [JsonProperty("data")]
        public AmazonNode[] Data { get; set; }

        /// <summary>
        /// Passed back as startToken to read the following page.
        /// </summary>
        [JsonProperty("nextToken")]
        public string NextToken { get; set; }
    }

    public class AmazonProfile
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }
    }

    public class AmazonQuota
    {
        /// <summary>
        /// Quota and Available are both read as whole numbers, as the service sends them.
        /// </summary>
        [JsonProperty("quota")]
        public long Quota { get; set; }

        [JsonProperty("available")]
        public long Available { get; set; }
    }
}
