/*
 * Shows finished and cancelled orders in a paged grid, filtered by an update-date range and by a
 * text match on customer name, order type name or approving user name. GetData is the single load
 * path. Button clicks, the Enter key, page navigation, the Loaded event and a 60-second timer all
 * call it, and it queries on a pool thread and hands totals and rows back to the UI thread. The
 * page, totalPage and step fields are shared between those handlers and the load, and loadId makes
 * an older load drop its results once a newer one has started. Asking for detail on a selected row
 * opens a dialog chosen by that row's order type.
 */
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Helpers;
using SelraNor.Models;
using SelraNor.Views.Transactions;
using SelraNor.Enums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelraNor.Views
{
    public partial class TransactionControl : UserControl
    {
        /// <summary>
        /// Bound once as the grid's ItemsSource in the constructor; later loads clear and refill
        /// this same instance instead of replacing it, so the binding stays in place.
        /// </summary>
        private ObservableCollection<TempModel> dgList = new ObservableCollection<TempModel>();

        public TransactionControl()
        {
            InitializeComponent();
            // The dictionary entries bind as KeyValuePair items, so Key is the selected value and
            // Value is the shown label; GetData chooses its filter from SelectedIndex, not from
            // the key.
            cbFilterType.SelectedValuePath = "Key";
            cbFilterType.DisplayMemberPath = "Value";
            Dictionary<int, string> filterType = new Dictionary<int, string>()
            {
                { 0,"Tên người dùng" },
                { 1,"Loại" },
                { 2,"Nhân viên" }
            };
            cbFilterType.ItemsSource = filterType;
            cbFilterType.SelectedIndex = 0;
            dgTransactionList.ItemsSource = dgList;
            // Defaults the range to yesterday through today; GetData widens these dates to the
            // start of the first day and the end of the last.
            dpStartDate.SelectedDate = DateTime2.Now.AddDays(-1);
            dpEndDate.SelectedDate = DateTime2.Now;
            txtCurrentPage.Text = page.ToString();
            txtTotalPage.Text = totalPage.ToString();
            // A missing or unreadable setting leaves step at its default of 25 rows per page.
            try { step = Config.GetDecimal("UI", "TransactionPageSize"); } catch { }

            // The timer lives in a shared static slot, so each new instance stops and replaces the
            // previous one. It refreshes every 60 seconds, and Elapsed fires on a pool thread,
            // hence the Dispatcher.Invoke.
            StaticTimer.TransactionControlMainTmr?.Stop();
            StaticTimer.TransactionControlMainTmr = new System.Timers.Timer();
            StaticTimer.TransactionControlMainTmr.Interval = 60 * 1000d;
            StaticTimer.TransactionControlMainTmr.AutoReset = true;
            StaticTimer.TransactionControlMainTmr.Elapsed += (s, ev) => { Dispatcher.Invoke(() => GetData()); };
            StaticTimer.TransactionControlMainTmr.Start();
        }

        /// <summary>
        /// The first load happens here, because the timer's first tick comes only 60 seconds after
        /// construction.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            GetData();
        }

        private void btnReload_Click(object sender, RoutedEventArgs e)
        {
            // Resets the dates and filter text to their defaults but keeps the current page and
            // filter type; GetData clamps the page if the new result has fewer pages.
            dpStartDate.SelectedDate = DateTime2.Now.AddDays(-1);
            dpEndDate.SelectedDate = DateTime2.Now;
            txtFilterValue.Text = "";
            GetData();
        }
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            GetData();
        }
        private void txtFilterValue_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Raising the routed Click event makes Enter run the same handler as the Search
                // button.
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Page values are decimals so they divide directly by step in GetData; they are shown with
        /// the G0 format.
        /// </summary>
        private decimal page = 1;
        private decimal totalPage = 1;
        private decimal step = 25;
        // Counts the loads started on the UI thread; only the latest one fills the grid.
        private int loadId = 0;
        private void txtCurrentPage_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                // Only a number from 1 to totalPage confirmed with Enter changes the page; any
                // other text is replaced by the current page.
                if (decimal.TryParse(txtCurrentPage.Text, out decimal p) && p >= 1 && p <= totalPage)
                {
                    page = p;
                    GetData();
                }
                else
                {
                    txtCurrentPage.Text = page.ToString("G0");
                }
            }
        }
        private void btnPreviousPage_Click(object sender, RoutedEventArgs e)
        {
            // The bound check keeps page at 1 or above; the text box is rewritten even when
            // nothing changes, which also discards an unconfirmed edit.
            if (page - 1 >= 1) { page--; GetData(); }
            txtCurrentPage.Text = page.ToString("G0");
        }
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            if (page + 1 <= totalPage) { page++; GetData(); }
            txtCurrentPage.Text = page.ToString("G0");
        }
        private void btnDetail_Click(object sender, RoutedEventArgs e)
        {
            // Both detail entry points require a selected row before OpenDetail reads it.
            if (dgTransactionList.SelectedIndex < 0) return;
            OpenDetail();
        }
        private void dgTransactionList_RowDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dgTransactionList.SelectedIndex < 0) return;
            OpenDetail();
        }
        private void GetData()
        {
            // All control values are read here on the UI thread, because the pool-thread work
            // below must not touch controls.
            DateTime? startTime = null, endTime = null;
            var textSearch = txtFilterValue.Text.ToLower();
            var filterType = cbFilterType.SelectedIndex;
            if (dpStartDate.SelectedDate != null) startTime = DateTime2.StartOfDay(dpStartDate.SelectedDate.Value);
            if (dpEndDate.SelectedDate != null) endTime = DateTime2.EndOfDay(dpEndDate.SelectedDate.Value);
            // Incremented before the task starts, so the captured id stays the newest until
            // another GetData call runs.
            var id = ++loadId;

            {
                // The query runs off the UI thread, and every control, collection or page field
                // change is marshalled back through Dispatcher.Invoke. The rows are swapped in one
                // Invoke, so overlapping calls from the timer and buttons never mix their rows.
                Task.Run(() =>
                {
                    var db = new DBContext();
                    // Only FINISH and CANCELED orders are listed; the date bounds apply to
                    // UpdateAt, the same field used for ordering below.
                    var raw = db.Orders.Where(x => new int[] { RequestState.FINISH, RequestState.CANCELED }.Contains(x.OrderStatus));
                    if (startTime != null) raw = raw.Where(order => order.UpdateAt >= startTime);
                    if (endTime != null) raw = raw.Where(order => order.UpdateAt <= endTime);
                    if (!string.IsNullOrWhiteSpace(textSearch))
                    {
                        // Each filter keeps an order when a matching user or order type exists.
                        // The search text was lowered once and the field is lowered inside the
                        // query, giving a case-insensitive contains match. Filter 2 matches the
                        // approving user and leaves out orders with no ApprovedUserId.
                        if (filterType == 0) raw = raw.Where(order => db.Users.FirstOrDefault(user => user.Id == order.CustomerId && user.UserName.ToLower().Contains(textSearch)) != null);
                        if (filterType == 1) raw = raw.Where(order => db.OrderTypes.FirstOrDefault(type => type.Id == order.OrderTypeId && type.Name.ToLower().Contains(textSearch)) != null);
                        if (filterType == 2) raw = raw.Where(order => db.Users.FirstOrDefault(user => order.ApprovedUserId.HasValue && user.Id == order.ApprovedUserId && user.UserName.ToLower().Contains(textSearch)) != null);
                    }
                    // Example: 60 matching rows with step 25 give Ceiling(2.4) = 3 pages; zero
                    // rows give 0, which is raised to 1 so the page box never shows 0.
                    var pages = Math.Ceiling(raw.Count() / step);
                    if (pages < 1) pages = 1;
                    decimal curPage = 1;
                    // Dispatcher.Invoke blocks until the UI thread runs the delegate, so curPage
                    // is set before skip is computed; if this load has been overtaken, curPage
                    // stays 1 and the final Invoke discards the rows anyway.
                    Dispatcher.Invoke(() =>
                    {
                        // A load overtaken by a later search or page click changes neither the
                        // page fields nor the grid.
                        if (id != loadId) return;
                        totalPage = pages;
                        txtTotalPage.Text = totalPage.ToString("G0");
                        // Clamps page when a new search returns fewer pages, before skip is
                        // computed from it. The page is read here on the UI thread, where the
                        // page buttons change it.
                        if (page > totalPage) { page = totalPage; txtCurrentPage.Text = page.ToString("G0"); }
                        curPage = page;
                    });
                    // Example: page 3 with step 25 gives skip 50 and take 25, which is rows 51 to
                    // 75 in newest-first order.
                    var skip = Convert.ToInt32((curPage - 1) * step);
                    var take = Convert.ToInt32(step);
                    var list = raw.OrderByDescending(x => x.UpdateAt).Skip(skip).Take(take).ToList();

                    var rows = new List<TempModel>();
                    foreach (var order in list)
                    {
                        try
                        {
                            User user;
                            // Orders without an approver get a new empty User, so EmployeeName
                            // takes whatever a fresh User holds.
                            if (order.ApprovedUserId != null) user = db.Users.First(x => x.Id == order.ApprovedUserId); else user = new User();
                            // A row is skipped unless its approver is the signed-in user or the
                            // signed-in user's role id is lower than Staff.
                            if (user.Id != StaticData.User.Id && !(StaticData.User.UserRoleId < UserRoleType.Staff))
                            {
                                continue;
                            }
                            // Type and payment method names are looked up per row with First, so a
                            // missing lookup throws; the catch around the row drops just that
                            // order and the loop goes on.
                            var model = new TempModel()
                            {
                                Id = order.Id,
                                PCName = order.PcName,
                                UserName = order.Username,
                                Price = order.Price,
                                EmployeeName = user.UserName,
                                Date = order.UpdateAt,
                                Description = order.Note,
                                TransactionTypeId = order.OrderTypeId,
                                TransactionType = db.OrderTypes.First(x => x.Id == order.OrderTypeId).Name,
                                PaymentMethodId = order.OrderPaymentMethodId,
                                PaymentMethodName = db.PaymentMethods.First(x => x.Id == order.OrderPaymentMethodId).Name,
                                Status = order.OrderStatus == RequestState.FINISH ? "Hoàn tất" : "Đã huỷ",
                                RejectReason = order.Reason,
                            };
                            rows.Add(model);
                        }
                        catch { }
                    }
                    // The grid is replaced in one UI-thread step, and only if no newer load has
                    // begun since this one started.
                    Dispatcher.Invoke(() =>
                    {
                        if (id != loadId) return;
                        dgList.Clear();
                        rows.ForEach(dgList.Add);
                    });
                });
            }
        }
        /// <summary>
        /// Chooses a dialog by the row's order type id; ShowDialog blocks until it closes, and a
        /// type outside these four cases opens nothing.
        /// </summary>
        private void OpenDetail()
        {
            var item = dgTransactionList.SelectedItem as TempModel;
            switch (item.TransactionTypeId)
            {
                case OrderType.Topup:
                    {
                        var popup = new TopupTransactionForm(item.Id);
                        popup.ShowDialog();
                        break;
                    }
                case OrderType.BuyProduct:
                    {
                        var popup = new ServiceTransactionForm(item.Id);
                        popup.ShowDialog();
                        break;
                    }
                case OrderType.BuyCombo:
                    {
                        var popup = new ComboTransactionForm(item.Id);
                        popup.ShowDialog();
                        break;
                    }
                case OrderType.Withdraw:
                    {
                        var popup = new WithdrawTransactionForm(item.Id);
                        popup.ShowDialog();
                        break;
                    }
            }
        }
        /// <summary>
        /// Display-ready row for the grid, built in GetData from an order and its looked-up
        /// approving user, order type and payment method names.
        /// </summary>
        private class TempModel
        {
            public int Id { get; set; }
            public string PCName { get; set; }
            public string UserName { get; set; }
            public DateTime Date { get; set; }
            public decimal Price { get; set; }
            public string EmployeeName { get; set; }
            public string Description { get; set; }
            public int TransactionTypeId { get; set; }
            public string TransactionType { get; set; }
            public int PaymentMethodId { get; set; }
            public string PaymentMethodName { get; set; }
            public string Status { get; set; }
            public string RejectReason { get; set; }
        }
    }
}
