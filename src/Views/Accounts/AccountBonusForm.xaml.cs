/*
 * Dialog that gives one user a bonus amount. The constructor loads the user row through a context
 * that lasts as long as the window. The amount box is regrouped with thousands separators as the
 * user types or presses a preset button. OK validates the amount, saves a PENDING Bonus order paid
 * from Balance, then passes the new order's Id to RequestHelper.Bonus. The order has to be saved
 * first because its Id is only assigned by SaveChangesAsync, and on a failed request the saved
 * order stays stored.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Enums;
using SelraNor.Helpers;
using SelraNor.Models;
using SelraNor.Views.Accounts;
using Quartz.Util;

namespace SelraNor.Views.Accounts
{
    public partial class AccountBonusForm
    {
        private readonly int userId;
        /// <summary>
        /// Loaded once in the constructor; FirstOrDefault gives null when no user has that Id.
        /// </summary>
        private User user;
        /// <summary>
        /// One context for the window's lifetime; the order added in btnOk_Click is saved through
        /// it.
        /// </summary>
        private readonly DBContext db;

        public AccountBonusForm(int userId)
        {
            InitializeComponent();

            this.userId = userId;
            db = new DBContext();
            user = db.Users.FirstOrDefault(x => x.Id == this.userId);
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Disabled for the whole handler so another click cannot start a second order while
            // the awaits run; the finally block enables it again on every path.
            btnOk.IsEnabled = false;
            try
            {
                if (string.IsNullOrEmpty(txtBonusValue.Text))
                {
                    MessageBoxCustom.Show("Hãy nhập số tiền cần tặng!");
                    btnOk.IsEnabled = true;
                    return;
                }

                // The box holds grouped text such as 10,000, which decimal.TryParse accepts
                // because its default style allows the current culture's group separators.
                if (!decimal.TryParse(txtBonusValue.Text, out var bonusValue))
                {
                    MessageBoxCustom.Show("Số tiền không hợp lệ!");
                    btnOk.IsEnabled = true;
                    return;
                }

                // Amounts below 1,000 are rejected; exactly 1,000 passes.
                if (bonusValue < 1000)
                {
                    MessageBoxCustom.Show("Số tiền tối thiểu phải từ 1,000đ!");
                    btnOk.IsEnabled = true;
                    return;
                }

                // The note records the user name held in StaticData.User and the amount text as
                // typed, separators included.
                var order = new Order
                {
                    CustomerId = user.Id,
                    Username = user.UserName,
                    CustomerName = user.Name,
                    PcName = "",
                    OrderTypeId = OrderType.Bonus,
                    OrderStatus = RequestState.PENDING,
                    OrderPaymentMethodId = PaymentMethod.Balance,
                    Price = bonusValue,
                    Note = $"{StaticData.User.UserName} tặng tiền: {txtBonusValue.Text} đồng",
                    CreateAt = DateTime2.Now,
                    UpdateAt = DateTime2.Now,
                    ApprovedUserId = null,
                    ComboName = null,
                    NeedSync = true
                };

                db.Orders.Add(order);
                // Saving assigns order.Id, which both the log line and RequestHelper.Bonus need.
                await db.SaveChangesAsync();
                LogHelper.WriteLine($"Order '{order.Id}' has been created.");
                
                // On false, the order saved above stays in the database, which is why the message
                // says it was created.
                bool isSuccess = await RequestHelper.Bonus(order.Id);
                if (isSuccess)
                {
                    MessageBoxCustom.Show("Tặng tiền thành công!");
                    DialogResult = true;
                    this.Close();
                }
                else
                {
                    MessageBoxCustom.Show("Tặng tiền thất bại. Order đã được tạo nhưng không thể xử lý. Vui lòng liên hệ quản trị viên.");
                }
            }
            catch (Exception ex)
            {
                // Any exception from the save or the request ends here, and the dialog stays open
                // so the user can retry.
                MessageBoxCustom.Show("Tặng tiền thất bại: " + ex.Message);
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

        /// <summary>
        /// Holds the box text as of the last TextChanged; only that handler uses it.
        /// </summary>
        private string bonusAmount;

        /// <summary>
        /// Rewrites the box as a grouped integer on each change. Setting Text raises TextChanged
        /// again, but that second pass finds the text already formatted and stops. Example with
        /// comma grouping: typing the fourth digit gives 1000, which is formatted as 1,000; the
        /// length grows by 1, so a cursor at 4 moves to 5 and stays after the last digit.
        /// </summary>
        private void txtBonusValue_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            bonusAmount = txtBonusValue.Text;
            int cursorPosition = txtBonusValue.SelectionStart;
            
            // Dots are stripped as well as commas, so 12.5 becomes 125. Text that still fails to
            // parse, such as letters or an empty box, is left unchanged.
            string cleanText = bonusAmount.Replace(",", "").Replace(".", "");
            if (decimal.TryParse(cleanText, out decimal numericValue))
            {
                string formattedText = string.Format("{0:N0}", numericValue);
                
                if (bonusAmount != formattedText)
                {
                    txtBonusValue.Text = formattedText;
                    int lengthDifference = formattedText.Length - bonusAmount.Length;
                    int newCursorPosition = cursorPosition + lengthDifference;
                    // Clamped so the cursor always falls within the new text.
                    if (newCursorPosition < 0) newCursorPosition = 0;
                    if (newCursorPosition > formattedText.Length) newCursorPosition = formattedText.Length;
                    txtBonusValue.SelectionStart = newCursorPosition;
                }
            }
        }


        private void Add10000_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            addAmount(10000);
        }

        private void TopupButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {

        }
        private void Add20000_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            addAmount(20000);
        }

        private void Add50000_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            addAmount(50000);
        }

        private void Add100000_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            addAmount(100000);
        }

        private void Add200000_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            addAmount(200000);
        }

        private void Add500000_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            addAmount(500000);
        }

        private void ClearAmount_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            txtBonusValue.Clear();
        }

        /// <summary>
        /// Adds a preset to the current amount. Empty or unparsable text counts as 0, so on an
        /// empty box Add10000 gives 10,000 and a second press gives 20,000. The cursor is then put
        /// at the end of the rewritten text.
        /// </summary>
        private void addAmount(decimal amountToAdd)
        {
            string currentText = txtBonusValue.Text;
            string cleanText = currentText.Replace(",", "").Replace(".", "").Trim();
            
            decimal currentValue = 0;
            decimal.TryParse(cleanText, out currentValue);
            
            decimal newValue = currentValue + amountToAdd;
            txtBonusValue.Text = newValue.ToString("N0");
            txtBonusValue.SelectionStart = txtBonusValue.Text.Length;
        }
    }
}
