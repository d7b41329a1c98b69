/*
 * Loads one promotion that has no DeletedAt, shows it in the same controls the add form uses, and
 * writes the edited values back. Window_Loaded fills the three boxes, picks the mode from whether
 * PromotionValue is zero, then calls RadioCheckedChange so the unused box is cleared and disabled.
 * btnOk_Click validates the input like the add form, fetches the row again through the same
 * DBContext, overwrites its fields and saves. CreatedAt is never touched.
 */
using SelraNor.Classes;
using SelraNor.Helpers;
using SelraNor.Models;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SelraNor.Views.Options.Promotions
{
    /// <summary>
    /// Interaction logic for EditPeriodPromotionForm.xaml
    /// </summary>
    public partial class EditPeriodPromotionForm : Window
    {
        /// <summary>
        /// One context per window; the entity found on save is tracked by it, so SaveChanges
        /// updates the row without an Add.
        /// </summary>
        DBContext db;
        int promotionId;
        /// <summary>
        /// The id is only stored here; the lookup waits for Window_Loaded.
        /// </summary>
        public EditPeriodPromotionForm(int promotionId)
        {
            InitializeComponent();

            db = new DBContext();
            this.promotionId = promotionId;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Rows with DeletedAt set count as missing; the window then closes with DialogResult
            // false before any field is filled.
            Promotion entity = db.Promotions.FirstOrDefault(x => x.DeletedAt == null && x.Id == promotionId);
            if(entity == null)
            {
                MessageBoxCustom.Show("Không tìm thấy thông tin khuyến mãi, hãy thử lại sau!");
                DialogResult = false;
                Close();
                return;
            }

            // Assigning Text raises the TextChanged handlers, so loaded values are regrouped as if
            // typed, while a percentage whose text contains the decimal separator is left as
            // written.
            txtMinValue.Text = string.Format("{0:G0}", entity.MinValue);
            txtPromoPercent.Text = string.Format("{0:G0}", entity.PromotionPercent);
            txtPromoValue.Text = string.Format("{0:G0}", entity.PromotionValue);
            // A zero PromotionValue selects percent mode, so a row with both amounts zero opens as
            // a percentage.
            if (entity.PromotionValue == decimal.Zero)
            {
                radioPercent.IsChecked = true;
                radioValue.IsChecked = false;
            }
            else
            {
                radioPercent.IsChecked = false;
                radioValue.IsChecked = true;
            }

            // Both stored dates are read with .Value, so the row must have them set.
            txtStartDate.SelectedDate = entity.StartDate.Value;
            txtEndDate.SelectedDate = entity.EndDate.Value;
            chkActive.IsChecked = entity.IsActive;

            // Applies the chosen mode: the other mode's box, filled above with its stored value,
            // is cleared and disabled.
            RadioCheckedChange(null, null);
        }

        /// <summary>
        /// Same ordered validation and mode-based parsing as the add form; the amount of the
        /// unchosen mode is saved as 0.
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

            if (isPercent)
            {

                promotionPercent = decimal.Parse(txtPromoPercent.Text);
            }
            else
            {
                promotionValue = decimal.Parse(txtPromoValue.Text);
            }


            // The row is fetched again instead of being kept from Window_Loaded; if it now has
            // DeletedAt set or is gone, the edit is dropped and the window closes with false.
            var entity = db.Promotions.FirstOrDefault(x => x.DeletedAt == null && x.Id == promotionId);
            if (entity == null)
            {
                MessageBoxCustom.Show("Đã xảy ra lỗi, không tìm thấy khuyến mãi cần sửa!");
                DialogResult = false;
                Close();
                return;
            }
            // Only these fields and UpdatedAt change.
            entity.MinValue = decimal.Parse(txtMinValue.Text);
            entity.PromotionPercent = promotionPercent;
            entity.PromotionValue = promotionValue;
            entity.Type = SelraNor.Enums.PromotionType.Period;

            entity.StartDate = txtStartDate.SelectedDate.Value.StartOfDay();
            entity.EndDate = txtEndDate.SelectedDate.Value.EndOfDay();

            // An indeterminate check box counts as inactive.
            entity.IsActive = chkActive.IsChecked.HasValue && chkActive.IsChecked.Value;

            entity.UpdatedAt = DateTime2.Now;

            // If SaveChanges throws, the handler stops before the success message and the window
            // stays open.
            db.SaveChanges();

            MessageBoxCustom.Show("Áp dụng thay đổi thành công!");
            DialogResult = true;
            Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Shared by both radios and called with null arguments from Window_Loaded; any state other
        /// than the value radio checked means percent mode.
        /// </summary>
        private void RadioCheckedChange(object sender, RoutedEventArgs e)
        {
            // Checked can fire during InitializeComponent, before these box fields are assigned.
            if (txtPromoPercent == null || txtPromoValue == null) return;

            if (radioValue.IsChecked.HasValue && radioValue.IsChecked.Value)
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
        /// Strips '.' and ',', reparses and rewrites the number with N0, then shifts the caret by
        /// the change in length and clamps it to the text. Example in a comma-grouping culture:
        /// "1234" with caret 4 becomes "1,234" with caret 5.
        /// </summary>
        private void txtMinValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = (TextBox)sender;
            string text = textBox.Text;
            int caret = textBox.SelectionStart;

            // Xoá ký tự phân cách nếu có
            string raw = text.Replace(",", "").Replace(".", "");
            if (decimal.TryParse(raw, out decimal value))
            {
                string formatted = string.Format("{0:N0}", value); // N0: không lẻ
                // The Text assignment raises this handler again, and this equality check ends that
                // second pass.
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
        /// Same steps for the fixed amount; clearing this box in RadioCheckedChange gives empty
        /// text, which fails to parse and is left alone.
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
        /// Same formatting as the amount boxes for a whole percentage; one with a decimal part
        /// (typed, or stored) is left as it is.
        /// </summary>
        private void txtPromoPercent_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = (TextBox)sender;
            string text = textBox.Text;
            int caret = textBox.SelectionStart;
            // Skips formatting when the current culture's decimal separator is present, since the
            // stripping below would merge the decimal digits into the whole part.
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
