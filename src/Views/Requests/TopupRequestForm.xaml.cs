/*
 * Shows a top-up request by order id. When the confirm box is ticked on close, it credits the
 * request through RequestHelper.Topup. The constructor loads the order, and Window_Loaded displays
 * it or closes the window if it does not exist. The customer is looked up only when confirming.
 */
using SelraNor.Classes;
using SelraNor.Helpers;
using SelraNor.Models;
using System;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SelraNor.Views.Requests
{
    /// <summary>
    /// Interaction logic for TopupRequestForm.xaml
    /// </summary>
    public partial class TopupRequestForm : Window
    {
        int orderId;
        Order order;
        DBContext db;

        public TopupRequestForm(int orderId)
        {
            InitializeComponent();

            this.orderId = orderId;

            db = new DBContext();
            order = db.Orders.FirstOrDefault(x => x.Id == this.orderId);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if(order != null)
            {
                txtClientPC.Text = order.PcName;
                txtDate.Text = order.CreateAt.ToString("HH:mm dd/MM/yyyy");
                txtUsername.Text = order.Username;
                txtAmount.Text = order.Price.ToString("n0");
            }
            else
            {
                MessageBoxCustom.Show("Yêu cầu không tồn tại, vui lòng thử lại!");
                Close();
            }
        }

        private async void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // An unchecked or indeterminate box counts as not confirmed, and the window then just
            // closes.
            bool isConfirmed = chkTopupConfirm.IsChecked.HasValue ? chkTopupConfirm.IsChecked.Value : false;
            if (isConfirmed)
            {
                // The customer must exist before the top-up is attempted. A missing account closes
                // the window without calling Topup.
                User user = await db.Users.FirstOrDefaultAsync(x => x.Id == order.CustomerId);
                if(user == null)
                {
                    MessageBoxCustom.Show("Không tìm thấy tài khoản cần nạp!", Enums.MessageType.Error);
                    Close();
                    return;
                }

                // A false result only shows an error. The window closes either way, so a retry
                // means reopening the form.
                if (!await RequestHelper.Topup(orderId))
                    MessageBoxCustom.Show("Đã có lỗi xảy ra, vui lòng thử lại sau!");
            }

            Close();
        }
    }
}
