/*
 * Dispatches each message from a client PC to one handler chosen by its type. Most handlers find
 * the sending machine in the shared StaticData.ClientList by MAC address, read or write the
 * database through a short-lived DBContext, and reply with SocketService.SendTo to the IP address
 * carried in the message. A user's session is kept in two places that the handlers keep in step:
 * the in-memory ClientModel (User, Status, StartTime, ChatForm) and the Logins table, keyed by PC
 * MAC address. Connect, Login, ForceLogin, Info and Logout create, restore or clear that session,
 * while the order handlers add pending orders. Work on ChatForm windows always goes through the
 * WPF application dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Enums;
using SelraNor.Helpers.Message;
using SelraNor.Models;
using SelraNor.Models.SocketModel;
using SelraNor.Services;
using SelraNor.Views;

namespace SelraNor.Helpers
{
    /// <summary>
    /// Holds no state of its own; every handler works on StaticData and the database, so calls for
    /// different PCs share the same ClientList.
    /// </summary>
    public static class SocketDataHelper
    {
        /// <summary>
        /// Runs each incoming message through exactly one handler on the calling thread. A type
        /// with no case is dropped without a reply.
        /// </summary>
        public static void SocketDataHandler(SocketClientMessage message)
        {
            switch (message.Type)
            {
                case SockeClientMessageType.Connect:
                    ConnectHandler(message);
                    break;
                case SockeClientMessageType.Info:
                    InfoHandler(message);
                    break;
                case SockeClientMessageType.Login:
                    LoginHandler(message);
                    break;
                case SockeClientMessageType.Logout:
                    LogoutHandler(message);
                    break;
                case SockeClientMessageType.Topup:
                    TopupHandler(message);
                    break;
                case SockeClientMessageType.Buy:
                    BuyProductHandler(message);
                    break;
                case SockeClientMessageType.Combo:
                    BuyComboHandler(message);
                    break;
                case SockeClientMessageType.ChangePassword:
                    ChangePasswordHandler(message);
                    break;
                case SockeClientMessageType.Communicate:
                    CommunicateHandler(message);
                    break;
                case SockeClientMessageType.UpdateProducts:
                    UpdateProductsHandler(message);
                    break;
                case SockeClientMessageType.UpdateBalance:
                    UpdateBalance(message);
                    break;
                case SockeClientMessageType.ForceLogin:
                    ForceLogin(message);
                    break;
                // Unknown message types are ignored, so a client that sends one gets no response.
                default:
                    break;
            }
        }

        /// <summary>
        /// Registers or refreshes a PC, reconciles the session the client says it holds, and on
        /// success sends back the hourly price, the product catalogue, the combos for the PC's type
        /// and both block lists.
        /// </summary>
        private static void ConnectHandler(SocketClientMessage message)
        {
            using (var dbContext = new DBContext())
            {
                // The PC is matched by its reported name, not by MAC. The PC type is loaded with
                // it, and its Id is used below for the hourly price and the combo filter.
                var pc = dbContext.PersonalComputers.Include(x => x.PersonalComputerType).Where(x => x.Name == message.Name).FirstOrDefault();

                // For an unknown name the PC is saved and tracked, but the reply still says
                // IsSuccess = false. On the client's next connect the name lookup finds the new
                // row and takes the normal path.
                if (pc == null)
                {
                    var newPc = new PersonalComputer() { Name = message.Name, IpAddress = message.IpAddress, MacAddress = message.MacAddress };
                    // The first PersonalComputerType row becomes the default type, so at least one
                    // type row must exist before pcType.Id is read.
                    var pcType = dbContext.PersonalComputerTypes.FirstOrDefault();
                    newPc.PersonalComputerTypeId = pcType.Id;
                    newPc.PersonalComputerType = pcType;
                    dbContext.PersonalComputers.Add(newPc);
                    dbContext.SaveChanges();
                    StaticData.ClientList.Add(new ClientModel() { Pc = newPc });

                    LogHelper.Warning($"Client '{message.Name}' tried to connect but cannot be found in database.");

                    var messageErrorConect = new SocketServerMessage()
                    {
                        Type = SocketServerMessageType.Connect,
                        IsSuccess = false
                    };
                    SocketService.SendTo(message.IpAddress, messageErrorConect);
                    return;
                }

                // The stored IP and MAC are overwritten with what the client reports. Later MAC
                // lookups and replies then reach this machine even if its network card or address
                // changed.
                pc.IpAddress = message.IpAddress;
                pc.MacAddress = message.MacAddress;
                dbContext.SaveChanges();

                // The in-memory entry is keyed by MAC. A PC that reports a MAC no entry has gets a
                // new AVAILABLE entry built on the row just loaded.
                var client = StaticData.ClientList.Where(x => x.Pc.MacAddress == message.MacAddress).FirstOrDefault();
                if (client == null)
                {
                    client = new ClientModel() { Pc = pc, Status = ClientStatus.AVAILABLE };
                    StaticData.ClientList.Add(client);
                }
                // An existing entry may hold its own Pc instance, so the reported IP and name are
                // copied onto it as well.
                client.Pc.IpAddress = message.IpAddress;
                client.Pc.Name = message.Name;

                // An empty username means the client holds no session, so the PC is marked free
                // and any open chat window is closed on the UI thread.
                if (String.IsNullOrEmpty(message.Username))
                {
                    client.Status = ClientStatus.AVAILABLE;
                    if (client.ChatForm != null && client.ChatForm.isOpen)
                        Application.Current.Dispatcher.Invoke(() => client.ChatForm.Close());
                    client.ChatForm = null;
                }
                else
                {
                    // A session is restored only if the Logins row for this MAC belongs to the
                    // reported user. For example, if the client reports "u1" and the row's UserId
                    // equals u1's Id, the status and start time come from the row. An unknown
                    // user, a missing row or a row for someone else frees the PC and sends Logout.
                    var user = dbContext.Users.FirstOrDefault(x => x.UserName == message.Username);
                    var login = user != null
                        ? dbContext.Logins.FirstOrDefault(x => x.PcMacAddress == client.Pc.MacAddress)
                        : null;
                    if (user != null && login != null && login.UserId == user.Id)
                    {
                        client.User = user;
                        client.Status = login.Status;
                        client.StartTime = login.StartedAt;
                        // ChatForm is a window, so it must be created on the dispatcher thread. A
                        // form that was already there is replaced without being closed.
                        Application.Current.Dispatcher.Invoke(() => {client.ChatForm = new ChatForm(client);});
                    }
                    else
                    {
                        client.Status = ClientStatus.AVAILABLE;
                        if (client.ChatForm != null && client.ChatForm.isOpen)
                            Application.Current.Dispatcher.Invoke(() => client.ChatForm.Close());
                        client.ChatForm = null;

                        var logoutMessage = new SocketServerMessage()
                        {
                            Type = SocketServerMessageType.Logout
                        };
                        SocketService.SendTo(message.IpAddress, logoutMessage);
                    }
                }

                var products = dbContext.Products.Where(x => x.DeletedAt == null).ToList(); // Lấy danh sách sản phẩm

                var categories = dbContext.Categories.Where(x => x.DeletedAt == null).ToList(); // Lấy danh sách loại sản phẩm

                // The join keeps only products whose CategoryId matches a category that is not
                // deleted. Products in a deleted or missing category are dropped from the list
                // sent to clients.
                products = products.Join(categories, prod => prod.CategoryId, cate => cate.Id, (prod, cate) => prod).ToList(); // Join hai bảng trên với nhau

                // Stock is filled from GetStock on each product before the list is serialized into
                // the reply.
                products.ForEach(x => x.Stock = x.GetStock);

                // HourPrice comes from the PC's type row. Combos are filtered to that same type,
                // so PCs of different types get different prices and combo lists.
                var connectMessage = new SocketServerMessage()
                {
                    Type = SocketServerMessageType.Connect,
                    IsSuccess = true,
                    HourPrice = dbContext.PersonalComputerTypes.First(x => x.Id == pc.PersonalComputerTypeId).Price,
                    Products = products,
                    Categories = categories,
                    Combos = dbContext.Combos.Where(x => x.DeletedAt == null && x.PersonalComputerTypeId == pc.PersonalComputerTypeId).ToList(),
                    BlockedWebList = dbContext.WebManagements.ToList(),
                    BlockedAppList = dbContext.AppManagements.ToList()
                };
                SocketService.SendTo(message.IpAddress, connectMessage);
                LogHelper.WriteLine($"Client '{pc.Name}' has connected.");
            }
        }

        /// <summary>
        /// Reconciles an already tracked client with the Logins table, using the username the
        /// client reports. It sends Logout whenever the server holds no matching session for a
        /// valid user.
        /// </summary>
        private static void InfoHandler(SocketClientMessage message)
        {
            var client = StaticData.ClientList.FirstOrDefault(x => x.Pc.MacAddress == message.MacAddress);
            // An untracked MAC is ignored. Unlike Connect, nothing is created and no reply is
            // sent.
            if (client == null) return;

            using (var dbContext = new DBContext())
            {
                if (!string.IsNullOrEmpty(message.Username))
                {
                    // Only active users that are not deleted count, so a locked or deleted account
                    // is treated like an unknown one.
                    var user = dbContext.Users.FirstOrDefault(x => x.Active && x.DeletedAt == null && x.UserName == message.Username);
                    var login = dbContext.Logins.FirstOrDefault(x => x.PcMacAddress == message.MacAddress);
                    // The reported user is not valid, so the PC is freed and any Logins row for
                    // this MAC is deleted. No Logout message is sent on this branch.
                    if (user == null)
                    {
                        if (login == null)
                        {
                            client.Status = ClientStatus.AVAILABLE;
                            client.StartTime = null;
                            client.User = null;
                        }
                        else
                        {
                            dbContext.Logins.Remove(login);
                            dbContext.SaveChanges();
                            client.StartTime = null;
                            client.User = null;
                            client.Status = ClientStatus.AVAILABLE;
                        }
                    }
                    else
                    {
                        // The user is valid but no Logins row exists for this MAC. The server
                        // holds no session, so the client is told to log out and the PC is freed.
                        if (login == null)
                        {
                            var logoutMessage = new SocketServerMessage()
                            {
                                Type = SocketServerMessageType.Logout
                            };
                            SocketService.SendTo(message.IpAddress, logoutMessage);
                            client.StartTime = null;
                            client.User = null;
                            client.Status = ClientStatus.AVAILABLE;
                        }
                        else
                        {
                            // The row belongs to the reported user, so the in-memory session is
                            // rebuilt from the row's start time and status.
                            if (login.UserId == user.Id)
                            {
                                client.StartTime = login.StartedAt;
                                client.User = user;
                                client.Status = login.Status;
                            }
                            else
                            {
                                var logoutMessage = new SocketServerMessage()
                                {
                                    Type = SocketServerMessageType.Logout
                                };
                                SocketService.SendTo(message.IpAddress, logoutMessage);
                                dbContext.Logins.Remove(login);
                                dbContext.SaveChanges();
                                client.StartTime = null;
                                client.User = null;
                                client.Status = ClientStatus.AVAILABLE;
                            }
                        }
                    }
                }
                else
                {
                    // With no username reported, a leftover Logins row for this PC is deleted.
                    // When there is no row, only Status is reset, and User and StartTime keep
                    // their current values.
                    var login = dbContext.Logins.FirstOrDefault(x => x.PcMacAddress == client.Pc.MacAddress);
                    if (login == null)
                    {
                        client.Status = ClientStatus.AVAILABLE;
                    }
                    else
                    {
                        dbContext.Logins.Remove(login);
                        dbContext.SaveChanges();
                        client.StartTime = null;
                        client.User = null;
                        client.Status = ClientStatus.AVAILABLE;
                    }
                }
            }
        }

        /// <summary>
        /// Checks the credentials and account, binds the user to this PC in memory and in Logins,
        /// opens a SystemLog entry, and replies with the user's data, active combos, recent chat
        /// and current orders.
        /// </summary>
        private static void LoginHandler(SocketClientMessage message)
        {
            // Taken once so that StartTime, Login.StartedAt, the SystemLog times and the
            // eight-hour filters below all use the same instant.
            var now = DateTime2.Now; // Lấy thời gian login hiện tại
            using (var dbContext = new DBContext())
            {
                // A message from an untracked PC gets no reply at all.
                var client = StaticData.ClientList.Where(x => x.Pc.MacAddress == message.MacAddress).FirstOrDefault();
                if (client == null)
                    return;

                // The plaintext password is encrypted and compared with the stored value. A match
                // requires Encrypt to give the same output for the same input.
                var psw = EncryptionHelper.Encrypt(message.Password);

                // Deleted users are excluded here. A wrong name or wrong password gives the same
                // error reply.
                var user = dbContext.Users.Where(x => x.DeletedAt == null && x.UserName == message.Username && x.Password == psw).FirstOrDefault();
                if (user == null)
                {
                    var messageErrorLogin = new SocketServerMessage()
                    {
                        Type = SocketServerMessageType.Login,
                        ExceptionMessage = "Sai tài khoản hoặc mật khẩu!",
                        IsSuccess = false
                    };

                    SocketService.SendTo(message.IpAddress, messageErrorLogin);
                    return;

                }

                // Inactive accounts are checked after the credential match, so a locked account
                // gets its own message.
                if (!user.Active)
                {
                    var messageErrorLogin = new SocketServerMessage()
                    {
                        Type = SocketServerMessageType.Login,
                        ExceptionMessage = "Tài khoản đã bị khoá!",
                        IsSuccess = false
                    };

                    SocketService.SendTo(message.IpAddress, messageErrorLogin);
                    return;
                }

                // Manager and Staff roles are refused. Admin and any other role go on.
                if (user.UserRoleId == UserRoleType.Manager || user.UserRoleId == UserRoleType.Staff)
                {
                    var messageErrorLogin = new SocketServerMessage()
                    {
                        Type = SocketServerMessageType.Login,
                        ExceptionMessage = "Tài khoản không có quyền đăng nhập!",
                        IsSuccess = false
                    };

                    SocketService.SendTo(message.IpAddress, messageErrorLogin);
                    return;
                }
                
                // Admin accounts skip the balance check and the one-machine check.
                if (user.UserRoleId != UserRoleType.Admin)
                {
                    // The two balances are summed, and the sum must be above zero. For example,
                    // AccountBalance 0 plus PromotionBalance 5000 passes, while -1000 plus 1000
                    // gives 0 and is refused.
                    if (user.AccountBalance + user.PromotionBalance <= 0)
                    {
                        var messageErrorLogin = new SocketServerMessage()
                        {
                            Type = SocketServerMessageType.Login,
                            ExceptionMessage = "Không đủ tiền trong tài khoản!",
                            IsSuccess = false
                        };

                        SocketService.SendTo(message.IpAddress, messageErrorLogin);
                        return;
                    }

                    // A Logins row for this user blocks the login only when another tracked PC
                    // holds the same user with ONLINE status. A row whose other client is not
                    // ONLINE lets the login proceed, and that row is not removed here.
                    var login = dbContext.Logins.FirstOrDefault(x => x.UserId == user.Id);
                    if (login != null)
                    {
                        var otherClient = StaticData.ClientList.FirstOrDefault(x => x.User != null && x.User.Id == user.Id
                                                                                    && x.Pc != null && x.Pc.MacAddress != client.Pc.MacAddress);
                        if (otherClient != null && otherClient.Status != ClientStatus.ADMIN && otherClient.Status == ClientStatus.ONLINE)
                        {
                            var messageErrorLogin = new SocketServerMessage()
                            {
                                Type = SocketServerMessageType.Login,
                                ExceptionMessage = "Tài khoản đã login ở máy khác",
                                IsSuccess = false
                            };

                            SocketService.SendTo(message.IpAddress, messageErrorLogin);
                            return;
                        }
                    }
                }

                // The in-memory session is set before the Logins and SystemLog rows are written at
                // the SaveChanges below.
                client.User = user;
                client.StartTime = now;
                client.Status = ClientStatus.ONLINE;
                dbContext.SaveChanges();

                Application.Current.Dispatcher.Invoke(() => { client.ChatForm = new ChatForm(client); });

                // Any earlier row for this MAC is removed. The removal and the new row are saved
                // together, so the PC ends up with a single Logins row.
                var oldLogin = dbContext.Logins.FirstOrDefault(x => x.PcMacAddress == client.Pc.MacAddress);
                if (oldLogin != null)
                {
                    dbContext.Logins.Remove(oldLogin);
                }

                var newLogin = new Login()
                {
                    PcMacAddress = client.Pc.MacAddress,
                    UserId = client.User.Id,
                    StartedAt = now,
                    Status = ClientStatus.ONLINE
                };

                // The usage log starts with zero time and money, and with EnterDateTime equal to
                // EndDateTime.
                dbContext.SystemLogs.Add(new SystemLog()
                {
                    UserId = user.Id,
                    PcName = client.Pc.Name,
                    IpAddress = client.Pc.IpAddress,
                    TimeUsed = 0,
                    MonneyAccountUsed = 0,
                    MonneyPromotionUsed = 0,
                    EnterDateTime = now,
                    EndDateTime = now,
                });

                dbContext.Logins.Add(newLogin);
                dbContext.SaveChanges();
                LogHelper.WriteLine($"User '{message.Username}' successfully logged in '{client.Pc.Name}'.");

                // All of the user's chat messages are loaded here, then cut down in memory to
                // those created less than eight hours before now.
                var chatMessages = dbContext.ChatMessages.Where(x => x.UserId == user.Id).ToList();

                var orders = dbContext.Orders.Where(x => x.CustomerId == user.Id).ToList();

                // Finished or cancelled orders are kept only if updated less than eight hours ago.
                // Pending and in-progress orders are always kept, and any other state is dropped.
                // For example, an order finished nine hours ago gives 9 < 8, which is false, so it
                // is not sent.
                orders = orders.Where(x => {
                    if (x.OrderStatus == RequestState.FINISH || x.OrderStatus == RequestState.CANCELED)
                        return (now.Subtract(x.UpdateAt).TotalHours < 8);
                    else if (x.OrderStatus == RequestState.PENDING || x.OrderStatus == RequestState.DOING)
                        return true;
                    else return false;
                }).ToList();

                var orderIds = orders.Select(x => x.Id).ToList();

                // Only details of the orders that passed the filter are loaded, matched through
                // the list of their ids.
                var orderDetals = dbContext.OrderDetails.Where(x => orderIds.Contains(x.OrderId)).ToList();

                // Lists the combo purchases for this PC's type that are valid at now, with the
                // latest-ending one first.
                var comboLogins = (from cbl in dbContext.ComboLogins
                                   join cb in dbContext.Combos on cbl.ComboId equals cb.Id
                                   where cb.PersonalComputerTypeId == client.Pc.PersonalComputerTypeId
                                        && cbl.UserId == user.Id 
                                        && cbl.BeginTime <= now && now <= cbl.EndTime 
                                   select cbl).OrderByDescending(x => x.EndTime).ToList();

                var loginMessage = new SocketServerMessage()
                {
                    Type = SocketServerMessageType.Login,
                    Name = user.Name,
                    UserId = user.Id,
                    Username = user.UserName,
                    Password = (user.NeedChangePassword == true) ? "" : EncryptionHelper.Decrypt(user.Password),
                    RoleId = user.UserRoleId,
                    AccountBalance = user.AccountBalance,
                    PromotionBalance = user.PromotionBalance,
                    IsSuccess = true,
                    ComboLogins = comboLogins,
                    ChatMessages = chatMessages.Where(x => now.Subtract(x.CreatedAt).TotalHours < 8).ToList(),
                    Order = orders,
                    OrderDetails = orderDetals
                };

                SocketService.SendTo(message.IpAddress, loginMessage);
            }
        }

        /// <summary>
        /// Ends the session of the PC that sent the message. Payment runs first, then the Logins
        /// row is deleted and the in-memory entry is reset. No reply is sent, and an untracked MAC
        /// does nothing.
        /// </summary>
        private static void LogoutHandler(SocketClientMessage message)
        {
            ClientModel client;
            using (var dbContext = new DBContext())
            {
                client = StaticData.ClientList.Where(x => x.Pc.MacAddress == message.MacAddress).FirstOrDefault();
                if (client != null)
                {
                    // Pay is called while User and StartTime are still set; both are cleared only
                    // afterwards.
                    ClientPayHelper.Pay(client);

                    if (client.User != null)
                    {
                        // The Logins row is found by user id here, not by PC MAC as in the other
                        // handlers.
                        var login = dbContext.Logins.FirstOrDefault(x => x.UserId == client.User.Id);
                        if (login != null)
                        {
                            dbContext.Logins.Remove(login);
                            dbContext.SaveChanges();
                        }
                        LogHelper.WriteLine($"User '{client.User.Name}' has logged out from '{client.Pc.Name}'.");
                    }

                    // The reset also runs when no user was attached, so the PC always ends up
                    // AVAILABLE with its chat window closed.
                    client.StartTime = null;
                    client.User = null;
                    client.Status = ClientStatus.AVAILABLE;
                    if (client.ChatForm != null && client.ChatForm.isOpen)
                        Application.Current.Dispatcher.Invoke(() => client.ChatForm.Close());
                    client.ChatForm = null;
                }
            }
        }

        /// <summary>
        /// Records a top-up request as a pending order for staff to handle. No balance changes
        /// here. Only a tracked PC with a user attached can create one.
        /// </summary>
        private static void TopupHandler(SocketClientMessage message)
        {
            var now = DateTime2.Now;
            using (var dbContext = new DBContext())
            {
                var client = StaticData.ClientList.FirstOrDefault(x => x.Pc.MacAddress == message.MacAddress);
                if (client == null || client.User == null) return;

                // The user is reloaded from the database, so the order carries the stored name and
                // username rather than the in-memory copy.
                var user = dbContext.Users.FirstOrDefault(x => x.Id == client.User.Id);
                if (user == null) return;

                var order = new Order()
                {
                    CustomerId = user.Id, 
                    Username = user.UserName,
                    CustomerName = user.Name,
                    PcName = client.Pc.Name,
                    OrderTypeId = OrderType.Topup, 
                    OrderStatus = RequestState.PENDING,
                    OrderPaymentMethodId = message.PaymentMethodId,
                    Price = message.TopupAmount,
                    Note = !string.IsNullOrEmpty(message.Description) ? message.Description : "",
                    CreateAt = now,
                    UpdateAt = now,
                    ApprovedUserId = null,
                    ComboName = null,
                    NeedSync = true
                };

                // SaveChanges fills in order.Id, which the log line below prints.
                dbContext.Orders.Add(order);
                dbContext.SaveChanges();

                // Refreshes the in-memory orders for this user and raises RequestListChanged so
                // that the request list knows to reload.
                UpdateDataHelper.UpdateOrders(user.Id);
                StaticData.RequestListChanged = true;
                LogHelper.WriteLine($"Order '{order.Id}' has been created.");

                Message.MessageNotify.Show("Có yêu cầu nạp tiền mới", "Net Management", 5000);
            }
        }

        /// <summary>
        /// Builds a pending purchase order from the client's list of product ids and quantities. It
        /// is paid from balance, and the price is worked out on the server.
        /// </summary>
        private static void BuyProductHandler(SocketClientMessage message)
        {
            var now = DateTime2.Now;
            using (var dbContext = new DBContext())
            {
                var client = StaticData.ClientList.FirstOrDefault(x => x.Pc.MacAddress == message.MacAddress);
                if (client == null || client.User == null) return;

                var user = dbContext.Users.FirstOrDefault(x => x.Id == client.User.Id);
                if (user == null) return;
                
                var orderDetails = new List<OrderDetail>();
                var totalPrice = decimal.Zero;
                // Prices come from the database, not the client. A product id that is missing or
                // deleted is skipped without an error. An empty list still creates an order with a
                // total of zero and no details.
                foreach (var p in message.Products)
                {
                    var product = dbContext.Products.FirstOrDefault(x => x.DeletedAt == null && x.Id == p.ProductId);
                    if (product == null)
                    {
                        continue;
                    }

                    var orderDetail = new OrderDetail()
                    {
                        ProductId = product.Id,
                        ProductName = product.Name,
                        ProductPrice = product.Price,
                        Quantity = p.Quantity
                    };
                    orderDetails.Add(orderDetail);
                    // Each line adds price times quantity. For example, 2 × 10000 plus 1 × 5000
                    // gives a total of 25000.
                    totalPrice += (product.Price * p.Quantity);
                }

                var order = new Order()
                {
                    CustomerId = user.Id,
                    Username = user.UserName,
                    CustomerName = user.Name,
                    PcName = client.Pc.Name,
                    OrderTypeId = OrderType.BuyProduct,
                    OrderStatus = RequestState.PENDING,
                    OrderPaymentMethodId = PaymentMethod.Balance,
                    Price = totalPrice,
                    Note = !string.IsNullOrEmpty(message.Description) ? message.Description : "",
                    CreateAt = now,
                    UpdateAt = now,
                    ApprovedUserId = null,
                    ComboName = null,
                    NeedSync = true
                };

                dbContext.Orders.Add(order);
                // The order is saved first so it gets an Id. Each detail is then linked to it and
                // saved in a second SaveChanges.
                dbContext.SaveChanges();

                foreach (var od in orderDetails)
                {
                    od.OrderId = order.Id;
                    dbContext.OrderDetails.Add(od);
                }
                
                dbContext.SaveChanges();

                UpdateDataHelper.UpdateOrders(user.Id);
                StaticData.RequestListChanged = true;
                LogHelper.WriteLine($"Order '{order.Id}' has been created.");

                Message.MessageNotify.ShowBuyProduct("Có yêu cầu mua hàng mới", "Net Management", 5000);
            }
        }

        /// <summary>
        /// Creates a pending combo purchase paid from balance, priced at the combo's price. A free
        /// product line is added when the client picked one.
        /// </summary>
        private static void BuyComboHandler(SocketClientMessage message)
        {
            var now = DateTime2.Now;
            using (var dbContext = new DBContext())
            {
                var client = StaticData.ClientList.FirstOrDefault(x => x.Pc.MacAddress == message.MacAddress);
                if (client == null || client.User == null) return;

                var user = dbContext.Users.FirstOrDefault(x => x.Id == client.User.Id);
                if (user == null) return;

                var combo = dbContext.Combos.FirstOrDefault(x => x.Id == message.ComboId);
                // An unknown combo id ends the request without a reply or an order.
                if (combo == null) return;
                
                var order = new Order()
                {
                    CustomerId = user.Id,
                    Username = user.UserName,
                    CustomerName = user.Name,
                    PcName = client.Pc.Name,
                    OrderTypeId = OrderType.BuyCombo,
                    OrderStatus = RequestState.PENDING,
                    OrderPaymentMethodId = PaymentMethod.Balance,
                    Price = combo.Price,
                    Note = !string.IsNullOrEmpty(message.Description) ? message.Description : "",
                    CreateAt = now,
                    UpdateAt = now,
                    ApprovedUserId = null,
                    ComboId = combo.Id,
                    ComboName = combo.Name,
                    ComboProductId = message.ComboProductId,
                    NeedSync = true
                };

                dbContext.Orders.Add(order);
                dbContext.SaveChanges();

                // -1 means no product was chosen. Otherwise, a found product is added as one unit
                // at price 0, since its cost is part of the combo price. An id that does not match
                // any product adds no detail.
                if (message.ComboProductId != -1)
                {
                    var product = dbContext.Products.FirstOrDefault(x => x.Id == message.ComboProductId);
                    if (product != null)
                    {
                        var orderDetail = new OrderDetail()
                        {
                            OrderId = order.Id,
                            ProductId = product.Id,
                            ProductName = product.Name,
                            ProductPrice = 0,
                            Quantity = 1
                        };
                        dbContext.OrderDetails.Add(orderDetail);
                        dbContext.SaveChanges();
                    }
                }

                UpdateDataHelper.UpdateOrders(user.Id);
                StaticData.RequestListChanged = true;
                LogHelper.WriteLine($"Order '{order.Id}' has been created.");

                Message.MessageNotify.ShowBuyCombo("Có yêu cầu mua combo mới", "Net Management", 5000);
            }
        }

        /// <summary>
        /// Changes the password of the user attached to the sending PC and replies with the result.
        /// An untracked PC or a missing user gets no reply.
        /// </summary>
        private static void ChangePasswordHandler(SocketClientMessage message)
        {
            using(var dbContext = new DBContext())
            {
                var currentPassword = message.Password;
                var newPassword = message.NewPassword;

                var client = StaticData.ClientList.FirstOrDefault(x => x.Pc.MacAddress == message.MacAddress);

                if (client == null)
                    return;

                if (client.User == null)
                    return;

                var user = dbContext.Users.FirstOrDefault(x => x.Id == client.User.Id);
                if (user == null)
                    return;

                var encrytedCurrentPassword = EncryptionHelper.Encrypt(currentPassword);
                // The change is accepted when the encrypted current password matches, or whenever
                // NeedChangePassword is set. In the second case the current password is not
                // checked at all.
                if (encrytedCurrentPassword == user.Password || user.NeedChangePassword == true)
                {
                    var encrytedNewPassword = EncryptionHelper.Encrypt(newPassword);
                    user.Password = encrytedNewPassword;
                    user.NeedChangePassword = false;
                    // NeedSync marks the user row as changed, and NeedChangePassword is cleared so
                    // that the next login returns the password again.
                    user.NeedSync = true;
                    dbContext.SaveChanges();

                    LogHelper.WriteLine($"User '{user.UserName}' has changed password.");

                    // On success the reply carries the new plaintext password. On failure it
                    // carries back the current password the client sent, along with a notification
                    // text.
                    var socketMessage = new SocketServerMessage()
                    {
                        Type = SocketServerMessageType.ChangePassword,
                        IsSuccess = true,
                        Password = newPassword,
                    };

                    SocketService.SendTo(message.IpAddress, socketMessage);
                }
                else
                {
                    LogHelper.WriteLine($"User '{user.UserName}' failed while trying to change password: Wrong current password.");

                    var socketMessage = new SocketServerMessage()
                    {
                        Type = SocketServerMessageType.ChangePassword,
                        IsSuccess = false,
                        Password = currentPassword,
                        Notification = "Đã có lỗi xảy ra khi yêu cầu đổi mật khẩu, vui lòng thử lại!"
                    };

                    SocketService.SendTo(message.IpAddress, socketMessage);
                }
            }
        }

        /// <summary>
        /// Shows a client's chat message in that PC's chat window and stores it. Only PCs with a
        /// user attached are handled.
        /// </summary>
        private static void CommunicateHandler(SocketClientMessage message)
        {
            if (message.UserMessage == null) return;

            var client = StaticData.ClientList.FirstOrDefault(x => x.Pc != null && x.Pc.MacAddress == message.MacAddress);
            if (client == null || client.User == null) return;

            // Invoke blocks until the UI work is done, so the window is created and shows the
            // message before the database save runs.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The window is created on demand when the PC has none, for example after a logout
                // cleared it.
                if (client.ChatForm == null)
                    client.ChatForm = new ChatForm(client);
                
                client.ChatForm.AddMessage(message.UserMessage);

                // A closed form is shown, and an open one is brought to the front.
                if (!client.ChatForm.isOpen)
                    client.ChatForm.Show();
                else
                    client.ChatForm.BringToFront();
            }); 

            using (var dbContext = new DBContext())
            {
                // The message object is stored exactly as the client sent it.
                dbContext.ChatMessages.Add(message.UserMessage);
                dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// Resends the product catalogue to whoever asked, built the same way as in ConnectHandler
        /// but without combos or price. The sender is not looked up in ClientList.
        /// </summary>
        private static void UpdateProductsHandler(SocketClientMessage message)
        {
            using (var dbContext = new DBContext())
            {
                var products = dbContext.Products.Where(x => x.DeletedAt == null).ToList(); // Lấy danh sách sản phẩm

                var categories = dbContext.Categories.Where(x => x.DeletedAt == null).ToList(); // Lấy danh sách loại sản phẩm

                products = products.Join(categories, prod => prod.CategoryId, cate => cate.Id, (prod, cate) => prod).ToList(); // Join hai bảng trên với nhau

                products.ForEach(x => x.Stock = x.GetStock);

                var updateProductsMessage = new SocketServerMessage()
                {
                    Type = SocketServerMessageType.UpdateProducts,
                    Products = products,
                    Categories = categories
                };
                SocketService.SendTo(message.IpAddress, updateProductsMessage);
            }
        }

        /// <summary>
        /// Replies with the stored balances of the user logged in on the sending PC, or with
        /// IsSuccess = false when no valid session matches.
        /// </summary>
        private static void UpdateBalance(SocketClientMessage message)
        {
            var client = StaticData.ClientList.FirstOrDefault(x => x.Pc.MacAddress == message.MacAddress);

            // An untracked PC or one with no user attached gets an explicit failure reply instead
            // of silence.
            if (client == null || client.User == null)
            {
                var messageResponse = new SocketServerMessage()
                {
                    Type = SocketServerMessageType.UpdateBalance,
                    IsSuccess = false
                };
                SocketService.SendTo(message.IpAddress, messageResponse);
                return;
            }
            using (var dbContext = new DBContext())
            {
                var user = dbContext.Users.FirstOrDefault(x => x.Active && x.DeletedAt == null && x.Id == client.User.Id);

                // The user must still be active and not deleted, and the client's reported
                // username must match the server's user. This keeps both sides agreed on who is
                // logged in.
                if (user == null || user.UserName != message.Username)
                {
                    var messageResponse = new SocketServerMessage()
                    {
                        Type = SocketServerMessageType.UpdateBalance,
                        IsSuccess = false
                    };
                    SocketService.SendTo(message.IpAddress, messageResponse);
                    return;
                }

                var updateProductsMessage = new SocketServerMessage()
                {
                    Type = SocketServerMessageType.UpdateBalance,
                    IsSuccess = true,
                    AccountBalance = user.AccountBalance,
                    PromotionBalance = user.PromotionBalance
                };
                SocketService.SendTo(message.IpAddress, updateProductsMessage);
            }
        }

        /// <summary>
        /// Logs the user held in StaticData.User onto the sending PC when the message names that
        /// user. Unlike LoginHandler, it checks no password, role or balance, writes no SystemLog
        /// and sends no reply.
        /// </summary>
        private static void ForceLogin(SocketClientMessage message)
        {
            if (!string.IsNullOrEmpty(message.Username))
            {
                // Any other username, or an empty one, is ignored.
                if (StaticData.User.UserName == message.Username)
                {
                    var client = StaticData.ClientList.Where(x => x.Pc.MacAddress == message.MacAddress).FirstOrDefault();
                    
                    if (client == null)
                        return;

                    var user = StaticData.User;
                    var now = DateTime2.Now;

                    var dbContext = new DBContext();
                    client.User = user;
                    client.StartTime = now;
                    client.Status = ClientStatus.ONLINE;
                    // The chat window is replaced on the UI thread, as in the other handlers.
                    Application.Current.Dispatcher.Invoke(() => { client.ChatForm = new ChatForm(client); });

                    // The existing Logins row for this MAC is reused and updated in place, and a
                    // new one is added only when none exists. Both paths set LastPay to the same
                    // now as StartedAt.
                    var login = dbContext.Logins.FirstOrDefault(x => x.PcMacAddress == client.Pc.MacAddress);
                    if (login != null)
                    {
                        login.UserId = client.User.Id;
                        login.StartedAt = now;
                        login.LastPay = now;
                        login.Status = ClientStatus.ONLINE;
                    }
                    else
                    {
                        var newLogin = new Login()
                        {
                            PcMacAddress = client.Pc.MacAddress,
                            UserId = client.User.Id,
                            StartedAt = now,
                            LastPay = now,
                            Status = ClientStatus.ONLINE
                        };
                        dbContext.Logins.Add(newLogin);
                    }
                    dbContext.SaveChanges();
                    LogHelper.WriteLine($"User '{message.Username}' successfully logged in '{client.Pc.Name}'.");
                }
            }
        }
    }
}
