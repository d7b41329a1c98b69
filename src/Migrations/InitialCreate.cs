/*
 * Entity Framework 6 code-first migration that builds the application's whole database schema. Up
 * creates 24 tables, each from an anonymous type of column builders. Only two foreign keys are
 * declared: PersonalComputers to PersonalComputerTypes and Users to UserRoles, each with cascade
 * delete and an index. Down drops those keys and indexes and then all 24 tables, so applying Up
 * and then Down returns the database to its state before this migration. Every other column that
 * holds another table's Id is a plain int, so the database does not check it or cascade deletes
 * through it.
 */
using System.Data.Entity.Migrations;

namespace SelraNor.Migrations
{
    public sealed partial class InitialCreate : DbMigration
    {
        /// <summary>
        /// Applied when the database is moved forward to this migration. In these builders a column
        /// without an explicit nullable argument is nullable, and c.String() without maxLength
        /// gives an unbounded string column, which SQL Server cannot use as a key or index column.
        /// Each Decimal uses precision 18 and scale 2, so the largest value it holds is
        /// 9999999999999999.99.
        /// </summary>
        public override void Up()
        {
            // EF adds the foreign keys after all tables, so a table may reference a later one.
            // PaymentMethods, which DBContext also maps, has no table here, as in Down().
            CreateTable(
                "dbo.AppManagements",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(),
                        FileName = c.String(),
                        Description = c.String(),
                        isActive = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id);

            // GlobalId is nullable, so a category row can exist with no value there; every
            // non-nullable column, including the NeedSync flag and both timestamps, must be set on
            // insert.
            CreateTable(
                "dbo.Categories",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        GlobalId = c.Int(),
                        Name = c.String(),
                        Description = c.String(),
                        Show = c.Boolean(nullable: false),
                        CreatedAt = c.DateTime(nullable: false),
                        UpdatedAt = c.DateTime(nullable: false),
                        DeletedAt = c.DateTime(),
                        NeedSync = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id);

            // ComboId and UserId are required ints but have no foreign key, so a row may name a
            // combo or user that does not exist. Begin and end here are full date-times, unlike
            // the time-of-day columns in Comboes.
            CreateTable(
                "dbo.ComboLogins",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ComboId = c.Int(nullable: false),
                        UserId = c.Int(nullable: false),
                        BeginTime = c.DateTime(nullable: false),
                        EndTime = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id);

            // BeginTime and EndTime are time-of-day columns with precision 7 (100-nanosecond
            // steps, 00:00:00 up to 23:59:59.9999999) and carry no date. PersonalComputerTypeId
            // and ProductCategoryId are required ints with no foreign key, so deleting a computer
            // type does not touch combos.
            CreateTable(
                "dbo.Comboes",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(),
                        Description = c.String(),
                        Price = c.Decimal(nullable: false, precision: 18, scale: 2),
                        BeginTime = c.Time(nullable: false, precision: 7),
                        EndTime = c.Time(nullable: false, precision: 7),
                        PersonalComputerTypeId = c.Int(nullable: false),
                        ProductCategoryId = c.Int(nullable: false),
                        CreatedAt = c.DateTime(nullable: false),
                        UpdatedAt = c.DateTime(nullable: false),
                        DeletedAt = c.DateTime(),
                    })
                .PrimaryKey(t => t.Id);

            // UserId is a required int without a foreign key; IsServer is a required flag, so
            // every message row must state it.
            CreateTable(
                "dbo.ChatMessages",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        UserId = c.Int(nullable: false),
                        Name = c.String(),
                        Message = c.String(),
                        IsServer = c.Boolean(nullable: false),
                        CreatedAt = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id);

