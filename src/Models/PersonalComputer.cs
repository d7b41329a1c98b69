/*
 * Maps a client machine row with its name, addresses, note and machine type.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelraNor.Models
{
    /// <summary>
    /// A client machine; its hourly price comes from its PersonalComputerType.
    /// </summary>
    public class PersonalComputer
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        public string Name { get; set; }
        public string IpAddress { get; set; }
        /// <summary>
        /// EditNoteForm and the live client list both find a machine by matching this value.
        /// </summary>
        public string MacAddress { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// Foreign key of the PersonalComputerType navigation property below.
        /// </summary>
        public int PersonalComputerTypeId { get; set; }
        public PersonalComputerType PersonalComputerType { get; set; }
    }
}
