/*
 * Shows the computer types in a data grid and lets the user add, edit or delete them, or open the
 * computers of a type. Each action that changes data first checks the current user's right for the
 * client-type area. It then opens a modal dialog or works through the shared database context.
 * After that it calls LoadData so the grid shows the new state. The grid is bound once to one
 * observable collection, and every refresh refills that same collection.
 */
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Enums;
using SelraNor.Models;
using SelraNor.ViewModel;
using SelraNor.Views.Clients;
using SelraNor.Views.Options.ClientType;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace SelraNor.Views.Options
{
    /// <summary>
    /// Interaction logic for ClientTypeForm.xaml
    /// </summary>
    public partial class ClientTypeForm : Window
    {
        /// <summary>
        /// Replaced on every LoadData, so a delete always runs against the context made by the
        /// latest refresh.
        /// </summary>
        private DBContext db = new DBContext();
        /// <summary>
        /// Stays bound as the grid's ItemsSource for the window's lifetime; only its contents are
        /// swapped.
        /// </summary>
        private ObservableCollection<PersonalComputerType> data = new ObservableCollection<PersonalComputerType>();
        public ClientTypeForm()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The binding is set once here, and later refreshes change this collection instead of
            // reassigning ItemsSource.
            dataGrid.ItemsSource = data;
            LoadData();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // A null user counts as lacking the right, so no logged-in user blocks creation just
            // as a denied right does.
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.CLIENT_TYPE, PermissionAction.CREATE))
            {
                MessageBoxCustom.Show("Bạn không có quyền thực hiện thao tác này!");
                return;
            }

            var f = new AddPcTypeForm();
            f.ShowDialog();
            // Runs once the modal dialog closes, whether or not a type was actually added.
            LoadData();
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // With no row selected there is nothing to edit, so it returns silently before any
            // permission check.
            if (dataGrid.SelectedIndex < 0)
                return;

            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.CLIENT_TYPE, PermissionAction.UPDATE))
            {
                MessageBoxCustom.Show("Bạn không có quyền thực hiện thao tác này!");
                return;
            }
            var selected = dataGrid.SelectedItem as PersonalComputerType;
            var f = new EditPcTypeForm(selected.Id);
            f.ShowDialog();
            LoadData();
        }

        private void dg_RowDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (dataGrid.SelectedIndex < 0)
                return;

            // Unlike the edit button, a missing right here is ignored silently, with no message.
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.CLIENT_TYPE, PermissionAction.UPDATE))
                return;

            var selected = dataGrid.SelectedItem as PersonalComputerType;
            var f = new EditPcTypeForm(selected.Id);
            f.ShowDialog();
            LoadData();
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid.SelectedIndex < 0)
                return;

            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.CLIENT_TYPE, PermissionAction.DELETE))
            {
                MessageBoxCustom.Show("Bạn không có quyền thực hiện thao tác này!");
                return;
            }

            var selectedItem = dataGrid.SelectedItem as PersonalComputerType;
            // Only an explicit true result goes on, so No or closing the dialog leaves the data
            // untouched.
            bool? dialogResult = MessageBoxCustom.Show("Bạn có chắc chắn muốn xoá nhóm máy này?", MessageType.Confirmation, MessageDialogButtonType.YesNo);
            if (dialogResult.HasValue && dialogResult.Value)
            {
                // Looks the type up again by Id in the context instead of removing the grid's
                // object, so a row already gone from the database gives the not-found message.
                PersonalComputerType pcType = db.PersonalComputerTypes.FirstOrDefault(x => x.Id == selectedItem.Id);
                if (pcType != null)
                {
                    var pcList = db.PersonalComputers.Where(x => x.PersonalComputerTypeId == pcType.Id).ToList();

                    // A type still referenced by any computer cannot be deleted, for example one
                    // with 3 computers shows the still-in-use message and saves nothing.
                    if (pcList.Count() > 0)
                    {
                        MessageBoxCustom.Show("Vẫn còn máy tính thuộc nhóm máy này!");
                        return;
                    }
                    db.PersonalComputerTypes.Remove(pcType);
                    db.SaveChanges();
                    MessageBoxCustom.Show("Đã xoá thành công!");
                }
                else
                    MessageBoxCustom.Show("Không tìm thấy loại máy cần xoá, hãy thử lại sau!");
            }
            // Also refreshes after a cancel or a failed lookup.
            LoadData();
        }
        private void btnPcList_Click(object sender, RoutedEventArgs e)
        {
            // Needs a selected row but checks no permission, since it only opens the type's
            // computer list.
            if (dataGrid.SelectedIndex < 0)
                return;

            var selected = dataGrid.SelectedItem as PersonalComputerType;
            var f = new ClientTypePcListForm(selected.Id);
            var changeClientTypeForm = new ChangeClientTypeForm();
            changeClientTypeForm.Owner = this;
            // The dialog gets the selected type's Id through its view model and is owned by this
            // window.
            changeClientTypeForm.DataContext = new ChangeClientTypeViewModel(selected.Id);
            changeClientTypeForm.ShowDialog();

            LoadData();
        }

        private void LoadData()
        {
            db = new DBContext();
            var lst = db.PersonalComputerTypes.ToList();

            // Clearing and re-adding item by item sends change notifications that the bound grid
            // follows, and an empty table leaves the grid empty.
            data.Clear();
            lst.ForEach(data.Add);
        }
    }
}
