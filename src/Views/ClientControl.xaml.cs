/*
 * Shows every client PC in a grid that is refreshed every three seconds, and lets the operator act
 * on the selected rows: edit a note, chat, top up the user's account, log out, shut down, restart
 * or force a login. UpdateData is the single refresh path. It snapshots StaticData.ClientList on a
 * worker thread, copies each PC into a bindable row in clientList, and publishes status counts
 * that the status bar binds to. The action handlers use the selected rows' MAC or IP addresses to
 * find the live client objects or to send SocketServerMessage commands through SocketService.
 * After changing state, most of them call UpdateData so the grid shows the result.
 */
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
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Enums;
using SelraNor.Helpers;
using SelraNor.Models;
using SelraNor.Models.SocketModel;
using SelraNor.Services;
using SelraNor.Views.Accounts;
using SelraNor.Views.Clients;
using static SelraNor.MessageDialog;
using static SelraNor.Models.SocketModel.SocketServerMessage;

namespace SelraNor.Views
{
    public partial class ClientControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Bindable row for one PC in the grid. Every setter raises PropertyChanged, even when the
        /// new value is the same as the old one, so the grid redraws each field on every refresh.
        /// All values are display strings, except the id, the user id and the three flags.
        /// </summary>
        private class ClientControllerModel : INotifyPropertyChanged
        {
            int id;
            public int Id
            {
                get => id;
                set
                {
                    id = value;
                    this.OnPropertyChanged(nameof(Id));
                }
            }

            string ipAddress;
            public string IpAddress
            {
                get => ipAddress;
                set
                {
                    ipAddress = value;
                    this.OnPropertyChanged(nameof(IpAddress));
                }
            }

            string macAddress;
            public string MacAddress
            {
                get => macAddress;
                set
                {
                    macAddress = value;
                    this.OnPropertyChanged(nameof(MacAddress));
                }
            }

            string name;
            public string Name
            {
                get => name;
                set
                {
                    name = value;
                    this.OnPropertyChanged(nameof(Name));
                }
            }

            string pcType;
            public string PcType
            {
                get => pcType;
                set
                {
                    pcType = value;
                    this.OnPropertyChanged(nameof(PcType));
                }
            }

            string status;
            public string Status
            {
                get => status;
                set
                {
                    status = value;
                    this.OnPropertyChanged(nameof(Status));
                }
            }

            int? userId;
            public int? UserId
            {
                get => userId;
                set
                {
                    userId = value;
                    this.OnPropertyChanged(nameof(UserId));
                }
            }

            string username;
            public string Username
            {
                get => username;
                set
                {
                    username = value;
                    this.OnPropertyChanged(nameof(Username));
                }
            }

            bool isAdmin;
            public bool IsAdmin
            {
                get => isAdmin;
                set
                {
                    isAdmin = value;
                    this.OnPropertyChanged(nameof(IsAdmin));
                }
            }

            string startTime;
            public string StartTime
            {
                get => startTime;
                set
                {
                    startTime = value;
                    this.OnPropertyChanged(nameof(StartTime));
                }
            }

            string usedTime;
            public string UsedTime
            {
                get => usedTime;
                set
                {
                    usedTime = value;
                    this.OnPropertyChanged(nameof(UsedTime));
                }
            }

            string usedMoney;
            public string UsedMoney
            {
                get => usedMoney;
                set
                {
                    usedMoney = value;
                    this.OnPropertyChanged(nameof(UsedMoney));
                }
            }

            string balance;
            public string Balance
            {
                get => balance;
                set
                {
                    balance = value;
                    this.OnPropertyChanged(nameof(Balance));
                }
            }

            string promotion;
            public string Promotion
            {
                get => promotion;
                set
                {
                    promotion = value;
                    this.OnPropertyChanged(nameof(Promotion));
                }
            }

            string remainingTime;
            public string RemainingTime
            {
                get => remainingTime;
                set
                {
                    remainingTime = value;
                    this.OnPropertyChanged(nameof(RemainingTime));
                }
            }

            string note;
            public string Note
            {
                get => note;
                set
                {
                    note = value;
                    this.OnPropertyChanged(nameof(Note));
                }
            }

