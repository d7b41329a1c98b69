using System;
using System.Linq;
using System.Windows;
using System.Globalization;
using SelraNor.Classes;
using SelraNor.Models;
using SelraNor.Helpers;
using SelraNor.Data;
using SelraNor.Enums;
using System.Windows.Controls;

namespace SelraNor.Views.Services
{
    /// <summary>
    /// Interaction logic for ExportProductForm.xaml
    /// </summary>
    public partial class ExportProductForm : Window
    {
        readonly DBContext db;
        readonly SelraNor.Models.Product product;
        public ExportProductForm(int id)
        {
            InitializeComponent();
            db = new DBContext();
            // The product is loaded once and kept tracked by this db context, so the later
            // SaveChangesAsync calls write the stock change on it.
            product = db.Products.FirstOrDefault(x => x.Id == id);

            txtName.Text = product.Name;
            txtPrice.Text = $"{product.Price:N0}";
            txtStock.Text = $"{product.GetStock:N0}";
        }

        private async void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (
                  string.IsNullOrWhiteSpace(txtExportPrice.Text) ||
                  string.IsNullOrWhiteSpace(txtQuantity.Text)
                )
            {
                MessageBoxCustom.Show("Hãy nhập đầy đủ thông tin!");
                return;
            }

            // Parsing uses the current culture, so text formatted with group separators, such as
            // "12,000", still parses.
            if (!decimal.TryParse(txtExportPrice.Text, out decimal exportPrice))
            {
                MessageBoxCustom.Show("Đơn giá xuất không hợp lệ!");
                return;
            }

            // AllowThousands lets formatted quantities such as "1,000" parse. A quantity of zero
            // or below is refused like unreadable text.
            if (!int.TryParse(txtQuantity.Text, NumberStyles.Integer | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out int quantity) || quantity <= 0)
            {
                MessageBoxCustom.Show("Số lượng xuất không hợp lệ!");
                return;
            }

          
            // Stock is checked against the quantity before anything changes. Exporting exactly the
            // stock on hand is allowed and leaves zero.
            if(product.GetStock < quantity)
            {
                MessageBoxCustom.Show("Số lượng xuất không được lớn hơn số lượng tồn!");
                return;
            }

            // Stock is decreased and saved first, and the transaction row is added in a separate
            // save after it.
            product.DecreaseStock(quantity);
            product.NeedSync = true;
            await db.SaveChangesAsync();

            // Price is the line total, unit price times quantity, e.g. 12,000 x 3 = 36,000. Every
            // export is written with TypeId 6.
            StorageTransaction trans = new StorageTransaction()
            {
                ProductId = product.Id,
                Price = exportPrice * quantity,
                Quantity = quantity,
                TypeId = TransactionType.Export,
                CreateAt = DateTime2.Now,
                UpdateAt = DateTime2.Now,
                ApproverUserId = StaticData.User.Id,
                NeedSync = true,
            };

            db.StorageTransactions.Add(trans);
            await db.SaveChangesAsync();

            // This runs after the save, so trans.Id holds the key that the database assigned.
            LogHelper.WriteLine($"Exported {this.txtQuantity.Text}x {this.txtName.Text}. Transaction ID: {trans.Id}");
            UpdateDataHelper.UpdateProducts();

            DialogResult = true;
            this.Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void txtQuantity_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Lưu vị trí con trỏ trước khi format
            var currentText = txtQuantity.Text;
            var selectionStart = txtQuantity.SelectionStart;

            // Xóa tất cả dấu chấm và dấu phẩy từ text hiện tại
            var cleanText = currentText.Replace(",", "").Replace(".", "");

            // Nếu text là số hợp lệ, thực hiện format
            if (decimal.TryParse(cleanText, out decimal value))
            {
                // Format theo kiểu số nguyên với dấu phẩy phân cách
                var formattedText = string.Format("{0:N0}", value);

                // Chỉ cập nhật nếu có sự thay đổi
                if (currentText != formattedText)
                {
                    txtQuantity.Text = formattedText;

                    // Tính toán vị trí con trỏ mới
                    var lengthDiff = formattedText.Length - currentText.Length;
                    var newSelectionStart = selectionStart + lengthDiff;

                    // Đảm bảo vị trí con trỏ hợp lệ
                    if (newSelectionStart < 0) newSelectionStart = 0;
                    if (newSelectionStart > formattedText.Length) newSelectionStart = formattedText.Length;

                    txtQuantity.SelectionStart = newSelectionStart;
                }

                // Tính giá vốn nếu có giá xuất. This runs on every valid edit, not only when the
                // text was regrouped, so the total never lags behind the boxes.
                if (txtExportPrice != null && txtQuantity != null && txtTotal != null && decimal.TryParse(txtExportPrice.Text, out decimal exportPrice))
                {
                    var total = value * exportPrice;
                    txtTotal.Text = $"{total:N0}";
                }
            }
        }

        private void txtExportPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Lưu vị trí con trỏ trước khi format
            var currentText = txtExportPrice.Text;
            var selectionStart = txtExportPrice.SelectionStart;

            // Xóa tất cả dấu chấm và dấu phẩy từ text hiện tại
            var cleanText = currentText.Replace(",", "").Replace(".", "");

            // Nếu text là số hợp lệ, thực hiện format
            if (decimal.TryParse(cleanText, out decimal value))
            {
                // Format theo kiểu số nguyên với dấu phẩy phân cách
                var formattedText = string.Format("{0:N0}", value);

                // Chỉ cập nhật nếu có sự thay đổi
                if (currentText != formattedText)
                {
                    txtExportPrice.Text = formattedText;

                    // Tính toán vị trí con trỏ mới
                    var lengthDiff = formattedText.Length - currentText.Length;
                    var newSelectionStart = selectionStart + lengthDiff;

                    // Đảm bảo vị trí con trỏ hợp lệ
                    if (newSelectionStart < 0) newSelectionStart = 0;
                    if (newSelectionStart > formattedText.Length) newSelectionStart = formattedText.Length;

                    txtExportPrice.SelectionStart = newSelectionStart;
                }

                // Tính giá vốn nếu có số lượng
                if (txtExportPrice != null && txtQuantity != null && txtTotal != null && decimal.TryParse(txtQuantity.Text, out decimal quantity))
                {
                    // Total is quantity times export price, e.g. 3 x 12,000 = 36,000.
                    var total = quantity * value;
                    txtTotal.Text = $"{total:N0}";
                }
            }
        }
    }
}
