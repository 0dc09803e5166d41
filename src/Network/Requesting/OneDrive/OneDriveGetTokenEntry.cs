/*
 * Token request entry that takes all its fields and formatting from GetTokenEntry.
 */
using BackItUp.Network.Requesting.CloudDrive;
using BackItUp.Network.Requesting.DriveBase;

namespace BackItUp.Network.Requesting.OneDrive
{
    class OneDriveGetTokenEntry : GetTokenEntry
    {
    }
}