            bool isAvailable;
            public bool IsAvailable
            {
                get => isAvailable;
                set
                {
                    isAvailable = value;
                    this.OnPropertyChanged(nameof(IsAvailable));
                }
            }

            bool isOnline;
            public bool IsOnline
            {
                get => isOnline;
                set
                {
                    isOnline = value;
                    this.OnPropertyChanged(nameof(IsOnline));
                }
            }


            public event PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged([CallerMemberName] string name = null)
            {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Rows bound to dgClientList. Adding and removing rows goes through Dispatcher.Invoke. The
        /// properties of existing rows are set directly from the UpdateData worker thread.
        /// </summary>
        ObservableCollection<ClientControllerModel> clientList = null;
        /// <summary>
        /// Guards the body of UpdateData so that refreshes run one at a time.
        /// </summary>
        readonly object updateLock = new object();
        /// <summary>
        /// True while a search filter is applied. Set by btnSearch_Click, and turned off again by
        /// UpdateData once the search text is cleared.
        /// </summary>
        bool isSearching = false;

        /// <summary>
        /// The status-bar totals are doubles so that TotalRatio can be computed from them without
        /// casts. They are set only on the UI thread, at the end of UpdateData.
        /// </summary>
        double totalClient = 0;
        public double TotalClient
        {
            get => totalClient;
            set
            {
                totalClient = value;
                this.OnPropertyChanged(nameof(TotalClient));
            }
        }

        double totalOnline = 0;
        public double TotalOnline
        {
            get => totalOnline;
            set
            {
                totalOnline = value;
                this.OnPropertyChanged(nameof(TotalOnline));
            }
        }

        double totalAvailable = 0;
        public double TotalAvailable
        {
            get => totalAvailable;
            set
            {
                totalAvailable = value;
                this.OnPropertyChanged(nameof(TotalAvailable));
            }
        }

        double totalOffline = 0;
        public double TotalOffline
        {
            get => totalOffline;
            set
            {
                totalOffline = value;
                this.OnPropertyChanged(nameof(TotalOffline));
            }
        }

        /// <summary>
        /// Percentage of PCs counted as online, for example 25 when 1 of 4 PCs is online.
        /// </summary>
        double totalRatio = 0;
        public double TotalRatio
        {
            get => totalRatio;
            set
            {
                totalRatio = value;
                this.OnPropertyChanged(nameof(TotalRatio));
            }
        }

        /// <summary>
        /// Binds the status bar to this control's totals, fills the filter combo box, binds the
        /// grid, and starts the refresh timer.
        /// </summary>
        public ClientControl()
        {
            InitializeComponent();

            // The status bar binds to TotalClient, TotalOnline and the other totals on this
            // control, not on the grid's rows.
            this.statusBar.DataContext = this;

            // Each combo box item shows its Key text and yields its int Value. UpdateData treats
            // value 1 as a match on PC name and value 2 as a match on username.
            cbFilterType.DisplayMemberPath = "Key";
            cbFilterType.SelectedValuePath = "Value";
            List<KeyValuePair<string, int>> items = new List<KeyValuePair<string, int>>()
            {
                new KeyValuePair<string, int>("Tên máy", 1),
                new KeyValuePair<string, int>("Tên người dùng", 2),
            };
            cbFilterType.ItemsSource = items;
            // Selecting the first item ensures SelectedValue is not null when UpdateData casts it
            // to int.
            cbFilterType.SelectedIndex = 0;

            clientList = new ObservableCollection<ClientControllerModel>();
            dgClientList.ItemsSource = clientList;

            // Timer; a previous instance's timer is released first.
            StaticTimer.ClientControlMainTmr?.Dispose();
            // The timer is static, so only the latest ClientControl instance is refreshed by it.
            StaticTimer.ClientControlMainTmr = new System.Timers.Timer();
            StaticTimer.ClientControlMainTmr.Interval = 3000;
            StaticTimer.ClientControlMainTmr.AutoReset = true;
            // Elapsed fires on a thread-pool thread. UpdateData reads txtFilterValue and
            // cbFilterType, which must be read on the UI thread, so the call is marshalled through
            // the Dispatcher.
            StaticTimer.ClientControlMainTmr.Elapsed += (s, ev) => this.Dispatcher.Invoke(new Action(() => UpdateData()));
            StaticTimer.ClientControlMainTmr.Start();
        }

        /// <summary>
        /// Fills the grid as soon as the control loads, instead of waiting up to three seconds for
        /// the first timer tick.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateData();
        }

