/*
 * Builds the user control from its XAML layout through InitializeComponent and adds no behavior of
 * its own.
 */
using SelraNor.Classes;
using SelraNor.Models;
using System.Data.Entity;
using System.Windows;

namespace SelraNor.Views.Options.Views
{
    /// <summary>
    /// Interaction logic for PromotionControl.xaml
    /// </summary>
    public partial class PromotionControl : System.Windows.Controls.UserControl
    {

        public PromotionControl()
        {
            InitializeComponent();          
        }


    }
}
