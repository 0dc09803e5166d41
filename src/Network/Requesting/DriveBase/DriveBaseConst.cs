/*
 * Holds a date-time format whose trailing Z is written literally, so callers must pass a UTC
 * value.
 */
namespace BackItUp.Network.Requesting.DriveBase
{
    internal class DriveBaseConst
    {
        public const string TimestampTemplate = "yyyy-MM-ddTHH:mm:ss.fffZ";
    }
}
