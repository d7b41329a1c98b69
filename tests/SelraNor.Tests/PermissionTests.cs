/*
 * Tests User.HavePermission on comma-separated code strings from the user's role and from the
 * user's own Permissions. The user's own codes are checked against the role's codes.
 */
using SelraNor.Enums;
using SelraNor.Models;
using Xunit;

namespace SelraNor.Tests
{
    public class PermissionTests
    {
        // The role strings DBInitializer seeds.
        const string Admin = "001";
        /// <summary>
        /// A role's codes are one comma-separated string.
        /// </summary>
        const string Staff = "111,211,221,251,301,901,911,1411,1421";

        /// <summary>
        /// xUnit builds this class again for each test, so config.ini is rewritten before every
        /// test.
        /// </summary>
        public PermissionTests()
        {
            // UserRole.HavePermission makes a DBContext, which reads [Database] without connecting.
            TestConfig.Write("[Database]\nServer=localhost\nDatabase=SelraNor\nUsername=\nPassword=\n");
        }

        static User WithRole(string role, string own = null) =>
            new User { UserRole = new UserRole { Permissions = role }, Permissions = own };

        [Fact]
        public void OwnerAndAdminCodeAllowsEverything()
        {
            Assert.True(WithRole(Admin).HavePermission(PermissionName.ACCOUNT, PermissionAction.DELETE));
            Assert.True(WithRole(Admin).HavePermission(PermissionName.VOUCHER, PermissionAction.BONUS));
        }

        [Fact]
        public void StaffRoleAllowsOnlyItsListedActions()
        {
            Assert.True(WithRole(Staff).HavePermission(PermissionName.CLIENT, PermissionAction.READ));
            Assert.False(WithRole(Staff).HavePermission(PermissionName.ACCOUNT, PermissionAction.DELETE));
        }

        [Fact]
        public void UserOwnCodeOverridesTheRole()
        {
            // The user's own codes decide in both directions. One grants an action the staff role
            // lacks, and one withholds an action the admin role would allow.
            Assert.True(WithRole(Staff, "241").HavePermission(PermissionName.ACCOUNT, PermissionAction.DELETE));
            Assert.False(WithRole(Admin, "102").HavePermission(PermissionName.CLIENT, PermissionAction.READ));
        }

        [Fact]
        public void DenyBeatsAllowAtTheSameLevel()
        {
            // With an empty role and both codes in the user's own list, the result is denied.
            Assert.False(WithRole("", "111,112").HavePermission(PermissionName.CLIENT, PermissionAction.READ));
        }
    }
}
