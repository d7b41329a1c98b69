/*
 * Shows the printers saved in the application configuration together with each one's current
 * status. RefreshPrinters loads the configuration on a worker thread and then switches to the UI
 * thread through the Dispatcher to rebuild the bound collection. This matters because an
 * ObservableCollection bound to WPF controls must be changed on its dispatcher thread.
 */
using SelraNor.Helpers;
using SelraNor.Models;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SelraNor.Views.PrinterManagement
{
    /// <summary>
    /// Interaction logic for SelectPrinterForm.xaml
    /// </summary>
    public partial class SelectPrinterForm : Window
    {
        public ObservableCollection<TempPrinterModel> Printers { get; set; }
        
        public SelectPrinterForm()
        {
            InitializeComponent();
            this.DataContext = this;

            // Created before RefreshPrinters runs, so the background work always has a collection
            // to clear and fill.
            this.Printers = new ObservableCollection<TempPrinterModel>();

            RefreshPrinters();
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Returns as soon as the task is queued, and the list is filled later. Clearing before
        /// re-adding means repeated calls replace the rows instead of appending to them.
        /// </summary>
        public void RefreshPrinters()
        {
            Task.Run(() =>
            {
                AppConfig config = ConfigHelper.Load();

                this.Dispatcher.Invoke(() =>
                {
                    Printers.Clear();
                    foreach(var pm in config.Printers)
                    {
                        // GetPrinterStatus runs inside the dispatcher callback, so every status
                        // query executes on the UI thread.
                        Printers.Add(new TempPrinterModel
                        {
                            Id = pm.Id,
                            Name = pm.Name,
                            Printer = pm.Printer,
                            Status = PrintersHelper.GetPrinterStatus(pm.Printer.Name)
                        });
                    }
                });
            });
        }
    }

    /// <summary>
    /// Display row for the list. It holds the stored entry's Id, name and printer, plus a status
    /// string taken at refresh time.
    /// </summary>
    public class TempPrinterModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public PrinterInfo Printer { get; set; }
        public string Status { get; set; }
    }
}
