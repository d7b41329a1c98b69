/*
 * Shows the shop's details on the About panel. When the control loads, each text block is filled
 * from the user-scoped application settings, and the two link handlers each open a fixed address
 * through UrlHelper.
 */
using SelraNor.Helpers;
using System.Windows.Controls;
using System.Windows;
using SelraNor.Data;
using SelraNor.Models;

namespace SelraNor.Views
{
    /// <summary>
    /// Interaction logic for AboutControl.xaml
    /// </summary>
    public partial class AboutControl : UserControl
    {
        public AboutControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            txtCyberName.Text = Properties.Settings.Default.CyberName;
            txtPhone.Text = Properties.Settings.Default.Phone;
            txtEmail.Text = Properties.Settings.Default.Email;
            txtAddress.Text = Properties.Settings.Default.Address;
            // ClientCount is stored as an integer, so it is converted to text here; its settings
            // default of 0 displays as "0".
            txtClientCount.Text = Properties.Settings.Default.ClientCount.ToString();
            txtCyberName.Text = Properties.Settings.Default.CyberName;
            txtCyberName.Text = Properties.Settings.Default.CyberName;

        }

        private void Website_Click(object sender, RoutedEventArgs e)
        {
            UrlHelper.OpenUrl("https://www.vendor.example/");
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            UrlHelper.OpenUrl("https://support.vendor.example/");
        }
    }
}
