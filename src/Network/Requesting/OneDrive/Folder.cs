/*
 * Folder facet of a drive item; ChildCount is nullable, so an absent count stays null.
 */
using Newtonsoft.Json;
namespace BackItUp.Network.Requesting.OneDrive
{
    public class Folder
    {
        public Folder()
        { }

        [JsonProperty(PropertyName = "childCount")]
        public long? ChildCount { get; set; }
    }
}
