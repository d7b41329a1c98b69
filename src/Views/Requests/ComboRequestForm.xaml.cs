/*
 * Shows one pending combo purchase request and, when the operator ticks the confirmation box and
 * presses close, decides whether to fulfil or cancel it. Window_Loaded reads the order once into
 * the order and product fields, which are used for display, for the later stock check and for
 * printing. The close handler re-reads the order and then runs a chain of checks: customer
 * account, combo, an active combo on the same computer type, the combo's purchase hours and the
 * bundled product's stock. Most failures cancel the request through RequestHelper; passing every
 * check hands the purchase to RequestHelper.BuyCombo.
 */
using SelraNor.Classes;
using SelraNor.Enums;
using SelraNor.Helpers;
using SelraNor.Models;
using System;
using System.Data.Entity;
using System.Linq;
using System.Windows;

namespace SelraNor.Views.Requests
{
    public partial class ComboRequestForm : Window
    {
        /// <summary>
        /// One context serves the whole window, so entities read at load and at close come through
        /// the same context.
        /// </summary>
        private DBContext db = new DBContext();
        private int orderId;
        private Order order;
        /// <summary>
        /// Holds the bundled product found at load. It stays null when the order has none, which
        /// makes the close handler skip the stock check.
        /// </summary>
        private Product product;

        public ComboRequestForm(int orderId)
        {
            InitializeComponent();
            this.orderId = orderId;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            order = db.Orders.FirstOrDefault(x => x.Id == orderId);
            if (order == null)
            {
                MessageBoxCustom.Show("Không tìm thấy đơn hàng, hãy thử lại!");
                Close();
                return;
            }
            txtClientPC.Text = order.PcName;
            txtUsername.Text = order.Username;
            txtDate.Text = order.CreateAt.ToString("HH:mm dd/MM/yyyy");
            // A ComboProductId of -1 marks an order without a bundled product. An id that matches
            // no product shows the same text.
            if (order.ComboProductId == -1)
                txtBundledProduct.Text = "Không có sản phẩm";
            else
            {
                product = db.Products.FirstOrDefault(x => x.Id == order.ComboProductId);
                if (product != null)
                    txtBundledProduct.Text = product.Name;
                else
                    txtBundledProduct.Text = "Không có sản phẩm";
            }
        }

        private async void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Without the tick, the button just closes the window and leaves the request
            // untouched.
            if (chkConfirm.IsChecked == true)
            {
                var order = await db.Orders.FirstOrDefaultAsync(x => x.Id == orderId);
                // The order may have been removed since the form opened.
                if (order == null)
                {
                    MessageBoxCustom.Show("Không tìm thấy đơn hàng, hãy thử lại!");
                    Close();
                    return;
                }
                var user = await db.Users.FirstOrDefaultAsync(x => x.Id == order.CustomerId);
                if (user == null)
                    MessageBoxCustom.Show("Không tìm thấy tài khoản cần mua combo!", MessageType.Error);
                else
                {
                    var combo = await db.Combos.FirstOrDefaultAsync(x => x.Id == order.ComboId);
                    if (combo == null)
                    {
                        MessageBoxCustom.Show("Không tìm thấy combo, yêu cầu sẽ bị huỷ bỏ!", MessageType.Error);
                        await RequestHelper.CancelRequest(orderId, "Không tìm thấy combo");
                    }
                    else
                    {
                        var existCombos = await db.ComboLogins.Where(x => x.UserId == user.Id).ToListAsync();
                        // Keeps only logins still running now whose combo shares the requested
                        // combo's computer type. A different combo on the same machine type
                        // therefore also blocks the purchase, and each kept login costs one
                        // synchronous query.
                        existCombos = existCombos.Where(x =>
                        {
                            if (x.EndTime >= DateTime2.Now)
                            {
                                var t = db.Combos.FirstOrDefault(cb => cb.Id == x.ComboId);
                                return t?.PersonalComputerTypeId == combo.PersonalComputerTypeId;
                            }
                            else return false;
                        }).ToList();
                        if (existCombos.Count() > 0)
                        {
                            MessageBoxCustom.Show("Tài khoản hiện đã mua combo này, yêu cầu sẽ bị huỷ bỏ!", MessageType.Error);
                            await RequestHelper.CancelRequest(orderId, "Tài khoản hiện đã mua combo.");
                        }
                        else if (combo.BeginTime <= combo.EndTime && (DateTime2.Now.TimeOfDay < combo.BeginTime || DateTime2.Now.TimeOfDay >= combo.EndTime) ||
                           combo.BeginTime > combo.EndTime && DateTime2.Now.TimeOfDay > combo.EndTime && DateTime2.Now.TimeOfDay < combo.BeginTime)
                        {
                            // Reached when the current time falls outside the combo's daily hours.
                            // With BeginTime <= EndTime the window lies within one day, so
                            // 08:00–12:00 rejects 13:00. Otherwise it wraps past midnight, so
                            // 22:00–06:00 rejects 10:00 but accepts 23:00 and 03:00.
                            MessageBoxCustom.Show("Đã hết thời gian mua combo, yêu cầu sẽ bị huỷ bỏ!", MessageType.Error);
                            await RequestHelper.CancelRequest(orderId, "Đã hết thời gian mua combo");
                        }
                        else
                        {
                            // The bundled product needs at least one unit in stock. Returning here
                            // skips the final Close, so the form stays open for the operator to
                            // retry.
                            if (product != null && product.GetStock < 1)
                            {
                                string msg = "Sản phẩm tặng kèm đã hết hàng hoặc không đủ hàng:\n";
                                msg += $"\n{product.Name} - Cần: 1 - Tồn: {product.GetStock}";
                                MessageBoxCustom.Show(msg);
                                return;
                            }
                            // A false result only shows an error, and the window still closes.
                            var success = await RequestHelper.BuyCombo(orderId);
                            if (!success)
                            {
                                MessageBoxCustom.Show("Đã có lỗi xảy ra, vui lòng thử lại sau!");
                            }
                        }
                    }
                }
            }

            Close();
        }

        private async void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Prints from the order read at load, not from the copy re-read on close.
            await RequestHelper.PrintReceiptAsync(order);
        }
    }
}
