using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelraNor.Models
{
    /// <summary>
    /// A money movement on a customer's account; TypeId is an Enums.TransactionType value and
    /// UserId the staff member who made it.
    /// </summary>
    public class Transaction
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        public int TypeId { get; set; }
        public int UserId { get; set; }
        public int CustomerId { get; set; }
        public int? OrderId { get; set; }
        public decimal Value { get; set; }
        public decimal PromotionValue { get; set; }
        public decimal PromotionValueLost { get; set; }
        public DateTime CreateAt { get; set; }
        public DateTime UpdateAt { get; set; }
        public bool NeedSync { get; set; }
    }
}
