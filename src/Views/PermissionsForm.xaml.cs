/*
 * Saves or discards permission edits: Save casts the DataContext to PermissionsViewModel, calls
 * UpdatePermissions, reports success and closes, while Cancel just closes.
 */
using System.Windows;

namespace SelraNor.Views
{
    /// <summary>
    /// Interaction logic for PermissionsForm.xaml
    /// </summary>
    public partial class PermissionsForm : Window
    {
        public PermissionsForm()
        {
            InitializeComponent();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            ((ViewModel.PermissionsViewModel)DataContext).UpdatePermissions();
            MessageBoxCustom.Show("Lưu phân quyền thành công!");
            this.Close();
        }
    }
}
