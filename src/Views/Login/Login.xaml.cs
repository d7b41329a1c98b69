/*
 * Signs staff in against the local database and opens the main window. On load it checks for an
 * active admin. If none exists, it shows the first-account dialog modally and then either prefills
 * the new user name or closes. A successful login attaches the user's role, stores the user in
 * StaticData and shows the maximized MainWindow titled with the role name. Closing while nobody is
 * signed in disposes the tray icon and ends the process.
 */
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Enums;
using SelraNor.Helpers;
using SelraNor.Models;
using SelraNor.Services.Impl;
using SelraNor.ViewModel;
using HandyControl.Tools.Extension;
using MaterialDesignThemes.Wpf;
using System;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelraNor.Views.Login
{
    public partial class Login : Window
    {
        public Login()
        {
            this.DataContext = new LoginViewModel();

            InitializeComponent();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            UserName.Focus();
            await CheckFirstLaunch();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A successful login sets StaticData.User before calling Close, so only a cancelled or
            // failed sign-in reaches this exit path.
            if (StaticData.User == null)
            {
                StaticData.NotifyIcon.Visible = false;
                // The icon is released and the tray icon disposed before Environment.Exit ends the
                // process.
                StaticData.NotifyIcon.Icon.Dispose();
                StaticData.NotifyIcon.Icon = null;
                StaticData.NotifyIcon.Dispose();
                StaticData.NotifyIcon = null;
                Environment.Exit(Environment.ExitCode);
            }
        }

        private async void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            LoginViewModel vm = DataContext as LoginViewModel;

            if (vm.validateForm())
            {
                DBContext db = new DBContext();
                var psw = EncryptionHelper.Encrypt(vm.Password);

                // Only active, non-deleted users who are not customers may sign in.
                User user = await db.Users.Where(x => x.Active && x.DeletedAt == null
                    && x.UserName == vm.UserName
                    && x.Password == psw && x.UserRoleId != UserRoleType.Customer).FirstOrDefaultAsync();

                if (user == null)
                {
                    string messageBoxText = "Sai tài khoản hoặc mật khẩu";
                    string caption = "Warning";
                    MessageBoxCustom.Show(messageBoxText, caption);
                    return;
                }

                // The query has no Include, so the role is loaded separately; the title below
                // needs its Name.
                user.UserRole = await db.UserRoles.FirstOrDefaultAsync(x => x.Id == user.UserRoleId);
                StaticData.User = user;

                MainWindow view = new MainWindow();
                // StaticData.MainWindow is set before Show, so it is available as soon as the
                // window appears.
                StaticData.MainWindow = view;
                view.WindowState = WindowState.Maximized;
                view.Title += " - [ " + user.UserRole.Name + " ]";
                view.Show();
                // Closing here does not exit, because StaticData.User is already set.
                this.Close();
            }
            else
            {
                string messageBoxText = "Hãy nhập tài khoản và mật khẩu";
                string caption = "Warning";
                MessageBoxCustom.Show(messageBoxText, caption);
            }
        }

        private void UserName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Password.Focus();
                e.Handled = true;
            }
        }

        private void Password_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                LoginButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                e.Handled = true;
            }
        }

        private async Task CheckFirstLaunch()
        {
            DBContext db = new DBContext();
            // It is a first launch when no active, non-deleted admin user exists.
            int adminCount = await db.Users.Where(x => x.Active && x.DeletedAt == null && x.UserRoleId == UserRoleType.Admin).CountAsync();
            // Zero active admins means a first launch, for example on an empty database or when
            // every admin is deleted.
            if (adminCount <= 0)
            {
                CreateFirstAccountForm CreateFirstAccountForm = new CreateFirstAccountForm();
                CreateFirstAccountForm.Owner = this;
                CreateFirstAccountForm.ShowInTaskbar = false;

                // ShowDialog blocks until the form closes. True means the admin was saved, while
                // false or null ends in Close, which exits through Window_Closing.
                var result = CreateFirstAccountForm.ShowDialog();
                if (result == true)
                {
                    UserName.Focus();
                    UserName.Text = CreateFirstAccountForm.Username;
                    Password.Focus();
                }
                else
                {
                    Close();
                }
            }
        }
    }
}
