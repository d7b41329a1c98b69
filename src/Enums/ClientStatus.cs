/*
 * Byte-sized client states numbered 0 to 4, with OFFLINE as the default value.
 */
namespace SelraNor.Enums
{
    public enum ClientStatus : byte
    {
        OFFLINE = 0,
        AVAILABLE = 1,
        ONLINE = 2,
        WARNING = 3,
        ADMIN = 4,
    }
}
