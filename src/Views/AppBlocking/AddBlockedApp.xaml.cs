/*
 * Dialog that adds an application entry to AppManagements. OK requires a name and a file name,
 * saves the row as active, calls UpdateDataHelper.UpdateBlocking and closes with DialogResult
 * true.
 */
using SelraNor.Classes;
using SelraNor.Enums;
using SelraNor.Helpers;
using SelraNor.Models;
using System;
using System.Data.Entity;
using System.Windows;
using System.Windows.Controls;

namespace SelraNor.Views.AppBlocking
{
    public partial class AddBlockedApp : Window
    {
        private DBContext db;

        public AddBlockedApp()
        {
            InitializeComponent();
            db = new DBContext();
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Only exactly empty text is refused, so whitespace passes; the description may be
            // left empty.
            if (txtName.Text == string.Empty || txtFileName.Text == string.Empty)
            {
                MessageBoxCustom.Show("Hãy nhập đầy đủ thông tin!");
                return;
            }
            db.AppManagements.Add(new AppManagement
            {
                Name = txtName.Text,
                FileName = txtFileName.Text,
                Description = txtDescription.Text,
                isActive = true
            });
            await db.SaveChangesAsync();
            // Runs after the save has completed, so the new row is already stored when it is
            // called.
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
