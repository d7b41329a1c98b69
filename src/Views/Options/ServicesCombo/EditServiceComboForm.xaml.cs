/*
 * Dialog that edits one service combo, identified by the Id given to the constructor.
 * Window_Loaded fills the computer-type and category lists, then loads the combo and copies its
 * fields into the inputs; it closes with DialogResult false if the combo is missing or
 * soft-deleted. OK applies the same checks as the add dialog, re-queries the combo in the form's
 * context, overwrites its fields, saves and refreshes combos through UpdateDataHelper. The price
 * box keeps thousands separators while the user types.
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
    /// Interaction logic for EditServiceComboForm.xaml
    /// </summary>
    public partial class EditServiceComboForm : Window
    {
        private int comboId;
        /// <summary>
        /// The context lives as long as the form, so the combo found at load and the one found at
        /// save are the same tracked entity.
        /// </summary>
        private DBContext db = new DBContext();
        public EditServiceComboForm(int comboId)
        {
            InitializeComponent();
            this.comboId = comboId;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            cbPcType.DisplayMemberPath = "Name";
            cbPcType.SelectedValuePath = "Id";
            cbPcType.ItemsSource = db.PersonalComputerTypes.ToList();
            cbProductCategory.DisplayMemberPath = "Name";
            cbProductCategory.SelectedValuePath = "Id";
            cbProductCategory.ItemsSource = db.Categories.Where(x => x.DeletedAt == null).ToList();
            Combo item;
            if ((item = db.Combos.Where(x => x.DeletedAt == null && x.Id == comboId).FirstOrDefault()) != null)
            {
                txtName.Text = item.Name;
                // Because the price is formatted with N0 here, the TextChanged handler sees text
                // already in its format and leaves it; 1500000 shows as "1,500,000" under en-US.
                txtPrice.Text = string.Format("{0:N0}", item.Price);
                txtDescription.Text = item.Description;
                // Times show as hours and minutes, for example 8 h 15 min as "08:15", which is the
                // form the OK handler parses back.
                txtBeginTime.Text = $"{item.BeginTime:hh\\:mm}";
                txtEndTime.Text = $"{item.EndTime:hh\\:mm}";
                cbPcType.SelectedValue = item.PersonalComputerTypeId;
                // A stored -1 matches no category Id, so the list stays with no selection and
                // saving keeps -1.
                cbProductCategory.SelectedValue = item.ProductCategoryId;
                return;
            }
            // Reached only when no non-deleted combo has this Id.
            MessageBoxCustom.Show("Đã xảy ra lỗi, hãy thử lại sau!");
            this.DialogResult = false;
            this.Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtName.Text) || string.IsNullOrEmpty(txtBeginTime.Text) || string.IsNullOrEmpty(txtEndTime.Text) || string.IsNullOrEmpty(txtPrice.Text) || cbPcType.SelectedIndex < 0)
            {
                MessageBoxCustom.Show("Hãy nhập đầy đủ thông tin!");
                return;
            }
            decimal price;
            if (!decimal.TryParse(txtPrice.Text, out price))
            {
                MessageBoxCustom.Show("Số tiền không hợp lệ!");
                return;
            }
            string name = txtName.Text;
            string des = txtDescription.Text;
            // "22:30" parses as 22 h 30 min. Text that is not a time of day is refused:
            // unreadable or past 23:59 (e.g. "25:00"), or read as days (e.g. "8"), which the time
            // column cannot hold.
            if (!TimeSpan.TryParse(txtBeginTime.Text, out TimeSpan beginTime) || !TimeSpan.TryParse(txtEndTime.Text, out TimeSpan endTime)
                || beginTime < TimeSpan.Zero || beginTime.Days > 0 || endTime < TimeSpan.Zero || endTime.Days > 0)
            {
                MessageBoxCustom.Show("Thời gian không hợp lệ!");
                return;
            }
            int pcTypeValue = (int)cbPcType.SelectedValue;
            // An empty category choice is saved as -1.
            int cateValue = cbProductCategory.SelectedIndex < 0 ? -1 : (int)cbProductCategory.SelectedValue;                
            // The combo is queried again at save time, so one soft-deleted after the form opened
            // is refused rather than overwritten.
            var combo = db.Combos.Where(x => x.DeletedAt == null && x.Id == comboId).FirstOrDefault();
            if (combo == null)
            {
                MessageBoxCustom.Show("Không tìm thấy combo, hãy thử lại sau!");
                return;
            }
            combo.Name = name;
            combo.Price = price;
            combo.BeginTime = beginTime;
            combo.EndTime = endTime;
            combo.Description = des;
            combo.PersonalComputerTypeId = pcTypeValue;
            combo.ProductCategoryId = cateValue;
            // CreatedAt is left as it was; only UpdatedAt moves.
            combo.UpdatedAt = DateTime2.Now;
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
        /// Works the same way as in the add dialog: commas and dots are stripped, the digits are
        /// parsed and formatted with N0, and the caret shifts by the change in length, kept within
        /// the text. Deleting the last digit of "1,500" leaves "1,50" with the caret at 4, which
        /// becomes "150" with the caret at 3.
        /// </summary>
        private void txtPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            string currentText = txtPrice.Text;
            int currentCaretIndex = txtPrice.SelectionStart; // Lưu lại vị trí con trỏ hiện tại

            string numericText = currentText.Replace(",", "").Replace(".", "");

            if (decimal.TryParse(numericText, out decimal numericValue))
            {
                string formattedText = string.Format("{0:N0}", numericValue);

                // Stops the reassignment below from re-entering without end, since the second pass
                // finds text that already matches.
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
