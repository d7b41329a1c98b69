/*
 * Builds a weekly Promotion from a minimum amount, either a percentage or a fixed value, a set of
 * weekdays and an active flag, and saves it on OK. The two radio buttons choose which promotion
 * box can be used. RadioCheckedChange clears and disables the other box, and it also runs once on
 * load to set the starting state. Three TextChanged handlers regroup digits as the user types and
 * keep the caret in place. GetDayOfWeekString turns the seven toggles into a comma-separated list
 * of day numbers, which btnOk both checks and stores.
 */
using SelraNor.Classes;
using SelraNor.Enums;
using SelraNor.Helpers;
using SelraNor.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SelraNor.Views.Options.Promotions
{
    /// <summary>
    /// Interaction logic for AddWeeklyPromotionForm.xaml
    /// </summary>
    public partial class AddWeeklyPromotionForm : Window
    {
        /// <summary>
        /// One context per form instance; the promotion is added and saved through it on OK, and
        /// it is disposed when the form closes.
        /// </summary>
        private DBContext db;
        public AddWeeklyPromotionForm()
        {
            InitializeComponent();
            db = new DBContext();
            // Disposing on Closed covers both the OK path and the Close path.
            Closed += (s, e) => db.Dispose();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Called with null arguments because the handler reads only the controls.
            RadioCheckedChange(null, null);
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // The minimum amount is required, and so is at least one of the percentage or value
            // boxes.
            if(string.IsNullOrEmpty(txtMinValue.Text) || (string.IsNullOrEmpty(txtPromoPercent.Text) && string.IsNullOrEmpty(txtPromoValue.Text)))
            {
                MessageBoxCustom.Show("Hãy nhập đầy đủ thông tin");
                return;
            }
            if(string.IsNullOrEmpty(GetDayOfWeekString()))
            {
                MessageBoxCustom.Show("Hãy chọn ngày khuyến mãi");
                return;
            }
            // Rejecting text that will not parse here keeps the decimal.Parse calls below from
            // throwing.
            if(!string.IsNullOrEmpty(txtMinValue.Text) && !decimal.TryParse(txtMinValue.Text, out decimal min))
            {
                MessageBoxCustom.Show("Giá trị nạp không hợp lệ!");
                return;
            }
            if (!string.IsNullOrEmpty(txtPromoPercent.Text) && !decimal.TryParse(txtPromoPercent.Text, out decimal percent))
            {
                MessageBoxCustom.Show("Phần trăm khuyến mãi không hợp lệ!");
                return;
            }
            if (!string.IsNullOrEmpty(txtPromoValue.Text) && !decimal.TryParse(txtPromoValue.Text, out decimal value))
            {
                MessageBoxCustom.Show("Giá trị khuyến mãi không hợp lệ!");
                return;
            }
            bool isPercent = (bool)radioPercent.IsChecked;
            decimal promoValue = 0, promoPercent = 0;
            // Only the box that matches the radio button is parsed, and the other amount stays 0.
            // For example, percent mode with 10 stores PromotionPercent 10 and PromotionValue 0.
            if (isPercent)
            {
                promoPercent = decimal.Parse(txtPromoPercent.Text);
            } else promoValue = decimal.Parse(txtPromoValue.Text);
            var promo = new Promotion
            {
                MinValue = decimal.Parse(txtMinValue.Text),
                PromotionPercent = promoPercent,
                PromotionValue = promoValue,
                Type = PromotionType.Weekly,
                DayOfWeek = GetDayOfWeekString(),
                IsActive = chkActive.IsChecked == true,
                CreatedAt = DateTime2.Now,
                UpdatedAt = DateTime2.Now,
            };
            db.Promotions.Add(promo);
            db.SaveChanges();
            MessageBoxCustom.Show("Thêm khuyến mãi mới thành công!");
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
            // WPF can raise Checked while InitializeComponent is still running, before the named
            // boxes are assigned, so the handler returns early in that case.
            if (txtPromoPercent == null || txtPromoValue == null) return;
            // Anything other than the value radio being checked counts as percent mode.
            if (radioValue.IsChecked == true)
            {
                txtPromoPercent.Text = "";
                txtPromoPercent.IsEnabled = false;
                txtPromoValue.IsEnabled = true;
            } else
            {
                txtPromoValue.Text = "";
                txtPromoValue.IsEnabled = false;
                txtPromoPercent.IsEnabled = true;
            }
        }

        private void txtMinValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            var current = txtMinValue.Text;
            var caretPosition = txtMinValue.SelectionStart;
            // Separators are stripped before parsing, so already grouped text such as "1,000"
            // reads back as 1000.
            var raw = current.Replace(",", "").Replace(".", "");
            if (decimal.TryParse(raw, out decimal value))
            {
                var formatted = string.Format("{0:N0}", value);
                // Text is rewritten only when it differs. Setting Text raises TextChanged again,
                // and the second pass then finds nothing to change, which ends the loop.
                if (current != formatted)
                {
                    txtMinValue.Text = formatted;
                    // The caret shifts by the change in length. For example, "10000" with the
                    // caret at 5 becomes "10,000", an offset of 1, so the caret moves to 6. The
                    // result is clamped to the bounds of the text.
                    int offset = formatted.Length - current.Length;
                    int newPos = caretPosition + offset;
                    if (newPos < 0) newPos = 0;
                    if (newPos > formatted.Length) newPos = formatted.Length;
                    txtMinValue.SelectionStart = newPos;
                }
            }
        }

        /// <summary>
        /// Uses the same regrouping and caret logic as txtMinValue_TextChanged.
        /// </summary>
        private void txtPromoValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            var current = txtPromoValue.Text;
            var caretPosition = txtPromoValue.SelectionStart;
            var raw = current.Replace(",", "").Replace(".", "");
            if (decimal.TryParse(raw, out decimal value))
            {
                var formatted = string.Format("{0:N0}", value);
                if (current != formatted)
                {
                    txtPromoValue.Text = formatted;
                    int offset = formatted.Length - current.Length;
                    int newPos = caretPosition + offset;
                    if (newPos < 0) newPos = 0;
                    if (newPos > formatted.Length) newPos = formatted.Length;
                    txtPromoValue.SelectionStart = newPos;
                }
            }
        }

        /// <summary>
        /// Same grouping as the other boxes for a whole percent; one with a decimal part is left as
        /// typed.
        /// </summary>
        private void txtPromoPercent_TextChanged(object sender, TextChangedEventArgs e)
        {
            var current = txtPromoPercent.Text;
            var caretPosition = txtPromoPercent.SelectionStart;
            // Returns early once the current culture's decimal separator appears, so a value such
            // as a fractional percent is never reformatted.
            if (current.Contains(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)) return;
            var raw = current.Replace(",", "").Replace(".", "");
            if (decimal.TryParse(raw, out decimal value))
            {
                var formatted = string.Format("{0:N0}", value);
                if (current != formatted)
                {
                    txtPromoPercent.Text = formatted;
                    int offset = formatted.Length - current.Length;
                    int newPos = caretPosition + offset;
                    if (newPos < 0) newPos = 0;
                    if (newPos > formatted.Length) newPos = formatted.Length;
                    txtPromoPercent.SelectionStart = newPos;
                }
            }
        }

        /// <summary>
        /// Toggles tg0 to tg6 map in order to "1" to "7". For example, tg0 and tg2 checked give
        /// "1,3". No toggles checked gives an empty string, which btnOk rejects.
        /// </summary>
        private string GetDayOfWeekString()
        {
            var result = new List<string>();
            if (tg0.IsChecked == true) result.Add("1");
            if (tg1.IsChecked == true) result.Add("2");
            if (tg2.IsChecked == true) result.Add("3");
            if (tg3.IsChecked == true) result.Add("4");
            if (tg4.IsChecked == true) result.Add("5");
            if (tg5.IsChecked == true) result.Add("6");
            if (tg6.IsChecked == true) result.Add("7");
            return String.Join(",", result);
        }
    }
}
