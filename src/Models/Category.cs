/*
 * Maps a product category row with a database-assigned key, an optional GlobalId, text, a Show
 * flag, timestamps and a NeedSync flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelraNor.Models
{
    /// <summary>
    /// Product category; setting DeletedAt hides it instead of deleting the row.
    /// </summary>
    public class Category
    {
        /// <summary>
        /// The database assigns Id on insert, so a new Category holds zero until it is saved.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        public int? GlobalId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Show { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        public DateTime? DeletedAt { get; set; }
        public bool NeedSync { get; set; }
    }
}
