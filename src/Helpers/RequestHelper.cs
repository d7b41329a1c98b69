/*
 * Approves, cancels and prints customer orders for top-ups, bonuses, withdrawals, shop purchases
 * and time-window combos. Each method that takes an order id opens its own DBContext and loads the
 * order and its customer. It then adjusts balances or stock, sets NeedSync on the changed rows,
 * adds a Transaction row in most cases and saves. Afterwards it finds the customer's Login record,
 * matches a connected client in StaticData.ClientList by that PC's MAC address, sends it a socket
 * message and refreshes the order and product views through UpdateDataHelper. StaticData.User.Id
 * is written as the approver on every change, so a staff user must be signed in before any of
 * these calls.
 */
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Enums;
using SelraNor.Models;
using SelraNor.Models.SocketModel;
using SelraNor.Services;
using SelraNor.Views.Requests;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace SelraNor.Helpers
{
    public static class RequestHelper
    {
        /// <summary>
        /// Holds one applicable promotion together with the amount it would give for the current
        /// top-up, so the candidates can be ranked by that amount. Of its fields, only
        /// TotalPromoValue is read after ranking.
        /// </summary>
        private class TempPromo
        {
            public int Id { get; set; }
            public decimal MinValue { get; set; }
            /// <summary>
            /// Either the promotion's fixed value or the percentage of the top-up, worked out per
            /// call in GetPromotionValue.
            /// </summary>
            public decimal TotalPromoValue { get; set; }
            public bool IsActive { get; set; }
            public PromotionType Type { get; set; }
            public string? DayOfWeek { get; set; }
            public string? DayOfMonth { get; set; }
            public DateTime? StartDate { get; set; }
            public DateTime? EndDate { get; set; }
        }
        /// <summary>
        /// Approves a top-up order. It adds the order price to AccountBalance and the best matching
        /// promotion to PromotionBalance, all inside one RepeatableRead database transaction. It
        /// returns false if the order or customer is missing, if the order is already FINISH, or if
        /// anything throws before the commit.
        /// </summary>
        public static async Task<bool> Topup(int orderId)
        {
            var now = DateTime2.Now;

            using (var db = new DBContext())
            {
                // Under RepeatableRead, other transactions cannot update the order and user rows
                // read here until this one commits or rolls back.
                using (var dbTransaction = db.Database.BeginTransaction(System.Data.IsolationLevel.RepeatableRead))
                {
                    try
                    {
                        // 1. Tìm Order theo Id và kiểm tra trạng thái
                        var order = await db.Orders.FirstOrDefaultAsync(x => x.Id == orderId);
                        if (order == null)
                        {
                            LogHelper.WriteLine($"Order '{orderId}' not found.");
                            dbTransaction.Rollback();
                            return false;
                        }
                        // Only FINISH is refused; an order in any other status goes on to be
                        // credited.
                        if (order.OrderStatus == RequestState.FINISH)
                        {
                            LogHelper.WriteLine($"Order '{orderId}' was already processed.");
                            dbTransaction.Rollback();
                            return false;
                        }

                        // 2. Tìm User theo CustomerId
                        var user = await db.Users.FirstOrDefaultAsync(x => x.Id == order.CustomerId);
                        if (user == null)
                        {
                            LogHelper.WriteLine($"User '{order.CustomerId}' for order '{orderId}' not found.");
                            dbTransaction.Rollback();
                            return false;
                        }

                        // 3. Tính toán và cập nhật số dư
                        decimal promotionValue = await GetPromotionValue(order.Price, order);

                        // The top-up amount and its promotion go into two separate balances, and
                        // the same promotion amount is also stored on the order and on the
                        // transaction row.
                        user.AccountBalance += order.Price;
                        user.PromotionBalance += promotionValue;
                        user.UpdateAt = now;
                        user.NeedSync = true;

                        order.PromotionValue = promotionValue;
                        order.OrderStatus = RequestState.FINISH;
                        // If StaticData.User is null this throws inside the try, so the catch
                        // below rolls the whole top-up back.
                        order.ApprovedUserId = StaticData.User.Id;
                        order.UpdateAt = now;
                        order.NeedSync = true;

                        // 4. Ghi lại giao dịch
                        var transaction = new Transaction
                        {
                            TypeId = TransactionType.Topup,
                            UserId = StaticData.User.Id,
                            CustomerId = order.CustomerId,
                            Value = order.Price,
                            PromotionValue = promotionValue,
                            OrderId = orderId,
                            CreateAt = now,
                            UpdateAt = now,
                            NeedSync = true,
                        };
                        db.Transactions.Add(transaction);

                        // After the save the new transaction has its database Id, which the log
                        // line prints.
                        await db.SaveChangesAsync();
                        // The commit comes before the socket step, so a notification failure
                        // cannot undo the credit; that step has its own catch.
                        dbTransaction.Commit();

                        LogHelper.WriteLine($"Order '{order.Id}' successfully paid. Transaction ID: {transaction.Id}");

                        // 5. Gửi thông báo Socket (nếu người dùng đang online)
                        try
                        {
                            // This lookup runs on the same context after the commit, so it is no
                            // longer part of the database transaction.
                            var login = await db.Logins.FirstOrDefaultAsync(x => x.UserId == user.Id);
                            if (login != null)
                            {
                                // The customer's PC is found through the MAC address stored on the
                                // login; the first connected client with that MAC is used.
                                var client = StaticData.ClientList.FirstOrDefault(x => x.Pc != null && x.Pc.MacAddress == login.PcMacAddress);
                                if (client != null)
                                {
                                    // Đồng bộ số dư ở phía server (trong ClientList)
                                    if (client.User != null && client.User.Id == user.Id)
                                    {
                                        client.User.AccountBalance = user.AccountBalance;
                                        client.User.PromotionBalance = user.PromotionBalance;
                                    }

                                    // Gửi tin nhắn socket
                                    var serverMsg = new SocketServerMessage
                                    {
                                        Type = SocketServerMessageType.Topup,
                                        IsSuccess = true,
                                        AccountBalance = user.AccountBalance,
                                        PromotionBalance = user.PromotionBalance,
                                    };
                                    // The client is told the new totals, not the amounts just
                                    // added.
                                    await SocketService.SendToAsync(client.Pc.IpAddress, serverMsg);
                                }
                            }
                        }
                        catch (Exception socketEx)
                        {
                            // A failed notification is only logged; the method still returns true
                            // because the money is already committed.
                            LogHelper.WriteLine($"Failed to send socket notification for order '{orderId}'. Error: {socketEx.Message}");
                        }

                        // Refreshes the order data for this customer once the database work is
                        // done.
                        UpdateDataHelper.UpdateOrders(user.Id);

                        return true; // Thành công
                    }
                    catch (Exception ex)
                    {
                        // Rollback khi có lỗi
                        LogHelper.WriteLine($"CRITICAL ERROR during Topup for order '{orderId}'. Rolling back. Error: {ex.Message}");
                        // Reached for any failure before the commit. The order, user and
                        // transaction changes are discarded together.
                        dbTransaction.Rollback();
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Approves a bonus order. It follows the same steps and checks as Topup, but the whole
        /// order price goes to PromotionBalance, no promotion rule is looked up, and the
        /// transaction row records Value 0.
        /// </summary>
        public static async Task<bool> Bonus(int orderId)
        {
            var now = DateTime2.Now;

            using (var db = new DBContext())
            {
                using (var dbTransaction = db.Database.BeginTransaction(System.Data.IsolationLevel.RepeatableRead))
                {
                    try
                    {
                        // 1. Tìm Order theo Id và kiểm tra trạng thái
                        var order = await db.Orders.FirstOrDefaultAsync(x => x.Id == orderId);
                        if (order == null)
                        {
                            LogHelper.WriteLine($"Order '{orderId}' not found.");
                            dbTransaction.Rollback();
                            return false;
                        }
                        if (order.OrderStatus == RequestState.FINISH)
                        {
                            LogHelper.WriteLine($"Order '{orderId}' was already processed.");
                            dbTransaction.Rollback();
                            return false;
                        }

                        // 2. Tìm User theo CustomerId
                        var user = await db.Users.FirstOrDefaultAsync(x => x.Id == order.CustomerId);
                        if (user == null)
                        {
                            LogHelper.WriteLine($"User '{order.CustomerId}' for order '{orderId}' not found.");
                            dbTransaction.Rollback();
                            return false;
                        }

                        // 3. Tính toán và cập nhật số dư
                        user.AccountBalance += 0;
                        // Example: a bonus order of 50,000 raises PromotionBalance by 50,000 and
                        // leaves AccountBalance as it was.
                        user.PromotionBalance += order.Price;
                        user.UpdateAt = now;
                        user.NeedSync = true;

                        // Unlike Topup, order.PromotionValue is not set here; the bonus amount is
                        // kept only in the transaction's PromotionValue.
                        order.OrderStatus = RequestState.FINISH;
                        order.ApprovedUserId = StaticData.User.Id;
                        order.UpdateAt = now;
                        order.NeedSync = true;

                        // 4. Ghi lại giao dịch
                        var transaction = new Transaction
                        {
                            TypeId = TransactionType.Bonus,
                            UserId = StaticData.User.Id,
                            CustomerId = order.CustomerId,
                            Value = 0,
                            PromotionValue = order.Price,
                            OrderId = orderId,
                            CreateAt = now,
                            UpdateAt = now,
                            NeedSync = true,
                        };
                        db.Transactions.Add(transaction);

                        await db.SaveChangesAsync();
                        dbTransaction.Commit();

                        LogHelper.WriteLine($"Order '{order.Id}' successfully paid. Transaction ID: {transaction.Id}");

                        // 5. Gửi thông báo Socket (nếu người dùng đang online)
                        try
                        {
                            var login = await db.Logins.FirstOrDefaultAsync(x => x.UserId == user.Id);
                            if (login != null)
                            {
                                var client = StaticData.ClientList.FirstOrDefault(x => x.Pc != null && x.Pc.MacAddress == login.PcMacAddress);
                                if (client != null)
                                {
                                    // Đồng bộ số dư ở phía server (trong ClientList)
                                    if (client.User != null && client.User.Id == user.Id)
                                    {
                                        client.User.AccountBalance = user.AccountBalance;
                                        client.User.PromotionBalance = user.PromotionBalance;
                                    }

                                    // Gửi tin nhắn socket
                                    var serverMsg = new SocketServerMessage
                                    {
                                        Type = SocketServerMessageType.Topup,
                                        IsSuccess = true,
                                        AccountBalance = user.AccountBalance,
                                        PromotionBalance = user.PromotionBalance,
                                    };
                                    // The client gets the same Topup message type that a real
                                    // top-up sends, carrying the new totals.
                                    await SocketService.SendToAsync(client.Pc.IpAddress, serverMsg);
                                }
                            }
                        }
                        catch (Exception socketEx)
                        {
                            LogHelper.WriteLine($"Failed to send socket notification for order '{orderId}'. Error: {socketEx.Message}");
                        }

                        UpdateDataHelper.UpdateOrders(user.Id);

                        return true; // Thành công
                    }
                    catch (Exception ex)
                    {
                        // Rollback khi có lỗi
                        LogHelper.WriteLine($"CRITICAL ERROR during Bonus for order '{orderId}'. Rolling back. Error: {ex.Message}");
                        // Any failure before the commit discards the bonus credit, the status
                        // change and the transaction row together.
                        dbTransaction.Rollback();
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the largest promotion amount that applies to a top-up of topupValue on the date
        /// the order was created, or 0 if none applies. It first filters in the database, then
        /// checks the date rules in memory, then ranks by computed value.
        /// </summary>
        private static async Task<decimal> GetPromotionValue(decimal topupValue, Order order)
        {
            decimal promotionValue = default;
            using (var db = new DBContext())
            {
                // A promotion passes only if it is not deleted (DeletedAt still holds its default
                // value), is active, and has a MinValue no higher than the top-up. Example: with a
                // 100,000 top-up, promotions with minimums of 50,000 and 200,000 leave only the
                // first.
                var promotions = await db.Promotions.Where(x => x.DeletedAt == default && x.IsActive == true && x.MinValue <= topupValue).ToListAsync();
                if (promotions.Count > 0)
                {
                    promotions = promotions.Where(x =>
                    {
                        // DayOfWeek counts Sunday as 0, so adding 1 gives Sunday "1", Monday "2"
                        // up to Saturday "7". Example: an order on a Wednesday gives "4", which
                        // matches a Weekly list of "2,4,6".
                        var orderDoW = ((int)order.CreateAt.DayOfWeek + 1).ToString();
                        // The day of the month has no leading zero. Example: the 5th gives "5",
                        // which matches "1,5,15" but not "05".
                        var orderDoM = (order.CreateAt.Day).ToString();

                        switch (x.Type)
                        {
                            case PromotionType.Weekly:
                                // RemoveEmptyEntries tolerates doubled or trailing commas. Entries
                                // are not trimmed, so a list such as "2, 4" holds " 4", which does
                                // not equal "4".
                                string[] days = x.DayOfWeek!.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                                if (days.Where(d => d == orderDoW).Count() > 0) return true;
                                break;
                            case PromotionType.Monthly:
                                string[] dates = x.DayOfMonth!.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                                if (dates.Where(d => d == orderDoM).Count() > 0) return true;
                                break;
                            case PromotionType.Period:
                                // A Period promotion with either date missing never applies. Both
                                // ends of the range count, and the order's CreateAt is compared
                                // rather than the current time.
                                if (x.StartDate.HasValue && x.EndDate.HasValue)
                                {
                                    DateTime start = x.StartDate.Value;
                                    DateTime end = x.EndDate.Value;
                                    DateTime now = order.CreateAt;
                                    if (now >= start && now <= end) return true;
                                }
                                break;
                        }

                        // Promotions whose day does not match fall through to here and are
                        // excluded, as are promotion types not handled by the switch.
                        return false;
                    }).ToList();

                    // A fixed PromotionValue above 0 wins over the percentage. Example: for a
                    // 200,000 top-up, a 10% promotion gives 200,000 × (10 / 100) = 20,000, which
                    // ranks above a fixed 15,000 promotion.
                    var tempPromo = promotions.Select(x => new TempPromo
                    {
                        Id = x.Id,
                        MinValue = x.MinValue,
                        TotalPromoValue = x.PromotionValue > 0 ? x.PromotionValue : topupValue * (x.PromotionPercent / 100),
                        Type = x.Type,
                        IsActive = x.IsActive,
                        DayOfWeek = x.DayOfWeek,
                        DayOfMonth = x.DayOfMonth,
                        StartDate = x.StartDate,
                        EndDate = x.EndDate,
                    }).OrderByDescending(x => x.TotalPromoValue).ToList();

                    // Only the top-ranked promotion is used, so promotions never add up. Because
                    // OrderByDescending keeps the original order for ties, the first of several
                    // equal values is taken.
                    if (tempPromo.Count > 0)
                    {
                        var promo = tempPromo.FirstOrDefault();
                        if (promo != null) promotionValue = promo.TotalPromoValue;
                    }
                }
            }
            return promotionValue;
        }

        /// <summary>
        /// Approves a withdrawal. It debits the order price from AccountBalance and takes back the
        /// promotion earned by the recent top-ups being withdrawn. There is no explicit database
        /// transaction: a single SaveChanges writes the user, order and transaction together, and
        /// exceptions reach the caller.
        /// </summary>
        public static async Task<bool> WithdrawRequest(int orderId)
        {
            var now = DateTime2.Now;

            using (var db = new DBContext())
            {
                var order = await db.Orders.FirstOrDefaultAsync(x => x.Id == orderId);
                if (order == null) return false;
                // As in Topup, an accepted order is refused so that the balance is not debited
                // twice.
                if (order.OrderStatus == RequestState.FINISH)
                {
                    LogHelper.WriteLine($"Order '{orderId}' was already processed.");
                    return false;
                }
                var user = await db.Users.FirstOrDefaultAsync(x => x.Id == order.CustomerId);
                if (order == null || user == null) return false;

                // This is the promotion amount tied to the money being withdrawn; see
                // GetWithdrawPromotionValue.
                decimal promotionValue = await GetWithdrawPromotionValue(order.CustomerId, order.Price);
                // Example: with a PromotionBalance of 30,000 and a promotion to take back of
                // 50,000, the result is -20,000. The balance is then set to 0 and 20,000 is
                // recorded as lost. With a balance of 60,000, 10,000 remains and nothing is lost.
                decimal newPromoValue = user.PromotionBalance - promotionValue;

                user.AccountBalance -= order.Price;
                user.PromotionBalance = newPromoValue > 0 ? newPromoValue : 0;
                user.UpdateAt = now;
                user.NeedSync = true;

                order.PromotionValue = promotionValue;
                // PromotionValueLost is the part of the promotion that could not be taken back
                // because the promotion balance was too small. The transaction row repeats the
                // same figure.
                order.PromotionValueLost = newPromoValue >= 0 ? 0 : Math.Abs(newPromoValue);
                order.OrderStatus = RequestState.FINISH;
                order.ApprovedUserId = StaticData.User.Id;
                order.UpdateAt = now;
                order.NeedSync = true;

                var transaction = new Transaction
                {
                    TypeId = TransactionType.Withdraw,
                    UserId = StaticData.User.Id,
                    CustomerId = order.CustomerId,
                    Value = order.Price,
                    PromotionValue = promotionValue,
                    PromotionValueLost = newPromoValue >= 0 ? 0 : Math.Abs(newPromoValue),
                    OrderId = orderId,
                    CreateAt = now,
                    UpdateAt = now,
                    NeedSync = true,
                };
                db.Transactions.Add(transaction);

                // Writes the debit, the order status and the transaction row in one save, so they
                // are stored or fail together.
                await db.SaveChangesAsync();

                LogHelper.WriteLine($"Order '{order.Id}' completed. Transaction ID: {transaction.Id}");
                // The notification step has no catch of its own; an error here reaches the caller
                // after the withdrawal is already saved.
                var login = await db.Logins.FirstOrDefaultAsync(x => x.UserId == user.Id);
                if (login != null)
                {
                    var client = StaticData.ClientList.FirstOrDefault(x => x.Pc != null && x.Pc.MacAddress == login.PcMacAddress);
                    if (client != null)
                    {
                        // Đồng bộ số dư ở phía server (trong ClientList)
                        if (client.User != null && client.User.Id == user.Id)
                        {
                            client.User.AccountBalance = user.AccountBalance;
                            client.User.PromotionBalance = user.PromotionBalance;
                        }

                        // Gửi tin nhắn socket
                        var serverMsg = new SocketServerMessage
                        {
                            Type = SocketServerMessageType.Topup,
                            IsSuccess = true,
                            AccountBalance = user.AccountBalance,
                            PromotionBalance = user.PromotionBalance,
                        };
                        // The withdrawal uses the Topup message type to push the new totals to the
                        // client.
                        await SocketService.SendToAsync(client.Pc.IpAddress, serverMsg);
                    }
                }
                UpdateDataHelper.UpdateOrders(user.Id);

                return true;
            }
        }

        /// <summary>
        /// Moves a shop order to the given state. DOING takes the money and the stock and prints
        /// the receipt. FINISH records the BuyProduct transaction. Any other state only resends the
        /// notice.
        /// </summary>
        public static async Task<bool> BuyRequest(int orderId, int state)
        {
            // The timestamp is taken once, so every row changed by this call carries the same
            // UpdateAt and CreateAt.
            var now = DateTime2.Now;

            using (var db = new DBContext())
            {
                var order = await db.Orders.FirstOrDefaultAsync(x => x.Id == orderId);
                if (order == null) return false;
                var user = await db.Users.FirstOrDefaultAsync(x => x.Id == order.CustomerId);
                if (order == null || user == null) return false;

                // The order lines are loaded once, before the switch; only the DOING branch uses
                // them, to reduce stock.
                var orderDetails = await db.OrderDetails.Where(x => x.OrderId == order.Id).ToListAsync();

                switch (state)
                {
                    case RequestState.DOING:
                        // DOING applies only to a PENDING order. For any other status the branch
                        // does nothing, and the method still saves, notifies and returns true.
                        if (order.OrderStatus == RequestState.PENDING)
                        {
                            // The balance is charged only for the Balance payment method.
                            if (order.OrderPaymentMethodId == PaymentMethod.Balance)
                            {
                                user.AccountBalance -= order.Price;
                                user.UpdateAt = now;
                                user.NeedSync = true;
                                // Returning before any save leaves the debit and the NeedSync flag
                                // in a context that is disposed without saving, so nothing is
                                // stored. Example: a balance of 20,000 and a price of 50,000 gives
                                // -30,000, and the method returns false.
                                if (user.AccountBalance < 0) return false;
                            }

                            // Each line lowers its product's stock by the quantity ordered, and
                            // each product is loaded separately by id.
                            foreach (var od in orderDetails)
                            {
                                var product = await db.Products.FirstOrDefaultAsync(x => x.Id == od.ProductId);
                                if (product == null) continue;
                                // Order lines whose product no longer exists are skipped, and the
                                // order still becomes DOING.
                                product.DecreaseStock(od.Quantity);
                                product.UpdatedAt = now;
                                product.NeedSync = true;
                            }

                            order.OrderStatus = RequestState.DOING;
                            order.ApprovedUserId = StaticData.User.Id;
                            order.UpdateAt = now;
                            order.NeedSync = true;

                            // Saves the charge, the stock changes and the DOING status together,
                            // before the receipt is printed.
                            await db.SaveChangesAsync();
                            // The receipt is printed only after the DOING state is saved.
                            await PrintReceiptAsync(order);
                            LogHelper.WriteLine($"Order '{order.Id}' has changed its state to '{RequestState.DOING}'.");
                        }
                        break;
                    case RequestState.FINISH:
                        if (order.OrderStatus == RequestState.PENDING)
                        {
                            // A PENDING order is first taken through the DOING step in its own
                            // context and call, so it is charged and its stock is reduced exactly
                            // once. If that step fails, acceptance is abandoned.
                            if (!await RequestHelper.BuyRequest(orderId, RequestState.DOING)) return false;
                            // The order and the customer are reloaded so that this context sees
                            // the DOING status and the charged balance saved by the inner call.
                            // Without the reload the check below would still see PENDING, and the
                            // station would be sent the balance from before the charge.
                            await db.Entry(order).ReloadAsync();
                            await db.Entry(user).ReloadAsync();
                        }
                        // Orders that are already FINISH, or in any other state, pass through
                        // without a second transaction.
                        if (order.OrderStatus == RequestState.DOING)
                        {
                            // This point is reached either from an order that was already DOING or
                            // from a PENDING order just moved to DOING and reloaded above.
                            order.OrderStatus = RequestState.FINISH;
                            order.ApprovedUserId = StaticData.User.Id;
                            order.UpdateAt = now;
                            order.NeedSync = true;

                            // No money moves here: the charge was taken in the DOING step, and
                            // this row records the sale at the order price.
                            var transaction = new Transaction
                            {
                                TypeId = TransactionType.BuyProduct,
                                UserId = StaticData.User.Id,
                                CustomerId = order.CustomerId,
                                OrderId = order.Id,
                                Value = order.Price,
                                CreateAt = now,
                                UpdateAt = now,
                                NeedSync = true,
                            };
                            db.Transactions.Add(transaction);

                            await db.SaveChangesAsync();
                            LogHelper.WriteLine($"Order '{order.Id}' successfully paid. Transaction ID: {transaction.Id}");
                        }
                        break;
                }

                // Saves anything still pending; when the branches above have already saved, or
                // nothing changed, this writes nothing.
                await db.SaveChangesAsync();

                // The Buy notice is sent whatever state was requested, even when the order's
                // status did not allow a change.
                var login = await db.Logins.FirstOrDefaultAsync(x => x.UserId == user.Id);
                if (login != null)
                {
                    // Finds the customer's station by the MAC address of the PC in its login
                    // record, as the other methods do.
                    var client = StaticData.ClientList.FirstOrDefault(x => x.Pc != null && x.Pc.MacAddress == login.PcMacAddress);
                    if (client != null)
                    {
                        // Đồng bộ số dư ở phía server (trong ClientList)
                        if (client.User != null && client.User.Id == user.Id)
                        {
                            client.User.AccountBalance = user.AccountBalance;
                            client.User.PromotionBalance = user.PromotionBalance;
                        }

                        // Gửi tin nhắn socket
                        var serverMsg = new SocketServerMessage
                        {
                            Type = SocketServerMessageType.Buy,
                            IsSuccess = true,
                            AccountBalance = user.AccountBalance,
                            PromotionBalance = user.PromotionBalance,
                        };
                        await SocketService.SendToAsync(client.Pc.IpAddress, serverMsg);
                    }
                }
                // Order and product views are refreshed because this call may have changed stock.
                UpdateDataHelper.UpdateOrders(user.Id);
                UpdateDataHelper.UpdateProducts();

                // True means the order and customer were found and no early refusal happened, not
                // that the status changed.
                return true;
            }
        }

        /// <summary>
        /// Approves a combo purchase. It charges the price, reduces the stock of the bundled
        /// product if there is one, and creates a ComboLogin time window for the customer. It then
        /// records a BuyCombo transaction and marks the order FINISH. It returns false if the order
        /// is missing or already FINISH, or if the customer or combo is missing, or if the balance
        /// is too small.
        /// </summary>
        public static async Task<bool> BuyCombo(int orderId)
        {
            var now = DateTime2.Now;

            using (var db = new DBContext())
            {
                var order = await db.Orders.FirstOrDefaultAsync(x => x.Id == orderId);
                if (order == null) return false;
                // As in Topup, an accepted order is refused so that the combo is not charged
                // twice.
                if (order.OrderStatus == RequestState.FINISH)
                {
                    LogHelper.WriteLine($"Order '{orderId}' was already processed.");
                    return false;
                }
                var user = await db.Users.FirstOrDefaultAsync(x => x.Id == order.CustomerId);

                if (user == null) return false;

                // A ComboProductId of -1 means the combo has no bundled product, so no product is
                // loaded.
                var product = order.ComboProductId != -1 ? await db.Products.FirstOrDefaultAsync(x => x.Id == order.ComboProductId) : null;
                var combo = await db.Combos.FirstOrDefaultAsync(x => x.Id == order.ComboId);
                // A combo that no longer exists is refused before the charge is saved.
                if (combo == null) return false;

                // Refuses before any change when the charge would take the balance below zero.
                // Example: a balance of 40,000 and a price of 50,000 returns false.
                if (user.AccountBalance - order.Price < 0) return false;
                user.AccountBalance -= order.Price;
                user.UpdateAt = now;
                user.NeedSync = true;
                // The charge is saved on its own, ahead of the stock, ComboLogin, transaction and
                // status. A failure after this line leaves the charge stored while the order is
                // not yet FINISH.
                await db.SaveChangesAsync();

                if (product != null)
                {
                    product.DecreaseStock(1);
                    product.UpdatedAt = now;
                    product.NeedSync = true;
                    await db.SaveChangesAsync();
                    // A receipt is printed only when a bundled product was found; a combo without
                    // one prints nothing here.
                    await RequestHelper.PrintReceiptAsync(order);
                }

                // If neither branch below sets the window, it stays zero length, starting and
                // ending at now.
                DateTime beginTime = now;
                DateTime endTime = now;

                // BeginTime and EndTime are times of day. When the window does not cross midnight,
                // it is today's window whatever the time of purchase. Example: for 08:00–12:00, a
                // purchase at 13:00 still gets today from 08:00 to 12:00.
                if (combo.EndTime > combo.BeginTime)
                {
                    beginTime = now.Date.AddMinutes(combo.BeginTime.TotalMinutes);
                    endTime = now.Date.AddMinutes(combo.EndTime.TotalMinutes);
                }
                else
                {
                    // A window that crosses midnight, for example 22:00–06:00, bought at 23:00,
                    // runs from today at 22:00 to tomorrow at 06:00.
                    if (now.TimeOfDay > combo.BeginTime)
                    {
                        beginTime = now.Date.AddMinutes(combo.BeginTime.TotalMinutes);
                        endTime = now.AddDays(1).Date.AddMinutes(combo.EndTime.TotalMinutes);
                    }
                    else if (now.TimeOfDay < combo.EndTime)
                    {
                        // The same 22:00–06:00 window bought at 02:00 runs from yesterday at 22:00
                        // to today at 06:00. Bought at 12:00, neither case applies and the window
                        // stays zero length; equal begin and end times also land here.
                        beginTime = now.Subtract(TimeSpan.FromDays(1)).Date.AddMinutes(combo.BeginTime.TotalMinutes);
                        endTime = now.Date.AddMinutes(combo.EndTime.TotalMinutes);
                    }
                }

                var comboLogin = new ComboLogin
                {
                    ComboId = order.ComboId,
                    UserId = user.Id,
                    BeginTime = beginTime,
                    EndTime = endTime,
                };
                db.ComboLogins.Add(comboLogin);

                var transaction = new Transaction
                {
                    TypeId = TransactionType.BuyCombo,
                    UserId = StaticData.User.Id,
                    CustomerId = order.CustomerId,
                    Value = order.Price,
                    OrderId = orderId,
                    CreateAt = now,
                    UpdateAt = now,
                    NeedSync = true,
                };
                db.Transactions.Add(transaction);

                order.OrderStatus = RequestState.FINISH;
                order.ApprovedUserId = StaticData.User.Id;
                order.UpdateAt = now;
                order.NeedSync = true;

                // Saves the ComboLogin, the transaction row, the stock change and the FINISH
                // status together.
                await db.SaveChangesAsync();
                LogHelper.WriteLine($"Order '{order.Id}' successfully paid. Transaction ID: {transaction.Id}");

                var login = await db.Logins.FirstOrDefaultAsync(x => x.UserId == user.Id);
                if (login != null)
                {
                    var client = StaticData.ClientList.FirstOrDefault(x => x.Pc != null && x.Pc.MacAddress == login.PcMacAddress);
                    // Sends every window of this customer that covers now and belongs to a combo
                    // for the client PC's type, latest end first. The window just added is
                    // included only if it covers now. Unlike the other methods, the cached
                    // balances on the client's user are not updated here.
                    if (client != null)
                    {
                        // Lấy combo mới nhất được mua
                        var comboLogins = await db.ComboLogins
                            .Join(db.Combos, cbl => cbl.ComboId, cb => cb.Id, (cbl, cb) => new { cbl, cb })
                            .Where(pair => pair.cb.PersonalComputerTypeId == client.Pc.PersonalComputerTypeId && pair.cbl.UserId == user.Id && pair.cbl.BeginTime <= now && now <= pair.cbl.EndTime)
                            .Select(pair => pair.cbl).OrderByDescending(x => x.EndTime).ToListAsync();

                        // Gửi tin nhắn socket
                        var serverMsg = new SocketServerMessage
                        {
                            Type = SocketServerMessageType.Combo,
                            IsSuccess = true,
                            AccountBalance = user.AccountBalance,
                            PromotionBalance = user.PromotionBalance,
                            ComboLogins = comboLogins,
                        };
                        await SocketService.SendToAsync(client.Pc.IpAddress, serverMsg);
                    }
                }
                // Order and product views are refreshed because the bundled product's stock may
                // have changed.
                UpdateDataHelper.UpdateOrders(user.Id);
                UpdateDataHelper.UpdateProducts();

                return true;
            }
        }

        /// <summary>
        /// Cancels an order that is PENDING or DOING. If no reason is passed, a dialog asks staff
        /// for one, and the call stops with false if the dialog is not confirmed. A DOING order
        /// gets its Balance charge and its stock back.
        /// </summary>
        public static async Task<bool> CancelRequest(int orderId, string reason = "")
        {
            var now = DateTime2.Now;

            if (string.IsNullOrEmpty(reason))
            {
                var rejectForm = new RejectRequestForm();
                
                // ShowDialog returns a nullable bool, so both false and null count as a dismissed
                // dialog.
                if (rejectForm.ShowDialog() == true)
                {
                    reason = rejectForm.Reason;
                }
                else
                {
                    return false;
                }
            }

            using (var db = new DBContext())
            {
                var order = await db.Orders.FirstOrDefaultAsync(x => x.Id == orderId);
                if (order == null) return false;
                var user = await db.Users.FirstOrDefaultAsync(x => x.Id == order.CustomerId);
                if (order == null || user == null) return false;

                // This relies on the RequestState ordering. Any status after DOING, such as
                // FINISH, can no longer be cancelled.
                if (order.OrderStatus > RequestState.DOING) return false;

                // Only a DOING order has had its stock taken, and its price only with the Balance
                // payment method, so only a DOING order gets them back. A PENDING order just
                // changes status.
                if (order.OrderStatus == RequestState.DOING)
                {
                    if (order.OrderPaymentMethodId == PaymentMethod.Balance)
                    {
                        user.AccountBalance += order.Price;
                        user.UpdateAt = now;
                        user.NeedSync = true;
                    }

                    // Every line of the order gets its quantity back in stock; lines whose product
                    // no longer exists are skipped.
                    var products = await db.OrderDetails.Where(x => x.OrderId == orderId).ToListAsync();
                    foreach (var prod in products)
                    {
                        var product = await db.Products.FirstOrDefaultAsync(x => x.Id == prod.ProductId);
                        if (product != null)
                        {
                            product.IncreaseStock(prod.Quantity);
                            product.UpdatedAt = now;
                            product.NeedSync = true;
                        }
                    }
                }

                // The reason is saved on the order together with the CANCELED status and the
                // approving staff id.
                order.OrderStatus = RequestState.CANCELED;
                order.Reason = reason;
                order.ApprovedUserId = StaticData.User.Id;
                order.UpdateAt = now;
                order.NeedSync = true;

                // The refund, the restored stock and the new status are written in one save.
                await db.SaveChangesAsync();
                LogHelper.WriteLine($"Order '{orderId}' has been cancelled.");
                // Here the views are refreshed before the station is told, the reverse of the
                // order used by the approval methods.
                UpdateDataHelper.UpdateOrders(user.Id);
                UpdateDataHelper.UpdateProducts();

                var login = await db.Logins.FirstOrDefaultAsync(x => x.UserId == user.Id);
                if (login != null)
                {
                    var client = StaticData.ClientList.FirstOrDefault(x => x.Pc != null && x.Pc.MacAddress == login.PcMacAddress);
                    if (client != null)
                    {
                        // Đồng bộ số dư ở phía server (trong ClientList)
                        if (client.User != null && client.User.Id == user.Id)
                        {
                            client.User.AccountBalance = user.AccountBalance;
                            client.User.PromotionBalance = user.PromotionBalance;
                        }

                        // Gửi tin nhắn socket
                        var serverMsg = new SocketServerMessage
                        {
                            Type = SocketServerMessageType.Notice,
                            Notification = $"Đơn hàng #{orderId} đã bị huỷ! \nLý do: {reason}",
                        };
                        await SocketService.SendToAsync(client.Pc.IpAddress, serverMsg);
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Prints the receipt on every printer marked as the default service. Orders that are
        /// neither BuyCombo nor BuyProduct print nothing.
        /// </summary>
        public static void PrintReceipt(Order order)
        {
            var config = ConfigHelper.Load();
            // Only printers flagged as the default service are used. If there are none, the
            // details are still built but nothing is printed.
            var defautPrinter = config.Printers.Where(p => p.IsDefaultService == true).ToList();

            if (order.OrderTypeId == OrderType.BuyCombo)
            {
                using var db = new DBContext();
                var orderDetails = new List<OrderDetail>();

                // A combo receipt has a line for the combo at its full price, plus a line for the
                // bundled product at price 0 when that product still exists.
                orderDetails.Add(new OrderDetail
                {
                    ProductName = order.ComboName,
                    ProductPrice = order.Price,
                    Quantity = 1,
                });

                if (order.ComboProductId != -1)
                {
                    var product = db.Products.FirstOrDefault(x => x.Id == order.ComboProductId);
                    if (product != null)
                    {
                        orderDetails.Add(new OrderDetail
                        {
                            ProductName = product.Name,
                            ProductPrice = 0,
                            Quantity = 1,
                        });
                    }
                }

                var printer = new PrintJob(order, orderDetails);
                foreach (var item in defautPrinter)
                {
                    printer.PrintInvoice(item);
                }
            }
            else if (order.OrderTypeId == OrderType.BuyProduct)
            {
                using var db = new DBContext();
                // A product receipt prints the order lines stored in the database for this order.
                var orderDetails = db.OrderDetails.Where(x => x.OrderId == order.Id).ToList();

                var printer = new PrintJob(order, orderDetails);
                foreach (var item in defautPrinter)
                {
                    printer.PrintInvoice(item);
                }
            }
        }

        /// <summary>
        /// Does the same as PrintReceipt but reads the database asynchronously; PrintInvoice itself
        /// is still called synchronously for each printer. BuyRequest and BuyCombo use this
        /// version.
        /// </summary>
        public static async Task PrintReceiptAsync(Order order)
        {
            var config = ConfigHelper.Load();
            var defautPrinter = config.Printers.Where(p => p.IsDefaultService == true).ToList();

            if (order.OrderTypeId == OrderType.BuyCombo)
            {
                using var db = new DBContext();

                var orderDetails = new List<OrderDetail>();

                orderDetails.Add(new OrderDetail
                {
                    ProductName = order.ComboName,
                    ProductPrice = order.Price,
                    Quantity = 1,
                });

                if (order.ComboProductId != -1)
                {
                    var product = await db.Products.FirstOrDefaultAsync(x => x.Id == order.ComboProductId);
                    if (product != null)
                    {
                        orderDetails.Add(new OrderDetail
                        {
                            ProductName = product.Name,
                            ProductPrice = 0,
                            Quantity = 1,
                        });
                    }
                }

                var printer = new PrintJob(order, orderDetails);
                foreach (var item in defautPrinter)
                {
                    printer.PrintInvoice(item);
                }
            }
            else if (order.OrderTypeId == OrderType.BuyProduct)
            {
                using var db = new DBContext();
                var orderDetails = await db.OrderDetails.Where(x => x.OrderId == order.Id).ToListAsync();

                var printer = new PrintJob(order, orderDetails);
                foreach (var item in defautPrinter)
                {
                    printer.PrintInvoice(item);
                }
            }
        }

        /// <summary>
        /// One recent top-up in the withdrawal calculation: the money still counted as unwithdrawn,
        /// its remaining promotion, and promotion per unit of money. Withdrawals shrink Topup and
        /// Promo together as they use it up.
        /// </summary>
        private class TopupPerPromo
        {
            public decimal Topup { get; set; }
            public decimal Promo { get; set; }
            public decimal Rate { get; set; }
        }
        /// <summary>
        /// Works out how much promotion to take back for a withdrawal. It uses only top-ups and
        /// withdrawals with promotion from the last hour, and the newest top-ups are used up first.
        /// Earlier withdrawals first remove the promotion they already took back; the new
        /// withdrawal then uses up the remaining top-up money and adds up the matching promotion.
        /// </summary>
        private static async Task<decimal> GetWithdrawPromotionValue(int customerId, decimal withdrawValue)
        {
            var now = DateTime2.Now;
            decimal promoVal = default;
            using (var db = new DBContext())
            {
                // Sorting by CreateAt from oldest to newest means the pushes below leave the
                // newest top-up on top of the stack.
                var allTrans = await db.Transactions.Where(x => x.CustomerId == customerId && (x.TypeId == TransactionType.Topup || x.TypeId == TransactionType.Withdraw)).OrderBy(x => x.CreateAt).ToListAsync();

                // A top-up older than one hour, or one that earned no promotion, is never taken
                // into account, so withdrawing it takes back nothing.
                var topUpTrans = allTrans.Where(x => now.Subtract(x.CreateAt).TotalHours < 1 && x.TypeId == TransactionType.Topup && x.PromotionValue > 0).ToList();
                var withdrawTrans = allTrans.Where(x => now.Subtract(x.CreateAt).TotalHours < 1 && x.TypeId == TransactionType.Withdraw && x.PromotionValue > 0).ToList();

                Stack<TopupPerPromo> topup_per_promo = new();
                foreach (var tran in topUpTrans)
                {
                    // Rate is promotion per unit of money. Example: a 100,000 top-up with 10,000
                    // promotion has a rate of 0.1.
                    var model = new TopupPerPromo
                    {
                        Topup = tran.Value,
                        Promo = tran.PromotionValue,
                        Rate = tran.PromotionValue / tran.Value,
                    };
                    topup_per_promo.Push(model);
                }
                // Each earlier withdrawal removes the promotion it took back from the newest
                // top-ups first. Example: with (100,000, 10,000, 0.1) on top and 4,000 already
                // taken, the promotion drops to 6,000 and the money to 6,000 / 0.1 = 60,000, and
                // the entry goes back on the stack.
                foreach (var tran in withdrawTrans)
                {
                    decimal withdrawPromo = tran.PromotionValue;
                    while (withdrawPromo > 0 && topup_per_promo.Count > 0)
                    {
                        var model = topup_per_promo.Pop();
                        // A top-up whose promotion is fully used is dropped, and the rest of the
                        // amount moves on to the next older one.
                        if (withdrawPromo >= model.Promo)
                        {
                            withdrawPromo -= model.Promo;
                        }
                        else
                        {
                            model.Promo -= withdrawPromo;
                            model.Topup = model.Promo / model.Rate;
                            topup_per_promo.Push(model);
                            withdrawPromo = default;
                        }
                    }
                }

                // Example continuing: withdrawing 80,000 takes the whole (60,000, 6,000) entry,
                // leaving 20,000 and a total of 6,000. A next entry of (50,000, 5,000, 0.1) is
                // used in part: 20,000 × 0.1 = 2,000, so 8,000 is returned. With an empty stack
                // the result is 0.
                while (withdrawValue > 0 && topup_per_promo.Count > 0)
                {
                    var model = topup_per_promo.Pop();

                    if (withdrawValue >= model.Topup)
                    {
                        withdrawValue -= model.Topup;
                        promoVal += model.Promo;
                    }
                    else
                    {
                        // The partly used top-up is pushed back only for this loop; the stack is
                        // local and nothing is written back to the database.
                        model.Topup -= withdrawValue;
                        var promoOfRate = withdrawValue * model.Rate;
                        model.Promo -= promoOfRate;
                        topup_per_promo.Push(model);
                        promoVal += promoOfRate;
                        withdrawValue = default;
                    }
                }
            }
            return promoVal;
        }
    }
}
