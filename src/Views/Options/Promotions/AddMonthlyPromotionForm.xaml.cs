/*
 * Collects a monthly promotion from the window's controls and inserts it as a new Promotion row
 * through the DBContext created in the constructor. Window_Loaded runs RadioCheckedChange once, so
 * only the box for the chosen kind, percent or fixed value, starts editable. The radio handler
 * empties the other box, so btnOk_Click receives at most one amount. The three TextChanged
 * handlers regroup digits as the user types. btnOk_Click validates the input, reads the 31 day
 * toggles through GetDayOfMonthString, saves, and closes with DialogResult true; btnClose_Click
 * closes with false.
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

namespace SelraNor.Views.Options.Promotions
{
    /// <summary>
    /// Interaction logic for AddMonthlyPromotionForm.xaml
    /// </summary>
    public partial class AddMonthlyPromotionForm : Window
    {
        /// <summary>
        /// One context per window, kept for the form's lifetime and used only for the single insert
        /// in btnOk_Click.
        /// </summary>
        private DBContext db;

        public AddMonthlyPromotionForm()
        {
            InitializeComponent();

            db = new DBContext();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Passing nulls works because RadioCheckedChange ignores its arguments; the call sets
            // the initial enabled state from the radios' current state.
            RadioCheckedChange(null, null);
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // && binds tighter than ||, so this rejects a missing minimum value, or both amount
            // boxes empty. RadioCheckedChange keeps the disabled box empty, so in effect the box
            // for the selected kind must be filled.
            if (string.IsNullOrEmpty(txtMinValue.Text) 
                || string.IsNullOrEmpty(txtPromoPercent.Text) && string.IsNullOrEmpty(txtPromoValue.Text))
            {
                MessageBoxCustom.Show("Hãy nhập đầy đủ thông tin");
            }
            else if (string.IsNullOrEmpty(GetDayOfMonthString()))
            {
                // An empty join means no day toggle is on.
                MessageBoxCustom.Show("Hãy chọn ngày khuyến mãi");
            }
            else
            {
                // decimal.TryParse uses the default number style, which accepts the current
                // culture's group separators, so text such as "12,345" from the TextChanged
                // handlers still passes. The emptiness tests let the cleared, disabled amount box
                // through.
                if (!string.IsNullOrEmpty(txtMinValue.Text) && !decimal.TryParse(txtMinValue.Text, out decimal minValue))
                {
                    MessageBoxCustom.Show("Giá trị nạp không hợp lệ!");
                }
                else if (!string.IsNullOrEmpty(txtPromoPercent.Text) && !decimal.TryParse(txtPromoPercent.Text, out decimal promoPercent))
                {
                    MessageBoxCustom.Show("Phần trăm khuyến mãi không hợp lệ!");
                }
                else if (!string.IsNullOrEmpty(txtPromoValue.Text) && !decimal.TryParse(txtPromoValue.Text, out decimal promoValue))
                {
                    MessageBoxCustom.Show("Giá trị khuyến mãi không hợp lệ!");
                }
                else
                {
                    // The amount of the unchosen kind stays 0, so a saved row carries a non-zero
                    // amount in at most one of PromotionPercent and PromotionValue.
                    bool isPercent = (bool)radioPercent.IsChecked;
                    decimal _promoValue = 0, _promotionPercent = 0;
                    if (isPercent)
                    {
                        // TryParse already accepted this same text above, so Parse sees valid
                        // input.
                        _promotionPercent = decimal.Parse(txtPromoPercent.Text);
                    }
                    else
                    {
                        _promoValue = decimal.Parse(txtPromoValue.Text);
                    }
                    // DayOfMonth stores the comma-joined day list, for example "1,15,31".
                    var promo = new Promotion()
                    {
                        MinValue = decimal.Parse(txtMinValue.Text),
                        PromotionPercent = _promotionPercent,
                        PromotionValue = _promoValue,
                        Type = PromotionType.Monthly,
                        DayOfMonth = GetDayOfMonthString(),
                        IsActive = chkActive.IsChecked.HasValue && chkActive.IsChecked.Value,
                        CreatedAt = DateTime2.Now,
                        UpdatedAt = DateTime2.Now,
                    };

                    // The row is written by SaveChanges; if that call throws, the success message
                    // and the close below are skipped.
                    db.Promotions.Add(promo);
                    db.SaveChanges();

                    MessageBoxCustom.Show("Thêm khuyến mãi mới thành công!");
                    // A DialogResult of true tells the caller of ShowDialog that a row was added.
                    DialogResult = true;
                    Close();
                }

            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void RadioCheckedChange(object sender, RoutedEventArgs e)
        {
            // Returns while either box is still null, which is the case if a radio's checked event
            // fires inside InitializeComponent before the named boxes are connected.
            if (txtPromoPercent is null || txtPromoValue is null) return;
            // Any state other than the value radio being checked, including null, selects percent
            // mode. The disabled box is emptied so btnOk_Click never reads a stale amount of the
            // other kind.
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
        /// Regroups the minimum value as the user types. With a comma group separator, text "12345"
        /// with the caret at 5 becomes "12,345": diff is 1, so the caret moves to 6 and stays after
        /// the last digit.
        /// </summary>
        private void txtMinValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            string text = txtMinValue.Text;
            int caret = txtMinValue.SelectionStart;

            // Both ',' and '.' are removed, so the digits parse whichever symbol the culture uses.
            // A typed decimal point is lost as well: "1.5" becomes "15". Text that does not parse,
            // such as an empty box, is left as it is.
            string numericString = text.Replace(",", "").Replace(".", "");
            if (decimal.TryParse(numericString, out decimal number))
            {
                string formatted = string.Format("{0:N0}", number);

                // Setting Text raises TextChanged again. On that second pass the text already
                // equals the formatted string, so this check ends the cycle.
                if (text != formatted)
                {
                    txtMinValue.Text = formatted;

                    int diff = formatted.Length - text.Length;
                    int newCaret = caret + diff;
                    // The clamps cover text that shrinks a lot: "0,000" with the caret at 1
                    // reformats to "0", diff is -4, and the raw caret -3 becomes 0.
                    if (newCaret < 0) newCaret = 0;
                    if (newCaret > formatted.Length) newCaret = formatted.Length;

                    txtMinValue.SelectionStart = newCaret;
                }
            }
        }

        /// <summary>
        /// Same regrouping and caret rule as txtMinValue_TextChanged, applied to the fixed-amount
        /// box.
        /// </summary>
        private void txtPromoValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            string text = txtPromoValue.Text;
            int caret = txtPromoValue.SelectionStart;

            string numericString = text.Replace(",", "").Replace(".", "");
            if (decimal.TryParse(numericString, out decimal number))
            {
                string formatted = string.Format("{0:N0}", number);

                if (text != formatted)
                {
                    txtPromoValue.Text = formatted;

                    int diff = formatted.Length - text.Length;
                    int newCaret = caret + diff;
                    if (newCaret < 0) newCaret = 0;
                    if (newCaret > formatted.Length) newCaret = formatted.Length;

                    txtPromoValue.SelectionStart = newCaret;
                }
            }
        }

        /// <summary>
        /// The percent box uses the same grouping, so a percentage of 1000 or more shows separators
        /// as well; one with a decimal part is left as typed.
        /// </summary>
        private void txtPromoPercent_TextChanged(object sender, TextChangedEventArgs e)
        {
            string text = txtPromoPercent.Text;
            int caret = txtPromoPercent.SelectionStart;
            if (text.Contains(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)) return;

            // Any ',' or '.' still present after the separator check is treated as grouping and
            // removed before parsing.
            string numericString = text.Replace(",", "").Replace(".", "");
            if (decimal.TryParse(numericString, out decimal number))
            {
                string formatted = string.Format("{0:N0}", number);

                if (text != formatted)
                {
                    txtPromoPercent.Text = formatted;

                    int diff = formatted.Length - text.Length;
                    int newCaret = caret + diff;
                    if (newCaret < 0) newCaret = 0;
                    if (newCaret > formatted.Length) newCaret = formatted.Length;

                    txtPromoPercent.SelectionStart = newCaret;
                }
            }
        }

        /// <summary>
        /// Builds the day list in ascending order from the 31 toggles; for example, tg3 and tg15 on
        /// gives "3,15". Returns an empty string when no toggle is on, which btnOk_Click rejects.
        /// </summary>
        private string GetDayOfMonthString()
        {
            var list = new List<string>();
            if (tg1.IsChecked.HasValue && tg1.IsChecked.Value) list.Add("1");
            if (tg2.IsChecked.HasValue && tg2.IsChecked.Value) list.Add("2");
            if (tg3.IsChecked.HasValue && tg3.IsChecked.Value) list.Add("3");
            if (tg4.IsChecked.HasValue && tg4.IsChecked.Value) list.Add("4");
            if (tg5.IsChecked.HasValue && tg5.IsChecked.Value) list.Add("5");
            if (tg6.IsChecked.HasValue && tg6.IsChecked.Value) list.Add("6");
            if (tg7.IsChecked.HasValue && tg7.IsChecked.Value) list.Add("7");
            if (tg8.IsChecked.HasValue && tg8.IsChecked.Value) list.Add("8");
            if (tg9.IsChecked.HasValue && tg9.IsChecked.Value) list.Add("9");
            if (tg10.IsChecked.HasValue && tg10.IsChecked.Value) list.Add("10");
            if (tg11.IsChecked.HasValue && tg11.IsChecked.Value) list.Add("11");
            if (tg12.IsChecked.HasValue && tg12.IsChecked.Value) list.Add("12");
            if (tg13.IsChecked.HasValue && tg13.IsChecked.Value) list.Add("13");
            if (tg14.IsChecked.HasValue && tg14.IsChecked.Value) list.Add("14");
            if (tg15.IsChecked.HasValue && tg15.IsChecked.Value) list.Add("15");
            if (tg16.IsChecked.HasValue && tg16.IsChecked.Value) list.Add("16");
            if (tg17.IsChecked.HasValue && tg17.IsChecked.Value) list.Add("17");
            if (tg18.IsChecked.HasValue && tg18.IsChecked.Value) list.Add("18");
            if (tg19.IsChecked.HasValue && tg19.IsChecked.Value) list.Add("19");
            if (tg20.IsChecked.HasValue && tg20.IsChecked.Value) list.Add("20");
            if (tg21.IsChecked.HasValue && tg21.IsChecked.Value) list.Add("21");
            if (tg22.IsChecked.HasValue && tg22.IsChecked.Value) list.Add("22");
            if (tg23.IsChecked.HasValue && tg23.IsChecked.Value) list.Add("23");
            if (tg24.IsChecked.HasValue && tg24.IsChecked.Value) list.Add("24");
            if (tg25.IsChecked.HasValue && tg25.IsChecked.Value) list.Add("25");
            if (tg26.IsChecked.HasValue && tg26.IsChecked.Value) list.Add("26");
            if (tg27.IsChecked.HasValue && tg27.IsChecked.Value) list.Add("27");
            if (tg28.IsChecked.HasValue && tg28.IsChecked.Value) list.Add("28");
            if (tg29.IsChecked.HasValue && tg29.IsChecked.Value) list.Add("29");
            if (tg30.IsChecked.HasValue && tg30.IsChecked.Value) list.Add("30");
            if (tg31.IsChecked.HasValue && tg31.IsChecked.Value) list.Add("31");

            return string.Join(",", list);
        }
    }
}
