/*
 * A small dialog that lets the user pick a file path and shows it in txtFilePath. OK returns
 * DialogResult true only when a path was chosen, and callers then read the public filePath field.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SelraNor.Views.Data
{
    /// <summary>
    /// Interaction logic for ChoseFileForm.xaml
    /// </summary>
    public partial class ChoseFileForm : Window
    {
        public string filePath;
        public ChoseFileForm()
        {
            InitializeComponent();
        }

        private void btnChoseFile_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Tệp văn bản (*.txt)|*.txt|Tất cả tệp (*.*)|*.*",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
            };

            if (openFileDialog.ShowDialog() == true)
            {
                // Only a confirmed choice replaces filePath, so cancelling the picker keeps any
                // earlier path.
                filePath = openFileDialog.FileName;
                txtFilePath.Text = filePath;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Xử lý sự kiện khi btnOk được nhấp
            if (string.IsNullOrEmpty(filePath))
            {
                MessageBoxCustom.Show("Đường dẫn tới file trống!");
                return;
            }
            // This makes ShowDialog return true to the caller; Cancel closes without setting it,
            // so ShowDialog returns false.
            this.DialogResult = true;
            Close();
        }

    }
}
