/*
 * Lists the personal computers that belong to one computer type and lets a user with update
 * permission open each one for editing. The constructor looks up the type by id, shows its name
 * and binds the grid to pcList before the first load. GetData refills that same collection from a
 * new context each time, so the grid follows without rebinding. Both edit paths open
 * EditClientPcType modally and reload the list once it closes.
 */
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Enums;
using SelraNor.Models;
using SelraNor.Views.Options.ClientType.ClientTypePcList;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelraNor.Views.Options.ClientType
{
    /// <summary>
    /// Interaction logic for ClientTypePcListForm.xaml
    /// </summary>
    public partial class ClientTypePcListForm : Window
    {
        private PersonalComputerType pcType;
        /// <summary>
        /// Bound once as the grid's ItemsSource, so GetData replaces its contents in place and the
        /// field must not be reassigned.
        /// </summary>
        public ObservableCollection<PersonalComputer> pcList = new ObservableCollection<PersonalComputer>();
        public ClientTypePcListForm(int pcTypeId)
        {
            InitializeComponent();
            var db = new DBContext();
            pcType = db.PersonalComputerTypes.FirstOrDefault(x => x.Id == pcTypeId);
            txtPcTypeName.Text = pcType.Name;
            dataGrid.ItemsSource = pcList;
            GetData();
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when no row is selected.
            if (dataGrid.SelectedIndex < 0) return;
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.CLIENT, PermissionAction.UPDATE))
            {
                MessageBoxCustom.Show("Bạn không có quyền truy cập!");
                return;
            }
            var item = dataGrid.SelectedItem as PersonalComputer;
            var frm = new EditClientPcType(item.Id);
            frm.ShowDialog();
            // ShowDialog blocks, so this reload runs after the editor closes, whatever its result.
            GetData();
        }

        private void dg_RowDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dataGrid.SelectedIndex < 0) return;
            // Unlike the button, a double click without permission is ignored without any message.
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.CLIENT, PermissionAction.UPDATE)) return;
            var item = dataGrid.SelectedItem as PersonalComputer;
            var frm = new EditClientPcType(item.Id);
            frm.ShowDialog();
            GetData();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void GetData()
        {
            var db = new DBContext();
            var list = db.PersonalComputers.Where(x => x.PersonalComputerTypeId == pcType.Id).ToList();
            // Clearing and re-adding item by item raises collection notifications, which the bound
            // grid picks up.
            pcList.Clear();
            list.ForEach(pcList.Add);
        }
    }
}
