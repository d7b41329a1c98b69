/*
 * Manages the printers kept in the configuration that ConfigHelper loads and saves, showing each
 * one as a TempModel row in the Printers collection, with the form as its own DataContext. Add and
 * Edit open modal forms owned by this window and refresh the list once they close. Delete asks for
 * confirmation, then removes the entry by Id from freshly loaded configuration and saves it.
 * RefreshPrinters loads the configuration on a worker thread and rebuilds the collection on the UI
 * thread, reading each printer's current status as it goes.
 */
using SelraNor.Enums;
using SelraNor.Helpers;
using SelraNor.Models;
using SelraNor.Views.PrinterManagement;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using TextHelper;

namespace SelraNor.Views
{
    /// <summary>
    /// One display row copied from a configuration entry, plus a Status text that is filled in only
    /// when the row is built.
    /// </summary>
    public class TempModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public PrinterInfo Printer { get; set; }
        public string PaperSize { get; set; }
        public string Status { get; set; }
        public bool IsDefaultService { get; set; }
        public bool IsDefaultCombo { get; set; }
    }

    /// <summary>
    /// Interaction logic for PrinterManagementForm.xaml
    /// </summary>
    public partial class PrinterManagementForm : Window
    {
        public ObservableCollection<TempModel> Printers { get; set; }
        public PrinterManagementForm()
        {
            InitializeComponent();
            this.DataContext = this;
            Printers = new ObservableCollection<TempModel>();

            RefreshPrinters();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            var form = new AddPrinterForm();
            form.Owner = this;
            form.ShowDialog();
            RefreshPrinters();
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // A button inside a row carries that row's TempModel as its DataContext; otherwise the
            // grid's selected item is used, and with neither nothing happens.
            var selectedPrinter = (sender as FrameworkElement)?.DataContext as TempModel ?? dgPrinter.SelectedItem as TempModel;
            if (selectedPrinter == null) return;
            // The edit form gets a new PrinterModel copied from the row, so it never works on the
            // displayed object; Status is not copied.
            var printerModel = new PrinterModel
            {
                Id = selectedPrinter.Id,
                Name = selectedPrinter.Name,
                Printer = selectedPrinter.Printer,
                PaperSize = selectedPrinter.PaperSize,
                IsDefaultService = selectedPrinter.IsDefaultService,
                IsDefaultCombo = selectedPrinter.IsDefaultCombo,
            };

            var form = new EditPrinterForm(printerModel);
            form.Owner = this;
            form.ShowDialog();
            // Refreshes whether or not the edit was saved, reloading the rows from configuration.
            RefreshPrinters();
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            var selectedPrinter = (sender as FrameworkElement)?.DataContext as TempModel ?? dgPrinter.SelectedItem as TempModel;
            if (selectedPrinter == null) return;
            var result = MessageBoxCustom.Show($"Bạn có chắc chắn muốn xóa máy in '{selectedPrinter.Name}' không?", "Xác nhận xóa", MessageDialogButtonType.YesNo);
            if (result == true)
            {
                var config = ConfigHelper.Load();
                // Matches by Id in configuration reloaded from storage, not in the grid's copies,
                // and the change takes effect only through the Save call below.
                var printerModel = config.Printers.FirstOrDefault(p => p.Id == selectedPrinter.Id);
                config.Printers.Remove(printerModel);

                ConfigHelper.Save(config);
                
                RefreshPrinters();
            }
        }

        public void RefreshPrinters()
        {
            // Not awaited, so this method returns before the list is rebuilt; the configuration
            // loads off the UI thread.
            Task.Run(() =>
            {
                var config = ConfigHelper.Load();
                // The bound collection is changed only inside Invoke, on the UI thread, because
                // the grid observes it.
                Dispatcher.Invoke(() =>
                {
                    Printers.Clear();
                    foreach (var item in config.Printers)
                    {
                        Printers.Add(new TempModel()
                        {
                            Id = item.Id,
                            Name = item.Name,
                            Printer = item.Printer,
                            PaperSize = item.PaperSize,
                            Status = PrintersHelper.GetPrinterStatus(item.Printer.Name),
                            IsDefaultService = item.IsDefaultService,
                            IsDefaultCombo = item.IsDefaultCombo
                        });
                    }
                });
            });
        }
    }
}
