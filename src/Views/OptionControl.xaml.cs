/*
 * Shows a panel of buttons that open management windows, each guarded by a check that the
 * logged-in user in StaticData holds READ permission on that area; without it a message is shown
 * and nothing opens. The settings windows open as modal dialogs, while the report window opens
 * non-modally and an existing StaticData.ReportForm is reused. Logout stops all static timers,
 * closes the report window, clears the user, opens the login window and closes the window that
 * hosts this control.
 */
using SelraNor.Data;
using SelraNor.Enums;
using SelraNor.Views.Login;
using System;
using System.Windows;
using System.Windows.Controls;
using SelraNor.Views.Options;

namespace SelraNor.Views
{
    /// <summary>
    /// Interaction logic for OptionControl.xaml
    /// </summary>
    public partial class OptionControl : UserControl
    {
        public OptionControl()
        {
            InitializeComponent();
        }

        private async void btnPcType_Click(object sender, RoutedEventArgs e)
        {
            // A null user counts as having no permission, and the null test comes first, so
            // HavePermission is never called on null.
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.CLIENT_TYPE, PermissionAction.READ))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }
            var clientTypeForm = new ClientTypeForm();
            // ShowDialog blocks this handler until the dialog closes.
            clientTypeForm.ShowDialog();
        }

        private async void btnPromotion_Click(object sender, RoutedEventArgs e)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.PROMOTION, PermissionAction.READ))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }
            var promotionForm = new PromotionForm();
            promotionForm.ShowDialog();
        }

        private async void btnProductCategory_Click(object sender, RoutedEventArgs e)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.SERVICE_CATEGORY, PermissionAction.READ))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }
            var serviceCategoriesForm = new ServiceCategoriesForm();
            serviceCategoriesForm.ShowDialog();
        }

        private async void btnCombo_Click(object sender, RoutedEventArgs e)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.COMBO, PermissionAction.READ))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }
            var comboForm = new ServiceComboForm();
            comboForm.ShowDialog();
        }

        private async void btnReport_Click(object sender, RoutedEventArgs e)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.REPORT, PermissionAction.READ))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }
            // Only read here: when it is set, the window is minimized, shown and set back to
            // Normal, which restores it even if it was hidden or minimized; otherwise a new
            // ReportForm is created and shown.
            if (StaticData.ReportForm != null)
            {
                StaticData.ReportForm.WindowState = WindowState.Minimized;
                StaticData.ReportForm.Show();
                StaticData.ReportForm.WindowState = WindowState.Normal;
            }
            else
            {
                var reportForm = new ReportForm();
                reportForm.Show();
            }
        }

        private void btnLogout_Click(object sender, RoutedEventArgs e)
        {
            // Timers are stopped and the user cleared before the login window opens, and the host
            // window closes last, after the login window is already showing.
            StaticTimer.StopAll();
            if (StaticData.ReportForm != null) StaticData.ReportForm.Close();
            StaticData.User = null;

            var form = new Login.Login();
            form.Show();

            // Window.GetWindow returns the window that contains this control, which is the one
            // being closed.
            var parentWindow = Window.GetWindow(this);
            parentWindow.Close();
        }
    }
}
