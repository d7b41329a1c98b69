/*
 * Voucher kinds as int constants: Receipt is 1 and Payment is 2.
 */
namespace SelraNor.Enums
{
    public static class VoucherType
    {
        public const int Receipt = 1;
        public const int Payment = 2;
    }
}
