/*
 * Lets the user edit one existing monthly promotion held in DBContext. The constructor only stores
 * the promotion id. Window_Loaded reads the non-deleted row and fills the form, setting the day
 * controls through LoadDayOfMonthFromString, then calls RadioCheckedChange so that only the box
 * for the chosen mode is enabled. While the user types, the TextChanged handlers regroup digits
 * with thousands separators. btnOk_Click validates the input, reads the row again and writes the
 * values along with GetDayOfMonthString's comma list of days, then saves and closes with
 * DialogResult true; cancel and not-found paths close with false.
 */
using SelraNor.Classes;
using SelraNor.Enums;
using SelraNor.Helpers;
using SelraNor.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SelraNor.Views.Options.Promotions
{
    public partial class EditMonthlyPromotionForm : Window
    {
        /// <summary>
        /// One context serves the whole life of the window. Window_Loaded and btnOk_Click each
        /// query it by promotionId, and SaveChanges on it persists the edits made to the entity it
        /// returned.
        /// </summary>
        private DBContext db;
        private int promotionId;
        /// <summary>
        /// Takes the id of the promotion to edit; nothing is read from the database until the
        /// window raises Loaded.
        /// </summary>
        public EditMonthlyPromotionForm(int promotionId)
        {
            InitializeComponent();
            db = new DBContext();
            this.promotionId = promotionId;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Soft-deleted rows (DeletedAt set) count as missing, so an id that points at a
            // deleted promotion goes to the not-found branch.
            var pm = db.Promotions.Where(x => x.DeletedAt == null && x.Id == promotionId).FirstOrDefault();
            if (pm == null)
            {
                MessageBoxCustom.Show("Không tìm thấy thông tin khuyến mãi, hãy thử lại sau!");
                this.DialogResult = false;
                this.Close();
                return;
            }
            // The three boxes are filled before the mode is chosen, and the RadioCheckedChange
            // call at the end then clears the box the mode does not use. Setting Text here also
            // runs the matching TextChanged handler, which may regroup the digits.
            this.txtMinValue.Text = string.Format("{0:G0}", pm.MinValue);
            this.txtPromoPercent.Text = string.Format("{0:G0}", pm.PromotionPercent);
            this.txtPromoValue.Text = string.Format("{0:G0}", pm.PromotionValue);
            // The mode is inferred from the stored amounts. btnOk_Click always saves 0 in the
            // unused field, so a PromotionValue of 0 means a percentage promotion: Percent 10 with
            // Value 0 opens in percent mode.
            if(pm.PromotionValue == 0)
            {
                this.radioPercent.IsChecked = true;
                this.radioValue.IsChecked = false;
            }
            else
            {
                this.radioPercent.IsChecked = false;
                this.radioValue.IsChecked = true;
            }
            LoadDayOfMonthFromString(pm.DayOfMonth);
            this.chkActive.IsChecked = pm.IsActive;
            // Called directly because setting IsChecked to a value it already holds raises no
            // Checked event, and the enable/clear state must still match the radios.
            RadioCheckedChange(null, null);
        }
        

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            //---validate data
            if (string.IsNullOrEmpty(this.txtMinValue.Text) || (string.IsNullOrEmpty(this.txtPromoPercent.Text) && string.IsNullOrEmpty(this.txtPromoValue.Text)))
            {
                // Reached when the minimum is blank or when both amount boxes are blank. One
                // amount is enough at this point; the radio selection decides below which one is
                // used.
                MessageBoxCustom.Show("Hãy nhập đầy đủ thông tin");
                return;
            }
            // An empty string means no day was selected, since GetDayOfMonthString joins an empty
            // list in that case.
            var dayOfMonthString = GetDayOfMonthString();
            if (string.IsNullOrEmpty(dayOfMonthString))
            {
                MessageBoxCustom.Show("Hãy chọn ngày khuyến mãi");
                return;
            }
            //--validate decimal
            if(!String.IsNullOrEmpty(this.txtMinValue.Text) && !Decimal.TryParse(this.txtMinValue.Text, out decimal minVal))
            {
                // This check and the two below use TryParse with the current culture's Number
                // style, which accepts group separators, so regrouped text such as '1,000,000' in
                // an en-US culture parses as 1000000. Blank boxes skip the check.
                MessageBoxCustom.Show("Giá trị nạp không hợp lệ!");
                return;
            }
            if (!String.IsNullOrEmpty(this.txtPromoPercent.Text) && !Decimal.TryParse(this.txtPromoPercent.Text, out decimal pmPercent))
            {
                MessageBoxCustom.Show("Phần trăm khuyến mãi không hợp lệ!");
                return;
            }
            if (!String.IsNullOrEmpty(this.txtPromoValue.Text) && !Decimal.TryParse(this.txtPromoValue.Text, out decimal pmVal))
            {
                MessageBoxCustom.Show("Giá trị khuyến mãi không hợp lệ!");
                return;
            }
            // Only the box for the selected mode is parsed, and the other amount is forced to 0;
            // Window_Loaded relies on that zero to restore the mode.
            var isPromoPercent = this.radioPercent.IsChecked.Value;
            decimal promoValue = 0;
            decimal promotionPercent = 0;
            if (isPromoPercent)
            {
                promotionPercent = decimal.Parse(this.txtPromoPercent.Text);
                promoValue = 0;
            }
            else
            {
                promoValue = decimal.Parse(this.txtPromoValue.Text);
                promotionPercent = 0;
            }
            // The row is looked up again with the same filter as Window_Loaded, and if it no
            // longer matches, the window closes with DialogResult false.
            var pm = db.Promotions.Where(x => x.DeletedAt == null && x.Id == promotionId).FirstOrDefault();
            if(pm == null)
            {
                MessageBoxCustom.Show("Đã xảy ra lỗi, không tìm thấy khuyến mãi cần sửa!");
                this.DialogResult = false;
                this.Close();
                return;
            }
            // decimal.Parse accepts the same grouped text that the TryParse check above allowed.
            pm.MinValue = decimal.Parse(this.txtMinValue.Text);
            pm.PromotionPercent = promotionPercent;
            pm.PromotionValue = promoValue;
            // Type is set to Monthly on every save.
            pm.Type = PromotionType.Monthly;
            pm.DayOfMonth = dayOfMonthString;
            // A null IsChecked is saved as inactive.
            pm.IsActive = chkActive.IsChecked.HasValue && chkActive.IsChecked.Value;
            pm.UpdatedAt = DateTime2.Now;
            db.SaveChanges();
            MessageBoxCustom.Show("Áp dụng thay đổi thành công!");
            // Through the return value of ShowDialog, DialogResult true tells the caller that the
            // row was changed.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Closes without touching the database; DialogResult false signals to the caller that
        /// nothing was saved.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Enables exactly one amount box and empties the other, so a stale value in the unused box
        /// never reaches btnOk_Click. With radioValue checked, the percent box is cleared and
        /// disabled; otherwise, including when radioValue's IsChecked is null, the value box is
        /// cleared and disabled.
        /// </summary>
        private void RadioCheckedChange(object sender, RoutedEventArgs e)
        {
            // Returns early while either text box field is still null, which is the case if this
            // handler runs before the named elements are assigned.
            if(txtPromoPercent == null || txtPromoValue == null)
            {
                return;
            }
            if (this.radioValue.IsChecked.HasValue && this.radioValue.IsChecked.Value)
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
        /// Regroups the minimum amount as the user types. Both ',' and '.' are stripped before
        /// parsing, so the box holds whole numbers only: '1.5' becomes '15'. Text that still fails
        /// to parse, such as an empty box, is left as it is.
        /// </summary>
        private void txtMinValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            string originalText = txtMinValue.Text;
            int originalCaretIndex = txtMinValue.SelectionStart;
            string numericText = originalText.Replace(",", "").Replace(".", "");
            //---kiểm tra nếu chuỗi đó có thể chuyển đổi thành số hợp lệ hay không
            if (decimal.TryParse(numericText, out decimal numericValue))
            {
                // N0 uses the current culture's group separator and no decimals; 1234567 becomes
                // '1,234,567' in an en-US culture.
                string formattedText = string.Format("{0:N0}", numericValue);
                if (originalText != formattedText)
                {
                    // Assigning Text raises TextChanged again. When the group separator is ',' or
                    // '.', the text on that pass already equals its formatted form, so nothing
                    // changes and the recursion stops.
                    txtMinValue.Text = formattedText;
                    //---Tính toán vị trí con trỏ mới
                    int lengthDifference = formattedText.Length - originalText.Length;
                    // The caret moves by the number of characters gained or lost. Typing the
                    // fourth digit of '1000' with the caret at 4 gives '1,000', a difference of 1,
                    // so the caret moves to 5 and stays after the new digit.
                    int newCaretIndex = originalCaretIndex + lengthDifference;
                    // Clamped to the length of the new text so that SelectionStart is never set
                    // outside it.
                    if (newCaretIndex < 0) newCaretIndex = 0;
                    if (newCaretIndex > formattedText.Length) newCaretIndex = formattedText.Length;
                    txtMinValue.SelectionStart = newCaretIndex;
                }
            }
        }
        /// <summary>
        /// Applies the same regrouping and caret handling as txtMinValue_TextChanged to the fixed
        /// promotion amount.
        /// </summary>
        private void txtPromoValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            string originalText = txtPromoValue.Text;
            int originalCaretIndex = txtPromoValue.SelectionStart;
            string numericText = originalText.Replace(",", "").Replace(".", "");
            //---kiểm tra nếu chuỗi đó có thể chuyển đổi thành số hợp lệ hay không
            if (decimal.TryParse(numericText, out decimal numericValue))
            {
                string formattedText = string.Format("{0:N0}", numericValue);
                if (originalText != formattedText)
                {
                    txtPromoValue.Text = formattedText;
                    //---Tính toán vị trí con trỏ mới
                    int lengthDifference = formattedText.Length - originalText.Length;
                    int newCaretIndex = originalCaretIndex + lengthDifference;
                    if (newCaretIndex < 0) newCaretIndex = 0;
                    if (newCaretIndex > formattedText.Length) newCaretIndex = formattedText.Length;
                    txtPromoValue.SelectionStart = newCaretIndex;
                }
            }
        }
        /// <summary>
        /// Uses the same regrouping and caret logic as txtMinValue_TextChanged, for the percentage
        /// box.
        /// </summary>
        private void txtPromoPercent_TextChanged(object sender, TextChangedEventArgs e)
        {

            string originalText = txtPromoPercent.Text;
            int originalCaretIndex = txtPromoPercent.SelectionStart;
            // A decimal part is left as typed; only a whole percentage is regrouped.
            if (originalText.Contains(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)) return;
            string numericText = originalText.Replace(",", "").Replace(".", "");
            //---kiểm tra nếu chuỗi đó có thể chuyển đổi thành số hợp lệ hay không
            if (decimal.TryParse(numericText, out decimal numericValue))
            {
                string formattedText = string.Format("{0:N0}", numericValue);
                if (originalText != formattedText)
                {
                    txtPromoPercent.Text = formattedText;
                    //---Tính toán vị trí con trỏ mới
                    int lengthDifference = formattedText.Length - originalText.Length;
                    int newCaretIndex = originalCaretIndex + lengthDifference;
                    if (newCaretIndex < 0) newCaretIndex = 0;
                    if (newCaretIndex > formattedText.Length) newCaretIndex = formattedText.Length;
                    txtPromoPercent.SelectionStart = newCaretIndex;
                }
            }
        }
        /// <summary>
        /// Builds the stored day list by testing tg1 to tg31 in order, so days come out ascending
        /// with no duplicates: 1, 15 and 31 selected give '1,15,31'. A null IsChecked counts as
        /// unselected, and no selection gives an empty string, which btnOk_Click rejects.
        /// </summary>
        private string GetDayOfMonthString()
        {
            var dayOfMonths = new List<string>();
            if (this.tg1.IsChecked.HasValue && this.tg1.IsChecked.Value)
            {
                dayOfMonths.Add("1");
            }
            if (this.tg2.IsChecked.HasValue && this.tg2.IsChecked.Value)
            {
                dayOfMonths.Add("2");
            }
            if (this.tg3.IsChecked.HasValue && this.tg3.IsChecked.Value)
            {
                dayOfMonths.Add("3");
            }
            if (this.tg4.IsChecked.HasValue && this.tg4.IsChecked.Value)
            {
                dayOfMonths.Add("4");
            }
            if (this.tg5.IsChecked.HasValue && this.tg5.IsChecked.Value)
            {
                dayOfMonths.Add("5");
            }
            if (this.tg6.IsChecked.HasValue && this.tg6.IsChecked.Value)
            {
                dayOfMonths.Add("6");
            }
            if (this.tg7.IsChecked.HasValue && this.tg7.IsChecked.Value)
            {
                dayOfMonths.Add("7");
            }
            if (this.tg8.IsChecked.HasValue && this.tg8.IsChecked.Value)
            {
                dayOfMonths.Add("8");
            }
            if (this.tg9.IsChecked.HasValue && this.tg9.IsChecked.Value)
            {
                dayOfMonths.Add("9");
            }
            if (this.tg10.IsChecked.HasValue && this.tg10.IsChecked.Value)
            {
                dayOfMonths.Add("10");
            }
            if (this.tg11.IsChecked.HasValue && this.tg11.IsChecked.Value)
            {
                dayOfMonths.Add("11");
            }
            if (this.tg12.IsChecked.HasValue && this.tg12.IsChecked.Value)
            {
                dayOfMonths.Add("12");
            }
            if (this.tg13.IsChecked.HasValue && this.tg13.IsChecked.Value)
            {
                dayOfMonths.Add("13");
            }
            if (this.tg14.IsChecked.HasValue && this.tg14.IsChecked.Value)
            {
                dayOfMonths.Add("14");
            }
            if (this.tg15.IsChecked.HasValue && this.tg15.IsChecked.Value)
            {
                dayOfMonths.Add("15");
            }
            if (this.tg16.IsChecked.HasValue && this.tg16.IsChecked.Value)
            {
                dayOfMonths.Add("16");
            }
            if (this.tg17.IsChecked.HasValue && this.tg17.IsChecked.Value)
            {
                dayOfMonths.Add("17");
            }
            if (this.tg18.IsChecked.HasValue && this.tg18.IsChecked.Value)
            {
                dayOfMonths.Add("18");
            }
            if (this.tg19.IsChecked.HasValue && this.tg19.IsChecked.Value)
            {
                dayOfMonths.Add("19");
            }
            if (this.tg20.IsChecked.HasValue && this.tg20.IsChecked.Value)
            {
                dayOfMonths.Add("20");
            }
            if (this.tg21.IsChecked.HasValue && this.tg21.IsChecked.Value)
            {
                dayOfMonths.Add("21");
            }
            if (this.tg22.IsChecked.HasValue && this.tg22.IsChecked.Value)
            {
                dayOfMonths.Add("22");
            }
            if (this.tg23.IsChecked.HasValue && this.tg23.IsChecked.Value)
            {
                dayOfMonths.Add("23");
            }
            if (this.tg24.IsChecked.HasValue && this.tg24.IsChecked.Value)
            {
                dayOfMonths.Add("24");
            }
            if (this.tg25.IsChecked.HasValue && this.tg25.IsChecked.Value)
            {
                dayOfMonths.Add("25");
            }
            if (this.tg26.IsChecked.HasValue && this.tg26.IsChecked.Value)
            {
                dayOfMonths.Add("26");
            }
            if (this.tg27.IsChecked.HasValue && this.tg27.IsChecked.Value)
            {
                dayOfMonths.Add("27");
            }
            if (this.tg28.IsChecked.HasValue && this.tg28.IsChecked.Value)
            {
                dayOfMonths.Add("28");
            }
            if (this.tg29.IsChecked.HasValue && this.tg29.IsChecked.Value)
            {
                dayOfMonths.Add("29");
            }
            if (this.tg30.IsChecked.HasValue && this.tg30.IsChecked.Value)
            {
                dayOfMonths.Add("30");
            }
            if (this.tg31.IsChecked.HasValue && this.tg31.IsChecked.Value)
            {
                dayOfMonths.Add("31");
            }
            return String.Join(",", dayOfMonths);
        }
        /// <summary>
        /// Reverses GetDayOfMonthString by splitting the stored list on ',' and setting IsChecked
        /// to true on the matching tgN control. It only ever sets true, so days not in the list
        /// keep the controls' initial state. Each piece must be an integer, because int.Parse
        /// throws on an empty or non-numeric piece; strings saved by btnOk_Click are never empty
        /// because it rejects an empty day list.
        /// </summary>
        private void LoadDayOfMonthFromString(String dom)
        {
            var doms = dom.Split(',');
            foreach(var d in doms)
            {
                // int.Parse uses the current culture and accepts surrounding whitespace, so a list
                // such as '1, 2' still loads.
                switch (int.Parse(d))
                {
                    case 1:
                        this.tg1.IsChecked = true; break;
                    case 2:
                        this.tg2.IsChecked = true; break;
                    case 3:
                        this.tg3.IsChecked = true; break;
                    case 4:
                        this.tg4.IsChecked = true; break;
                    case 5:
                        this.tg5.IsChecked = true; break;
                    case 6:
                        this.tg6.IsChecked = true; break;
                    case 7:
                        this.tg7.IsChecked = true; break;
                    case 8:
                        this.tg8.IsChecked = true; break;
                    case 9:
                        this.tg9.IsChecked = true; break;
                    case 10:
                        this.tg10.IsChecked = true; break;
                    case 11:
                        this.tg11.IsChecked = true; break;
                    case 12:
                        this.tg12.IsChecked = true; break;
                    case 13:
                        this.tg13.IsChecked = true; break;
                    case 14:
                        this.tg14.IsChecked = true; break;
                    case 15:
                        this.tg15.IsChecked = true; break;
                    case 16:
                        this.tg16.IsChecked = true; break;
                    case 17:
                        this.tg17.IsChecked = true; break;
                    case 18:
                        this.tg18.IsChecked = true; break;
                    case 19:
                        this.tg19.IsChecked = true; break;
                    case 20:
                        this.tg20.IsChecked = true; break;
                    case 21:
                        this.tg21.IsChecked = true; break;
                    case 22:
                        this.tg22.IsChecked = true; break;
                    case 23:
                        this.tg23.IsChecked = true; break;
                    case 24:
                        this.tg24.IsChecked = true; break;
                    case 25:
                        this.tg25.IsChecked = true; break;
                    case 26:
                        this.tg26.IsChecked = true; break;
                    case 27:
                        this.tg27.IsChecked = true; break;
                    case 28:
                        this.tg28.IsChecked = true; break;
                    case 29:
                        this.tg29.IsChecked = true; break;
                    case 30:
                        this.tg30.IsChecked = true; break;
                    case 31:
                        this.tg31.IsChecked = true; break;
                    // Numbers outside 1 to 31 match no case and are ignored.
                    default:
                        break;
                }
            }
        }
    }
}
