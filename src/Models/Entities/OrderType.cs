using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelraNor.Models.Entities
{
    /// <summary>
    /// Lookup row whose fixed Id is an Enums.OrderType constant. Only the data layer imports this
    /// namespace, so elsewhere the name means the Enums type.
    /// </summary>
    public class OrderType
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
