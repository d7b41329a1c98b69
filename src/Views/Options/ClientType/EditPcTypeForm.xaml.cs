/*
 * Edits the name and price of one computer type, chosen by id, through a context that lives as
 * long as the form. Window_Loaded fills the boxes from the stored type, or closes with
 * DialogResult false if the type is gone. btnOk validates the input, re-reads the type, saves it,
 * calls UpdateDataHelper.UpdatePcType and closes with true. Enter in the name box moves to the
 * price box, and Enter in the price box triggers OK. The price box regroups its digits as the user
 * types.
 */
using SelraNor.Classes;
using SelraNor.Helpers;
using SelraNor.Models;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelraNor.Views.Options.ClientType
{
    /// <summary>
    /// Interaction logic for EditPcTypeForm.xaml
    /// </summary>
    public partial class EditPcTypeForm : Window
    {
        private int typeId;
        /// <summary>
        /// One context for both reads, so the type that btnOk changes is tracked by it and
        /// SaveChanges writes the edit.
        /// </summary>
        private readonly DBContext db = new DBContext();
        public EditPcTypeForm(int typeId)
        {
            InitializeComponent();
            this.typeId = typeId;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var type = db.PersonalComputerTypes.FirstOrDefault(x => x.Id == typeId);
            if(type == null)
            {
                MessageBoxCustom.Show("Không tìm thấy loại máy cần sửa, hãy thử lại sau!");
                DialogResult = false;
                Close();
                return;
            }
            txtName.Text = type.Name;
            // "G0" writes the price without group separators, and setting Text then runs
            // txtPrice_TextChanged, which adds them.
            txtPrice.Text = type.Price.ToString("G0");
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if(string.IsNullOrEmpty(txtName.Text) || string.IsNullOrEmpty(txtPrice.Text))
            {
                MessageBoxCustom.Show("Hãy nhập đầy đủ thông tin!");
                return;
            }
            // Plain decimal.TryParse accepts the group separators inserted by the TextChanged
            // handler, so with comma grouping "1,500" parses as 1500.
            if(!decimal.TryParse(txtPrice.Text, out decimal price))
            {
                MessageBoxCustom.Show("Sai định dạng giá tiền!");
                return;
            }
            // Loaded again rather than kept from Window_Loaded, so a type deleted meanwhile is
            // reported as in Window_Loaded instead of edited.
            var type = db.PersonalComputerTypes.FirstOrDefault(x => x.Id == typeId);
            if (type == null)
            {
                MessageBoxCustom.Show("Không tìm thấy loại máy cần sửa, hãy thử lại sau!");
                DialogResult = false;
                Close();
                return;
            }
            type.Name = txtName.Text;
            type.Price = price;
            db.SaveChanges();
            // Reached only after SaveChanges returns without throwing.
            UpdateDataHelper.UpdatePcType();
            MessageBoxCustom.Show("Đã áp dụng thay đổi!");
            DialogResult = true;
            Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void txtName_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                txtPrice.Focus();
                e.Handled = true;
            }
        }

        private void txtPrice_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                // Raising the click event sends Enter through the same validation and save path as
                // the OK button.
                btnOk.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                e.Handled = true;
            }
        }

        private void txtPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text that does not parse is left unchanged.
            if (decimal.TryParse(txtPrice.Text, out decimal value))
            {
                int previousTextLength = txtPrice.Text.Length;
                int caretPosition = txtPrice.SelectionStart;
                // Regroups the digits, for example "1000" becomes "1,000" with comma grouping.
                txtPrice.Text = string.Format("{0:N0}", value);
                int currentTextLength = txtPrice.Text.Length;
                // Moves the caret by one when the length changes, so with the caret at 4 in "1000"
                // it lands at 5 in "1,000", still after the last digit.
                if (currentTextLength > previousTextLength) caretPosition++;
                if (currentTextLength < previousTextLength) caretPosition--;
                // Clamped so a caret at 0 never goes negative.
                txtPrice.SelectionStart = caretPosition < 0 ? 0 : caretPosition;
            }
        }
    }
}
