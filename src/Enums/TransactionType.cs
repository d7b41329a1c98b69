/*
 * Transaction type Ids 1 to 7. Values 1 to 4 match OrderType, but here 5 is Import whereas
 * OrderType 5 is Bonus.
 */
namespace SelraNor.Enums
{
    public static class TransactionType
    {
        public const int Topup = 1;
        public const int Withdraw = 2;
        public const int BuyProduct = 3;
        public const int BuyCombo = 4;
        public const int Import = 5;
        public const int Export = 6;
        public const int Bonus = 7;
    }
}
