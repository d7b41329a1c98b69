/*
 * Registers the first admin account. The form collects owner and shop details and registers the
 * owner with the cloud API. It then creates the shop there with the returned bearer token and
 * saves the returned details into application settings. Only after that does it add a local admin
 * user and close with DialogResult true. Provinces are loaded when the window opens, and picking a
 * province stores its name and reloads the wards by its code. A restore button instead stops a
 * service process, starts Restore.exe and shuts the application down.
 */
using SelraNor.Classes;
using SelraNor.Enums;
using SelraNor.Helpers;
using SelraNor.Models;
using SelraNor.Models.ApiCloudModels.Request;
using SelraNor.Models.ApiCloudModels.Response;
using SelraNor.Properties;
using SelraNor.Services.Impl;
using HandyControl.Tools.Extension;
using MaterialDesignThemes.Wpf;
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace SelraNor.Views.Login
{
    public partial class CreateFirstAccountForm : Window
    {
        /// <summary>
        /// Username is read by Login after a true dialog result to prefill its field. Password
        /// keeps the encrypted form written to the local user.
        /// </summary>
        public string Username = "";
        public string Password = "";
        public string Phone = "";
        public string Email = "";
        public string Province = "";
        public CreateFirstAccountForm()
        {
            InitializeComponent();

            // cboProvince has no SelectedValuePath, so the province is read from SelectedItem.
            // cboWard's SelectedValue is the ward name string, which goes straight into the shop
            // request.
            cboProvince.DisplayMemberPath = "Name";
            cboWard.DisplayMemberPath = "Name";
            cboWard.SelectedValuePath = "Name";
        }

        private async void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // The spinner is shown first, and every early return collapses it again.
            IsLoading.Visibility = Visibility.Visible;
            // TryParse comes last, so clientCount is assigned whenever all the checks pass. A
            // count such as "abc" gets the same message as an empty field.
            if (string.IsNullOrWhiteSpace(txtFullName.Text) || string.IsNullOrWhiteSpace(txtIdentityCard.Text) || string.IsNullOrWhiteSpace(txtPhone.Text) || string.IsNullOrWhiteSpace(txtEmail.Text) || string.IsNullOrWhiteSpace(txtAddress.Text) || string.IsNullOrWhiteSpace(txtCybername.Text) || string.IsNullOrWhiteSpace(txtClientCount.Text) || string.IsNullOrWhiteSpace(txtUsername.Text) || string.IsNullOrWhiteSpace(txtPassword.Password) || string.IsNullOrWhiteSpace(txtRepeatPassword.Password) || cboWard.SelectedValue == null || !int.TryParse(txtClientCount.Text, out int clientCount))
            {
                IsLoading.Visibility = Visibility.Collapsed;
                MessageBoxCustom.Show("Hãy nhập đầy đủ thông tin!");
                return;
            }

            // Only the space character is rejected; other whitespace inside the name passes.
            if (txtUsername.Text.Contains(" "))
            {
                IsLoading.Visibility = Visibility.Collapsed;
                MessageBoxCustom.Show("Thông tin tài khoản không được có khoảng trắng!");
                return;
            }

            if (txtRepeatPassword.Password != txtPassword.Password)
            {
                IsLoading.Visibility = Visibility.Collapsed;
                MessageBoxCustom.Show("Mật khẩu nhập lại không trùng khớp!");
                return;
            }

            Username = txtUsername.Text;
            // The local account stores the encrypted password, while userRequest below sends the
            // typed plain text to the cloud.
            Password = EncryptionHelper.Encrypt(txtPassword.Password);
            Phone = txtPhone.Text;
            Email = txtEmail.Text;

            ApiUserCloudRequestModel userRequest = new ApiUserCloudRequestModel
            {
                Phone = Phone,
                Email = Email,
                Password = txtPassword.Password,
                IdentityCard = txtIdentityCard.Text,
                Name = txtFullName.Text
            };

            // Province is the name kept by cboProvince_SelectionChanged, not a value read from the
            // combo here.
            ApiCyberRequestModel cyberRequest = new ApiCyberRequestModel
            {
                CyberName = txtCybername.Text,
                ClientCount = clientCount,
                Address = txtAddress.Text,
                Province = Province,
                Ward = cboWard.SelectedValue.ToString()
            };

            // The cloud registration must succeed before a local account is written. An exception,
            // an empty token or a shop reply other than Created returns here, leaving the database
            // untouched.
            try
            {
                CloudApiService cloudApiService = new CloudApiService();
                var result = await cloudApiService.RegisterAsync(userRequest);
                // A null result or an empty access token counts as a server failure, and no shop
                // is created.
                if (result != null && !string.IsNullOrEmpty(result.AccessToken))
                {
                    string bearerToken = result.AccessToken;
                    var addCyber = await cloudApiService.CreateCyberAsync(cyberRequest, bearerToken);

                    // Only HttpStatusCode.Created is accepted, so any other status, including 200
                    // OK, takes the error branch.
                    if (addCyber.StatusCode == System.Net.HttpStatusCode.Created)
                    {
                        Settings.Default.IdUser = result.User.id;
                        Settings.Default.ClientCount = addCyber.Cyber.ClientCount;
                        Settings.Default.Phone = userRequest.Phone;
                        // The address is rebuilt from the shop the server returned as "address,
                        // ward, province".
                        Settings.Default.Address = addCyber.Cyber.Address + ", " + addCyber.Cyber.Ward + ", " + addCyber.Cyber.Province;
                        Settings.Default.Email = userRequest.Email;
                        Settings.Default.AccessToken = bearerToken;
                        Settings.Default.TokenType = result.TokenType;
                        Settings.Default.CyberName = cyberRequest.CyberName;
                        // Save persists the values set above, and the settings now hold the bearer
                        // token.
                        Settings.Default.Save();
                        MessageBoxCustom.Show("Đăng ký thành công!", "Thông báo");
                    }
                    else
                    {
                        MessageBoxCustom.Show("Đã xảy ra lỗi không xác định từ máy chủ.!", "Cảnh báo");
                        return;
                    }

                }
                else
                {
                    MessageBoxCustom.Show("Đã xảy ra lỗi không xác định từ máy chủ.!", "Cảnh báo");
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBoxCustom.Show(ex.Message ?? "", "Cảnh báo");
                return;
            }
            finally
            {
                // The finally block also runs for the returns inside try, so the spinner is hidden
                // on every path out of the cloud step.
                IsLoading.Visibility = Visibility.Collapsed;
            }

            // Reached only after the cloud registration and shop creation both succeeded.
            DBContext db = new DBContext();

            // The admin role is the one Login counts when it decides whether this is a first
            // launch.
            User user = new User()
            {
                UserName = Username,
                Password = Password,
                Name = "ADMIN",
                UserRoleId = UserRoleType.Admin,
                UserRole = await db.UserRoles.FirstOrDefaultAsync(x => x.Id == UserRoleType.Admin),
                Phone = Phone,
                Email = Email,
                CreateAt = DateTime2.Now,
                UpdateAt = DateTime2.Now,
                NeedSync = true,
                Active = true,
                NeedChangePassword = false,
            };
            db.Users.Add(user);
            await db.SaveChangesAsync();
            IsLoading.Visibility = Visibility.Collapsed;
            // Setting DialogResult on this modal window also ends ShowDialog in Login, which then
            // prefills the user name.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Enter moves through user name, password and repeat password, and on the last one
        /// submits.
        /// </summary>
        private void txtUsername_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                txtPassword.Focus();
                e.Handled = true;
            }
        }

        private void txtPassword_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                txtRepeatPassword.Focus();
                e.Handled = true;
            }
        }

        private void txtRepeatPassword_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                AddButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Shared by the other text boxes, so Enter in any of them submits the form.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                AddButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                e.Handled = true;
            }
        }

        /// <summary>
        /// The province list comes from the cloud each time the window loads.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            CloudApiService ApiCloudService = new CloudApiService();
            var provinceData = await ApiCloudService.FetchProvinceAsync();
            cboProvince.ItemsSource = provinceData;
        }

        private async void cboProvince_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var provinceCbo = cboProvince.SelectedItem;
            if (provinceCbo != null)
            {
                var province = provinceCbo as ApiProvinceResponseModel;
                CloudApiService ApiCloudService = new CloudApiService();
                Province = province.Name;
                // Wards are requested by the province code, while only the name is kept for the
                // request.
                var wardData = await ApiCloudService.FetchWardAsync(province.Code);
                cboWard.ItemsSource = wardData;
            }
        }

        /// <summary>
        /// Stops the named service process, starts Restore.exe from the application folder with
        /// that folder as its working directory, then shuts this application down.
        /// </summary>
        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            string kill = "DorveVikService";
            ProcessHelper.KillProcess(kill);
            string path = AppDomain.CurrentDomain.BaseDirectory;
            string restorePath = Path.Combine(path, "Restore.exe");
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = restorePath;
            startInfo.WorkingDirectory = path;
            Process.Start(startInfo);
            Application.Current.Shutdown();
        }
    }
}
