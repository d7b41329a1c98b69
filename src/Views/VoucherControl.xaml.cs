/*
 * Shows vouchers in a paged grid, filtered by a date range and by either voucher type or creator.
 * GetData reads the filter controls on the UI thread and then queries the database on a background
 * task. That task counts matches, clamps the current page and loads one page of rows into the
 * grid's bound collection on the UI thread. Paging buttons, Enter keys, search and reload change
 * the filters or the page, then call GetData. Add and edit open modal forms and reload afterwards,
 * while delete only marks the voucher as deleted and flagged for sync.
 */
using SelraNor.Data;
using SelraNor.Enums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace SelraNor.Views
{
    /// <summary>
    /// Interaction logic for VoucherControl.xaml
    /// </summary>
    public partial class VoucherControl
    {
        /// <summary>
        /// Bound to the grid once in the constructor; GetData replaces its contents instead of
        /// swapping ItemsSource, so the binding stays valid.
        /// </summary>
        private ObservableCollection<TempModel> dgList = new ObservableCollection<TempModel>();

        /// <summary>
        /// Page numbers are 1-based and kept as decimal so Math.Ceiling works on the decimal
        /// division of the row count by step, the page size.
        /// </summary>
        decimal page = 1;
        decimal totalPage = 1;
        decimal step = 25;

        /// <summary>
        /// Set once when the control loads and copied into each row's CanEdit on every reload.
        /// </summary>
        bool canEdit = false;
        public VoucherControl()
        {
            InitializeComponent();

            // The values 1 and 2 are not read by GetData, which branches on SelectedIndex: 0
            // filters by type, anything else by creator.
            Dictionary<string, int> cbSource = new Dictionary<string, int>();
            cbSource.Add("Loại", 1);
            cbSource.Add("Người tạo", 2);
            cbFilterType.DisplayMemberPath = "Key";
            cbFilterType.SelectedValuePath = "Value";
            cbFilterType.ItemsSource = cbSource;
            cbFilterType.SelectedIndex = 0;

            // The default range covers yesterday through today.
            dpStartDate.SelectedDate = Helpers.DateTime2.Now.AddDays(-1);
            dpEndDate.SelectedDate = Helpers.DateTime2.Now;

            dataGrid.ItemsSource = dgList;

            txtCurrentPage.Text = page.ToString();
            txtTotalPage.Text = totalPage.ToString();

            // If the configured page size cannot be read, the exception is swallowed and step
            // stays 25.
            try
            {
                step = Config.GetDecimal("UI", "VoucherPageSize");
            }
            catch { }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            canEdit = StaticData.User != null && StaticData.User.HavePermission(PermissionName.VOUCHER, PermissionAction.UPDATE);
            GetData();
        }

        private async void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.VOUCHER, PermissionAction.CREATE))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }

            Vouchers.AddVoucherForm addVoucherForm = new Vouchers.AddVoucherForm();
            // ShowDialog blocks until the form closes, so the reload picks up any new voucher.
            addVoucherForm.ShowDialog();
            GetData();
        }

        private async void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.VOUCHER, PermissionAction.UPDATE))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }

            if (dataGrid.SelectedIndex < 0)
                return;

            TempModel v = dataGrid.SelectedItem as TempModel;
            OpenEdit(v.Id);
        }

        private async void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // The selection is checked before the permission, so with nothing selected no
            // permission message appears.
            if (dataGrid.SelectedIndex < 0)
                return;

            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.VOUCHER, PermissionAction.DELETE))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }

            if (await MessageDialog.ShowAsync("Xác nhận xoá phiếu đang chọn?", Enums.MessageDialogButtonType.YesNo))
            {
                using (var db = new Classes.DBContext())
                {
                    TempModel v = dataGrid.SelectedItem as TempModel;
                    // The voucher is looked up again by id because it may no longer exist; in that
                    // case the grid is refreshed instead.
                    var voucher = await db.Vouchers.FirstOrDefaultAsync(x => x.Id == v.Id);
                    if (voucher == null)
                    {
                        await MessageDialog.ShowAsync("Không tìm thấy phiếu, hãy thử lại sau!");
                        GetData();
                        return;
                    }
                    // Soft delete: the row stays in the table, and GetData hides it because it
                    // keeps only rows with a null DeletedAt.
                    voucher.DeletedAt = Helpers.DateTime2.Now;
                    voucher.NeedSync = true;
                    await db.SaveChangesAsync();
                    GetData();
                    await MessageDialog.ShowAsync("Đã xoá phiếu");
                }
            }
        }

        private void btnReload_Click(object sender, RoutedEventArgs e)
        {
            // Resets the dates and the filter text but not the filter type or the page; GetData
            // clamps the page if it no longer fits.
            dpStartDate.SelectedDate = Helpers.DateTime2.Now.AddDays(-1);
            dpEndDate.SelectedDate = Helpers.DateTime2.Now;
            txtFilterValue.Text = "";
            GetData();
        }

        private void txtFilterValue_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter in the filter box runs the same path as clicking Search.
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

                decimal p;

                // Only whole-range values are accepted: with 4 pages, typing 7 or "abc" puts the
                // current page back in the box without reloading.
                if (decimal.TryParse(txtCurrentPage.Text, out p) && p >= 1 && p <= totalPage)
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
            // Buttons past the first or last page only rewrite the page box and do not reload.
            if (page - 1 >= 1)
            {
                page--;
                GetData();
            }
            txtCurrentPage.Text = page.ToString("G0");
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            if (page + 1 <= totalPage)
            {
                page++;
                GetData();
            }
            txtCurrentPage.Text = page.ToString("G0");
        }

        private void dg_RowDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Without update permission a double-click does nothing and shows no message.
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.VOUCHER, PermissionAction.UPDATE))
                return;

            if (dataGrid.SelectedIndex < 0)
                return;

            TempModel v = dataGrid.SelectedItem as TempModel;

            OpenEdit(v.Id);
        }
        /// <summary>
        /// Returns immediately; the work runs on a background task that is not awaited, so callers
        /// cannot wait for the grid to fill.
        /// </summary>
        public void GetData()
        {
            // Control values are read here, before Task.Run, because WPF controls may only be
            // touched from the UI thread; an empty date picker leaves that side of the range open.
            DateTime? startTime = null;
            DateTime? endTime = null;
            if (dpStartDate.SelectedDate.HasValue)
                startTime = Helpers.DateTime2.StartOfDay(dpStartDate.SelectedDate.Value);

            if (dpEndDate.SelectedDate.HasValue)

                endTime = Helpers.DateTime2.EndOfDay(dpEndDate.SelectedDate.Value);

            string filterValue = txtFilterValue.Text.ToLower();
            int filterSelectedIndex = cbFilterType.SelectedIndex;

            Task.Run(() =>
            {
                using (var db = new Classes.DBContext())
                {
                    // Both date bounds apply to UpdatedAt, not to a creation time.
                    var query = db.Vouchers.Where(x => x.DeletedAt == null);
                    if (startTime != null)
                    {
                        query = query.Where(x => x.UpdatedAt >= startTime);
                    }
                    if (endTime != null)
                    {
                        query = query.Where(x => x.UpdatedAt <= endTime);
                    }

                    if (!string.IsNullOrWhiteSpace(filterValue))
                    {
                        // The lowercased filter text is matched as a substring of each fixed type
                        // label, so text found in both labels selects both types, text found in
                        // one selects that type, and other text leaves the array empty and returns
                        // no rows.
                        if (filterSelectedIndex == 0)
                        {
                            int[] type = new int[] { };
                            if ("phiếu thu".Contains(filterValue))
                                type = type.Append(VoucherType.Receipt).ToArray();
                            if ("phiếu chi".Contains(filterValue))
                                type = type.Append(VoucherType.Payment).ToArray();
                            query = query.Where(x => type.Contains(x.VoucherType));
                        }
                        else
                        {
                            // The creator filter uses the lowercased text as a substring match.
                            query = query.Where(x => x.Creator.Contains(filterValue));
                        }
                    }
                    // For example, 51 matches with step 25 give 2.04, rounded up to 3 pages; 0
                    // matches give 0, raised to 1 below.
                    totalPage = Math.Ceiling(query.Count() / step);

                    if (totalPage < 1)
                        totalPage = 1;

                    // Invoke is synchronous, so page is already clamped before skip is computed
                    // from it.
                    Dispatcher.Invoke(() =>
                    {
                        txtTotalPage.Text = totalPage.ToString("G0");
                        if (page > totalPage)
                        {
                            page = totalPage;
                            txtCurrentPage.Text = page.ToString("G0");
                        }
                    });

                    // For example, page 3 with step 25 gives skip 50 and take 25.
                    int skip = Convert.ToInt32((page - 1) * step);
                    int take = Convert.ToInt32(step);

                    // Newest updates come first; LINQ to Entities needs this ordering before Skip.
                    // The row's CreatedAt is filled from UpdatedAt, the same field filtered and
                    // sorted on.
                    var lstPagedVoucher = query
                        .OrderByDescending(x => x.UpdatedAt)
                        .Skip(skip)
                        .Take(take)
                        .Select(item => new TempModel
                        {
                            Id = item.Id,
                            VoucherType = item.VoucherType == VoucherType.Receipt ? "Phiếu thu" : "Phiếu chi",
                            Creator = item.Creator,
                            Amount = item.Amount,
                            Description = item.Description,
                            CreatedAt = item.UpdatedAt,
                            CanEdit = canEdit
                        }).ToList();

                    // The grid's collection is replaced on the UI thread because it is bound to
                    // the DataGrid.
                    Dispatcher.Invoke(() =>
                    {
                        dgList.Clear();
                        lstPagedVoucher.ForEach(dgList.Add);
                    });
                }

            });

        }
        /// <summary>
        /// Display row for the grid: VoucherType holds a ready label instead of the numeric type,
        /// and CanEdit carries the user's update permission.
        /// </summary>
        private class TempModel
        {
            public int Id { get; set; }
            public string VoucherType { get; set; }
            public string Creator { get; set; }
            public decimal Amount { get; set; }
            public string Description { get; set; }
            public DateTime CreatedAt { get; set; }
            public bool CanEdit { get; set; }
        }
        /// <summary>
        /// The edit form is modal, so the reload runs only after it closes.
        /// </summary>
        private void OpenEdit(int id)
        {
            Vouchers.EditVoucherForm editVoucherForm = new Vouchers.EditVoucherForm(id);
            editVoucherForm.ShowDialog();
            GetData();
        }
    }
}
