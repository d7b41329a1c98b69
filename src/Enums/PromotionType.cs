/*
 * Byte promotion kinds 1 to 3, so the default 0 matches no member.
 */
namespace SelraNor.Enums
{
    public enum PromotionType : byte
    {
        Weekly = 1,
        Monthly = 2,
        Period = 3
    }
}
