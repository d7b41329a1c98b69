/*
 * Pushes current database data to connected client PCs through SocketService. Each method queues
 * its work with Task.Run and returns at once. Inside the task it opens its own DBContext, builds a
 * SocketServerMessage of one type, and sends it either to all clients or to each matching client's
 * PC IP address. StaticData.ClientList is the shared in-memory state read by these methods: the
 * account and order updates replace the matched client's User, and the PC-type update rewrites the
 * PersonalComputerType of every client in the list.
 */
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Enums;
using SelraNor.Models;
using SelraNor.Models.SocketModel;
using SelraNor.Services;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace SelraNor.Helpers
{
    public static class UpdateDataHelper
    {
        public static void UpdateProducts()
        {
            Task.Run(() =>
            {
                using (DBContext db = new DBContext())
                {
                    IEnumerable<Product> ProductList = db.Products.Where(x => x.DeletedAt == null);
                    IEnumerable<Category> CategoryList = db.Categories.Where(x => x.DeletedAt == null);
                    // Joining on CategoryId keeps only products whose category exists and is not
                    // deleted. The join returns just the product, so a product appears once per
                    // matching category row.
                    List<Product> Result = ProductList.Join(CategoryList, prod => prod.CategoryId, cate => cate.Id, (prod, cate) => prod).ToList();
                    // Copies each product's GetStock value into Stock, so the stock figure travels
                    // inside the serialized message.
                    Result.ForEach(x => x.Stock = x.GetStock);
                    SocketServerMessage ssm = new SocketServerMessage()
                    {
                        Type = SocketServerMessageType.UpdateProducts,
                        Products = Result,
                        Categories = CategoryList.ToList()
                    };
                    SocketService.SendToAll(ssm);
                }
            });
        }

        public static void UpdateAccount(int userId)
        {
            Task.Run(() =>
            {
                using (DBContext db = new DBContext())
                {
                    // Only a client that is ONLINE, has a User, and whose user has this id is
                    // matched, and the first such client is used. The user must also be active and
                    // not deleted, otherwise nothing is sent.
                    ClientModel ClientModel = StaticData.ClientList.FirstOrDefault(x => x.Status == Enums.ClientStatus.ONLINE && x.User != null && x.User.Id == userId);
                    User user = db.Users.Where(x => x.Active && x.DeletedAt == null && x.Id == userId).FirstOrDefault();
                    if (ClientModel != null && user != null)
                    {
                        // Replaces the client's cached User with the freshly loaded row, so the
                        // in-memory client carries the new name, role and balances.
                        ClientModel.User = user;
                        SocketServerMessage ssm = new SocketServerMessage()
                        {
                            Type = SocketServerMessageType.UpdateAccount,
                            Name = user.Name,
                            RoleId = user.UserRoleId,
                            AccountBalance = user.AccountBalance,
                            PromotionBalance = user.PromotionBalance
                        };
                        SocketService.SendTo(ClientModel.Pc.IpAddress, ssm);
                    }
                }
            });
        }

        public static void UpdatePcType()
        {
            Task.Run(() =>
            {
                using (DBContext db = new DBContext())
                {
                    // Refreshes the type on every client in the list, offline ones included, with
                    // one query per client. First throws when a type id has no row, which ends the
                    // task before anything is sent.
                    foreach (ClientModel client in StaticData.ClientList)
                    {
                        client.Pc.PersonalComputerType = db.PersonalComputerTypes.First(x => x.Id == client.Pc.PersonalComputerTypeId);
                    }

                    // Only clients that are not OFFLINE are notified, each with the hour price of
                    // its own PC type.
                    List<ClientModel> ClientList = StaticData.ClientList.Where(x => x.Status != Enums.ClientStatus.OFFLINE).ToList();
                    foreach (ClientModel client in ClientList)
                    {
                        SocketServerMessage ssm = new SocketServerMessage()
                        {
                            Type = SocketServerMessageType.UpdatePcTypes,
                            HourPrice = client.Pc.PersonalComputerType.Price
                        };
                        SocketService.SendTo(client.Pc.IpAddress, ssm);
                    }
                }
            });
        }

        public static void UpdateCombos()
        {
            Task.Run(() =>
            {
                using (DBContext db = new DBContext())
                {
                    var ClientList = StaticData.ClientList.Where(x => x.Status != Enums.ClientStatus.OFFLINE).ToList();
                    // Combos are loaded once and then filtered per client to those for its PC
                    // type, so a client whose type has no combos gets an empty list.
                    var ComboList = db.Combos.Where(x => x.DeletedAt == null).ToList();
                    foreach (ClientModel client in ClientList)
                    {
                        SocketServerMessage ssm = new SocketServerMessage()
                        {
                            Type = SocketServerMessageType.UpdateCombos,
                            Combos = ComboList.Where(x => x.PersonalComputerTypeId == client.Pc.PersonalComputerTypeId).ToList()
                        };
                        SocketService.SendTo(client.Pc.IpAddress, ssm);
                    }
                }
            });
        }

        public static void UpdateBlocking()
        {
            Task.Run(() =>
            {
                using (DBContext db = new DBContext())
                {
                    // Both block lists are sent whole to all clients, with no DeletedAt filter.
                    SocketServerMessage ssm = new SocketServerMessage()
                    {
                        Type = SocketServerMessageType.UpdateBlocking,
                        BlockedWebList = db.WebManagements.ToList(),
                        BlockedAppList = db.AppManagements.ToList(),
                    };
                    SocketService.SendToAll(ssm);
                }
            });
        }

        public static void UpdateOrders(int userId)
        {
            Task.Run(() =>
            {
                using (DBContext db = new DBContext())
                {
                    ClientModel client = StaticData.ClientList.FirstOrDefault(x => x.Status == Enums.ClientStatus.ONLINE && x.User != null && x.User.Id == userId);
                    User user = db.Users.Where(x => x.Active && x.DeletedAt == null && x.Id == userId).FirstOrDefault();
                    if (client != null && user != null)
                    {
                        client.User = user;
                        // Taking the time once means every order is measured against the same
                        // instant.
                        var now = DateTime.Now;
                        var orderList = db.Orders.Where(x => x.CustomerId == user.Id).ToList();
                        // In-memory filter on the loaded list. FINISH and CANCELED orders stay
                        // only if updated under 8 hours ago: an order finished 7.5 hours before
                        // now is kept, and one finished 8 hours before is dropped. PENDING and
                        // DOING orders are always kept, and any other state is dropped.
                        orderList = orderList.Where(x =>
                        {
                            if (x.OrderStatus == RequestState.FINISH || x.OrderStatus == RequestState.CANCELED)
                                return now.Subtract(x.UpdateAt).TotalHours < 8;
                            else if (x.OrderStatus == RequestState.PENDING || x.OrderStatus == RequestState.DOING)
                                return true;
                            else
                                return false;
                        }).ToList();
                        var OrderIds = orderList.Select(x => x.Id).ToList();
                        // Details are fetched only for the kept orders, by matching against their
                        // ids. An empty id list yields no details.
                        var orderDetailList = db.OrderDetails.Where(x => OrderIds.Contains(x.OrderId)).ToList();
                        SocketServerMessage ssm = new SocketServerMessage()
                        {
                            Type = SocketServerMessageType.UpdateOrder,
                            Order = orderList,
                            OrderDetails = orderDetailList
                        };
                        SocketService.SendTo(client.Pc.IpAddress, ssm);
                    }
                }
            });
        }
    }
}