            // The key is the string PcMacAddress rather than an identity Id, so the table holds at
            // most one row per MAC address; a second insert for the same address fails and must be
            // an update instead. maxLength 128 is needed because an unbounded string cannot be a
            // primary key.
            CreateTable(
                "dbo.Logins",
                c => new
                    {
                        PcMacAddress = c.String(nullable: false, maxLength: 128),
                        UserId = c.Int(nullable: false),
                        StartedAt = c.DateTime(nullable: false),
                        LastPay = c.DateTime(),
                        Status = c.Byte(nullable: false),
                    })
                .PrimaryKey(t => t.PcMacAddress);

            // ProductName and ProductPrice are columns of this table, separate from ProductId,
            // which has no foreign key, so a detail row keeps its stored values whatever later
            // happens to the product row.
            CreateTable(
                "dbo.OrderDetails",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        OrderId = c.Int(nullable: false),
                        ProductId = c.Int(nullable: false),
                        ProductName = c.String(),
                        ProductPrice = c.Decimal(nullable: false, precision: 18, scale: 2),
                        Quantity = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);

            // ApprovedUserId is the only nullable reference here; ComboId and ComboProductId are
            // required, so an order without a combo still needs some int value in them. The
            // timestamp columns are spelled CreateAt and UpdateAt, unlike CreatedAt elsewhere, and
            // mappings must use these exact names.
            CreateTable(
                "dbo.Orders",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        CustomerId = c.Int(nullable: false),
                        ApprovedUserId = c.Int(),
                        OrderTypeId = c.Int(nullable: false),
                        OrderStatus = c.Int(nullable: false),
                        OrderPaymentMethodId = c.Int(nullable: false),
                        Price = c.Decimal(nullable: false, precision: 18, scale: 2),
                        PromotionValue = c.Decimal(nullable: false, precision: 18, scale: 2),
                        PromotionValueLost = c.Decimal(nullable: false, precision: 18, scale: 2),
                        PcName = c.String(),
                        Username = c.String(),
                        CustomerName = c.String(),
                        ComboId = c.Int(nullable: false),
                        ComboName = c.String(),
                        ComboProductId = c.Int(nullable: false),
                        Note = c.String(),
                        Reason = c.String(),
                        CreateAt = c.DateTime(nullable: false),
                        UpdateAt = c.DateTime(nullable: false),
                        NeedSync = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id);

            // Id has no identity flag here, as in the other lookup tables PermissionActions,
            // PermissionNames, PermissionTypes, TransactionTypes and UserRoles, so every insert
            // must supply the Id itself.
            CreateTable(
                "dbo.OrderTypes",
                c => new
                    {
                        Id = c.Int(nullable: false),
                        Name = c.String(),
                    })
                .PrimaryKey(t => t.Id);

            CreateTable(
                "dbo.PermissionActions",
                c => new
                    {
                        Id = c.Int(nullable: false),
                        Action = c.String(),
                    })
                .PrimaryKey(t => t.Id);

            CreateTable(
                "dbo.PermissionNames",
                c => new
                    {
                        Id = c.Int(nullable: false),
                        Name = c.String(),
                    })
                .PrimaryKey(t => t.Id);

            CreateTable(
                "dbo.PermissionTypes",
                c => new
                    {
                        Id = c.Int(nullable: false),
                        Type = c.String(),
                    })
                .PrimaryKey(t => t.Id);

            // The foreign key to PersonalComputerTypes uses cascade delete: deleting a type row
            // removes every computer of that type. The index on PersonalComputerTypeId speeds up
            // joins and the cascade lookup.
            CreateTable(
                "dbo.PersonalComputers",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(),
                        IpAddress = c.String(),
                        MacAddress = c.String(),
                        Note = c.String(),
                        PersonalComputerTypeId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.PersonalComputerTypes", t => t.PersonalComputerTypeId, cascadeDelete: true)
                .Index(t => t.PersonalComputerTypeId);

            // Price is required; PersonalComputers refers to this table through the foreign key
            // declared above it.
            CreateTable(
                "dbo.PersonalComputerTypes",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(),
                        Price = c.Decimal(nullable: false, precision: 18, scale: 2),
                    })
                .PrimaryKey(t => t.Id);

