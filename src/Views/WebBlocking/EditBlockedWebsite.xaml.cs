using SelraNor.Classes;
using SelraNor.Helpers;
using SelraNor.Models;
using System.Data.Entity;
using System.Linq;
using System.Windows;

namespace SelraNor.Views.WebBlocking
{
    /// <summary>
    /// Interaction logic for EditBlockedWebsite.xaml
    /// </summary>
    public partial class EditBlockedWebsite : Window
    {
        private WebManagement webManagement;
        private DBContext dbSet;

        /// <summary>
        /// Opens its own context and fills the fields from the record with the given id; a missing
        /// id gives null and the field reads below would throw.
        /// </summary>
        public EditBlockedWebsite(int id)
        {
            InitializeComponent();
            dbSet = new DBContext();

            webManagement = dbSet.WebManagements.FirstOrDefault(x => x.Id == id);
            txtName.Text = webManagement.Name;
            txtLink.Text = webManagement.Link;
            txtDescription.Text = webManagement.Description;
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (txtName.Text == string.Empty || txtLink.Text == string.Empty)
            {
                MessageBoxCustom.Show("Please fill in all required fields");

                return;
            }

            // A fresh context re-reads the row so the save writes what the database holds now, not
            // the copy loaded at open.
            dbSet = new DBContext();
            WebManagement appMana = await dbSet.WebManagements.Where(app => app.Id == webManagement.Id).FirstOrDefaultAsync();
            appMana.Name = txtName.Text;
            appMana.Description = txtDescription.Text;
            appMana.Link = txtLink.Text;
            
            await dbSet.SaveChangesAsync();
            // Runs after the save so the blocking refresh sees the edited row.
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
