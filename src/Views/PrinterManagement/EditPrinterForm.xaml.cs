/*
 * Lets the user change a saved printer entry: its name, system printer, paper size and
 * default-service flag. The model passed in only seeds the controls in Window_Loaded and supplies
 * the Id. The update handler reloads the configuration, finds the stored entry with that Id,
 * overwrites its fields and saves. The passed instance itself is never modified.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using SelraNor.Helpers;
using SelraNor.Models;

namespace SelraNor.Views.PrinterManagement
{
    /// <summary>
    /// Interaction logic for EditPrinterForm.xaml
    /// </summary>
    public partial class EditPrinterForm : Window
    {
        /// <summary>
        /// Entry being edited. It is read only for its initial values and its Id.
        /// </summary>
        PrinterModel _printer;
        public ObservableCollection<PrinterInfo> Printers { get; set; }

        public EditPrinterForm(PrinterModel printer)
        {
            InitializeComponent();

            this.DataContext = this;

            this._printer = printer;
            this.Printers = new ObservableCollection<PrinterInfo>(PrintersHelper.GetPrinters());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtName.Text = _printer.Name;
            if(_printer.Printer != null)
            {
                // Matches by name against the printers installed now. If the saved printer is
                // gone, nothing is selected, and the update is refused until a printer is picked.
                var currPrinter = this.Printers.FirstOrDefault(p => p.Name == _printer.Printer.Name);
                if(currPrinter != null)
                {
                    this.cbPrinters.SelectedItem = currPrinter;
                }
            }

            // A paper size other than these two leaves both radio buttons unchecked. Saving then
            // stores 80mm, because only a checked 58mm button yields 58mm.
            if (_printer.PaperSize == "58mm") this.rb58mm.IsChecked = true;
            else if (_printer.PaperSize == "80mm") this.rb80mm.IsChecked = true;

            this.chkIsDefaultService.IsChecked = _printer.IsDefaultService;
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            string name = this.txtName.Text.Trim();
            var printer = this.cbPrinters.SelectedItem as PrinterInfo;
            bool isDefaultService = this.chkIsDefaultService.IsChecked.GetValueOrDefault();
            string paperSize = this.rb58mm.IsChecked.GetValueOrDefault() ? "58mm" : "80mm";

            if (string.IsNullOrEmpty(name) || printer == null)
            {
                MessageBoxCustom.Show("Vui lòng đầy đủ thông tin.", "Lỗi");
            }
            else
            {
                AppConfig appConfig = ConfigHelper.Load();
                // Looks up the entry by Id in a freshly loaded configuration, so other entries
                // saved since the form opened are kept. Only this entry's fields are replaced.
                var filteredPrinter = appConfig.Printers.FirstOrDefault(p => p.Id == this._printer.Id);

                filteredPrinter.Name = name;
                // Unlike the add form, this stores the selected PrinterInfo object from the list
                // directly.
                filteredPrinter.Printer = printer;
                filteredPrinter.PaperSize = paperSize;
                filteredPrinter.IsDefaultService = this.chkIsDefaultService.IsChecked.GetValueOrDefault();

                ConfigHelper.Save(appConfig);
                MessageBoxCustom.Show("Cập nhật thành công", "Cập nhật");
                this.Close();
            }
        }
    }
}
