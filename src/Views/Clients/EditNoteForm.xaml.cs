using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Models;
using System.Linq;
using System.Windows;

namespace SelraNor.Views.Clients
{
    /// <summary>
    /// Interaction logic for EditNoteForm.xaml
    /// </summary>
    public partial class EditNoteForm : Window
    {
        private string mac;
        /// <summary>
        /// Kept for the form's lifetime so the save updates the row loaded in Window_Loaded.
        /// </summary>
        private readonly DBContext db = new DBContext();
        private PersonalComputer pc;
        public EditNoteForm(string mac)
        {
            InitializeComponent();
            this.mac = mac;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            pc = db.PersonalComputers.FirstOrDefault(x => x.MacAddress == mac);
            if (pc == null)
            {
                MessageBoxCustom.Show("Không tìm thấy máy cần sửa, hãy thử lại sau!");
                DialogResult = false;
                Close();
                return;
            }
            txtNote.Text = pc.Note;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            pc.Note = txtNote.Text;
            db.SaveChanges();
            // The PC grid reads the note from the live client, matched by MAC address.
            ClientModel clientModel = StaticData.ClientList.FirstOrDefault(x => x.Pc?.MacAddress == mac);
            if (clientModel != null) clientModel.Pc.Note = pc.Note;
            DialogResult = true;
            Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
