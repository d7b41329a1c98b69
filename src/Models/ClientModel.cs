/*
 * Holds the state of one client PC: its machine, status, signed-in user, session start and chat
 * window. It works out money figures from these each time they are read. RemainingTime converts
 * the user's account balance plus promotion balance into hours at the PC type's hourly price. It
 * then adds what is left of the user's latest active combo, which GetComboEndTime looks up in the
 * database. UsedMoney charges the elapsed session time at the same price, capped at that combined
 * balance.
 */
using SelraNor.Classes;
using SelraNor.Enums;
using SelraNor.Helpers;
using SelraNor.Services;
using SelraNor.Views;
using System;
using System.Linq;

namespace SelraNor.Models
{
    public class ClientModel
    {
        private PersonalComputer pc;
        public PersonalComputer Pc
        {
            get => pc;
            set => pc = value;
        }
        private ClientStatus status;
        public ClientStatus Status
        {
            get => status;
            set => status = value;
        }
        private User user;
        public User User
        {
            get => user;
            set => user = value;
        }
        private DateTime? startTime;
        public DateTime? StartTime
        {
            get => startTime;
            set => startTime = value;
        }

        public TimeSpan? RemainingTime
        {
            get
            {
                if (User != null)
                {
                    decimal pricePerHour = Pc.PersonalComputerType.Price;
                    decimal btd = User.AccountBalance + User.PromotionBalance;
                    // Example: balance 50,000 at 10,000 per hour gives 5 hours. A price of 0 or
                    // less is free, as the charging treats it, and takes the cap below.
                    decimal timeRemainingHours = pricePerHour > 0 ? btd / pricePerHour : 1000;

                    if (timeRemainingHours >= 1000)
                    {
                        // A balance worth 1000 hours or more, or any free PC, reports 59999
                        // minutes (just under 1000 hours) and skips the combo lookup.
                        return TimeSpan.FromMinutes(59999);
                    }
                    var comboEndTime = GetComboEndTime();
                    // Example: 25,000 at 10,000 per hour is 2.5 hours; with a combo ending 30
                    // minutes from now the result is 3 hours.
                    return TimeSpan.FromHours((double)timeRemainingHours).Add(comboEndTime);
                }
                else
                {
                    return null;
                }
            }
        }

        private ChatForm chatForm;
        public ChatForm ChatForm
        {
            get => chatForm;
            set => chatForm = value;
        }

        private decimal? usedMoney = null;
        public decimal? UsedMoney
        {
            get
            {
                // RemainingTime is null only when User is null, but reading it here still runs its
                // combo query on every read.
                if (User != null && RemainingTime != null && StartTime != null)
                {
                    DateTime currentTime = DateTime2.Now;
                    TimeSpan timeUsed = currentTime.Subtract(StartTime.Value);

                    decimal pricePerHour = Pc.PersonalComputerType.Price;
                    decimal totalCost = (decimal)timeUsed.TotalHours * pricePerHour;

                    // Example: 90 minutes at 10,000 per hour costs 15,000, but a combined balance
                    // of 12,000 caps the result at 12,000.
                    usedMoney = Math.Min(totalCost, User.AccountBalance + User.PromotionBalance);

                    return usedMoney;
                }
                else
                {
                    // Returns 0, not null, when there is no user or no start time.
                    return 0;
                }
            }
        }
        private TimeSpan GetComboEndTime()
        {
            try
            {
                var currentTime = DateTime2.Now;
                using (var db = new DBContext())
                {
                    // Only combos for this PC's type and this user whose window contains the
                    // current time qualify; the one ending last is chosen.
                    var query = (from cbl in db.ComboLogins
                                 join cb in db.Combos on cbl.ComboId equals cb.Id
                                 where cb.PersonalComputerTypeId == Pc.PersonalComputerTypeId
                                       && cbl.UserId == User.Id
                                       && cbl.BeginTime <= currentTime
                                       && currentTime <= cbl.EndTime
                                 select cbl).OrderByDescending(x => x.EndTime);
                    var combo = query.FirstOrDefault();
                    if (combo != null)
                    {
                        return combo.EndTime.Subtract(currentTime);
                    }
                    return TimeSpan.Zero;
                }
            }
            catch
            {
                // Any database failure counts as no combo, so RemainingTime falls back to the
                // balance alone.
                return TimeSpan.Zero;
            }
        }
        /// <summary>
        /// Copies only the stored properties; RemainingTime and UsedMoney are computed again from
        /// them on the copy.
        /// </summary>
        public ClientModel Clone()
        {
            ClientModel client = new ClientModel();
            client.Pc = this.Pc;
            client.Status = this.Status;
            client.User = this.User;
            client.StartTime = this.StartTime;
            client.ChatForm = this.ChatForm;
            return client;
        }
    }
}
