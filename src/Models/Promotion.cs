using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelraNor.Enums;

namespace SelraNor.Models
{
    /// <summary>
    /// Top-up bonus, weekly on DayOfWeek, monthly on DayOfMonth or between StartDate and EndDate,
    /// for top-ups of at least MinValue.
    /// </summary>
    public class Promotion
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        public PromotionType Type { get; set; }
        public decimal MinValue { get; set; }
        public decimal PromotionPercent { get; set; }
        public decimal PromotionValue { get; set; }
        public string DayOfWeek { get; set; }
        public string DayOfMonth { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public bool IsActive { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        public DateTime? DeletedAt { get; set; }
    }
}
