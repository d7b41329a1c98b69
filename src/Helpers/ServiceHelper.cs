/*
 * Turns a requested product list into a pending purchase order in the database, then tells the
 * rest of the app that orders changed. BuyProduct prices each line from the database rather than
 * from the request. It saves the order to get its key, attaches the detail rows to it, and only
 * after both saves refreshes the customer's order data and raises the shared request-list flag.
 */
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Enums;
using SelraNor.Models;
using SelraNor.Models.ApiModels;
using SelraNor.ViewModel;

namespace SelraNor.Helpers
{
    public static class ServiceHelper
    {
        public static Order BuyProduct(OrderProductModel orderProduct)
        {
            var now = DateTime2.Now;
            using (var db = new DBContext())
            {
                var orderDetails = new List<OrderDetail>();
                var orderTotal = 0m;
                // Unknown or soft-deleted product IDs are skipped silently. If none of them match,
                // an order with a zero price and no details is still created.
                foreach (var product in orderProduct.Products)
                {
                    var productDb = db.Products.FirstOrDefault(x => x.DeletedAt == null && x.Id == product.ProductId);
                    if(productDb == null)
                        continue;
                    // Name and price are copied into the detail, so the order keeps what was
                    // charged even if the product changes later. For example, items priced 10 × 2
                    // and 5 × 1 give an order total of 25.
                    var orderDetail = new OrderDetail()
                    {
                        ProductId = productDb.Id,
                        ProductName = productDb.Name,
                        ProductPrice = productDb.Price,
                        Quantity = product.Quantity
                    };
                    orderDetails.Add(orderDetail);
                    orderTotal += productDb.Price * product.Quantity;
                }

                var order = new Order()
                {
                    CustomerId = orderProduct.UserId,
                    Username = orderProduct.Username,
                    CustomerName = orderProduct.Name,
                    PcName = orderProduct.PcName,
                    OrderTypeId = OrderType.BuyProduct,
                    OrderStatus = RequestState.PENDING,
                    OrderPaymentMethodId = orderProduct.PaymentMethodId,
                    Price = orderTotal,
                    Note = !string.IsNullOrEmpty(orderProduct.Note) ? orderProduct.Note : "",
                    CreateAt = now,
                    UpdateAt = now,
                    ApprovedUserId = null,
                    ComboName = null,
                    NeedSync = true
                };
                
                db.Orders.Add(order);
                // This first save assigns order.Id, which each detail needs before it can be
                // added.
                db.SaveChanges();

                foreach (var _detail in orderDetails)
                {
                    _detail.OrderId = order.Id;
                    db.OrderDetails.Add(_detail);
                }

                db.SaveChanges();

                UpdateDataHelper.UpdateOrders(orderProduct.UserId);
                StaticData.RequestListChanged = true;
                LogHelper.WriteLine($"Order '{order.Id}' has been created.");
                return order;
            }
        }
    }
}
