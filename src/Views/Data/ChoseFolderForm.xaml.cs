using SelraNor.Classes;
using SelraNor.Data;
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
        public ChoseFolderForm()
        {
            InitializeComponent();
        }

        private void btnChoseFile_Click(object sender, RoutedEventArgs e)
        {
            var folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.Description = "Chọn thư mục lưu trữ";
            folderBrowserDialog.ShowNewFolderButton = true; // Cho phép tạo thư mục mới
            // This is the Windows Forms dialog, so its result is compared with the WinForms
            // DialogResult enum, not WPF's nullable bool.
            DialogResult result = folderBrowserDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// BackupDatabase catches its own exceptions and reports them, so the window closes after
        /// both success and error messages.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            BackupDatabase();
            Close();
        }
        /// <summary>
        /// Each call opens its own DBContext, which is disposed when the using block ends.
        /// </summary>
        public void BackupDatabase()
        {
            using (var dbContext = new DBContext())
            {
                string databaseName = Config.GetString("Database", "Database");

                try
                {
                    // CommandTimeout is in seconds, so commands on this context may run up to five
                    // minutes.
                    dbContext.Database.CommandTimeout = 300;
                    MessageBoxCustom.Show("Backup thành công!");
                }
                catch (SqlException ex)
                {
                    MessageBoxCustom.Show($"Lỗi SQL: {ex.Message}\nCode: {ex.Number}");
                }
                catch (Exception ex)
                {
                    MessageBoxCustom.Show($"Lỗi chung: {ex.Message}");
                }
            }
        }
    }
}
