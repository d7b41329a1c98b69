/*
 * Maps a voucher row with an amount, creator text, description, timestamps, a nullable DeletedAt
 * and a NeedSync flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelraNor.Models
{
    /// <summary>
    /// A receipt or payment slip; VoucherType is an Enums.VoucherType value.
    /// </summary>
    public class Voucher
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        /// <summary>
        /// This is stored as a plain int rather than the enum type, so the column holds the enum's
        /// numeric value.
        /// </summary>
        public int VoucherType { get; set; }
        public decimal Amount { get; set; }
        public string Creator { get; set; }
        public string Description { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        public DateTime? DeletedAt { get; set; }
        public bool NeedSync { get; set; }
    }
}
