/*
 * Runs a sales cart for a selected customer. AddToCart looks each product up in the database and
 * either adds a line or raises a line's quantity, staying within stock. The cart's collection
 * events and per-line change events keep TotalAmount and IsCartNull current for the view. The
 * constructor loads the customer list and wires the commands; both payment commands need a
 * customer and a non-empty cart. Either payment copies the customer, cart lines, note and total
 * into an OrderProductModel, passes it to ServiceHelper.BuyProduct, empties the cart and opens a
 * modal dialog for the returned order's Id.
 */
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Enums;
using SelraNor.Helpers;
using SelraNor.Views.Requests;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace SelraNor.ViewModel
{
    public class CartViewModel : BaseViewModel
    {
        #region ============ Properties ============

        private UserTempModel selectedUser;
        /// <summary>
        /// Starts true because Cart starts empty; every add, remove and clear recomputes it from
        /// Cart.Count.
        /// </summary>
        private bool _isCartNull = true;
        private string _note;

        /// <summary>
        /// Both payment methods read Id, Username and Name from this, and their commands stay
        /// disabled while it is null.
        /// </summary>
        public UserTempModel SelectedUser
        {
            get => selectedUser;
            set
            {
                selectedUser = value;
                OnPropertyChanged(nameof(SelectedUser));
            }
        }

        public bool IsCartNull
        {
            get => _isCartNull;
            set
            {
                _isCartNull = value;
                OnPropertyChanged(nameof(IsCartNull));
            }
        }

        /// <summary>
        /// Computed on each read, so it is never stale, but the view only re-reads it when
        /// TotalAmount is notified; e.g. lines of 2 × 15000 and 1 × 10000 give 40000.
        /// </summary>
        public decimal TotalAmount
        {
            get => Cart.Sum(p => p.Quantity * p.Price);
        }

        public string Note
        {
            get => _note;
            set
            {
                _note = value;
                OnPropertyChanged(nameof(Note));
            }
        }

        public ICommand PaymentCashCommand { get; set; }
        public ICommand PaymentQRCommand { get; set; }
        public ICommand DeleteCartItemCommand { get; set; }
        public ICommand DeleteCartItemDecreaseCommand { get; set; }
        public ICommand DeleteCartCommand { get; set; }
        /// <summary>
        /// Refilled by GetUserlst with the customers that can be selected for an order.
        /// </summary>
        public ObservableCollection<UserTempModel> UserLst { get; set; } = new ObservableCollection<UserTempModel>();
        /// <summary>
        /// Each line is one product, and AddToCart keeps at most one line per ProductId.
        /// </summary>
        public ObservableCollection<CartModel> Cart { get; set; } = new ObservableCollection<CartModel>();

        #endregion ============ Properties ============


        #region ============ Constructor ============

        public CartViewModel()
        {
            GetUserlst();
            // Subscribed before any item is added, so every line that enters the cart gets its
            // PropertyChanged hooked by Cart_CollectionChanged.
            Cart.CollectionChanged += Cart_CollectionChanged;

            // Can-execute requires a selected customer and at least one line, so OnPaymentCash and
            // OnPaymentQR run only with both present.
            PaymentCashCommand = new RelayCommand(p =>
            {
                OnPaymentCash();
            },
            p => SelectedUser != null && Cart.Count != 0);

            PaymentQRCommand = new RelayCommand(p =>
            {
                OnPaymentQR();
            },
            p => SelectedUser != null && Cart.Count != 0);

            // Receives the CartModel line to delete as the command parameter.
            DeleteCartItemCommand = new RelayCommand(p =>
            {
                OnDeleteCartItem(p);
            },
            p => p != null);

            // Removes the line only once its Quantity is 0; at any other quantity this command
            // leaves the cart unchanged.
            DeleteCartItemDecreaseCommand = new RelayCommand(p =>
            {
                var c = p as CartModel;
                if (c.Quantity == 0)
                {
                    OnDeleteCartItem(p);
                }
            },
            p => p != null);

            // Can-execute needs a non-empty cart; OnDeleteCart still asks for confirmation before
            // clearing.
            DeleteCartCommand = new RelayCommand(p => OnDeleteCart(), p => Cart.Count != 0);
        }

        #endregion ============ Constructor ============


        #region ============ Methods ============

        /// <summary>
        /// Lấy danh sách tài khoản khách hàng
        /// </summary>
        public void GetUserlst()
        {
            // A fresh context per call, disposed at the end of the block; only plain UserTempModel
            // copies survive it.
            using (var db = new DBContext())
            {
                var userList = db.Users.ToList();

                // Clearing first means repeated calls replace the list rather than append
                // duplicates.
                UserLst.Clear();

                foreach (var user in userList)
                {
                    // Accounts with a DeletedAt value are soft-deleted and are not offered.
                    if (user.DeletedAt != null) continue;
                    // Keeps only accounts whose role value is Customer or higher in the
                    // UserRoleType ordering.
                    if (user.UserRoleId < UserRoleType.Customer) continue;

                    UserLst.Add(new UserTempModel()
                    {
                        Id = user.Id,
                        Username = user.UserName,
                        Name = user.Name,
                    });
                }
            }
        }

        /// <summary>
        /// Thêm sản phẩm vào giỏ hàng
        /// </summary>
        public void AddToCart(int productId)
        {
            using (var db = new DBContext())
            {
                // When no product has this Id, the method does nothing and shows no message.
                var product = db.Products.FirstOrDefault(p => p.Id == productId);

                if (product != null)
                {
                    // A product already in the cart is found by ProductId, so adding it again
                    // raises that line's Quantity instead of adding a second line.
                    var cartItem = Cart.FirstOrDefault(c => c.ProductId == productId);
                    // An existing line grows only while its Quantity is below the product's
                    // current stock in the database. With stock 3, Quantity 3 shows the message
                    // and stays 3, while Quantity 2 becomes 3.
                    if (cartItem != null)
                    {
                        // So sánh số lượng trong giỏ và tồn kho
                        if (cartItem.Quantity >= product.GetStock || product.GetStock == 0)
                        {
                            MessageBoxCustom.Show("Số lượng sản phẩm trong kho không đủ!", "Lỗi");
                            return;
                        }
                        // Goes through the Quantity setter, which also caps the value at the
                        // line's Stock as it was when the line was created, and raises the change
                        // that refreshes TotalAmount.
                        cartItem.Quantity += 1; // Nếu sản phẩm đã tồn tại, tăng số lượng
                    }
                    else
                    {
                        // A product out of stock gets no line, as a full line gets no more.
                        if (product.GetStock <= 0)
                        {
                            MessageBoxCustom.Show("Số lượng sản phẩm trong kho không đủ!", "Lỗi");
                            return;
                        }
                        // Object initializer assignments run in the order written, so Stock must
                        // come before Quantity. If Quantity = 1 were assigned while Stock is still
                        // 0, the setter would clamp it to 0 and show the stock message.
                        Cart.Add(new CartModel()
                        {
                            ProductId = product.Id,
                            ProductName = product.Name,
                            Price = product.Price,
                            Stock = product.GetStock,
                            Quantity = 1
                        }); // Nếu chưa tồn tại, thêm vào giỏ hàng
                    }
                    // Adding a line already updates this through Cart_CollectionChanged; raising
                    // an existing line's quantity does not change the collection.
                    IsCartNull = Cart.Count == 0;
                }
            }
        }

        /// <summary>
        /// Thanh toán bằng tiền mặt
        /// </summary>
        public void OnPaymentCash()
        {
            // Cart.ToList() copies the line references into a new list, so the Cart.Clear() below
            // leaves model.Products filled. TotalAmount is also read here, before the cart is
            // emptied.
            var model = new OrderProductModel()
            {
                UserId = SelectedUser.Id,
                Username = SelectedUser.Username,
                Name = SelectedUser.Name,
                PcName = "Tại quầy",
                Products = Cart.ToList(),
                Note = Note,
                TotalAmount = TotalAmount,
                PaymentMethodId = PaymentMethod.Cash,
            };

            // If this call throws, the lines after it do not run, so the cart and note are kept.
            // The returned order's Id is passed to the dialog.
            var order = ServiceHelper.BuyProduct(model);

            // Clear raises CollectionChanged, which notifies TotalAmount and sets IsCartNull to
            // true.
            Cart.Clear();
            Note = string.Empty;

            // Opened modally with the main window as owner, so this method returns only after the
            // dialog is closed.
            var dialog = new ServiceRequestForm(order.Id)
            {
                Owner = StaticData.MainWindow,
                ShowInTaskbar = false,
            };
            dialog.ShowDialog();
        }

        /// <summary>
        /// Thanh toán bằng QR Code
        /// </summary>
        public void OnPaymentQR()
        {
            // Same steps as OnPaymentCash; only PaymentMethodId differs.
            var model = new OrderProductModel()
            {
                UserId = SelectedUser.Id,
                Username = SelectedUser.Username,
                Name = SelectedUser.Name,
                PcName = "Tại quầy",
                Products = Cart.ToList(),
                Note = Note,
                TotalAmount = TotalAmount,
                PaymentMethodId = PaymentMethod.BankTransfer,
            };

            var order = ServiceHelper.BuyProduct(model);

            Cart.Clear();
            Note = string.Empty;

            var dialog = new ServiceRequestForm(order.Id)
            {
                Owner = StaticData.MainWindow,
                ShowInTaskbar = false,
            };
            dialog.ShowDialog();
        }

        /// <summary>
        /// Xóa sản phẩm khỏi giỏ hàng
        /// </summary>
        public void OnDeleteCartItem(object obj)
        {
            // The line is matched by ProductId rather than by reference, so any CartModel with the
            // same ProductId removes the cart's own line.
            var cartItem = obj as CartModel;
            var existingCartItem = Cart.FirstOrDefault(c => c.ProductId == cartItem.ProductId);
            if (existingCartItem != null)
            {
                Cart.Remove(existingCartItem);
                IsCartNull = Cart.Count == 0;
            }
        }

        /// <summary>
        /// Xóa giỏ hàng
        /// </summary>
        public void OnDeleteCart()
        {
            // The cart is cleared only when the dialog result is exactly true; false or null
            // leaves the cart and note untouched.
            var result = MessageBoxCustom.Show("Bạn có chắc muốn xóa toàn bộ sản phẩm trong giỏ hàng", "Cảnh báo", MessageDialogButtonType.YesNo);
            if (result != true) return;

            Cart.Clear();
            // The note is cleared together with the lines, as after a payment.
            Note = string.Empty;
            IsCartNull = Cart.Count == 0;
        }

        #endregion ============ Methods ============


        #region ============ Events ============

        private void Cart_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Add supplies the new line here; hooking its PropertyChanged lets later quantity or
            // price edits refresh the total.
            if (e.NewItems != null)
            {
                foreach (CartModel item in e.NewItems)
                {
                    item.PropertyChanged += CartItem_PropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                // Remove lists the removed line here, and its handler is detached so the line no
                // longer raises total updates.
                foreach (CartModel item in e.OldItems)
                {
                    item.PropertyChanged -= CartItem_PropertyChanged;
                }
            }

            // Raised on every collection change, because adding or removing a line changes the sum
            // even when no line's own fields change.
            OnPropertyChanged(nameof(TotalAmount));
            IsCartNull = Cart.Count == 0;
        }

        private void CartItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Quantity and Price enter the TotalAmount sum, so changes to ProductName or
            // Stock do not trigger a refresh.
            if (e.PropertyName == nameof(CartModel.Quantity) || e.PropertyName == nameof(CartModel.Price))
            {
                OnPropertyChanged(nameof(TotalAmount));
            }
        }

        #endregion ============ Events ============


        #region ============ Temp Class ============

        /// <summary>
        /// Inside CartViewModel this nested type is what UserTempModel refers to, not the
        /// namespace-level class of the same name used by the permissions screen.
        /// </summary>
        public class UserTempModel : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged([CallerMemberName] string name = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }

            private int id;
            public int Id
            {
                get => id;
                set
                {
                    id = value;
                    OnPropertyChanged(nameof(Id));
                }
            }

            private string username;
            public string Username
            {
                get => username;
                set
                {
                    username = value;
                    OnPropertyChanged(nameof(Username));
                }
            }

            private string name;
            public string Name
            {
                get => name;
                set
                {
                    name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        /// <summary>
        /// One cart line, with Stock as the upper bound that the Quantity setter enforces.
        /// </summary>
        public class CartModel : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged([CallerMemberName] string name = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }

            private int _productId;
            public int ProductId
            {
                get => _productId;
                set 
                {
                    _productId = value;
                    OnPropertyChanged(nameof(ProductId));
                }
            }

            private string _productName;
            public string ProductName
            {
                get => _productName;
                set
                {
                    _productName = value;
                    OnPropertyChanged(nameof(ProductName));
                }
            }

            private decimal _price;
            public decimal Price
            {
                get => _price;
                set
                {
                    _price = value;
                    OnPropertyChanged(nameof(Price));
                }
            }

            private int _quantity;
            public int Quantity
            {
                get => _quantity;
                set
                {
                    // An over-stock value is replaced by Stock after the message; e.g. with Stock
                    // 3, setting 5 stores 3. Values at or below Stock, including 0, are stored as
                    // given.
                    if (value > _stock)
                    {
                        MessageBoxCustom.Show("Số lượng sản phẩm trong kho không đủ!", "Lỗi");
                        _quantity = _stock;
                        OnPropertyChanged(nameof(Quantity));
                    }
                    else
                    {
                        _quantity = value;
                        OnPropertyChanged(nameof(Quantity));
                    }
                }
            }

            /// <summary>
            /// Setting Stock does not re-check the current Quantity, so a lower Stock takes effect
            /// only on the next Quantity assignment.
            /// </summary>
            private int _stock;
            public int Stock
            {
                get => _stock;
                set
                {
                    _stock = value;
                    OnPropertyChanged(nameof(Stock));
                }
            }
        }

        #endregion ============ Temp Class ============
    }
}
