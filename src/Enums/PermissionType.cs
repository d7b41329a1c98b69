/*
 * ALLOW is 1 and DENY is 2, so the default 0 is neither.
 */
namespace SelraNor.Enums
{
    public enum PermissionType
    {
        ALLOW = 1,
        DENY = 2
    }
}
