/*
 * Maps a blocked-website row with its name, link, description and an isActive flag.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelraNor.Models
{
    /// <summary>
    /// A website blocked on the client machines.
    /// </summary>
    public class WebManagement
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        public string Name { get; set; }
        public string Link { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The property keeps its lower-case name, which code must use as written.
        /// </summary>
        public bool isActive { get; set; }
    }
}
