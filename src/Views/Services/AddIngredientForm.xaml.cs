/*
 * Lets the user pick a product that is not marked deleted, optionally narrowed by category, and
 * type a whole-number quantity. When OK is pressed, it hands both back through SelectedProduct and
 * SelectedQuantity with DialogResult true. Window_Loaded reads categories and products from the
 * database once. After that, the category handler filters the cached product list in memory. The
 * quantity box regroups digits as the user types, so OK parses with AllowThousands to accept that
 * grouped text.
 */
using System;
using System.Linq;
using System.Windows;
using SelraNor.Classes;
using SelraNor.Models;
using System.Collections.Generic;
using System.Data.Entity;
using System.Globalization;
using System.Windows.Controls;

namespace SelraNor.Views.Services
{
    /// <summary>
    /// Interaction logic for AddIngredientForm.xaml
    /// </summary>
    public partial class AddIngredientForm : Window
    {
        private List<Product> prodList;
        private List<Category> cateList;

        public Product SelectedProduct { get; set; }
        public int SelectedQuantity { get; set; }

        public AddIngredientForm()
        {
            InitializeComponent();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            using (DBContext db = new DBContext())
            {
                // Only rows with a null DeletedAt are loaded, and both lists are kept in fields so
                // that cbCategory_SelectionChanged can filter without another query.
                cateList = await db.Categories.Where(x => x.DeletedAt == null).ToListAsync();
                prodList = await db.Products.Where(x => x.DeletedAt == null).ToListAsync();

                cbCategory.ItemsSource = cateList;
                cbCategory.DisplayMemberPath = "Name";
                cbCategory.SelectedValuePath = "Id";

                cbProduct.ItemsSource = prodList;
                cbProduct.DisplayMemberPath = "Name";
                cbProduct.SelectedValuePath = "Id";

            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (cbProduct.SelectedIndex < 0)
            {
                MessageBoxCustom.Show("Hãy chọn sản phẩm!");
                return;
            }

            // AllowThousands with the current culture accepts the grouped text that
            // txtQuantity_TextChanged writes; under comma grouping, "1,200" parses to 1200.
            if(!int.TryParse(txtQuantity.Text, NumberStyles.Integer | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out int quantity))
            {
                MessageBoxCustom.Show("Số lượng không hợp lệ!");
                return;
            }

            // SelectedItem is used so the caller gets the whole Product, not just the Id that
            // SelectedValuePath gives.
            SelectedProduct = cbProduct.SelectedItem as Product;
            SelectedQuantity = quantity;
            DialogResult = true;

            this.Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void cbCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection first keeps a product from the previous category from staying
            // selected when ItemsSource is swapped.
            this.cbProduct.SelectedIndex = -1;
            if (cbCategory.SelectedIndex < 0)
            {
                this.cbProduct.ItemsSource = prodList;
            }
            else
            {
                // SelectedValue is the category Id because Window_Loaded set SelectedValuePath to
                // "Id".
                int selectedCateId = (int)cbCategory.SelectedValue;
                var fprodList = prodList.Where(x => x.CategoryId == selectedCateId).ToList();

                this.cbProduct.ItemsSource = fprodList;
            }
        }

        private void txtQuantity_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(decimal.TryParse(txtQuantity.Text, out var value))
            {
                // Store current text and cursor position
                int oldLen = txtQuantity.Text.Length;
                int selectionStart = txtQuantity.SelectionStart;

                // N0 adds current-culture group separators and rounds away any fraction; typing
                // "1234" becomes "1,234".
                txtQuantity.Text = string.Format("{0:N0}", value);

                // Adjust cursor position based on text length change
                int newLen = txtQuantity.Text.Length;
                // The cursor moves by at most one place. For example, with "123" and the cursor at
                // the end, typing "4" gives oldLen 4 and position 4; the text becomes "1,234" with
                // length 5, so the cursor moves to 5 and stays at the end.
                if (newLen > oldLen) selectionStart++;
                if (newLen < oldLen) selectionStart--;

                // Clamped at 0 so that removing a separator near the start cannot give a negative
                // position.
                txtQuantity.SelectionStart = selectionStart < 0 ? 0 : selectionStart;
            }
        }
    }
}
