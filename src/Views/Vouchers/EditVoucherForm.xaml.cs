/*
 * Edits the amount and description of an existing voucher found by id. The constructor loads the
 * voucher in a short-lived context, sets and locks the type radios, and fills the text boxes. The
 * type therefore cannot change, and btnOk does not write it. On OK, the inputs are checked and
 * parsed, and the voucher is re-read in a new context. It is then updated with the current user as
 * creator and a new UpdatedAt, saved and logged, and the dialog closes with DialogResult true.
 */
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Helpers;
using SelraNor.Models;
using SelraNor.Enums;
using System;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SelraNor.Views.Vouchers
{
    /// <summary>
    /// Interaction logic for EditVoucherForm.xaml
    /// </summary>
    public partial class EditVoucherForm : Window
    {
        /// <summary>
        /// Id of the voucher being edited, reused by btnOk to re-read it.
        /// </summary>
        private int id = 0;
        private int type = 0;
        private decimal amount;
        private string description;

        public EditVoucherForm(int id)
        {
            InitializeComponent();
            this.id = id;

            // Load Voucher by id
            using (DBContext db = new DBContext())
            {
                Voucher voucher = db.Vouchers.FirstOrDefault(x => x.Id == id);

                // A voucher deleted since the list loaded leaves voucher null; the form then says so
                // and closes once it is shown, and the caller reloads its list.
                if (voucher == null)
                {
                    // Deferred to Loaded because setting DialogResult requires the window to be
                    // showing as a dialog.
                    Loaded += (s, e) =>
                    {
                        MessageBoxCustom.Show("Không tìm thấy phiếu cần sửa, hãy thử lại sau!");
                        DialogResult = false;
                        Close();
                    };
                    return;
                }
                type = voucher.VoucherType;
                amount = voucher.Amount;
                description = voucher.Description;

                // Any type other than Payment is shown as a receipt. Setting IsChecked also fires
                // the Checked handlers, which set type again to the same value.
                if (type == VoucherType.Payment)
                {
                    radioPayment.IsChecked = true;
                    radioReceipt.IsChecked = false;
                }
                else
                {
                    radioPayment.IsChecked = false;
                    radioReceipt.IsChecked = true;
                }

                // Locked so an edit cannot turn a receipt into a payment or back.
                radioPayment.IsEnabled = false;
                radioReceipt.IsEnabled = false;

                // Setting Text here fires txtAmount_TextChanged, which applies the same N0
                // formatting.
                txtAmount.Text = string.Format("{0:N0}", amount);
                txtDescription.Text = description;
            }
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtAmount.Text) || string.IsNullOrWhiteSpace(txtDescription.Text))
            {
                MessageBoxCustom.Show("Hãy nhập đầy đủ thông tin!");

                return;
            }

            // Parsing accepts the group separators that the N0 format inserts.
            if (!decimal.TryParse(txtAmount.Text, out amount))
            {
                MessageBoxCustom.Show("Số tiền không hợp lệ!");

                return;
            }

            description = txtDescription.Text;

            using (DBContext db = new DBContext())
            {
                // Re-read in a fresh context so the save tracks and updates just this voucher.
                Voucher voucher = await db.Vouchers.FirstOrDefaultAsync(x => x.Id == id);

                if (voucher == null)
                {
                    // Unlike the missing-voucher case in the constructor, the form stays open
                    // here.
                    MessageBoxCustom.Show("Không tìm thấy phiếu cần sửa, hãy thử lại sau!");
                    return;
                }
                // The creator is replaced with the user who made the edit.
                voucher.Creator = StaticData.User.UserName;
                voucher.Amount = amount;
                voucher.Description = description;
                voucher.UpdatedAt = DateTime2.Now;
                // Marks the edit for SyncVoucherToServer, as add and delete do.
                voucher.NeedSync = true;

                await db.SaveChangesAsync();
                LogHelper.WriteLine($"Voucher #{voucher.Id} has been updated at {DateTime2.Now}");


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
                // Same caret logic as in AddVoucherForm: one inserted or removed separator shifts
                // the caret by one. For example, "10000" becoming "10,000" moves the caret from 5
                // to 6.
                int oldLength = txtAmount.Text.Length;
                int index = txtAmount.SelectionStart;
                txtAmount.Text = string.Format("{0:N0}", parsed);

                int newLength = txtAmount.Text.Length;
                if (newLength > oldLength) index++;
                if (newLength < oldLength) index--;
                txtAmount.SelectionStart = index < 0 ? 0 : index;
            }
        }
    }
}
