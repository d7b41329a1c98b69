/*
 * Database row for one user's session on a PC. The user, PC name, IP address and entry time are
 * required. The end time, the money used from account and promotion balances, and TimeUsed are
 * nullable, so a row can be saved with only the entry facts.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelraNor.Models
{
    public class SystemLog
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        [Required]
        public int UserId { get; set; }
        [Required]
        public string PcName { get; set; }
        [Required]
        public string IpAddress { get; set; }
        [Required]
        public DateTime EnterDateTime { get; set; }
        public DateTime? EndDateTime { get; set; }
        public decimal? MonneyAccountUsed { get; set; }
        public decimal? MonneyPromotionUsed { get; set; }
        public int? TimeUsed { get; set; }
        public string Note { get; set; }
        public bool NeedSync { get; set; }
    }
}
