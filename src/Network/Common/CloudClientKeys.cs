/*
 * Process-wide static client id and secret, both null until assigned.
 */
namespace BackItUp.Network.Common
{
    public class CloudClientKeys
    {
        public static string ClientId;
        public static string ClientSecret;
    }
}
