/*
 * Imports members from a text file. ReadDataFromTxt parses each line into a UserPreview, and
 * LoadData fills the observable collection bound to the grid when the window loads.
 * btnAddUser_Click turns each previewed row into a customer User saved through the window's
 * DBContext. Rows whose lowercased name already exists in Users are skipped, and each new user is
 * saved on its own, so an error partway through leaves earlier rows saved. After saving, or after
 * an error, the window reports the outcome and closes.
 */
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
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SelraNor.Views.Data
{
    /// <summary>
    /// One row of the import file as shown in the grid; ReadDataFromTxt fills Username and Amount,
    /// which btnAddUser_Click uses as the user name and the starting account balance.
    /// </summary>
    public class UserPreview
    {
        public string Username { get; set; }
        public decimal Amount { get; set; }
        public string Password { get; set; }
    }
    /// <summary>
    /// Interaction logic for DataPreviewForm.xaml
    /// </summary>
    public partial class DataPreviewForm : Window, INotifyPropertyChanged
    {
        string filePath;
        DBContext db;
        UserPreview _selectedItem;

        public event PropertyChangedEventHandler PropertyChanged;
        public ObservableCollection<UserPreview> data = new ObservableCollection<UserPreview>();

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged, so bindings to
        /// SelectedItem refresh each time.
        /// </summary>
        public UserPreview SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                NotifyPropertyChanged(nameof(SelectedItem));
            }
        }
        public DataPreviewForm(string filePath)
        {
            InitializeComponent();
            this.filePath = filePath;
            this.DataContext = this;
            // One DBContext lives as long as the window and is shared by every save in
            // btnAddUser_Click.
            this.db = new DBContext();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The grid is bound to the same ObservableCollection that LoadData refills, so Clear
            // and Add show up without rebinding.
            dataGrid.ItemsSource = data;
            LoadData();
        }
        private void LoadData()
        {
            List<UserPreview> list = ReadDataFromTxt(filePath);
            data.Clear();
            list.ForEach(data.Add);
            // The count covers parsed rows only; skipped lines are not counted.
            txtMemberCount.Text = data.Count.ToString() + " hội viên";
        }

        private List<UserPreview> ReadDataFromTxt(string filePath)
        {
            var dataList = new List<UserPreview>();

            if (!File.Exists(filePath))
            {
                MessageBoxCustom.Show("Không tìm thấy file dữ liệu");
                return dataList;
            }

            try
            {
                // File.ReadLines streams the file line by line. A valid line is "name|amount" with
                // a whole number, e.g. "an|50000" gives Username "an" and Amount 50000, while
                // "an|50000|x" or "an|5.5" fails the check and is skipped. A read error returns
                // the rows collected before it.
                foreach (var line in File.ReadLines(filePath))
                {
                    if (string.IsNullOrWhiteSpace(line)) continue;

                    var parts = line.Split('|');
                    if (parts.Length == 2 && int.TryParse(parts[1], out int amount))
                    {
                        dataList.Add(new UserPreview
                        {
                            Username = parts[0],
                            Amount = amount
                        });
                        NotifyPropertyChanged(nameof(ReadDataFromTxt));
                    }
                    else
                    {
                        // Log hoặc xử lý dòng lỗi
                        Console.WriteLine("Dòng không hợp lệ, bỏ qua: " + line);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxCustom.Show("Đã xảy ra lỗi khi đọc tệp: " + ex.Message);
            }

            return dataList;
        }
        private async void btnAddUser_Click(object sender, RoutedEventArgs e)
        {
            loading.Visibility = Visibility.Visible;

            try
            {
                foreach (UserPreview item in data)
                {
                    decimal accountBalance = item.Amount;
                    // The name is lowercased before both the existence check and the insert, so
                    // "An|10" and "an|20" in one file yield one user with balance 10: the first is
                    // saved before the second is checked.
                    string username = item.Username.ToLower();
                    decimal promoBalance = default;

                    // Regex cho email và ngày sinh
                    var regexMail = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,3})+)$");
                    var regexBirthDate = new Regex(@"^\d{1,2}/\d{1,2}/\d{4}$", RegexOptions.IgnorePatternWhitespace);

                    DateTime? birthdate = null;

                    // Kiểm tra nếu username đã tồn tại
                    bool userExists = await db.Users.CountAsync(x => x.UserName == username) > 0;
                    // An existing user is left untouched, with no balance added.
                    if (userExists)
                        continue;

                    // Mã hoá mật khẩu và tạo user mới
                    // Each imported member starts with config.ini [Import] MemberPassword and has
                    // to change it (NeedChangePassword).
                    string password = EncryptionHelper.Encrypt(Config.GetString("Import", "MemberPassword"));

                    // Email, phone, address and birth date stay null because the file carries only
                    // name and amount; the name doubles as the display name, and PromotionBalance
                    // is 0.
                    var newUser = new User()
                    {
                        UserName = username,
                        Password = password,
                        Email = null,
                        Name = username,
                        Phone = null,
                        Address = null,
                        UserRoleId = UserRoleType.Customer,
                        Active = true,
                        CreateAt = DateTime2.Now,
                        UpdateAt = DateTime2.Now,
                        IdentityCard = null,
                        AccountBalance = accountBalance,
                        PromotionBalance = promoBalance,
                        Note = null,
                        BirthDate = birthdate,
                        NeedSync = true,
                        NeedChangePassword = true,
                    };

                    db.Users.Add(newUser);
                    // Saving inside the loop keeps each insert separate and makes it visible to
                    // the next row's existence check.
                    await db.SaveChangesAsync();
                }
            }
            catch (Exception ex)
            {
                // Rows saved before the failure stay saved; importing the file again skips them.
                loading.Visibility = Visibility.Hidden;
                MessageBoxCustom.Show("Đã xảy ra lỗi khi lưu dữ liệu: " + ex.Message);
                Close();
                return;
            }
            loading.Visibility = Visibility.Hidden;
            MessageBoxCustom.Show("Thêm dữ liệu thành công!");
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            data = null;
            this.Close();
        }

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Callers that pass no name get the calling member's name through CallerMemberName.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

}
