/*
 * Entity Framework 6 context for the application's SQL Server database. Each construction builds
 * its connection string from the Database section of config.ini and then registers DBInitializer
 * for this context type. The DbSet properties expose the tables the app queries, and DBInitializer
 * and DataUpdater seed and top up lookup rows through them.
 */
using SelraNor.Models;
using SelraNor.Models.Entities;
using System.Data.Entity;
using System.Data.SqlClient;

namespace SelraNor.Classes
{
    public class DBContext : DbContext
    {
        public DBContext()
        {
            // Tạo connection string động từ file config
            var connectionStringBuilder = new SqlConnectionStringBuilder
            {
                DataSource = Data.Config.GetString("Database", "Server"),
                InitialCatalog = Data.Config.GetString("Database", "Database")
            };

            // Each Config.GetString call parses config.ini again, so building one context reads
            // the file four times.
            var userName = Data.Config.GetString("Database", "Username");
            var password = Data.Config.GetString("Database", "Password");
            connectionStringBuilder.UserID = userName;
            connectionStringBuilder.Password = password;
            connectionStringBuilder.TrustServerCertificate = true;
            // A blank or whitespace-only password switches to Windows authentication. SQL Server
            // then uses the process's Windows identity and ignores the user name set above.
            connectionStringBuilder.IntegratedSecurity = string.IsNullOrWhiteSpace(password);

            // Đặt connection string
            this.Database.Connection.ConnectionString = connectionStringBuilder.ConnectionString;

            // Đặt initializer
            Database.SetInitializer(new DBInitializer());
        }

        public DbSet<User> Users { get; set; }
        public DbSet<UserRole> UserRoles { get; set; }

        public DbSet<Category> Categories { get; set; }
        public DbSet<Combo> Combos { get; set; }
        public DbSet<ComboLogin> ComboLogins { get; set; }

        public DbSet<Order> Orders { get; set; }
        public DbSet<OrderType> OrderTypes { get; set; }
        public DbSet<OrderDetail> OrderDetails { get; set; }

        public DbSet<PersonalComputer> PersonalComputers { get; set; }
        public DbSet<PersonalComputerType> PersonalComputerTypes { get; set; }

        public DbSet<Product> Products { get; set; }
        public DbSet<StorageTransaction> StorageTransactions { get; set; }

        public DbSet<Transaction> Transactions { get; set; }
        public DbSet<TransactionType> TransactionTypes { get; set; }

        public DbSet<Login> Logins { get; set; }

        public DbSet<AppManagement> AppManagements { get; set; }
        public DbSet<WebManagement> WebManagements { get; set; }

        public DbSet<Promotion> Promotions { get; set; }

        public DbSet<ChatMessage> ChatMessages { get; set; }

        public DbSet<PermissionName> PermissionNames { get; set; }
        public DbSet<PermissionAction> PermissionActions { get; set; }
        public DbSet<PermissionType> PermissionTypes { get; set; }

        public DbSet<Voucher> Vouchers { get; set; }

        public DbSet<SystemLog> SystemLogs { get; set; }

        public DbSet<PaymentMethod> PaymentMethods { get; set; }
    }
}
