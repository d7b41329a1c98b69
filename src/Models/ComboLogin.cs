using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelraNor.Models
{
    /// <summary>
    /// A combo bought by a user, valid from BeginTime to EndTime.
    /// </summary>
    public class ComboLogin
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        public int ComboId { get; set; }
        public int UserId { get; set; }
        public DateTime BeginTime { get; set; }
        public DateTime EndTime { get; set; }
    }
}
