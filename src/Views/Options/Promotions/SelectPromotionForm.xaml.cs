/*
 * Lets the user choose which kind of promotion to add (weekly, monthly or period) and opens the
 * matching form modally. Each choice passes the child form's dialog result on as this window's own
 * result and then closes, so the caller receives the child's outcome. The close button returns
 * false.
 */
using SelraNor.Classes;
using SelraNor.Models;
using System.Windows;

namespace SelraNor.Views.Options.Promotions
{
    /// <summary>
    /// Interaction logic for SelectPromotionForm.xaml
    /// </summary>
    public partial class SelectPromotionForm : Window
    {
        public SelectPromotionForm()
        {
            InitializeComponent();
        }

        private void btnWeekly_Click(object sender, RoutedEventArgs e)
        {
            var frm = new AddWeeklyPromotionForm();
            // ShowDialog returns a nullable bool, which is assigned straight to DialogResult.
            DialogResult = frm.ShowDialog();
            Close();
        }

        private void btnMonthly_Click(object sender, RoutedEventArgs e)
        {
            var frm = new AddMonthlyPromotionForm();
            DialogResult = frm.ShowDialog();
            Close();
        }

        private void btnPeriod_Click(object sender, RoutedEventArgs e)
        {
            var frm = new AddPeriodPromotionForm();
            DialogResult = frm.ShowDialog();
            Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