            // Name is the only string that is NOT NULL; CategoryId is a required int without a
            // foreign key, so a product can point at a missing or soft-deleted category.
            CreateTable(
                "dbo.Products",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        GlobalId = c.Int(),
                        CategoryId = c.Int(nullable: false),
                        Name = c.String(nullable: false),
                        Price = c.Decimal(nullable: false, precision: 18, scale: 2),
                        Unit = c.String(),
                        Stock = c.Int(nullable: false),
                        Ingredients = c.String(),
                        DisplayOnCustomerComputer = c.Boolean(nullable: false),
                        Description = c.String(),
                        CreatedAt = c.DateTime(nullable: false),
                        UpdatedAt = c.DateTime(nullable: false),
                        DeletedAt = c.DateTime(),
                        NeedSync = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id);

            // Type is a byte, so its values range from 0 to 255. DayOfWeek and DayOfMonth are
            // free-form strings, and StartDate and EndDate are nullable, so the schema sets no
            // required format or date range for a promotion.
            CreateTable(
                "dbo.Promotions",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Type = c.Byte(nullable: false),
                        MinValue = c.Decimal(nullable: false, precision: 18, scale: 2),
                        PromotionPercent = c.Decimal(nullable: false, precision: 18, scale: 2),
                        PromotionValue = c.Decimal(nullable: false, precision: 18, scale: 2),
                        DayOfWeek = c.String(),
                        DayOfMonth = c.String(),
                        StartDate = c.DateTime(),
                        EndDate = c.DateTime(),
                        IsActive = c.Boolean(nullable: false),
                        CreatedAt = c.DateTime(nullable: false),
                        UpdatedAt = c.DateTime(nullable: false),
                        DeletedAt = c.DateTime(),
                    })
                .PrimaryKey(t => t.Id);

            // ApproverUserId and ProductId are required ints without foreign keys; Price and
            // PricePerUnit are stored as separate columns, so the database does not tie Price to
            // Quantity times PricePerUnit.
            CreateTable(
                "dbo.StorageTransactions",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ProductId = c.Int(nullable: false),
                        Quantity = c.Int(nullable: false),
                        PricePerUnit = c.Decimal(nullable: false, precision: 18, scale: 2),
                        Price = c.Decimal(nullable: false, precision: 18, scale: 2),
                        TypeId = c.Int(nullable: false),
                        ApproverUserId = c.Int(nullable: false),
                        CreateAt = c.DateTime(nullable: false),
                        UpdateAt = c.DateTime(nullable: false),
                        NeedSync = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id);

            // PcName, IpAddress, UserId and EnterDateTime are required, while EndDateTime, both
            // money columns and TimeUsed are nullable and stay NULL until a value is written.
            CreateTable(
                "dbo.SystemLogs",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        UserId = c.Int(nullable: false),
                        PcName = c.String(nullable: false),
                        IpAddress = c.String(nullable: false),
                        EnterDateTime = c.DateTime(nullable: false),
                        EndDateTime = c.DateTime(),
                        MonneyAccountUsed = c.Decimal(precision: 18, scale: 2),
                        MonneyPromotionUsed = c.Decimal(precision: 18, scale: 2),
                        TimeUsed = c.Int(),
                        Note = c.String(),
                        NeedSync = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id);

            // OrderId is nullable, so a transaction need not belong to an order; TypeId, UserId
            // and CustomerId are required ints with no foreign keys.
            CreateTable(
                "dbo.Transactions",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        TypeId = c.Int(nullable: false),
                        UserId = c.Int(nullable: false),
                        CustomerId = c.Int(nullable: false),
                        OrderId = c.Int(),
                        Value = c.Decimal(nullable: false, precision: 18, scale: 2),
                        PromotionValue = c.Decimal(nullable: false, precision: 18, scale: 2),
                        PromotionValueLost = c.Decimal(nullable: false, precision: 18, scale: 2),
                        CreateAt = c.DateTime(nullable: false),
                        UpdateAt = c.DateTime(nullable: false),
                        NeedSync = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id);

