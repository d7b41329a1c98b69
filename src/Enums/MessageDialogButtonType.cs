/*
 * Dialog button sets stored as the byte codes 10, 20 and 30.
 */
namespace SelraNor.Enums
{
    public enum MessageDialogButtonType : byte
    {
        OkCancel = 10,
        YesNo = 20,
        Ok = 30,
    }
}
