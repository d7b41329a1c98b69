/*
 * Dialog that tops up one user's balance with a cash payment. The constructor loads the user
 * through a context that lives as long as the window. The amount box is regrouped with thousands
 * separators while typing or when a preset button adds to it. OK validates the amount, saves a
 * PENDING Topup order with an empty note, and passes the new order's Id to RequestHelper.Topup.
 * The save must come first because the Id only exists afterwards, and a failed request leaves the
 * saved order in place.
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
    public partial class AccountTopupForm
    {
        private readonly int userId;
        /// <summary>
        /// Set once in the constructor; FirstOrDefault yields null for an Id with no matching user.
        /// </summary>
        private User user;
        /// <summary>
        /// Shared by the whole dialog; btnOk_Click adds and saves the order through it.
        /// </summary>
        private readonly DBContext db;

        public AccountTopupForm(int userId)
        {
            InitializeComponent();

            this.userId = userId;
            db = new DBContext();
            user = db.Users.FirstOrDefault(x => x.Id == this.userId);
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Kept disabled while the awaits run so repeated clicks cannot create duplicate
            // orders; finally turns it back on whatever the outcome.
            btnOk.IsEnabled = false;
            try
            {
                if (string.IsNullOrEmpty(txtTopupValue.Text))
                {
                    MessageBoxCustom.Show("Hãy nhập số tiền cần nạp!");
                    btnOk.IsEnabled = true;
                    return;
                }

                // Grouped text like 50,000 parses because decimal.TryParse's default style accepts
                // the culture's group separator.
                if (!decimal.TryParse(txtTopupValue.Text, out var topupValue))
                {
                    MessageBoxCustom.Show("Số tiền không hợp lệ!");
                    btnOk.IsEnabled = true;
                    return;
                }

                // The top-up minimum is 3,000; 2,999 is refused and 3,000 is accepted.
                if (topupValue < 3000)
                {
                    MessageBoxCustom.Show("Số tiền tối thiểu phải từ 3,000đ!");
                    btnOk.IsEnabled = true;
                    return;
                }

                var order = new Order
                {
                    CustomerId = user.Id,
                    Username = user.UserName,
                    CustomerName = user.Name,
                    PcName = "",
                    OrderTypeId = OrderType.Topup,
                    OrderStatus = RequestState.PENDING,
                    OrderPaymentMethodId = PaymentMethod.Cash,
                    Price = topupValue,
                    Note = "",
                    CreateAt = DateTime2.Now,
                    UpdateAt = DateTime2.Now,
                    ApprovedUserId = null,
                    ComboName = null,
                    NeedSync = true
                };

                db.Orders.Add(order);
                // The generated order.Id is only available after this save, and the next two steps
                // use it.
                await db.SaveChangesAsync();
                LogHelper.WriteLine($"Order '{order.Id}' has been created.");
                
                // A false result leaves the already saved order in the database, as the failure
                // message tells the user.
                bool isSuccess = await RequestHelper.Topup(order.Id);
                if (isSuccess)
                {
                    MessageBoxCustom.Show("Nạp tiền thành công!");
                    DialogResult = true;
                    this.Close();
                }
                else
                {
                    MessageBoxCustom.Show("Nạp tiền thất bại. Order đã được tạo nhưng không thể xử lý. Vui lòng liên hệ quản trị viên.");
                }
            }
            catch (Exception ex)
            {
                // Errors from either the save or the request land here; the dialog stays open.
                MessageBoxCustom.Show("Nạp tiền thất bại: " + ex.Message);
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
        /// Last text seen by txtTopupValue_TextChanged, used only inside it.
        /// </summary>
        private string topupAmount;

        /// <summary>
        /// Reformats the box as a grouped whole number. Assigning Text fires this handler again,
        /// and that pass sees matching text and changes nothing. Example with comma grouping: 12000
        /// becomes 12,000, one character longer, so a cursor at 5 moves to 6, after the final
        /// digit.
        /// </summary>
        private void txtTopupValue_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            topupAmount = txtTopupValue.Text;
            int cursorPosition = txtTopupValue.SelectionStart;
            
            // Removing dots along with commas also drops a decimal point, turning 7.5 into 75.
            // Input that still does not parse is not rewritten.
            string cleanText = topupAmount.Replace(",", "").Replace(".", "");
            if (decimal.TryParse(cleanText, out decimal numericValue))
            {
                string formattedText = string.Format("{0:N0}", numericValue);
                
                if (topupAmount != formattedText)
                {
                    txtTopupValue.Text = formattedText;
                    int lengthDifference = formattedText.Length - topupAmount.Length;
                    int newCursorPosition = cursorPosition + lengthDifference;
                    // The cursor is bounded to the range 0 to the new text length.
                    if (newCursorPosition < 0) newCursorPosition = 0;
                    if (newCursorPosition > formattedText.Length) newCursorPosition = formattedText.Length;
                    txtTopupValue.SelectionStart = newCursorPosition;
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
            txtTopupValue.Clear();
        }

        /// <summary>
        /// Adds a preset to whatever the box holds, treating empty or unparsable text as 0: with
        /// 20,000 shown, Add50000 yields 70,000. The cursor then moves to the end.
        /// </summary>
        private void addAmount(decimal amountToAdd)
        {
            string currentText = txtTopupValue.Text;
            string cleanText = currentText.Replace(",", "").Replace(".", "").Trim();
            
            decimal currentValue = 0;
            decimal.TryParse(cleanText, out currentValue);
            
            decimal newValue = currentValue + amountToAdd;
            txtTopupValue.Text = newValue.ToString("N0");
            txtTopupValue.SelectionStart = txtTopupValue.Text.Length;
        }
    }
}
