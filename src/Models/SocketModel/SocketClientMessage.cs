/*
 * Holds one socket message tagged by a SockeClientMessageType. It has fields for the machine's
 * name, IP and MAC address, login and password-change credentials, a top-up amount, requested
 * products, a combo, a payment method and a chat message. Each property only exposes its private
 * field, so unset lists and strings stay null.
 */
using System;
using System.Collections.Generic;

namespace SelraNor.Models.SocketModel
{
    public class SocketClientMessage
    {
        SockeClientMessageType type;
        string name;
        string ipAddress;
        string macAddress;
        string username;
        string password;
        decimal topupAmount;
        List<SocketMessageProductModel> products;
        int comboId;
        int comboProductId;
        int paymentMethodId;
        string newPassword;
        ChatMessage userMessage;
        string description;

        public SockeClientMessageType Type { get => type; set => type = value; }
        public string IpAddress { get => ipAddress; set => ipAddress = value; }
        public string MacAddress { get => macAddress; set => macAddress = value; }
        public string Username { get => username; set => username = value; }
        public string Password { get => password; set => password = value; }
        public decimal TopupAmount { get => topupAmount; set => topupAmount = value; }
        public List<SocketMessageProductModel> Products { get => products; set => products = value; }
        public int ComboId { get => comboId; set => comboId = value; }
        public int ComboProductId { get => comboProductId; set => comboProductId = value; }
        public int PaymentMethodId { get => paymentMethodId; set => paymentMethodId = value; }
        public string NewPassword { get => newPassword; set => newPassword = value; }
        public ChatMessage UserMessage { get => userMessage; set => userMessage = value; }
        public string Description { get => description; set => description = value; }
        public string Name { get => name; set => name = value; }
    }

    /// <summary>
    /// One requested line that pairs a product id with a quantity; this model does not range-check
    /// either value.
    /// </summary>
    public class SocketMessageProductModel
    {
        public int ProductId { set; get; }
        public int Quantity { set; get; }
    }
}
