
/*
 * Shared string constants: the Bearer token type, plus fixed error messages for failed revoke,
 * authorize, maintenance-mode check and terms acceptance, and for an unauthorized user.
 */
namespace BackItUp.Network.Common
{
    public sealed class CloudConst
    {
        public const string TokenType = "Bearer";

        public const string ErrorNoRevoke = "Can not revoke";
        public const string ErrorNoAuthorize = "Can not authorize";
        public const string ErrorNoCheckMaintanceMode = "Can not check maintance mode";
        public const string ErrorNoTOS = "Can not accept TOS";
        public const string ErrorUserNotAuthorize = "User has not been authorized";
    }
}
