/*
 * After base decoding, a successful JSON reply is deserialized whole into About. On failure About
 * stays null and the base Error describes the problem.
 */
using System;
using BackItUp.NLogger;
using BackItUp.Network.Http;
using Newtonsoft.Json.Linq;

namespace BackItUp.Network.Requesting.GoogleDrive
{
    class AboutResponse : GoogleDriveResponse
    {
        public About About { get; private set; }

        public AboutResponse() : base() { }

        internal override void Decode()
        {
            base.Decode();

            if (IsSucceeded)
            {
                JSonResponse jsonRes = this.HttpResponse as JSonResponse;
                if (jsonRes != null && jsonRes.Object != null)
                {
                    this.About = jsonRes.Object.ToObject<About>();
                }
            }
        }
    }
}
