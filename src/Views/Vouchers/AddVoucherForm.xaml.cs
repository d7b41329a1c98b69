/*
 * Collects an amount and a description for a new receipt or payment voucher and saves it. The
 * radio handlers set the voucher type. The amount box reformats its text with group separators as
 * the user types and keeps the caret near where it was. On OK, the inputs are checked and parsed,
 * and the voucher is inserted with NeedSync set and the current user as creator. The creation is
 * then logged, and the dialog closes with DialogResult true.
 */
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Helpers;
using SelraNor.Models;
using SelraNor.Enums;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SelraNor.Views.Vouchers
{
    /// <summary>
    /// Interaction logic for AddVoucherForm.xaml
    /// </summary>
    public partial class AddVoucherForm : Window
    {
        /// <summary>
        /// Stays a receipt until a radio handler changes it.
        /// </summary>
        private int type = VoucherType.Receipt;
        private decimal amount;
        private string description;

        public AddVoucherForm()
        {
            InitializeComponent();
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtAmount.Text) || string.IsNullOrWhiteSpace(txtDescription.Text))
            {
                MessageBoxCustom.Show("Hãy nhập đầy đủ thông tin!");

                return;
            }

            // The default number style accepts group separators, so text formatted by
            // txtAmount_TextChanged parses back.
            if (!decimal.TryParse(txtAmount.Text, out amount))
            {
                MessageBoxCustom.Show("Số tiền không hợp lệ!");

                return;
            }

            description = txtDescription.Text;

            Voucher voucher = new Voucher()
            {
                CreatedAt = DateTime2.Now,
                UpdatedAt = DateTime2.Now,
                Creator = StaticData.User.UserName,
                VoucherType = type,
                Amount = amount,
                Description = description,
                NeedSync = true
            };

            using (DBContext db = new DBContext())
            {
                db.Vouchers.Add(voucher);
                await db.SaveChangesAsync();

                // The Id is read after SaveChangesAsync, once the insert has filled it in.
                LogHelper.WriteLine($"Voucher #{voucher.Id} has been created at {DateTime2.Now}");

                DialogResult = true;
                Close();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void radioReceipt_Checked(object sender, RoutedEventArgs e)
        {
            type = VoucherType.Receipt;
        }

        private void radioPayment_Checked(object sender, RoutedEventArgs e)
        {
            type = VoucherType.Payment;
        }

        private void txtAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (decimal.TryParse(txtAmount.Text, out decimal parsed))
            {
                int oldLength = txtAmount.Text.Length;
                int index = txtAmount.SelectionStart;
                // N0 rounds away any fractional part and inserts group separators. Caret example:
                // typing the fourth digit of 1000 turns "1000" into "1,000". The length goes from
                // 4 to 5, so the caret moves from 4 to 5 and stays after the last digit.
                txtAmount.Text = string.Format("{0:N0}", parsed);

                int newLength = txtAmount.Text.Length;
                if (newLength > oldLength) index++;
                if (newLength < oldLength) index--;
                // Clamped because removing a separator near the start can push the index below
                // zero.
                txtAmount.SelectionStart = index < 0 ? 0 : index;
            }
        }
    }
}
