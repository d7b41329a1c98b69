using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Enums;
using SelraNor.Helpers;
using SelraNor.Models;
using System;
using System.Data.SqlClient;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace SelraNor.Views.Data
{
    /// <summary>
    /// Interaction logic for ChoseFolderForm.xaml
    /// </summary>
    public partial class ChoseFolderForm : Window
    {
        private string folderPath;
        public ChoseFolderForm()
        {
            InitializeComponent();
        }

        private void btnChooseFolder_Click(object sender, RoutedEventArgs e)
        {
            var folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.Description = "Chọn thư mục lưu trữ";
            folderBrowserDialog.ShowNewFolderButton = true; // Cho phép tạo thư mục mới
            // This is the Windows Forms dialog, so its result is compared with the WinForms
            // DialogResult enum, not WPF's nullable bool.
            DialogResult result = folderBrowserDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                folderPath = folderBrowserDialog.SelectedPath;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// BackupDatabase reports success or failure, so the window closes after either message.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(folderPath))
            {
                MessageBoxCustom.Show("Vui lòng chọn thư mục lưu trữ!");
                return;
            }
            BackupDatabase();
            Close();
        }
        /// <summary>
        /// Backs up into the chosen folder; DatabaseHelper.Backup logs why a backup failed.
        /// </summary>
        public void BackupDatabase()
        {
            string file = DatabaseHelper.BackupToFolder(folderPath, DateTime.Now);
            if (file != null)
                MessageBoxCustom.Show($"Sao lưu thành công!\n{file}");
            else
                MessageBoxCustom.Show("Sao lưu thất bại! Xem chi tiết trong thư mục Log.", MessageType.Error);
        }
    }
}
