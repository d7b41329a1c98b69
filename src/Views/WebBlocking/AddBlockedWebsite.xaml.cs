/*
 * Adds a website to the blocking list from a name, a link and an optional description. It then
 * refreshes blocking and closes the dialog with DialogResult true. The context is created with the
 * window and used once, on OK.
 */
using SelraNor.Classes;
using SelraNor.Helpers;
using SelraNor.Models;
using System.Windows;

namespace SelraNor.Views.WebBlocking
{
    /// <summary>
    /// Interaction logic for AddBlockedWebsite.xaml
    /// </summary>
    public partial class AddBlockedWebsite : Window
    {
        private DBContext db;
        public AddBlockedWebsite()
        {
            db = new DBContext();
            InitializeComponent();
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Only an exactly empty name or link is rejected, so whitespace passes, and the
            // description may be empty.
            if (txtName.Text == string.Empty || txtLink.Text == string.Empty)
            {
                MessageBoxCustom.Show("Please fill in all required fields");

                return;
            }

            db.WebManagements.Add(new WebManagement
            {
                Name = txtName.Text,
                Link = txtLink.Text,
                Description = txtDescription.Text,
                isActive = true
            });

            await db.SaveChangesAsync();
            // Runs only after the insert is saved.
            UpdateDataHelper.UpdateBlocking();

            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
