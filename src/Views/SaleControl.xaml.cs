/*
 * Backs the sale view by giving it a fresh ServiceViewModel as data context, then turning each new
 * control width into a column count from 1 to 6 on that view model, so wider controls show more
 * columns.
 */
using SelraNor.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace SelraNor.Views
{
    /// <summary>
    /// SaleControl.xaml 的交互逻辑
    /// </summary>
    public partial class SaleControl : UserControl
    {
        public SaleControl()
        {
            InitializeComponent();
            DataContext = new ServiceViewModel();
        }

        /// <summary>
        /// 控件大小事件
        /// </summary>
        private void SaleControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double width = e.NewSize.Width;
            // If the data context has been replaced by something other than a ServiceViewModel,
            // resizing leaves the column count unchanged.
            if (!(DataContext is ServiceViewModel viewModel)) return;
            // Each upper bound is exclusive, so a width of 1150 skips the first two branches and
            // gets 3 columns, and exactly 1700 gets 6.
            if (width < 800)
            {
                viewModel.ColumnAmount = 1;
            } else if (width < 1100)
            {
                viewModel.ColumnAmount = 2;
            }
            else if (width < 1200)
            {
                viewModel.ColumnAmount = 3;
            }
            else if (width < 1400)
            {
                viewModel.ColumnAmount = 4;
            }
            else if (width < 1700)
            {
                viewModel.ColumnAmount = 5;
            }
            else
            {
                viewModel.ColumnAmount = 6;
            }
        }
    }
}
