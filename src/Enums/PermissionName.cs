/*
 * Permission name codes 0 to 15, where 0 is ALL. Seeded PermissionName rows take these values as
 * their Ids.
 */
namespace SelraNor.Enums
{
    public enum PermissionName
    {
        ALL = 0,
        CLIENT = 1,
        ACCOUNT = 2,
        REQUEST = 3,
        SERVICE = 4,
        REQUEST_LOG = 5,
        STORAGE_LOG = 6,
        APP_BLOCK = 7,
        WEB_BLOCK = 8,
        REPORT = 9,
        CLIENT_TYPE = 10,
        PROMOTION = 11,
        SERVICE_CATEGORY = 12,
        COMBO = 13,
        VOUCHER = 14,
        BONUS = 15
    }
}
