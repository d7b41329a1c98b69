/*
 * Dialog that edits one user's profile and password and opens the top-up, bonus and withdraw
 * dialogs for that user. The constructor loads the user into its DBContext, binds it as
 * DataContext and enables fields and buttons according to the signed-in user's permissions. OK
 * re-reads the row, copies the form values onto it, saves with NeedSync set and then calls
 * UpdateDataHelper.UpdateAccount. After each money dialog closes, a fresh DBContext reloads the
 * user and DataContext is reset so the bindings show the new balance.
 */
using System;
using System.Linq;
using SelraNor.Models;
using System.Windows;
using SelraNor.Helpers;
using SelraNor.Classes;
using System.Text.RegularExpressions;
using SelraNor.Data;
using SelraNor.Enums;
using System.Data.Entity;

namespace SelraNor.Views.Accounts
{
    /// <summary>
    /// Interaction logic for EditAccountForm.xaml
    /// </summary>
    public partial class EditAccountForm : Window
    {
        DBContext db;
        /// <summary>
        /// Kept apart from user so the money dialogs and reloads use the id even after user has
        /// been replaced.
        /// </summary>
        private readonly int userId;
        private User user;

        public EditAccountForm(int userId)
        {
            InitializeComponent();

            db = new DBContext();
            this.userId = userId;
            user = db.Users.FirstOrDefault(x => x.Id == userId);
            AccountType.DisplayMemberPath = "Name";
            AccountType.SelectedValuePath = "Id";
            // Unlike the add form, this list also includes the signed-in user's own role, since
            // the filter is at-or-above rather than strictly above.
            AccountType.ItemsSource = db.UserRoles.Where(x => x.Id >= StaticData.User.UserRoleId).ToList();
            DataContext = user;

            PermissionCheck();
        }

        private async void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(FullName.Text))
            {
                MessageBoxCustom.Show("Hãy điền đầy đủ thông tin!");
                return;
            }

            var regexMail = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,3})+)$");
            if (!string.IsNullOrWhiteSpace(Email.Text) && !regexMail.IsMatch(Email.Text))
            {
                MessageBoxCustom.Show("Email không hợp lệ!");
                return;
            }

            var regexBirthDate = new Regex(@"^\d{1,2}/\d{1,2}/\d{4}$", RegexOptions.IgnorePatternWhitespace);
            if (!string.IsNullOrWhiteSpace(BirthDate.Text) && !regexBirthDate.IsMatch(BirthDate.Text))
            {
                MessageBoxCustom.Show("Ngày sinh không hợp lệ!");
                return;
            }

            // The picker's SelectedDate, which the save below reads too; its text is in the
            // picker's culture, which need not be the current one.
            var birthdate = string.IsNullOrWhiteSpace(BirthDate.Text) ? null : BirthDate.SelectedDate;

            // Queried from the current DBContext, which already tracks this user, so it returns
            // that tracked instance rather than a second copy.
            var userUpdate = await db.Users.Where(u => u.Id == user.Id).FirstOrDefaultAsync();
            userUpdate.Email = Email.Text;
            userUpdate.Name = FullName.Text;
            userUpdate.Phone = Phone.Text;
            userUpdate.Address = Address.Text;
            userUpdate.UpdateAt = DateTime2.Now;
            userUpdate.IdentityCard = IdentityCardNumber.Text;
            userUpdate.Note = Description.Text;
            userUpdate.BirthDate = BirthDate.SelectedDate;
            userUpdate.NeedSync = true;
            // An empty password box leaves the stored password as it is; any other value is
            // encrypted with the same helper the add form uses.
            if (!string.IsNullOrEmpty(Password.Password))
                userUpdate.Password = EncryptionHelper.Encrypt(Password.Password);

            await db.SaveChangesAsync();

            // Runs only after SaveChangesAsync has completed, with the id of the saved row.
            UpdateDataHelper.UpdateAccount(userUpdate.Id);

            DialogResult = true;
            Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false to the opener.
            Close();
        }

        private async void btnTopup_Click(object sender, RoutedEventArgs e)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.ACCOUNT, PermissionAction.TOPUP))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }

            // ShowDialog blocks until the top-up dialog closes, so the reload below sees whatever
            // it saved.
            new AccountTopupForm(userId).ShowDialog();

            // A new context is needed because the old one would hand back its already-tracked
            // entity with the old balance rather than the saved values.
            db = new DBContext();
            var user = db.Users.FirstOrDefault(x => x.Id == userId);

            // Clearing and then setting DataContext rebinds every field to the reloaded entity.
            DataContext = null;
            this.user = user;
            DataContext = this.user;
        }

        private async void btnBonus_Click(object sender, RoutedEventArgs e)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.ACCOUNT, PermissionAction.BONUS))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }

            // Same reload as after top-up, done whatever the dialog's result.
            new AccountBonusForm(userId).ShowDialog();

            db = new DBContext();
            var user = db.Users.FirstOrDefault(x => x.Id == userId);

            DataContext = null;
            this.user = user;
            DataContext = this.user;
        }

        private async void btnWithdrawal_Click(object sender, RoutedEventArgs e)
        {
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.ACCOUNT, PermissionAction.WITHDRAW))
            {
                await MessageDialog.ShowAsync("Bạn không có quyền truy cập!");
                return;
            }

            // Same reload again once the withdraw dialog has closed.
            new AccountWithdrawForm(userId).ShowDialog();

            db = new DBContext();
            var user = db.Users.FirstOrDefault(x => x.Id == userId);

            DataContext = null;
            this.user = user;
            DataContext = this.user; 
        }

        /// <summary>
        /// Needs StaticData.User set. Without UPDATE, all profile fields including the password are
        /// disabled, and each money button follows its own permission.
        /// </summary>
        private void PermissionCheck()
        {
            FullName.IsEnabled = StaticData.User.HavePermission(PermissionName.ACCOUNT, PermissionAction.UPDATE);
            BirthDate.IsEnabled = StaticData.User.HavePermission(PermissionName.ACCOUNT, PermissionAction.UPDATE);
            Address.IsEnabled = StaticData.User.HavePermission(PermissionName.ACCOUNT, PermissionAction.UPDATE);
            Phone.IsEnabled = StaticData.User.HavePermission(PermissionName.ACCOUNT, PermissionAction.UPDATE);
            Email.IsEnabled = StaticData.User.HavePermission(PermissionName.ACCOUNT, PermissionAction.UPDATE);
            IdentityCardNumber.IsEnabled = StaticData.User.HavePermission(PermissionName.ACCOUNT, PermissionAction.UPDATE);
            Password.IsEnabled = StaticData.User.HavePermission(PermissionName.ACCOUNT, PermissionAction.UPDATE);

            btnTopup.IsEnabled = StaticData.User.HavePermission(PermissionName.ACCOUNT, PermissionAction.TOPUP);
            btnWithdrawal.IsEnabled = StaticData.User.HavePermission(PermissionName.ACCOUNT, PermissionAction.WITHDRAW);
            btnBonus.IsEnabled = StaticData.User.HavePermission(PermissionName.ACCOUNT, PermissionAction.BONUS);
        }
    }
}
