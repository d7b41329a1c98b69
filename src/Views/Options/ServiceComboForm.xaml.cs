/*
 * Lists the combos that are not soft-deleted as formatted grid rows and opens dialogs to add and
 * edit them. Each action first checks the signed-in user's permission for COMBO. The grid is bound
 * once in the constructor to comboList, and UpdateList refreshes it by replacing that collection's
 * contents after rebuilding db. Deletion is refused while an unfinished order is buying the combo.
 * Otherwise it sets DeletedAt, saves, and calls UpdateCombos, reporting success or a generic
 * error. Every action ends with UpdateList.
 */
using SelraNor.Classes;
using SelraNor.Enums;
using SelraNor.Models;
using SelraNor.Views.Options.ServicesCombo;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace SelraNor.Views.Options
{
    /// <summary>
    /// Interaction logic for ServiceComboForm.xaml
    /// </summary>
    public partial class ServiceComboForm : Window
    {
        /// <summary>
        /// Shared by the delete lookup and UpdateList. It is replaced on each refresh.
        /// </summary>
        private DBContext db;
        /// <summary>
        /// Bound to the grid once. UpdateList clears and refills this same instance, so the binding
        /// never has to be set again.
        /// </summary>
        private ObservableCollection<ServiceComboTempModel> comboList;

        public ServiceComboForm()
        {
            InitializeComponent();
            db = new DBContext();
            comboList = new ObservableCollection<ServiceComboTempModel>();
            dataGrid.ItemsSource = comboList;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateList();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // A missing signed-in user counts as having no permission.
            if (SelraNor.Data.StaticData.User == null || !SelraNor.Data.StaticData.User.HavePermission(PermissionName.COMBO, PermissionAction.CREATE))
            {
                MessageBoxCustom.Show("Bạn không có quyền thực hiện thao tác này!");
                return;
            }

            AddServiceComboForm form = new AddServiceComboForm();
            form.ShowDialog();
            UpdateList();
        }
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // With no selected row there is nothing to act on.
            if (dataGrid.SelectedIndex < 0) return;
            if (SelraNor.Data.StaticData.User == null || !SelraNor.Data.StaticData.User.HavePermission(PermissionName.COMBO, PermissionAction.UPDATE))
            {
                MessageBoxCustom.Show("Bạn không có quyền thực hiện thao tác này!");
                return;
            }

            var selectedItem = dataGrid.SelectedItem as ServiceComboTempModel;

            // Only the combo Id goes to the dialog, so the dialog loads the combo itself.
            ServicesCombo.EditServiceComboForm form = new ServicesCombo.EditServiceComboForm(selectedItem.Id);
            form.ShowDialog();
            UpdateList();
        }
        private void dg_RowDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dataGrid.SelectedIndex < 0) return;
            // A double-click without UPDATE permission is ignored without a message, unlike the
            // Edit button.
            if (SelraNor.Data.StaticData.User == null || !SelraNor.Data.StaticData.User.HavePermission(PermissionName.COMBO, PermissionAction.UPDATE)) return;
            var selectedItem = dataGrid.SelectedItem as ServiceComboTempModel;
            ServicesCombo.EditServiceComboForm form = new ServicesCombo.EditServiceComboForm(selectedItem.Id);
            form.ShowDialog();
            UpdateList();
        }
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid.SelectedIndex < 0) return;
            if (SelraNor.Data.StaticData.User == null || !SelraNor.Data.StaticData.User.HavePermission(PermissionName.COMBO, PermissionAction.DELETE))
            {
                MessageBoxCustom.Show("Bạn không có quyền thực hiện thao tác này!");
                return;
            }

            var selectedItem = dataGrid.SelectedItem as ServiceComboTempModel;

            // Only an explicit Yes proceeds. Otherwise the list is simply refreshed.
            var dialog = MessageBoxCustom.Show("Bạn có muốn xoá ?", Title, MessageDialogButtonType.YesNo);
            if (dialog.HasValue && dialog.Value)
            {
                // The row may be stale. If the combo is gone, the user is told and the list is
                // refreshed.
                Combo combo = db.Combos.FirstOrDefault(x => x.Id == selectedItem.Id);
                if (combo == null)
                {
                    MessageBoxCustom.Show("Không tìm thấy combo, hãy thử lại!");
                    UpdateList();
                    return;
                }

                // check combo using
                List<Order> orders = db.Orders.Where(x => x.OrderStatus < RequestState.FINISH && x.OrderTypeId == OrderType.BuyCombo && x.ComboId == selectedItem.Id).ToList();
                // Any BuyCombo order for this combo with a status below FINISH blocks the delete.
                // Here the list is not refreshed.
                if (orders.Count() > 0)
                {
                    MessageBoxCustom.Show("Hiện đang có yêu cầu mua combo này, hãy xử lý hết yêu cầu trước khi xoá!");
                    return;
                }

                // A failure in the save or in UpdateCombos shows the generic error message. The
                // refresh at the end still runs.
                try
                {
                    // Soft delete: UpdateList's DeletedAt == null filter hides the row after this
                    // save.
                    combo.DeletedAt = Helpers.DateTime2.Now;
                    db.SaveChanges();
                    // Client PCs drop the deleted combo, as they get the new list after add and edit.
                    Helpers.UpdateDataHelper.UpdateCombos();
                    MessageBoxCustom.Show("Xoá thành công!");
                }
                catch
                {
                    MessageBoxCustom.Show("Đã có lỗi xảy ra, hãy thử lại!");
                }
            }

            // Runs after every path through the confirmed branch except the blocked-order return,
            // and also when the user answers No.
            UpdateList();
        }

        public void UpdateList()
        {
            // A new context means the refreshed rows come from fresh queries, not from entities
            // the old context already holds.
            db = new DBContext();
            var combos = db.Combos.Where(x => x.DeletedAt == null).ToList();
            List<ServiceComboTempModel> comboTempList = new List<ServiceComboTempModel>();
            foreach (var combo in combos)
            {
                ServiceComboTempModel comboTemp = new ServiceComboTempModel();
                comboTemp.Id = combo.Id;
                comboTemp.Name = combo.Name;
                // The format shows hours and minutes with an escaped colon, for example 8 hours 30
                // minutes as 08:30.
                comboTemp.BeginTime = string.Format("{0:hh\\:mm}", combo.BeginTime);
                comboTemp.EndTime = string.Format("{0:hh\\:mm}", combo.EndTime);
                // First throws if no computer type matches. One combo like that stops the whole
                // refresh before comboList is touched.
                comboTemp.Type = db.PersonalComputerTypes.First(t => t.Id == combo.PersonalComputerTypeId).Name;
                // N0 means no decimals, with group separators from the current culture, then the đ
                // suffix. For example, 150000 becomes 150,000đ under en-US.
                comboTemp.Price = string.Format("{0:N0}đ", combo.Price);
                comboTempList.Add(comboTemp);
            }
            // The collection is cleared only after every row was built, so a failure while
            // building leaves the old rows shown.
            comboList.Clear();
            comboTempList.ForEach(comboList.Add);
        }

        /// <summary>
        /// Display-only row. Every field except Id is preformatted text, and Id is the key for edit
        /// and delete.
        /// </summary>
        private class ServiceComboTempModel
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public string BeginTime { get; set; }
            public string EndTime { get; set; }
            public string Type { get; set; }
            public string Price { get; set; }
        }

    }


}
