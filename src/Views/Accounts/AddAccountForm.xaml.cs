/*
 * Dialog that creates a user account. On load it offers only roles whose id is greater than the
 * signed-in user's role id. OK validates the required fields, the user name, the optional
 * balances, email and birth date text, rejects a user name already in the database, stores the
 * password through EncryptionHelper.Encrypt and saves the user with NeedSync and
 * NeedChangePassword set, leaving the new id in userId for the caller. The balance boxes are
 * enabled only while the edit-balance box is checked and the signed-in user holds the set-money
 * permission.
 */
using System;
using System.Linq;
using SelraNor.Models;
using System.Windows;
using System.Windows.Controls;
using SelraNor.Classes;
using System.Text.RegularExpressions;
using SelraNor.Helpers;
using SelraNor.Data;
using SelraNor.Enums;
using System.Data.Entity;

namespace SelraNor.Views.Accounts
{
    /// <summary>
    /// Interaction logic for AddAccountForm.xaml
    /// </summary>
    public partial class AddAccountForm : Window
    {
        DBContext db;
        /// <summary>
        /// Zero until a save succeeds; then the id of the created user, for the opener to read
        /// after ShowDialog returns true.
        /// </summary>
        public int userId = 0;

        public AddAccountForm()
        {
            InitializeComponent();
            db = new DBContext();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            AccountType.DisplayMemberPath = "Name";
            AccountType.SelectedValuePath = "Id";
            // Needs StaticData.User set. Roles with an id at or below the signed-in user's are
            // left out, so the list never contains the user's own role or any lower-numbered one.
            AccountType.ItemsSource = await db.UserRoles.Where(x => x.Id > StaticData.User.UserRoleId).ToListAsync();
            // Defaults to the customer role; if it is not in the filtered list, nothing is selected
            // and Save asks for a role.
            AccountType.SelectedValue = UserRoleType.Customer;
        }

        private async void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(FullName.Text) || string.IsNullOrEmpty(UserName.Text) ||
                string.IsNullOrEmpty(Password.Password))
            {
                MessageBoxCustom.Show("Hãy điền đầy đủ thông tin!");
                return;
            }

            if (AccountType.SelectedItem == null)
            {
                MessageBoxCustom.Show("Hãy chọn loại tài khoản!");
                return;
            }

            // The lower-cased name is written back to the box first, so the space check, the
            // duplicate lookup and the stored name all use that form.
            UserName.Text = UserName.Text.ToLower();
            if (UserName.Text.Contains(" "))
            {
                MessageBoxCustom.Show("Thông tin tài khoản không được có khoảng trắng!");
                return;
            }

            // An empty box means zero. Parsing accepts the group separators the TextChanged
            // handlers insert only as far as the current culture does.
            decimal accountBalance = 0;
            if(!string.IsNullOrEmpty(AccountBalance.Text))
            {
                if(!decimal.TryParse(AccountBalance.Text, out accountBalance))
                {
                    MessageBoxCustom.Show("Số tiền không hợp lệ!");
                    return;
                }
            }

            decimal promoBalance = 0;
            if (!string.IsNullOrEmpty(PromotionBalance.Text))
            {
                if (!decimal.TryParse(PromotionBalance.Text, out promoBalance))
                {
                    MessageBoxCustom.Show("Số tiền khuyến mãi không hợp lệ!");
                    return;
                }
            }

