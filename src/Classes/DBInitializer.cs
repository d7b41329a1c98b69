/*
 * Seeds lookup tables when Entity Framework creates the database. The class derives from
 * CreateDatabaseIfNotExists, so Seed runs only on the run that creates the database and never
 * against one that already exists. It builds arrays of rows whose Ids come from the constants and
 * enums in SelraNor.Enums: user roles with their permission code lists, transaction and order
 * types, permission names, actions and types, and one default PC type. It then upserts those
 * arrays through the matching DbSets. Rows that must also exist on databases created earlier are
 * checked separately by DataUpdater.
 */
using SelraNor.Models;
using SelraNor.Models.Entities;
using System;
using System.Data.Entity;
using System.Data.Entity.Migrations;

namespace SelraNor.Classes
{
    class DBInitializer : CreateDatabaseIfNotExists<DBContext>
    {
        protected override void Seed(DBContext context)
        {
            // Permissions holds comma-separated numeric codes as a plain string. Customer gets an
            // empty string, meaning no codes, and Owner and Admin share the same single code.
            var userRolesToSeed = new[]
            {
                new UserRole { Id = Enums.UserRoleType.Owner, Name = "Owner", Permissions = "001" },
                new UserRole { Id = Enums.UserRoleType.Admin, Name = "Admin", Permissions = "001" },
                new UserRole { Id = Enums.UserRoleType.Manager, Name = "Quản lý", Permissions = "101,211,221,251,261,301,401,501,601,701,801,901,1001,1101,1201,1301,1401,2101" },
                new UserRole { Id = Enums.UserRoleType.Staff, Name = "Nhân viên", Permissions = "111,211,221,251,301,901,911,1411,1421" },
                new UserRole { Id = Enums.UserRoleType.Customer, Name = "Thành viên", Permissions = "" },
            };

            // Ids follow Enums.TransactionType, whose values 1 to 4 line up with Enums.OrderType
            // and whose later values do not, so an equal Id means the same kind only for 1 to 4.
            var transactionTypesToSeed = new[]
            {
                new TransactionType {Id = Enums.TransactionType.Topup, Name = "Nạp tiền" },
                new TransactionType {Id = Enums.TransactionType.Withdraw, Name = "Rút tiền" },
                new TransactionType {Id = Enums.TransactionType.BuyProduct, Name = "Mua hàng" },
                new TransactionType {Id = Enums.TransactionType.BuyCombo, Name = "Mua combo" },
                new TransactionType {Id = Enums.TransactionType.Import, Name = "Nhập hàng" },
                new TransactionType {Id = Enums.TransactionType.Export, Name = "Xuất hàng" }
            };

            var orderTypesToSeed = new[]
            {
                new OrderType {Id = Enums.OrderType.Topup, Name = "Nạp tiền" },
                new OrderType {Id = Enums.OrderType.Withdraw, Name = "Rút tiền" },
                new OrderType {Id = Enums.OrderType.BuyProduct, Name = "Mua hàng" },
                new OrderType {Id = Enums.OrderType.BuyCombo, Name = "Mua combo" },
                new OrderType {Id = Enums.OrderType.Bonus, Name = "Tặng tiền" },
            };

            // Enum members are cast to int for the Id column, and each Name string repeats the
            // member's name.
            PermissionName[] permissionNamesToSeed = new[]
            {
                new PermissionName {Id = (int)Enums.PermissionName.ALL, Name = "ALL" },
                new PermissionName {Id = (int)Enums.PermissionName.CLIENT, Name = "CLIENT" },
                new PermissionName {Id = (int)Enums.PermissionName.ACCOUNT, Name = "ACCOUNT" },
                new PermissionName {Id = (int)Enums.PermissionName.REQUEST, Name = "REQUEST" },
                new PermissionName {Id = (int)Enums.PermissionName.SERVICE, Name = "SERVICE" },
                new PermissionName {Id = (int)Enums.PermissionName.REQUEST_LOG, Name = "REQUEST_LOG" },
                new PermissionName {Id = (int)Enums.PermissionName.STORAGE_LOG, Name = "STORAGE_LOG" },
                new PermissionName {Id = (int)Enums.PermissionName.APP_BLOCK, Name = "APP_BLOCK" },
                new PermissionName {Id = (int)Enums.PermissionName.WEB_BLOCK, Name = "WEB_BLOCK" },
                new PermissionName {Id = (int)Enums.PermissionName.REPORT, Name = "REPORT" },
                new PermissionName {Id = (int)Enums.PermissionName.CLIENT_TYPE, Name = "CLIENT_TYPE" },
                new PermissionName {Id = (int)Enums.PermissionName.PROMOTION, Name = "PROMOTION" },
                new PermissionName {Id = (int)Enums.PermissionName.SERVICE_CATEGORY, Name = "SERVICE_CATEGORY" },
                new PermissionName {Id = (int)Enums.PermissionName.COMBO, Name = "COMBO" },
                new PermissionName {Id = (int)Enums.PermissionName.VOUCHER, Name = "VOUCHER" }
            };

            PermissionAction[] permissionActionsToSeed = new[]
            {
                new PermissionAction {Id = (int)Enums.PermissionAction.ALL, Action = "ALL" },
                new PermissionAction {Id = (int)Enums.PermissionAction.READ, Action = "READ" },
                new PermissionAction {Id = (int)Enums.PermissionAction.CREATE, Action = "CREATE" },
                new PermissionAction {Id = (int)Enums.PermissionAction.UPDATE, Action = "UPDATE" },
                new PermissionAction {Id = (int)Enums.PermissionAction.DELETE, Action = "DELETE" },
                new PermissionAction {Id = (int)Enums.PermissionAction.TOPUP, Action = "TOPUP" },
                new PermissionAction {Id = (int)Enums.PermissionAction.WITHDRAW, Action = "WITHDRAW" },
                new PermissionAction {Id = (int)Enums.PermissionAction.SETMONEY, Action = "SETMONEY" },
                new PermissionAction {Id = (int)Enums.PermissionAction.IMPORT, Action = "IMPORT" },
                new PermissionAction {Id = (int)Enums.PermissionAction.EXPORT, Action = "EXPORT" },
                new PermissionAction {Id = (int)Enums.PermissionAction.BONUS, Action = "BONUS" }
            };

            // The Ids are 1 and 2, so no row matches 0, the default of an unset
            // Enums.PermissionType.
            PermissionType[] permissionTypesToSeed = new[]
            {
                new PermissionType {Id = (int)Enums.PermissionType.ALLOW, Type = "ALLOW" },
                new PermissionType {Id = (int)Enums.PermissionType.DENY, Type = "DENY" }
            };

            PersonalComputerType[] personalComputerTypesToSeed = new[]
            {
                new PersonalComputerType
                {
                    // The explicit Id gives the default PC type a fixed key of 1, independent of
                    // insert order.
                    Id = 1,
                    Name = "Mặc định",
                    Price = 10000M,
                }
            };

            PaymentMethod[] paymentMethodTypesToSeed = new[]
            {
                new PaymentMethod { Id = Enums.PaymentMethod.Balance, Name = "Tài khoản hội viên" },
                new PaymentMethod { Id = Enums.PaymentMethod.Cash, Name = "Tiền mặt" },
                new PaymentMethod { Id = Enums.PaymentMethod.BankTransfer, Name = "Chuyển khoản" }
            };

            // AddOrUpdate with no key expression matches on each entity's primary key, so a row
            // whose Id already exists is updated in place rather than inserted a second time.
            context.UserRoles.AddOrUpdate(userRolesToSeed);
            context.TransactionTypes.AddOrUpdate(transactionTypesToSeed);
            context.OrderTypes.AddOrUpdate(orderTypesToSeed);
            context.PermissionNames.AddOrUpdate(permissionNamesToSeed);
            context.PermissionActions.AddOrUpdate(permissionActionsToSeed);
            context.PermissionTypes.AddOrUpdate(permissionTypesToSeed);
            context.PersonalComputerTypes.AddOrUpdate(personalComputerTypesToSeed);

            // The base Seed does nothing of its own. CreateDatabaseIfNotExists saves the context
            // after Seed returns, so the upserts above are written without a SaveChanges call
            // here.
            base.Seed(context);
        }
    }
}
