/*
 * Builds the support view by loading its XAML layout only, with no data context set here.
 */
using System.Windows.Controls;

namespace SelraNor.Views
{
    /// <summary>
    /// SupportControl.xaml 的交互逻辑
    /// </summary>
    public partial class SupportControl : UserControl
    {
        public SupportControl()
        {
            InitializeComponent();
        }
    }
}
