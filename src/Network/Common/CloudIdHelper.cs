/*
 * Well-known root folder ids: a backslash pseudo root with its exact-match test, and Google's
 * alias.
 */
namespace BackItUp.Network.Common
{
    public class CloudIdHelper
    {
        public const string EllemexPesudoRootId = @"\";

        public static bool IsEllemexStorageRootId(string id)
        {
            // Ordinal, case-sensitive match; null gives false.
            return id == EllemexPesudoRootId;
        }

        public const string GoogleRootId = "root";
    }
}
