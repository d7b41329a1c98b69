/*
 * Edits the name, link and description of one blocked website. The constructor loads the entry by
 * id and fills the text boxes. On OK, a new context re-reads the entry by the same id and writes
 * the edited fields. It then saves, refreshes blocking and closes the dialog with DialogResult
 * true, leaving the isActive flag as it was.
 */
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
        private DBContext db;

        public EditBlockedWebsite(int id)
        {
            InitializeComponent();
            db = new DBContext();

            // The entry loaded here only fills the form and supplies the id for btnOk.
            webManagement = db.WebManagements.FirstOrDefault(x => x.Id == id);
            txtName.Text = webManagement.Name;
            txtLink.Text = webManagement.Link;
            txtDescription.Text = webManagement.Description;
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // As in AddBlockedWebsite, only an exactly empty name or link is rejected.
            if (txtName.Text == string.Empty || txtLink.Text == string.Empty)
            {
                MessageBoxCustom.Show("Please fill in all required fields");

                return;
            }

            // A fresh context, so the save updates a newly tracked copy of the row rather than the
            // one loaded in the constructor.
            db = new DBContext();
            WebManagement website = await db.WebManagements.Where(web => web.Id == webManagement.Id).FirstOrDefaultAsync();
            website.Name = txtName.Text;
            website.Description = txtDescription.Text;
            website.Link = txtLink.Text;
            
            await db.SaveChangesAsync();
            // Runs only once the update is saved.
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
