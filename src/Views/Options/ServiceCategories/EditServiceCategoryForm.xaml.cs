/*
 * Dialog that edits an existing product category passed in by the caller and can pass its
 * visibility on to the category's products. The passed object serves as the data context and
 * locates the row. On OK a fresh context reloads the category by Id and applies the name, display
 * flag, timestamp and sync flag. After a Yes/No prompt it can also update the products, then saves
 * everything in one call and refreshes products through UpdateDataHelper.
 */
using SelraNor.Classes;
using SelraNor.Views;
using System;
using System.Linq;
using System.Windows;
using MessageBoxResult = System.Windows.MessageBoxResult;
using SelraNor.Models;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using SelraNor.Helpers;

namespace SelraNor.Views.Options.ServiceCategories
{
    /// <summary>
    /// Interaction logic for EditServiceCategoryForm.xaml
    /// </summary>
    public partial class EditServiceCategoryForm : Window
    {
        Category category = null;

        public EditServiceCategoryForm(Category cate)
        {
            InitializeComponent();
            category = cate;
            this.DataContext = cate;
            // A category with a GlobalId keeps its name, because the name box is disabled.
            if (category.GlobalId.HasValue)
            {
                txtName.IsEnabled = false;
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (!(txtName.Text?.Trim().Length > 0))
            {
                MessageBoxCustom.Show("Hãy nhập tên");
                return;
            }
            if (category == null)
            {
                MessageBoxCustom.Show("Không thể chỉnh sửa thông tin");
                return;
            }
            using (DBContext dbSet = new DBContext())
            {
                // The row is reloaded in this context so that changes are tracked; a category that
                // was soft-deleted or removed after the dialog opened ends here.
                Category cate = dbSet.Categories.Where(x => x.DeletedAt == null && x.Id == category.Id).FirstOrDefault();
                if (cate == null)
                {
                    MessageBoxCustom.Show("Đã có lỗi xảy ra, hãy thử lại sau!");
                    return;
                }
                cate.Name = txtName.Text;
                // An indeterminate (null) checkbox counts as hidden.
                cate.Show = chkDisplay.IsChecked.HasValue && chkDisplay.IsChecked.Value;
                cate.UpdatedAt = DateTime2.Now;
                cate.NeedSync = true;
                var res = MessageBoxCustom.Show(
                    $"Bạn có muốn đồng thời {(cate.Show ? "HIỆN" : "ẨN")} tất cả dịch vụ thuộc danh mục này không?",
                    Enums.MessageType.Confirmation,
                    Enums.MessageDialogButtonType.YesNo);
                // On Yes every non-deleted product in the category takes the category's
                // visibility, with the same UpdatedAt and a sync flag; for example, unticking Show
                // hides all its products on customer computers. On No only the category changes.
                if (res == true)
                {
                    //Update related products
                    var relatedProducts = dbSet.Products.Where(x => !x.DeletedAt.HasValue && x.CategoryId == cate.Id);
                    foreach (var item in relatedProducts)
                    {
                        item.DisplayOnCustomerComputer = cate.Show;
                        item.UpdatedAt = cate.UpdatedAt;
                        item.NeedSync = true;
                    }
                }
                // One SaveChanges writes the category and any product changes together.
                dbSet.SaveChanges();
                UpdateDataHelper.UpdateProducts();
                DialogResult = true;
                Close();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void txtName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                btnOk.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                e.Handled = true;
            }
        }
    }
}
