/*
 * Dialog that collects a cancellation reason. OK accepts only non-blank text, stores it in Reason
 * and returns DialogResult true, while Close returns false.
 */
using System.Windows;
using System.Windows.Input;

namespace SelraNor.Views.Requests
{
    public partial class RejectRequestForm : Window
    {
        /// <summary>
        /// Set only by OK, so callers should read it after ShowDialog returns true.
        /// </summary>
        public string Reason { get; set; }

        public RejectRequestForm()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtReason.Focus();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtReason.Text))
            {
                MessageBoxCustom.Show("Hãy nhập lý do huỷ!");
                return;
            }
            Reason = txtReason.Text;
            DialogResult = true;
            Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void txtReason_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Marking the key handled keeps the text box from also taking the Return. The OK
                // handler then runs with the same validation as a click.
                e.Handled = true;
                btnOk.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
            }
        }
    }
}