            CreateTable(
                "dbo.TransactionTypes",
                c => new
                    {
                        Id = c.Int(nullable: false),
                        Name = c.String(),
                    })
                .PrimaryKey(t => t.Id);

            // Target of the one foreign key from Users; because Id is not an identity, role rows
            // must be inserted with chosen Ids before any user can reference them.
            CreateTable(
                "dbo.UserRoles",
                c => new
                    {
                        Id = c.Int(nullable: false),
                        Name = c.String(nullable: false),
                        Permissions = c.String(),
                    })
                .PrimaryKey(t => t.Id);

            // The foreign key to UserRoles uses cascade delete, so deleting a role deletes all of
            // its users. UserName is required but has no unique index, so the database itself
            // allows two users with the same name. AccountBalance and PromotionBalance are
            // required decimals, so an insert must supply a value for each.
            CreateTable(
                "dbo.Users",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        UserName = c.String(nullable: false),
                        Password = c.String(nullable: false),
                        Name = c.String(nullable: false),
                        Email = c.String(),
                        Phone = c.String(),
                        Address = c.String(),
                        BirthDate = c.DateTime(),
                        IdentityCard = c.String(),
                        UserRoleId = c.Int(nullable: false),
                        Permissions = c.String(),
                        Active = c.Boolean(nullable: false),
                        AccountBalance = c.Decimal(nullable: false, precision: 18, scale: 2),
                        PromotionBalance = c.Decimal(nullable: false, precision: 18, scale: 2),
                        Note = c.String(),
                        CreateAt = c.DateTime(nullable: false),
                        UpdateAt = c.DateTime(nullable: false),
                        DeletedAt = c.DateTime(),
                        NeedSync = c.Boolean(nullable: false),
                        NeedChangePassword = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.UserRoles", t => t.UserRoleId, cascadeDelete: true)
                .Index(t => t.UserRoleId);

            // VoucherType is a required int and Creator a free-form string, so the schema links
            // neither to another table.
            CreateTable(
                "dbo.Vouchers",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        VoucherType = c.Int(nullable: false),
                        Amount = c.Decimal(nullable: false, precision: 18, scale: 2),
                        Creator = c.String(),
                        Description = c.String(),
                        CreatedAt = c.DateTime(nullable: false),
                        UpdatedAt = c.DateTime(nullable: false),
                        DeletedAt = c.DateTime(),
                        NeedSync = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id);

            // Same shape as AppManagements, with Link in place of FileName; isActive keeps its
            // lower-case spelling as the column name.
            CreateTable(
                "dbo.WebManagements",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(),
                        Link = c.String(),
                        Description = c.String(),
                        isActive = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
        }

        /// <summary>
        /// Applied when the database is moved back past this migration; it undoes Up, removing keys
        /// and indexes before the tables.
        /// </summary>
        public override void Down()
        {
            // Both foreign keys go first because SQL Server will not drop a table that another
            // table's key still references; PersonalComputerTypes is dropped before
            // PersonalComputers below, which only works once this key is gone.
            DropForeignKey("dbo.Users", "UserRoleId", "dbo.UserRoles");
            DropForeignKey("dbo.PersonalComputers", "PersonalComputerTypeId", "dbo.PersonalComputerTypes");
            // The indexes match the two Index calls in Up; each is dropped explicitly before its
            // table.
            DropIndex("dbo.Users", new[] { "UserRoleId" });
            DropIndex("dbo.PersonalComputers", new[] { "PersonalComputerTypeId" });
            // With the foreign keys gone, no table depends on another, so the tables are dropped
            // in reverse name order, the reverse of the order in which Up creates them apart from
            // ChatMessages.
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
