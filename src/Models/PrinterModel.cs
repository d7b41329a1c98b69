/*
 * Print settings: a named configuration with a device, a paper size and two default flags.
 * PrinterInfo describes the device and prints as "Name (ConnectionType - Port)" in lists.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Security;

namespace SelraNor.Models
{
    public class PrinterModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public PrinterInfo Printer { get; set; }
        public string PaperSize { get; set; }
        public bool IsDefaultService {get;set;}
        public bool IsDefaultCombo {get;set;}
    }
    public class PrinterInfo
    {
        public string Name { get; set; }
        public string Port { get; set; }
        public string ConnectionType { get; set; }

        public override string ToString()
        {
            return $"{Name} ({ConnectionType} - {Port})";
        }
    }
}
