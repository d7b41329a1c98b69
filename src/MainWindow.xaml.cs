/*
 * Main window shown after login. On load it removes the tabs the logged-in user may not read,
 * clears the log and starts the backup timer. Most toolbar and menu handlers check
 * StaticData.User's permissions first, show an access-denied message when the check fails, and
 * otherwise open a modal form. State is shared through StaticData: the current user, the single
 * report window and the tray icon. Logout and closing both stop the timers and close the report
 * window; logout then returns to the login window, while closing ends the process.
 */
using SelraNor.Data;
using SelraNor.Enums;
using SelraNor.Helpers;
using SelraNor.Models;
using SelraNor.ViewModel;
using SelraNor.Views;
using SelraNor.Views.Login;
using SelraNor.Views.Options;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace SelraNor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        public MainWindow()
        {
            InitializeComponent();

            // XAML bindings resolve against this window itself, so RequestCount's change
            // notifications reach the UI.
            DataContext = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // PermissionCheck reads StaticData.User without a null check, so a user must already
            // be logged in when this window loads.
            PermissionCheck();
            LogHelper.ClearLog();
            // Logout's StopAll stops the backup timer, so each login starts it anew.
            DatabaseHelper.StartBackupTimer();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Logout clears StaticData.User before closing this window, so a close from logout
            // skips this block and never reaches Environment.Exit; only a close while a user is
            // logged in ends the whole process.
            if (StaticData.User != null)
            {
                StaticTimer.StopAll();
                if(StaticData.ReportForm != null)
                    StaticData.ReportForm.Close();
                // The tray icon is hidden, then its icon and the tray object are disposed and
                // cleared from StaticData before Environment.Exit ends the process.
                StaticData.NotifyIcon.Visible = false;
                StaticData.NotifyIcon.Icon.Dispose();
                StaticData.NotifyIcon.Icon = null;
                StaticData.NotifyIcon.Dispose();
                StaticData.NotifyIcon = null;
                Environment.Exit(Environment.ExitCode);
            }
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                // A normal click opens the button's context menu; PlacementTarget anchors the menu
                // to the clicked button.
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.IsOpen = true;
            }
        }
        /// <summary>
        /// Removes one tab for each module whose READ permission the user lacks. SERVICE governs
        /// two tabs, so a user without it loses both the service tab and the sale tab.
        /// </summary>
        void PermissionCheck()
        {
            var user = StaticData.User;
            if (!user.HavePermission(PermissionName.CLIENT, PermissionAction.READ))
                tabControl.Items.Remove(tabItemClient);
            if (!user.HavePermission(PermissionName.ACCOUNT, PermissionAction.READ))
                tabControl.Items.Remove(tabItemAccount);
            if (!user.HavePermission(PermissionName.REQUEST, PermissionAction.READ))
                tabControl.Items.Remove(tabItemRequest);
            if (!user.HavePermission(PermissionName.STORAGE_LOG, PermissionAction.READ))
                tabControl.Items.Remove(tabItemStorage);
            if (!user.HavePermission(PermissionName.VOUCHER, PermissionAction.READ))
                tabControl.Items.Remove(tabItemVoucher);
            if (!user.HavePermission(PermissionName.SERVICE, PermissionAction.READ))
            {
                tabControl.Items.Remove(tabItemService);
                tabControl.Items.Remove(tabItemSale);
            }
            if (!user.HavePermission(PermissionName.APP_BLOCK, PermissionAction.READ))
                tabControl.Items.Remove(tabItemAppBlock);
            if (!user.HavePermission(PermissionName.WEB_BLOCK, PermissionAction.READ))
                tabControl.Items.Remove(tabItemWebBlock);
        }

        private async void btnPcType_Click(object sender, RoutedEventArgs e)
        {
            // Pattern shared by the guarded handlers: a missing user or a failed permission check
            // shows the access-denied message and returns before any form is created; otherwise
            // the form opens modally.
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.CLIENT_TYPE, PermissionAction.READ))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }
            var form = new ClientTypeForm();
            form.ShowDialog();
        }

        private async void btnPromotion_Click(object sender, RoutedEventArgs e)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.PROMOTION, PermissionAction.READ))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }
            var form = new PromotionForm();
            form.ShowDialog();
        }

        private async void btnProductCategory_Click(object sender, RoutedEventArgs e)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.SERVICE_CATEGORY, PermissionAction.READ))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }
            var form = new ServiceCategoriesForm();
            form.ShowDialog();
        }

        private async void btnCombo_Click(object sender, RoutedEventArgs e)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.COMBO, PermissionAction.READ))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }
            var form = new ServiceComboForm();
            form.ShowDialog();
        }

        private async void btnReport_Click(object sender, RoutedEventArgs e)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.REPORT, PermissionAction.READ))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }
            // A single report window is kept in StaticData.ReportForm. If one exists it is reused,
            // and setting Minimized and then Normal around Show restores it even if the user had
            // minimized it.
            if (StaticData.ReportForm != null)
            {
                StaticData.ReportForm.WindowState = WindowState.Minimized;
                StaticData.ReportForm.Show();
                StaticData.ReportForm.WindowState = WindowState.Normal;
            }
            else
            {
                // The report window is shown modelessly, so the main window stays usable while the
                // report is open.
                var reportForm = new ReportForm();
                reportForm.Show();
            }
        }

        private void btnLogout_Click(object sender, RoutedEventArgs e)
        {
            StaticTimer.StopAll();
            if (StaticData.ReportForm != null)
                StaticData.ReportForm.Close();
            // The user is cleared after the Login window is created but before this window closes,
            // so Window_Closing sees no user and keeps the process running.
            StaticData.User = null;
            var loginForm = new Views.Login.Login();
            loginForm.Show();
            var window = Window.GetWindow(this);
            window.Close();
        }

        private async void btnImportData_Click(object sender, RoutedEventArgs e)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.COMBO, PermissionAction.READ))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }
            var fileForm = new Views.Data.ChoseFileForm();
            fileForm.ShowDialog();

            // Only a confirmed file choice (DialogResult true) proceeds. Its filePath goes to the
            // preview dialog, which is kept off the taskbar.
            if (fileForm.DialogResult == true)
            {
                var previewForm = new Views.Data.DataPreviewForm(fileForm.filePath);
                previewForm.ShowInTaskbar = false;
                previewForm.ShowDialog();
            }
        }

        private async void btnRestoreData_Click(object sender, RoutedEventArgs e)
        {
            // A restore replaces the whole database, so it takes the global permission ("001").
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.ALL, PermissionAction.ALL))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }
            // Any result other than true aborts the restore before the application is shut down.
            var result = MessageBoxCustom.Show("Việc khôi phục dữ liệu sẽ làm mất toàn bộ dữ liệu hiện tại!\nBạn có chắc chắn muốn tiếp tục?", "Khôi phục dữ liệu", MessageDialogButtonType.YesNo);
            if (result != true)
                return;

            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            // Restore.exe is looked up in the application's base directory, next to the running
            // executable.
            string restorePath = System.IO.Path.Combine(baseDir, "Restore.exe");

            var psi = new ProcessStartInfo
            {
                FileName = restorePath,
                UseShellExecute = true,   // bắt buộc để dùng Verb
                Verb = "runas"            // pop-up UAC sẽ xuất hiện
            };

            Application.Current.Shutdown();
            Process.Start(psi);
        }

        private async void btnBackupData_Click(object sender, RoutedEventArgs e)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.COMBO, PermissionAction.READ))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }
            var folderForm = new Views.Data.ChoseFolderForm();
            folderForm.ShowDialog();
        }

        private void btnChangeAdminAccount_Click(object sender, RoutedEventArgs e)
        {
            var form = new ChangeAdminPasswordForm();
            form.ShowDialog();
        }

        private async void btnBackupDataPeriodic_Click(object sender, RoutedEventArgs e)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.COMBO, PermissionAction.READ))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }
            // The dialog's Owner is the main window stored in StaticData.
            var form = new PriodicBackupForm();
            form.Owner = StaticData.MainWindow;
            form.ShowDialog();
        }
        private async void mniProductReport_Click(object sender, RoutedEventArgs e)
        {
            var form = new ServiceRevenueReportForm();
            form.Owner = StaticData.MainWindow;
            form.ShowDialog();
        }

        private void btnTotalReport_Click(object sender, RoutedEventArgs e)
        {
            var form = new GeneralReportForm();
            form.Owner = StaticData.MainWindow;
            form.ShowDialog();
        }

        private void btnPrinterDevice_Click(object sender, RoutedEventArgs e)
        {
            var form = new PrinterManagementForm();
            form.Owner = StaticData.MainWindow;
            form.ShowDialog();
        }

        private async void btnPermissions_Click(object sender, RoutedEventArgs e)
        {
            // Roles are compared by their numeric value: any UserRoleId greater than Admin is
            // refused, so only Admin and roles ordered before it can open the permissions editor.
            if (StaticData.User == null || StaticData.User.UserRoleId > UserRoleType.Admin)
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }
            var form = new PermissionsForm();
            form.Owner = StaticData.MainWindow;
            // Each opening gets a new PermissionsViewModel, so no editor state carries over from a
            // previous opening.
            form.DataContext = new PermissionsViewModel();
            form.ShowDialog();
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Starts empty rather than null, so a bound control shows blank text until a count is set.
        /// </summary>
        private string requestCount = "";
        public string RequestCount
        {
            get { return requestCount; }
            set
            {
                requestCount = value;
                // The property name is passed explicitly. It matches what CallerMemberName would
                // supply from inside this setter.
                OnPropertyChanged("RequestCount");
            }
        }
    }
}
