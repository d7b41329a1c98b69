/*
 * Displays one order without editing. The constructor queries it by id; on load its date,
 * username, amount and promotion value fill the text boxes, and a missing order brings up a
 * message and closes the window.
 */
using SelraNor.Classes;
using SelraNor.Models;
using SelraNor.Helpers;

using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SelraNor.Views.Transactions
{
    /// <summary>
    /// Interaction logic for WithdrawTransactionForm.xaml
    /// </summary>
    public partial class WithdrawTransactionForm : Window
    {
        private int orderId;
        private Order order;
        private DBContext db;

        public WithdrawTransactionForm(int orderId)
        {
            InitializeComponent();
            this.orderId = orderId;
            this.db = new DBContext();
            // A null result here means no order has this id, and the load handler checks for that
            // case.
            this.order = db.Orders.FirstOrDefault(x => x.Id == orderId);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (order != null)
            {
                // Formatted as time first, then date, e.g. "09:30 15/06/2023".
                txtDate.Text = order.CreateAt.ToString("HH:mm dd/MM/yyyy");
                txtUsername.Text = order.Username;
                // N0 shows the amounts with group separators and no decimals.
                txtAmount.Text = order.Price.ToString("N0");
                txtPromoAmount.Text = order.PromotionValue.ToString("N0");
            }
            else
            {
                MessageBoxCustom.Show("Yêu cầu không tồn tại, vui lòng thử lại!");
                this.Close();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
