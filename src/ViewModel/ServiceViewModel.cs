/*
 * Backs the product card screen. It turns products joined to their categories into TempModel cards
 * and keeps them current with a shared two-second timer. It also runs the add-to-cart, edit,
 * import, export and delete commands. The user's edit, import and export permissions are read once
 * and copied into every card. Database reads run inside Task.Run, and their results reach the
 * bound collections only through the UI dispatcher. The timer's refresh patches existing cards in
 * place and appends new ones, while commands that change data call GetData(true) to rebuild the
 * whole list.
 */
using SelraNor;
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Enums;
using SelraNor.Helpers;
using SelraNor.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using SelraNor.Views;
using SelraNor.Views.Options;
using SelraNor.Views.Services;

namespace SelraNor.ViewModel
{
    public class ServiceViewModel : BaseViewModel
    {
        private bool _isFiltering = false;
        private Category _cbSelectedItem;
        public Category CbSelectedItem
        {
            get { return _cbSelectedItem; }
            set
            {
                _cbSelectedItem = value;
                OnPropertyChanged(nameof(CbSelectedItem));
            }
        }
        private TempModel _selectedItem;
        public TempModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }
        private bool _canEdit = false;
        public bool CanEdit
        {
            get { return _canEdit; }
            set
            {
                _canEdit = value;
                OnPropertyChanged(nameof(CanEdit));
            }
        }
        private bool _canExport = false;
        public bool CanExport
        {
            get { return _canExport; }
            set
            {
                _canExport = value;
                OnPropertyChanged(nameof(CanExport));
            }
        }
        private bool _canImport = false;
        public bool CanImport
        {
            get { return _canImport; }
            set
            {
                _canImport = value;
                OnPropertyChanged(nameof(CanImport));
            }
        }
        /// <summary>
        /// While true, the incremental refresh in GetData still updates cards already shown but
        /// appends no new products, so a narrowed list is not widened again. A GetData(true)
        /// rebuild ignores this flag.
        /// </summary>
        public bool isFiltering
        {
            get { return _isFiltering; }
            set
            {
                _isFiltering = value;
                OnPropertyChanged("isFiltering");
            }
        }
        private int _columnAmount = 4;
        public int ColumnAmount
        {
            get { return _columnAmount; }
            set
            {
                _columnAmount = value;
                OnPropertyChanged("ColumnAmount");
            }
        }
        public ICommand OpenAddServiceCommand { get; set; }
        public ICommand OpenCategoryCommand { get; set; }
        public ICommand AddToCartCommand { get; set; }
        public ICommand EditProductCommand { get; set; }
        public ICommand ImportProductCommand { get; set; }
        public ICommand ExportProductCommand { get; set; }
        public ICommand DeleteProductCommand { get; set; }

        /// <summary>
        /// One product card. Every property raises its own change notification, so CopyFrom can
        /// update a card that is already bound without replacing it in the collection.
        /// </summary>
        public class TempModel : INotifyPropertyChanged
        {
            private int id;
            private int categoryId;
            private string name;
            private decimal price;
            private string unit;
            private string categoryName;
            private int stock;
            private string displayOnCustomerComputer;
            private bool hasIngredient;
            private bool canEdit;
            private bool canImport;
            private bool canExport;
            private string imagePath;

