/*
 * Creates a new product from the form and stores it in the database. Ingredients picked through
 * AddIngredientForm collect in lstIngredients, which the grid shows live. When the combine box is
 * ticked and the list is not empty, the product is saved with zero stock and those ingredient
 * quantities instead of the typed stock. Saving comes before the image copy, because the picture's
 * file name uses the product's Id. The price and stock boxes regroup their digits with thousands
 * separators as the user types, and OK parses those grouped strings back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using SelraNor.Models;

namespace SelraNor.Views.Services
{
    public partial class AddServiceForm : Window
    {
        /// <summary>
        /// Context owned by this window, used for the category lookups and the final insert.
        /// </summary>
        private readonly Classes.DBContext db;

        /// <summary>
        /// Ingredient rows for the grid, one per product Id. The list is bound at load, so adds,
        /// removals and quantity edits show at once.
        /// </summary>
        private ObservableCollection<TempModel> lstIngredients;

        public AddServiceForm()
        {
            InitializeComponent();
            db = new Classes.DBContext();
            lstIngredients = new ObservableCollection<TempModel>();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            cbCategory.DisplayMemberPath = "Name";
            cbCategory.SelectedValuePath = "Id";
            // Only categories without a deletion time are offered. SelectedValue then holds the
            // category Id, which OK casts to int.
            cbCategory.ItemsSource = await db.Categories.Where(x => x.DeletedAt == null).ToListAsync();
            dgIngredients.ItemsSource = lstIngredients;
        }

        private async void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Comparing the trimmed length catches blank and space-only entries before any
            // parsing.
            if (txtName.Text?.Trim().Count() <= 0 ||
                txtPrice.Text?.Trim().Count() <= 0 ||
                txtUnit.Text?.Trim().Count() <= 0 ||
                txtStock.Text?.Trim().Count() <= 0 ||
                cbCategory.SelectedValue == null)
            {
                MessageBoxCustom.Show("Hãy điền đầy đủ thông tin!");
                return;
            }
            // Parsed with current-culture number rules, which accept the group separators inserted
            // by txtPrice_TextChanged, so "12,500" gives 12500 where the comma is the group mark.
            if (!decimal.TryParse(txtPrice.Text, out decimal price))
            {
                MessageBoxCustom.Show("Số tiền không hợp lệ!");
                return;
            }
            // AllowThousands is needed because txtStock_TextChanged inserts group separators. The
            // stock must parse even when combining, though it is then ignored.
            if (!int.TryParse(txtStock.Text, NumberStyles.Integer | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out int stock))
            {
                MessageBoxCustom.Show("Số lượng tồn không hợp lệ!");
                return;
            }
            var combine = chkCombine.IsChecked == true;
            var product = new Product()
            {
                Name = txtName.Text,
                CategoryId = (int)cbCategory.SelectedValue,
                Price = price,
                Unit = txtUnit.Text,
                DisplayOnCustomerComputer = chkDisplay.IsChecked.Value,
                Description = "",
                CreatedAt = Helpers.DateTime2.Now,
                UpdatedAt = Helpers.DateTime2.Now,
                NeedSync = true
            };
            // A ticked combine box with an empty list falls back to the typed stock.
            if (combine && lstIngredients.Count > 0)
            {
                product.Stock = 0;
                // Each pair is the ingredient's product Id and the quantity entered for it.
                var ingrs = new List<KeyValuePair<int, int>>();
                lstIngredients.ToList().ForEach(x =>
                {
                    ingrs.Add(new KeyValuePair<int, int>(x.Id, x.Quantity));
                });
                product.SetIngredients(ingrs);
            }
            else
            {
                product.Stock = stock;
            }
            db.Products.Add(product);
            // The image file name below uses product.Id, so it is built only after this save.
            await db.SaveChangesAsync();
            // The chosen picture is copied to productimages/{Id}.jpg under the app base directory,
            // creating the folder if it does not exist.
            if (imgProduct.Uri != null)
            {
                var oldFile = imgProduct.Uri.LocalPath;
                var curDir = AppDomain.CurrentDomain.BaseDirectory;
                var csPath = Path.Combine(curDir, "productimages");
                var des = Path.Combine(csPath, $"{product.Id}.jpg");
                if (!Directory.Exists(csPath))
                {
                    Directory.CreateDirectory(csPath);
                }
                // Overwrite is on, so a leftover file for the same Id is replaced.
                File.Copy(oldFile, des, true);
            }
            Helpers.UpdateDataHelper.UpdateProducts();
            DialogResult = true;
            Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private async void btnAddIngredient_Click(object sender, RoutedEventArgs e)
        {
            var frm = new AddIngredientForm();
            var result = frm.ShowDialog();
            if (result is true)
            {
                // Picking a product already in the list replaces its quantity rather than adding
                // to it, so each Id appears once. TempModel's change notification then updates
                // that grid row.
                var existIngr = lstIngredients.FirstOrDefault(x => x.Id == frm.SelectedProduct.Id);
                if (existIngr != null) existIngr.Quantity = frm.SelectedQuantity;
                else
                {
                    var cate = await db.Categories.FirstOrDefaultAsync(x => x.Id == frm.SelectedProduct.CategoryId);
                    // A product whose category is not found is dropped without a message.
                    if (cate == null) return;
                    lstIngredients.Add(new TempModel
                    {
                        Id = frm.SelectedProduct.Id,
                        Name = frm.SelectedProduct.Name,
                        CategoryId = frm.SelectedProduct.CategoryId,
                        CategoryName = cate.Name,
                        Quantity = frm.SelectedQuantity,
                        Unit = frm.SelectedProduct.Unit
                    });
                }
            }
        }

        private void btnDeleteIngredient_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless a row is selected.
            if (dgIngredients.SelectedIndex < 0) return;
            var selectedItem = dgIngredients.SelectedItem as TempModel;
            var existIngr = lstIngredients.FirstOrDefault(x => x.Id == selectedItem.Id);
            if (existIngr != null)
            {
                lstIngredients.Remove(existIngr);
            }
        }

        /// <summary>
        /// Grid row model. Each setter raises PropertyChanged with its own name through
        /// CallerMemberName, so the DataGrid refreshes a row when its quantity is replaced.
        /// </summary>
        private class TempModel : INotifyPropertyChanged
        {
            private int id;
            private int categoryId;
            private string name;
            private string unit;
            private string categoryName;
            private int quantity;

            public int Id
            {
                get => id;
                set
                {
                    id = value;
                    OnPropertyChanged();
                }
            }
            public int CategoryId
            {
                get => categoryId;
                set
                {
                    categoryId = value;
                    OnPropertyChanged();
                }
            }
            public string Name
            {
                get => name;
                set
                {
                    name = value;
                    OnPropertyChanged();
                }
            }
            public string Unit
            {
                get => unit;
                set
                {
                    unit = value;
                    OnPropertyChanged();
                }
            }
            public string CategoryName
            {
                get => categoryName;
                set
                {
                    categoryName = value;
                    OnPropertyChanged();
                }
            }
            public int Quantity
            {
                get => quantity;
                set
                {
                    quantity = value;
                    OnPropertyChanged();
                }
            }
            public event PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged([CallerMemberName] string name = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        private void txtPrice_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            string oldText = txtPrice.Text;
            int selectionStart = txtPrice.SelectionStart;
            // Strips both separator characters so the digits parse whichever mark the culture uses
            // for grouping, then reformats with N0 in the current culture. A typed decimal point
            // is removed too, so "12.5" becomes 125.
            string digits = oldText.Replace(",", "").Replace(".", "");
            if (decimal.TryParse(digits, out decimal number))
            {
                string formattedText = string.Format("{0:N0}", number);
                // Setting Text raises TextChanged again. The second pass finds the text already
                // formatted and stops here, which ends the recursion.
                if (oldText != formattedText)
                {
                    txtPrice.Text = formattedText;
                    // The caret shifts by the change in length. With comma grouping, typing "1234"
                    // with the caret at 4 yields "1,234" and moves the caret to 5; the result is
                    // clamped to the text bounds.
                    int diff = formattedText.Length - oldText.Length;
                    int newSelectionStart = selectionStart + diff;
                    if (newSelectionStart < 0) newSelectionStart = 0;
                    if (newSelectionStart > formattedText.Length) newSelectionStart = formattedText.Length;
                    txtPrice.SelectionStart = newSelectionStart;
                }
            }
        }

        private void txtStock_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            string oldText = txtStock.Text;
            int selectionStart = txtStock.SelectionStart;
            string digits = oldText.Replace(",", "").Replace(".", "");
            // Same regrouping and caret handling as txtPrice_TextChanged. An empty or non-numeric
            // box fails the parse and is left as typed.
            if (decimal.TryParse(digits, out decimal number))
            {
                string formattedText = string.Format("{0:N0}", number);
                if (oldText != formattedText)
                {
                    txtStock.Text = formattedText;
                    int diff = formattedText.Length - oldText.Length;
                    int newSelectionStart = selectionStart + diff;
                    if (newSelectionStart < 0) newSelectionStart = 0;
                    if (newSelectionStart > formattedText.Length) newSelectionStart = formattedText.Length;
                    txtStock.SelectionStart = newSelectionStart;
                }
            }
        }
    }
}
