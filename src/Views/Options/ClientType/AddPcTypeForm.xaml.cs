/*
 * A dialog window that adds a new computer type with a name and a price. Clicking OK checks that
 * both fields are filled, that the price parses, and that the name is not already used. It then
 * saves the record, calls UpdateDataHelper.UpdatePcType, and closes with DialogResult true. Enter
 * moves from the name box to the price box, then submits. The price is regrouped with thousands
 * separators as the user types.
 */
namespace SelraNor.Views.Options.ClientType
{
    using SelraNor.Classes;
    using SelraNor.Helpers;
    using SelraNor.Models;
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;


    public partial class AddPcTypeForm : Window
    {
        /// <summary>
        /// One context lives for the whole window, and both the duplicate check and the insert go
        /// through it.
        /// </summary>
        private readonly DBContext db = new DBContext();
        public AddPcTypeForm()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtName.Text) || string.IsNullOrEmpty(txtPrice.Text))
            {
                MessageBoxCustom.Show("Hãy nhập đầy đủ thông tin!");
                return;
            }

            // The box already holds grouped text such as "1,500,000", which decimal.TryParse
            // accepts because its default number style allows thousands separators.
            if (!decimal.TryParse(txtPrice.Text, out decimal price))
            {
                MessageBoxCustom.Show("Sai định dạng giá tiền!");
                return;
            }

            bool isExist = db.PersonalComputerTypes.Where(x => x.Name == txtName.Text).Count() > 0;
            if (isExist)
            {
                MessageBoxCustom.Show("Tên loại máy đã tồn tại!");
                return;
            }

            var pcType = new PersonalComputerType()
            {
                Name = txtName.Text,
                Price = price
            };
            db.PersonalComputerTypes.Add(pcType);
            db.SaveChanges();
            UpdateDataHelper.UpdatePcType();
            MessageBoxCustom.Show("Thêm thành công!");
            this.DialogResult = true;
            this.Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void txtName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                txtPrice.Focus();
                e.Handled = true;
            }
        }

        private void txtPrice_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Raising the Click event runs btnOk_Click, so Enter goes through the same checks
                // as the button.
                btnOk.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                e.Handled = true;
            }
        }

        private void txtPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (decimal.TryParse(txtPrice.Text, out decimal n))
            {
                int oldLength = txtPrice.Text.Length;
                int oldCursor = txtPrice.SelectionStart;
                // Setting Text here raises TextChanged again, this time on the formatted value.
                txtPrice.Text = string.Format("{0:N0}", n);
                int newLength = txtPrice.Text.Length;
                // Example: typing a fourth "9" into "999" with the cursor at 4 gives "9,999",
                // which is longer, so the cursor moves to 5 and stays after the typed digit.
                if (newLength > oldLength) oldCursor++;
                if (newLength < oldLength) oldCursor--;
                if (oldCursor < 0) oldCursor = 0;
                txtPrice.SelectionStart = oldCursor;
            }
        }
    }
}