            public int Id
            {
                get { return id; }
                set { id = value; OnPropertyChanged("Id"); }
            }
            public int CategoryId
            {
                get { return categoryId; }
                set { categoryId = value; OnPropertyChanged("CategoryId"); }
            }
            public string Name
            {
                get { return name; }
                set { name = value; OnPropertyChanged("Name"); }
            }
            public decimal Price
            {
                get { return price; }
                set { price = value; OnPropertyChanged("Price"); }
            }
            public string Unit
            {
                get { return unit; }
                set { unit = value; OnPropertyChanged("Unit"); }
            }
            public string CategoryName
            {
                get { return categoryName; }
                set { categoryName = value; OnPropertyChanged("CategoryName"); }
            }
            public int Stock
            {
                get { return stock; }
                set { stock = value; OnPropertyChanged("Stock"); }
            }
            public string DisplayOnCustomerComputer
            {
                get { return displayOnCustomerComputer; }
                set
                {
                    displayOnCustomerComputer = value;
                    OnPropertyChanged("DisplayOnCustomerComputer");
                }
            }
            public bool HasIngredient
            {
                get { return hasIngredient; }
                set
                {
                    hasIngredient = value;
                    OnPropertyChanged("HasIngredient");
                }
            }
            public bool CanEdit
            {
                get { return canEdit; }
                set
                {
                    canEdit = value;
                    OnPropertyChanged("CanEdit");
                }
            }
            public bool CanImport
            {
                // The stored flag is combined with HasIngredient. For example, canImport true with
                // hasIngredient true reads as false, while canImport true with hasIngredient false
                // reads as true. Setting HasIngredient alone raises no CanImport notification.
                get { return canImport && !hasIngredient; }
                set
                {
                    canImport = value;
                    OnPropertyChanged("CanImport");
                }
            }
            public bool CanExport
            {
                get { return canExport && !hasIngredient; }
                set
                {
                    canExport = value;
                    OnPropertyChanged("CanExport");
                }
            }
            public string ImagePath
            {
                get { return imagePath; }
                set
                {
                    imagePath = value;
                    OnPropertyChanged("ImagePath");
                }
            }

            /// <summary>
            /// HasIngredient is copied before CanImport and CanExport, so their notifications fire
            /// after hasIngredient already holds its new value. The source's CanImport and
            /// CanExport getters are read, so the combined value becomes this card's stored flag.
            /// ImagePath is not copied, so an existing card keeps its image until a full rebuild
            /// replaces it.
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

