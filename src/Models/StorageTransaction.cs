using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelraNor.Models
{
    /// <summary>
    /// A stock import or export of one product; TypeId is an Enums.TransactionType value.
    /// </summary>
    public class StorageTransaction
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        public int ProductId { get; set; }
        public int Quantity { get; set; }
        public decimal PricePerUnit { get; set; }
        public decimal Price { get; set; }
        public int TypeId { get; set; }
        public int ApproverUserId { get; set; }
        public DateTime CreateAt { get; set; }
        public DateTime UpdateAt { get; set; }
        public bool NeedSync { get; set; }
    }
}
