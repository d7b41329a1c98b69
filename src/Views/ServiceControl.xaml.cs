/*
 * Shows the non-deleted products with their category names in a data grid and lets the user add,
 * edit, soft-delete, import into, export from and search them, with each action gated by a
 * permission check on the current user. Every refresh builds a fresh list of row models on a
 * worker thread and then applies it to the bound collection on the UI thread, either replacing all
 * rows or merging them by Id. A two-second timer keeps merging in database changes, while user
 * actions and closed dialogs ask for a full reload. The isFiltering flag links search, reload and
 * refresh: while it is set, merges update the shown rows in place but add none, so the timer does
 * not widen a search result.
 */
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Enums;
using SelraNor.Helpers;
using SelraNor.Models;
using SelraNor.Views.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace SelraNor.Views
{
    /// <summary>
    /// Interaction logic for ServiceControl.xaml
    /// </summary>
    public partial class ServiceControl : UserControl
    {
        /// <summary>
        /// Context created by the constructor; the refresh methods and the delete handler each
        /// create and use their own context instead of this one.
        /// </summary>
        DBContext db;
        /// <summary>
        /// Collection bound to the grid; it is only changed in UI event handlers or inside
        /// Dispatcher.Invoke, so every change happens on the UI thread.
        /// </summary>
        ObservableCollection<TempModel> dgList = new ObservableCollection<TempModel>();

        /// <summary>
        /// Set by a search and cleared only by the reload button; a full reload started by any
        /// other handler leaves it as it is.
        /// </summary>
        private bool isFiltering = false;
        /// <summary>
        /// Permission flags copied onto every row model; they stay false until Window_Loaded runs,
        /// so rows built by an earlier timer tick carry false.
        /// </summary>
        bool canEdit = false, canImport = false, canExport = false;

        public ServiceControl()
        {
            InitializeComponent();

            db = new DBContext();

            // Value 1 makes a search match on product name; any other selected value makes it
            // match on category name.
            Dictionary<string, int> filterTypes = new Dictionary<string, int>
            {
                {"Tên sản phẩm", 1 },
                { "Danh mục", 2 },
            };
            cbFilterType.DisplayMemberPath = "Key";
            cbFilterType.SelectedValuePath = "Value";
            cbFilterType.ItemsSource = filterTypes;
            cbFilterType.SelectedIndex = 0;

            dataGrid.ItemsSource = dgList;

            // A control made again (at the next login) stops the timer of the one it replaces.
            StaticTimer.ServiceControlMainTmr?.Stop();
            StaticTimer.ServiceControlMainTmr = new System.Timers.Timer();
            StaticTimer.ServiceControlMainTmr.Interval = 2000;
            StaticTimer.ServiceControlMainTmr.AutoReset = true;
            // Elapsed fires on a thread-pool thread every 2000 ms; Dispatcher.Invoke moves the
            // call to the UI thread, and GetData() with no argument merges instead of replacing,
            // so existing row objects are kept.
            StaticTimer.ServiceControlMainTmr.Elapsed += ((s, ev) => Dispatcher.Invoke(() => GetData()));
            StaticTimer.ServiceControlMainTmr.Start();
        }

        // set up
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Each flag is false when no user is logged in.
            canEdit = StaticData.User != null && StaticData.User.HavePermission(PermissionName.SERVICE, PermissionAction.UPDATE);
            canImport = StaticData.User != null && StaticData.User.HavePermission(PermissionName.SERVICE, PermissionAction.IMPORT);
            canExport = StaticData.User != null && StaticData.User.HavePermission(PermissionName.SERVICE, PermissionAction.EXPORT);

            // Full reload so that rows built before the flags were set get the current
            // permissions.
            GetData(true);
        }

        private async void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Permission is checked before the dialog opens; the grid reloads only when the dialog
            // returns true, so cancelling leaves the rows untouched.
            if(StaticData.User == null || !StaticData.User.HavePermission(PermissionName.SERVICE, PermissionAction.CREATE))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }

            AddServiceForm addServiceForm = new AddServiceForm();

            var result = addServiceForm.ShowDialog();

            if (result.HasValue && result.Value == true)
            {
                GetData(true);
            }
        }
        private async void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.SERVICE, PermissionAction.UPDATE))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }

            // Checked after the permission test, so a user without rights sees the message even
            // when no row is selected.
            if (dataGrid.SelectedIndex < 0)
                return;
                       
            var prod = dataGrid.SelectedItem as TempModel;

            OpenEdit(prod.Id);
        }

        private async void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Here the selection is checked first, so with no row selected nothing is shown, not
            // even to a user without rights.
            if (dataGrid.SelectedIndex < 0)
                return;

            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.SERVICE, PermissionAction.DELETE))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }

            bool result = await MessageDialog.ShowAsync("Xác nhận xoá sản phẩm đang chọn?", MessageDialogButtonType.OkCancel);
            if (result)
            {
                // Its own context, since the timer's refresh tasks run theirs on other threads.
                var context = new DBContext();
                var prod = dataGrid.SelectedItem as TempModel;
                // The product is looked up again by Id in the fresh context; null means it is gone
                // since the grid last loaded, so the grid is reloaded.
                var product = await context.Products.FirstOrDefaultAsync(x => x.Id == prod.Id);
                if (product == null)
                {
                    await MessageDialog.ShowAsync("Không tìm thấy sản phẩm, hãy thử lại!");
                    GetData(true);

                    return;
                }

                // Deletion is refused while GetStock is above zero; only a stock of zero or less
                // passes.
                if (product.GetStock > 0)
                {
                    await MessageDialog.ShowAsync("Vẫn còn sản phẩm tồn, không thể xoá!");

                    return;
                }

                // Open orders are those whose status compares below FINISH in the enum's order;
                // they are loaded once and filtered in memory below.
                var orders = await context.Orders.Where(x => x.OrderStatus < RequestState.FINISH).ToListAsync();

                //Kiểm tra loại đơn combo có sử dụng sản phẩm
                var comboOrder = orders.Where(x => x.OrderTypeId == OrderType.BuyCombo && x.ComboProductId == product.Id).Count();
                // A combo order names the product directly through ComboProductId, so no detail
                // lookup is needed for it.
                if (comboOrder > 0)
                {
                    await MessageDialog.ShowAsync("Đang có đơn hàng liên quan đến sản phẩm này, không thể xoá!");
                    return;
                }

                var productOrders = orders.Where(x => x.OrderTypeId == OrderType.BuyProduct).ToList();
                if (productOrders.Count > 0)
                {
                    //Kiểm tra cả trong bảng chi tiết
                    foreach (var order in productOrders)
                    {
                        // One query per open product order; the loop stops at the first order that
                        // has a detail line for this product.
                        var detail = await context.OrderDetails.Where(x => x.OrderId == order.Id && x.ProductId == product.Id).ToListAsync();
                        if (detail.Count > 0)
                        {
                            await MessageDialog.ShowAsync("Đang có đơn hàng liên quan đến sản phẩm này, không thể xoá!");
                            return;
                        }
                    }
                }

                // The row is kept and only marked; the refresh queries keep only products with
                // DeletedAt == null, so it leaves the grid on the next reload.
                product.DeletedAt = DateTime2.Now;
                product.NeedSync = true;

                await context.SaveChangesAsync();
                // GetData returns before its reload finishes, so the confirmation can appear
                // before the grid changes.
                GetData(true);

                await MessageDialog.ShowAsync("Đã xoá sản phẩm");

                UpdateDataHelper.UpdateProducts();
            }
        }
        private void btnReload_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the flag lets timer merges add new products again after a search.
            isFiltering = false;

            GetData(true);
        }

        private void txtFilterValue_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter goes through the same path as clicking Search, and Handled stops further
                // handling of the key.
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

                e.Handled = true;
            }
        }
        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // A full reload is awaited first, so the filter runs over every current product rather
            // than over an earlier search result; the flag is set only afterwards.
            await GetDataAsync(true);

            isFiltering = true;

            var lstProduct = dgList.ToList();
            int? filterType = (int?)cbFilterType.SelectedValue;
            // Both sides are lowercased, so matching ignores case; an empty box keeps every row
            // because Contains with an empty string is true.
            var filterValue = txtFilterValue.Text.ToLower();

            // With no entry selected, a row matches on either name or category. Example: with
            // value 2 and the text "an", a row whose category name contains "an" is kept even if
            // its product name does not contain it.
            if (cbFilterType.SelectedIndex >= 0)
                lstProduct = lstProduct.Where(x => filterType.Value == 1 ? x.Name.ToLower().Contains(filterValue) : x.CategoryName.ToLower().Contains(filterValue)).ToList();
            else
                lstProduct = lstProduct.Where(x => x.Name.ToLower().Contains(filterValue) || x.CategoryName.ToLower().Contains(filterValue)).ToList();

            // The collection is refilled in place, so the grid stays bound to the same dgList
            // instance.
            dgList.Clear();
            lstProduct.ForEach(dgList.Add);
        }

        // datagrid
        private void dg_RowDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Unlike the Edit button, a double-click without permission returns with no message.
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.SERVICE, PermissionAction.UPDATE))
                return;

            if (dataGrid.SelectedIndex < 0)
                return;

            var prod = dataGrid.SelectedItem as TempModel;

            OpenEdit(prod.Id);

        }

        private async void btnImport_Click(object sender, RoutedEventArgs e)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.SERVICE, PermissionAction.IMPORT))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }

            if (dataGrid.SelectedIndex < 0)
                return;

            var prod = dataGrid.SelectedItem as TempModel;

            // Rows with ingredients are refused here even though their CanImport is already false
            // in the row model.
            if (prod.HasIngredient)
            {
                await MessageDialog.ShowAsync("Không thể nhập sản phẩm được kết hợp từ các sản phẩm khác!");
                return;
            }

            var importForm = new ImportProductForm(prod.Id);
            importForm.ShowDialog();

            // Reloads whatever the dialog returns, since the result of ShowDialog is not read.
            GetData(true);
        }

        private async void btnExport_Click(object sender, RoutedEventArgs e)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.SERVICE, PermissionAction.EXPORT))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }

            if (dataGrid.SelectedIndex < 0)
                return;

            var prod = dataGrid.SelectedItem as TempModel;

            if (prod.HasIngredient)
            {
                await MessageDialog.ShowAsync("Không thể xuất sản phẩm được kết hợp từ các sản phẩm khác!");
                return;
            }

            var exportForm = new ExportProductForm(prod.Id);
            exportForm.ShowDialog();

            GetData(true);
        }

        public void GetData(bool reloadAll = false)
        {
            // The method returns at once and the work runs on a thread-pool thread, so calls from
            // the timer and from handlers can overlap and finish in any order.
            Task.Run(() =>
            {
                // A new context is created on every refresh so queries read current database
                // values instead of entities cached by an earlier context. It is local, so
                // overlapping refreshes and the delete handler never share one context.
                var db = new DBContext();

                var lstCategory = db.Categories.ToList();

                // ToList runs the SQL query, and the join with categories, GetStock and
                // HasIngredient() then run in memory on the loaded entities. The join is inner, so
                // a product whose CategoryId matches no loaded category is left out.
                // Enumerable.Join yields in the order of the outer list, so the name order from
                // the query is kept.
                var lstProduct = db.Products.Where(x => x.DeletedAt == null).OrderBy(x => x.Name)
                .ToList()
                .Join(lstCategory, prod => prod.CategoryId, cate => cate.Id, (prod, cate) => new TempModel()
                {
                    Id = prod.Id,
                    CategoryId = prod.CategoryId,
                    Name = prod.Name,
                    Price = prod.Price,
                    Unit = prod.Unit,
                    CategoryName = cate.Name,
                    Stock = prod.GetStock,
                    DisplayOnCustomerComputer = prod.DisplayOnCustomerComputer ? "Hiện" : "Ẩn",
                    HasIngredient = prod.HasIngredient(),
                    CanEdit = canEdit,
                    CanImport = canImport,
                    CanExport = canExport,
                }).ToList();

                Dispatcher.Invoke(() =>
                {
                    // A full reload replaces every row object; a merge keeps the existing ones.
                    if (reloadAll)
                    {
                        dgList.Clear();
                        lstProduct.ForEach(dgList.Add);
                    }
                    else
                    {
                        // Rows are matched by Id and updated in place, so bound cells refresh
                        // through PropertyChanged. Rows whose product no longer comes back stay
                        // until a full reload, and new products are appended at the end rather
                        // than in name order.
                        foreach (var prod in lstProduct)
                        {
                            var item = dgList.FirstOrDefault(x => x.Id == prod.Id);
                            if (item != null)
                            {
                                item.CopyFrom(prod);
                            }
                            else
                            {
                                // While a search result is shown, new products are not added, so
                                // the filtered view stays as it is.
                                if (!isFiltering)
                                    dgList.Add(prod);
                            }
                        }
                    }
                });
            });
        }
        public async Task GetDataAsync(bool reloadAll = false)
        {
            // Same query and apply steps as GetData, but awaitable, so a caller can work on dgList
            // after it has been updated.
            await Task.Run(async () =>
            {
                var db = new DBContext();

                var lstCategory = await db.Categories.ToListAsync();

                var lstTempProduct = await db.Products.Where(x => x.DeletedAt == null).OrderBy(x => x.Name).ToListAsync();

                var lstProduct = lstTempProduct
                .Join(lstCategory, prod => prod.CategoryId, cate => cate.Id, (prod, cate) => new TempModel()
                {
                    Id = prod.Id,
                    CategoryId = prod.CategoryId,
                    Name = prod.Name,
                    Price = prod.Price,
                    Unit = prod.Unit,
                    CategoryName = cate.Name,
                    Stock = prod.GetStock,
                    DisplayOnCustomerComputer = prod.DisplayOnCustomerComputer ? "Hiện" : "Ẩn",
                    HasIngredient = prod.HasIngredient(),
                    CanEdit = canEdit,
                    CanImport = canImport,
                    CanExport = canExport,
                }).ToList();

                // Invoke is synchronous, so the awaited task completes only after the rows are
                // applied, and btnSearch_Click then filters the reloaded list.
                Dispatcher.Invoke(() =>
                {
                    if (reloadAll)
                    {
                        dgList.Clear();
                        lstProduct.ForEach(dgList.Add);
                    }
                    else
                    {
                        foreach (var prod in lstProduct)
                        {
                            var item = dgList.FirstOrDefault(x => x.Id == prod.Id);
                            if (item != null)
                            {
                                item.CopyFrom(prod);
                            }
                            else
                            {
                                if (!isFiltering)
                                    dgList.Add(prod);
                            }
                        }
                    }
                });
            });
        }
        private void OpenEdit(int id)
        {
            // Modal dialog; the grid is fully reloaded afterwards whatever the dialog returns.
            var editForm = new EditServiceForm(id);
            editForm.ShowDialog();

            GetData(true);
        }

        /// <summary>
        /// Row model for the grid; every setter raises PropertyChanged with its own name, so a
        /// changed value refreshes its bound cell without replacing the row.
        /// </summary>
        class TempModel : INotifyPropertyChanged
        {
            int id;
            int categoryId;
            string name;
            decimal price;
            string unit;
            string categoryName;
            int stock;
            string displayOnCustomerComputer;
            bool hasIngredient;
            bool canEdit;
            bool canImport;
            bool canExport;

            public int Id { get => id; set { id = value; OnPropertyChanged(); } }
            public int CategoryId { get => categoryId; set { categoryId = value; OnPropertyChanged(); } }
            public string Name { get => name; set { name = value; OnPropertyChanged(); } }
            public decimal Price { get => price; set { price = value; OnPropertyChanged(); } }
            public string Unit { get => unit; set { unit = value; OnPropertyChanged(); } }
            public string CategoryName { get => categoryName; set { categoryName = value; OnPropertyChanged(); } }
            public int Stock { get => stock; set { stock = value; OnPropertyChanged(); } }
            public string DisplayOnCustomerComputer { get => displayOnCustomerComputer; set { displayOnCustomerComputer = value; OnPropertyChanged(); } }
            public bool HasIngredient { get => hasIngredient; set { hasIngredient = value; OnPropertyChanged(); } }
            public bool CanEdit { get => canEdit; set { canEdit = value; OnPropertyChanged(); } }
            /// <summary>
            /// The getter combines the stored permission with hasIngredient: canImport true with
            /// hasIngredient true gives false. Setting HasIngredient raises no notification for
            /// CanImport or CanExport.
            /// </summary>
            public bool CanImport { get => canImport && !hasIngredient; set { canImport = value; OnPropertyChanged(); } }
            public bool CanExport { get => canExport && !hasIngredient; set { canExport = value; OnPropertyChanged(); } }

            /// <summary>
            /// Every value goes through its setter, so each one notifies the grid. HasIngredient is
            /// set before CanImport and CanExport, whose setters then raise their own
            /// notifications, so bound controls re-read the combined values. The copied CanImport
            /// and CanExport already include the source's hasIngredient, so the result matches the
            /// source row.
            /// </summary>
            public void CopyFrom(TempModel model)
            {
                Id = model.Id;
                CategoryId = model.CategoryId;
                Name = model.Name;
                Price = model.Price;
                Unit = model.Unit;
                CategoryName = model.categoryName;
                Stock = model.Stock;
                DisplayOnCustomerComputer = model.DisplayOnCustomerComputer;
                HasIngredient = model.HasIngredient;
                CanEdit = model.CanEdit;
                CanImport = model.CanImport;
                CanExport = model.CanExport;
            }

            /// <summary>
            /// implement INotifyPropertychange
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// CallerMemberName fills in the name of the calling property, so the setters pass no
            /// string.
            /// </summary>
            protected void OnPropertyChanged([CallerMemberName] string name = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }


}
