using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelraNor.Models
{
    /// <summary>
    /// An application blocked on the client machines.
    /// </summary>
    public class AppManagement
    {
        /// <summary>
        /// The database assigns Id on insert, so a new row leaves it at the default 0.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        public string Name { get; set; }
        public string FileName { get; set; }
        public string Description { get; set; }
        public bool isActive { get; set; }
    }
}
