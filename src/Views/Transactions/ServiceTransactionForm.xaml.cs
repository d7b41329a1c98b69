/*
 * Shows one service order with its line items and lets the user print its receipt. The constructor
 * fetches the order synchronously. Window_Loaded fills the header fields from it, or reports and
 * closes if it is missing. It then calls LoadDetails, which binds the grid to the rows built by
 * GetDetails. GetDetails pairs each order detail with its product, so current stock appears beside
 * the price and quantity recorded on the order.
 */
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Helpers;
using SelraNor.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows;

namespace SelraNor.Views.Transactions
{
    /// <summary>
    /// Interaction logic for ServiceTransactionForm.xaml
    /// </summary>
    public partial class ServiceTransactionForm : Window
    {
        private DBContext db;
        private Order order;
        private int orderId;
        private List<OrderDetailTempModel> odList;

        public ServiceTransactionForm(int orderId)
        {
            InitializeComponent();

            db = new DBContext();
            this.orderId = orderId;

            // Loaded before the window is shown, so Window_Loaded only has to check for null.
            order = db.Orders.FirstOrDefault(x => x.Id == this.orderId);
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (order != null)
            {
                txtClientPC.Text = order.PcName;
                txtDate.Text = order.CreateAt.ToString("HH:mm dd/MM/yyyy");
                txtUsername.Text = order.Username;
                // Whole number with the culture's group separators; for example, 150000 becomes
                // 150,000 under an en-US culture.
                txtAmount.Text = string.Format("{0:n0}", order.Price);
                txtNote.Text = order.Note;

                await LoadDetails();
            }
            else
            {
                MessageBoxCustom.Show("Yêu cầu không tồn tại, vui lòng thử lại!");
                Close();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            await RequestHelper.PrintReceiptAsync(order);
        }

        private async Task LoadDetails()
        {
            List<OrderDetailTempModel> orderDetails = await GetDetails();

            // Clearing ItemsSource before assigning the new list drops the old rows from the grid
            // first.
            dgServiceList.ItemsSource = null;
            odList = orderDetails;
            dgServiceList.ItemsSource = odList;
        }

        private async Task<List<OrderDetailTempModel>> GetDetails()
        {
            // Replaces the context from the constructor so the query reads fresh rows rather than
            // entities that context already tracks.
            db = new DBContext();
            // Both tables are loaded in full and filtered by order id in memory.
            List<OrderDetail> odList = await db.OrderDetails.ToListAsync();
            List<Product> prodList = await db.Products.ToListAsync();
            // The inner join drops any detail whose ProductId matches no product. Name and Price
            // come from the detail as recorded on the order, while Stock comes from the current
            // product. TotalPrice is price times quantity; for example, 15,000 × 3 gives 45,000.
            return odList.Where(x => x.OrderId == order.Id)
                                            .Join(prodList, od => od.ProductId, p => p.Id, (od, p) => new OrderDetailTempModel
                                            {
                                                Id = od.Id,
                                                Name = od.ProductName,
                                                Quantity = od.Quantity,
                                                Stock = p.GetStock,
                                                Price = od.ProductPrice,
                                                TotalPrice = od.ProductPrice * od.Quantity
                                            })
                                            .ToList();
        }

        /// <summary>
        /// Flat row shape for the grid, private to this form.
        /// </summary>
        private class OrderDetailTempModel
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public int Quantity { get; set; }
            public int Stock { get; set; }
            public decimal Price { get; set; }
            public decimal TotalPrice { get; set; }
        }
    }
}