            public event PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged([CallerMemberName] string name = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
        /// <summary>
        /// An id and username pair for the user list. OnPropertyChanged takes the property name
        /// from CallerMemberName.
        /// </summary>
        public class UserTempModel : INotifyPropertyChanged
        {
            private int id;
            private string username;
            public int Id
            {
                get { return id; }
                set { id = value; OnPropertyChanged(); }
            }
            public string Username
            {
                get { return username; }
                set { username = value; OnPropertyChanged(); }
            }
            public event PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged([CallerMemberName] string name = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
        public ObservableCollection<TempModel> Products { get; set; }
        public ObservableCollection<Category> Categories { get; set; }
        public ObservableCollection<UserTempModel> UserLst { get; set; }

        /// <summary>
        /// LoadCategories and GetUserlst only schedule background work and return. Nothing here
        /// calls GetData, so Products stays empty until the first timer tick, 2000 ms after Start.
        /// </summary>
        public ServiceViewModel()
        {
            Categories = new ObservableCollection<Category>();
            Products = new ObservableCollection<TempModel>();
            UserLst = new ObservableCollection<UserTempModel>();

            OpenAddServiceCommand = new RelayCommand((o) => OnOpenAddService(), null);
            OpenCategoryCommand = new RelayCommand((o) => OnOpenCategory(), null);
            AddToCartCommand = new RelayCommand((o) => OnAddToCart(o), null);
            EditProductCommand = new RelayCommand((o) => OnEditProduct(o), null);
            ImportProductCommand = new RelayCommand((o) => OnImportProduct(o), null);
            ExportProductCommand = new RelayCommand((o) => OnExportProduct(o), null);
            DeleteProductCommand = new RelayCommand((o) => OnDeleteProduct(o), null);
            // Read once, as ServiceControl does on load; GetData copies them into every card.
            CanEdit = StaticData.User != null && StaticData.User.HavePermission(PermissionName.SERVICE, PermissionAction.UPDATE);
            CanImport = StaticData.User != null && StaticData.User.HavePermission(PermissionName.SERVICE, PermissionAction.IMPORT);
            CanExport = StaticData.User != null && StaticData.User.HavePermission(PermissionName.SERVICE, PermissionAction.EXPORT);

            LoadCategories();
            GetUserlst();
            // The timer has its own static slot, apart from ServiceControl's, so StopAll stops
            // both. Each new instance stops the previous timer and replaces the reference.
            StaticTimer.SaleControlMainTmr?.Stop();
            StaticTimer.SaleControlMainTmr = new Timer();
            // System.Timers.Timer counts Interval in milliseconds, and AutoReset true makes it
            // fire repeatedly instead of once.
            StaticTimer.SaleControlMainTmr.Interval = 2000;
            StaticTimer.SaleControlMainTmr.AutoReset = true;
            // Elapsed is raised on a thread-pool thread, so GetData is invoked through the
            // dispatcher. That call returns quickly because GetData itself only starts a Task.
            StaticTimer.SaleControlMainTmr.Elapsed += (s, ev) => System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                GetData();
            });
            StaticTimer.SaleControlMainTmr.Start();
        }
        /// <summary>
        /// The query runs on a background thread with its own context, disposed when the task
        /// finishes. Only the final collection changes are marshalled to the UI thread.
        /// </summary>
        public void GetData(bool reloadAll = false)
        {
            Task.Run(() =>
            {
                using (var db = new DBContext())
                {
                    var categories = db.Categories.ToList();
                    // The ToList before Join switches to LINQ to Objects, so GetStock and
                    // HasIngredient() run as ordinary C# on loaded entities. Join is an inner join
                    // that keeps the name order: products A(cat 1), B(cat 9) with only category 1
                    // present produce the single card A. Inside the initializer, the right-hand
                    // CanEdit, CanImport and CanExport are this view model's values.
                    var lstProduct = db.Products.Where(x => x.DeletedAt == null).OrderBy(x => x.Name).ToList().Join(categories, prod => prod.CategoryId, cate => cate.Id,
                        (prod, cate) => new TempModel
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
                            CanEdit = CanEdit,
                            CanImport = CanImport,
                            CanExport = CanExport,
                            ImagePath = prod.ImagePath
                        }).ToList();
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        // A full rebuild replaces every card, drops cards of products no longer
                        // returned and ignores isFiltering. The return exits only this dispatcher
                        // lambda.
                        if (reloadAll)
                        {
                            Products.Clear();
                            lstProduct.ForEach(Products.Add);
                            return;
                        }
                        // Matching is by Id with a linear search per product, so n products cost
                        // up to n×n comparisons. Unmatched products go to the end of Products, not
                        // into their sorted place. Cards whose product no longer comes back are
                        // left in place.
                        foreach (var prod in lstProduct)
                        {
                            var temp = Products.FirstOrDefault(x => x.Id == prod.Id);
                            if (temp != null)
                            {
                                temp.CopyFrom(prod);
                                continue;
                            }
                            if (isFiltering)
                            {
                                continue;
                            }
                            Products.Add(prod);
                        }
                    });
                }
            });
        }

        /// <summary>
        /// The category list is rebuilt on the UI thread with an extra entry of Id 0 inserted ahead
        /// of the database rows.
        /// </summary>
        public void LoadCategories()
        {
            Task.Run(() =>
            {
                using (var db = new DBContext())
                {
                    // Categories is bound to the UI, so it is cleared and filled through the
                    // dispatcher as GetData does.
                    var cbData = db.Categories.ToList();
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        Categories.Clear();
                        Categories.Add(new Category { Id = 0, Name = "Tất cả" });
                        foreach (var item in cbData)
                        {
                            Categories.Add(item);
                        }
                        // The Id 0 entry was added first, so it becomes the selection whenever
                        // categories reload.
                        CbSelectedItem = Categories.FirstOrDefault();
                    });
                }
            });
        }

        /// <summary>
        /// Loads every user, then keeps only some of them on the UI thread while filling UserLst.
        /// </summary>
        public void GetUserlst()
        {
            Task.Run(() =>
            {
                using (var db = new DBContext())
                {
                    var userlst = db.Users.ToList();
                    // UserLst is a bound collection, so it is filled through the dispatcher as
                    // Categories is.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        UserLst.Clear();
                        foreach (var user in userlst)
                        {
                            // Users with a DeletedAt value are soft-deleted and skipped.
                            if (user.DeletedAt.HasValue)
                            {
                                continue;
                            }
                            // The role is compared by its enum order. Customer and any role
                            // ordered after it are kept, while roles ordered before it are
                            // skipped.
                            if (user.UserRoleId < UserRoleType.Customer)
                            {
                                continue;
                            }
                            UserLst.Add(new UserTempModel()
                            {
                                Id = user.Id,
                                Username = user.UserName
                            });
                        }
                    });
                }
            });
        }
        /// <summary>
        /// Only a stock of exactly 0 is refused here. The shared cart view model receives just the
        /// product Id, not the card.
        /// </summary>
        public void OnAddToCart(object obj)
        {
            var selectedItem = obj as TempModel;
            if (selectedItem.Stock == 0)
            {
                MessageBoxCustom.Show("Số lượng sản phẩm không đủ!", "Lỗi");
                return;
            }
            StaticData.CartViewModel.AddToCart(selectedItem.Id);
        }
        private void OnOpenAddService()
        {
            AddServiceForm addServiceForm = new AddServiceForm();
            addServiceForm.Owner = StaticData.MainWindow;
            addServiceForm.ShowInTaskbar = false;
            // Products is not reloaded after this dialog closes. The next timer tick appends any
            // new product, unless isFiltering is set.
            addServiceForm.ShowDialog();
        }
        private void OnOpenCategory()
        {
            ServiceCategoriesForm serviceCategoriesForm = new ServiceCategoriesForm();
            serviceCategoriesForm.Owner = StaticData.MainWindow;
            serviceCategoriesForm.ShowInTaskbar = false;
            // Categories is loaded only in the constructor and is not reloaded after this dialog
            // closes.
            serviceCategoriesForm.ShowDialog();
        }
        private async void OnEditProduct(object obj)
        {
            // Here the permission check comes before the null check on obj, so a user without
            // permission gets the message even without a card. The method is async void so it can
            // await the dialog.
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.SERVICE, PermissionAction.UPDATE))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }
            if (obj == null)
                return;
            var selectedItem = obj as TempModel;
            OpenEdit(selectedItem.Id);
        }
        private async void OnImportProduct(object obj)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.SERVICE, PermissionAction.IMPORT))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }
            if (obj == null)
                return;
            var selectedItem = obj as TempModel;
            ImportProductForm importProductForm = new ImportProductForm(selectedItem.Id);
            importProductForm.Owner = StaticData.MainWindow;
            importProductForm.ShowInTaskbar = false;
            importProductForm.ShowDialog();
            // The import form is modal, so the full rebuild runs after it closes and shows the new
            // stock. It also resets any filtered view.
            GetData(true);
        }
        private async void OnExportProduct(object obj)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.SERVICE, PermissionAction.EXPORT))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }
            if (obj == null)
                return;
            var selectedItem = obj as TempModel;
            ExportProductForm exportProductForm = new ExportProductForm(selectedItem.Id);
            exportProductForm.Owner = StaticData.MainWindow;
            exportProductForm.ShowInTaskbar = false;
            exportProductForm.ShowDialog();
            // This mirrors import: a full rebuild after the modal export form closes.
            GetData(true);
        }
        /// <summary>
        /// Deletion is allowed only when there is no stock and no unfinished order refers to the
        /// product. Orders count as unfinished when their status is below RequestState.FINISH. The
        /// checks and the save run as separate statements on one context without a transaction.
        /// </summary>
        private async void OnDeleteProduct(object obj)
        {
            // Unlike edit, import and export, a null card here returns before the permission
            // check, so no message appears.
            if (obj == null)
                return;
            if(StaticData.User == null || !StaticData.User.HavePermission(PermissionName.SERVICE, PermissionAction.DELETE))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }
            // The confirmation is awaited before the context opens. A false result just disposes
            // the context without touching the database.
            var result = await MessageDialog.ShowAsync("Xác nhận xoá sản phẩm đang chọn?", MessageDialogButtonType.OkCancel);
            using (var db = new DBContext())
            {
                if (result)
                {
                    var selectedItem = obj as TempModel;
                    // The product is re-read by Id because the card may be stale. A missing row
                    // triggers a full rebuild that removes the card.
                    Product product = await db.Products.FirstOrDefaultAsync(x => x.Id == selectedItem.Id);
                    if (product == null)
                    {
                        await MessageDialog.ShowAsync("Không tìm thấy sản phẩm, hãy thử lại!");
                        GetData(true);
                        return;
                    }
                    // Any stock above 0 blocks the delete, and a stock of 0 or less goes on to the
                    // order checks.
                    if (product.GetStock > 0)
                    {
                        await MessageDialog.ShowAsync("Vẫn còn sản phẩm tồn, không thể xoá!");
                        return;
                    }
                    // All unfinished orders are loaded once and then split in memory. Combo orders
                    // match through ComboProductId, while product orders need one OrderDetails
                    // query each. For example, 3 unfinished BuyProduct orders cost up to 3 detail
                    // queries, stopping at the first order that contains the product.
                    List<Order> orders = await db.Orders.Where(x => x.OrderStatus < RequestState.FINISH).ToListAsync();
                    if (orders.Where(x => x.OrderTypeId == OrderType.BuyCombo && x.ComboProductId == product.Id).Count() > 0)
                    {
                        await MessageDialog.ShowAsync("Đang có đơn hàng liên quan đến sản phẩm này, không thể xoá!");
                        return;
                    }
                    List<Order> productOrders = orders.Where(x => x.OrderTypeId == OrderType.BuyProduct).ToList();
                    if(productOrders.Count > 0)
                    {
                        foreach (var order in productOrders)
                        {
                            var detail = await db.OrderDetails.Where(x => x.OrderId == order.Id && x.ProductId == product.Id).ToListAsync();
                            if (detail.Count() > 0)
                            {
                                await MessageDialog.ShowAsync("Đang có đơn hàng liên quan đến sản phẩm này, không thể xoá!");
                                return;
                            }
                        }
                    }
                    // The delete is soft: the row stays with DeletedAt set, and NeedSync is raised
                    // alongside it. GetData reads only rows with DeletedAt null, so the card
                    // disappears on the rebuild.
                    product.DeletedAt = DateTime2.Now;
                    product.NeedSync = true;
                    await db.SaveChangesAsync();
                    // The rebuild runs in the background while the message shows.
                    // UpdateDataHelper.UpdateProducts runs only after that dialog is dismissed.
                    GetData(true);
                    await MessageDialog.ShowAsync("Đã xoá sản phẩm");
                    UpdateDataHelper.UpdateProducts();
                }
            }
        }
        /// <summary>
        /// Used by the edit command. The form is modal, and a full rebuild follows once it closes.
        /// </summary>
        private void OpenEdit(int id)
        {
            EditServiceForm f = new EditServiceForm(id);
            f.Owner = StaticData.MainWindow;
            f.ShowInTaskbar = false;
            f.ShowDialog();
            GetData(true);
        }

        /// <summary>
        /// A cart line holding product id, name, price, quantity and note. Each setter raises a
        /// notification named by CallerMemberName.
        /// </summary>
        public class CartModel : INotifyPropertyChanged
        {
            private int productId;
            public int ProductId
            {
                get { return productId; }
                set { productId = value; OnPropertyChanged(); }
            }
            private string productName;
            public string ProductName
            {
                get { return productName; }
                set { productName = value; OnPropertyChanged(); }
            }
            private decimal price;
            public decimal Price
            {
                get { return price; }
                set { price = value; OnPropertyChanged(); }
            }
            private int quantity;
            public int Quantity
            {
                get { return quantity; }
                set { quantity = value; OnPropertyChanged(); }
            }
            private string note;
            public string Note
            {
                get { return note; }
                set { note = value; OnPropertyChanged(); }
            }
            public event PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged([CallerMemberName] string name = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
