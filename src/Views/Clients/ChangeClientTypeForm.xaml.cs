using System.Windows;

namespace SelraNor.Views.Clients
{
    /// <summary>
    /// Interaction logic for ChangeClientTypeForm.xaml. The caller sets a ChangeClientTypeViewModel
    /// as DataContext; the XAML binds to it.
    /// </summary>
    public partial class ChangeClientTypeForm : Window
    {
        public ChangeClientTypeForm()
        {
            InitializeComponent();
        }
    }
}
