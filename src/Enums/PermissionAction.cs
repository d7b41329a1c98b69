/*
 * Permission action codes 0 to 10. The leading zeros are plain decimal, so 08 is 8.
 */
namespace SelraNor.Enums
{
    public enum PermissionAction
    {
        ALL = 0,
        READ = 01,
        CREATE = 02,
        UPDATE = 03,
        DELETE = 04,

        TOPUP = 05,
        WITHDRAW = 06,
        SETMONEY = 07,

        IMPORT = 08,
        EXPORT = 09,
        
        BONUS = 10,
    }
}
