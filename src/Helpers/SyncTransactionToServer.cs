/*
 * Pushes locally recorded transactions, orders and storage transactions flagged NeedSync to the
 * API server in capped batches, then clears the flag on the rows the server reports as accepted.
 * Each Quartz run calls PutTransactions and then PutStorageTransactions. Each of these probes the
 * configured API URL, reads flagged rows, maps them to request models through the Parse helpers
 * and sends them in one call. Flags for a batch are cleared inside one database transaction, so a
 * failure while saving leaves every row flagged for a later run. Rows that fail mapping also stay
 * flagged.
 */
using System;
using System.Collections.Generic;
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
    /// Quartz creates and runs this job. It holds no fields, so every run starts with fresh
    /// database contexts and API service instances.
    /// </summary>
    public class SyncTransactionToServer : IJob
    {
        /// <summary>
        /// Runs the two pushes in sequence. An exception escaping either one is logged here and not
        /// rethrown, so a throw in the first push skips the storage push for that run and Quartz
        /// sees the run as finished.
        /// </summary>
        public async Task Execute(IJobExecutionContext context)
        {
            try
            {
                await PutTransactions();
                await PutStorageTransactions();
            }
            catch (Exception ex)
            {
                LogHelper.API_Exception("SyncTransactionScheduler: " + ex.Message);
            }
        }

        /// <summary>
        /// Treats the API as reachable only if opening a read of the configured URL throws nothing.
        /// A missing or malformed URL, a network failure or an HTTP error status (WebClient throws
        /// WebException for these) all give false. The response body is never read.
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

        /// <summary>
        /// A failed probe, an empty batch and an unsuccessful response are only logged. In each of
        /// these cases the rows keep NeedSync and are picked up again on the next run.
        /// </summary>
        public async Task PutTransactions()
        {
            LogHelper.API_WriteLine("PutTransactions: Attempt to connect to API server.");
            if (CheckForInternetConnection())
            {
                LogHelper.API_WriteLine("PutTransactions: Sending data.");
                var apiService = new ApiService();

                using (var db = new DBContext())
                {
                    // This batch size is shared with PutStorageTransactions. A configured value of
                    // 0 or less falls back to 100, so a setting of -5 reads at most 100 rows of
                    // each kind.
                    var numberPerSync = Config.GetInt("API", "TransactionPerSync");
                    if (numberPerSync <= 0)
                        numberPerSync = 100;
                    // Transactions and orders are capped separately, so one call can carry up to
                    // twice numberPerSync rows. With no ordering, the database decides which
                    // flagged rows make the batch.
                    var dbTransactions = db.Transactions.Where(x => x.NeedSync == true).Take(numberPerSync).ToList();
                    var dbOrders = db.Orders.Where(x => x.NeedSync == true).Take(numberPerSync).ToList();
                    // The call is made when either list has rows, so pending orders are sent even
                    // when no transactions are pending, and the other way round.
                    if (dbTransactions.Count > 0 || dbOrders.Count > 0)
                    {
                        //push to api
                        var lstTransactions = new List<ApiTransactionRequestModel>();
                        var lstOrders = new List<ApiOrderRequestModel>();
                        foreach (var item in dbTransactions)
                        {
                            ApiTransactionRequestModel tranModel;
                            // A row that fails to map is left out of the request but keeps
                            // NeedSync set, so it is tried again on every run.
                            if (ParseTransaction(item, out tranModel))
                                lstTransactions.Add(tranModel);
                        }

                        foreach (var item in dbOrders)
                        {
                            ApiOrderRequestModel ordModel;
                            if (ParseOrder(item, out ordModel))
                                lstOrders.Add(ordModel);
                        }

                        LogHelper.API_WriteLine("PutTransactions: Waiting for response data.");
                        // An exception from the send propagates up to Execute, which leaves all
                        // rows flagged and skips the storage push.
                        var response = await apiService.SyncTransaction(lstTransactions, lstOrders);

                        //load result and push
                        if (response != null && response.success)
                        {
                            // A null or unsuccessful response clears nothing. In that case only
                            // the else branch runs, and it just logs.
                            LogHelper.API_WriteLine("PutTransactions: Processing response data.");
                            // All flag changes below commit together. If a lookup or the save
                            // throws, the rollback leaves every row in this batch flagged.
                            using (var trans = db.Database.BeginTransaction())
                            {
                                try
                                {
                                    // Server-reported ids are looked up in the local table, not in
                                    // the list that was sent, so an id that no longer exists
                                    // locally is skipped.
                                    foreach (var item in response.data.transactions.success_items)
                                    {
                                        var transaction = db.Transactions.FirstOrDefault(x => x.Id == item.Id);
                                        if (transaction != null)
                                        {
                                            transaction.NeedSync = false;
                                            // Clearing a transaction also clears its parent order,
                                            // so an order is marked synced once any one of its
                                            // transactions is confirmed, unless the server rejected
                                            // the order itself.
                                            var order = db.Orders.FirstOrDefault(x => x.Id == transaction.OrderId);
                                            // A missing orders section counts as no rejected
                                            // orders. For example, if transaction 7 of order 3 is
                                            // confirmed, order 3 is cleared; if order 3 is also in
                                            // orders.fail_items, it stays flagged.
                                            if (order != null && !(response.data.orders?.fail_items ?? new List<ApiSyncItemModel>()).Any(x => x.Id == order.Id))
                                                order.NeedSync = false;
                                            LogHelper.API_WriteLine($"PutTransactions: Transaction synced with server, id: '{transaction.Id}'.");
                                        }
                                    }

                                    // Orders the server confirms are cleared too; a cancelled
                                    // order has no transaction to clear it.
                                    foreach (var item in response.data.orders?.success_items ?? new List<ApiSyncItemModel>())
                                    {
                                        // An order confirmed here may already have been cleared by
                                        // the loop above. Setting the flag to false again has no
                                        // further effect.
                                        var order = db.Orders.FirstOrDefault(x => x.Id == item.Id);
                                        if (order != null)
                                        {
                                            order.NeedSync = false;
                                            LogHelper.API_WriteLine($"PutTransactions: Order synced with server, id: '{order.Id}'.");
                                        }
                                    }

                                    // SaveChangesAsync writes through the open transaction, and
                                    // the flags become permanent only at Commit. If either step
                                    // throws, the catch rolls everything back.
                                    await db.SaveChangesAsync();
                                    trans.Commit();
                                    LogHelper.API_WriteLine("PutTransactions: Processing data finished.");
                                }
                                catch
                                {
                                    LogHelper.API_Exception("PutTransactions: Getting error while processing data, rolling back.");
                                    trans.Rollback();
                                }
                            }
                        }
                        else
                        {
                            LogHelper.API_WriteLine("PutTransactions: No data to process, operation finished.");
                        }
                    }
                    else
                    {
                        LogHelper.API_WriteLine("PutTransactions: No data to send, finishing process.");
                    }
                }
            }
            else
            {
                LogHelper.API_Exception("PutTransactions: Cannot connect to API server.");
            }
        }

        /// <summary>
        /// Follows the same flow as PutTransactions but for storage transactions alone. Here the
        /// response carries success_items directly on data, with no separate section per kind.
        /// </summary>
        public async Task PutStorageTransactions()
        {
            LogHelper.API_WriteLine("PutStorageTransactions: Attempt to connect to API server.");
            if (CheckForInternetConnection())
            {
                LogHelper.API_WriteLine("PutStorageTransactions: Sending data.");
                var apiService = new ApiService();

                using (var db = new DBContext())
                {
                    // Uses the same TransactionPerSync setting, and the same fallback to 100, as
                    // PutTransactions.
                    var numberPerSync = Config.GetInt("API", "TransactionPerSync");
                    if (numberPerSync <= 0)
                        numberPerSync = 100;
                    var dbTransactions = db.StorageTransactions.Where(x => x.NeedSync == true).Take(numberPerSync).ToList();
                    if (dbTransactions.Count > 0)
                    {
                        //push to api
                        var lstStorageTrans = new List<ApiStorageTransactionRequestModel>();

                        foreach (var item in dbTransactions)
                        {
                            ApiStorageTransactionRequestModel storageTran;
                            // A storage row that fails to map stays flagged and is retried on the
                            // next run.
                            if (ParseStorageTransaction(item, out storageTran))
                                lstStorageTrans.Add(storageTran);
                        }

                        LogHelper.API_WriteLine("PutStorageTransactions: Waiting for response data.");
                        var response = await apiService.SyncStorageTransaction(lstStorageTrans);

                        //load result and push
                        if (response != null && response.success)
                        {
                            LogHelper.API_WriteLine("PutStorageTransactions: Processing response data.");
                            // Any failure while clearing flags rolls back the whole batch, so the
                            // batch is resent on the next run.
                            using (var trans = db.Database.BeginTransaction())
                            {
                                try
                                {
                                    foreach (var item in response.data.success_items)
                                    {
                                        var storageTransaction = db.StorageTransactions.FirstOrDefault(x => x.Id == item.Id);
                                        if (storageTransaction != null)
                                        {
                                            storageTransaction.NeedSync = false;
                                            LogHelper.API_WriteLine($"PutStorageTransactions: Transaction synced with server, id: '{storageTransaction.Id}'.");
                                        }
                                    }

                                    await db.SaveChangesAsync();
                                    trans.Commit();
                                    LogHelper.API_WriteLine("PutStorageTransactions: Processing data finished.");
                                }
                                catch
                                {
                                    LogHelper.API_Exception("PutStorageTransactions: Getting error while processing data, rolling back.");
                                    trans.Rollback();
                                }
                            }
                        }
                        else
                        {
                            LogHelper.API_WriteLine("PutStorageTransactions: No data to process, operation finished.");
                        }
                    }
                    else
                    {
                        LogHelper.API_WriteLine("PutTransactions: No data to send, finishing process.");
                    }
                }
            }
            else
            {
                LogHelper.API_Exception("PutStorageTransactions: Cannot connect to API server.");
            }
        }

        /// <summary>
        /// Builds the order payload together with its detail lines. The details are loaded through
        /// a separate DBContext for each order, which costs one extra query per order. Returns
        /// false with a null model when the order is null or when any step throws.
        /// </summary>
        private bool ParseOrder(Order order, out ApiOrderRequestModel orderModel)
        {
            try
            {
                if (order != null)
                {
                    List<OrderDetail> lst;
                    List<ApiOrderDetailRequestModel> lstOrderDetail;
                    using (var db = new DBContext())
                    {
                        lst = db.OrderDetails.Where(orderDetail => orderDetail.OrderId == order.Id)
                            .ToList();
                        lstOrderDetail = new List<ApiOrderDetailRequestModel>();
                        foreach (var orderDetail in lst)
                        {
                            lstOrderDetail.Add(new ApiOrderDetailRequestModel()
                            {
                                Id = orderDetail.Id,
                                ProductId = orderDetail.ProductId,
                                ProductName = orderDetail.ProductName,
                                Quantity = orderDetail.Quantity,
                                ProductPrice = orderDetail.ProductPrice
                            });
                        }

                        // ApprovedUserId.Value throws when the order has no approver. The catch
                        // below turns that into false, so such an order is not sent and keeps
                        // NeedSync. Timestamps are written as 24-hour, second-precision text with
                        // no time zone.
                        orderModel = new ApiOrderRequestModel()
                        {
                            Id = order.Id,
                            CustomerId = order.CustomerId,
                            ApprovedUserId = order.ApprovedUserId.Value,
                            Price = order.Price,
                            CreateAt = order.CreateAt.ToString("yyyy-MM-dd HH:mm:ss"),
                            UpdateAt = order.UpdateAt.ToString("yyyy-MM-dd HH:mm:ss"),
                            OrderTypeId = order.OrderTypeId,
                            OrderStatus = order.OrderStatus,
                            PcName = order.PcName,
                            Username = order.Username,
                            CustomerName = order.CustomerName,
                            ComboName = order.ComboName,
                            Note = order.Note,
                            ComboId = order.ComboId,
                            ComboProductId = order.ComboProductId,
                            order_details = lstOrderDetail,
                            Reason = order.Reason
                        };
                        return true;
                    }
                }

                orderModel = null;
                return false;
            }
            catch (Exception ex)
            {
                orderModel = null;
                LogHelper.API_Exception("ParseOrder: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Maps one transaction field by field. Any exception, including one from a null argument,
        /// gives false and a null model, so the caller skips that row.
        /// </summary>
        private bool ParseTransaction(Transaction transaction, out ApiTransactionRequestModel transactionModel)
        {
            try
            {
                transactionModel = new ApiTransactionRequestModel()
                {
                    Id = transaction.Id,
                    TypeId = transaction.TypeId,
                    UserId = transaction.UserId,
                    CustomerId = transaction.CustomerId,
                    OrderId = transaction.OrderId,
                    Value = transaction.Value,
                    CreateAt = transaction.CreateAt.ToString("yyyy-MM-dd HH:mm:ss"),
                    UpdateAt = transaction.UpdateAt.ToString("yyyy-MM-dd HH:mm:ss")
                };
                return true;
            }
            catch (Exception e)
            {
                transactionModel = null;
                LogHelper.API_Exception("ParseTransaction: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// The entity's ApproverUserId is sent as UserId. Failures are handled the same way as in
        /// ParseTransaction.
        /// </summary>
        private bool ParseStorageTransaction(StorageTransaction transaction, out ApiStorageTransactionRequestModel storageModel)
        {
            try
            {
                storageModel = new ApiStorageTransactionRequestModel()
                {
                    Id = transaction.Id,
                    TypeId = transaction.TypeId,
                    UserId = transaction.ApproverUserId,
                    ProductId = transaction.ProductId,
                    Quantity = transaction.Quantity,
                    Price = transaction.Price,
                    CreateAt = transaction.CreateAt.ToString("yyyy-MM-dd HH:mm:ss"),
                    UpdateAt = transaction.UpdateAt.ToString("yyyy-MM-dd HH:mm:ss")
                };
                return true;
            }
            catch (Exception e)
            {
                storageModel = null;
                LogHelper.API_Exception("ParseStorageTransaction: " + e.Message);
                return false;
            }
        }
    }
}
