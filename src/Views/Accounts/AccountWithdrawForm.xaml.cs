/*
 * Dialog that records a withdrawal from one user's account balance. The constructor loads the user
 * through its own DBContext and caps the amount at that user's balance, and the amount box
 * re-formats itself with group separators as the user types. On OK the amount is checked against
 * the cap, a pending withdraw order is saved with NeedSync set, and RequestHelper.WithdrawRequest
 * is called with the new order's id before the dialog closes with DialogResult true.
 */
using SelraNor.Classes;
using SelraNor.Enums;
using SelraNor.Helpers;
using SelraNor.Models;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SelraNor.Views.Accounts
{
    /// <summary>
    /// Interaction logic for AccountWithdrawForm.xaml
    /// </summary>
    public partial class AccountWithdrawForm : Window
    {
        private readonly DBContext db;
        private User user;
        /// <summary>
        /// Upper limit for the amount, set once in the constructor from the loaded balance; zero
        /// when no user was found.
        /// </summary>
        private decimal maxValue = 0; 

        public AccountWithdrawForm(int userId)
        {
            InitializeComponent();

            db = new DBContext();
            user = db.Users.FirstOrDefault(x => x.Id == userId);
            // Taken before the balance is shown, so the figure on screen and the limit checked in
            // btnOk_Click come from the same load.
            maxValue = GetWithdrawValue();
            txtAvailableBalance.Text = string.Format("{0:N0}", maxValue);
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            decimal price;
            if (string.IsNullOrEmpty(txtWithdrawValue.Text))
            {
                MessageBoxCustom.Show("Hãy nhập số tiền cần rút!");
                return;
            }
            else
            {
                // The text box holds group separators such as "1,500,000", so parsing depends on
                // the current culture accepting them. Zero or less is no withdrawal.
                if (!decimal.TryParse(txtWithdrawValue.Text, out price) || price <= 0)
                {
                    MessageBoxCustom.Show("Số tiền không hợp lệ!");
                    return;
                }
                else if(price > maxValue || price > user.AccountBalance)
                {
                    MessageBoxCustom.Show("Vượt quá số tiền có thể rút!");
                    return;
                }
            }

            // The order is created as pending and paid from the balance; this method does not
            // change user.AccountBalance itself.
            var order = new Order()
            {
                CustomerId = user.Id,
                Username = user.UserName,
                CustomerName = user.Name,
                PcName = "",
                OrderTypeId = OrderType.Withdraw,
                OrderStatus = RequestState.PENDING,
                OrderPaymentMethodId = PaymentMethod.Balance,
                Price = price,
                Note = "",
                CreateAt = DateTime2.Now,
                UpdateAt = DateTime2.Now,
                ApprovedUserId = null,
                ComboName = null,
                NeedSync = true
            };

            // Disabled while the save and request run so a second click cannot add a second order;
            // finally re-enables it whether or not they fail.
            btnOk.IsEnabled = false;
            try
            {
                db.Orders.Add(order);
                await db.SaveChangesAsync();

                // order.Id is only known after SaveChangesAsync, which is why the log line and the
                // withdraw request follow the save.
                LogHelper.WriteLine($"Order '{order.Id}' has been created.");
                await RequestHelper.WithdrawRequest(order.Id);

                MessageBoxCustom.Show("Rút tiền thành công!");

                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                // If the request fails after the save, the saved order stays in the database and
                // the dialog stays open.
                MessageBoxCustom.Show("Rút tiền thất bại: " + ex.Message);
            }
            finally
            {
                btnOk.IsEnabled = true;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void txtWithdrawValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            string enteredText = txtWithdrawValue.Text;
            int cursorPos = txtWithdrawValue.SelectionStart;

            // Strips both comma and dot so that separators the user typed, or that the last
            // re-format inserted, are ignored before parsing.
            string removeCommaText = enteredText.Replace(",", "").Replace(".", "");

            if (decimal.TryParse(removeCommaText, out decimal value))
            {
                string formattedText = string.Format("{0:N0}", value);

                // Setting Text raises TextChanged again; that second pass finds the text already
                // formatted and stops here.
                if (enteredText != formattedText)
                {
                    txtWithdrawValue.Text = formattedText;

                    // Keeps the caret at the same place relative to the digits: typing 0 at the
                    // end of "150,000" gives "150,0000" (length 8, caret 8), re-formatted to
                    // "1,500,000" (length 9), so the caret moves by 1 to 9.
                    int addLength = formattedText.Length - enteredText.Length;
                    int newCursorPos = cursorPos + addLength;
                    if (newCursorPos < 0) newCursorPos = 0;
                    if (newCursorPos > formattedText.Length) newCursorPos = formattedText.Length;
                    txtWithdrawValue.SelectionStart = newCursorPos;
                }
            }
        }

        /// <summary>
        /// Returns zero when the id matched no row, which makes every positive amount exceed the
        /// limit.
        /// </summary>
        private decimal GetWithdrawValue()
        {
            if (user != null)
            {
                return user.AccountBalance;
            }
            return 0;
        }
    }
}