            var regexMail = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,3})+)$");
            if(!string.IsNullOrWhiteSpace(Email.Text) && !regexMail.IsMatch(Email.Text))
            {
                MessageBoxCustom.Show("Email không hợp lệ!");
                return;
            }

            // The date text must look like d/m/yyyy or m/d/yyyy. The date itself is the picker's
            // SelectedDate, read from that text in the picker's own culture.
            var regexBirthDate = new Regex(@"^\d{1,2}/\d{1,2}/\d{4}$", RegexOptions.IgnorePatternWhitespace);
            if (!string.IsNullOrWhiteSpace(BirthDate.Text) && !regexBirthDate.IsMatch(BirthDate.Text))
            {
                MessageBoxCustom.Show("Ngày sinh không hợp lệ!");
                return;
            }

            var birthdate = string.IsNullOrWhiteSpace(BirthDate.Text) ? null : BirthDate.SelectedDate;

            // A count above zero means the lower-cased name is already taken.
            bool isAvailable = await db.Users.Where(x => x.UserName == UserName.Text).CountAsync() > 0 ? false : true;
            if(!isAvailable)
            {
                MessageBoxCustom.Show("Tên tài khoản đã được sử dụng!");
                return;
            }

            string password = EncryptionHelper.Encrypt(Password.Password);

            var newUser = new User
            {
                UserName = UserName.Text,
                Password = password,
                Email = Email.Text,
                Name = FullName.Text,
                Phone = Phone.Text,
                Address = Address.Text,
                UserRoleId = (int)AccountType.SelectedValue,
                Active = true,
                CreateAt = DateTime2.Now,
                UpdateAt = DateTime2.Now,
                IdentityCard = IdentityCardNumber.Text,
                AccountBalance = accountBalance,
                PromotionBalance = promoBalance,
                Note = Description.Text,
                BirthDate = birthdate,
                NeedSync = true,
                NeedChangePassword = true
            };

            db.Users.Add(newUser);
            await db.SaveChangesAsync();

            // Id is filled in by SaveChangesAsync, so it is read only after the save.
            userId = newUser.Id;

            DialogResult = true;
            Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void IsEditBalance_Checked(object sender, RoutedEventArgs e)
        {
            // Without the permission the box is unticked again and both fields disabled; unticking
            // also raises Unchecked, which disables them as well.
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.ACCOUNT, PermissionAction.SETMONEY))
            {
                IsEditBalance.IsChecked = false;
                AccountBalance.IsEnabled = false;
                PromotionBalance.IsEnabled = false;

                MessageBoxCustom.Show("Bạn không có quyền gán số dư!");
                return;
            }
            else
            {
                AccountBalance.IsEnabled = true;
                PromotionBalance.IsEnabled = true;
            }
        }

        private void IsEditBalance_Unchecked(object sender, RoutedEventArgs e)
        {
            AccountBalance.IsEnabled = false;
            PromotionBalance.IsEnabled = false;
        }

        private void AccountBalance_TextChanged(object sender, TextChangedEventArgs e)
        {
            string enteredText = AccountBalance.Text;
            int cursorPos = AccountBalance.SelectionStart;

            // Same scheme as the withdraw amount box: strip comma and dot, re-format with N0 in
            // the current culture, then shift the caret by the change in length.
            string removeCommaText = enteredText.Replace(",", "").Replace(".", "");

            if (decimal.TryParse(removeCommaText, out decimal value))
            {
                string formattedText = string.Format("{0:N0}", value);

                if (enteredText != formattedText)
                {
                    AccountBalance.Text = formattedText;

                    int addLength = formattedText.Length - enteredText.Length;
                    int newCursorPos = cursorPos + addLength;
                    if (newCursorPos < 0) newCursorPos = 0;
                    if (newCursorPos > formattedText.Length) newCursorPos = formattedText.Length;
                    AccountBalance.SelectionStart = newCursorPos;
                }
            }
        }

        private void PromotionBalance_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Here the text is parsed as it stands and the caret moves at most one place whatever
            // the change in length: "12345" with caret 5 becomes "12,345" (length 6), so the caret
            // goes to 6.
            if (decimal.TryParse(PromotionBalance.Text, out decimal value))
            {
                int currentLength = PromotionBalance.Text.Length;
                int selectionStart = PromotionBalance.SelectionStart;
                PromotionBalance.Text = string.Format("{0:N0}", value);
                int newLength = PromotionBalance.Text.Length;
                if (newLength > currentLength) selectionStart++;
                if (newLength < currentLength) selectionStart--;
                PromotionBalance.SelectionStart = selectionStart < 0 ? 0 : selectionStart;
            }
        }
    }
}
