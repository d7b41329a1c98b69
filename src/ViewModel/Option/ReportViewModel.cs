/*
 * Holds bindable values for a report screen: a LiveCharts series collection with its axis labels
 * and label formatter, money totals, product quantity totals, and product and category lists.
 * Every scalar property raises a change notification when set. The constructor assigns nothing, so
 * the collections and Formatter stay null and the numbers stay zero until other code sets them.
 */
using SelraNor.Classes;
using SelraNor.Enums;
using SelraNor.Helpers;
using SelraNor.ViewModel;
using SelraNor.Models;
using static SelraNor.Views.Options.ReportForm;
using LiveCharts;
using System;
using System.Collections.ObjectModel;

namespace SelraNor.ViewModel.Option
{
    internal class ReportViewModel : BaseViewModel
    {
        /// <summary>
        /// SeriesCollection, Labels, Formatter, Products and Categories are plain auto-properties
        /// that raise no change notification. Replacing one of them after the view has bound does
        /// not reach the view, whereas adding items to an existing ObservableCollection does.
        /// Formatter maps a numeric chart value to its label text.
        /// </summary>
        public SeriesCollection SeriesCollection { get; set; }
        public ObservableCollection<string> Labels { get; set; }
        public Func<double, string> Formatter { get; set; }

        /// <summary>
        /// Money figures use decimal for exact currency arithmetic, while the product quantities
        /// below use double.
        /// </summary>
        private decimal _in = 0;
        public decimal In { get => _in; set { _in = value; OnPropertyChanged(nameof(In)); } }

        private decimal _out = 0;
        public decimal Out { get => _out; set { _out = value; OnPropertyChanged(nameof(Out)); } }

        private decimal _revenue = 0;
        public decimal Revenue { get => _revenue; set { _revenue = value; OnPropertyChanged(nameof(Revenue)); } }

        private decimal _receipt = 0;
        public decimal Receipt { get => _receipt; set { _receipt = value; OnPropertyChanged(nameof(Receipt)); } }

        private decimal _payment = 0;
        public decimal Payment { get => _payment; set { _payment = value; OnPropertyChanged(nameof(Payment)); } }


        private decimal _soldPrice = 0;
        public decimal SoldPrice { get => _soldPrice; set { _soldPrice = value; OnPropertyChanged(nameof(SoldPrice)); } }

        private decimal _comboPrice = 0;
        public decimal ComboPrice { get => _comboPrice; set { _comboPrice = value; OnPropertyChanged(nameof(ComboPrice)); } }

        private decimal _importPrice = 0;
        public decimal ImportPrice { get => _importPrice; set { _importPrice = value; OnPropertyChanged(nameof(ImportPrice)); } }

        private decimal _exportPrice = 0;
        public decimal ExportPrice { get => _exportPrice; set { _exportPrice = value; OnPropertyChanged(nameof(ExportPrice)); } }

        private decimal _totalReceipt = 0;
        public decimal TotalReceipt { get => _totalReceipt; set { _totalReceipt = value; OnPropertyChanged(nameof(TotalReceipt)); } }

        private decimal _totalPayment = 0;
        public decimal TotalPayment { get => _totalPayment; set { _totalPayment = value; OnPropertyChanged(nameof(TotalPayment)); } }

        private decimal _lostPromotionValue = 0;
        public decimal LostPromotionValue { get => _lostPromotionValue; set { _lostPromotionValue = value; OnPropertyChanged(nameof(LostPromotionValue)); } }


        private decimal _totalRevenue = 0;
        public decimal TotalRevenue { get => _totalRevenue; set { _totalRevenue = value; OnPropertyChanged(nameof(TotalRevenue)); } }

        /// <summary>
        /// TempProductModel comes from the nested types of ReportForm, which the using static
        /// import brings into scope.
        /// </summary>
        public ObservableCollection<TempProductModel> Products { get; set; }

        /// <summary>
        /// Quantity totals are doubles, so fractional quantities can be represented.
        /// </summary>
        private double _product_totalImportQuantity = 0;
        public double Product_TotalImportQuantity { get => _product_totalImportQuantity; set { _product_totalImportQuantity = value; OnPropertyChanged(nameof(Product_TotalImportQuantity)); } }

        private double _product_totalExportQuantity = 0;
        public double Product_TotalExportQuantity { get => _product_totalExportQuantity; set { _product_totalExportQuantity = value; OnPropertyChanged(nameof(Product_TotalExportQuantity)); } }

        private double _product_totalSoldQuantity = 0;
        public double Product_TotalSoldQuantity { get => _product_totalSoldQuantity; set { _product_totalSoldQuantity = value; OnPropertyChanged(nameof(Product_TotalSoldQuantity)); } }

        private double _product_totalIncludedQuantity = 0;
        public double Product_TotalIncludedQuantity { get => _product_totalIncludedQuantity; set { _product_totalIncludedQuantity = value; OnPropertyChanged(nameof(Product_TotalIncludedQuantity)); } }

        private double _product_totalStock = 0;
        public double Product_TotalStock { get => _product_totalStock; set { _product_totalStock = value; OnPropertyChanged(nameof(Product_TotalStock)); } }

        /// <summary>
        /// Unlike the other product totals, this one is money, so it is a decimal.
        /// </summary>
        private decimal _product_totalSoldPrice = 0;
        public decimal Product_TotalSoldPrice { get => _product_totalSoldPrice; set { _product_totalSoldPrice = value; OnPropertyChanged(nameof(Product_TotalSoldPrice)); } }

        public ObservableCollection<Category> Categories { get; set; }
        public ReportViewModel()
        {
            
        }
    }
}
