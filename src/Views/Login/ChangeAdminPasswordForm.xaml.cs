/*
 * Changes the signed-in staff member's password. The typed current password is encrypted and must
 * match an active, non-deleted, non-customer user with the signed-in user name. Only then are the
 * encrypted new and confirmation entries compared. On success the new encrypted value is saved and
 * StaticData.User is replaced by the entity loaded here. Cancel closes the window without touching
 * the database.
 */
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Enums;
using SelraNor.Helpers;
using SelraNor.Models;
using System;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SelraNor.Views.Login
{
    /// <summary>
    /// Interaction logic for ChangeAdminPasswordForm.xaml
    /// </summary>
    public partial class ChangeAdminPasswordForm : Window
    {
        public ChangeAdminPasswordForm()
        {
            this.InitializeComponent();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private async void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DBContext db = new DBContext();
            // Stored passwords are compared in encrypted form, so the typed value goes through the
            // same helper before the query.
            var psw = EncryptionHelper.Encrypt(Password.Password);

            // Checks the current password against the signed-in user name. Customers are excluded,
            // as at login.
            User staff = await db.Users.Include(x => x.UserRole).Where(x => x.Active && x.DeletedAt == null
                    && x.UserName == StaticData.User.UserName
                    && x.Password == psw && x.UserRoleId != UserRoleType.Customer).FirstOrDefaultAsync();

            if (staff == null)
            {
                string messageBoxText = "Mật khẩu không đúng";
                string caption = "Warning";
                MessageBoxCustom.Show(messageBoxText, caption);
                return;
            }

            var newPassword = EncryptionHelper.Encrypt(NewPassword.Password);
            var confirmPassword = EncryptionHelper.Encrypt(ConfirmPassword.Password);

            // The comparison happens after encryption, and a mismatch returns before anything is
            // written.
            if (!newPassword.Equals(confirmPassword)) 
            {
                MessageBoxCustom.Show("Mật khẩu nhập lại không trùng khớp!");
                return;
            }
            
            staff.Password = newPassword;
            db.SaveChanges();

            // The entity loaded by the query carries UserRole through the Include, so
            // StaticData.User keeps its role after the swap.
            StaticData.User = staff;
            MessageBoxCustom.Show("Đổi mật khẩu thành công");
            this.Close();
        }
    }
}
