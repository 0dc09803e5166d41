/*
 * Models Google's JSON error payload and extends the Drive base response to capture it. On a
 * failed JSON reply, Decode first reads the body as a GoogleResult, whose error property wraps a
 * GoogleError. If that throws a JsonException, it reads the body as a bare GoogleError instead.
 * Successful replies leave Error null. Each subclass shown calls this Decode before reading its
 * own data.
 */
using System;
using BackItUp.NLogger;
using BackItUp.Network.Requesting.DriveBase;
using BackItUp.Network.Requesting.Help;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using BackItUp.Network.Http;
using System.Collections.Generic;
using BackItUp.Network.Common;


namespace BackItUp.Network.Requesting.GoogleDrive
{
    /// <summary>
    /// Carries both string-style fields (error, error_description) and object-style fields (code,
    /// errors, message), so one type can take either shape of reply.
    /// </summary>
    public class GoogleError
    {
        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("error_description")]
        public string Description { get; set; }

        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("errors")]
        public IList<SingleError> Errors { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// One entry of the errors list, with the domain, reason and location of a single problem.
        /// </summary>
        public class SingleError
        {
            [JsonProperty("domain")]
            public string Domain { get; set; }

            [JsonProperty("location")]
            public string Location { get; set; }

            [JsonProperty("locationType")]
            public string LocationType { get; set; }

            [JsonProperty("message")]
            public string Message { get; set; }

            [JsonProperty("reason")]
            public string Reason { get; set; }
        }
    }

    class GoogleDriveResponse : DriveBaseResponse
    {
        public GoogleDriveResponse():base(null) { }

        public GoogleError Error { get; private set; }

        internal override void Decode()
        {
            base.Decode();

            if (!IsSucceeded)
            {
                JSonResponse jsonRes = this.HttpResponse as JSonResponse;
                if (jsonRes !=null && jsonRes.Object != null)
                {
                    try
                    {
                        // When error is a plain string, mapping it into a GoogleError throws a
                        // JsonException. The catch then reads error and error_description from the
                        // top level instead.
                        GoogleResult result = jsonRes.Object.ToObject<GoogleResult>();

                        Error = result.Error;
                    }
                    catch (JsonException)
                    {
                        Error = jsonRes.Object.ToObject<GoogleError>();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Wrapper for replies whose error sits under a top-level error object.
    /// </summary>
    class GoogleResult
    {
        [JsonProperty("error")]
        public GoogleError Error { get; set; }
    }
}
