/*
 * Message severities as byte codes from 10 to 50 in steps of 10.
 */
namespace SelraNor.Enums
{
    public enum MessageType : byte
    {
        Info = 10,
        Confirmation = 20,
        Success = 30,
        Warning = 40,
        Error = 50,
    }
}
