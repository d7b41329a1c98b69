/*
 * Holds one socket message tagged by a SocketServerMessageType, carrying whichever payloads it
 * needs. These can be catalogue data and block lists, one user's account details and balances,
 * order records, or a result with a success flag, error text or notification. Properties pass
 * values straight to the private fields, with no checks or defaults, so unset lists stay null.
 */
using System;
using System.Collections.Generic;

namespace SelraNor.Models.SocketModel
{
    public class SocketServerMessage
    {
        /// <summary>
        /// Catalogue and client-policy data: the hourly price, products, categories, combos,
        /// blocked web and app lists, and chat history.
        /// </summary>
        SocketServerMessageType type;
        decimal hourPrice;
        List<Product> products;
        List<Category> categories;
        List<Combo> combos;
        List<WebManagement> blockedWebList;
        List<AppManagement> blockedAppList;
        List<ChatMessage> chatMessages;

        /// <summary>
        /// Account fields that describe one user, including both balances.
        /// </summary>
        int userId;
        string name;
        string username;
        string password;
        int roleId;
        decimal accountBalance;
        decimal promotionBalance;

        List<Order> order;
        List<OrderDetail> orderDetails;
        List<ComboLogin> comboLogins;

        /// <summary>
        /// Request outcome: IsSuccess together with ExceptionMessage, plus an optional server chat
        /// message and a notification text.
        /// </summary>
        bool isSuccess;
        string exceptionMessage;
        ChatMessage serverMessage;
        string notification;

        public SocketServerMessageType Type { get => type; set => type = value; }
        public decimal HourPrice { get => hourPrice; set => hourPrice = value; }
        public string Name { get => name; set => name = value; }
        public int UserId { get => userId; set => userId = value; }
        public string Username { get => username; set => username = value; }
        public string Password { get => password; set => password = value; }
        public int RoleId { get => roleId; set => roleId = value; }
        public decimal AccountBalance { get => accountBalance; set => accountBalance = value; }
        public decimal PromotionBalance { get => promotionBalance; set => promotionBalance = value; }
        public string ExceptionMessage { get => exceptionMessage; set => exceptionMessage = value; }
        public List<ComboLogin> ComboLogins { get => comboLogins; set => comboLogins = value; }
        public bool IsSuccess { get => isSuccess; set => isSuccess = value; }
        public ChatMessage ServerMessage { get => serverMessage; set => serverMessage = value; }
        public string Notification { get => notification; set => notification = value; }

        public List<Product> Products { get => products; set => products = value; }
        public List<Category> Categories { get => categories; set => categories = value; }
        public List<Combo> Combos { get => combos; set => combos = value; }
        public List<WebManagement> BlockedWebList { get => blockedWebList; set => blockedWebList = value; }
        public List<AppManagement> BlockedAppList { get => blockedAppList; set => blockedAppList = value; }
        public List<ChatMessage> ChatMessages { get => chatMessages; set => chatMessages = value; }
        /// <summary>
        /// Holds a list of orders even though the property name is singular.
        /// </summary>
        public List<Order> Order { get => order; set => order = value; }
        public List<OrderDetail> OrderDetails { get => orderDetails; set => orderDetails = value; }
    }
}
