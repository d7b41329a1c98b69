/*
 * Changes the type of one computer. The constructor loads the computer and all types, and on load
 * the combo preselects the current type by Id. On OK the computer is updated only if the type
 * changed: it is reloaded in a fresh context, saved, then UpdateDataHelper.UpdatePcType runs. The
 * StaticData.ClientList entry with the same MAC address then gets the updated computer.
 * DialogResult tells the caller which button closed the window.
 */
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Helpers;
using SelraNor.Models;
using System.Data.Entity;
using System.Linq;
using System.Windows;
namespace SelraNor.Views.Options.ClientType.ClientTypePcList
{
    public partial class EditClientPcType : Window
    {
        private int pcId;
        /// <summary>
        /// Used only to read the original type for the preselection and the change check.
        /// </summary>
        private PersonalComputer pc;
        public EditClientPcType(int pcId)
        {
            InitializeComponent();
            this.pcId = pcId;
            DBContext db = new DBContext();
            pc = db.PersonalComputers.FirstOrDefault(x => x.Id == pcId);
            cbPcType.DisplayMemberPath = "Name";
            cbPcType.SelectedValuePath = "Id";
            cbPcType.ItemsSource = db.PersonalComputerTypes.ToList();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            cbPcType.SelectedValue = pc.PersonalComputerTypeId;
        }
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (cbPcType.SelectedIndex < 0)
            {
                MessageBoxCustom.Show("Hãy chọn loại máy!");
                return;
            }
            // SelectedValue holds the type Id because SelectedValuePath is "Id".
            int typeId = (int)cbPcType.SelectedValue;
            if (typeId != pc.PersonalComputerTypeId)
            {
                DBContext db = new DBContext();
                // This local pc hides the field and belongs to the new context, so the save runs
                // against it.
                PersonalComputer pc = db.PersonalComputers.FirstOrDefault(x => x.Id == pcId);
                pc.PersonalComputerTypeId = typeId;
                pc.PersonalComputerType = db.PersonalComputerTypes.FirstOrDefault(x => x.Id == typeId);
                db.SaveChanges();
                UpdateDataHelper.UpdatePcType();
                // Clients with no Pc are skipped through ?., and a missing match leaves the list
                // as it is.
                ClientModel clientModel = StaticData.ClientList.FirstOrDefault(x => x.Pc?.MacAddress == pc.MacAddress);
                if (clientModel != null) clientModel.Pc = pc;
            }
            // The success message and a true DialogResult also follow when the type was unchanged
            // and nothing was saved.
            MessageBoxCustom.Show("Đã sửa thành công!");
            this.DialogResult = true;
            this.Close();
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
