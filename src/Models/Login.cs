/*
 * Session record keyed by PC MAC address, so each PC has at most one row, holding user, start
 * time, last payment and status.
 */
using System;
using System.ComponentModel.DataAnnotations;

using SelraNor.Enums;

namespace SelraNor.Models
{
    public class Login
    {
        [Key]
        public string PcMacAddress { get; set; }
        [Required]
        public int UserId { get; set; }
        [Required]
        public DateTime StartedAt { get; set; }
        public DateTime? LastPay { get; set; }
        [Required]
        public ClientStatus Status { get; set; }
    }
}
