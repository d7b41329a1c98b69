/*
 * Order type Ids 1 to 5, matching the OrderType rows that are seeded and topped up at startup.
 */
namespace SelraNor.Enums
{
    public static class OrderType
    {
        public const int Topup = 1;
        public const int Withdraw = 2;
        public const int BuyProduct = 3;
        public const int BuyCombo = 4;
        public const int Bonus = 5;
    }
}
