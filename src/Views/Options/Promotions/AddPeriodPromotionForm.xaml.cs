/*
 * Collects a period promotion from the form and inserts it as a new Promotion row. Two radio
 * buttons choose between a fixed amount and a percentage. RadioCheckedChange enables only the
 * matching box and clears the other, so at save time at most one of them holds text. The
 * TextChanged handlers regroup digits while typing and try to keep the caret in place. btnOk_Click
 * validates the input, builds the entity with both dates passed through StartOfDay and EndOfDay,
 * saves it through the window's DBContext and closes with DialogResult true.
 */
using SelraNor.Classes;
using SelraNor.Helpers;
using SelraNor.Models;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace SelraNor.Views.Options.Promotions
{
    /// <summary>
    /// Interaction logic for AddPeriodPromotionForm.xaml
    /// </summary>
    public partial class AddPeriodPromotionForm : Window
    {
        /// <summary>
        /// Created with the window and used only by btnOk_Click, for a single insert.
        /// </summary>
        DBContext db;
        public AddPeriodPromotionForm()
        {
            InitializeComponent();
            db = new DBContext();
        }

        /// <summary>
        /// The value radio starts checked, so this call enables the value box and clears and
        /// disables the percent box.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            RadioCheckedChange(null, null);
        }

        /// <summary>
        /// Checks run in order and the first failure shows its message and returns. Required fields
        /// come first, then each non-empty number box must parse; decimal.TryParse accepts the
        /// group separators the formatting handlers insert.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {            
            // Check data
            if (string.IsNullOrEmpty(txtMinValue.Text) || (string.IsNullOrEmpty(txtPromoPercent.Text) && string.IsNullOrEmpty(txtPromoValue.Text)) || !txtStartDate.SelectedDate.HasValue || !txtEndDate.SelectedDate.HasValue)
            {
                MessageBoxCustom.Show("Hãy nhập đầy đủ thông tin");
                return;
            }
            else if (!string.IsNullOrEmpty(txtMinValue.Text) && !decimal.TryParse(txtMinValue.Text, out var minValue))
            {
                MessageBoxCustom.Show("Giá trị nạp không hợp lệ!");
                return;
            }
            else if (!string.IsNullOrEmpty(txtPromoPercent.Text) && !decimal.TryParse(txtPromoPercent.Text, out var percent))
            {
                MessageBoxCustom.Show("Phần trăm khuyến mãi không hợp lệ!");
                return;
            }
            else if (!string.IsNullOrEmpty(txtPromoValue.Text) && !decimal.TryParse(txtPromoValue.Text, out var value))
            {
                MessageBoxCustom.Show("Giá trị khuyến mãi không hợp lệ!");
                return;
            }

            bool isPercent = radioPercent.IsChecked.Value;
            decimal promotionValue = 0;
            decimal promotionPercent = 0;

            // The disabled box was cleared by RadioCheckedChange, so the required-field check
            // guarantees the chosen box has text, and Parse here reads a value that already passed
            // TryParse.
            if(isPercent)
            {
                
                promotionPercent = decimal.Parse(txtPromoPercent.Text);
            }
            else
            {
                promotionValue = decimal.Parse(txtPromoValue.Text);
            }

            // The amount of the unchosen mode stays 0, and an indeterminate check box is saved as
            // inactive.
            Promotion entity = new Promotion()
            {
                MinValue = decimal.Parse(txtMinValue.Text),
                PromotionPercent = promotionPercent,
                PromotionValue = promotionValue,
                Type = SelraNor.Enums.PromotionType.Period,

                StartDate = txtStartDate.SelectedDate.Value.StartOfDay(),
                EndDate = txtEndDate.SelectedDate.Value.EndOfDay(),

                IsActive = chkActive.IsChecked != null ? chkActive.IsChecked.Value : false,
            };

            entity.CreatedAt = DateTime2.Now;
            entity.UpdatedAt = DateTime2.Now;

            db.Promotions.Add(entity);
            // If SaveChanges throws, the handler stops before the success message and the window
            // stays open.
            db.SaveChanges();

            MessageBoxCustom.Show("Thêm khuyến mãi mới thành công!");
            // DialogResult true tells the caller of ShowDialog that a row was added; setting it
            // requires the window to have been opened with ShowDialog.
            DialogResult = true;
            Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void RadioCheckedChange(object sender, RoutedEventArgs e)
        {
            // Checked can fire while InitializeComponent is still building the window, before
            // these box fields are assigned; Window_Loaded applies the state once they exist.
            if (txtPromoPercent == null || txtPromoValue == null) return;

            if(radioValue.IsChecked.HasValue && radioValue.IsChecked.Value)
            {
                txtPromoPercent.Text = "";
                txtPromoPercent.IsEnabled = false;
                txtPromoValue.IsEnabled = true;
            }
            else
            {
                txtPromoValue.Text = "";
                txtPromoValue.IsEnabled = false;
                txtPromoPercent.IsEnabled = true;
            }
        }

        /// <summary>
        /// Strips '.' and ',', reparses and rewrites the number with N0, then moves the caret by
        /// the change in length. Example in a culture that groups with commas: "1234" with caret 4
        /// becomes "1,234" with caret 5.
        /// </summary>
        private void txtMinValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = (TextBox)sender;
            string text = textBox.Text;
            int caret = textBox.SelectionStart;

            // Xoá ký tự phân cách nếu có
            string raw = text.Replace(",", "").Replace(".", "");
            // Empty or non-numeric text fails to parse and is left as typed.
            if (decimal.TryParse(raw, out decimal value))
            {
                string formatted = string.Format("{0:N0}", value); // N0: không lẻ
                // Setting Text raises this handler again; the second pass finds the text already
                // formatted and stops here.
                if (text != formatted)
                {
                    textBox.Text = formatted;

                    // Tính lại vị trí con trỏ
                    int diff = formatted.Length - text.Length;
                    // Clamping matters when digits are deleted: removing the "1" from "1,234"
                    // leaves ",234" with caret 0, which formats to "234", so diff is -1 and the
                    // caret, -1, is raised to 0.
                    int newCaret = caret + diff;

                    // Đảm bảo không vượt ngoài độ dài chuỗi
                    if (newCaret < 0) newCaret = 0;
                    if (newCaret > formatted.Length) newCaret = formatted.Length;

                    textBox.SelectionStart = newCaret;
                }
            }
        }

        /// <summary>
        /// Same regrouping for the fixed amount; clearing this box in RadioCheckedChange yields
        /// empty text, which fails to parse and is left alone.
        /// </summary>
        private void txtPromoValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = (TextBox)sender;
            string text = textBox.Text;
            int caret = textBox.SelectionStart;

            // Xoá ký tự phân cách nếu có
            string raw = text.Replace(",", "").Replace(".", "");
            if (decimal.TryParse(raw, out decimal value))
            {
                string formatted = string.Format("{0:N0}", value); // N0: không lẻ
                if (text != formatted)
                {
                    textBox.Text = formatted;

                    // Tính lại vị trí con trỏ
                    int diff = formatted.Length - text.Length;
                    int newCaret = caret + diff;

                    // Đảm bảo không vượt ngoài độ dài chuỗi
                    if (newCaret < 0) newCaret = 0;
                    if (newCaret > formatted.Length) newCaret = formatted.Length;

                    textBox.SelectionStart = newCaret;
                }
            }
        }

        /// <summary>
        /// Same formatting for a whole percentage; one with a decimal part is left as typed.
        /// </summary>
        private void txtPromoPercent_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = (TextBox)sender;
            string text = textBox.Text;
            int caret = textBox.SelectionStart;
            // Uses the current culture's separator, the same one decimal.Parse reads in
            // btnOk_Click; without this return, the stripping below would fold the decimal digits
            // into the whole part.
            if (text.Contains(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)) return;

            // Xoá ký tự phân cách nếu có
            string raw = text.Replace(",", "").Replace(".", "");
            if (decimal.TryParse(raw, out decimal value))
            {
                string formatted = string.Format("{0:N0}", value); // N0: không lẻ
                if (text != formatted)
                {
                    textBox.Text = formatted;

                    // Tính lại vị trí con trỏ
                    int diff = formatted.Length - text.Length;
                    int newCaret = caret + diff;

                    // Đảm bảo không vượt ngoài độ dài chuỗi
                    if (newCaret < 0) newCaret = 0;
                    if (newCaret > formatted.Length) newCaret = formatted.Length;

                    textBox.SelectionStart = newCaret;
                }
            }
        }
    }
}
