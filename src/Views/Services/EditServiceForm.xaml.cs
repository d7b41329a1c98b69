/*
 * A window for editing one stored product, identified by the id passed to the constructor,
 * including its optional list of ingredient products and its picture. The constructor creates the
 * shared DBContext and enables controls by permission, then locks some fields again if the product
 * is linked globally. Window_Loaded fills the category list, the ingredient grid and the fields
 * from the database. btnOK_Click writes the fields and, if combining is ticked, the ingredients
 * back to the same product, saves or deletes its resized JPEG, then saves the context. The import
 * and export handlers open child dialogs, then re-read the stock through a new context.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Enums;
using SelraNor.Helpers;
using SelraNor.Models;
using HandyControl.Controls;

namespace SelraNor.Views.Services
{
    /// <summary>
    /// Interaction logic for EditServiceForm.xaml
    /// </summary>
    public partial class EditServiceForm : System.Windows.Window
    {
        /// <summary>
        /// Set once in the constructor; every query in this form filters on it.
        /// </summary>
        private int productId;
        /// <summary>
        /// Holds the value stored when the window loaded; ticking or unticking chkCombine does not
        /// change it, so the import and export guards follow the saved state.
        /// </summary>
        private bool hasIngredient = false;
        /// <summary>
        /// Shared by all handlers, but btnImport_Click and btnExport_Click replace it, so
        /// btnOK_Click loads and saves the product through whichever context is current.
        /// </summary>
        private DBContext db;
        /// <summary>
        /// One row of the ingredient grid. It raises PropertyChanged, so changing Quantity on an
        /// existing row in btnAddIngredient_Click refreshes the grid without re-adding the row.
        /// </summary>
        private class TempModel : INotifyPropertyChanged
        {
            private int id;
            public int Id { get { return id; } set { id = value; OnPropertyChanged(); } }
            private int categoryId;
            public int CategoryId { get { return categoryId; } set { categoryId = value; OnPropertyChanged(); } }
            private string name;
            public string Name { get { return name; } set { name = value; OnPropertyChanged(); } }
            private string unit;
            public string Unit { get { return unit; } set { unit = value; OnPropertyChanged(); } }
            private string categoryName;
            public string CategoryName { get { return categoryName; } set { categoryName = value; OnPropertyChanged(); } }
            private int quantity;
            public int Quantity { get { return quantity; } set { quantity = value; OnPropertyChanged(); } }


            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// CallerMemberName fills in the name of the calling property, so each setter reports
            /// itself.
            /// </summary>
            protected void OnPropertyChanged([CallerMemberName] string name = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
        /// <summary>
        /// Set only when the stored image path exists on disk; otherwise it stays null and no
        /// picture is shown.
        /// </summary>
        public string ImagePath { get; set; }
        /// <summary>
        /// Bound to dgIngredients in Window_Loaded. btnOK_Click rebuilds the stored ingredient
        /// pairs from this list alone.
        /// </summary>
        private ObservableCollection<TempModel> lstIngredients;
        public EditServiceForm(int prodId)
        {
            InitializeComponent();
            DataContext = this;
            // The context must exist before GlobalServiceCheck, which queries it synchronously.
            db = new DBContext();
            lstIngredients = new ObservableCollection<TempModel>();
            productId = prodId;
            // Runs before GlobalServiceCheck, so the global lock can only switch fields off after
            // permissions switched them on.
            PermissionCheck();
            GlobalServiceCheck();
        }



        /// <summary>
        /// Loads the product, the category choices and the ingredient rows, then copies the
        /// product's values into the controls.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var product = await db.Products.Where(pro => pro.Id == productId).FirstOrDefaultAsync();
            cbCategory.DisplayMemberPath = "Name";
            cbCategory.SelectedValuePath = "Id";
            // Only categories with no DeletedAt are offered.
            cbCategory.ItemsSource = await db.Categories.Where(x => x.DeletedAt == null).ToListAsync();
            dgIngredients.ItemsSource = lstIngredients;


            // Each pair is an ingredient product id and its quantity. A pair whose product or
            // category is not found gets no row, so it is dropped at the next save while combining
            // is ticked.
            List<KeyValuePair<int, int>> ingrs = product.GetIngredients();
            foreach (var ingr in ingrs)
            {
                var prod = await db.Products.FirstOrDefaultAsync(x => x.Id == ingr.Key);
                if (prod != null)
                {
                    var cate = await db.Categories.FirstOrDefaultAsync(x => x.Id == prod.CategoryId);
                    if (cate == null) continue;
                    lstIngredients.Add(new TempModel
                    {
                        Id = prod.Id,
                        Name = prod.Name,
                        CategoryId = prod.CategoryId,
                        CategoryName = cate.Name,
                        Quantity = ingr.Value,
                        Unit = prod.Unit
                    });
                }
            }

            txtName.Text = product.Name;
            // N0 groups thousands and shows no decimals; for example, 25000 shows as "25,000"
            // under a culture using commas. This matches the format txtPrice_TextChanged applies.
            txtPrice.Text = product.Price.ToString("N0");
            txtUnit.Text = product.Unit;
            txtStock.Text = product.GetStock.ToString("N0");
            cbCategory.SelectedValue = product.CategoryId;
            chkDisplay.IsChecked = product.DisplayOnCustomerComputer;

            // A combined product takes its stock from its components, so its own import and export
            // are turned off here, on top of what PermissionCheck allowed.
            hasIngredient = product.HasIngredient();
            chkCombine.IsChecked = hasIngredient;
            // The &= keeps whatever PermissionCheck decided and only adds the combined-product
            // restriction.
            btnImport.IsEnabled &= !hasIngredient;
            btnExport.IsEnabled &= !hasIngredient;

            // File.Exists is false for a null or empty path, so in that case ImagePath stays null
            // and SetImageSelectorUri returns without doing anything.
            if (File.Exists(product.ImagePath))
                ImagePath = product.ImagePath;
            // Shows the stored picture, so saving without picking another keeps it.
            SetImageSelectorUri(imgProduct, ImagePath);


        }

        /// <summary>
        /// Sets the Uri property of ImageSelector bypassing the read-only check using reflection.
        /// </summary>
        public void SetImageSelectorUri(HandyControl.Controls.ImageSelector selector, string imagePath)
        {
            // Does nothing for a missing selector or path; the path must be absolute for the Uri
            // constructor that follows.
            if (selector == null || string.IsNullOrEmpty(imagePath)) return;

            var uri = new Uri(imagePath, UriKind.Absolute);

            // 1. Try standard property
            try
            {
                // The normal setter is tried first; the catch below handles only
                // InvalidOperationException.
                selector.Uri = uri;
            }
            catch (InvalidOperationException)
            {
                // 2. Fallback: Use the Private Key via Reflection (Trực tiếp truy cập private key)
                var fieldInfo = typeof(HandyControl.Controls.ImageSelector).GetField("UriPropertyKey",
                    System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);

                // If the selector type has no UriPropertyKey field, nothing is set and no error is
                // raised.
                if (fieldInfo != null)
                {
                    // The key is a static field, so it is read with a null instance and then used
                    // to set the otherwise read-only value.
                    var key = (System.Windows.DependencyPropertyKey)fieldInfo.GetValue(null);
                    selector.SetValue(key, uri);
                    // Force update visual
                    SetImageSelectorPreview(selector, imagePath);
                }
            }
        }

        /// <summary>
        /// Builds the preview brush the selector displays, writing it through its
        /// PreviewBrushPropertyKey the same way the Uri was written.
        /// </summary>
        private void SetImageSelectorPreview(HandyControl.Controls.ImageSelector selector, string path)
        {
            var fieldInfo = typeof(HandyControl.Controls.ImageSelector).GetField("PreviewBrushPropertyKey",
                    System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);

            var uri = new Uri(path, UriKind.Absolute);
            var bitmap = new System.Windows.Media.Imaging.BitmapImage();
            bitmap.BeginInit();
            // OnLoad reads the whole image into memory at EndInit, so the bitmap does not need the
            // file afterwards; Freeze makes it immutable.
            bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            bitmap.UriSource = uri;
            bitmap.EndInit();
            bitmap.Freeze();

            var brush = new System.Windows.Media.ImageBrush(bitmap) { Stretch = System.Windows.Media.Stretch.Uniform };

            // When the key field is absent, the bitmap is built but not applied.
            if (fieldInfo != null)
            {
                var key = (System.Windows.DependencyPropertyKey)fieldInfo.GetValue(null);
                selector.SetValue(key, brush);
            }
        }

        private async void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // An empty or whitespace-only name or price, or no category selected, stops the save
            // with a message.
            if (txtName.Text?.Trim().Count() <= 0 || txtPrice.Text?.Trim().Count() <= 0 || cbCategory.SelectedValue == null)
            {
                MessageBoxCustom.Show("Hãy điền đầy đủ thông tin!");
                return;
            }


            // Parsed with the current culture, so a grouped value such as "25,000" from the price
            // formatter reads back as 25000 when the comma is the group separator.
            if (!decimal.TryParse(txtPrice.Text, out decimal price))
            {
                MessageBoxCustom.Show("Số tiền không hợp lệ!");
                return;
            }

            // IsChecked is a nullable bool; null counts as not combined.
            bool combine = chkCombine.IsChecked != null && chkCombine.IsChecked.Value;

            var currentProduct = await db.Products.Where(pro => pro.Id == productId).FirstOrDefaultAsync();
            currentProduct.Name = txtName.Text;
            currentProduct.Unit = txtUnit.Text;
            currentProduct.CategoryId = (int)cbCategory.SelectedValue;
            currentProduct.Price = price;
            currentProduct.DisplayOnCustomerComputer = chkDisplay.IsChecked.Value;
            currentProduct.UpdatedAt = DateTime2.Now;
            currentProduct.NeedSync = true;

            // When combining is off, SetIngredients is not called and the stored ingredient list
            // is left as it was.
            if (combine)
            {
                var ingrs = new List<KeyValuePair<int, int>>();
                lstIngredients.ToList().ForEach(x =>
                {
                    ingrs.Add(new KeyValuePair<int, int>(x.Id, x.Quantity));
                });
                currentProduct.SetIngredients(ingrs);
            }


            // Handle Image Logic
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            string productImagesDir = Path.Combine(baseDir, "productimages");
            // Each product has one image file named by its id, for example productimages\42.jpg
            // under the application folder, overwritten on every save that has a picture.
            string destImgPath = Path.Combine(productImagesDir, $"{currentProduct.Id}.jpg");

            if (imgProduct.Uri != null)
            {
                // LocalPath turns the selector's file Uri back into a file-system path for
                // loading.
                string sourcePath = imgProduct.Uri.LocalPath;
                if (!Directory.Exists(productImagesDir))
                {
                    Directory.CreateDirectory(productImagesDir);
                }
                try
                {
                    // Any failure loading, converting or writing the image is caught and ignored,
                    // and the product is still saved.
                    var bitmap = Helpers.ImageHelper.LoadBitmapFromFile(sourcePath);
                    if (bitmap != null)
                    {
                        var bytes = Helpers.ImageHelper.ProcessImageToJpegBytes(bitmap, 260, 200, 80);
                        if (!Directory.Exists(productImagesDir)) Directory.CreateDirectory(productImagesDir);
                        File.WriteAllBytes(destImgPath, bytes);
                    }
                }
                catch { }
            }
            else
            {
                // Chọn "(None)" => Xóa ảnh
                if (File.Exists(destImgPath))
                {
                    // No picture selected means the product's image file is deleted if it exists.
                    File.Delete(destImgPath);
                }
            }
            // Saved after the image handling. DialogResult true tells the caller of ShowDialog the
            // edit was saved, and UpdateDataHelper.UpdateProducts runs before closing.
            await db.SaveChangesAsync();
            DialogResult = true;
            Helpers.UpdateDataHelper.UpdateProducts();
            this.Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // false tells the caller nothing was saved; unsaved edits are discarded with the
            // window.
            DialogResult = false;
            Close();
        }

        private async void btnImport_Click(object sender, RoutedEventArgs e)
        {
            // Products combined from others cannot be imported, using the state from load time.
            if (hasIngredient)
            {
                MessageBoxCustom.Show($"Không thể nhập sản phẩm được kết hợp từ các sản phẩm khác!");
                return;
            }
            var importForm = new ImportProductForm(productId);
            if (importForm.ShowDialog() == true)
            {
                // A fresh context is used so the product is read from the database after the child
                // form's changes, not returned as the instance the old context already tracks.
                db = new DBContext();
                var product = await db.Products.Where(pro => pro.Id == productId).FirstOrDefaultAsync();
                if (product == null) return;
                txtStock.Text = product.GetStock.ToString("N0");
            }
        }

        /// <summary>
        /// Mirrors btnImport_Click: blocked for combined products, then refreshes the stock shown
        /// after a confirmed export.
        /// </summary>
        private async void btnExport_Click(object sender, RoutedEventArgs e)
        {
            if (hasIngredient)
            {
                MessageBoxCustom.Show($"Không thể xuất sản phẩm được kết hợp từ các sản phẩm khác!");
                return;
            }
            var exportForm = new ExportProductForm(productId);
            if (exportForm.ShowDialog() == true)
            {
                db = new DBContext();
                var product = await db.Products.Where(pro => pro.Id == productId).FirstOrDefaultAsync();
                if (product == null) return;
                txtStock.Text = product.GetStock.ToString("N0");
            }
        }

        /// <summary>
        /// Adds the chosen product as an ingredient row. If the product is already listed, its
        /// quantity is replaced rather than added; for example, a row with 2 becomes 5 when 5 is
        /// chosen.
        /// </summary>
        private async void btnAddIngredient_Click(object sender, RoutedEventArgs e)
        {
            var addIngredientForm = new AddIngredientForm();
            if (addIngredientForm.ShowDialog() == true)
            {
                var existIngr = lstIngredients.FirstOrDefault(x => x.Id == addIngredientForm.SelectedProduct.Id);
                if (existIngr != null)
                    existIngr.Quantity = addIngredientForm.SelectedQuantity;
                else
                {
                    var cate = await db.Categories.FirstOrDefaultAsync(x => x.Id == addIngredientForm.SelectedProduct.CategoryId);
                    // If the chosen product's category is not found, no row is added.
                    if (cate == null) return;
                    lstIngredients.Add(new TempModel
                    {
                        Id = addIngredientForm.SelectedProduct.Id,
                        Name = addIngredientForm.SelectedProduct.Name,
                        CategoryId = addIngredientForm.SelectedProduct.CategoryId,
                        CategoryName = cate.Name,
                        Quantity = addIngredientForm.SelectedQuantity,
                        Unit = addIngredientForm.SelectedProduct.Unit
                    });
                }
            }
        }

        private void btnDeleteIngredient_Click(object sender, RoutedEventArgs e)
        {
            // With no selected row nothing happens; otherwise the row with the same product id is
            // removed.
            if (dgIngredients.SelectedIndex < 0) return;
            var selectedItem = dgIngredients.SelectedItem as TempModel;
            var deleteItem = lstIngredients.FirstOrDefault(x => x.Id == selectedItem.Id);
            if (deleteItem != null)
            {
                lstIngredients.Remove(deleteItem);
            }
        }

        /// <summary>
        /// Reformats the price as grouped digits while typing. Setting Text raises this handler
        /// again, but then the text already equals the formatted value, so it stops.
        /// </summary>
        private void txtPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            var text = txtPrice.Text;
            var selectionStart = txtPrice.SelectionStart;

            // Commas and dots are stripped before parsing, so the text is treated as whole digits.
            var cleanText = text.Replace(",", "").Replace(".", "");
            if (decimal.TryParse(cleanText, out decimal number))
            {
                var formatted = string.Format("{0:N0}", number);
                if (text != formatted)
                {
                    txtPrice.Text = formatted;
                    // Moves the caret by the change in length. For example, typing "1234" gives
                    // "1,234": the difference is +1, so a caret at 4 moves to 5. The result is
                    // clamped to the text bounds.
                    var lengthDiff = formatted.Length - text.Length;
                    var newPos = selectionStart + lengthDiff;
                    if (newPos < 0) newPos = 0;
                    if (newPos > formatted.Length) newPos = formatted.Length;
                    txtPrice.SelectionStart = newPos;
                }
            }
        }

        /// <summary>
        /// Clearing the Uri makes btnOK_Click delete the stored image file on save.
        /// </summary>
        private void btnRemoveImage_Click(object sender, RoutedEventArgs e)
        {
            if (imgProduct.HasValue)
            {
                imgProduct.Uri = null;
            }
        }

        /// <summary>
        /// The SERVICE UPDATE permission enables the editable fields, while IMPORT and EXPORT each
        /// enable only their own button.
        /// </summary>
        private void PermissionCheck()
        {
            txtName.IsEnabled = StaticData.User.HavePermission(PermissionName.SERVICE, PermissionAction.UPDATE);
            txtPrice.IsEnabled = StaticData.User.HavePermission(PermissionName.SERVICE, PermissionAction.UPDATE);
            txtUnit.IsEnabled = StaticData.User.HavePermission(PermissionName.SERVICE, PermissionAction.UPDATE);
            chkDisplay.IsEnabled = StaticData.User.HavePermission(PermissionName.SERVICE, PermissionAction.UPDATE);
            cbCategory.IsEnabled = StaticData.User.HavePermission(PermissionName.SERVICE, PermissionAction.UPDATE);
            btnImport.IsEnabled = StaticData.User.HavePermission(PermissionName.SERVICE, PermissionAction.IMPORT);
            btnExport.IsEnabled = StaticData.User.HavePermission(PermissionName.SERVICE, PermissionAction.EXPORT);
        }

        /// <summary>
        /// A product with a GlobalId has its name, price, unit and category locked regardless of
        /// permission; the display checkbox keeps the state PermissionCheck gave it.
        /// </summary>
        private void GlobalServiceCheck()
        {
            //Dịch vụ đồng bộ - Điều chỉnh sẽ bị ghi đè khi update phiên bản mới
            var editItem = db.Products.Where(pro => pro.Id == productId).FirstOrDefault();
            if (editItem.GlobalId != null)
            {
                txtName.IsEnabled = false;
                txtPrice.IsEnabled = false;
                txtUnit.IsEnabled = false;
                cbCategory.IsEnabled = false;
            }
        }
    }
}
