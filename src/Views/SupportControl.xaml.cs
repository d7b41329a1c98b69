using System.Windows.Controls;

namespace SelraNor.Views
{
    /// <summary>
    /// Interaction logic for SupportControl.xaml
    /// </summary>
    public partial class SupportControl : UserControl
    {
        public SupportControl()
        {
            // Only loads the XAML. No DataContext is set here, so the page inherits its parent's.
            InitializeComponent();
        }
    }
}
