/*
 * Loads one non-deleted weekly promotion by the id passed to the constructor, shows it for
 * editing, and writes the changes back through a context kept for the window's lifetime.
 * Window_Loaded fills the boxes and picks the radio from whether PromotionValue is zero. It then
 * checks the day toggles through LoadDayOfWeekFromString and runs RadioCheckedChange, which
 * empties the box of the unchosen kind. btnOk_Click validates the input, queries the row again by
 * id, overwrites its fields and saves. If the row is not found, either step closes the window with
 * DialogResult false.
 */
using SelraNor.Classes;
using SelraNor.Enums;
using SelraNor.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SelraNor.Views.Options.Promotions
{
    /// <summary>
    /// Interaction logic for EditWeeklyPromotionForm.xaml
    /// </summary>
    public partial class EditWeeklyPromotionForm : Window
    {
        /// <summary>
        /// The same context serves the load in Window_Loaded and the second query and save in
        /// btnOk_Click.
        /// </summary>
        private DBContext db;
        /// <summary>
        /// Id of the row to edit; both queries also require DeletedAt to be null.
        /// </summary>
        private int promotionId;

        public EditWeeklyPromotionForm(int promotionId)
        {
            InitializeComponent();

            db = new DBContext();
            this.promotionId = promotionId;
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var promo = db.Promotions.FirstOrDefault(x => x.DeletedAt == null && x.Id == promotionId);
            if (promo == null)
            {
                MessageBoxCustom.Show("Không tìm thấy thông tin khuyến mãi, hãy thử lại sau!");
                // Closing with false tells the caller nothing changed; the return keeps the fields
                // from being filled from a null row.
                DialogResult = false;
                Close();
                return;
            }

            // Setting Text raises each box's TextChanged handler, so the loaded amounts are
            // regrouped by those handlers.
            txtMinValue.Text = string.Format("{0:G0}", promo.MinValue);
            txtPromoPercent.Text = string.Format("{0:G0}", promo.PromotionPercent);
            txtPromoValue.Text = string.Format("{0:G0}", promo.PromotionValue);
            // A zero fixed amount means percent mode. A PromotionValue of 20000 selects the value
            // radio, and RadioCheckedChange then clears the percent box. A row with both amounts
            // zero opens in percent mode.
            if (promo.PromotionValue == 0)
            {
                radioPercent.IsChecked = true;
                radioValue.IsChecked = false;
            }
            else
            {
                radioPercent.IsChecked = false;
                radioValue.IsChecked = true;
            }

            // Runs before RadioCheckedChange and after the amount fields; the order relative to
            // them does not matter, since it touches only the day toggles.
            LoadDayOfWeekFromString(promo.DayOfWeek);

            chkActive.IsChecked = promo.IsActive;

            // Runs last so it sees the radios just set; it empties the box of the other kind and
            // enables only the chosen one.
            RadioCheckedChange(null, null);
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // && binds tighter than ||, so this rejects an empty minimum value, or both amount
            // boxes empty.
            if (string.IsNullOrEmpty(txtMinValue.Text)
                || string.IsNullOrEmpty(txtPromoPercent.Text) && string.IsNullOrEmpty(txtPromoValue.Text))
            {
                MessageBoxCustom.Show("Hãy nhập đầy đủ thông tin");
            }
            else if (string.IsNullOrEmpty(GetDayOfWeekString()))
            {
                MessageBoxCustom.Show("Hãy chọn ngày khuyến mãi");
            }
            else
            {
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
                    // Only the chosen kind's amount is kept and the other is written as 0.
                    // Switching from value to percent therefore stores PromotionValue 0, and the
                    // next load reopens the row in percent mode.
                    bool isPercent = (bool)radioPercent.IsChecked;
                    decimal _promoValue = 0, _promotionPercent = 0;
                    if (isPercent)
                    {
                        _promotionPercent = decimal.Parse(txtPromoPercent.Text);
                    }
                    else
                    {
                        _promoValue = decimal.Parse(txtPromoValue.Text);
                    }

                    // The query is repeated at save time; a null result, for example a row whose
                    // DeletedAt has been set, stops the save and closes the window with false.
                    var promo = db.Promotions.FirstOrDefault(x => x.DeletedAt == null && x.Id == promotionId);
                    if (promo == null)
                    {
                        MessageBoxCustom.Show("Đã xảy ra lỗi, không tìm thấy khuyến mãi cần sửa!");
                        DialogResult = false;
                        Close();
                        return;
                    }

                    promo.MinValue = decimal.Parse(txtMinValue.Text);
                    promo.PromotionPercent = _promotionPercent;
                    promo.PromotionValue = _promoValue;
                    // Type is set to Weekly on every save; CreatedAt is not touched, and only
                    // UpdatedAt gets the new time.
                    promo.Type = PromotionType.Weekly;
                    promo.DayOfWeek = GetDayOfWeekString();
                    promo.IsActive = chkActive.IsChecked.HasValue && chkActive.IsChecked.Value;
                    
                    promo.UpdatedAt = DateTime2.Now;

                    db.SaveChanges();

                    MessageBoxCustom.Show("Áp dụng thay đổi thành công!");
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
            if (txtPromoPercent is null || txtPromoValue is null) return;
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

        private void txtMinValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            string text = txtMinValue.Text;
            int caret = txtMinValue.SelectionStart;

            string numericString = text.Replace(",", "").Replace(".", "");
            if (decimal.TryParse(numericString, out decimal number))
            {
                string formatted = string.Format("{0:N0}", number);

                if (text != formatted)
                {
                    txtMinValue.Text = formatted;

                    int diff = formatted.Length - text.Length;
                    int newCaret = caret + diff;
                    if (newCaret < 0) newCaret = 0;
                    if (newCaret > formatted.Length) newCaret = formatted.Length;

                    txtMinValue.SelectionStart = newCaret;
                }
            }
        }

        /// <summary>
        /// Unlike the minimum-value handler, this parses the text with its separators and moves the
        /// caret by at most one position. For example, "1000" with the caret at 4 becomes "1,000",
        /// and the caret moves to 5. The caret is clamped only at zero.
        /// </summary>
        private void txtPromoValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (decimal.TryParse(txtPromoValue.Text, out decimal number))
            {
                int oldLength = txtPromoValue.Text.Length;
                int caretIndex = txtPromoValue.SelectionStart;

                txtPromoValue.Text = string.Format("{0:N0}", number);

                int newLength = txtPromoValue.Text.Length;
                if (newLength > oldLength)
                    caretIndex++;
                else if (newLength < oldLength)
                    caretIndex--;

                txtPromoValue.SelectionStart = caretIndex < 0 ? 0 : caretIndex;
            }
        }

        private void txtPromoPercent_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A decimal part is left as typed; only a whole percentage is regrouped.
            if (txtPromoPercent.Text.Contains(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)) return;
            // Parsing the raw text depends on the current culture accepting its own group
            // separators, so "9,999" reads back as 9999.
            if (decimal.TryParse(txtPromoPercent.Text, out decimal number))
            {
                int oldLength = txtPromoPercent.Text.Length;
                int caretIndex = txtPromoPercent.SelectionStart;

                txtPromoPercent.Text = string.Format("{0:N0}", number);

                int newLength = txtPromoPercent.Text.Length;
                // The caret shifts by one when the length changes. Typing a fourth 9 into "999"
                // gives "9999" with the caret at 4, which reformats to "9,999" with the caret at
                // 5.
                if (newLength > oldLength)
                    caretIndex++;
                else if (newLength < oldLength)
                    caretIndex--;

                txtPromoPercent.SelectionStart = caretIndex < 0 ? 0 : caretIndex;
            }
        }

        /// <summary>
        /// Maps tg0–tg6 to "1"–"7" in order; for example, tg0 and tg6 on gives "1,7". The result is
        /// empty when no toggle is on, which btnOk_Click rejects.
        /// </summary>
        private string GetDayOfWeekString()
        {
            var list = new List<string>();
            if (tg0.IsChecked.HasValue && tg0.IsChecked.Value) list.Add("1");
            if (tg1.IsChecked.HasValue && tg1.IsChecked.Value) list.Add("2");
            if (tg2.IsChecked.HasValue && tg2.IsChecked.Value) list.Add("3");
            if (tg3.IsChecked.HasValue && tg3.IsChecked.Value) list.Add("4");
            if (tg4.IsChecked.HasValue && tg4.IsChecked.Value) list.Add("5");
            if (tg5.IsChecked.HasValue && tg5.IsChecked.Value) list.Add("6");
            if (tg6.IsChecked.HasValue && tg6.IsChecked.Value) list.Add("7");

            return string.Join(",", list);
        }

        /// <summary>
        /// Inverse of GetDayOfWeekString. Each comma-separated item must parse as an integer,
        /// because int.Parse throws otherwise. Numbers outside 1–7 fall to the default case and are
        /// ignored. Toggles are only ever switched on, so toggles not listed keep the state the
        /// XAML gives them.
        /// </summary>
        private void LoadDayOfWeekFromString(string dow)
        {
            var items = dow.Split(',');
            foreach (var item in items)
            {
                switch (int.Parse(item))
                {
                    case 1:
                        tg0.IsChecked = true;
                        break;
                    case 2:
                        tg1.IsChecked = true;
                        break;
                    case 3:
                        tg2.IsChecked = true;
                        break;
                    case 4:
                        tg3.IsChecked = true;
                        break;
                    case 5:
                        tg4.IsChecked = true;
                        break;
                    case 6:
                        tg5.IsChecked = true;
                        break;
                    case 7:
                        tg6.IsChecked = true;
                        break;
                    default:
                        break;
                }

            }
        }
    }
}
