/*
 * Keeps the app's System.Timers.Timer instances in static properties so one call can stop them
 * all. Each property is null until a caller assigns a timer. StopAll stops the timers but does not
 * dispose them, so a stopped timer can be started again through the same reference. Assigning a
 * new timer replaces the old one without stopping it.
 */
using System.Timers;

namespace SelraNor.Data
{
    public static class StaticTimer
    {
        private static Timer clientControlMainTmr;
        public static Timer ClientControlMainTmr { get => clientControlMainTmr; set => clientControlMainTmr = value; }

        private static Timer accountControlMainTmr;
        public static Timer AccountControlMainTmr { get => accountControlMainTmr; set => accountControlMainTmr = value; }

        private static Timer requestControlMainTmr;
        public static Timer RequestControlMainTmr { get => requestControlMainTmr; set => requestControlMainTmr = value; }

        private static Timer serviceControlMainTmr;
        public static Timer ServiceControlMainTmr { get => serviceControlMainTmr; set => serviceControlMainTmr = value; }
        private static Timer saleControlMainTmr;
        public static Timer SaleControlMainTmr { get => saleControlMainTmr; set => saleControlMainTmr = value; }
        private static Timer transactionControlMainTmr;
        public static Timer TransactionControlMainTmr { get => transactionControlMainTmr; set => transactionControlMainTmr = value; }
        private static Timer backupTmr;
        public static Timer BackupTmr { get => backupTmr; set => backupTmr = value; }

        /// <summary>
        /// Stops the timers that exist; one never made (its control was not loaded) is skipped.
        /// </summary>
        public static void StopAll()
        {
            ClientControlMainTmr?.Stop();
            AccountControlMainTmr?.Stop();
            RequestControlMainTmr?.Stop();
            ServiceControlMainTmr?.Stop();
            SaleControlMainTmr?.Stop();
            TransactionControlMainTmr?.Stop();
            BackupTmr?.Stop();
        }
    }
}
