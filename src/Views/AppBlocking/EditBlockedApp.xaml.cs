/*
 * Dialog that edits one AppManagements row. The constructor loads the row by Id and fills the
 * three text boxes. OK writes name, file name and description back through the same context, calls
 * UpdateDataHelper.UpdateBlocking and closes with DialogResult true.
 */
using SelraNor.Classes;
using SelraNor.Enums;
using SelraNor.Helpers;
using SelraNor.Models;
using SelraNor.Views;
using System;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SelraNor.Views.AppBlocking
{
    public partial class EditBlockedApp : Window
    {
        /// <summary>
        /// Kept mainly for its Id, which btnOk_Click uses to fetch the row again.
        /// </summary>
        private AppManagement appManagement;
        private DBContext db;

        public EditBlockedApp(int id)
        {
            InitializeComponent();
            db = new DBContext();
            appManagement = db.AppManagements.FirstOrDefault(x => x.Id == id);
            txtName.Text = appManagement.Name;
            txtFileName.Text = appManagement.FileName;
            txtDescription.Text = appManagement.Description;
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Name and file name must be non-empty; the description may be blank.
            if(txtName.Text == string.Empty || txtFileName.Text == string.Empty)
            {
                MessageBoxCustom.Show("Hãy nhập đầy đủ thông tin!");
                return;
            }
            // Fetched again by Id through the same context. Only the three text fields are
            // assigned, so isActive keeps its stored value.
            var appMana = await db.AppManagements.Where(app => app.Id == appManagement.Id)
                .FirstOrDefaultAsync();
            appMana.Name = txtName.Text;
            appMana.Description = txtDescription.Text;
            appMana.FileName = txtFileName.Text;
            await db.SaveChangesAsync();
            // Called only after the changes are saved.
            UpdateDataHelper.UpdateBlocking();
            DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }
    }
}
