/*
 * Shows the blocked websites stored in the database in a grid, filtered by name or by link, and
 * lets users with the WEB_BLOCK permissions add, edit, delete or import entries from the cloud
 * API. Every change ends with UpdateData, which queries on a background thread and refills the
 * bound collection on the UI thread. Delete and import also call UpdateDataHelper.UpdateBlocking.
 * Delete also sends a RemoveWebBlocking message with the removed link through SocketService. The
 * Loaded handler sets the editing flag before the first load, and every row gets a copy of it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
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
using SelraNor.Services;

namespace SelraNor.Views
{
    /// <summary>
    /// Interaction logic for WebBlockingControl.xaml
    /// </summary>
    public partial class WebBlockingControl : UserControl
    {
        /// <summary>
        /// Delete and import replace this with a fresh context before they read, so they query the
        /// database rather than entities tracked by an earlier context.
        /// </summary>
        private DBContext db;
        /// <summary>
        /// Bound as the grid's ItemsSource in the constructor. UpdateData clears and refills this
        /// same instance, so the binding never has to be reset.
        /// </summary>
        ObservableCollection<TempModel> dgList = new ObservableCollection<TempModel>();
        /// <summary>
        /// Set from the UPDATE permission when the control loads, and copied into each row's
        /// CanEdit by UpdateData.
        /// </summary>
        bool canEdit = false;
        public WebBlockingControl()
        {
            InitializeComponent();
            db = new DBContext();
            // UpdateData reads SelectedIndex, not the selected key. The order of the two Add calls
            // therefore decides the filter: index 0 matches on Name, and any higher index matches
            // on Link.
            cbFilterType.SelectedValuePath = "Key";
            cbFilterType.DisplayMemberPath = "Value";
            cbFilterType.Items.Add(new KeyValuePair<int, string>(0, "Tên website"));
            cbFilterType.Items.Add(new KeyValuePair<int, string>(1, "URL"));
            cbFilterType.SelectedIndex = 0;
            dataGrid.ItemsSource = dgList;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // This runs again whenever Loaded fires, so the flag follows the current user each
            // time the control is shown.
            canEdit = StaticData.User != null && StaticData.User.HavePermission(PermissionName.WEB_BLOCK, PermissionAction.UPDATE);
            UpdateData();
        }

        /// <summary>
        /// ShowDialog blocks until the add window closes. The list is then reloaded whether or not
        /// anything was saved.
        /// </summary>
        private async void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.WEB_BLOCK, PermissionAction.CREATE))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }
            var add = new WebBlocking.AddBlockedWebsite();
            add.ShowDialog();
            UpdateData();
        }
        private async void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Selection is checked before permission, so with no row selected the user gets no
            // message at all.
            if (dataGrid.SelectedIndex < 0) return;
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.WEB_BLOCK, PermissionAction.UPDATE))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }
            var selectedItem = dataGrid.SelectedItem as TempModel;

            OpenEdit(selectedItem.Id);
        }
        private async void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid.SelectedIndex < 0) return;
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.WEB_BLOCK, PermissionAction.DELETE))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }


            var selectedItem = dataGrid.SelectedItem as TempModel;
            // The confirmation returns a nullable bool. Only an explicit true deletes, and No or
            // closing the box just reloads.
            var rs = MessageBoxCustom.Show("Xác nhận xoá ?", Enums.MessageType.Confirmation, Enums.MessageDialogButtonType.YesNo);
            if (rs != null && rs == true)
            {
                db = new DBContext();
                // The row is fetched by Id because the grid holds TempModel projections, which a
                // context cannot remove.
                var website = await db.WebManagements.FirstOrDefaultAsync(x => x.Id == selectedItem.Id);
            
                if (website != null)
                {
                    db.WebManagements.Remove(website);
                    await db.SaveChangesAsync();
                }
                // This runs even when the row was not found, so the clients are still refreshed.
                UpdateDataHelper.UpdateBlocking();
                UpdateData();

                // Name carries the removed row's Link, so receivers get the URL rather than the
                // display name.
                var serverMsg = new Models.SocketModel.SocketServerMessage()
                {
                    Type = Models.SocketModel.SocketServerMessageType.RemoveWebBlocking,
                    Name = website?.Link
                };
                // A row already gone had no link to unblock.
                if (website != null)
                    SocketService.SendToAll(serverMsg);
                await MessageDialog.ShowAsync("Đã xoá thành công!");
            }
            else
            {
                UpdateData();
            }
        }

        private void btnReload_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the filter before reloading makes the grid show every row again.
            txtFilterValue.Text = "";
            UpdateData();
        }

        private void txtFilterValue_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter takes the same path as clicking Search. Handled stops the key from being
                // processed further.
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                e.Handled = true;
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            UpdateData();
        }

        private void dg_RowDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Unlike the buttons, a double-click without UPDATE permission is ignored silently.
            if (dataGrid.SelectedIndex < 0) return;
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.WEB_BLOCK, PermissionAction.UPDATE))
                return;
            var c = dataGrid.SelectedItem as TempModel;
            OpenEdit(c.Id);
        }

        private async void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            // Disabling the button during the await stops a second click from starting an
            // overlapping import. It is enabled again once the handler finishes.
            btnDownload.IsEnabled = false;
            var cloudApiService = new SelraNor.Services.Impl.CloudApiService();
            var dataWebBlock = await cloudApiService.GetWebBlocksAsync();
            if (dataWebBlock.Count > 0)
            {
                db = new DBContext();
                int countSuccess = 0;
                foreach (var web in dataWebBlock)
                {
                    // Duplicates are checked by Name against saved rows only. Rows added earlier
                    // in this loop are not saved yet, so two cloud entries with the same Name are
                    // both added. For example, with "A" already stored and the cloud returning A
                    // and B, only B is added and countSuccess ends at 1.
                    bool alreadyExist = db.WebManagements.Any(x => x.Name == web.Name);
                    if (!alreadyExist)
                    {
                        var newweb = new WebManagement
                        {
                            Name = web.Name,
                            Link = web.Link,
                            Description = web.Description ?? "",
                            isActive = true
                        };
                        // A null cloud description is stored as an empty string, and every
                        // imported row starts active.
                        db.WebManagements.Add(newweb);
                        countSuccess++;
                    }
                }
                if (countSuccess > 0)
                {
                    // One SaveChanges call writes all the rows queued in the loop.
                    db.SaveChanges();
                    // The new rows are pushed to the client PCs, as after add, edit and delete.
                    UpdateDataHelper.UpdateBlocking();
                    UpdateData();
                    MessageBoxCustom.Show("Cập nhật dữ liệu thành công!");
                }
                else
                {
                    MessageBoxCustom.Show("Không có dữ liệu mới.");
                }
            }
            else
            {
                // An empty list from the API gets the same message as a failed download.
                MessageBoxCustom.Show("Không thể tải dữ liệu từ máy chủ. Vui lòng thử lại.");
            }
            btnDownload.IsEnabled = true;
        }
        /// <summary>
        /// The context menu's add, edit and delete handlers repeat the button handlers.
        /// </summary>
        private async void mniAdd_Click(object sender, RoutedEventArgs e)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.WEB_BLOCK, PermissionAction.CREATE))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }
            var add = new WebBlocking.AddBlockedWebsite();
            add.ShowDialog();
            UpdateData();
        }

        private async void mniEdit_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid.SelectedIndex < 0) return;
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.WEB_BLOCK, PermissionAction.UPDATE))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }
            var selectedItem = dataGrid.SelectedItem as TempModel;

            OpenEdit(selectedItem.Id);
        }

        private async void mniDelete_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid.SelectedIndex < 0) return;
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.WEB_BLOCK, PermissionAction.DELETE))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }


            var selectedItem = dataGrid.SelectedItem as TempModel;
            var rs = MessageBoxCustom.Show("Xác nhận xoá ?", Enums.MessageType.Confirmation, Enums.MessageDialogButtonType.YesNo);
            if (rs != null && rs == true)
            {
                db = new DBContext();
                var website = await db.WebManagements.FirstOrDefaultAsync(x => x.Id == selectedItem.Id);
                
                if (website != null)
                {
                    db.WebManagements.Remove(website);
                    await db.SaveChangesAsync();
                }
                UpdateDataHelper.UpdateBlocking();
                UpdateData();

                var serverMsg = new Models.SocketModel.SocketServerMessage()
                {
                    Type = Models.SocketModel.SocketServerMessageType.RemoveWebBlocking,
                    Name = website?.Link
                };
                // A row already gone had no link to unblock.
                if (website != null)
                    SocketService.SendToAll(serverMsg);
                await MessageDialog.ShowAsync("Đã xoá thành công!");
            }
            else
            {
                UpdateData();
            }
        }

        /// <summary>
        /// The shape of one grid row. CanEdit gives each row its own copy of the control-level
        /// flag, so the row template can bind to it.
        /// </summary>
        private class TempModel
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public string Link { get; set; }
            public string Description { get; set; }
            public bool isActive { get; set; }
            public bool CanEdit { get; set; }
        }

        public void UpdateData()
        {
            // The filter text and index are read on the UI thread before Task.Run, because
            // controls can't be touched from the worker thread. Both sides are lowercased, so the
            // match ignores case: "Face" becomes "face" and matches "Facebook".
            string textSearch = txtFilterValue.Text.ToLower();
            int filterType = cbFilterType.SelectedIndex;
            // The task is not awaited, so UpdateData returns before the rows arrive. Callers such
            // as delete show their message while the reload is still running.
            Task.Run(() =>
            {
                // A context of its own, so the db field that delete and download use is never
                // swapped under them.
                var db = new DBContext();
                var wmQuery = db.WebManagements.AsQueryable();
                if (!string.IsNullOrWhiteSpace(textSearch))
                {
                    if (filterType > 0)
                        wmQuery = wmQuery.Where(x => x.Link.ToLower().Contains(textSearch));
                    else wmQuery = wmQuery.Where(x => x.Name.ToLower().Contains(textSearch));
                }
                // Rows are sorted by Name whichever filter is applied.
                var result = wmQuery.OrderBy(x => x.Name);
                // The projection runs inside the query, so only these columns are read and no
                // entities are tracked by the worker's context.
                var webList = result.Select(x => new TempModel
                {
                    Name = x.Name,
                    Link = x.Link,
                    Id = x.Id,
                    Description = x.Description,
                    isActive = x.isActive,
                    CanEdit = canEdit
                }).ToList();
                // Invoke moves the refill onto the UI thread, since the grid's bound collection
                // must only change there. The list is cleared and then refilled with the new rows
                // in sorted order.
                Dispatcher.Invoke(() =>
                {
                    dgList.Clear();
                    webList.ForEach(dgList.Add);
                });
            });
            
        }
        /// <summary>
        /// Opens the modal edit window for the given Id and reloads after it closes, whatever the
        /// outcome.
        /// </summary>
        void OpenEdit(int id)
        {
            new WebBlocking.EditBlockedWebsite(id).ShowDialog();
            UpdateData();
        }
    }

}
