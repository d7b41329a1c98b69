/*
 * Database row for a customer order. It has a store-generated identity and requires a customer, an
 * order type, a payment method and a price. The PC, user, customer and combo names are stored as
 * plain text next to their ids.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelraNor.Models
{
    public class Order
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        [Required]
        public int CustomerId { get; set; }

        /// <summary>
        /// Nullable, unlike the other ids, so an order row can be saved with no approving user.
        /// </summary>
        public int? ApprovedUserId { get; set; }
        [Required]
        public int OrderTypeId { get; set; }
        /// <summary>
        /// A plain int with no [Required] and no enum type, so any integer is accepted.
        /// </summary>
        public int OrderStatus { get; set; }
        [Required]
        public int OrderPaymentMethodId { get; set; }
        [Required]
        public decimal Price { get; set; }
        public decimal PromotionValue { get; set; }
        public decimal PromotionValueLost { get; set; }
        public string PcName { get; set; }
        public string Username { get; set; }
        public string CustomerName { get; set; }
        public int ComboId { get; set; }
        public string ComboName { get; set; }
        public int ComboProductId { get; set; }
        public string Note { get; set; }
        public string Reason { get; set; }
        public DateTime CreateAt { get; set; }
        public DateTime UpdateAt { get; set; }
        public bool NeedSync { get; set; }
    }
}
