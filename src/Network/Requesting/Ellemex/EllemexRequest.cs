/*
 * Base for requests to the backup server: it holds the server address and the Authorization header
 * name that subclasses combine with their own paths, and it defaults to a plain EllemexResponse.
 */
namespace BackItUp.Network.Requesting.Ellemex
{
    internal class EllemexRequest : Request
    {
        public const string AuthorizationKey = @"Authorization";
        public const string EllemexBackupServerUrl = @"https://services.storage-portal.example";
        public EllemexRequest(RequestPriority priority) :
            base(priority)
        {

        }

        internal override void CreateResponse()
        {
            Response = new EllemexResponse();
        }
    }
}
