/*
 * Dialog that creates a product category from a typed name and a display checkbox. On OK, or Enter
 * in the name box, it checks the name, inserts a new Category marked for sync, saves, asks
 * UpdateDataHelper to refresh products and closes with DialogResult true; Close returns false
 * instead.
 */
using SelraNor.Classes;
using SelraNor.Models;
using SelraNor.Views;
using System.Windows;
using MessageBoxResult = System.Windows.MessageBoxResult;
using SelraNor.Helpers;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace SelraNor.Views.Options.ServiceCategories
{
    /// <summary>
    /// Interaction logic for AddServiceCategoryForm.xaml
    /// </summary>
    public partial class AddServiceCategoryForm : Window
    {
        /// <summary>
        /// One context is opened when the dialog is built and is used by the OK click for the
        /// insert.
        /// </summary>
        readonly DBContext dbSet;
        public AddServiceCategoryForm()
        {
            InitializeComponent();
            dbSet = new DBContext();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Blocks an empty name before anything is written.
            if (txtName.Text?.Length <= 0)
            {
                MessageBox.Show("Please enter name");
                return;
            }
            //add new category to DB

            Category cate = new Category()
            {
                Name = txtName.Text,
                Show = chkDisplay.IsChecked == true,
                CreatedAt = DateTime2.Now,
                UpdatedAt = DateTime2.Now,
                Description = "",
                NeedSync = true
            };
            dbSet.Categories.Add(cate);
            dbSet.SaveChanges();
            UpdateDataHelper.UpdateProducts();
            DialogResult = true;
            Close();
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
                // Enter reuses the OK path, so validation and saving stay in one place; marking
                // the key handled keeps it from being processed further.
                btnOk.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                e.Handled = true;
            }
        }
    }
}
