using System;
using SelraNor.Classes;
using SelraNor.Enums;

namespace SelraNor.Helpers
{
    public static class DatabaseHelper
    {
        /// <summary>
        /// Runs BACKUP DATABASE for dbName into file over DBContext's connection (config.ini
        /// [Database]). The SQL Server service writes the file, so the path is one on the server
        /// machine. WITH INIT overwrites a file of the same name rather than adding a second backup
        /// set to it. Returns false, and logs why, when the backup fails.
        /// </summary>
        public static bool Backup(string dbName, string file)
        {
            try
            {
                using (var db = new DBContext())
                {
                    // The raw connection is used so that no model check or seeding runs first.
                    var connection = db.Database.Connection;
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        // A database name is an identifier and can't be a parameter, so it is
                        // bracket-quoted with any ] doubled; the path is a parameter.
                        command.CommandText = $"BACKUP DATABASE [{dbName.Replace("]", "]]")}] TO DISK = @file WITH INIT";
                        command.CommandTimeout = 300;
                        var parameter = command.CreateParameter();
                        parameter.ParameterName = "@file";
                        parameter.Value = file;
                        command.Parameters.Add(parameter);
                        command.ExecuteNonQuery();
                    }
                }
                LogHelper.WriteLine($"Backup: '{dbName}' saved to '{file}'.");
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Exception($"DatabaseHelper.Backup: {ex.Message}");
                return false;
            }
        }

        public static DateTime CalculateNextRunTime(AppConfig config)
        {
            return CalculateNextRunTime(config, DateTime2.Now);
        }

        /// <summary>
        /// The first run after now: Minutely, now plus IntervalMinutes; Daily, today at
        /// ScheduledHour:ScheduledMinute, or tomorrow once that time has come; Weekly, the next
        /// ScheduledDayOfWeek at that time, a week on if that is today and the time has come.
        /// DateTime.MinValue (off) for any other method.
        /// </summary>
        public static DateTime CalculateNextRunTime(AppConfig config, DateTime now)
        {
            var input = config.UserInput ?? new UserInput();
            var timeOfDay = new TimeSpan(input.ScheduledHour, input.ScheduledMinute, 0);
            DateTime next;
            switch (config.MethodBackup)
            {
                case BackupMethod.Minutely:
                    return now.AddMinutes(input.IntervalMinutes);
                case BackupMethod.Daily:
                    next = now.Date + timeOfDay;
                    return next > now ? next : next.AddDays(1);
                case BackupMethod.Weekly:
                    int days = ((int)input.ScheduledDayOfWeek - (int)now.DayOfWeek + 7) % 7;
                    next = now.Date.AddDays(days) + timeOfDay;
                    return next > now ? next : next.AddDays(7);
                default:
                    return DateTime.MinValue;
            }
        }
    }
}
