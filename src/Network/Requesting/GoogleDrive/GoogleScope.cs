/*
 * OAuth scope URIs for Google Drive access. Drive is a compile-time constant, while the others are
 * non-readonly static fields whose values can be changed at run time.
 */
namespace BackItUp.Network.Requesting.GoogleDrive
{
    public class GoogleScope
    {
        public const string Drive = "https://www.googleapis.com/auth/drive";
        public static string DriveAppdata = "https://www.googleapis.com/auth/drive.appdata";
        public static string DriveAppsReadonly = "https://www.googleapis.com/auth/drive.apps.readonly";
        public static string DriveFile = "https://www.googleapis.com/auth/drive.file";
        public static string DriveMetadata = "https://www.googleapis.com/auth/drive.metadata";
        public static string DriveMetadataReadonly = "https://www.googleapis.com/auth/drive.metadata.readonly";
        public static string DriveReadonly = "https://www.googleapis.com/auth/drive.readonly";
        public static string DriveScripts = "https://www.googleapis.com/auth/drive.scripts";
    }
}
