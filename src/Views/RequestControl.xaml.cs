using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Enums;
using SelraNor.Helpers;
using SelraNor.Models;
using SelraNor.Views.Requests;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace SelraNor.Views
{
    /// <summary>
    /// Interaction logic for RequestControl.xaml
    /// </summary>
    public partial class RequestControl : UserControl
    {
        private ObservableCollection<TempModel> dgList = new ObservableCollection<TempModel>();
        private Dictionary<string, int> filterTypes = new Dictionary<string, int>();
        private bool isSearching = false;
        private bool canEdit = false;
        private bool canDelete = false;

        public RequestControl()
        {
            InitializeComponent();
            dgRequestList.ItemsSource = dgList;

            // init filter criteria
            filterTypes.Add("Tên máy", 1);
            filterTypes.Add("Tên người dùng", 2);
            filterTypes.Add("Loại dịch vụ", 3);
            filterTypes.Add("Trạng thái", 4);
            cbFilterType.DisplayMemberPath = "Key";
            cbFilterType.SelectedValuePath = "Value";
            cbFilterType.ItemsSource = filterTypes;
            cbFilterType.SelectedIndex = 0;

            // The timer is stored in a static slot, so a second instance of this control stops
            // the earlier timer and replaces the reference.
            StaticTimer.RequestControlMainTmr?.Stop();
            StaticTimer.RequestControlMainTmr = new System.Timers.Timer();
            StaticTimer.RequestControlMainTmr.Interval = 1000;
            StaticTimer.RequestControlMainTmr.AutoReset = true;
            // System.Timers.Timer raises Elapsed on a pool thread. Invoke moves to the UI thread
            // before GetData reads isSearching and the permission flags. With AutoReset set, a
            // tick fires every second even while the previous load is still running.
            StaticTimer.RequestControlMainTmr.Elapsed += (s, ev) => Dispatcher.Invoke(() =>
            {
                GetData();
            });
            StaticTimer.RequestControlMainTmr.Start();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Permissions are read on load rather than in the constructor so the current login is
            // used. They only set the row buttons; each action checks the permission again before
            // doing anything.
            canEdit = StaticData.User != null && StaticData.User.HavePermission(PermissionName.REQUEST, PermissionAction.UPDATE);
            canDelete = StaticData.User != null && StaticData.User.HavePermission(PermissionName.REQUEST, PermissionAction.DELETE);

            GetData(true);
        }

        private async void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.REQUEST, PermissionAction.UPDATE))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }

            if (dgRequestList.SelectedIndex < 0) return;
            OpenRequestConfirm();
        }
        private async void btnDecline_Click(object sender, RoutedEventArgs e)
        {
            if (dgRequestList.SelectedIndex < 0) return;

            TempModel request = dgRequestList.SelectedItem as TempModel;

            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.REQUEST, PermissionAction.DELETE))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }

            var result = MessageBoxCustom.Show("Xác nhận xoá đơn hàng đã chọn ?", MessageType.Confirmation, MessageDialogButtonType.YesNo);
            if (result != true) return;

            DBContext db = new DBContext();

            // Get order from db
            var order = await db.Orders.FirstOrDefaultAsync(x => x.Id == request.Id);
            // The order may already have been removed by another staff member since the last
            // refresh. In that case this returns quietly, without a reload.
            if (order == null) return;

            // The reload runs whether or not the cancel succeeded, so the grid reflects the
            // database afterwards.
            if (!await RequestHelper.CancelRequest(order.Id, "")) await MessageDialog.ShowAsync("Đã có lỗi xảy ra, hãy thử lại!");

            // The full list is shown again, so the timer goes back to adding new orders.
            isSearching = false;
            GetData(true);
        }
        private void btnReload_Click(object sender, RoutedEventArgs e)
        {
            isSearching = false;
            GetData(true);
        }

        private void txtFilterValue_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                e.Handled = true;
            }
        }
        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // Searching is on only with a selected criterion and non-empty text. If it is off, the
            // switch below still runs, but an empty filter text matches every row.
            isSearching = cbFilterType.SelectedIndex >= 0 && !string.IsNullOrEmpty(txtFilterValue.Text);

            // A full reload comes first so the filter applies to fresh data. It is awaited so
            // dgList is already repopulated before it is read here.
            await GetDataAsync(true);

            var ordList = dgList.ToList();
            // This relies on SelectedValuePath being "Value" and the source being a
            // Dictionary<string,int>, which makes the selected value a boxed int from 1 to 4.
            int selectedFilter = ((int)cbFilterType.SelectedValue);
            string filterText = txtFilterValue.Text.ToLower();

            switch (selectedFilter)
            {
                case 1:
                    // PC name
                    ordList = ordList.Where(x => x.PcName.ToLower().Contains(filterText)).ToList();
                    break;

                case 2:
                    // username
                    ordList = ordList.Where(x => x.Username.ToLower().Contains(filterText)).ToList();
                    break;

                case 3:
                    // order type
                    ordList = ordList.Where(x => x.Type.ToLower().Contains(filterText)).ToList();
                    break;

                case 4:
                    // order status
                    ordList = ordList.Where(x => x.Status.ToLower().Contains(filterText)).ToList();
                    break;
            }

            // The grid's own collection is refilled rather than replaced, because ItemsSource is
            // bound to this instance once in the constructor.
            dgList.Clear();
            ordList.ForEach(dgList.Add);
        }

        private void dgRequestList_RowDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.REQUEST, PermissionAction.UPDATE)) return;
            if (dgRequestList.SelectedIndex < 0) return;
            OpenRequestConfirm();
        }
        private void dgRequestList_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Swallowing Return stops the DataGrid's default move to the next row, so the
            // selection does not change under the keyboard.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
            }
        }

        private async void OpenChat_Click(object sender, RoutedEventArgs e)
        {
            if (dgRequestList.SelectedIndex < 0) return;

            TempModel request = dgRequestList.SelectedItem as TempModel;
            DBContext db = new DBContext();
            try
            {
                var order = await db.Orders.FirstOrDefaultAsync(x => x.Id == request.Id);
                if (order == null)
                {
                    await MessageDialog.ShowAsync("Không tìm thấy đơn hàng, hãy thử lại!");
                    isSearching = false;
                    GetData(true);
                    return;
                }

                // The chat target is found by the order's customer among connected clients. It is
                // not found by PC name, so if the customer has logged out, the chat fails even
                // though the row still shows the machine.
                var client = StaticData.ClientList.FirstOrDefault(x => x.User != null && x.User.Id == order.CustomerId);
                if (client == null || client.Pc == null)
                {
                    await MessageDialog.ShowAsync("Máy trạm hiện không có người chơi hoặc người chơi đã đăng xuất!");
                    return;
                }

                // A chat window is cached per client and reused, so a conversation keeps a single
                // window.
                if (client.ChatForm == null) client.ChatForm = new ChatForm(client);

                if (!client.ChatForm.isOpen) client.ChatForm.Show();
                else
                {
                    // Minimizing and then restoring brings an already-open window to the front.
                    client.ChatForm.WindowState = WindowState.Minimized;
                    client.ChatForm.Show();
                    client.ChatForm.WindowState = WindowState.Normal;
                }
            }
            finally
            {
                db.Dispose();
            }
        }
        public class TempModel : INotifyPropertyChanged
        {
            private int id;
            private string pcName;
            private string username;
            private string type;
            private decimal totalPrice;
            private DateTime startTime;
            private string status;
            private string note;
            private bool canEdit;
            private bool canDelete;
            
            public int Id { get => id; set { id = value; OnPropertyChanged(nameof(Id)); } }
            public string PcName { get => pcName; set { pcName = value; OnPropertyChanged(nameof(PcName)); } }
            public string Username { get => username; set { username = value; OnPropertyChanged(nameof(Username)); } }
            public string Type { get => type; set { type = value; OnPropertyChanged(nameof(Type)); } }
            public decimal TotalPrice { get => totalPrice; set { totalPrice = value; OnPropertyChanged(nameof(TotalPrice)); } }
            public DateTime StartTime { get => startTime; set { startTime = value; OnPropertyChanged(nameof(StartTime)); } }
            public string Status { get => status; set { status = value; OnPropertyChanged(nameof(Status)); } }
            public string Note { get => note; set { note = value; OnPropertyChanged(nameof(Note)); } }
            public bool CanEdit { get => canEdit; set { canEdit = value; OnPropertyChanged(nameof(CanEdit)); } }
            public bool CanDelete { get => canDelete; set { canDelete = value; OnPropertyChanged(nameof(CanDelete)); } }
            
            /// <summary>
            /// Updating fields in place keeps the same row object, so the grid keeps its selection
            /// and scroll position across one-second refreshes. Replacing the item would reset
            /// both.
            /// </summary>
            public void CopyFrom(TempModel model)
            {
                Id = model.Id;
                PcName = model.PcName;
                Username = model.Username;
                Type = model.Type;
                TotalPrice = model.TotalPrice;
                StartTime = model.StartTime;
                Status = model.Status;
                Note = model.Note;
                CanEdit = model.CanEdit;
                CanDelete = model.CanDelete;
            }

            public event PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged([CallerMemberName] string name = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Nạp danh sách các request lên hiển thị
        /// </summary>
        private void GetData(bool reloadAll = false)
        {
            Task.Run(() =>
            {
                DBContext db = new DBContext();

                var orderTypes = db.OrderTypes.ToList();
                var orders = db.Orders.ToList();

                // Only orders below FINISH are listed, and withdraw orders are left out. The inner
                // join drops any order whose type id has no row in OrderTypes. The filter runs in
                // memory after loading every order and type, so each refresh reads both tables in
                // full.
                var ordList = (from ord in orders.Where(x => x.OrderStatus < RequestState.FINISH && x.OrderTypeId != OrderType.Withdraw).OrderByDescending(x => x.CreateAt)
                               join type in orderTypes on ord.OrderTypeId equals type.Id
                               select new TempModel()
                               {
                                   Id = ord.Id,
                                   PcName = ord.PcName,
                                   Username = ord.Username,
                                   Type = type.Name,
                                   TotalPrice = ord.Price,
                                   StartTime = ord.CreateAt,
                                   Status = ord.OrderStatus == RequestState.PENDING ? "Chờ duyệt" : "Đang thực hiện",
                                   Note = ord.Note,
                                   CanEdit = canEdit,
                                   CanDelete = canDelete,
                               }).ToList();


                // Update request number on badge
                if (StaticData.MainWindow != null)
                {
                    int num = ordList.Count();
                    StaticData.MainWindow.RequestCount = num > 0 ? num.ToString() : "";
                }

                // The collection is bound to the grid and must be changed on the UI thread. This
                // runs on a pool thread, so the work is marshalled back with Invoke.
                Dispatcher.Invoke(() =>
                {
                    if (reloadAll)
                    {
                        // Load all lish
                        try
                        {
                            dgList.Clear();
                            ordList.ForEach(dgList.Add);
                        }
                        catch(Exception ex)
                        {
                            LogHelper.Exception(ex.Message);
                        }
                    }
                    else
                    {
                        // Update list if data changed
                        foreach (var dbOrder in ordList)
                        {
                            var order = dgList.FirstOrDefault(x => x.Id == dbOrder.Id);
                            if (order != null)
                            {
                                // Copy new info to current record
                                order.CopyFrom(dbOrder);
                            }
                            else
                            {
                                // Add new record
                                if (!isSearching) dgList.Add(dbOrder);
                            }
                        }
                    }
                });

            });
        }
        /// <summary>
        /// This is the same load as GetData but awaitable, for callers that must act on dgList
        /// after it has been refilled.
        /// </summary>
        private async Task GetDataAsync(bool reloadAll = false)
        {
            // Assign to task and wait for task to complete the operation
            await Task.Run(() =>
            {

                DBContext db = new DBContext();

                var orderTypes = db.OrderTypes.ToList();
                var orders = db.Orders.ToList();

                var ordList = (from ord in orders.Where(x => x.OrderStatus < RequestState.FINISH && x.OrderTypeId != OrderType.Withdraw).OrderByDescending(x => x.CreateAt)
                               join type in orderTypes on ord.OrderTypeId equals type.Id
                               select new TempModel()
                               {
                                   Id = ord.Id,
                                   PcName = ord.PcName,
                                   Username = ord.Username,
                                   Type = type.Name,
                                   TotalPrice = ord.Price,
                                   StartTime = ord.CreateAt,
                                   Status = ord.OrderStatus == RequestState.PENDING ? "Chờ duyệt" : "Đang thực hiện",
                                   Note = ord.Note,
                                   CanEdit = canEdit,
                                   CanDelete = canDelete,
                               }).ToList();


                // Update request number on badge
                if (StaticData.MainWindow != null)
                {
                    int num = ordList.Count();
                    StaticData.MainWindow.RequestCount = num > 0 ? num.ToString() : "";
                }

                Dispatcher.Invoke(() =>
                {
                    if (reloadAll)
                    {
                        // Load all lish
                        try
                        {
                            dgList.Clear();
                            ordList.ForEach(dgList.Add);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Exception(ex.Message);
                        }
                    }
                    else
                    {
                        // Update list if data changed
                        foreach (var dbOrder in ordList)
                        {
                            var order = dgList.FirstOrDefault(x => x.Id == dbOrder.Id);
                            if (order != null)
                            {
                                // Copy new info to current record
                                order.CopyFrom(dbOrder);
                            }
                            else
                            {
                                // Add new record
                                if (!isSearching) dgList.Add(dbOrder);
                            }
                        }
                    }
                });

            });
        }

        #region Update request
        /// <summary>
        /// Hiển thị màn hình xác nhận đơn hàng
        /// </summary>
        private async void OpenRequestConfirm()
        {
            DBContext db = new DBContext();

            try
            {
                TempModel request = dgRequestList.SelectedItem as TempModel;

                // Get order from db
                var order = await db.Orders.FirstOrDefaultAsync(x => x.Id == request.Id);
                if (order == null) return;

                // Only credit, service and combo orders open a form. Any other type shown in the
                // list does nothing here, though the grid is still reloaded.
                switch (order.OrderTypeId)
                {
                    case OrderType.Topup:
                        TopupRequestForm topupForm = new TopupRequestForm(order.Id);
                        // ShowDialog blocks until the form closes. The timer keeps ticking
                        // meanwhile, because its Invoke calls are dispatched inside the modal
                        // loop.
                        topupForm.ShowDialog();
                        break;

                    case OrderType.BuyProduct:
                        ServiceRequestForm serviceForm = new ServiceRequestForm(order.Id);
                        serviceForm.ShowDialog();
                        break;

                    case OrderType.BuyCombo:
                        ComboRequestForm comboForm = new ComboRequestForm(order.Id);
                        comboForm.ShowDialog();
                        break;
                }
                // A full reload is done because the form may have changed the status so that the
                // order falls out of the list, and the incremental refresh never removes rows. It
                // shows the full list, so the timer goes back to adding new orders.
                isSearching = false;
                GetData(true);
            }
            finally
            {
                db.Dispose();
            }
        }
        #endregion
    }
}
