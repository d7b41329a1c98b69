/*
 * Charges online clients on a schedule. Init starts a repeating 30-second timer whose handler
 * calls UpdateBalance. UpdateBalance takes a snapshot of the online clients in
 * StaticData.ClientList and passes each one that has both a PC and a user to ClientPayHelper.Pay.
 */
using SelraNor.Data;
using SelraNor.Enums;
using SelraNor.Helpers;
using SelraNor.Classes;
using SelraNor.Models;
using System.Timers;
using System.Linq;

namespace SelraNor.Services
{
    public static class PaymentService
    {
        public static void Init()
        {
            var payTimer = new Timer();
            payTimer.Interval = 30 * 1000;
            payTimer.AutoReset = true;
            // System.Timers raises Elapsed on a thread-pool thread, so UpdateBalance runs off the
            // UI thread.
            payTimer.Elapsed += delegate (object sender, ElapsedEventArgs e)
            {
                UpdateBalance();
            };
            payTimer.Start();
        }

        public static void UpdateBalance()
        {
            //Update client balance
            var clientOnlineList = StaticData.ClientList.Where(x => x.Status == ClientStatus.ONLINE).ToList();
            foreach (var client in clientOnlineList)
            {
                if (client != null && client.Pc != null && client.User != null)
                {
                    ClientPayHelper.Pay(client);
                }
            }
        }

    }

}
