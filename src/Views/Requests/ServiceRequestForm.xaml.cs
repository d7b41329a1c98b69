/*
 * Shows a product order by id and lets staff confirm it. On confirmation it checks stock and the
 * customer's balances, then marks the order finished through RequestHelper. The constructor loads
 * the order once. Window_Loaded fills the header, picks the payment layout and loads the line
 * items, joined with product stock, into odList, which btnClose_Click later checks. A missing
 * order closes the window at load. The close button both confirms and closes, so closing without
 * the checkbox ticked only dismisses the window.
 */
using SelraNor.Classes;
using SelraNor.Helpers;
using SelraNor.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SelraNor.Views.Requests
{
    /// <summary>
    /// Interaction logic for ServiceRequestForm.xaml
    /// </summary>
    public partial class ServiceRequestForm : Window
    {
        /// <summary>
        /// This context is used for the user lookup on close. GetDetails replaces it with a new
        /// one, so later queries go through the newer context.
        /// </summary>
        DBContext db;

        Order order;
        int orderId;

        /// <summary>
        /// Row model for the detail grid. Stock is the product's current stock used by the confirm
        /// check, and TotalPrice is the unit price times the quantity.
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
        List<OrderDetailTempModel> odList;

        public ServiceRequestForm(int orderId)
        {
            InitializeComponent();

            db = new DBContext();

            this.orderId = orderId;
            order = db.Orders.FirstOrDefault(x => x.Id == this.orderId);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if(order != null)
            {
                txtClientPC.Text = order.PcName;
                txtDate.Text = order.CreateAt.ToString("HH:mm dd/MM/yyyy");
                txtUsername.Text = order.Username;
                txtAmount.Text = string.Format("{0:n0}", order.Price);
                txtNote.Text = order.Note;

                // The checkbox starts ticked for an already finished order. Confirming a finished
                // order skips every stock and balance check.
                chkConfirm.IsChecked = order.OrderStatus == Enums.RequestState.FINISH;

                if (order.OrderPaymentMethodId == Enums.PaymentMethod.Balance)
                {
                    txtMethod.Text = "Tài khoản hội viên";
                    QrControl.Visibility = Visibility.Collapsed;
                    // Balance and cash payments hide the QR panel and use a 900-wide window.
                    // Transfer uses 1200 to fit the code.
                    Width = 900;
                }
                else if (order.OrderPaymentMethodId == Enums.PaymentMethod.Cash)
                {
                    txtMethod.Text = "Tiền mặt";
                    QrControl.Visibility = Visibility.Collapsed;
                    Width = 900;
                }
                else
                {
                    txtMethod.Text = "Chuyển khoản";
                    QrControl.Visibility = Visibility.Visible;

                    Width = 1200;

                    AppConfig appConfig = ConfigHelper.Load();
                    // The amount is cast to int, which drops any fractional part. The note joins
                    // appConfig.info.CyberName, the username and "HD" followed by the order id.
                    MyQrCodeView.UpdateInfo((int)order.Price, $"{appConfig.info.CyberName} {order.Username} HD{order.Id}");
                }

                LoadDetails();
            }
            else
            {
                MessageBoxCustom.Show("Yêu cầu không tồn tại, vui lòng thử lại!");
                Close();
            }
        }

        private async void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // The customer is looked up before the checkbox is read. A missing account therefore
            // closes the window even when nothing is being confirmed.
            User user = await db.Users.FirstOrDefaultAsync(x => x.Id == order.CustomerId);
            if(user == null)
            {
                MessageBoxCustom.Show("Không tìm thấy tài khoản mua hàng!", Enums.MessageType.Error);
                Close();
                return;
            }

            bool confirm = chkConfirm.IsChecked.HasValue ? chkConfirm.IsChecked.Value : false;
            if (confirm)
            {
                // Stock and balance checks apply only to pending orders. Any other state goes
                // straight to BuyRequest.
                if(order.OrderStatus == Enums.RequestState.PENDING)
                {
                    // A line fails if its stock is zero or less, or smaller than its quantity.
                    // Stock 3 with quantity 5 fails, while stock 5 with quantity 5 passes.
                    List<OrderDetailTempModel> outOfStockList = odList.Where(x => x.Stock <= 0 || (x.Stock - x.Quantity < 0)).ToList();
                    if(outOfStockList.Count > 0)
                    {
                        string msg = "Những sản phẩm sau đã hết hàng hoặc không đủ hàng:\n";
                        foreach(OrderDetailTempModel prod in outOfStockList)
                            msg += $"\n{prod.Name} - Cần mua: {prod.Quantity} - Tồn: {prod.Stock}";

                        MessageBoxCustom.Show(msg);
                        return;
                    }

                    // Check balance
                    if (order.OrderPaymentMethodId == Enums.PaymentMethod.Balance)
                    {
                        // Balance payments must be covered by AccountBalance alone, so the
                        // promotion balance does not count here.
                        if(user.AccountBalance - order.Price < 0)
                        {
                            MessageBoxCustom.Show("Tài khoản không đủ tiền!");
                            return;
                        }
                    }

                    // Applies to every payment method. The account and promotion balances
                    // together, minus the price, must be at least 9000. For example, 20000 + 0 -
                    // 12000 = 8000 is refused.
                    if (user.AccountBalance + user.PromotionBalance - order.Price < 9000)
                    {
                        MessageBoxCustom.Show("Tổng tiền còn lại sau khi mua không đủ 10,000đ");
                        return;
                    }
                }

                // On success the account is refreshed through UpdateDataHelper. On failure an
                // error is shown. The window closes in both cases.
                if (!await RequestHelper.BuyRequest(orderId, Enums.RequestState.FINISH))
                {
                    MessageBoxCustom.Show("Đã có lỗi xảy ra, vui lòng thử lại sau!");
                }
                else
                {
                    UpdateDataHelper.UpdateAccount(user.Id);
                }
            }

            Close();
        }

        private async void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            await RequestHelper.PrintReceiptAsync(order);
        }

        private void LoadDetails()
        {
            List<OrderDetailTempModel> list = GetDetails();
            // Clearing ItemsSource first makes the grid drop its old rows before the new list is
            // attached.
            dgServiceList.ItemsSource = null;

            odList = list;

            dgServiceList.ItemsSource = odList;
        }

        private List<OrderDetailTempModel> GetDetails()
        {
            // A fresh context is created so the query reads the current rows.
            db = new DBContext();

            // Loads all order details and all products into memory and filters and joins there.
            // The inner join drops any detail whose ProductId has no matching product.
            List<OrderDetail> odList = db.OrderDetails.ToList();
            List<Product> pList = db.Products.ToList();

            return odList.Where(x => x.OrderId == order.Id)
                          .Join(pList, od => od.ProductId, p => p.Id, (od, p) => new OrderDetailTempModel
                          {
                              Id = od.Id,
                              Name = od.ProductName,
                              Quantity = od.Quantity,
                              Stock = p.GetStock,
                              Price = od.ProductPrice,
                              TotalPrice = od.ProductPrice * od.Quantity
                          }).ToList();
        }
    }
}
