using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelraNor.Models
{
    /// <summary>
    /// A chat line between a user and the staff; IsServer marks lines sent by the staff.
    /// </summary>
    public class ChatMessage
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        public int UserId { get; set; }
        public string Name { get; set; }
        public string Message { get; set; }
        public bool IsServer { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
