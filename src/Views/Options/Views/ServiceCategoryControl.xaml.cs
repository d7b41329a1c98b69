/*
 * Builds the user control from its XAML layout through InitializeComponent; the code-behind
 * declares no fields or event handlers beyond that call.
 */
using SelraNor.Classes;
using SelraNor.Models;
using System.Windows;
using System.Windows.Controls;
using SelraNor.Views.Options.ServiceCategories;
using MessageBox = System.Windows.MessageBox;

namespace SelraNor.Views.Options.Views
{
    /// <summary>
    /// Interaction logic for ServiceCategoryControl.xaml
    /// </summary>
    public partial class ServiceCategoryControl : System.Windows.Controls.UserControl
    {
        public ServiceCategoryControl()
        {
            InitializeComponent();
        }
    }
}
