/*
 * Builds a report window for a date-time range chosen in two date pickers and two time pickers.
 * The constructor fills default pickers, calls GetData, sets the window as its own DataContext and
 * loads the category filter list. GetData zeroes and re-sums the money totals from transactions,
 * storage transactions and vouchers, then hands the same range to GetProductData. GetProductData
 * rebuilds the per-product rows in Products and the Product_Total* sums, filtered by the shared
 * categoryId field. The category combo sets categoryId and reruns only GetProductData. Every bound
 * property raises PropertyChanged so the bound view refreshes as values accumulate.
 */
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Enums;
using SelraNor.Helpers;
using SelraNor.Models;
using LiveCharts;
using LiveCharts.Wpf;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelraNor.Views.Options
{
    /// <summary>
    /// Interaction logic for ProductReportForm.xaml
    /// </summary>
    public partial class ProductReportForm : Window, INotifyPropertyChanged
    {
        public SeriesCollection SeriesCollection { get; set; }
        public ObservableCollection<string> Labels { get; set; }
        /// <summary>
        /// Formats chart values with "N0", which gives group separators and no decimal places, so
        /// 1234567.8 shows as 1,234,568 under an English culture.
        /// </summary>
        public Func<double, string> Formatter { get; set; }
        public ObservableCollection<TempProductModel> Products { get; set; }
        public ObservableCollection<Category> Categories { get; set; }

        /// <summary>
        /// Money totals for the range. Each is reset to zero and then built up with += in GetData,
        /// so every search starts from a clean sum.
        /// </summary>
        private decimal _in = 0;
        public decimal In
        {
            get => _in;
            set
            {
                _in = value;
                NotifyPropertyChanged();
            }
        }

        private decimal _out = 0;
        public decimal Out
        {
            get => _out;
            set
            {
                _out = value;
                NotifyPropertyChanged();
            }
        }

        private decimal _revenue = 0;
        public decimal Revenue
        {
            get => _revenue;
            set
            {
                _revenue = value;
                NotifyPropertyChanged();
            }
        }

        private decimal _receipt = 0;
        public decimal Receipt
        {
            get => _receipt;
            set
            {
                _receipt = value;
                NotifyPropertyChanged();
            }
        }

        private decimal _payment = 0;
        public decimal Payment
        {
            get => _payment;
            set
            {
                _payment = value;
                NotifyPropertyChanged();
            }
        }

        private decimal _soldPrice = 0;
        public decimal SoldPrice
        {
            get => _soldPrice;
            set
            {
                _soldPrice = value;
                NotifyPropertyChanged();
            }
        }

        private decimal _comboPrice = 0;
        public decimal ComboPrice
        {
            get => _comboPrice;
            set
            {
                _comboPrice = value;
                NotifyPropertyChanged();
            }
        }

        private decimal _importPrice = 0;
        public decimal ImportPrice
        {
            get => _importPrice;
            set
            {
                _importPrice = value;
                NotifyPropertyChanged();
            }
        }

        private decimal _exportPrice = 0;
        public decimal ExportPrice
        {
            get => _exportPrice;
            set
            {
                _exportPrice = value;
                NotifyPropertyChanged();
            }
        }

        private decimal _totalReceipt = 0;
        public decimal TotalReceipt
        {
            get => _totalReceipt;
            set
            {
                _totalReceipt = value;
                NotifyPropertyChanged();
            }
        }

        private decimal _totalPayment = 0;
        public decimal TotalPayment
        {
            get => _totalPayment;
            set
            {
                _totalPayment = value;
                NotifyPropertyChanged();
            }
        }

        private decimal _lostPromotionValue = 0;
        public decimal LostPromotionValue
        {
            get => _lostPromotionValue;
            set
            {
                _lostPromotionValue = value;
                NotifyPropertyChanged();
            }
        }

        private decimal _totalRevenue = 0;
        public decimal TotalRevenue
        {
            get => _totalRevenue;
            set
            {
                _totalRevenue = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Quantity totals over the product rows that GetProductData keeps. They are doubles
        /// because product quantities and ingredient amounts are doubles.
        /// </summary>
        private double _product_totalImportQuantity = 0;
        public double Product_TotalImportQuantity
        {
            get => _product_totalImportQuantity;
            set
            {
                _product_totalImportQuantity = value;
                NotifyPropertyChanged();
            }
        }

        private double _product_totalExportQuantity = 0;
        public double Product_TotalExportQuantity
        {
            get => _product_totalExportQuantity;
            set
            {
                _product_totalExportQuantity = value;
                NotifyPropertyChanged();
            }
        }

        private double _product_totalSoldQuantity = 0;
        public double Product_TotalSoldQuantity
        {
            get => _product_totalSoldQuantity;
            set
            {
                _product_totalSoldQuantity = value;
                NotifyPropertyChanged();
            }
        }

        private double _product_totalIncludedQuantity = 0;
        public double Product_TotalIncludedQuantity
        {
            get => _product_totalIncludedQuantity;
            set
            {
                _product_totalIncludedQuantity = value;
                NotifyPropertyChanged();
            }
        }

        private double _product_totalStock = 0;
        public double Product_TotalStock
        {
            get => _product_totalStock;
            set
            {
                _product_totalStock = value;
                NotifyPropertyChanged();
            }
        }

        private decimal _product_totalSoldPrice = 0;
        public decimal Product_TotalSoldPrice
        {
            get => _product_totalSoldPrice;
            set
            {
                _product_totalSoldPrice = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Category filter for GetProductData: null means rows for every category, otherwise only
        /// products whose CategoryId equals this id.
        /// </summary>
        private int? categoryId = null;

        public ProductReportForm()
        {
            // Publishes this instance through the shared StaticData holder before the window is
            // built.
            StaticData.ProductReportForm = this;

            InitializeComponent();

            // Must run after InitializeComponent, because the named picker and button fields are
            // assigned only there.
            PermissionCheck();

            Products = new ObservableCollection<TempProductModel>();

            SeriesCollection = new SeriesCollection();
            Labels = new ObservableCollection<string>();
            Formatter = value => value.ToString("N0");

            Products = new ObservableCollection<TempProductModel>();
            Categories = new ObservableCollection<Category>();

            // Default range comes from the date pickers combined with the start and end of day on
            // the time pickers; GetData later reads these values again.
            dpStartDate.SelectedDate = DateTime2.Now;
            dpEndDate.SelectedDate = DateTime2.Now;
            tpStartTime.SelectedTime = DateTime2.StartOfDay();
            tpEndTime.SelectedTime = DateTime2.EndOfDay();

            // GetData is async void and is not awaited; it runs up to its first database await and
            // then returns, so DataContext is set while the queries are still running. The bound
            // properties and the Products collection raise change events, so values filled in
            // later still reach the view.
            GetData();

            DataContext = this;

            using (var c = new DBContext())
            {
                // Only categories that are not soft-deleted (DeletedAt null) are offered in the
                // filter; adding to the bound ObservableCollection after DataContext is set
                // updates the combo.
                c.Categories.Where(x => x.DeletedAt == null).ToList().ForEach(Categories.Add);
            }
        }

        /// <summary>
        /// A user without the UPDATE action on the REPORT permission cannot change the pickers or
        /// press Search, so they see only the default range filled in by the constructor.
        /// </summary>
        private void PermissionCheck()
        {
            dpStartDate.IsEnabled = StaticData.User.HavePermission(PermissionName.REPORT, PermissionAction.UPDATE);
            dpEndDate.IsEnabled = StaticData.User.HavePermission(PermissionName.REPORT, PermissionAction.UPDATE);
            tpStartTime.IsEnabled = StaticData.User.HavePermission(PermissionName.REPORT, PermissionAction.UPDATE);
            tpEndTime.IsEnabled = StaticData.User.HavePermission(PermissionName.REPORT, PermissionAction.UPDATE);
            btnSearch.IsEnabled = StaticData.User.HavePermission(PermissionName.REPORT, PermissionAction.UPDATE);
        }

        private async void GetData()
        {
            // Fills any cleared picker with its default so the .Value reads that build startTime
            // and endTime below cannot fail on null.
            if (dpStartDate.SelectedDate == null)
                dpStartDate.SelectedDate = DateTime2.Now;

            if (dpEndDate.SelectedDate == null)
                dpEndDate.SelectedDate = DateTime2.Now;

            if (tpStartTime.SelectedTime == null)
                tpStartTime.SelectedTime = DateTime2.StartOfDay();

            if (tpEndTime.SelectedTime == null)
                tpEndTime.SelectedTime = DateTime2.EndOfDay();

            // Zeroes the totals because the loops below only add to them; a second search would
            // otherwise stack on the first.
            In = 0;
            Out = 0;
            Revenue = 0;
            Receipt = 0;
            Payment = 0;
            SoldPrice = 0;
            ComboPrice = 0;
            ImportPrice = 0;
            ExportPrice = 0;
            TotalReceipt = 0;
            TotalPayment = 0;
            TotalRevenue = 0;
            LostPromotionValue = 0;

            // Start uses millisecond 0 and end uses millisecond 998. For example, start 05
            // 00:00:00 and end 05 23:59:59 give an inclusive range from 00:00:00.000 to
            // 23:59:59.998 on that day.
            var startTime = new DateTime(dpStartDate.SelectedDate.Value.Year, dpStartDate.SelectedDate.Value.Month, dpStartDate.SelectedDate.Value.Day,
                                tpStartTime.SelectedTime.Value.Hour, tpStartTime.SelectedTime.Value.Minute, tpStartTime.SelectedTime.Value.Second, 0);
            var endTime = new DateTime(dpEndDate.SelectedDate.Value.Year, dpEndDate.SelectedDate.Value.Month, dpEndDate.SelectedDate.Value.Day,
                                            tpEndTime.SelectedTime.Value.Hour, tpEndTime.SelectedTime.Value.Minute, tpEndTime.SelectedTime.Value.Second, 998);

            using (var db = new DBContext())
            {
                // All three queries keep rows whose timestamp falls inside the range with both
                // ends inclusive. Vouchers use CreatedAt and skip soft-deleted rows.
                var transList = await db.Transactions.Where(x => startTime <= x.CreateAt && x.CreateAt <= endTime).ToListAsync();
                var storageTransList = await db.StorageTransactions.Where(x => startTime <= x.CreateAt && x.CreateAt <= endTime).ToListAsync();
                var voucherList = await db.Vouchers.Where(x => x.DeletedAt == null && startTime <= x.CreatedAt && x.CreatedAt <= endTime).ToListAsync();

                transList.ForEach(tran =>
                {
                    // Sorts each transaction into one bucket by type; types other than the four
                    // listed add nothing.
                    switch (tran.TypeId)
                    {
                        case TransactionType.Topup:
                            In += tran.Value;
                            break;

                        case TransactionType.Withdraw:
                            Out += tran.Value;
                            // A withdrawal also records its PromotionValueLost, kept separately
                            // and left out of the totals below.
                            LostPromotionValue += tran.PromotionValueLost;
                            break;

                        case TransactionType.BuyProduct:
                            SoldPrice += tran.Value;
                            break;

                        case TransactionType.BuyCombo:
                            ComboPrice += tran.Value;
                            break;
                    }
                });

                // Net top-up cash. For example, In 500 and Out 200 give Revenue 300. SoldPrice and
                // ComboPrice are shown but do not feed Revenue.
                Revenue = In - Out;

                storageTransList.ForEach(tran =>
                {
                    // Any storage transaction that is not an Import counts as export value here,
                    // while GetProductData counts only Import and Export.
                    if (tran.TypeId == TransactionType.Import)
                        ImportPrice += tran.Price;
                    else
                        ExportPrice += tran.Price;
                });

                voucherList.ForEach(voucher =>
                {
                    // Any voucher whose type is not Receipt counts as a payment.
                    if (voucher.VoucherType == VoucherType.Receipt)
                        Receipt += voucher.Amount;
                    else
                        Payment += voucher.Amount;
                });

                // Continuing the example, with ExportPrice 50 and Receipt 20 TotalReceipt is 300 +
                // 50 + 20 = 370. With ImportPrice 100 and Payment 30 TotalPayment is 130, so
                // TotalRevenue is 240.
                TotalReceipt = Revenue + ExportPrice + Receipt;
                TotalPayment = ImportPrice + Payment;
                TotalRevenue = TotalReceipt - TotalPayment;

                // Product data is loaded with the same start and end; this async void call is not
                // awaited, so GetData can finish before the product rows are filled.
                GetProductData(startTime, endTime);
            }
        }

        /// <summary>
        /// Fills Products with one row per product in the filtered categories and with movement in
        /// the range. Movements after endTime are not counted; they change Stock in the direction
        /// opposite to the movement.
        /// </summary>
        private async void GetProductData(DateTime startTime, DateTime endTime)
        {
            using (var db = new DBContext())
            {
                // Resets the product totals, which the final loop adds to with +=.
                Product_TotalImportQuantity = 0;
                Product_TotalExportQuantity = 0;
                Product_TotalSoldQuantity = 0;
                Product_TotalIncludedQuantity = 0;
                Product_TotalSoldPrice = 0;
                Product_TotalStock = 0;

                // Only the start bound is applied here. Rows after endTime are still loaded so the
                // order and storage loops can wind Stock back by them.
                var transList = await db.Transactions.Where(x => startTime <= x.CreateAt && (x.TypeId == TransactionType.BuyProduct || x.TypeId == TransactionType.BuyCombo)).ToListAsync();
                var storageTransList = await db.StorageTransactions.Where(x => startTime <= x.CreateAt).ToListAsync();
                var orderIds = transList.Select(x => x.OrderId).ToArray();
                // Loads the orders behind the sale transactions; OrderId links each transaction to
                // its order.
                var orderList = await db.Orders.Where(x => orderIds.Contains(x.Id)).ToListAsync();
                var prodList = await db.Products.ToListAsync();
                // With categoryId null the condition is true for every category; otherwise it
                // keeps only the matching one.
                var cateList = await db.Categories.Where(x => categoryId == null || x.Id == categoryId).ToListAsync();

                // This inner join applies the category filter: a product whose CategoryId matches
                // no loaded category gets no row. Stock starts from the product's GetStock value.
                var tempProdList = prodList.Join(cateList, prod => prod.CategoryId, cate => cate.Id, (prod, cate) => new TempProductModel
                {
                    Id = prod.Id,
                    Name = prod.Name,
                    CategoryId = cate.Id,
                    CategoryName = cate.Name,
                    Price = prod.Price,
                    Unit = prod.Unit,
                    Stock = prod.GetStock,
                }).ToList();

                foreach (var order in orderList)
                {
                    // Combo orders count one unit of the combo product; product orders count each
                    // detail line's Quantity.
                    if (order.OrderTypeId == OrderType.BuyCombo)
                    {
                        // A combo order with a negative ComboProductId is skipped.
                        if (order.ComboProductId < 0) continue;

                        var prod = prodList.FirstOrDefault(x => x.Id == order.ComboProductId);

                        if (prod != null)
                        {
                            // prodList holds all products, but only products with a row (in the
                            // filtered categories) collect counts; tempProd is null for the
                            // others.
                            var tempProd = tempProdList.FirstOrDefault(x => x.Id == prod.Id);

                            if (tempProd != null)
                            {
                                // Orders last updated up to endTime count as included quantity;
                                // later ones add one back to Stock, because the sale happened
                                // after the report end.
                                if (order.UpdateAt <= endTime)
                                    tempProd.QuantityIncluded += 1;
                                else
                                    tempProd.Stock += 1;
                            }

                            // GetIngredients yields pairs of ingredient product id (Key) and
                            // amount per unit (Value). For a combo each amount is added once,
                            // since the order stands for one combo.
                            if (prod.HasIngredient())
                            {
                                var prodIngrs = prod.GetIngredients();

                                prodIngrs.ForEach(ingr =>
                                {
                                    // An ingredient is counted only if it has a row, so an
                                    // ingredient outside the selected category is not counted even
                                    // when its parent product is.
                                    var p = tempProdList.FirstOrDefault(x => x.Id == ingr.Key);

                                    if (p != null)
                                    {
                                        if (order.UpdateAt <= endTime)
                                            p.QuantityIncluded += ingr.Value;
                                        else
                                            p.Stock += ingr.Value;
                                    }
                                });
                            }
                        }
                    }
                    else if (order.OrderTypeId == OrderType.BuyProduct)
                    {
                        // Order details are queried one order at a time, and synchronously inside
                        // the async method.
                        var details = db.OrderDetails.Where(x => x.OrderId == order.Id).ToList();

                        details.ForEach(detail =>
                        {
                            var prod = prodList.FirstOrDefault(x => x.Id == detail.ProductId);

                            if (prod != null)
                            {
                                var tempProd = tempProdList.FirstOrDefault(x => x.Id == prod.Id);

                                if (tempProd != null)
                                {
                                    // Sold quantity goes to QuantitySold; the same UpdateAt check
                                    // moves later sales back into Stock.
                                    if (order.UpdateAt <= endTime)
                                        tempProd.QuantitySold += detail.Quantity;
                                    else
                                        tempProd.Stock += detail.Quantity;
                                }

                                if (prod.HasIngredient())
                                {
                                    var prodIngrs = prod.GetIngredients();

                                    prodIngrs.ForEach(ingr =>
                                    {
                                        var p = tempProdList.FirstOrDefault(x => x.Id == ingr.Key);

                                        if (p != null)
                                        {
                                            if (order.UpdateAt <= endTime)
                                                p.QuantityIncluded += (ingr.Value * detail.Quantity);
                                            else
                                                p.Stock += (ingr.Value * detail.Quantity);
                                        }
                                    });
                                }
                            }
                        });
                    }
                }

                foreach (var trans in storageTransList)
                {
                    // Storage movements are split by type; types other than Import and Export are
                    // ignored here.
                    if (trans.TypeId == TransactionType.Import)
                    {
                        var prod = prodList.FirstOrDefault(x => x.Id == trans.ProductId);

                        if (prod != null)
                        {
                            var tempProd = tempProdList.FirstOrDefault(x => x.Id == prod.Id);

                            if (tempProd != null)
                            {
                                // An import after endTime is taken out of Stock and an export
                                // after endTime is added back, which undoes movements that
                                // happened after the report end.
                                if (trans.CreateAt <= endTime)
                                    tempProd.QuantityImported += trans.Quantity;
                                else
                                    tempProd.Stock -= trans.Quantity;
                            }

                            if (prod.HasIngredient())
                            {
                                var prodIngrs = prod.GetIngredients();

                                prodIngrs.ForEach(ingr =>
                                {
                                    var p = tempProdList.FirstOrDefault(x => x.Id == ingr.Key);

                                    if (p != null)
                                    {
                                        if (trans.CreateAt <= endTime)
                                            p.QuantityImported += ingr.Value * trans.Quantity;
                                        else
                                            p.Stock -= ingr.Value * trans.Quantity;
                                    }
                                });
                            }
                        }
                    }
                    else if (trans.TypeId == TransactionType.Export)
                    {
                        var prod = prodList.FirstOrDefault(x => x.Id == trans.ProductId);

                        if (prod != null)
                        {
                            var tempProd = tempProdList.FirstOrDefault(x => x.Id == prod.Id);

                            if (tempProd != null)
                            {
                                if (trans.CreateAt <= endTime)
                                    tempProd.QuantityExported += trans.Quantity;
                                else
                                    tempProd.Stock += trans.Quantity;
                            }

                            if (prod.HasIngredient())
                            {
                                var prodIngrs = prod.GetIngredients();

                                prodIngrs.ForEach(ingr =>
                                {
                                    var p = tempProdList.FirstOrDefault(x => x.Id == ingr.Key);

                                    if (p != null)
                                    {
                                        if (trans.CreateAt <= endTime)
                                            p.QuantityExported += ingr.Value * trans.Quantity;
                                        else
                                            p.Stock += ingr.Value * trans.Quantity;
                                    }
                                });
                            }
                        }
                    }
                }

                // Keeps only rows with some in-range movement; a product changed only by Stock
                // adjustments after endTime is dropped and does not count in Product_TotalStock.
                tempProdList = tempProdList.Where(x => x.QuantityImported > 0 || x.QuantityExported > 0 || x.QuantityIncluded > 0 || x.QuantitySold > 0).ToList();

                // Clears the bound collection in place rather than replacing it, so the view bound
                // to Products sees the change.
                Products.Clear();

                tempProdList.ForEach(x =>
                {
                    // Sales value uses the product's Price read in this method, not the price
                    // recorded on the orders. For example, QuantitySold 3 and Price 20000 give
                    // TotalPrice 60000.
                    x.TotalPrice = Convert.ToDecimal(x.QuantitySold) * x.Price;

                    // The totals add up only the rows kept by the filter above.
                    Product_TotalImportQuantity += x.QuantityImported;
                    Product_TotalExportQuantity += x.QuantityExported;
                    Product_TotalSoldQuantity += x.QuantitySold;
                    Product_TotalIncludedQuantity += x.QuantityIncluded;
                    Product_TotalStock += x.Stock;
                    Product_TotalSoldPrice += x.TotalPrice;

                    Products.Add(x);
                });
            }
        }

        /// <summary>
        /// Only the date parts are compared, so the same date with an end time earlier than the
        /// start time still runs the search.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            if (dpStartDate.SelectedDate != null && dpEndDate.SelectedDate != null && dpEndDate.SelectedDate < dpStartDate.SelectedDate)
            {
                // An end date before the start date shows a message and keeps the current figures
                // without reloading.
                MessageBoxCustom.Show("Thời gian kết thúc không được sớm hơn thời gian bắt đầu!");
            }
            else
            {
                GetData();
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Marking Ctrl+Tab as handled stops any further handling of that key combination
            // inside this window.
            if ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) && e.Key == Key.Tab)
            {
                e.Handled = true;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so each setter raises
        /// PropertyChanged for itself without passing a string.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// One row of the product grid. GetProductData fills the identity fields from the join and
        /// then adds quantities to QuantityImported, QuantityExported, QuantitySold,
        /// QuantityIncluded and Stock.
        /// </summary>
        public class TempProductModel : INotifyPropertyChanged
        {
            private int _id;
            public int Id
            {
                get => _id;
                set
                {
                    _id = value;
                    NotifyPropertyChanged();
                }
            }

            private string _name;
            public string Name
            {
                get => _name;
                set
                {
                    _name = value;
                    NotifyPropertyChanged();
                }
            }

            private int _categoryId;
            public int CategoryId
            {
                get => _categoryId;
                set
                {
                    _categoryId = value;
                    NotifyPropertyChanged();
                }
            }

            private string _categoryName;
            public string CategoryName
            {
                get => _categoryName;
                set
                {
                    _categoryName = value;
                    NotifyPropertyChanged();
                }
            }

            private decimal _price;
            public decimal Price
            {
                get => _price;
                set
                {
                    _price = value;
                    NotifyPropertyChanged();
                }
            }

            private string _unit;
            public string Unit
            {
                get => _unit;
                set
                {
                    _unit = value;
                    NotifyPropertyChanged();
                }
            }

            private double _quantityImported;
            public double QuantityImported
            {
                get => _quantityImported;
                set
                {
                    _quantityImported = value;
                    NotifyPropertyChanged();
                }
            }

            private double _quantityExported;
            public double QuantityExported
            {
                get => _quantityExported;
                set
                {
                    _quantityExported = value;
                    NotifyPropertyChanged();
                }
            }

            private double _quantitySold;
            public double QuantitySold
            {
                get => _quantitySold;
                set
                {
                    _quantitySold = value;
                    NotifyPropertyChanged();
                }
            }

            /// <summary>
            /// Quantity used inside combos or as ingredients of sold, imported or exported
            /// products, as counted in GetProductData.
            /// </summary>
            private double _quantityIncluded;
            public double QuantityIncluded
            {
                get => _quantityIncluded;
                set
                {
                    _quantityIncluded = value;
                    NotifyPropertyChanged();
                }
            }

            private decimal _totalPrice;
            public decimal TotalPrice
            {
                get => _totalPrice;
                set
                {
                    _totalPrice = value;
                    NotifyPropertyChanged();
                }
            }

            /// <summary>
            /// Begins as the product's GetStock value and is moved opposite to each counted
            /// movement later than endTime.
            /// </summary>
            private double _stock;
            public double Stock
            {
                get => _stock;
                set
                {
                    _stock = value;
                    NotifyPropertyChanged();
                }
            }

            private double _product_totalImportQuantity = 0;
            public double Product_TotalImportQuantity
            {
                get => _product_totalImportQuantity;
                set
                {
                    _product_totalImportQuantity = value;
                    NotifyPropertyChanged();
                }
            }

            private double _product_totalExportQuantity = 0;
            public double Product_TotalExportQuantity
            {
                get => _product_totalExportQuantity;
                set
                {
                    _product_totalExportQuantity = value;
                    NotifyPropertyChanged();
                }
            }

            private double _product_totalSoldQuantity = 0;
            public double Product_TotalSoldQuantity
            {
                get => _product_totalSoldQuantity;
                set
                {
                    _product_totalSoldQuantity = value;
                    NotifyPropertyChanged();
                }
            }

            private double _product_totalIncludedQuantity = 0;
            public double Product_TotalIncludedQuantity
            {
                get => _product_totalIncludedQuantity;
                set
                {
                    _product_totalIncludedQuantity = value;
                    NotifyPropertyChanged();
                }
            }

            private double _product_totalStock = 0;
            public double Product_TotalStock
            {
                get => _product_totalStock;
                set
                {
                    _product_totalStock = value;
                    NotifyPropertyChanged();
                }
            }

            private decimal _product_totalSoldPrice = 0;
            public decimal Product_TotalSoldPrice
            {
                get => _product_totalSoldPrice;
                set
                {
                    _product_totalSoldPrice = value;
                    NotifyPropertyChanged();
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Recomputes the range exactly as GetData does and reloads only product data; the money
        /// totals keep their last values.
        /// </summary>
        private void cbProductCategoryFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dpStartDate.SelectedDate == null)
                dpStartDate.SelectedDate = DateTime2.Now;

            if (dpEndDate.SelectedDate == null)
                dpEndDate.SelectedDate = DateTime2.Now;

            if (tpStartTime.SelectedTime == null)
                tpStartTime.SelectedTime = DateTime2.StartOfDay();

            if (tpEndTime.SelectedTime == null)
                tpEndTime.SelectedTime = DateTime2.EndOfDay();

            var startTime = new DateTime(dpStartDate.SelectedDate.Value.Year, dpStartDate.SelectedDate.Value.Month, dpStartDate.SelectedDate.Value.Day,
                                tpStartTime.SelectedTime.Value.Hour, tpStartTime.SelectedTime.Value.Minute, tpStartTime.SelectedTime.Value.Second, 0);
            var endTime = new DateTime(dpEndDate.SelectedDate.Value.Year, dpEndDate.SelectedDate.Value.Month, dpEndDate.SelectedDate.Value.Day,
                                            tpEndTime.SelectedTime.Value.Hour, tpEndTime.SelectedTime.Value.Minute, tpEndTime.SelectedTime.Value.Second, 998);

            // SelectedIndex below zero (no selection) clears the filter. Otherwise SelectedValue
            // is unboxed to int, so the combo's selected value must be an int category id.
            if (cbProductCategoryFilter.SelectedIndex < 0)
                categoryId = null;
            else
                categoryId = (int)cbProductCategoryFilter.SelectedValue;

            // Like GetData, this starts GetProductData without awaiting it.
            GetProductData(startTime, endTime);
        }
    }
}
