/*
 * Models replies from the storage host. FileItem copies the fields of one JSON item through
 * JSonHelper, so a missing or null field leaves the type's default: null, false, 0 or
 * DateTimeOffset.MinValue. ShareEntity keeps the raw JSON as it is. FileType names the kinds a
 * search can ask for, and SearchTargets is a bit set for combining search targets.
 */
using System;
using BackItUp.Network.Requesting.Help;
using BackItUp.OnlineService;
using Newtonsoft.Json.Linq;

namespace BackItUp.Network.Requesting.EllemexStorage
{
    /// <summary>
    /// A file or folder as the storage host sends it.
    /// </summary>
    internal class FileItem
    {
        public FileItem(JObject jItem)
        {
            FileId = jItem.GetJObjectPropStringValue("fileid");
            ParentId = jItem.GetJObjectPropStringValue("parentid");
            Name = jItem.GetJObjectPropStringValue("name");
            // An absent isdir reads as false, so such an item is taken as a file.
            IsDir = jItem.GetJObjectPropValue<bool>("isdir");
            LinkId = jItem.GetJObjectPropStringValue("linkid");
            MimeType = jItem.GetJObjectPropStringValue("mimetype");
            Size = jItem.GetJObjectPropValue<long>("size");
            // An absent ctime or mtime leaves DateTimeOffset.MinValue.
            CTime = jItem.GetJObjectPropValue<DateTimeOffset>("ctime");
            MTime = jItem.GetJObjectPropValue<DateTimeOffset>("mtime");
            // A metadata value that is not a JSON object comes back null from the helper, so it is
            // treated like an absent one.
            var metadata = jItem.GetJObjectPropValue<JObject>("metadata");
            Metadata = metadata == null ? null : new FileMetadata(metadata);
            var urls = jItem.GetJObjectPropValue<JObject>("urls");
            Urls = urls == null ? null : new FileUrls(urls);
        }

        public string FileId { get; private set; }
        public string ParentId { get; private set; }
        public string Name { get; private set; }
        public bool IsDir { get; private set; }
        public string LinkId { get; private set; }
        public string MimeType { get; private set; }
        public long Size { get; private set; }
        public DateTimeOffset CTime { get; private set; }
        public DateTimeOffset MTime { get; private set; }
        public FileMetadata Metadata { get; private set; }
        public FileUrls Urls { get; private set; }
    }

    /// <summary>
    /// A share as the storage host sends it.
    /// </summary>
    internal class ShareEntity
    {
        public ShareEntity(JObject jShare)
        {
            RawJsonData = jShare;
        }

        public JObject RawJsonData { get; private set; }
    }

    /// <summary>
    /// Item types that a search can ask for with type="N".
    /// </summary>
    internal enum FileType
    {
        /// <summary>
        /// Members take values 0 to 8 in declaration order; for example, Album is 3.
        /// </summary>
        Music,
        AlbumLine,
        VideoLine,
        Album,
        VideoAlbum,
        MusicAlbum,
        MusicArtist,
        MusicGenre,
        Playlist
    }

    /// <summary>
    /// Each member is its own bit, so members combine with "|"; PhotoAlbum | MusicAlbum is 20.
    /// </summary>
    [Flags]
    internal enum SearchTargets
    {
        PhotoTimeLine = 1,
        VideoTimeline = 2,
        PhotoAlbum = 4,
        VideoAlbum = 8,
        MusicAlbum = 16,
        MusicArtist = 32,
        MusicGenre = 64,
        MusicPlaylist = 128,
        Music = 256
    }
}
