/*
 * Carries one purchase into ServiceHelper.BuyProduct: the buyer's Id, Username and Name, a PcName
 * label, the cart lines, the note, the total and the payment method as an int.
 */
using System.Collections.Generic;

namespace SelraNor.ViewModel
{
    public class OrderProductModel
    {
        private int _userId;
        public int UserId { get => _userId; set => _userId = value; }

        private string _username;
        public string Username { get => _username; set => _username = value; }

        private string _name;
        public string Name { get => _name; set => _name = value; }

        private string _pcName;
        public string PcName { get => _pcName; set => _pcName = value; }

        /// <summary>
        /// Holds the CartModel line objects themselves; the cart passes a new list built by
        /// Cart.ToList(), so clearing the cart afterwards leaves this list filled.
        /// </summary>
        private List<CartViewModel.CartModel> _products;
        public List<CartViewModel.CartModel> Products { get => _products; set => _products = value; }

        private string _note;
        public string Note { get => _note; set => _note = value; }

        private decimal _totalAmount;
        public decimal TotalAmount { get => _totalAmount; set => _totalAmount = value; }

        private int _paymentMethodId;
        public int PaymentMethodId { get => _paymentMethodId; set => _paymentMethodId = value; }
    }
}
