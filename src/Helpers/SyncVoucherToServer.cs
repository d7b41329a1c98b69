/*
 * Pushes vouchers flagged NeedSync to the API server in batches and clears the flag on those the
 * server confirms. A Quartz run calls PutVouchers, which probes the configured API URL and reads
 * up to VoucherPerSync flagged vouchers (100 when that setting is 0 or less). It sends the entity
 * objects without a separate mapping step. It then clears flags for the returned success_items
 * inside one database transaction that rolls back on any error.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Models;
using SelraNor.Models.ApiModels;
using SelraNor.Services.Impl;
using Quartz;

namespace SelraNor.Helpers
{
    /// <summary>
    /// A Quartz job with no state. Each run creates its own database context and API service.
    /// </summary>
    public class SyncVoucherToServer : IJob
    {
        /// <summary>
        /// Errors escaping PutVouchers are logged and swallowed, so the scheduler sees a finished
        /// run.
        /// </summary>
        public async Task Execute(IJobExecutionContext context)
        {
            try
            {
                await PutVouchers();
            }
            catch (Exception ex)
            {
                LogHelper.API_Exception("SyncVoucherScheduler: " + ex.Message);
            }
        }

        /// <summary>
        /// Uses the same probe as SyncTransactionToServer: it returns true only if opening a read
        /// of the configured API URL throws nothing.
        /// </summary>
        public static bool CheckForInternetConnection()
        {
            try
            {
                var apiHost = Config.GetString("API", "Url");
                using (var client = new WebClient())
                using (var stream = client.OpenRead(apiHost))
                {
                    stream.Close();
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        public async Task PutVouchers()
        {
            LogHelper.API_WriteLine("PutVouchers: Attempt to connect to API server.");
            if (CheckForInternetConnection())
            {
                LogHelper.API_WriteLine("PutVouchers: Sending data.");
                var apiService = new ApiService();

                using (var db = new DBContext())
                {
                    var numberPerSync = Config.GetInt("API", "VoucherPerSync");
                    if (numberPerSync <= 0)
                        numberPerSync = 100;
                    // With no ordering, the database decides which flagged vouchers fill the
                    // batch. For example, with 250 flagged vouchers and the default of 100, at
                    // least three runs are needed to send them all.
                    var dbVoucher = db.Vouchers.Where(x => x.NeedSync == true).Take(numberPerSync).ToList();
                    if (dbVoucher.Count > 0)
                    {
                        LogHelper.API_WriteLine("PutVouchers: Waiting for response data.");
                        // The entities are passed as they are. An exception here reaches Execute
                        // and leaves every voucher flagged.
                        var response = await apiService.SyncVoucher(dbVoucher);

                        //load result and push
                        if (response != null && response.success)
                        {
                            LogHelper.API_WriteLine("PutVouchers: Processing response data.");
                            // If a lookup or the save fails, the rollback keeps all flags set, so
                            // the batch is resent on the next run.
                            using (var trans = db.Database.BeginTransaction())
                            {
                                try
                                {
                                    foreach (var item in response.data.vouchers.success_items)
                                    {
                                        // Ids the server confirms that no longer exist locally are
                                        // skipped.
                                        var transaction = db.Vouchers.FirstOrDefault(x => x.Id == item.Id);
                                        if (transaction != null)
                                        {
                                            transaction.NeedSync = false;
                                            LogHelper.API_WriteLine($"PutVouchers: Voucher synced with server, id: '{transaction.Id}'.");
                                        }
                                    }

                                    await db.SaveChangesAsync();
                                    trans.Commit();
                                    LogHelper.API_WriteLine("PutVouchers: Processing data finished.");
                                }
                                catch
                                {
                                    LogHelper.API_Exception("PutVouchers: Getting error while processing data, rolling back.");
                                    trans.Rollback();
                                }
                            }
                        }
                        else
                        {
                            LogHelper.API_WriteLine("PutVouchers: No data to process, operation finished.");
                        }
                    }
                    else
                    {
                        LogHelper.API_WriteLine("PutVouchers: No data to send, finishing process.");
                    }
                }
            }
            else
            {
                LogHelper.API_Exception("PutVouchers: Cannot connect to API server.");
            }
        }
    }
}
