/*
 * Shows a read-only summary of one combo order and lets the user print its receipt. The
 * constructor only stores the order id. Window_Loaded then fetches the order, fills in the client
 * PC, username and creation time, and looks up the bundled product by the order's ComboProductId.
 * If the order is missing, the window reports it and closes.
 */
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Helpers;
using SelraNor.Models;
using System;
using System.Data.Entity;
using System.IO.Ports;
using System.Linq;
using System.Printing;
using System.Windows;

namespace SelraNor.Views.Transactions
{
    /// <summary>
    /// Interaction logic for ComboTransactionForm.xaml
    /// </summary>
    public partial class ComboTransactionForm : Window
    {
        /// <summary>
        /// One context serves both lookups in Window_Loaded for the life of the window.
        /// </summary>
        private DBContext db = new DBContext();
        private int orderId;
        private Order order;
        private Product product;

        public ComboTransactionForm(int orderId)
        {
            InitializeComponent();

            this.orderId = orderId;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            order = await db.Orders.FirstOrDefaultAsync(x => x.Id == orderId);
            if (order == null)
            {
                MessageBoxCustom.Show("Không tìm thấy đơn hàng, hãy thử lại!");
                Close();
                return;
            }

            txtClientPC.Text = order.PcName;
            txtUsername.Text = order.Username;
            // 24-hour time followed by day/month/year.
            txtDate.Text = order.CreateAt.ToString("HH:mm dd/MM/yyyy");

            // A ComboProductId of -1 marks an order with no bundled product, so no lookup is made.
            // An id that matches no product gets the same text.
            if (order.ComboProductId == -1)
                txtBundledProduct.Text = "Không có sản phẩm";
            else
            {
                product = await db.Products.FirstOrDefaultAsync(x => x.Id == order.ComboProductId);
                if (product != null)
                    txtBundledProduct.Text = product.Name;
                else
                    txtBundledProduct.Text = "Không có sản phẩm";
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Prints from the order fetched in Window_Loaded.
            await RequestHelper.PrintReceiptAsync(order);
        }
    }
}
