/*
 * Backs a screen that lists personal computer types and offers add, edit, delete and
 * list-computers commands on them. Each command first checks the current user's permission through
 * StaticData.User, where a null user counts as having none. It then opens a modal form or asks for
 * confirmation, and finally rebuilds the list from a fresh DBContext. Delete refuses while any
 * computer still points at the type. Each reload builds a new collection rather than editing the
 * old one, so the view depends on the property-changed notification to follow it.
 */
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Enums;
using SelraNor.Helpers;
using SelraNor.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using SelraNor.Views.Options.ClientType;

namespace SelraNor.ViewModel.Option
{
    class ClientTypeViewModel : BaseViewModel
    {
        /// <summary>
        /// Each LoadData call replaces this context. DeleteComputerType looks up, removes and saves
        /// through whichever context the most recent reload created.
        /// </summary>
        private DBContext db;
        public ObservableCollection<PersonalComputerType> ComputerType { get; set; }
        public ICommand AddComputerTypeCommand { get; set; }
        public ICommand EditComputerTypeCommand { get; set; }
        public ICommand DeleteComputerTypeCommand { get; set; }
        public ICommand PcListComputerTypeCommand { get; set; }
        /// <summary>
        /// The edit, delete and list commands all return silently while this is null. That check
        /// runs before the permission check, so nothing selected means no permission message
        /// either.
        /// </summary>
        private PersonalComputerType _selectedItem;
        public PersonalComputerType SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        public ClientTypeViewModel()
        {
            AddComputerTypeCommand = new RelayCommand((p) => AddComputerType(), null);
            EditComputerTypeCommand = new RelayCommand((p) => EditComputerType(), null);
            DeleteComputerTypeCommand = new RelayCommand((p) => DeleteComputerType(), null);
            PcListComputerTypeCommand = new RelayCommand((p) => PcTypeList(), null);
            // The list is filled during construction, so the bound grid has rows as soon as the
            // view model exists.
            LoadData();
        }
        private void LoadData()
        {
            // A new context per load means rows are read fresh, not served from entities a
            // previous context was already tracking with their old values.
            db = new DBContext();

            ComputerType = new ObservableCollection<PersonalComputerType>();
            List<PersonalComputerType> ComputerTypeLst = db.PersonalComputerTypes.ToList();
            ComputerType.Clear();
            ComputerTypeLst.ForEach(ComputerType.Add);

            // ComputerType was replaced by a new instance rather than refilled, so the binding
            // only sees the new rows because of this notification.
            OnPropertyChanged("ComputerType");
        }
        private void AddComputerType()
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.CLIENT_TYPE, PermissionAction.CREATE))
            {
                MessageBoxCustom.Show("Bạn không có quyền thực hiện thao tác này!");
                return;
            }
            AddPcTypeForm addPcTypeForm = new AddPcTypeForm();
            // ShowDialog is modal, so LoadData below runs only after the add form closes.
            addPcTypeForm.ShowDialog();
            LoadData();
        }
        private void EditComputerType()
        {
            if (SelectedItem == null)
                return;
            // Editing needs the UPDATE action on CLIENT_TYPE. A null user takes the same refusal
            // path as a user lacking the permission.
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.CLIENT_TYPE, PermissionAction.UPDATE))
            {
                MessageBoxCustom.Show("Bạn không có quyền thực hiện thao tác này!");
                return;
            }
            var selectedItem = SelectedItem;
            EditPcTypeForm editPcTypeForm = new EditPcTypeForm(selectedItem.Id);
            editPcTypeForm.ShowDialog();
            LoadData();
        }
        private void DeleteComputerType()
        {
            if (SelectedItem == null)
                return;
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.CLIENT_TYPE, PermissionAction.DELETE))
            {
                MessageBoxCustom.Show("Bạn không có quyền thực hiện thao tác này!");
                return;
            }
            var selectedItem = SelectedItem;
            // LoadData at the end also runs when the user cancels here or the row is not found. It
            // is skipped only when computers still belong to the type.
            var mebox = MessageBoxCustom.Show("Bạn có chắc chắn muốn xoá nhóm máy này?", MessageType.Warning, MessageDialogButtonType.OkCancel);
            if (mebox == true)
            {
                // The type is looked up again by Id. A null result, for a row that no longer
                // exists, leads to the not-found message instead of a removal.
                var pcType = db.PersonalComputerTypes.FirstOrDefault(x => x.Id == selectedItem.Id);
                if (pcType != null)
                {
                    // Every computer of the type is loaded only to be counted. A count of 1 or
                    // more blocks the delete before Remove is reached.
                    List<PersonalComputer> pcLst = db.PersonalComputers.Where(x => x.PersonalComputerTypeId == pcType.Id).ToList();
                    if (pcLst.Count() > 0)
                    {
                        MessageBoxCustom.Show("Vẫn còn máy tính thuộc nhóm máy này!");
                        return;
                    }
                    db.PersonalComputerTypes.Remove(pcType);
                    db.SaveChanges();
                    MessageBoxCustom.Show("Đã xoá thành công!");
                }
                else MessageBoxCustom.Show("Không tìm thấy loại máy cần xoá, hãy thử lại sau!");
            }
            LoadData();
        }
        private void PcTypeList()
        {
            if (SelectedItem == null)
                return;
            // Listing a type's computers checks READ on CLIENT, not a CLIENT_TYPE permission.
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.CLIENT, PermissionAction.READ))
            {
                MessageBoxCustom.Show("Bạn không có quyền thực hiện thao tác này!");
                return;
            }
            var selectedItem = SelectedItem;
            ClientTypePcListForm clientTypePcListForm = new ClientTypePcListForm(selectedItem.Id);
            clientTypePcListForm.ShowDialog();
            LoadData();
        }
    }
}
