/*
 * Role Ids 0 to 4 used as UserRole keys, with Owner as 0.
 */
namespace SelraNor.Enums
{
    public static class UserRoleType
    {
        public const int Owner = 0;
        public const int Admin = 1;
        public const int Manager = 2;
        public const int Staff = 3;
        public const int Customer = 4;
    }
}
