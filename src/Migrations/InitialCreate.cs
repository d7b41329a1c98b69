using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace SelraNor.Migrations
{
    public sealed partial class InitialCreate : DbMigration, IMigrationMetadata
    {
        /// <summary>
        /// The resource set is looked up by this class's full type name, so a matching compiled
        /// resource file must contain a string named "Target" or Target returns null.
        /// </summary>
        private readonly ResourceManager Resources = new ResourceManager(typeof(InitialCreate));

        string IMigrationMetadata.Id
        {
            // Entity Framework records this id in its migrations history table, so changing it
            // makes the migration look unapplied.
            get { return "202511200820503_InitialCreate"; }
        }

        string IMigrationMetadata.Source
        {
            // A null Source means no model snapshot is stored for the state before this migration.
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        public override void Down()
        {
            // Foreign keys and their indexes go first because SQL Server refuses to drop a table
            // that another table's foreign key still references.
            DropForeignKey("dbo.Users", "UserRoleId", "dbo.UserRoles");
            DropForeignKey("dbo.PersonalComputers", "PersonalComputerTypeId", "dbo.PersonalComputerTypes");
            DropIndex("dbo.Users", new[] { "UserRoleId" });
            DropIndex("dbo.PersonalComputers", new[] { "PersonalComputerTypeId" });
            DropTable("dbo.WebManagements");
            DropTable("dbo.Vouchers");
            DropTable("dbo.Users");
            DropTable("dbo.UserRoles");
            DropTable("dbo.TransactionTypes");
            DropTable("dbo.Transactions");
            DropTable("dbo.SystemLogs");
            DropTable("dbo.StorageTransactions");
            DropTable("dbo.Promotions");
            DropTable("dbo.Products");
            DropTable("dbo.PersonalComputerTypes");
            DropTable("dbo.PersonalComputers");
            DropTable("dbo.PermissionTypes");
            DropTable("dbo.PermissionNames");
            DropTable("dbo.PermissionActions");
            DropTable("dbo.OrderTypes");
            DropTable("dbo.Orders");
            DropTable("dbo.OrderDetails");
            DropTable("dbo.Logins");
            DropTable("dbo.ChatMessages");
            DropTable("dbo.Comboes");
            DropTable("dbo.ComboLogins");
            DropTable("dbo.Categories");
            DropTable("dbo.AppManagements");
        }
    }
}
