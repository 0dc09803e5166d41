using BackItUp.Network.Requesting;
using System;

namespace BackItUp.OnlineService
{
    /// <summary>
    /// EllemexStorage uses one shared instance on the shared queue. The other providers get a new
    /// service with its own request queue on each CreateCloudService call.
    /// </summary>
    public class CloudServiceFactory
    {
        static private ICloudService EllemexCloudService;
        /// <summary>
        /// Runs once, before the first use of the class. An exception here surfaces as
        /// TypeInitializationException on every later access.
        /// </summary>
        static CloudServiceFactory()
        {
            EllemexCloudService = new EllemexStorageService(RequestQueueFactory.EllemexInstance, CloudStorageProvider.EllemexStorage);// Default provider is Ellemex Storage
        }

        /// <summary>
        /// Only EllemexStorage yields a service. GoogleDrive and AmazonDrive return null, and
        /// OneDrive or any other value throws.
        /// </summary>
        public static ICloudService GetCloudService(CloudStorageProvider provider = CloudStorageProvider.EllemexStorage)
        {
            ICloudService cloudService = null;
            switch (provider)
            {
                case CloudStorageProvider.EllemexStorage:
                    cloudService = EllemexCloudService;
                    break;
                case CloudStorageProvider.GoogleDrive:
                case CloudStorageProvider.AmazonDrive:
                    break;
                default:
                    throw new ArgumentException("Unknown provider");
            }
            return cloudService;
        }

        /// <summary>
        /// EllemexStorage is not accepted here and throws; GetCloudService returns that one.
        /// </summary>
        public static ICloudService CreateCloudService(string rootPath, CloudStorageProvider provider = CloudStorageProvider.EllemexStorage)
        {
            ICloudService cloudService = null;
            switch (provider)
            {
                case CloudStorageProvider.GoogleDrive:
                    cloudService = new EllemexStorageService(RequestQueueFactory.CreateRequestQueue(), CloudStorageProvider.GoogleDrive, rootPath);
                    break;
                case CloudStorageProvider.AmazonDrive:
                    cloudService = new EllemexStorageService(RequestQueueFactory.CreateRequestQueue(), CloudStorageProvider.AmazonDrive, rootPath);
                    break;
                case CloudStorageProvider.OneDrive:
                    cloudService = new EllemexStorageService(RequestQueueFactory.CreateRequestQueue(), CloudStorageProvider.OneDrive, rootPath);
                    break;
                default:
                    throw new ArgumentException("Unknown provider");
            }
            return cloudService;
        }
    }
}
