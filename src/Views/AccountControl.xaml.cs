/*
 * Lists user accounts in a paged, filterable grid and lets a permitted operator add, edit,
 * soft-delete, top up, give a bonus to, or withdraw from the selected account. Most actions end by
 * calling UpdateData, which queries the database on a pool thread, derives the page count from the
 * shared page, totalPage and step fields, and hands results back through the Dispatcher into the
 * ObservableCollection bound to the grid. Permission flags are resolved in WindowLoaded and copied
 * into each row, so every row carries what the current user may do. A System.Timers.Timer started
 * from the constructor calls UpdateData every five seconds in merge mode, updating rows in place
 * rather than rebuilding the list.
 */
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Enums;
using SelraNor.Helpers;
using SelraNor.Models;
using SelraNor.Services;
using SelraNor.Views.Accounts;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Dynamic;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace SelraNor.Views
{
    public partial class AccountControl : UserControl
    {
        /// <summary>
        /// Row model for the grid. Each setter raises PropertyChanged with its own property name,
        /// so when CopyFrom changes a row during an auto-reload, the bound cells show the new
        /// values without the row object being replaced.
        /// </summary>
        public class TempModel : INotifyPropertyChanged
        {
            public TempModel()
            {
            }

            private int id;
            /// <summary>
            /// Database key of the user. The merge mode of UpdateData matches rows on it, and the
            /// edit, delete, top-up, bonus and withdraw handlers pass it on to their forms.
            /// </summary>
            public int Id
            {
                get { return this.id; }
                set
                {
                    this.id = value;
                    this.OnPropertyChanged("Id");
                }
            }

            private string username;
            public string Username
            {
                get { return this.username; }
                set
                {
                    this.username = value;
                    this.OnPropertyChanged("Username");
                }
            }

            private decimal accountBalance;
            public decimal AccountBalance
            {
                get { return this.accountBalance; }
                set
                {
                    this.accountBalance = value;
                    this.OnPropertyChanged("AccountBalance");
                }
            }

            private decimal promotionBalance;
            public decimal PromotionBalance
            {
                get { return this.promotionBalance; }
                set
                {
                    this.promotionBalance = value;
                    this.OnPropertyChanged("PromotionBalance");
                }
            }
            private string accountType;
            /// <summary>
            /// Holds the name of the user's role, read through the UserRole navigation inside the
            /// query.
            /// </summary>
            public string AccountType
            {
                get { return this.accountType; }
                set
                {
                    this.accountType = value;
                    this.OnPropertyChanged("AccountType");
                }
            }
            private string active;
            /// <summary>
            /// Holds display text chosen in UpdateData from the user's boolean Active flag, not the
            /// flag itself.
            /// </summary>
            public string Active
            {
                get { return this.active; }
                set
                {
                    this.active = value;
                    this.OnPropertyChanged("Active");
                }
            }
            private string note;
            public string Note
            {
                get { return this.note; }
                set
                {
                    this.note = value;
                    this.OnPropertyChanged("Note");
                }
            }

            private bool canEdit;
            /// <summary>
            /// CanEdit, CanTopup and CanWithdraw are per-row copies of the control-level permission
            /// flags, stored on the row so that bindings inside a row can reach them.
            /// </summary>
            public bool CanEdit
            {
                get { return this.canEdit; }
                set
                {
                    this.canEdit = value;
                    this.OnPropertyChanged("CanEdit");
                }
            }

            private bool canTopup;
            public bool CanTopup
            {
                get { return this.canTopup; }
                set
                {
                    this.canTopup = value;
                    this.OnPropertyChanged("CanTopup");
                }
            }
            private bool canWithdraw;
            public bool CanWithdraw
            {
                get { return this.canWithdraw; }
                set
                {
                    this.canWithdraw = value;
                    this.OnPropertyChanged("CanWithdraw");
                }
            }

            /// <summary>
            /// Copies the displayed fields and CanEdit from a freshly queried row onto this
            /// existing one. Id is not copied because the caller has already matched the two rows
            /// by Id.
            /// </summary>
            public void CopyFrom(TempModel target)
            {
                this.Username = target.Username;
                this.AccountBalance = target.AccountBalance;
                this.PromotionBalance = target.PromotionBalance;
                this.AccountType = target.AccountType;
                this.Active = target.Active;
                this.Note = target.Note;
                this.CanEdit = target.CanEdit;
            }

            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// CallerMemberName fills name only when no argument is passed; every setter in this
            /// class passes its name explicitly.
            /// </summary>
            protected void OnPropertyChanged([CallerMemberName] string name = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Paging state shared between the UI thread and the background query in UpdateData. The
        /// fields are decimal so totalAccount / step divides without truncation before
        /// Math.Ceiling. page is 1-based, and step is the page size, 25 unless the config supplies
        /// another value.
        /// </summary>
        private decimal page = 1;
        private decimal totalPage = 1;
        private decimal step = 25;
        private decimal totalAccount = 0;
        /// <summary>
        /// The collection bound to dataGrid. It is changed only on the UI thread, either in the
        /// constructor or inside Dispatcher.Invoke, since an ObservableCollection bound to a WPF
        /// control must be modified on the thread that owns it.
        /// </summary>
        private ObservableCollection<TempModel> dgList;

        /// <summary>
        /// Permission flags computed in WindowLoaded and stamped into every row by UpdateData. They
        /// stay false until the control has loaded.
        /// </summary>
        private bool canEdit = false;
        private bool canTopUp = false;
        private bool canWithDraw = false;



        public AccountControl()
        {
            InitializeComponent();      

            // The combo binds to dictionary entries, with the int key as the value and the label
            // as the display text. UpdateData reads SelectedIndex, not the value, so the order of
            // entries matters: index 1 filters by phone and any other index filters by user name.
            this.cbFilterType.SelectedValuePath = "Key";
            this.cbFilterType.DisplayMemberPath = "Value";
            Dictionary<int, string> filterTypes = new Dictionary<int, string>()
            {
                {0, "Tên người dùng"},
                {1, "Số điện thoại"}
            };
            this.cbFilterType.ItemsSource = filterTypes;
            this.cbFilterType.SelectedIndex = 0;

            // The collection is created and bound once. Later reloads clear and refill it, or
            // merge into this same instance, instead of reassigning ItemsSource.
            this.dgList = new ObservableCollection<TempModel>();
            this.dataGrid.ItemsSource = this.dgList;

            this.txtCurrentPage.Text = this.page.ToString();
            this.txtTotalPage.Text = this.totalPage.ToString();

            // A missing or unreadable page size in the config is swallowed here, which leaves the
            // default of 25 rows per page.
            try
            {
                this.step = Config.GetDecimal("UI", "AccountPageSize");
            }
            catch
            {
            }

            // The timer starts here, before the control is loaded. Ticks that arrive while
            // StaticData.User is null return from UpdateData without querying.
            this.InitAutoReload();
        }

        /// <summary>
        /// Permissions are resolved each time the control loads, and a missing login gives all
        /// three flags false. The first full data load happens here rather than in the constructor.
        /// </summary>
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            canEdit = StaticData.User != null && StaticData.User.HavePermission(PermissionName.ACCOUNT, PermissionAction.UPDATE);
            canTopUp = StaticData.User != null && StaticData.User.HavePermission(PermissionName.ACCOUNT, PermissionAction.TOPUP);
            canWithDraw = StaticData.User != null && StaticData.User.HavePermission(PermissionName.ACCOUNT, PermissionAction.WITHDRAW);
            this.UpdateData(true);
        }

        /// <summary>
        /// Opens the add form modally and refreshes the grid. When the form closes with
        /// DialogResult true, it opens the editor for the new user's id. OpenEdit refreshes after
        /// the editor closes, and this handler then refreshes once more.
        /// </summary>
        private async void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.ACCOUNT, PermissionAction.CREATE))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }

            AddAccountForm addAccountForm = new AddAccountForm();
            addAccountForm.ShowDialog();
            UpdateData(true);

            if (addAccountForm.DialogResult != null && addAccountForm.DialogResult == true)
            {
                this.OpenEdit(addAccountForm.userId);
                UpdateData(true);
            }
        }
        private async void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.ACCOUNT, PermissionAction.UPDATE))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }

            // Uses the grid's current item rather than its selection, and looks up that item's row
            // container. The container is null when there is no current item or its row has not
            // been generated, and in that case nothing opens.
            DataGridRow row = (DataGridRow)this.dataGrid.ItemContainerGenerator.ContainerFromItem(this.dataGrid.CurrentItem);
            if (row == null) return;
            TempModel tmpUser = (TempModel)row.Item;

            this.OpenEdit(tmpUser.Id);
        }
        /// <summary>
        /// Soft delete. The selection is checked before the permission, and the user must confirm.
        /// The account is then re-read from the database, so the checks below use current values
        /// rather than the grid's copy.
        /// </summary>
        private async void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (this.dataGrid.SelectedIndex < 0) return;

            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.ACCOUNT, PermissionAction.DELETE))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }

            bool? result = MessageBoxCustom.Show("Xác nhận xoá?", MessageType.Confirmation, MessageDialogButtonType.YesNo);
            if (result != null && (bool)result)
            {
                TempModel selectedUser = this.dataGrid.SelectedItem as TempModel;
                using (DBContext db = new DBContext())
                {
                    var user = await db.Users.Where(x => x.DeletedAt == null && x.Id == selectedUser.Id).FirstOrDefaultAsync();
                    // The account may have been deleted since the grid was filled. A full reload
                    // then drops it from the list.
                    if (user == null)
                    {
                        await MessageDialog.ShowAsync("Không tìm thấy tài khoản, hãy thử lại");
                        UpdateData(true);
                        return;
                    }
                    // Deletion is refused while AccountBalance is above zero; a balance of zero or
                    // below passes this check.
                    if (user.AccountBalance > 0)
                    {
                        await MessageDialog.ShowAsync("Tài khoản vẫn còn tiền, không thể xoá!");
                        return;
                    }
                    // Any order from this customer whose status compares below RequestState.FINISH
                    // counts as open and blocks the delete.
                    List<Order> orders = await db.Orders.Where(x => x.CustomerId == user.Id && x.OrderStatus < RequestState.FINISH).ToListAsync();
                    if (orders.Count() > 0)
                    {
                        await MessageDialog.ShowAsync("Hiện đang có yêu cầu từ tài khoản này, không thể xoá!");
                        return;
                    }
                    // The record is kept and stamped with a deletion time. Every user query in
                    // this control filters on DeletedAt == null, so the account disappears from
                    // the grid. NeedSync is set in the same save.
                    user.DeletedAt = DateTime2.Now;
                    user.NeedSync = true;
                    await db.SaveChangesAsync();
                    await MessageDialog.ShowAsync("Đã xoá thành công!");
                }
            }

            // Runs after a declined confirmation as well as after a successful delete. The early
            // returns above skip it.
            this.UpdateData(true);
        }
        private void btnReload_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the filter first makes the reload show every account the current user is
            // allowed to list.
            this.txtFilterValue.Text = "";
            UpdateData(true);
        }
        private void txtFilterValue_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Raising the button's Click event reuses the search handler, so pressing Enter
                // and clicking the button take the same path.
                this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                e.Handled = true;
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            this.UpdateData(true);
        }

        private void txtCurrentPage_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                decimal typedValue;
                // Only values from 1 to totalPage are accepted. For example, with totalPage 4,
                // typing 3 loads page 3, while 0, 5 or text restores the last valid page.
                if (decimal.TryParse(txtCurrentPage.Text, out typedValue) && typedValue >= 1 && typedValue <= totalPage)
                {
                    page = typedValue;
                    UpdateData(true);
                }
                else
                {
                    // G0 formats the decimal page as a plain number.
                    txtCurrentPage.Text = page.ToString("G0");
                }
            }
        }

        private void btnPreviousPage_Click(object sender, RoutedEventArgs e)
        {
            // The bounds check keeps page within 1..totalPage. The text box is rewritten either
            // way, so any text typed there is replaced by the actual page.
            if (page - 1 >= 1)
            {
                page--;
                this.UpdateData(true);
            }
            txtCurrentPage.Text = this.page.ToString("G0");
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            if (page + 1 <= totalPage)
            {
                page++;
                this.UpdateData(true);
            }
            txtCurrentPage.Text = this.page.ToString("G0");
        }

        private void dg_RowDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click does nothing when the user lacks the update permission; the toolbar
            // buttons show a message in that case instead.
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.ACCOUNT, PermissionAction.UPDATE))
            {
                return;
            }

            if (this.dataGrid.SelectedIndex < 0) return;

            TempModel tmpUser = this.dataGrid.SelectedItem as TempModel;

            this.OpenEdit(tmpUser.Id);
        }

        private async void btnTopup_Click(object sender, RoutedEventArgs e)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.ACCOUNT, PermissionAction.TOPUP))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }

            // The top-up form receives only the id. The grid is refreshed after the form closes,
            // whatever the outcome.
            if (this.dataGrid.SelectedIndex < 0) return;

            TempModel selectedUser = this.dataGrid.SelectedItem as TempModel;
            AccountTopupForm topupForm = new AccountTopupForm(selectedUser.Id);
            topupForm.ShowDialog();

            this.UpdateData(true);
        }

        private async void btnWithdraw_Click(object sender, RoutedEventArgs e)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.ACCOUNT, PermissionAction.WITHDRAW))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }

            // Same flow as top-up: the withdraw form receives only the id, and the grid is
            // reloaded after it closes.
            if (this.dataGrid.SelectedIndex < 0) return;

            TempModel selectedUser = this.dataGrid.SelectedItem as TempModel;
            AccountWithdrawForm withdrawForm = new AccountWithdrawForm(selectedUser.Id);
            withdrawForm.ShowDialog();

            this.UpdateData(true);
        }
        /// <summary>
        /// The context-menu edit follows the double-click rules: it returns silently without the
        /// update permission or without a selected row.
        /// </summary>
        private void mniEdit_Click(object sender, RoutedEventArgs e)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.ACCOUNT, PermissionAction.UPDATE))
            {
                return;
            }

            if (this.dataGrid.SelectedIndex < 0) return;

            TempModel tmpUser = this.dataGrid.SelectedItem as TempModel;

            this.OpenEdit(tmpUser.Id);
        }
        /// <summary>
        /// Same flow as btnAdd_Click, reached from the context menu.
        /// </summary>
        private async void mniAdd_Click(object sender, RoutedEventArgs e)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.ACCOUNT, PermissionAction.CREATE))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }

            AddAccountForm addAccountForm = new AddAccountForm();
            addAccountForm.ShowDialog();
            UpdateData(true);

            if (addAccountForm.DialogResult != null && addAccountForm.DialogResult == true)
            {
                this.OpenEdit(addAccountForm.userId);
                UpdateData(true);
            }
        }

        /// <summary>
        /// Same soft-delete rules as btnDelete_Click: no funds above zero, no open orders,
        /// confirmation first, and a full reload at the end.
        /// </summary>
        private async void mniDelete_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.dataGrid.SelectedIndex < 0) return;

            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.ACCOUNT, PermissionAction.DELETE))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }

            bool? result = MessageBoxCustom.Show("Xác nhận xoá?", MessageType.Confirmation, MessageDialogButtonType.YesNo);
            if (result != null && (bool)result)
            {
                TempModel selectedUser = this.dataGrid.SelectedItem as TempModel;
                using (DBContext db = new DBContext())
                {
                    var user = await db.Users.Where(x => x.DeletedAt == null && x.Id == selectedUser.Id).FirstOrDefaultAsync();
                    if (user == null)
                    {
                        await MessageDialog.ShowAsync("Không tìm thấy tài khoản, hãy thử lại");
                        UpdateData(true);
                        return;
                    }
                    if (user.AccountBalance > 0)
                    {
                        await MessageDialog.ShowAsync("Tài khoản vẫn còn tiền, không thể xoá!");
                        return;
                    }
                    List<Order> orders = await db.Orders.Where(x => x.CustomerId == user.Id && x.OrderStatus < RequestState.FINISH).ToListAsync();
                    if (orders.Count() > 0)
                    {
                        await MessageDialog.ShowAsync("Hiện đang có yêu cầu từ tài khoản này, không thể xoá!");
                        return;
                    }
                    user.DeletedAt = DateTime2.Now;
                    user.NeedSync = true;
                    await db.SaveChangesAsync();
                    await MessageDialog.ShowAsync("Đã xoá thành công!");
                }
            }

            this.UpdateData(true);
        }

        private async void mniTopup_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.ACCOUNT, PermissionAction.TOPUP))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }

            if (this.dataGrid.SelectedIndex < 0) return;

            TempModel selectedUser = this.dataGrid.SelectedItem as TempModel;
            AccountTopupForm topupForm = new AccountTopupForm(selectedUser.Id);
            topupForm.ShowDialog();

            this.UpdateData(true);
        }

        /// <summary>
        /// The bonus action is gated by the TOPUP permission. The form is owned by the main window
        /// and hidden from the taskbar. No refresh follows here, so changed values appear on the
        /// next timer tick.
        /// </summary>
        private async void mniBonus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.ACCOUNT, PermissionAction.TOPUP))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }

            if (this.dataGrid.SelectedIndex < 0) return;

            TempModel selectedUser = this.dataGrid.SelectedItem as TempModel;
            AccountBonusForm bonusForm = new AccountBonusForm(selectedUser.Id);
            bonusForm.Owner = StaticData.MainWindow;
            bonusForm.ShowInTaskbar = false;
            bonusForm.ShowDialog();
        }

        /// <summary>
        /// Same as the bonus handler, but for withdrawal: owned by the main window, kept off the
        /// taskbar, and left to the timer for the refresh.
        /// </summary>
        private async void mniWithdraw_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.ACCOUNT, PermissionAction.WITHDRAW))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }

            if (this.dataGrid.SelectedIndex < 0) return;

            TempModel selectedUser = this.dataGrid.SelectedItem as TempModel;
            AccountWithdrawForm withdrawForm = new AccountWithdrawForm(selectedUser.Id);
            withdrawForm.Owner = StaticData.MainWindow;
            withdrawForm.ShowInTaskbar = false;
            withdrawForm.ShowDialog();
        }

        /// <summary>
        /// Shared by the add, edit, double-click and menu-edit paths. The editor is modal and owned
        /// by the main window, and the grid is fully reloaded after it closes.
        /// </summary>
        private void OpenEdit(int id)
        {
            //Show edit now
            EditAccountForm editAccountForm = new EditAccountForm(id);
            editAccountForm.Owner = StaticData.MainWindow;
            editAccountForm.ShowDialog();
            this.UpdateData(true);
        }

        /// <summary>
        /// Returns at once, because the query runs on a pool thread. Reads and writes of UI state
        /// go through Dispatcher.Invoke, which blocks the worker until the UI thread has run them.
        /// reloadAll true rebuilds the list, and false merges rows by Id.
        /// </summary>
        public void UpdateData(bool reloadAll = false)
        {
            if (StaticData.User == null) return;

            Task.Run(() =>
            {
                using (DBContext db = new DBContext())
                {
                    // Only undeleted users whose UserRoleId is greater than the logged-in user's
                    // are listed. The query is built here but runs only at Count and ToList below.
                    var dbUser = db.Users.Where(x => x.DeletedAt == null && x.UserRoleId > StaticData.User.UserRoleId);
                    string textSearch = "";
                    int filterSelected = -1;
                    // The filter controls belong to the UI thread, so their values are copied out
                    // synchronously before the query is shaped.
                    this.Dispatcher.Invoke(() =>
                    {
                        textSearch = this.txtFilterValue.Text.ToLower();
                        filterSelected = this.cbFilterType.SelectedIndex;
                    });
                    // Matching is a case-insensitive substring search on either the phone or the
                    // user name. An empty box applies no filter.
                    if (!string.IsNullOrEmpty(textSearch))
                    {
                        if (filterSelected == 1) dbUser = dbUser.Where(x => x.Phone.ToLower().Contains(textSearch));
                        else dbUser = dbUser.Where(x => x.UserName.ToLower().Contains(textSearch));
                    }

                    // Worked example: 60 matching accounts with step 25 give 60 / 25 = 2.4, which
                    // rounds up to 3 pages. With no matches, the ceiling is 0 and the floor of 1
                    // keeps a single empty page, so the pager never shows page 0.
                    this.totalAccount = dbUser.Count();
                    this.totalPage = Math.Ceiling(this.totalAccount / this.step);
                    if (this.totalPage < 1) this.totalPage = 1;

                    this.Dispatcher.Invoke(() =>
                    {
                        this.txtTotalPage.Text = this.totalPage.ToString("G0");
                        this.txtTotalAccount.Text = this.totalAccount.ToString("N0");
                        // When a filter shrinks the result, page is pulled back to the last page
                        // before skip is computed below. Because Invoke is synchronous, page 5
                        // with only 3 pages becomes 3 in time for that calculation.
                        if (this.page > this.totalPage)
                        {
                            this.page = this.totalPage;
                            this.txtCurrentPage.Text = this.page.ToString("G0");
                        }
                    });

                    // For page 3 and step 25, skip is 50 and take is 25, which returns rows 51 to
                    // 75 in UserName order. The OrderBy is needed because Entity Framework accepts
                    // Skip only on an ordered query.
                    int skip = Convert.ToInt32((this.page - 1) * this.step);
                    int take = Convert.ToInt32(this.step);
                    // The projection into TempModel is part of the database query. The captured
                    // permission flags go in as constant values, so every row on the page gets the
                    // same flags.
                    var dbPagedUser = dbUser.OrderBy(x => x.UserName).Skip(skip).Take(take).Select(x => new TempModel
                    {

                        Id = x.Id,
                        Username = x.UserName,
                        AccountBalance = x.AccountBalance,
                        PromotionBalance = x.PromotionBalance,
                        AccountType = x.UserRole.Name,
                        Active = x.Active ? "Hoạt động" : "Khoá",
                        Note = x.Note,
                        CanEdit = canEdit,
                        CanTopup = canTopUp,
                        CanWithdraw = canWithDraw,
                    }).ToList();

                    this.Dispatcher.Invoke(() =>
                    {
                        // A full reload replaces the contents. An exception while refilling is
                        // logged and not rethrown, so the list can be left partly filled.
                        if (reloadAll)
                        {
                            try
                            {
                                this.dgList.Clear();
                                dbPagedUser.ForEach(this.dgList.Add);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.Exception(ex.Message);
                            }
                        }
                        else
                        {
                            // Merge mode updates matching rows in place and appends new ones, so
                            // the grid keeps its existing row objects. Rows that are no longer on
                            // the page stay until the next full reload.
                            dbPagedUser.ForEach(pagedUser =>
                            {
                                TempModel tempModel = this.dgList.FirstOrDefault(x => x.Id == pagedUser.Id);
                                if (tempModel != null)
                                {
                                    tempModel.CopyFrom(pagedUser);
                                }
                                else
                                {
                                    this.dgList.Add(pagedUser);
                                }
                            });
                        }
                    });
                }
            });
        }

        /// <summary>
        /// System.Timers.Timer fires on a pool thread, so each tick is marshalled to the Dispatcher
        /// before refreshing. The timer is stored in StaticTimer, so creating another instance of
        /// this control releases the previous instance's timer and replaces the reference kept
        /// there.
        /// </summary>
        private void InitAutoReload()
        {
            // The null-conditional call covers the first instance, when no timer exists yet.
            // Disposing stops the earlier timer before its reference is replaced.
            StaticTimer.AccountControlMainTmr?.Dispose();
            StaticTimer.AccountControlMainTmr
                = new System.Timers.Timer();
            // Ticks every 5000 ms, and AutoReset keeps it repeating until disposed. Each tick runs
            // a merge refresh, not a full reload.
            StaticTimer.AccountControlMainTmr.Interval = 5000d;
            StaticTimer.AccountControlMainTmr.AutoReset = true;
            StaticTimer.AccountControlMainTmr.Elapsed
                += (sender, e) => this.Dispatcher.Invoke(delegate { this.UpdateData(reloadAll: false); });
            StaticTimer.AccountControlMainTmr.Start();
        }
    }
}
