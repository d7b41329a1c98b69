/*
 * Payment method Ids 0 to 2, used as the keys of PaymentMethod rows.
 */
namespace SelraNor.Enums
{
    public static class PaymentMethod
    {
        public const int Balance = 0;
        public const int Cash = 1;
        public const int BankTransfer = 2;
    }
}
