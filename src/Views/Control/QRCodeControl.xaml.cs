/*
 * Shows a payment QR code. UpdateInfo writes the amount and description to the screen, builds an
 * image URL from a fixed bank id and account number plus the amount and content, and loads that
 * URL into imgQRCode. The loading indicator is shown for the duration and hidden in the finally
 * block, whether or not an exception occurs; exceptions are shown in a message box. The Loaded
 * handler is empty, so this code sets the content only through UpdateInfo.
 */
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Helpers;
using SelraNor.Models;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;

namespace SelraNor.Views.Control
{
    /// <summary>
    /// Interaction logic for QRCodeControl.xaml
    /// </summary>
    public partial class QRCodeControl : UserControl
    {
        public QRCodeControl()
        {
            InitializeComponent();
        }

        private async void QrCodeControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private Task<string> GenerateQRAsync(string BankId, string AccountNo, int Amount, string Content)
        {
            return Task.Run(() =>
            {
                // Only Content is escaped, because it is free text that can hold spaces or
                // symbols; the other parts are inserted as given, e.g. content "Nap tien" becomes
                // "Nap%20tien".
                return $"https://img.vietqr.io/image/{BankId}-{AccountNo}-compact.png?amount={Amount}&addInfo={Uri.EscapeDataString(Content)}";
            });
        }
        public async void UpdateInfo(int amount, string content)
        {
            try
            {
                Loading.Visibility = Visibility.Visible;
                
                string bankId = "TCB";
                string accountNo = "0123456789";
                // N0 formats with group separators and no decimals in the current culture, e.g.
                // 50000 shows as 50,000 under an English culture.
                txtAmount.Text = amount.ToString("N0") + " VNĐ";
                txtDescription.Text = content;

                var apiUrl = await GenerateQRAsync(bankId, accountNo, amount, content);
                // Hiển thị mã QR lên Image
                var bitmap = new System.Windows.Media.Imaging.BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri(apiUrl);
                // OnLoad makes the bitmap read the whole image when it loads rather than on later
                // display.
                bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bitmap.EndInit();
                imgQRCode.Source = bitmap;
            }
            catch (Exception ex)
            {
                MessageBoxCustom.Show("Lỗi tạo mã QR: " + ex.Message);
            }
            finally
            {
                Loading.Visibility = Visibility.Hidden;
            }
        }

    }
}
