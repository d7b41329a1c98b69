/*
 * Seeds one permission action (Id 10) and one order type (Id 5) with raw SQL, and Down removes
 * exactly those two Ids, so rolling back leaves other seeded rows untouched.
 */
namespace SelraNor.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class UpdateSeedData_OrderType_PermissAction : DbMigration
    {
        public override void Up()
        {
            Sql(@"
            INSERT INTO [dbo].[PermissionActions] ([Id], [Action])
            VALUES (10, N'BONUS');
        ");

            Sql(@"
            INSERT INTO [dbo].[OrderTypes] ([Id], [Name])
            VALUES (5, N'Tặng tiền');
        ");
        }
        
        public override void Down()
        {
            // Deletes in the reverse order of Up's inserts.
            Sql("DELETE FROM [dbo].[OrderTypes] WHERE Id = 5");
            Sql("DELETE FROM [dbo].[PermissionActions] WHERE Id = 10");

        }
    }
}
