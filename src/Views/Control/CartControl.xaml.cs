/*
 * Shows the cart by setting StaticData.CartViewModel as the DataContext once, at construction;
 * bindings in the markup read from that view model, so the control holds no cart state of its own.
 */
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Helpers;
using SelraNor.Models;
using SelraNor.Services;
using System.Data.SqlClient;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
namespace SelraNor.Views.Control
{
    /// <summary>
    /// Interaction logic for CartControl.xaml
    /// </summary>
    public partial class CartControl : UserControl
    {
        public CartControl()
        {
            InitializeComponent();
            DataContext = StaticData.CartViewModel;
        }
    }
}
