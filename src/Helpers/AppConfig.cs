using System;
using System.Collections.Generic;
using SelraNor.Enums;
using SelraNor.Models;

namespace SelraNor.Helpers
{
    /// <summary>
    /// The settings kept in appconfig.json beside config.ini: printers, shop info and the backup
    /// schedule. ConfigHelper.Load never leaves Printers, info or UserInput null.
    /// </summary>
    public class AppConfig
    {
        public List<PrinterModel> Printers { get; set; } = new List<PrinterModel>();

        /// <summary>
        /// Printed at the top of receipts and put into the payment QR text.
        /// </summary>
        public ShopInfo info { get; set; } = new ShopInfo();

        /// <summary>
        /// Folder the backups are written to. It is a path on the SQL Server machine, which
        /// writes the file itself.
        /// </summary>
        public string FolderAddress { get; set; }

        public BackupMethod MethodBackup { get; set; } = BackupMethod.None;

        public UserInput UserInput { get; set; } = new UserInput();

        /// <summary>
        /// DateTime.MinValue means periodic backup is off.
        /// </summary>
        public DateTime NextBackupTime { get; set; } = DateTime.MinValue;
    }

    public class ShopInfo
    {
        public string CyberName { get; set; }
        public string Address { get; set; }
    }

    /// <summary>
    /// The backup schedule as entered. Minutely reads IntervalMinutes; Daily reads ScheduledHour
    /// and ScheduledMinute; Weekly reads those and ScheduledDayOfWeek.
    /// </summary>
    public class UserInput
    {
        public int IntervalMinutes { get; set; }
        public int ScheduledHour { get; set; }
        public int ScheduledMinute { get; set; }
        public DayOfWeek ScheduledDayOfWeek { get; set; }
    }
}
