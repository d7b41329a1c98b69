/*
 * Builds the user control from its XAML layout through InitializeComponent and adds nothing more.
 */
using System.Windows;
using System.Windows.Controls;

namespace SelraNor.Views.Options.Views
{
    /// <summary>
    /// Interaction logic for ReportControl.xaml
    /// </summary>
    public partial class ReportControl : System.Windows.Controls.UserControl
    {
        public ReportControl()
        {
            InitializeComponent();

        }
    }
}
