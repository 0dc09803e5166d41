using System;

namespace BackItUp.OnlineService
{
    public enum CloudStorageProvider
    {
        EllemexStorage,
        GoogleDrive,
        AmazonDrive,
        OneDrive
    }

    /// <summary>
    /// What a folder or file is used for; it sets the priority of its requests.
    /// </summary>
    public enum CloudUsage
    {
        Backup,
        Restore,
        Browser
    }

    [Flags]
    public enum CloudFeatures
    {
        None = 0,
        Overwrite = 1
    }

    public enum OnlineServiceErrors
    {
        NotAuthorize,
        InternalError,
        TimeoutError,
        NetworkError,
        ServerError
    }
}
