/*
 * Type with no members, so deserializing into it reads no fields.
 */
namespace BackItUp.Network.Requesting.OneDrive
{
    public class Root
    { }
}
