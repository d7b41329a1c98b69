/*
 * Shows a paged, filterable list of storage transactions in a data grid. The date pickers, the
 * filter-type combo box and the filter text feed GetData, which builds a query on a background
 * task, counts the matches to get the page total, fetches one page newest first and refills the
 * grid's bound collection through the dispatcher. The paging handlers change the shared page
 * field, check it against totalPage from the last count, and then call GetData.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Helpers;
using SelraNor.Models;

namespace SelraNor.Views
{
    public partial class StorageControl
    {
        /// <summary>
        /// Bound to the grid in the constructor; GetData clears and refills it on the UI thread.
        /// </summary>
        private ObservableCollection<TempModel> dgList = new ObservableCollection<TempModel>();
        /// <summary>
        /// The paging values are decimal so that the division in GetData keeps its fraction for
        /// Math.Ceiling: 51 rows with step 25 gives 2.04, which rounds up to 3 pages.
        /// </summary>
        private decimal page = 1;
        private decimal step = 25;
        private decimal totalPage = 1;

        public StorageControl()
        {
            InitializeComponent();

            // GetData reads SelectedIndex rather than the selected key, so the order of these
            // items must match its 0, 1 and 2 filter branches.
            cbFilterType.SelectedValuePath = "Key";
            cbFilterType.DisplayMemberPath = "Value";

            var source = new Dictionary<int, string>
            {
                {0, "Tên sản phẩm"},
                {1, "Loại"},
                {2, "Nhân viên"}
            };

            cbFilterType.ItemsSource = source;
            cbFilterType.SelectedIndex = 0;

            // The default range is yesterday through today; GetData widens it to the start of the
            // first day and the end of the last.
            dpStartDate.SelectedDate = DateTime2.Now.AddDays(-1);
            dpEndDate.SelectedDate = DateTime2.Now;

            txtCurrentPage.Text = page.ToString();
            txtTotalPage.Text = totalPage.ToString();

            // If the configured page size can't be read, step keeps its default of 25.
            try
            {
                step = Config.GetDecimal("UI", "StorageTransactionPageSize");
            }
            catch
            {
            }

            dgTransactionList.ItemsSource = dgList;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            GetData();
        }

        private void btnReload_Click(object sender, RoutedEventArgs e)
        {
            dpStartDate.SelectedDate = DateTime2.Now.AddDays(-1);
            dpEndDate.SelectedDate = DateTime2.Now;

            txtFilterValue.Text = "";

            GetData();
        }

        private void txtFilterValue_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter is routed through the search button's click event, so it runs the same
                // handler as a mouse click.
                btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                e.Handled = true;
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            GetData();
        }

        private void txtCurrentPage_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;

                // Only a number from 1 to totalPage is accepted; anything else puts the current
                // page back in the box.
                if (decimal.TryParse(txtCurrentPage.Text, out var result)
                    && result >= 1 && result <= totalPage)
                {
                    page = result;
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
            // The page stays at 1 at the lower bound, and the box is refreshed in both cases.
            if (page - 1 >= 1)
            {
                page--;
                GetData();
            }

            txtCurrentPage.Text = page.ToString("G0");
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // The upper bound comes from the last count GetData made.
            if (page + 1 <= totalPage)
            {
                page++;
                GetData();
            }

            txtCurrentPage.Text = page.ToString("G0");
        }

        /// <summary>
        ///     Lấy dữ liệu để hiển thị
        /// </summary>
        private void GetData()
        {
            DateTime? startTime = null;
            DateTime? endTime = null;

            if (dpStartDate.SelectedDate.HasValue)
                startTime = DateTime2.StartOfDay(dpStartDate.SelectedDate.Value);

            if (dpEndDate.SelectedDate.HasValue)
                endTime = DateTime2.EndOfDay(dpEndDate.SelectedDate.Value);

            // The control values are read here on the UI thread, because the background task can't
            // touch the controls. The text is lowercased to match the lowercased names in the
            // query.
            var textSearch = txtFilterValue.Text.ToLower();
            var filterType = cbFilterType.SelectedIndex;

            // The task is not awaited, so the handlers return at once and the grid fills later.
            Task.Run(() =>
            {
                var db = new DBContext();

                var query = db.StorageTransactions.AsQueryable();

                if (startTime != null)
                    query = query.Where(tran => tran.UpdateAt >= startTime);

                if (endTime != null)
                    query = query.Where(tran => tran.UpdateAt <= endTime);

                if (!string.IsNullOrWhiteSpace(textSearch))
                {
                    // theo tên sản phẩm
                    if (filterType == 0)
                        query = query.Where(tran => db.Products.FirstOrDefault(prod => prod.Id == tran.ProductId && prod.Name.ToLower().Contains(textSearch)) != null);

                    // theo loại
                    if (filterType == 1)
                        query = query.Where(tran => db.TransactionTypes.FirstOrDefault(type => type.Id == tran.TypeId && type.Name.ToLower().Contains(textSearch)) != null);

                    // theo tên nhân viên
                    if (filterType == 2)
                        query = query.Where(tran => db.Users.FirstOrDefault(user => user.Id == tran.ApproverUserId && user.Name.ToLower().Contains(textSearch)) != null);
                }

                // No matches gives 0 / step = 0, so the total is raised to 1 to keep page 1 valid.
                totalPage = Math.Ceiling(query.Count() / step);
                if (totalPage < 1) totalPage = 1;

                Dispatcher.Invoke(() =>
                {
                    txtTotalPage.Text = totalPage.ToString("G0");
                    // If a narrower filter leaves fewer pages, the current page is clamped to the
                    // last one before skip is computed below.
                    if (page > totalPage)
                    {
                        page = totalPage;
                        txtCurrentPage.Text = page.ToString("G0");
                    }
                });

                // For example, page 3 with step 25 skips 50 rows and takes 25.
                var skip = Convert.ToInt32((page - 1) * step);
                var take = Convert.ToInt32(step);

                var tempList = query.OrderByDescending(x => x.UpdateAt)
                    .Skip(skip)
                    .Take(take).ToList();

                // The grid is cleared once, then each row is added separately as it is built.
                Dispatcher.Invoke(() => { dgList.Clear(); });

                foreach (var transaction in tempList)
                {
                    // Each row looks up its product, approver and type names by id, using the same
                    // context.
                    var model = new TempModel
                    {
                        Id = transaction.Id,
                        ProductId = transaction.ProductId,
                        ProductName = db.Products.FirstOrDefault(x => x.Id == transaction.ProductId).Name,
                        Quantity = transaction.Quantity,
                        Price = transaction.Price,
                        ApproverName = db.Users.FirstOrDefault(x => x.Id == transaction.ApproverUserId).Name,
                        Date = transaction.UpdateAt,
                        TransactionType = db.TransactionTypes.FirstOrDefault(x => x.Id == transaction.TypeId).Name
                    };

                    Dispatcher.Invoke(() => { dgList.Add(model); });
                }
            });
        }

        /// <summary>
        /// A display row for the grid that flattens a transaction together with the names of its
        /// related records.
        /// </summary>
        private class TempModel
        {
            public int Id { get; set; }
            public int ProductId { get; set; }
            public string ProductName { get; set; }
            public DateTime Date { get; set; }
            public int Quantity { get; set; }
            public decimal Price { get; set; }
            public string ApproverName { get; set; }
            public string TransactionType { get; set; }
        }
    }
}
