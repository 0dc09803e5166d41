/*
 * Builds a GET request against the storage host's file search endpoint, turning a raw criteria
 * string, a single FileType or a set of SearchTargets flags into a searchcrit expression. The two
 * typed constructors convert their input with a ConvertSearchCrit overload and chain into the
 * string constructor. That constructor stores the paging, sort and hidden-item options, resolves
 * the host URI and then appends every option as a query string. CreateResponse hands the same
 * criteria, targets, page size and sort order to a SearchItemsResponse, so the result carries the
 * query that produced it.
 */
using BackItUp.Network.Common;
using BackItUp.Network.Http;
using BackItUp.Network.Requesting.Help;
using System;
using System.Text;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Web;
using BackItUp.Network.Requesting.Ellemex;

namespace BackItUp.Network.Requesting.EllemexStorage
{
    class SearchItemsRequest : EllemexStorageRequest
    {
        /// <summary>
        /// Relative path passed to PogoStatus.Instance.FormatHostApiUri in the constructor; the
        /// query string is appended to whatever that returns.
        /// </summary>
        const string ApiUri = "/files/search";

        /// <summary>
        /// Every other constructor ends here. The defaults ask for the first 100 items from offset
        /// 0, sorted by name ascending, with hidden items excluded.
        /// </summary>
        public SearchItemsRequest(string searchcrit, int offset = 0, int maxCount = 100,
            SortBy sortBy = SortBy.Name_Asce, bool isShowHidden = false,
            RequestPriority priority = RequestPriority.Realtime)
            : base(priority, "get")
        {
            SearchCrit = searchcrit;
            Offset = offset;
            MaxCount = maxCount;
            SortBy = sortBy;
            IsShowHidden = isShowHidden;

            // Uri must be assigned before AttachParameters, which appends to it with +=; in the
            // reverse order this assignment would overwrite the query string.
            Uri = PogoStatus.Instance.FormatHostApiUri(ApiUri);
            AttachParameters();
        }

        /// <summary>
        /// Searches by one file type. The criteria string is built before the chained constructor
        /// runs, and SearchTargets stays at its default value for requests made this way.
        /// </summary>
        public SearchItemsRequest(FileType searchType, int offset = 0, int maxCount = 100,
            SortBy sortBy = SortBy.Name_Asce, bool isShowHidden = false,
            RequestPriority priority = RequestPriority.Realtime)
            : this(ConvertSearchCrit(searchType), offset, maxCount, sortBy, isShowHidden, priority)
        { }

        /// <summary>
        /// Searches several kinds of item at once by joining one condition per set flag with "or".
        /// </summary>
        public SearchItemsRequest(SearchTargets searchTargets, int offset = 0, int maxCount = 100,
            SortBy sortBy = SortBy.Name_Asce, bool isShowHidden = false,
            RequestPriority priority = RequestPriority.Realtime)
            : this(ConvertSearchCrit(searchTargets), offset, maxCount, sortBy, isShowHidden, priority)
        {
            // This is assigned only after the chained constructor has built the URI, so it never
            // affects the query string; it is kept only to pass on to the response.
            SearchTargets = searchTargets;
        }

        private static string ConvertSearchCrit(FileType searchType)
        {
            switch (searchType)
            {
                case FileType.Music:
                    // Music is the one type matched by media type rather than by number, giving
                    // mediatype="audio".
                    return string.Format("mediatype=\"{0}\"", audio);

                default:
                    // Every other type is matched by its enum's integer value in quotes.
                    return string.Format("type=\"{0}\"", (int)searchType);
            }
        }

