using System;
using System.IO;
using System.Timers;
using SelraNor.Classes;
using SelraNor.Data;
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

        /// <summary>
        /// Makes StaticTimer.BackupTmr, which checks once a minute whether the schedule saved by
        /// PriodicBackupForm is due. The timer is stopped while a backup runs, so a slow backup
        /// never overlaps the next check.
        /// </summary>
        public static void StartBackupTimer()
        {
            StaticTimer.BackupTmr = new Timer(60 * 1000);
            StaticTimer.BackupTmr.Elapsed += (sender, e) =>
            {
                StaticTimer.BackupTmr.Stop();
                try
                {
                    RunDueBackup(DateTime2.Now);
                }
                finally
                {
                    StaticTimer.BackupTmr.Start();
                }
            };
            StaticTimer.BackupTmr.Start();
        }

        /// <summary>
        /// When NextBackupTime is set and has come, backs up to FolderAddress, then saves the next run time. The next time is saved
        /// even when the backup fails, so a failing backup is not retried every minute.
        /// </summary>
        public static void RunDueBackup(DateTime now)
        {
            var config = ConfigHelper.Load();
            if (config.NextBackupTime == DateTime.MinValue || config.NextBackupTime > now) return;
            BackupToFolder(config.FolderAddress, now);
            config.NextBackupTime = CalculateNextRunTime(config, now);
            ConfigHelper.Save(config);
        }

        /// <summary>
        /// Backs up config.ini's database into folder, named after it and the given time, e.g.
        /// "Db_14h05_310124.bak" at 14:05 on 31/01/24. Returns the file, or null when the backup
        /// failed.
        /// </summary>
        public static string BackupToFolder(string folder, DateTime now)
        {
            var dbName = Config.GetString("Database", "Database");
            var file = Path.Combine(folder, $"{dbName}_{now:HH'h'mm_ddMMyy}.bak");
            return Backup(dbName, file) ? file : null;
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
