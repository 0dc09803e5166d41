/*
 * Builds a GET against the files endpoint that searches with a query string, always excluding
 * trashed items, or else follows a next-page link. The search shares ListChildrenResponse with the
 * children listing because both replies decode into a FileList.
 */
using System;

namespace BackItUp.Network.Requesting.GoogleDrive
{
    internal class SearchItemsRequest : GoogleDriveRequest
    {
        private const string ApiUri = "files";
        private const string corpusParameter = "corpus";
        private const string maxResultsParameter = "maxResults";
        private const string pageTokenParameter = "pageToken";
        private const string qParameter = "q";
        private const string trashedParameter = "trashed";

        public SearchItemsRequest(GoogleDriveStatus googleDriveStatus, string searchcrit, int maxResult = -1, RequestPriority priority = RequestPriority.Normal) 
                : base(googleDriveStatus, priority, "get")
        {
            // A null searchcrit throws here. The trimmed criteria is always joined with "and
            // trashed = false", so " title contains 'x' " becomes "title contains 'x' and trashed
            // = false".
            Q = searchcrit.Trim();

            Q += " and trashed = false";

            // The default -1 leaves MaxResults null, so no maxResults parameter is added.
            if(maxResult != -1)
            {
                MaxResults = maxResult;
            }

            this.Uri = FormatDriveServerUri() + ApiUri;
            // The query is built once, at construction, so properties changed afterwards do not
            // alter Uri.
            AppendQuery();
        }

        public SearchItemsRequest(GoogleDriveStatus googleDriveStatus, string nextPageUri, string token, RequestPriority priority = RequestPriority.Normal) : base(googleDriveStatus, priority, "get")
        {
            // The link is used unchanged; token is ignored, and no query parameters are appended.
            Uri = nextPageUri;
        }

        public CorpusEnum? Corpus
        {
            get;
            set;
        }

        public int? MaxResults
        {
            get;
            set;
        }

        public string PageToken
        {
            get;
            set;
        }

        public string Q
        {
            get;
            set;
        }

        /// <summary>
        /// Adds each set value as a query parameter in a fixed order (corpus, maxResults,
        /// pageToken, q) and skips null or empty ones.
        /// </summary>
        private void AppendQuery()
        {
            if (Corpus.HasValue)
            {
                // ToString on the nullable enum yields its member name, DEFAULT or DOMAIN.
                Uri = AppendQueryParameter(Uri, corpusParameter, Corpus.ToString());
            }
            if (MaxResults.HasValue)
            {
                Uri = AppendQueryParameter(Uri, maxResultsParameter, MaxResults.Value.ToString());
            }
            if(!string.IsNullOrEmpty(PageToken))
            {
                Uri = AppendQueryParameter(Uri, pageTokenParameter, PageToken);
            }
            if (!string.IsNullOrEmpty(Q))
            {
                Uri = AppendQueryParameter(Uri, qParameter, Q);
            }
        }
    
        internal override void CreateResponse()
        {
            Response = new ListChildrenResponse();
        }

        /// <summary>
        /// Member names are sent verbatim as the corpus value, so renaming a member changes the
        /// query.
        /// </summary>
        public enum CorpusEnum
        {
            DEFAULT,
            DOMAIN
        }
    }
}
