/*
 * Builds the user control from its XAML layout through InitializeComponent; the code-behind adds
 * no fields, handlers or logic of its own.
 */
using SelraNor.Classes;
using SelraNor.Helpers;
using SelraNor.Models;
using SelraNor.Views;
using System.Windows;
using System.Windows.Controls;
using MessageBox = System.Windows.MessageBox;

namespace SelraNor.Views.Options.Views
{
    /// <summary>
    /// Interaction logic for ClientTypeControl.xaml
    /// </summary>
    public partial class ClientTypeControl : System.Windows.Controls.UserControl
    {
        public ClientTypeControl()
        {
            InitializeComponent();
        }
    }
}