        /// <summary>
        /// Acts only on the single selected row. The note form is identified by the PC's MAC
        /// address, and the grid is refreshed only when the dialog returns true.
        /// </summary>
        private void EditNote_Click(object sender, RoutedEventArgs e)
        {
            if (dgClientList.SelectedIndex < 0) return;

            var selectedClient = dgClientList.SelectedItem as ClientControllerModel;

            var editNoteForm = new EditNoteForm(selectedClient.MacAddress);
            if (editNoteForm.ShowDialog() == true)
            {
                UpdateData();
            }
        }

        /// <summary>
        /// Finds the live client object by the selected row's MAC address. Chat needs both a PC and
        /// a logged-in user, and each failed check shows a message and stops.
        /// </summary>
        private async void OpenChat_Click(object sender, RoutedEventArgs e)
        {
            if (dgClientList.SelectedIndex < 0) return;

            var selectedClient = dgClientList.SelectedItem as ClientControllerModel;
            var client = StaticData.ClientList.FirstOrDefault(x => x.Pc.MacAddress == selectedClient.MacAddress);

            if (client == null || client.Pc == null)
            {
                await ShowAsync("Không tìm thấy máy trạm, hãy thử lại!");
                return;
            }

            if (client.User == null)
            {
                await ShowAsync("Máy trạm hiện không có người chơi!");
                return;
            }

            // The chat window is created once and stored on the client object, so later clicks
            // reuse the same window.
            if (client.ChatForm == null)
                client.ChatForm = new ChatForm(client);

            if (!client.ChatForm.isOpen)
                client.ChatForm.Show();
            else
            {
                // Minimizing, showing and then restoring the already open window brings it back to
                // the front.
                client.ChatForm.WindowState = WindowState.Minimized;
                client.ChatForm.Show();
                client.ChatForm.WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// Ends the sessions on the selected PCs after a confirmation. One DbContext serves the
        /// whole loop. Its queries are awaited one after another, while the logout messages are
        /// collected and awaited together at the end.
        /// </summary>
        private async void LogOutPC_Click(object sender, RoutedEventArgs e)
        {
            if (dgClientList.SelectedItems.Count <= 0) return;
            var selectedClients = dgClientList.SelectedItems.Cast<ClientControllerModel>().ToList();

            var result = await ShowAsync("Xác nhận đăng xuất máy đã chọn?", MessageDialogButtonType.YesNo);
            if (result)
            {
                using (var db = new DBContext())
                {
                    var tasks = new List<Task>();

                    foreach (var item in selectedClients)
                    {
                        // Rows are matched to live clients by MAC address. Rows with no live
                        // client, and clients that are not ONLINE, are skipped.
                        var client = StaticData.ClientList.Where(x => x.Pc.MacAddress == item.MacAddress).FirstOrDefault();
                        if (client != null)
                        {
                            if (client.Status != ClientStatus.ONLINE) continue;

                            // ClientPayHelper.Pay runs while client.User and StartTime are still
                            // set, because both are cleared a few lines below.
                            ClientPayHelper.Pay(client);

                            // The Login row is looked up by client.User.Id, so this lookup must
                            // come before User is set to null.
                            var login = await db.Logins.FirstOrDefaultAsync(x => x.UserId == client.User.Id);
                            if (login != null)
                            {
                                db.Logins.Remove(login);
                                await db.SaveChangesAsync();
                            }

                            // Clearing the session locally marks the PC AVAILABLE. The UpdateData
                            // call that follows shows the change before the Logout message is
                            // sent.
                            client.StartTime = null;
                            client.User = null;
                            client.Status = ClientStatus.AVAILABLE;

                            UpdateData();

                            var serverMsg = new SocketServerMessage { Type = SocketServerMessageType.Logout };
                            tasks.Add(SocketService.SendToAsync(client.Pc.IpAddress, serverMsg));
                        }
                    }

                    await Task.WhenAll(tasks);
                }
            }
        }


        /// <summary>
        /// Sends a Shutdown message to each selected PC after a confirmation. Rows that are neither
        /// online nor available, that is OFFLINE rows, are skipped. The IP address comes from the
        /// row as of its last refresh.
        /// </summary>
        private async void ShutdownPC_Click(object sender, RoutedEventArgs e)
        {
            if (dgClientList.SelectedItems.Count <= 0) return;
            var selectedClients = dgClientList.SelectedItems.Cast<ClientControllerModel>().ToList();

            var result = await ShowAsync("Xác nhận tắt máy đã chọn?", MessageDialogButtonType.YesNo);
            if (result)
            {
                var tasks = new List<Task>();

                foreach (var client in selectedClients)
                {
                    if (!client.IsOnline && !client.IsAvailable) continue;

                    var serverMsg = new SocketServerMessage { Type = SocketServerMessageType.Shutdown };
                    tasks.Add(SocketService.SendToAsync(client.IpAddress, serverMsg));
                }

                await Task.WhenAll(tasks);
            }
        }

        /// <summary>
        /// Sends a Restart message to every selected PC. No status check is made, so offline rows
        /// are included too.
        /// </summary>
        private async void RestartPC_Click(object sender, RoutedEventArgs e)
        {
            if (dgClientList.SelectedItems.Count <= 0) return;
            var selectedClients = dgClientList.SelectedItems.Cast<ClientControllerModel>().ToList();

            var result = await ShowAsync("Xác nhận khởi động lại máy đã chọn?", MessageDialogButtonType.YesNo);
            if (result)
            {
                var tasks = new List<Task>();

                foreach (var client in selectedClients)
                {
                    var serverMsg = new SocketServerMessage { Type = SocketServerMessageType.Restart };
                    tasks.Add(SocketService.SendToAsync(client.IpAddress, serverMsg));
                }

                await Task.WhenAll(tasks);
            }
        }

        /// <summary>
        /// Logs the currently signed-in staff account into the selected PCs. Only admins may do
        /// this, and the role is checked before the selection.
        /// </summary>
        private async void ForceLoginList_Click(object sender, RoutedEventArgs e)
        {
            if (StaticData.User == null || StaticData.User.UserRoleId != UserRoleType.Admin)
            {
                await ShowAsync("Bạn không có quyền truy cập!");
                return;
            }

            if (dgClientList.SelectedItems.Count <= 0) return;
            var selectedClients = dgClientList.SelectedItems.Cast<ClientControllerModel>().ToList();

            var tasks = new List<Task>();

            var result = await ShowAsync("Xác nhận đăng nhập máy đã chọn?", MessageDialogButtonType.YesNo);
            if (result)
            {
                foreach (var item in selectedClients)
                {
                    // Only rows that are available but not online get the message, so PCs that are
                    // offline or already in use are skipped.
                    if (!item.IsAvailable || item.IsOnline) continue;

                    var client = StaticData.ClientList.Where(x => x.Pc.MacAddress == item.MacAddress).FirstOrDefault();
                    if (client == null) continue;

                    // One timestamp is shared by every age check and combo window test in this
                    // iteration.
                    DateTime now = DateTime2.Now;

                    using (var db = new DBContext())
                    {
                        var user = StaticData.User;
                        // Chat messages are loaded in full here and trimmed to the last 8 hours
                        // when the message is built.
                        var chatMessages = db.ChatMessages.Where(x => x.UserId == user.Id).ToList();

                        var order = db.Orders.Where(x => x.CustomerId == user.Id).ToList();
                        // Keeps pending and in-progress orders regardless of age. Finished and
                        // canceled orders are kept only if they were updated less than 8 hours
                        // ago: one updated 5 hours ago stays, one updated 9 hours ago is dropped.
                        // Any other status is dropped.
                        order = order.Where(x =>
                        {
                            if (x.OrderStatus == RequestState.FINISH || x.OrderStatus == RequestState.CANCELED)
                            {
                                return now.Subtract(x.UpdateAt).TotalHours < 8;
                            }
                            else if (x.OrderStatus == RequestState.PENDING || x.OrderStatus == RequestState.DOING)
                            {
                                return true;
                            }
                            return false;
                        }).ToList();

                        var orderIds = order.Select(x => x.Id).ToList();

                        // Loads the line items of the orders that were kept.
                        var orderDetail = db.OrderDetails.Where(x => orderIds.Contains(x.OrderId)).ToList();

                        // Combos that are active at this moment for this PC's type and this user.
                        // The query is deferred and runs when ToList is called in the message
                        // initializer below, while db is still open.
                        var comboLoginsQuery = db.ComboLogins
                            .Join(
                                db.Combos,
                                cbl => cbl.ComboId,
                                cb => cb.Id,
                                (cbl, cb) => new { cbl, cb }
                            )
                            .Where(h => h.cb.PersonalComputerTypeId == client.Pc.PersonalComputerTypeId &&
                                        h.cbl.UserId == user.Id &&
                                        h.cbl.BeginTime <= now &&
                                        now <= h.cbl.EndTime)
                            .Select(h => h.cbl);

                        // The message carries the account details, the decrypted password, the
                        // balances, and the filtered combos (latest EndTime first), chats and
                        // orders that the client needs to open the session.
                        var serverMsg = new SocketServerMessage
                        {
                            Type = SocketServerMessageType.ForceLogin,
                            Name = user.Name,
                            UserId = user.Id,
                            Username = user.UserName,
                            Password = EncryptionHelper.Decrypt(user.Password),
                            RoleId = user.UserRoleId,
                            AccountBalance = user.AccountBalance,
                            PromotionBalance = user.PromotionBalance,
                            IsSuccess = true,
                            ComboLogins = comboLoginsQuery.OrderByDescending(x => x.EndTime).ToList(),
                            ChatMessages = chatMessages.Where(x => now.Subtract(x.CreatedAt).TotalHours < 8).ToList(),
                            Order = order,
                            OrderDetails = orderDetail,
                        };

                        tasks.Add(SelraNor.Services.SocketService.SendToAsync(item.IpAddress, serverMsg));
                    }
                }

                // The sends run concurrently and are awaited together. Database work in the loop
                // runs synchronously, one PC at a time.
                await Task.WhenAll(tasks);
            }
        }

        /// <summary>
        /// Manual refresh. Any active search stays in effect.
        /// </summary>
        private void btnReload_Click(object sender, RoutedEventArgs e)
        {
            UpdateData();
        }

        /// <summary>
        /// Pressing Enter in the filter box raises the search button's Click event, so it goes
        /// through the same path as clicking it. Handled stops further processing of the key.
        /// </summary>
        private void txtFilterValue_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Turns search mode on only when there is text and a filter type is selected. An empty box
        /// turns it off, and the refresh then re-adds the rows that were filtered out.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            this.isSearching = !string.IsNullOrEmpty(txtFilterValue.Text) && cbFilterType.SelectedIndex >= 0;

            UpdateData();
        }

        /// <summary>
        /// Requires the top-up permission. The form opens only if the selected row has a logged-in
        /// user, but the grid is refreshed in either case.
        /// </summary>
        private async void TopUp_Click(object sender, RoutedEventArgs e)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.ACCOUNT, PermissionAction.TOPUP))
            {
                await ShowAsync("Bạn không có quyền truy cập!");
                return;
            }

