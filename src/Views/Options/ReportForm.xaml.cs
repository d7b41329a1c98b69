/*
 * Builds a report window with three parts for a chosen date and time range: money totals, a
 * running-total line chart, and a per-product quantity table. GetData reads the range from the
 * pickers and sums transactions, storage transactions and vouchers into the money properties. It
 * then hands the same range to GetProductData and the loaded lists to GetChartData. GetChartData
 * buckets those lists by day or by hour through ParseData. GetProductData queries again from the
 * range start onward, so it can both count movements inside the range and roll current stock back
 * to the range end. Every bound value raises PropertyChanged, so the window updates as the totals
 * accumulate.
 */
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Enums;
using SelraNor.Helpers;
using SelraNor.Models;
using LiveCharts;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelraNor.Views.Options
{
    /// <summary>
    /// Interaction logic for ReportForm.xaml
    /// </summary>
    public partial class ReportForm : Window, INotifyPropertyChanged
    {
        #region Define Property
        /// <summary>
        /// Money totals filled by GetData; each starts at zero and is reset there before a new sum.
        /// </summary>
        private decimal _in = 0;
        private decimal _out = 0;
        private decimal _revenue = 0;
        private decimal _receipt = 0;
        private decimal _payment = 0;
        private decimal _soldPrice = 0;
        private decimal _comboPrice = 0;
        private decimal _importPrice = 0;
        private decimal _exportPrice = 0;
        private decimal _totalReceipt = 0;
        private decimal _totalPayment = 0;
        private decimal _lostPromotionValue = 0;
        private decimal _totalRevenue = 0;
        /// <summary>
        /// Quantity and price totals for the product table, rebuilt by each GetProductData run.
        /// </summary>
        private double _product_totalImportQuantity = 0;
        private double _product_totalExportQuantity = 0;
        private double _product_totalSoldQuantity = 0;
        private double _product_totalIncludedQuantity = 0;
        private double _product_totalStock = 0;
        private decimal _product_totalSoldPrice = 0;
        /// <summary>
        /// Category filter for GetProductData; null means products of every category are kept.
        /// </summary>
        private int? categoryId = null;
        /// <summary>
        /// Biểu đồ doanh thu
        /// </summary>
        public SeriesCollection SeriesCollection { get; set; }
        /// <summary>
        /// Nhãn thời gian của biểu đồ
        /// </summary>
        public ObservableCollection<string> Labels { get; set; }
        /// <summary>
        /// Formats chart values with thousands separators and no decimals, for example 1234567.8
        /// shows as 1,234,568 under an invariant-style culture.
        /// </summary>
        public Func<double, string> Formatter { get; set; }
        /// <summary>
        /// Tổng thu
        /// </summary>
        public decimal In
        {
            get => _in;
            set
            {
                // Each assignment raises a change notification, including every += in GetData's
                // loops, so the bound figure refreshes once per record summed.
                _in = value;
                NotifyPropertyChanged("In");
            }
        }
        /// <summary>
        /// Tổng chi
        /// </summary>
        public decimal Out
        {
            get => _out;
            set
            {
                _out = value;
                NotifyPropertyChanged("Out");
            }
        }
        /// <summary>
        /// Doanh thu
        /// </summary>
        public decimal Revenue
        {
            get => _revenue;
            set
            {
                _revenue = value;
                NotifyPropertyChanged("Revenue");
            }
        }
        /// <summary>
        /// Thu khác
        /// </summary>
        public decimal Receipt
        {
            get => _receipt;
            set
            {
                _receipt = value;
                NotifyPropertyChanged("Receipt");
            }
        }
        /// <summary>
        /// Chi khác
        /// </summary>
        public decimal Payment
        {
            get => _payment;
            set
            {
                _payment = value;
                NotifyPropertyChanged("Payment");
            }
        }
        /// <summary>
        /// Tiền bán hàng
        /// </summary>
        public decimal SoldPrice
        {
            get => _soldPrice;
            set
            {
                _soldPrice = value;
                NotifyPropertyChanged("SoldPrice");
            }
        }
        /// <summary>
        /// Tiền bán theo combo
        /// </summary>
        public decimal ComboPrice
        {
            get => _comboPrice;
            set
            {
                _comboPrice = value;
                NotifyPropertyChanged("ComboPrice");
            }
        }
        /// <summary>
        /// Tiền nhập hàng
        /// </summary>
        public decimal ImportPrice
        {
            get => _importPrice;
            set
            {
                _importPrice = value;
                NotifyPropertyChanged("ImportPrice");
            }
        }
        /// <summary>
        /// Tiền hàng xuất
        /// </summary>
        public decimal ExportPrice
        {
            get => _exportPrice;
            set
            {
                _exportPrice = value;
                NotifyPropertyChanged("ExportPrice");
            }
        }
        /// <summary>
        /// Tổng thu
        /// </summary>
        public decimal TotalReceipt
        {
            get => _totalReceipt;
            set
            {
                _totalReceipt = value;
                NotifyPropertyChanged("TotalReceipt");
            }
        }
        /// <summary>
        /// Tổng chi
        /// </summary>
        public decimal TotalPayment
        {
            get => _totalPayment;
            set
            {
                _totalPayment = value;
                NotifyPropertyChanged("TotalPayment");
            }
        }
        /// <summary>
        /// Tiền khuyến mãi
        /// </summary>
        public decimal LostPromotionValue
        {
            get => _lostPromotionValue;
            set
            {
                _lostPromotionValue = value;
                NotifyPropertyChanged("LostPromotionValue");
            }
        }
        /// <summary>
        /// Tổng số tiền 
        /// </summary>
        public decimal TotalRevenue
        {
            get => _totalRevenue;
            set
            {
                _totalRevenue = value;
                NotifyPropertyChanged("TotalRevenue");
            }
        }
        /// <summary>
        /// Tổng số lượng nhập
        /// </summary>
        public double Product_TotalImportQuantity
        {
            get => _product_totalImportQuantity;
            set
            {
                _product_totalImportQuantity = value;
                NotifyPropertyChanged("Product_TotalImportQuantity");
            }
        }
        /// <summary>
        /// Tổng số lượng xuất
        /// </summary>
        public double Product_TotalExportQuantity
        {
            get => _product_totalExportQuantity;
            set
            {
                _product_totalExportQuantity = value;
                NotifyPropertyChanged("Product_TotalExportQuantity");
            }
        }
        /// <summary>
        /// Tổng số lượng bán
        /// </summary>
        public double Product_TotalSoldQuantity
        {
            get => _product_totalSoldQuantity;
            set
            {
                _product_totalSoldQuantity = value;
                NotifyPropertyChanged("Product_TotalSoldQuantity");
            }
        }
        /// <summary>
        /// Tổng số lượng tặng
        /// </summary>
        public double Product_TotalIncludedQuantity
        {
            get => _product_totalIncludedQuantity;
            set
            {
                _product_totalIncludedQuantity = value;
                NotifyPropertyChanged("Product_TotalIncludedQuantity");
            }
        }
        /// <summary>
        /// Tổng tồn kho
        /// </summary>
        public double Product_TotalStock
        {
            get => _product_totalStock;
            set
            {
                _product_totalStock = value;
                NotifyPropertyChanged("Product_TotalStock");
            }
        }
        /// <summary>
        /// Tổng tiền đã bán
        /// </summary>
        public decimal Product_TotalSoldPrice
        {
            get => _product_totalSoldPrice;
            set
            {
                _product_totalSoldPrice = value;
                NotifyPropertyChanged("Product_TotalSoldPrice");
            }
        }
        /// <summary>
        /// Rows of the product table, cleared and refilled by GetProductData.
        /// </summary>
        public ObservableCollection<TempProductModel> Products { get; set; }
        /// <summary>
        /// Filled once in the constructor with categories whose DeletedAt is empty; the category
        /// filter reads its SelectedValue as an int Id.
        /// </summary>
        public ObservableCollection<Category> Categories { get; set; }
        #endregion
        public ReportForm()
        {
            // Registers this window in StaticData for the life of the window; Window_Closed clears
            // it again.
            StaticData.ReportForm = this;
            InitializeComponent();
            // Runs after InitializeComponent because it sets IsEnabled on the pickers and the
            // search button, which must exist by then.
            PermissionCheck();
            SeriesCollection = new SeriesCollection();
            Labels = new ObservableCollection<string>();
            Formatter = value => string.Format("{0:N0}", value);
            Products = new ObservableCollection<TempProductModel>();
            Categories = new ObservableCollection<Category>();
            // Defaults the range to the current date, with the times set to DateTime2's start and
            // end of day.
            dpStartDate.SelectedDate = DateTime2.Now;
            dpEndDate.SelectedDate = DateTime2.Now;
            tpStartTime.SelectedTime = DateTime2.StartOfDay();
            tpEndTime.SelectedTime = DateTime2.EndOfDay();
            // GetData is async void and returns at its first pending await, so DataContext and the
            // category list are set before the report figures arrive.
            GetData();
            DataContext = this;
            using (DBContext db = new DBContext())
            {
                // Categories with a DeletedAt value are left out of the filter list.
                db.Categories.Where(x => !x.DeletedAt.HasValue).ToList().ForEach(Categories.Add);
            }
        }
        private void Window_Closed(object sender, EventArgs e)
        {
            // Drops the static reference so StaticData no longer points to a closed window.
            StaticData.ReportForm = null;
        }
        private void PermissionCheck()
        {
            // Users without the REPORT UPDATE permission cannot change the range or search, so
            // they only see the default range set in the constructor.
            dpStartDate.IsEnabled = StaticData.User.HavePermission(PermissionName.REPORT, PermissionAction.UPDATE);
            dpEndDate.IsEnabled = StaticData.User.HavePermission(PermissionName.REPORT, PermissionAction.UPDATE);
            tpStartTime.IsEnabled = StaticData.User.HavePermission(PermissionName.REPORT, PermissionAction.UPDATE);
            tpEndTime.IsEnabled = StaticData.User.HavePermission(PermissionName.REPORT, PermissionAction.UPDATE);
            btnSearch.IsEnabled = StaticData.User.HavePermission(PermissionName.REPORT, PermissionAction.UPDATE);
        }
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // Only the date parts are compared; the times on the same day are not checked here.
            // The message shown says the end time may not be earlier than the start time.
            if (dpStartDate.SelectedDate.HasValue && dpEndDate.SelectedDate.HasValue && dpEndDate.SelectedDate.Value < dpStartDate.SelectedDate.Value)
            {
                MessageBoxCustom.Show("Thời gian kết thúc không được sớm hơn thời gian bắt đầu!");
                return;

            }
            GetData();
        }
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl plus Tab flips the report type toggle; the event is marked handled so the key
            // press is not processed further.
            if ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) && e.Key == Key.Tab)
            {
                e.Handled = true;
                toggleReportType.IsChecked = !toggleReportType.IsChecked;
            }
        }
        private void cbProductCategoryFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Fills any empty picker with the same defaults the constructor uses, so the .Value
            // reads below cannot hit an empty nullable.
            if (!dpStartDate.SelectedDate.HasValue) dpStartDate.SelectedDate = DateTime2.Now;
            if (!dpEndDate.SelectedDate.HasValue) dpEndDate.SelectedDate = DateTime2.Now;
            if (!tpStartTime.SelectedTime.HasValue) tpStartTime.SelectedTime = DateTime2.StartOfDay();
            if (!tpEndTime.SelectedTime.HasValue) tpEndTime.SelectedTime = DateTime2.EndOfDay();
            // Combines the picker date with the picker time; the start gets 0 milliseconds and the
            // end 998, so records stamped after the selected end second's start still pass the <=
            // test.
            DateTime startTime = new DateTime(dpStartDate.SelectedDate.Value.Year, dpStartDate.SelectedDate.Value.Month, dpStartDate.SelectedDate.Value.Day,
                tpStartTime.SelectedTime.Value.Hour, tpStartTime.SelectedTime.Value.Minute, tpStartTime.SelectedTime.Value.Second, 0);
            DateTime endTime = new DateTime(dpEndDate.SelectedDate.Value.Year, dpEndDate.SelectedDate.Value.Month, dpEndDate.SelectedDate.Value.Day,
                tpEndTime.SelectedTime.Value.Hour, tpEndTime.SelectedTime.Value.Minute, tpEndTime.SelectedTime.Value.Second, 998);
            // A cleared selection (index -1) removes the filter. Otherwise the selected value is
            // cast to int, which needs the combo's SelectedValue to hold the category Id.
            if (cbProductCategoryFilter.SelectedIndex < 0) categoryId = null;
            else categoryId = (int)cbProductCategoryFilter.SelectedValue;
            // Only the product table is refreshed; the money totals and the chart keep the values
            // from the last GetData run.
            GetProductData(startTime, endTime);
        }
        private async void GetData()
        {
            // Empty pickers are defaulted first, so the range built below always has values.
            if (!dpStartDate.SelectedDate.HasValue) dpStartDate.SelectedDate = DateTime2.Now;
            if (!dpEndDate.SelectedDate.HasValue) dpEndDate.SelectedDate = DateTime2.Now;
            if (!tpStartTime.SelectedTime.HasValue) tpStartTime.SelectedTime = DateTime2.StartOfDay();
            if (!tpEndTime.SelectedTime.HasValue) tpEndTime.SelectedTime = DateTime2.EndOfDay();
            // All totals are zeroed because the loops below add to them with +=; without this a
            // second search would add onto the previous result.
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
            // Start time gets 0 milliseconds and end time 998, and both ends are compared
            // inclusively in the queries.
            DateTime startTime = new DateTime(dpStartDate.SelectedDate.Value.Year, dpStartDate.SelectedDate.Value.Month, dpStartDate.SelectedDate.Value.Day,
                tpStartTime.SelectedTime.Value.Hour, tpStartTime.SelectedTime.Value.Minute, tpStartTime.SelectedTime.Value.Second, 0);
            DateTime endTime = new DateTime(dpEndDate.SelectedDate.Value.Year, dpEndDate.SelectedDate.Value.Month, dpEndDate.SelectedDate.Value.Day,
                tpEndTime.SelectedTime.Value.Hour, tpEndTime.SelectedTime.Value.Minute, tpEndTime.SelectedTime.Value.Second, 998);
            using (DBContext db = new DBContext())
            {
                // Transactions and storage transactions are filtered only by CreateAt. Vouchers
                // are also filtered on an empty DeletedAt and use CreatedAt.
                var transList = await db.Transactions.Where(x => startTime <= x.CreateAt && x.CreateAt <= endTime).ToListAsync();
                var storageTransList = await db.StorageTransactions.Where(x => startTime <= x.CreateAt && x.CreateAt <= endTime).ToListAsync();
                var voucherList = await db.Vouchers.Where(x => !x.DeletedAt.HasValue && startTime <= x.CreatedAt && x.CreatedAt <= endTime).ToListAsync();
                transList.ForEach(tran =>
                {
                    // Only the four listed transaction types are summed; any other TypeId adds
                    // nothing.
                    switch (tran.TypeId)
                    {
                        case TransactionType.Topup: In += tran.Value; break;
                        // A withdrawal adds its value to Out and its PromotionValueLost to
                        // LostPromotionValue.
                        case TransactionType.Withdraw: Out += tran.Value; LostPromotionValue += tran.PromotionValueLost; break;
                        case TransactionType.BuyProduct: SoldPrice += tran.Value; break;
                        case TransactionType.BuyCombo: ComboPrice += tran.Value; break;
                    }
                });
                // Revenue is top-ups minus withdrawals only; SoldPrice and ComboPrice are shown
                // but take no part in Revenue or the totals below.
                Revenue = In - Out;
                storageTransList.ForEach(tran =>
                {
                    // Import storage transactions add to ImportPrice, and every other storage type
                    // adds to ExportPrice.
                    if (tran.TypeId == TransactionType.Import) ImportPrice += tran.Price;
                    else ExportPrice += tran.Price;
                });
                voucherList.ForEach(voucher =>
                {
                    // Receipt vouchers add to Receipt, and every other voucher type adds to
                    // Payment.
                    if (voucher.VoucherType == VoucherType.Receipt) Receipt += voucher.Amount;
                    else Payment += voucher.Amount;
                });
                // Example: In 500 and Out 100 give Revenue 400. With ExportPrice 50 and Receipt
                // 20, TotalReceipt is 470. With ImportPrice 200 and Payment 30, TotalPayment is
                // 230, so TotalRevenue is 240.
                TotalReceipt = Revenue + ExportPrice + Receipt;
                TotalPayment = ImportPrice + Payment;
                TotalRevenue = TotalReceipt - TotalPayment;
                // Both follow-ups reuse this range; the chart also reuses the three lists already
                // loaded, so it runs no query of its own.
                GetProductData(startTime, endTime);
                GetChartData(startTime, endTime, transList, storageTransList, voucherList);
            }
        }
        /// <summary>
        /// Fills the three chart series with running totals per bucket, using the lists GetData
        /// already filtered to the range. Bucket bounds may reach before startTime or after
        /// endTime, but records outside the range are no longer in the lists, so they add nothing.
        /// </summary>
        private void GetChartData(DateTime startTime, DateTime endTime, List<Transaction> transList, List<StorageTransaction> storageTransList, List<Voucher> voucherList)
        {
            // Clearing first keeps the three series at indexes 0, 1 and 2, which the loops below
            // write to by position.
            SeriesCollection.Clear();
            #region Create Chart
            // Series order matters: index 0 receives receipts, 1 payments and 2 net revenue.
            SeriesCollection.Add(new LiveCharts.Wpf.LineSeries
            {
                Title = "Tổng thu",
                Values = new ChartValues<double>(),
                PointGeometry = LiveCharts.Wpf.DefaultGeometries.Circle
            });
            SeriesCollection.Add(new LiveCharts.Wpf.LineSeries
            {
                Title = "Tổng chi",
                Values = new ChartValues<double>(),
                PointGeometry = LiveCharts.Wpf.DefaultGeometries.Circle
            });
            SeriesCollection.Add(new LiveCharts.Wpf.LineSeries
            {
                Title = "Thực thu",
                Values = new ChartValues<double>(),
                PointGeometry = LiveCharts.Wpf.DefaultGeometries.Circle
            });
            #endregion
            // Running sums across buckets, so each plotted point is the total from the first
            // bucket up to the current one.
            decimal tempTotalReceipt, tempTotalPayment, tempTotalRevenue;
            tempTotalReceipt = 0;
            tempTotalPayment = 0;
            tempTotalRevenue = 0;
            // A range crossing at least one date boundary is charted per day; a range inside one
            // date is charted per hour.
            if (endTime.Date.Subtract(startTime.Date).TotalDays > 0)
            {
                Labels.Clear();
                // Example: from the 1st at 10:00 to the 3rd at 18:00, the buckets start at the
                // 1st, 2nd and 3rd at midnight, giving three labels. The loop stops once a bucket
                // start is no longer before endTime.
                for (DateTime date = DateTime2.StartOfDay(startTime); date < endTime; date = date.AddDays(1))
                {
                    DateTime tempEndTime = DateTime2.EndOfDay(date);
                    Labels.Add(string.Format("{0:dd/MM/yyyy}", date));
                    // Each bucket runs from the day start to DateTime2.EndOfDay of that day, and
                    // ParseData returns that day's receipt, payment and net totals.
                    ParseData(date, tempEndTime, transList, storageTransList, voucherList, out decimal totalReceipt, out decimal totalPayment, out decimal totalRevenue);
                    tempTotalReceipt += totalReceipt;
                    tempTotalPayment += totalPayment;
                    tempTotalRevenue += totalRevenue;
                    // The cumulative value is added, not the bucket's own total, so the lines only
                    // change by each bucket's net amount. Receipts and payments never fall, since
                    // their parts are summed as non-negative totals.
                    SeriesCollection[0].Values.Add(Convert.ToDouble(tempTotalReceipt));
                    SeriesCollection[1].Values.Add(Convert.ToDouble(tempTotalPayment));
                    SeriesCollection[2].Values.Add(Convert.ToDouble(tempTotalRevenue));
                }
            }
            else
            {
                Labels.Clear();
                // Example: 08:20 to 17:30 on one date starts at 08:00 and adds hourly buckets
                // while the start is before 17:30, giving ten labels from 08:00 to 17:00.
                for (DateTime time = DateTime2.StartOfHour(startTime); time < endTime; time = time.AddHours(1))
                {
                    DateTime tempEndTime = DateTime2.EndOfHour(time);
                    Labels.Add(string.Format("{0:HH:mm}", time));
                    ParseData(time, tempEndTime, transList, storageTransList, voucherList, out decimal totalReceipt, out decimal totalPayment, out decimal totalRevenue);
                    tempTotalReceipt += totalReceipt;
                    tempTotalPayment += totalPayment;
                    tempTotalRevenue += totalRevenue;
                    SeriesCollection[0].Values.Add(Convert.ToDouble(tempTotalReceipt));
                    SeriesCollection[1].Values.Add(Convert.ToDouble(tempTotalPayment));
                    SeriesCollection[2].Values.Add(Convert.ToDouble(tempTotalRevenue));
                }
            }
        }
        /// <summary>
        /// Computes one bucket's totals with the same formulas as GetData, filtering the given
        /// lists by the inclusive window startTime to endTime. Buy-product and buy-combo
        /// transactions are not summed here, as in GetData's totals, and promotion loss is left
        /// out.
        /// </summary>
        private void ParseData(DateTime startTime, DateTime endTime, List<Transaction> transList, List<StorageTransaction> storageList, List<Voucher> voucherList, out decimal totalReceipt, out decimal totalPayment, out decimal totalRevenue)
        {
            decimal tempIn, tempOut, revenue, tempImport, tempExport, tempReceipt, tempPayment;
            tempIn = 0;
            tempOut = 0;
            revenue = 0;
            tempImport = 0;
            tempExport = 0;
            tempReceipt = 0;
            tempPayment = 0;
            // Only top-ups and withdrawals feed revenue; other transaction types are skipped.
            transList.Where(x => x.TypeId == TransactionType.Topup && startTime <= x.CreateAt && x.CreateAt <= endTime).ToList().ForEach(tran =>
            {
                tempIn += tran.Value;
            });
            transList.Where(x => x.TypeId == TransactionType.Withdraw && startTime <= x.CreateAt && x.CreateAt <= endTime).ToList().ForEach(tran =>
            {
                tempOut += tran.Value;
            });
            revenue = tempIn - tempOut;
            // As in GetData, any storage type other than Import counts as export.
            storageList.Where(x => startTime <= x.CreateAt && x.CreateAt <= endTime).ToList().ForEach(x =>
            {
                if (x.TypeId == TransactionType.Import) tempImport += x.Price;
                else tempExport += x.Price;

            });
            voucherList.Where(x => startTime <= x.CreatedAt && x.CreatedAt <= endTime).ToList().ForEach(x =>
            {
                if (x.VoucherType == VoucherType.Receipt) tempReceipt += x.Amount;
                else tempPayment += x.Amount;
            });
            // Same formulas as GetData's TotalReceipt, TotalPayment and TotalRevenue, applied to
            // the bucket only.
            totalReceipt = revenue + tempExport + tempReceipt;
            totalPayment = tempImport + tempPayment;
            totalRevenue = totalReceipt - totalPayment;
        }
        /// <summary>
        /// Builds the product table. Sales, combos, imports and exports at or before endTime are
        /// counted into the quantity columns. Those after endTime are applied in reverse to each
        /// product's current stock, so Stock ends at the stock as of endTime. Products whose
        /// ingredients are listed also pass the same movement to each ingredient, scaled by the
        /// ingredient amount.
        /// </summary>
        private async void GetProductData(DateTime startTime, DateTime endTime)
        {
            using (DBContext db = new DBContext())
            {
                // Totals are reset before the loop at the end adds each row into them with +=.
                Product_TotalImportQuantity = 0;
                Product_TotalExportQuantity = 0;
                Product_TotalSoldQuantity = 0;
                Product_TotalIncludedQuantity = 0;
                Product_TotalSoldPrice = 0;
                Product_TotalStock = 0;
                #region temp product
                // Only a lower bound on CreateAt is used, because records after endTime are still
                // needed to roll current stock back to endTime.
                var transList = await db.Transactions.Where(x => startTime <= x.CreateAt && (x.TypeId == TransactionType.BuyProduct || x.TypeId == TransactionType.BuyCombo)).ToListAsync();
                var storageTransList = await db.StorageTransactions.Where(x => startTime <= x.CreateAt).ToListAsync();
                // Order ids from the selling transactions pick which orders are loaded below.
                var orderIds = transList.Select(x => (int)x.OrderId).ToArray();
                var orderList = await db.Orders.Where(x => orderIds.Contains(x.Id)).ToListAsync();
                var prodList = await db.Products.ToListAsync();
                // With no filter every category is loaded; with one, only that category, so the
                // join below drops products of all other categories.
                var cateList = await db.Categories.Where(x => !categoryId.HasValue || x.Id == categoryId.Value).ToListAsync();
                // Inner join of products with the loaded categories. Stock starts as the product's
                // current stock from GetStock, and products without a matching category get no
                // row.
                var tempProdList = prodList.Join(cateList, prod => prod.CategoryId, cate => cate.Id, (prod, cate) => new TempProductModel
                {
                    Id = prod.Id,
                    Name = prod.Name,
                    CategoryId = cate.Id,
                    CategoryName = cate.Name,
                    Price = prod.Price,
                    Unit = prod.Unit,
                    Stock = prod.GetStock
                }).ToList();
                #endregion
                #region parse OrderList
                // Each order is split by UpdateAt against endTime, while the transactions that
                // selected the orders were filtered by CreateAt from startTime onward.
                foreach (var order in orderList)
                {
                    #region Parse Combo
                    if (order.OrderTypeId == OrderType.BuyCombo)
                    {
                        // A combo order with a negative ComboProductId is skipped entirely.
                        if (order.ComboProductId < 0) continue;
                        var prod = prodList.FirstOrDefault(x => x.Id == order.ComboProductId);
                        if (prod != null)
                        {
                            var tempProd = tempProdList.FirstOrDefault(x => x.Id == prod.Id);
                            if (tempProd != null)
                            {
                                // A combo order counts as one included unit of the combo product.
                                // After endTime the unit is added back to Stock instead, reversing
                                // its later removal.
                                if (order.UpdateAt <= endTime) tempProd.QuantityIncluded += 1;
                                else tempProd.Stock += 1;
                            }
                            if (prod.HasIngredient())
                            {
                                // Each ingredient entry pairs a product Id (Key) with a per-unit
                                // amount (Value). An ingredient outside the category filter finds
                                // no row and is skipped.
                                var prodIngrs = prod.GetIngredients();
                                prodIngrs.ForEach(ingr =>
                                {
                                    var p = tempProdList.FirstOrDefault(x => x.Id == ingr.Key);
                                    if (p != null)
                                    {
                                        if (order.UpdateAt <= endTime) p.QuantityIncluded += ingr.Value;
                                        else p.Stock += ingr.Value;
                                    }
                                });
                            }
                        }
                    }
                    #endregion
                    #region Parse Sell Order
                    else if (order.OrderTypeId == OrderType.BuyProduct)
                    {
                        // One query per sell order loads its detail lines, each with a product and
                        // a quantity.
                        var details = db.OrderDetails.Where(x => x.OrderId == order.Id).ToList();
                        details.ForEach(detail =>
                        {
                            var prod = prodList.FirstOrDefault(x => x.Id == detail.ProductId);
                            if (prod != null)
                            {
                                var tempProd = tempProdList.FirstOrDefault(x => x.Id == prod.Id);
                                if (tempProd != null)
                                {
                                    // Sold quantity counts only for orders updated by endTime;
                                    // later orders add their quantity back to Stock.
                                    if (order.UpdateAt <= endTime) tempProd.QuantitySold += detail.Quantity;
                                    else tempProd.Stock += detail.Quantity;
                                }
                                if (prod.HasIngredient())
                                {
                                    var prodIngrs = prod.GetIngredients();
                                    prodIngrs.ForEach(ingr =>
                                    {
                                        var p = tempProdList.FirstOrDefault(x => x.Id == ingr.Key);
                                        if (p != null)
                                        {
                                            // Ingredients of sold products count as included, not
                                            // sold. Example: 3 units of a product using 2 of an
                                            // ingredient add 6 to that ingredient's
                                            // QuantityIncluded.
                                            if (order.UpdateAt <= endTime) p.QuantityIncluded += ingr.Value * detail.Quantity;
                                            else p.Stock += ingr.Value * detail.Quantity;
                                        }
                                    });
                                }
                            }
                        });
                    }
                    #endregion
                }
                #endregion

                #region parse StorageTransList
                // Only Import and Export storage types are handled here; any other type changes no
                // row.
                foreach (var trans in storageTransList)
                {
                    #region import transaction
                    if (trans.TypeId == TransactionType.Import)
                    {
                        var prod = prodList.FirstOrDefault(x => x.Id == trans.ProductId);
                        if (prod != null)
                        {
                            var tempProd = tempProdList.FirstOrDefault(x => x.Id == prod.Id);
                            if (tempProd != null)
                            {
                                // An import after endTime is subtracted from Stock, since current
                                // stock already contains it but stock at endTime did not.
                                if (trans.CreateAt <= endTime) tempProd.QuantityImported += trans.Quantity;
                                else tempProd.Stock -= trans.Quantity;
                            }
                            if (prod.HasIngredient())
                            {
                                var prodIngrs = prod.GetIngredients();
                                prodIngrs.ForEach(ingr => {
                                    var temp = tempProdList.FirstOrDefault(x => x.Id == ingr.Key);
                                    if (temp != null)
                                    {
                                        // Ingredient amounts scale with the transaction quantity.
                                        // Example: importing 4 of a product using 3 of an
                                        // ingredient adds 12.
                                        if (trans.CreateAt <= endTime) temp.QuantityImported += ingr.Value * trans.Quantity;
                                        else temp.Stock -= ingr.Value * trans.Quantity;
                                    }
                                });
                            }
                        }
                    }
                    #endregion
                    #region export transaction
                    else if (trans.TypeId == TransactionType.Export)
                    {
                        var prod = prodList.FirstOrDefault(x => x.Id == trans.ProductId);
                        if (prod != null)
                        {
                            var tempProd = tempProdList.FirstOrDefault(x => x.Id == prod.Id);
                            if (tempProd != null)
                            {
                                // An export after endTime is added back to Stock, since current
                                // stock already lacks it.
                                if (trans.CreateAt <= endTime) tempProd.QuantityExported += trans.Quantity;
                                else tempProd.Stock += trans.Quantity;
                            }
                            if (prod.HasIngredient())
                            {
                                var prodIngrs = prod.GetIngredients();
                                prodIngrs.ForEach(ingr => {
                                    var temp = tempProdList.FirstOrDefault(x => x.Id == ingr.Key);
                                    if (temp != null)
                                    {
                                        if (trans.CreateAt <= endTime) temp.QuantityExported += ingr.Value * trans.Quantity;
                                        else temp.Stock += ingr.Value * trans.Quantity;
                                    }
                                });
                            }
                        }
                    }
                    #endregion
                }
                #endregion

                #region remove empty product
                // Rows with no import, export, inclusion or sale in the range are dropped, even
                // when they still have stock.
                tempProdList = tempProdList.Where(x => !(x.QuantityImported <= 0 && x.QuantityExported <= 0 && x.QuantityIncluded <= 0 && x.QuantitySold <= 0)).ToList();
                #endregion

                #region assign product report to window
                Products.Clear();
                tempProdList.ForEach(x =>
                 {
                     // TotalPrice uses the product's current Price times the sold quantity.
                     // Included and combo units add nothing.
                     x.TotalPrice = Convert.ToDecimal(x.QuantitySold) * x.Price;
                     Product_TotalImportQuantity += x.QuantityImported;
                     Product_TotalExportQuantity += x.QuantityExported;
                     Product_TotalSoldQuantity += x.QuantitySold;
                     Product_TotalIncludedQuantity += x.QuantityIncluded;
                     // Product_TotalStock sums the rolled-back stock of only the rows kept by the
                     // filter above.
                     Product_TotalStock += x.Stock;
                     Product_TotalSoldPrice += x.TotalPrice;
                     Products.Add(x);
                 });
                #endregion
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the caller's name when no name is passed; the setters here
        /// pass their names explicitly.
        /// </summary>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Row model for the product table. GetProductData builds one per product and category
        /// pair, adds movement quantities and adjusts Stock, and every setter raises
        /// PropertyChanged so a bound grid updates.
        /// </summary>
        public class TempProductModel : INotifyPropertyChanged
        {
            private int _id;
            private string _name;
            private int _categoryId;
            private string _categoryName;
            private decimal _price;
            private string _unit;
            private double _quantityImported;
            private double _quantityExported;
            private double _quantitySold;
            private double _quantityIncluded;
            private decimal _totalPrice;
            /// <summary>
            /// Starts as the product's current stock and is adjusted by movements after endTime, so
            /// it can go negative when later imports exceed current stock.
            /// </summary>
            private double _stock;
            public int Id
            {
                get => _id;
                set
                {
                    _id = value;
                    NotifyPropertyChanged("Id");
                }
            }
            public string Name
            {
                get => _name;
                set
                {
                    _name = value;
                    NotifyPropertyChanged("Name");
                }
            }
            public int CategoryId
            {
                get => _categoryId;
                set
                {
                    _categoryId = value;
                    NotifyPropertyChanged("CategoryId");
                }
            }
            public string CategoryName
            {
                get => _categoryName;
                set
                {
                    _categoryName = value;
                    NotifyPropertyChanged("CategoryName");
                }
            }
            public decimal Price
            {
                get => _price;
                set
                {
                    _price = value;
                    NotifyPropertyChanged("Price");
                }
            }
            public string Unit
            {
                get => _unit;
                set
                {
                    _unit = value;
                    NotifyPropertyChanged("Unit");
                }
            }
            public double QuantityImported
            {
                get => _quantityImported;
                set
                {
                    _quantityImported = value;
                    NotifyPropertyChanged("QuantityImported");
                }
            }
            public double QuantityExported
            {
                get => _quantityExported;
                set
                {
                    _quantityExported = value;
                    NotifyPropertyChanged("QuantityExported");
                }
            }
            public double QuantitySold
            {
                get => _quantitySold;
                set
                {
                    _quantitySold = value;
                    NotifyPropertyChanged("QuantitySold");
                }
            }
            public double QuantityIncluded
            {
                get => _quantityIncluded;
                set
                {
                    _quantityIncluded = value;
                    NotifyPropertyChanged("QuantityIncluded");
                }
            }
            public decimal TotalPrice
            {
                get => _totalPrice;
                set
                {
                    _totalPrice = value;
                    NotifyPropertyChanged("TotalPrice");
                }
            }
            public double Stock
            {
                get => _stock;
                set
                {
                    _stock = value;
                    NotifyPropertyChanged("Stock");
                }
            }
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
            {
                // Raised for the row object itself, separate from the window's own
                // PropertyChanged.
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
