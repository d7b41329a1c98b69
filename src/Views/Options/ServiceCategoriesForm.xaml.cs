/*
 * Lists the categories that are not soft-deleted in a grid and opens dialogs to add and edit them.
 * Each action first checks the signed-in user's permission for SERVICE_CATEGORY. Grid rows are
 * TempModel projections, so edit and delete look the entity up again by Id in the shared dbSet
 * context. Every action ends with GetData, which replaces that context and reloads the grid.
 * Deletion sets DeletedAt instead of removing the row. It is refused while any product that is not
 * deleted still uses the category.
 */
using SelraNor.Classes;
using SelraNor.Enums;
using SelraNor.Models;
using SelraNor.Views.Options.ServiceCategories;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace SelraNor.Views.Options
{
    /// <summary>
    /// Interaction logic for ServiceCategoriesForm.xaml
    /// </summary>
    public partial class ServiceCategoriesForm : Window
    {
        /// <summary>
        /// Shared by the lookups in edit and delete. GetData replaces it on each reload.
        /// </summary>
        private DBContext dbSet;
        public ServiceCategoriesForm()
        {
            InitializeComponent();
            dbSet = new DBContext();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            GetData();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // A missing signed-in user counts as having no permission, just like a failed check.
            if (SelraNor.Data.StaticData.User == null || !SelraNor.Data.StaticData.User.HavePermission(PermissionName.SERVICE_CATEGORY, PermissionAction.CREATE))
            {
                MessageBoxCustom.Show("Bạn không có quyền thực hiện thao tác này!");
                return;
            }

            AddServiceCategoryForm addServiceCategoryForm = new AddServiceCategoryForm();
            // ShowDialog blocks until the dialog closes, so the reload below runs afterwards and
            // shows whatever it saved.
            addServiceCategoryForm.ShowDialog();

            GetData();
        }
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // With no selected row there is nothing to act on.
            if (dataGrid.SelectedIndex < 0) return;
            if (SelraNor.Data.StaticData.User == null || !SelraNor.Data.StaticData.User.HavePermission(PermissionName.SERVICE_CATEGORY, PermissionAction.UPDATE))
            {
                MessageBoxCustom.Show("Bạn không có quyền thực hiện thao tác này!");
                return;
            }

            var selectedItem = dataGrid.SelectedItem as TempModel;

            // The row may be stale. If the category is gone since the last reload, the user is
            // told and the grid is refreshed.
            var category = dbSet.Categories.FirstOrDefault(x => x.Id == selectedItem.Id);
            if (category == null)
            {
                MessageBoxCustom.Show("Không tìm thấy danh mục, hãy thử lại!");
                GetData();
                return;
            }

            // The tracked entity from dbSet is passed to the dialog, not the grid row.
            EditServiceCategoryForm editServiceCategoryForm = new EditServiceCategoryForm(category);
            editServiceCategoryForm.ShowDialog();

            GetData();
        }
        private void dg_RowDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dataGrid.SelectedIndex < 0) return;
            // A double-click without UPDATE permission is ignored without a message, unlike the
            // Edit button.
            if (SelraNor.Data.StaticData.User == null || !SelraNor.Data.StaticData.User.HavePermission(PermissionName.SERVICE_CATEGORY, PermissionAction.UPDATE)) return;

            var selectedItem = dataGrid.SelectedItem as TempModel;

            var category = dbSet.Categories.FirstOrDefault(x => x.Id == selectedItem.Id);
            if (category == null)
            {
                GetData();
                return;
            }

            EditServiceCategoryForm editServiceCategoryForm = new EditServiceCategoryForm(category);
            editServiceCategoryForm.ShowDialog();

            GetData();
        }
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid.SelectedIndex < 0) return;
            if (SelraNor.Data.StaticData.User == null || !SelraNor.Data.StaticData.User.HavePermission(PermissionName.SERVICE_CATEGORY, PermissionAction.DELETE))
            {
                MessageBoxCustom.Show("Bạn không có quyền thực hiện thao tác này!");
                return;
            }

            var selectedCategory = dataGrid.SelectedItem as TempModel;

            // Only an explicit Yes proceeds. No or a closed dialog skips straight to the reload.
            var dialog = MessageBoxCustom.Show("Bạn có muốn xoá ?", Title, MessageDialogButtonType.YesNo);
            if (dialog.HasValue && dialog.Value)
            {
                // Loads every product into memory and then filters. A single product that is not
                // deleted in this category blocks the delete.
                var products = dbSet.Products.ToList().Where(x => x.DeletedAt == null && x.CategoryId == selectedCategory.Id).ToList();
                if (products.Count() > 0)
                {
                    MessageBoxCustom.Show("Vẫn còn sản phẩm thuộc danh mục đã chọn, hãy xoá sản phẩm trước khi xoá danh mục!");
                    return;
                }

                var category = dbSet.Categories.FirstOrDefault(x => x.Id == selectedCategory.Id);
                if (category == null)
                {
                    MessageBoxCustom.Show("Không tìm thấy danh mục, hãy thử lại!");
                    GetData();
                    return;
                }

                // Soft delete: the row stays in the table, and GetData's DeletedAt == null filter
                // hides it. NeedSync marks it as changed.
                category.DeletedAt = Helpers.DateTime2.Now;
                category.NeedSync = true;
                dbSet.SaveChanges();
                // Client PCs get the category list without the deleted one, as after add and edit.
                Helpers.UpdateDataHelper.UpdateProducts();
            }

            // Runs whether or not the delete was confirmed or succeeded.
            GetData();
        }
        public void GetData()
        {
            // A new context means that later lookups do not start from entities loaded before a
            // dialog ran.
            dbSet = new DBContext();
            // Show is turned into one of two display strings for the grid column.
            dataGrid.ItemsSource = dbSet.Categories.Where(x => x.DeletedAt == null).Select(x => new TempModel
            {
                Id = x.Id,
                Name = x.Name,
                Show = x.Show ? "Hiện" : "Ẩn"
            }).ToList();
        }

        /// <summary>
        /// Grid row shape. Id is the key used to fetch the real Category again.
        /// </summary>
        public class TempModel
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public string Show { get; set; }
        }
    }
}
