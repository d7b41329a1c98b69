using System.Windows.Controls;

namespace SelraNor.Views
{
    /// <summary>
    /// Interaction logic for OptionNavigationControl.xaml
    /// </summary>
    public partial class OptionNavigationControl : UserControl
    {
        /// <summary>
        /// Only loads the XAML; the OptionContent presenter starts empty.
        /// </summary>
        public OptionNavigationControl()
        {
            InitializeComponent();
        }
    }
}