            if (dgClientList.SelectedIndex < 0) return;

            var selectedItem = dgClientList.SelectedItem as ClientControllerModel;

            if (selectedItem.UserId != null)
            {
                var accountTopupForm = new AccountTopupForm(selectedItem.UserId.Value);
                accountTopupForm.ShowDialog();
            }

            this.UpdateData();
        }


        /// <summary>
        /// UI values are read here on the UI thread. The rest of the work runs on a worker thread,
        /// which marshals collection changes and the totals back through the Dispatcher.
        /// </summary>
        private void UpdateData()
        {
            // Search mode ends on the next refresh, including a timer tick, once the filter text
            // has been cleared.
            if (isSearching)
                isSearching = !string.IsNullOrEmpty(txtFilterValue.Text) && cbFilterType.SelectedIndex >= 0;

            var filterText = txtFilterValue.Text.ToLower();
            var selectedFilter = (int)cbFilterType.SelectedValue;

            Task.Run(() =>
            {
                // The timer and the buttons can start runs that overlap; one at a time reads and
                // fills clientList, so a PC is never added twice.
                lock (updateLock)
                {
                    // Takes a snapshot of the shared list, so later changes to
                    // StaticData.ClientList do not affect this pass.
                    var clients = StaticData.ClientList.ToList();

                    double _totalClient = clients.Count;
                    double _totalOnline = 0;
                    double _totalAvailable = 0;
                    double _totalOffline = 0;
                    double _totalRatio = 0;

                    // Rows are processed in PC-name order. New rows are appended to the end of
                    // clientList, which is the order in which they are first seen.
                    foreach (var item in clients.OrderBy(x => x.Pc.Name))
                    {
                        #region Update the client list

                        // Every field below is read from this clone, not from the shared live
                        // object.
                        var pc = item.Clone();

                        // Counting happens before the search filter, so the totals always describe
                        // every PC, not just the visible rows. Any status other than the three
                        // named ones is counted as online.
                        switch (pc.Status)
                        {
                            case ClientStatus.ONLINE:
                                _totalOnline += 1;
                                break;

                            case ClientStatus.AVAILABLE:
                                _totalAvailable += 1;
                                break;

                            case ClientStatus.OFFLINE:
                                _totalOffline += 1;
                                break;

                            default:
                                _totalOnline += 1;
                                break;
                        }

                        // An existing row is found by PC id. If there is none, a new row is
                        // created further down.
                        var client = clientList.FirstOrDefault(x => x.Id == pc.Pc.Id);

                        // A PC that fails the active filter has its row removed, if it has one,
                        // and is skipped. Username filtering also hides PCs with no user. Both
                        // matches are case-insensitive substring tests.
                        if (isSearching)
                        {
                            if (selectedFilter == 1 && !pc.Pc.Name.ToLower().Contains(filterText))
                            {
                                if (client != null)
                                    this.Dispatcher.Invoke(() => clientList.Remove(client));
                                continue;
                            }

                            if (selectedFilter == 2 && (pc.User == null || !pc.User.UserName.ToLower().Contains(filterText)))
                            {
                                if (client != null)
                                    this.Dispatcher.Invoke(() => clientList.Remove(client));
                                continue;
                            }
                        }

                        // A new row gets its session fields only when the PC is ONLINE. Otherwise
                        // those fields stay null.
                        if (client == null)
                        {
                            var clientModel = new ClientControllerModel
                            {
                                Id = pc.Pc.Id,
                                IpAddress = pc.Pc.IpAddress,
                                MacAddress = pc.Pc.MacAddress,
                                Name = pc.Pc.Name,
                                Status = pc.Status.ToString(),
                                PcType = pc.Pc.PersonalComputerType.Name,
                                UserId = pc.User?.Id,
                                Note = !string.IsNullOrEmpty(pc.Pc.Note) ? pc.Pc.Note : "",
                                IsAvailable = pc.Status != ClientStatus.OFFLINE,
                                IsOnline = pc.Status == ClientStatus.ONLINE,
                            };

                            if (pc.Status == ClientStatus.ONLINE)
                            {
                                clientModel.Username = pc.User != null ? pc.User.UserName : "";
                                clientModel.IsAdmin = pc.User.UserRoleId == UserRoleType.Admin;
                                clientModel.StartTime = pc.StartTime != null ? $"{pc.StartTime.Value.ToString("dd/MM/yyyy HH:mm")}" : "";
                                // Elapsed time is shown as whole hours plus the minutes part. For
                                // example, 26 h 5 min gives TotalHours 26.08, which truncates to
                                // 26 and is shown as "26:05". Hours are not capped at 24.
                                clientModel.UsedTime = pc.StartTime != null ? $"{Math.Truncate((DateTime2.Now - pc.StartTime.Value).TotalHours)}:{(DateTime2.Now - pc.StartTime.Value).ToString("mm")}" : "";
                                clientModel.RemainingTime = pc.RemainingTime != null ? $"{Math.Truncate(pc.RemainingTime.Value.TotalHours)}:{pc.RemainingTime.Value.ToString("mm")}" : "";
                            }

                            this.Dispatcher.Invoke(() => clientList.Add(clientModel));
                        }
                        else
                        {
                            // An existing row is overwritten field by field with the snapshot
                            // values, so bindings update in place and the selection is kept.
                            client.IpAddress = pc.Pc.IpAddress;
                            client.MacAddress = pc.Pc.MacAddress;
                            client.Name = pc.Pc.Name;
                            client.Status = pc.Status.ToString();
                            client.PcType = pc.Pc.PersonalComputerType.Name;
                            client.UserId = pc.User?.Id;
                            client.Note = !string.IsNullOrEmpty(pc.Pc.Note) ? pc.Pc.Note : "";
                            client.IsAvailable = pc.Status != ClientStatus.OFFLINE;
                            client.IsOnline = pc.Status == ClientStatus.ONLINE;

                            if (pc.Status == ClientStatus.ONLINE)
                            {
                                client.Username = pc.User != null ? pc.User.UserName : "";
                                client.IsAdmin = pc.User.UserRoleId == UserRoleType.Admin;
                                client.StartTime = pc.StartTime != null ? $"{pc.StartTime.Value.ToString("dd/MM/yyyy HH:mm")}" : "";
                                client.UsedTime = pc.StartTime != null ? $"{Math.Truncate((DateTime2.Now - pc.StartTime.Value).TotalHours)}:{(DateTime2.Now - pc.StartTime.Value).ToString("mm")}" : "";
                                client.RemainingTime = pc.RemainingTime != null ? $"{Math.Truncate(pc.RemainingTime.Value.TotalHours)}:{pc.RemainingTime.Value.ToString("mm")}" : "";
                                // Amounts are rounded to whole units, with halves rounded away
                                // from zero, and formatted with the current culture's group
                                // separator plus the đ suffix. For example, 12500.5 becomes 12501
                                // and then "12,501đ" under an English culture.
                                client.UsedMoney = pc.UsedMoney != null ? $"{Math.Round(pc.UsedMoney.Value, 0, MidpointRounding.AwayFromZero).ToString("N0")}đ" : "";
                                client.Balance = pc.User != null ? $"{Math.Round(pc.User.AccountBalance, 0, MidpointRounding.AwayFromZero).ToString("N0")}đ" : "";
                                client.Promotion = pc.User != null ? $"{Math.Round(pc.User.PromotionBalance, 0, MidpointRounding.AwayFromZero).ToString("N0")}đ" : "";
                            }
                            else
                            {
                                // When a PC is not ONLINE, its session fields are blanked, so
                                // values from an earlier session do not stay visible.
                                client.Username = "";
                                client.IsAdmin = false;
                                client.StartTime = "";
                                client.UsedTime = "";
                                client.RemainingTime = "";
                                client.UsedMoney = "";
                                client.Balance = "";
                                client.Promotion = "";
                            }
                        }

                        #endregion
                    }

                    // The online share is rounded to two decimals and then scaled to a percentage.
                    // For example, 1 online of 4 gives 0.25, shown as 25. With no PCs the result
                    // is 0, which avoids dividing by zero.
                    _totalRatio = _totalClient > 0 ? Math.Round(_totalOnline / _totalClient, 2) * 100 : 0;

                    // All five totals are published in one Dispatcher call, so the status bar
                    // updates them together.
                    this.Dispatcher.Invoke(() =>
                    {
                        TotalClient = _totalClient;
                        TotalOnline = _totalOnline;
                        TotalAvailable = _totalAvailable;
                        TotalOffline = _totalOffline;
                        TotalRatio = _totalRatio;
                    });
                }
            });
        }
        /// <summary>
        /// Notifies the status bar bindings when one of the Total properties changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
