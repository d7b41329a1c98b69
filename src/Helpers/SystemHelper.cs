/*
 * Closes out usage records keyed by IP address. Both methods pick the newest log for that address
 * by highest Id, stamp its end time as now and recompute the minutes used from its start.
 * UpdateSystemLog also adds the money spent from the account and promotion balances.
 */
using SelraNor.Classes;
using System.Linq;
using SelraNor.Services.Impl;
using SelraNor.Models;

namespace SelraNor.Helpers
{
    public class SystemHelper
    {
        public static void UpdateSystemLog(string ip, decimal hourPrice, decimal accountUsed = 0, decimal promotionUsed = 0)
        {
            using (var db = new DBContext())
            {
                var now = DateTime2.Now;

                var systemLog = db.SystemLogs.Where(x => x.IpAddress == ip).OrderByDescending(x => x.Id).FirstOrDefault();
                // If there is no log for the address, nothing is written.
                if (systemLog != null)
                {
                    systemLog.EndDateTime = now;
                    // Minutes are truncated toward zero, so 95.8 elapsed minutes are stored as 95.
                    systemLog.TimeUsed = (int)(now - systemLog.EnterDateTime).TotalMinutes;
                    systemLog.MonneyAccountUsed += accountUsed;
                    systemLog.MonneyPromotionUsed += promotionUsed;
                    db.SaveChanges();
                }
            }
        }

        public static void UpdateTimeSystemLog(string ip)
        {
            using (var db = new DBContext())
            {
                var now = DateTime2.Now;

                var systemLog = db.SystemLogs.Where(x => x.IpAddress == ip).OrderByDescending(x => x.Id).FirstOrDefault();
                if (systemLog != null)
                {
                    systemLog.EndDateTime = now;
                    systemLog.TimeUsed = (int)(now - systemLog.EnterDateTime).TotalMinutes;
                    db.SaveChanges();
                }
            }
        }
    }
}
