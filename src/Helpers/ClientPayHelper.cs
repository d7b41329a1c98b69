/*
 * Bills logged-in client PCs for the time used since their last charge, using one database
 * transaction per client. Pay and PayAsync each reload the user and login row. They count billable
 * minutes from the newest system log for the PC's IP address and price them at the PC type's
 * hourly rate. The fee comes first from the promotion balance and then from the account balance.
 * After the commit, the PC gets either a Logout or an UpdateBalance socket message. PayAll and
 * PayAllAsync run this in turn for each ONLINE entry in StaticData.ClientList; only the
 * synchronous path checks for combos.
 */
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Enums;
using SelraNor.Models;
using SelraNor.Models.SocketModel;
using SelraNor.Services;
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace SelraNor.Helpers
{
    public class ClientPayHelper
    {
        /// <summary>
        /// Charges one client synchronously. Returns at once if the client, its Pc or its User is
        /// null, and sends Logout if the user or their login row no longer exists. Exceptions
        /// inside the transaction end in a rollback and are not rethrown, so callers get no error
        /// signal.
        /// </summary>
        public static void Pay(ClientModel client)
        {
            if (client == null || client.Pc == null || client.User == null) return;

            using (var db = new DBContext())
            {
                // Get user from DB
                var user = db.Users.FirstOrDefault(x => x.Id == client.User.Id);
                if (user == null)
                {
                    // User already delete => logout
                    var servermsg = new SocketServerMessage() { Type = SocketServerMessageType.Logout };
                    SocketService.SendTo(client.Pc.IpAddress, servermsg);
                    return;
                }

                // The login is matched by user id only, not by PC, so a login row from any machine
                // lets billing go on here.
                Login login = db.Logins.FirstOrDefault(x => x.UserId == user.Id);
                if (login == null)
                {
                    // User already logout in other PC/manual mode => logout
                    var servermsg = new SocketServerMessage() { Type = SocketServerMessageType.Logout };
                    SocketService.SendTo(client.Pc.IpAddress, servermsg);
                    return;
                }

                // Captured once so that the combo window, the minute count and every LastPay
                // assignment use the same instant.
                var now = DateTime2.Now;
                using (var trans = db.Database.BeginTransaction())
                {
                    try
                    {
                        #region Calculation
                        // The first pass for a login only stamps LastPay and charges nothing, so
                        // billing starts from the next call.
                        if (login.LastPay == null)
                        {
                            login.LastPay = now;
                            db.SaveChanges();
                            trans.Commit();
                            return;
                        }

                        // Admin => skip
                        if (user.UserRoleId == UserRoleType.Admin)
                        {
                            // Admins are never charged, and the rollback leaves LastPay and the
                            // system log untouched.
                            trans.Rollback();
                            return;
                        }

                        // Active combo of this user for this PC type
                        var combo = (from cbl in db.ComboLogins
                                     join cb in db.Combos on cbl.ComboId equals cb.Id
                                     where cb.PersonalComputerTypeId == client.Pc.PersonalComputerTypeId
                                           && cbl.UserId == user.Id
                                           && cbl.BeginTime <= now && now <= cbl.EndTime
                                     select cbl).OrderByDescending(x => x.EndTime).FirstOrDefault();

                        // The newest log row for this IP, by highest Id, gives the EnterDateTime
                        // and TimeUsed that define the minutes being billed.
                        var syslog = db.SystemLogs
                                        .Where(x => x.IpAddress == client.Pc.IpAddress)
                                        .OrderByDescending(x => x.Id).FirstOrDefault();

                        // EnterDateTime -> now
                        var span = now.Subtract(syslog.EnterDateTime);
                        // Floor drops partial minutes, so 95.8 elapsed minutes count as 95.
                        var mins = (int)Math.Floor(span.TotalMinutes);
                        // `??` binds looser than `-`, so this is (mins - TimeUsed) ?? 0, and a
                        // null TimeUsed gives 0 minutes, not mins. Example: entered 95 minutes ago
                        // with TimeUsed 60 gives 35 billable minutes.
                        decimal usedMinutes = mins - syslog.TimeUsed ?? 0;

                        // A combo covers the charge only if its window contains now and LastPay is
                        // not earlier than its BeginTime. Time that started before the combo began
                        // still goes through normal billing. When covered, LastPay jumps to now
                        // and UpdateTimeSystemLog runs instead of any balance change.
                        if (combo != null && login.LastPay.Value >= combo.BeginTime)
                        {
                            // Covered by combo => no charge
                            SystemHelper.UpdateTimeSystemLog(client.Pc.IpAddress);
                            login.LastPay = now;
                            db.SaveChanges();
                            trans.Commit();
                            client.User = user;
                            return;
                        }

                        // Nothing billable yet. The commit closes the transaction with no changes
                        // and LastPay stays where it is, so the minutes carry over to the next
                        // call.
                        if (usedMinutes <= 0)
                        {
                            trans.Commit();
                            return;
                        }

                        // Calculate fee
                        decimal hourPrice = 0;
                        // A missing PC type leaves hourPrice at 0, which the next check treats as
                        // free.
                        if (client.Pc.PersonalComputerType != null)
                            hourPrice = client.Pc.PersonalComputerType.Price;
                        // Free time moves LastPay to now with no balance change and no socket
                        // message.
                        if (hourPrice <= 0)
                        {
                            // 0 => free
                            login.LastPay = now;
                            db.SaveChanges();
                            trans.Commit();
                            return;
                        }

                        // Rounded to whole units, with .5 going up (2.5 becomes 3). Example:
                        // hourPrice 10 and 35 minutes give 10/60 ≈ 0.1667 × 35 ≈ 5.83, which
                        // rounds to 6.
                        decimal pricePerMinute = hourPrice / 60;
                        decimal fee = Math.Round(pricePerMinute * usedMinutes, 0, MidpointRounding.AwayFromZero);

                        // Charge
                        if (fee <= 0)
                        {
                            // fee <= 0 => skip
                            login.LastPay = now;
                            db.SaveChanges();
                            trans.Commit();
                            return;
                        }

                        // Tracks the part of the fee not yet paid as it moves through the charge
                        // order below.
                        decimal remainFee = fee;
                        #endregion

                        #region Charge order
                        // 3) Promotion balance
                        if (user.PromotionBalance > 0)
                        {
                            // Promotion balance pays first, capped at the fee. Example: fee 6 with
                            // promotion 4 gives fromPromo 4 and remainFee 2. Promotion amounts go
                            // in UpdateSystemLog's fourth argument, and account amounts in its
                            // third.
                            decimal fromPromo = Math.Min(user.PromotionBalance, remainFee);
                            user.PromotionBalance -= fromPromo;
                            remainFee -= fromPromo;

                            // Log promo
                            SystemHelper.UpdateSystemLog(
                                client.Pc.IpAddress,
                                client.Pc.PersonalComputerType.Price,
                                0,
                                fromPromo
                            );
                        }

                        // 4) If remainFee > 0 => debit Account
                        if (remainFee > 0)
                        {
                            // The account balance takes the rest. Example: account 1 with
                            // remainFee 2 gives -1, so a debt of 1 goes to the log call and the
                            // account is floored at 0. The unpaid part is not kept on the user.
                            user.AccountBalance -= remainFee;
                            if (user.AccountBalance < 0)
                            {
                                // Account < 0 => we create debt
                                decimal debt = -user.AccountBalance;

                                // Log debt
                                SystemHelper.UpdateSystemLog(
                                    client.Pc.IpAddress,
                                    client.Pc.PersonalComputerType.Price,
                                    debt,
                                    0
                                );
                                // Account = 0
                                user.AccountBalance = 0;
                            }
                            else
                            {
                                // Log account
                                SystemHelper.UpdateSystemLog(
                                    client.Pc.IpAddress,
                                    client.Pc.PersonalComputerType.Price,
                                    remainFee,
                                    0
                                );
                            }
                        }

                        if (user.PromotionBalance < 0) // safety
                            user.PromotionBalance = 0;


                        // 5) Update LastPay
                        login.LastPay = login.LastPay.Value.AddMinutes((double)usedMinutes);
                        // 6) Update syslog - Clear price because synced to balance user
                        SystemHelper.UpdateSystemLog(
                            client.Pc.IpAddress,
                            client.Pc.PersonalComputerType.Price,
                            0,
                            0
                        );

                        // LastPay, set just above, moves forward by exactly usedMinutes rather
                        // than to now. UpdateAt and NeedSync are set only on this charged path;
                        // the free and combo paths save LastPay alone.
                        user.UpdateAt = now;
                        user.NeedSync = true;

                        // Save
                        db.SaveChanges();
                        // Balances are committed before the client is sent any message about them.
                        trans.Commit();

                        // Replaces the in-memory user with the freshly loaded entity so the client
                        // list carries the new balances.
                        client.User = user;
                        // 7) If balance <= 0 send logout
                        if (client.User != null)
                        {
                            decimal totalBalance = user.AccountBalance + user.PromotionBalance;
                            // Example: after a debt the account is floored at 0, so with no
                            // promotion left the total is 0 and the PC is logged out. A positive
                            // total sends both balances instead.
                            if (totalBalance <= 0)
                            {
                                var serverMsg = new SocketServerMessage() { Type = SocketServerMessageType.Logout };
                                SocketService.SendTo(client.Pc.IpAddress, serverMsg);
                            }
                            else
                            {
                                var serverMsg = new SocketServerMessage()
                                {
                                    Type = SocketServerMessageType.UpdateBalance,
                                    IsSuccess = true,
                                    AccountBalance = user.AccountBalance,
                                    PromotionBalance = user.PromotionBalance
                                };
                                SocketService.SendTo(client.Pc.IpAddress, serverMsg);
                            }
                        }
                        #endregion
                    }
                    catch
                    {
                        // Covers any exception in the try block. The exception is discarded after
                        // the rollback.
                        trans.Rollback();
                    }
                }
            }
        }

        /// <summary>
        /// Sends the same Logout message that the branches above build inline.
        /// </summary>
        private static void SendLogout(string ipAddress)
        {
            var msg = new SocketServerMessage() { Type = SocketServerMessageType.Logout };
            SocketService.SendTo(ipAddress, msg);
        }

        /// <summary>
        /// Clients are billed sequentially, each with its own DB context, and entries that are not
        /// ONLINE are skipped.
        /// </summary>
        public static void PayAll()
        {
            foreach (var client in StaticData.ClientList)
                if (client.Status == ClientStatus.ONLINE)
                    Pay(client);
        }
        /// <summary>
        /// Same flow as Pay without the combo lookup, so combo time is billed normally. The user
        /// lookup and most sends are awaited, but the login query, the login-missing Logout send
        /// and the system log query run synchronously.
        /// </summary>
        public static async Task PayAsync(ClientModel client)
        {
            if (client == null || client.Pc == null || client.User == null) return;
            using (var db = new DBContext())
            {
                // Get user from DB
                var user = await db.Users.FirstOrDefaultAsync(x => x.Id == client.User.Id);
                if (user == null)
                {
                    // User already delete => logout
                    var serverMsg = new SocketServerMessage() { Type = SocketServerMessageType.Logout };
                    await SocketService.SendToAsync(client.Pc.IpAddress, serverMsg);
                    return;
                }

                Login login = db.Logins.FirstOrDefault(x => x.UserId == user.Id);
                if (login == null)
                {
                    // User already logout in other PC/manual mode => logout
                    var serverMsg = new SocketServerMessage() { Type = SocketServerMessageType.Logout };
                    SocketService.SendTo(client.Pc.IpAddress, serverMsg);
                    return;
                }

                var now = DateTime2.Now;
                using (var trans = db.Database.BeginTransaction())
                {
                    try
                    {
                        #region Calculation
                        if (login.LastPay == null)
                        {
                            login.LastPay = now;
                            db.SaveChanges();
                            trans.Commit();
                            return;
                        }

                        // Admin => skip
                        if (user.UserRoleId == UserRoleType.Admin)
                        {
                            trans.Rollback();
                            return;
                        }

                        var syslog = db.SystemLogs
                                        .Where(x => x.IpAddress == client.Pc.IpAddress)
                                        .OrderByDescending(x => x.Id).FirstOrDefault();

                        // EnterDateTime -> now
                        var span = now.Subtract(syslog.EnterDateTime);
                        var mins = (int)Math.Floor(span.TotalMinutes);
                        decimal usedMinutes = mins - syslog.TimeUsed ?? 0;
                        // Without a combo check, nothing between the admin check and the fee
                        // calculation can exempt billable minutes.
                        if (usedMinutes <= 0)
                        {
                            trans.Commit();
                            return;
                        }

                        // Calculate fee
                        decimal hourPrice = 0;
                        if (client.Pc.PersonalComputerType != null)
                            hourPrice = client.Pc.PersonalComputerType.Price;
                        if (hourPrice <= 0)
                        {
                            // 0 => free
                            login.LastPay = now;
                            db.SaveChanges();
                            trans.Commit();
                            return;
                        }

                        decimal pricePerMinute = hourPrice / 60;
                        decimal fee = Math.Round(pricePerMinute * usedMinutes, 0, MidpointRounding.AwayFromZero);

                        // Charge
                        if (fee <= 0)
                        {
                            // fee <= 0 => skip
                            login.LastPay = now;
                            db.SaveChanges();
                            trans.Commit();
                            return;
                        }

                        decimal remainFee = fee;

                        #endregion
                        #region Chargeorder
                        // 3) Promotion balance
                        if (user.PromotionBalance > 0)
                        {
                            decimal fromPromo = Math.Min(user.PromotionBalance, remainFee);
                            user.PromotionBalance -= fromPromo;
                            remainFee -= fromPromo;

                            // Log promo
                            SystemHelper.UpdateSystemLog(
                                client.Pc.IpAddress,
                                client.Pc.PersonalComputerType.Price,
                                0,
                                fromPromo
                            );
                        }

                        // 4) If remainFee > 0 => debit Account
                        if (remainFee > 0)
                        {
                            user.AccountBalance -= remainFee;
                            if (user.AccountBalance < 0)
                            {
                                // Account < 0 => we create debt
                                decimal debt = -user.AccountBalance;

                                // Log debt
                                SystemHelper.UpdateSystemLog(
                                    client.Pc.IpAddress,
                                    client.Pc.PersonalComputerType.Price,
                                    debt,
                                    0
                                );
                                // Account = 0
                                user.AccountBalance = 0;
                            }
                            else
                            {
                                // Log account
                                SystemHelper.UpdateSystemLog(
                                    client.Pc.IpAddress,
                                    client.Pc.PersonalComputerType.Price,
                                    remainFee,
                                    0
                                );
                            }
                        }

                        if (user.PromotionBalance < 0) // safety
                            user.PromotionBalance = 0;

                        // 5) Update LastPay
                        login.LastPay = login.LastPay.Value.AddMinutes((double)usedMinutes);
                        // 6) Update syslog - Clear price because synced to balance user
                        SystemHelper.UpdateSystemLog(
                            client.Pc.IpAddress,
                            client.Pc.PersonalComputerType.Price,
                            0,
                            0
                        );

                        user.UpdateAt = now;
                        user.NeedSync = true;

                        // Save
                        db.SaveChanges();
                        trans.Commit();

                        client.User = user;
                        // 7) If balance <= 0 send logout
                        if (client.User != null)
                        {
                            decimal totalBalance = user.AccountBalance + user.PromotionBalance;
                            if (totalBalance <= 0)
                            {
                                var serverMsg = new SocketServerMessage() { Type = SocketServerMessageType.Logout };
                                await SocketService.SendToAsync(client.Pc.IpAddress, serverMsg);
                            }
                            else
                            {
                                var serverMsg = new SocketServerMessage()
                                {
                                    Type = SocketServerMessageType.UpdateBalance,
                                    IsSuccess = true,
                                    AccountBalance = user.AccountBalance,
                                    PromotionBalance = user.PromotionBalance
                                };
                                await SocketService.SendToAsync(client.Pc.IpAddress, serverMsg);
                            }
                        }
                        #endregion
                    }
                    catch
                    {
                        trans.Rollback();
                    }
                }
            }
        }
        /// <summary>
        /// Each PayAsync is awaited before the next starts, so clients are billed one at a time,
        /// not concurrently.
        /// </summary>
        public static async Task PayAllAsync()
        {
            foreach (var client in StaticData.ClientList)
                if (client.Status == ClientStatus.ONLINE)
                    await PayAsync(client);
        }
    }
}