        /// <summary>
        /// Checks the flags in a fixed order: photo timeline, video timeline, photo album, video
        /// album, music album, artist, genre, playlist, then music. For PhotoAlbum | Music the
        /// result is type="N" or mediatype="audio", where N is the integer value of FileType.Album.
        /// </summary>
        private static string ConvertSearchCrit(SearchTargets searchTargets)
        {
            // Stays null until a flag matches. If none of the listed flags is set, the method
            // returns null, which string.Format later writes as an empty searchcrit value.
            string strCrit = null;

            if (searchTargets.HasFlag(SearchTargets.PhotoTimeLine))
            {
                strCrit = string.Format("type=\"{0}\"", (int)FileType.AlbumLine);
            }

            if (searchTargets.HasFlag(SearchTargets.VideoTimeline))
            {
                // The first matching flag starts the expression with no leading " or "; each later
                // flag is appended with it. Every block below repeats this pattern.
                if (strCrit is null)
                {
                    strCrit = string.Format("type=\"{0}\"", (int)FileType.VideoLine);
                }
                else
                {
                    strCrit += string.Format(" or type=\"{0}\"", (int)FileType.VideoLine);
                }
            }

            if (searchTargets.HasFlag(SearchTargets.PhotoAlbum))
            {
                if (strCrit is null)
                {
                    strCrit = string.Format("type=\"{0}\"", (int)FileType.Album);
                }
                else
                {
                    strCrit += string.Format(" or type=\"{0}\"", (int)FileType.Album);
                }
            }

            if (searchTargets.HasFlag(SearchTargets.VideoAlbum))
            {
                if (strCrit is null)
                {
                    strCrit = string.Format("type=\"{0}\"", (int)FileType.VideoAlbum);
                }
                else
                {
                    strCrit += string.Format(" or type=\"{0}\"", (int)FileType.VideoAlbum);
                }
            }


            if (searchTargets.HasFlag(SearchTargets.MusicAlbum))
            {
                if (strCrit is null)
                {
                    strCrit = string.Format("type=\"{0}\"", (int)FileType.MusicAlbum);
                }
                else
                {
                    strCrit += string.Format(" or type=\"{0}\"", (int)FileType.MusicAlbum);
                }
            }

            if (searchTargets.HasFlag(SearchTargets.MusicArtist))
            {
                if (strCrit is null)
                {
                    strCrit = string.Format("type=\"{0}\"", (int)FileType.MusicArtist);
                }
                else
                {
                    strCrit += string.Format(" or type=\"{0}\"", (int)FileType.MusicArtist);
                }
            }

            if (searchTargets.HasFlag(SearchTargets.MusicGenre))
            {
                if (strCrit is null)
                {
                    strCrit = string.Format("type=\"{0}\"", (int)FileType.MusicGenre);
                }
                else
                {
                    strCrit += string.Format(" or type=\"{0}\"", (int)FileType.MusicGenre);
                }
            }

            // The MusicPlaylist flag maps to FileType.Playlist.
            if (searchTargets.HasFlag(SearchTargets.MusicPlaylist))
            {
                if (strCrit is null)
                {
                    strCrit = string.Format("type=\"{0}\"", (int)FileType.Playlist);
                }
                else
                {
                    strCrit += string.Format(" or type=\"{0}\"", (int)FileType.Playlist);
                }
            }

            // Music is checked last and, like the FileType overload, uses mediatype instead of a
            // type number.
            if (searchTargets.HasFlag(SearchTargets.Music))
            {
                if (strCrit is null)
                {
                    strCrit = string.Format("mediatype=\"{0}\"", audio);
                }
                else
                {
                    strCrit += string.Format(" or mediatype=\"{0}\"", audio);

                }
            }

            return strCrit;
        }

        /// <summary>
        /// Appends all five options as one query string. showhidden is sent as 1 or 0, and the sort
        /// order is converted with ListItemRequest.Convert. For example, offset 0, maxCount 100 and
        /// hidden off give "...&amp;offset=0&amp;num=100&amp;showhidden=0&amp;sortcrit=...".
        /// </summary>
        private void AttachParameters()
        {
            Uri += string.Format("?searchcrit={0}&offset={1}&num={2}&showhidden={3}&sortcrit={4}",
                SearchCrit, Offset, MaxCount, IsShowHidden ? 1 : 0, ListItemRequest.Convert(SortBy));
        }

        internal override void CreateResponse()
        {
            // The response gets the criteria, targets, page size and sort order but not the
            // offset; the response reads the offset back from the server's reply.
            Response = new SearchItemsResponse(SearchCrit, SearchTargets, MaxCount, SortBy);
        }

        public int Offset { get; private set; }

        public int MaxCount { get; private set; }

        public SortBy SortBy { get; private set; }

        public string SearchCrit { get; private set; }

        public SearchTargets SearchTargets { get; private set; }

        public bool IsShowHidden { get; private set; }

        /// <summary>
        /// Media type value shared by both ConvertSearchCrit overloads.
        /// </summary>
        const string audio = "audio";
    }
}
