/*
 * A WPF control lists the blocked-application records in AppManagements and lets a user add, edit,
 * delete, search them or import them from a cloud service. Every path ends in UpdateData, which
 * rebuilds the grid's bound collection from the database on a worker thread. Add and edit run in
 * modal windows, so the refresh happens only after the window closes. Delete and download also
 * call UpdateDataHelper.UpdateBlocking after saving. Each action first checks the current
 * StaticData.User for the matching APP_BLOCK permission.
 */
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Enums;
using SelraNor.Services.Impl;
using SelraNor.Views.AppBlocking;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelraNor.Views
{
    public partial class AppBlockingControl : UserControl
    {
        /// <summary>
        /// Delete and download replace this with a fresh DBContext before using it, so each
        /// operation reads the current rows.
        /// </summary>
        private DBContext db;
        /// <summary>
        /// Bound to the grid once, in the constructor. Later loads clear and refill this same
        /// instance instead of replacing it, so the binding keeps working.
        /// </summary>
        private ObservableCollection<TempModel> dgList = new ObservableCollection<TempModel>();
        /// <summary>
        /// Set in UserControl_Loaded before the first UpdateData and copied into each row's
        /// CanEdit. It is not read again afterwards, so a permission change shows only on the next
        /// load.
        /// </summary>
        private bool canEdit = false;

        public AppBlockingControl()
        {
            InitializeComponent();
            db = new DBContext();

            // Each item is a key/value pair: the key is the selected value and the text is
            // displayed. UpdateData uses SelectedIndex, where 0 filters on Name and any higher
            // index filters on FileName.
            cbFilterType.SelectedValuePath = "Key";
            cbFilterType.DisplayMemberPath = "Value";
            cbFilterType.Items.Add(new KeyValuePair<int, string>(0, "Tên ứng dụng"));
            cbFilterType.Items.Add(new KeyValuePair<int, string>(1, "Tên file"));
            cbFilterType.SelectedIndex = 0;

            dataGrid.ItemsSource = dgList;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A null user gives false here, so every row is shown as not editable.
            canEdit = StaticData.User != null && StaticData.User.HavePermission(PermissionName.APP_BLOCK, PermissionAction.UPDATE);
            UpdateData();
        }

        private async void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Checks CREATE before opening the dialog. A null user counts as unauthorized and gets
            // the same message.
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.APP_BLOCK, PermissionAction.CREATE))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }

            var window = new AddBlockedApp();
            // ShowDialog blocks until the window closes, so the refresh below sees whatever the
            // window saved.
            window.ShowDialog();

            UpdateData();
        }

        private async void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected the button does nothing and shows no message.
            if (dataGrid.SelectedIndex < 0)
                return;

            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.APP_BLOCK, PermissionAction.UPDATE))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }

            var item = dataGrid.SelectedItem as TempModel;
            OpenEdit(item.Id);
        }

        private async void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid.SelectedIndex < 0)
                return;

            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.APP_BLOCK, PermissionAction.DELETE))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }

            // Only an explicit Yes (true) deletes. No, or closing the dialog (false or null), just
            // refreshes the list.
            bool? result = MessageBoxCustom.Show("Xác nhận xoá ?", MessageType.Confirmation, MessageDialogButtonType.YesNo);
            if (result.HasValue && result.Value)
            {
                var item = dataGrid.SelectedItem as TempModel;
                db = new DBContext();

                // Looks the row up by the grid item's Id. If no row has that Id, the removal and
                // save are skipped, and the flow still continues.
                var app = await db.AppManagements.FirstOrDefaultAsync(x => x.Id == item.Id);
                if (app != null)
                {
                    db.AppManagements.Remove(app);
                    await db.SaveChangesAsync();
                }

                // Runs after the save so the pushed data reflects the removal.
                Helpers.UpdateDataHelper.UpdateBlocking();
                UpdateData();
                await MessageDialog.ShowAsync("Đã xoá thành công!");
            }
            else
            {
                UpdateData();
            }
        }
        private void btnReload_Click(object sender, RoutedEventArgs e)
        {
            // With the text cleared, UpdateData applies no filter and lists every record.
            txtFilterValue.Text = "";
            UpdateData();
        }

        private void txtFilterValue_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter raises the search button's Click instead of calling UpdateData directly,
                // so the same handler runs. Setting Handled stops the key from going further.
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
            if (dataGrid.SelectedIndex < 0)
                return;

            // Without UPDATE permission a double-click does nothing, whereas the Edit button shows
            // a message.
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.APP_BLOCK, PermissionAction.UPDATE))
                return;

            var item = dataGrid.SelectedItem as TempModel;
            OpenEdit(item.Id);
        }

        private async void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            // Disabled while the import runs, and re-enabled at the end on both branches.
            btnDownload.IsEnabled = false;
            var cloudApiService = new CloudApiService();
            var dataAppBlock = await cloudApiService.GetAppBlocksAsync();

            // An empty result is treated as a failed download and shows the retry message.
            if (dataAppBlock.Count > 0)
            {
                db = new DBContext();
                int countSuccess = 0;
                foreach (var app in dataAppBlock)
                {
                    // Existing rows are matched by Name only. A matching row is left unchanged,
                    // even if the downloaded FileName or Description differ.
                    bool alreadyExists = db.AppManagements.Any(a => a.Name == app.Name);
                    if (!alreadyExists)
                    {
                        // Imported rows start active and get an empty Description when the server
                        // sends null.
                        var newapp = new SelraNor.Models.AppManagement
                        {
                            Name = app.Name,
                            FileName = app.FileName,
                            Description = app.Description ?? "",
                            isActive = true
                        };
                        countSuccess += 1;
                        db.AppManagements.Add(newapp);
                    }
                }
                // SaveChanges runs once for the whole batch, and only when at least one new row
                // was added.
                // The new rows are pushed to the client PCs, as after add, edit and delete.
                if (countSuccess > 0) { db.SaveChanges(); Helpers.UpdateDataHelper.UpdateBlocking(); UpdateData(); MessageBoxCustom.Show("Cập nhật dữ liệu thành công!"); } else { MessageBoxCustom.Show("Không có dữ liệu mới."); }
            }
            else
            {
                MessageBoxCustom.Show("Không thể tải dữ liệu từ máy chủ. Vui lòng thử lại.");
            }
            btnDownload.IsEnabled = true;
        }
        #region Context menu
        /// <summary>
        /// Context-menu copy of btnAdd_Click, with the same CREATE check and refresh.
        /// </summary>
        private async void mniAdd_Click(object sender, RoutedEventArgs e)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.APP_BLOCK, PermissionAction.CREATE))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }

            var window = new AddBlockedApp();
            window.ShowDialog();

            UpdateData();
        }

        /// <summary>
        /// Context-menu copy of btnEdit_Click.
        /// </summary>
        private async void mniEdit_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid.SelectedIndex < 0)
                return;

            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.APP_BLOCK, PermissionAction.UPDATE))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }

            var item = dataGrid.SelectedItem as TempModel;
            OpenEdit(item.Id);
        }

        /// <summary>
        /// Context-menu copy of btnDelete_Click, with the same confirmation, save and
        /// UpdateBlocking call.
        /// </summary>
        private async void mniDelete_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid.SelectedIndex < 0)
                return;

            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.APP_BLOCK, PermissionAction.DELETE))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }

            bool? result = MessageBoxCustom.Show("Xác nhận xoá ?", MessageType.Confirmation, MessageDialogButtonType.YesNo);
            if (result.HasValue && result.Value)
            {
                var item = dataGrid.SelectedItem as TempModel;
                db = new DBContext();

                var app = await db.AppManagements.FirstOrDefaultAsync(x => x.Id == item.Id);
                if (app != null)
                {
                    db.AppManagements.Remove(app);
                    await db.SaveChangesAsync();
                }

                Helpers.UpdateDataHelper.UpdateBlocking();
                UpdateData();
                await MessageDialog.ShowAsync("Đã xoá thành công!");
            }
            else
            {
                UpdateData();
            }
        }
        #endregion
        /// <summary>
        /// Reads the filter text and the filter type on the UI thread, then queries on a worker
        /// thread and refills dgList through the Dispatcher. The ObservableCollection is bound to
        /// the grid and must only be changed on the UI thread. Each call reads through a context of
        /// its own, so the db field that delete and download use is never swapped under them.
        /// </summary>
        public void UpdateData()
        {
            // Lowering both the search text and the column makes the match case-insensitive. For
            // example, "CHROME" becomes "chrome", which is contained in "chrome.exe".
            var textSearch = txtFilterValue.Text.ToLower();
            var filterSelected = cbFilterType.SelectedIndex;

            Task.Run(() =>
            {
                // This local context shadows the field and lives only for this query.
                var db = new DBContext();

                var query = db.AppManagements.AsQueryable();

                // Whitespace-only text applies no filter.
                if (!string.IsNullOrWhiteSpace(textSearch))
                {
                    if (filterSelected > 0)
                    {
                        query = query.Where(x => x.FileName.ToLower().Contains(textSearch));
                    }
                    else
                    {
                        query = query.Where(x => x.Name.ToLower().Contains(textSearch));
                    }
                }

                // ToList runs the sorted query here, on the worker thread. The mapping to
                // TempModel below then happens in memory.
                var appData = query.OrderBy(x => x.Name).ToList();

                var appList = appData.Select(x => new TempModel
                {
                    Id = x.Id,
                    Name = x.Name,
                    FileName = x.FileName,
                    Description = x.Description,
                    isActive = x.isActive,
                    CanEdit = canEdit
                }).ToList();

                // Invoke blocks the worker until the UI thread has cleared and refilled the list.
                // Clear raises a reset, then each Add raises one change.
                Dispatcher.Invoke(() =>
                {
                    dgList.Clear();
                    appList.ForEach(dgList.Add);
                });
            });
        }

        /// <summary>
        /// Shared by the Edit button, the context-menu Edit and double-click. Each caller checks
        /// UPDATE permission before calling it.
        /// </summary>
        private void OpenEdit(int id)
        {
            var window = new EditBlockedApp(id);
            window.ShowDialog();

            UpdateData();
        }

        /// <summary>
        /// Row shape for the grid: the AppManagement fields plus CanEdit. The grid therefore holds
        /// plain copies, not database entities.
        /// </summary>
        private class TempModel
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public string FileName { get; set; }
            public string Description { get; set; }
            public bool isActive { get; set; }
            public bool CanEdit { get; set; }
        }
    }
}
