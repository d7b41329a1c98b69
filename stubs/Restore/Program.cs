// Replacement for Restore.exe, written for this project (not the original program). SelraNor
// starts it from Hệ thống › Khôi phục dữ liệu and from the first-launch form, then shuts down, so
// that nothing holds the database while it is replaced by a backup made by Hệ thống › Sao lưu.
using System;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using IniParser;

namespace Restore
{
    internal static class Program
    {
        /// <summary>
        /// Restores the database named in config.ini [Database] from the .bak file given as the
        /// argument, or asked for on the console.
        /// </summary>
        private static int Main(string[] args)
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            int exitCode = 0;
            try
            {
                // config.ini sits beside this program; started with runas, the working folder may
                // be another.
                var data = new FileIniDataParser().ReadFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.ini"));
                var database = data["Database"];
                string dbName = database["Database"];

                string file = args.Length > 0 ? args[0] : null;
                if (string.IsNullOrWhiteSpace(file))
                {
                    Console.Write("Đường dẫn tệp sao lưu (.bak): ");
                    file = Console.ReadLine()?.Trim().Trim('"');
                }

                // The same keys and rules as SelraNor's DBContext, but on master: the database
                // being restored can't be the connection's own.
                var password = database["Password"];
                var connectionStringBuilder = new SqlConnectionStringBuilder
                {
                    DataSource = database["Server"],
                    InitialCatalog = "master",
                    UserID = database["Username"],
                    Password = password,
                    TrustServerCertificate = true,
                    IntegratedSecurity = string.IsNullOrWhiteSpace(password)
                };

                // A database name is an identifier and can't be a parameter, so it is
                // bracket-quoted with any ] doubled; the path is a parameter.
                string name = "[" + dbName.Replace("]", "]]") + "]";
                using (var connection = new SqlConnection(connectionStringBuilder.ConnectionString))
                {
                    connection.Open();
                    // Single-user with rollback ends the open connections first.
                    Execute(connection, $"ALTER DATABASE {name} SET SINGLE_USER WITH ROLLBACK IMMEDIATE", null);
                    try
                    {
                        Execute(connection, $"RESTORE DATABASE {name} FROM DISK = @file WITH REPLACE", file);
                    }
                    finally
                    {
                        Execute(connection, $"ALTER DATABASE {name} SET MULTI_USER", null);
                    }
                }
                Console.WriteLine($"Đã khôi phục dữ liệu '{dbName}' từ '{file}'.");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Khôi phục dữ liệu thất bại: " + ex.Message);
                exitCode = 1;
            }

            Console.WriteLine("Nhấn phím bất kỳ để đóng.");
            if (!Console.IsInputRedirected)
                Console.ReadKey(true);
            return exitCode;
        }

        private static void Execute(SqlConnection connection, string sql, string file)
        {
            using (var command = new SqlCommand(sql, connection))
            {
                // A restore runs until it is done.
                command.CommandTimeout = 0;
                if (file != null)
                    command.Parameters.AddWithValue("@file", file);
                command.ExecuteNonQuery();
            }
        }
    }
}
