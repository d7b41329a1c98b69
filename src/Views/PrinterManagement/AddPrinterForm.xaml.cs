/*
 * Collects a display name, a system printer, a paper size and a default-service flag, and adds
 * them to the saved application configuration as a new printer entry. The constructor fills the
 * bindable printer list from PrintersHelper. The add handler reloads the configuration, builds the
 * entry and saves the configuration back, so each click works on a fresh copy of the stored
 * settings.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SelraNor.Helpers;
using SelraNor.Models;

namespace SelraNor.Views.PrinterManagement
{
    /// <summary>
    /// Interaction logic for AddPrinterForm.xaml
    /// </summary>
    public partial class AddPrinterForm : Window
    {
        /// <summary>
        /// Source for the printer combo box through DataContext. It is filled once in the
        /// constructor, so printers installed later only appear when the window is reopened.
        /// </summary>
        public ObservableCollection<PrinterInfo> Printers { get; set; }

        public AddPrinterForm()
        {
            InitializeComponent();
            this.DataContext = this;
            this.Printers = new ObservableCollection<PrinterInfo>(PrintersHelper.GetPrinters());
            // 58mm is preselected so the paper size always has a value. The add handler treats any
            // state other than a checked 58mm button as 80mm.
            this.rb58mm.IsChecked = true;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            string name = this.txtName.Text.Trim();
            var selectedPrinter = this.cbPrinters.SelectedItem as PrinterInfo;

            if(string.IsNullOrEmpty(name) || selectedPrinter == null)
            {
                MessageBoxCustom.Show("Vui lòng đầy đủ thông tin.", "Lỗi");
            }
            else
            {
                AppConfig appConfig = ConfigHelper.Load();

                // New ids continue from the largest stored id, not from the count. With ids 1, 2
                // and 5 the next id is 6, and an empty list starts at 1.
                int id = appConfig.Printers.Count > 0 ? appConfig.Printers.Max(p => p.Id) + 1 : 1;
                // Copies only the name, port and connection type into a new PrinterInfo instead of
                // storing the combo-box item itself.
                PrinterInfo printer = new PrinterInfo()
                {
                    Name = selectedPrinter.Name,
                    Port = selectedPrinter.Port,
                    ConnectionType = selectedPrinter.ConnectionType
                };
                PrinterModel newPrinter = new PrinterModel()
                {
                    Id = id,
                    Name = name,
                    Printer = printer,
                    PaperSize = this.rb58mm.IsChecked == true ? "58mm" : "80mm",
                    IsDefaultService = this.chkIsDefaultService.IsChecked == true
                };
                appConfig.Printers.Add(newPrinter);

                // Writes back the whole configuration, including entries this form did not touch.
                ConfigHelper.Save(appConfig);
                MessageBoxCustom.Show("Thêm máy in thành công.", "Thành công");
                this.Close();
            }
        }
    }
}
