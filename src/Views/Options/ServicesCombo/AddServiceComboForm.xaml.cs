/*
 * Dialog that creates a service combo with a price, a daily begin and end time, a computer type
 * and an optional product category. Window_Loaded fills both combo boxes from the database context
 * held by the form, and the price box is reformatted with thousands separators as the user types.
 * OK validates the inputs, inserts the Combo, saves, asks UpdateDataHelper to refresh combos and
 * closes with DialogResult true.
 */
using SelraNor.Classes;
using SelraNor.Helpers;
using SelraNor.Models;
using SelraNor.Views;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


namespace SelraNor.Views.Options.ServicesCombo
{
    /// <summary>
    /// Interaction logic for AddServiceComboForm.xaml
    /// </summary>
    public partial class AddServiceComboForm : Window
    {
        private DBContext db = new DBContext();
        public AddServiceComboForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both lists show Name and use Id as SelectedValue, which is why the OK handler can cast
        /// SelectedValue to int; only categories without DeletedAt are offered.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            cbPcType.DisplayMemberPath = "Name";
            cbPcType.SelectedValuePath = "Id";
            cbPcType.ItemsSource = db.PersonalComputerTypes.ToList();
            cbProductCategory.DisplayMemberPath = "Name";
            cbProductCategory.SelectedValuePath = "Id";
            cbProductCategory.ItemsSource = db.Categories.Where(x => x.DeletedAt == null).ToList();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Name, both times, price and computer type are required, while the category is
            // optional.
            if (string.IsNullOrEmpty(txtName.Text) || string.IsNullOrEmpty(txtBeginTime.Text) || string.IsNullOrEmpty(txtEndTime.Text) || string.IsNullOrEmpty(txtPrice.Text) || cbPcType.SelectedIndex < 0)
            {
                MessageBoxCustom.Show("Hãy nhập đầy đủ thông tin!");
                return;
            }
            decimal price;
            // The text holds group separators from txtPrice_TextChanged. decimal.TryParse with its
            // default number style accepts them, so "1,500,000" reads as 1500000 under a culture
            // that groups with commas.
            if (!decimal.TryParse(txtPrice.Text, out price))
            {
                MessageBoxCustom.Show("Số tiền không hợp lệ!");
                return;
            }
            string name = txtName.Text;
            string des = txtDescription.Text;
            // "08:15" parses as 8 h 15 min. Text that is not a time of day is refused:
            // unreadable or past 23:59 (e.g. "25:00"), or read as days (e.g. "8"), which the time
            // column cannot hold.
            if (!TimeSpan.TryParse(txtBeginTime.Text, out TimeSpan beginTimespan) || !TimeSpan.TryParse(txtEndTime.Text, out TimeSpan endTimespan)
                || beginTimespan < TimeSpan.Zero || beginTimespan.Days > 0 || endTimespan < TimeSpan.Zero || endTimespan.Days > 0)
            {
                MessageBoxCustom.Show("Thời gian không hợp lệ!");
                return;
            }
            int pcTypeValue = (int)cbPcType.SelectedValue;
            // When no category is chosen, -1 is stored.
            int cateValue = cbProductCategory.SelectedIndex < 0 ? -1 : (int)cbProductCategory.SelectedValue;

            Combo combo = new Combo()
            {
                Name = name,
                Price = price,
                BeginTime = beginTimespan,
                EndTime = endTimespan,
                Description = des,
                PersonalComputerTypeId = pcTypeValue,
                ProductCategoryId = cateValue,
                CreatedAt = DateTime2.Now,
                UpdatedAt = DateTime2.Now
            };
            db.Combos.Add(combo);
            db.SaveChanges();
            UpdateDataHelper.UpdateCombos();
            DialogResult = true;
            Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Keeps the price shown with thousands separators. Commas and dots are stripped, and the
        /// digits are parsed and reformatted with N0 in the current culture. Typing "15000" with
        /// the caret at 5 gives "15,000" under en-US, a length difference of +1, so the caret moves
        /// to 6.
        /// </summary>
        private void txtPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            string currentText = txtPrice.Text;
            int currentCaretIndex = txtPrice.SelectionStart; // Lưu lại vị trí con trỏ hiện tại

            string numericText = currentText.Replace(",", "").Replace(".", "");

            if (decimal.TryParse(numericText, out decimal numericValue))
            {
                string formattedText = string.Format("{0:N0}", numericValue);

                // Setting Text raises this handler again, but on that pass the text already
                // matches the format, so this comparison stops the loop. Text that does not parse,
                // such as an empty box, is left alone.
                if (currentText != formattedText)
                {
                    txtPrice.Text = formattedText;

                    // Tính toán vị trí mới để giữ con trỏ đúng
                    int lengthDifference = formattedText.Length - currentText.Length;
                    int newCaretIndex = currentCaretIndex + lengthDifference;

                    // Đảm bảo vị trí con trỏ không vượt quá giới hạn chuỗi
                    if (newCaretIndex < 0) newCaretIndex = 0;
                    if (newCaretIndex > formattedText.Length) newCaretIndex = formattedText.Length;

                    txtPrice.SelectionStart = newCaretIndex;
                }
            }
        }
    }
}
