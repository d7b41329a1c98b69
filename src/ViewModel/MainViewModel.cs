using SelraNor.Models;
using MaterialDesignThemes.Wpf;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace SelraNor.ViewModel
{
    /// <summary>
    /// Main window view model with the list of settings entries and the selection command.
    /// </summary>
    public class MainViewModel : BaseViewModel
    {
        public List<NavigationItem> SettingsOptions { get; }
        public ICommand SettingSelectedCommand { get; }

        private bool _isChecked; // 1. Khai báo biến nền (Private field)

        // 2. Định nghĩa thuộc tính Public theo đúng cú pháp
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;         // Gán giá trị mới cho biến nền
                OnPropertyChanged("IsChecked"); // Thông báo cho View biết để đổi giao diện
            }
        }

        public MainViewModel()
        {
            SettingsOptions = new List<NavigationItem>()
            {
                new NavigationItem() { Text = "Cài đặt chung", Icon = MaterialDesignThemes.Wpf.PackIconKind.Tune},
                new NavigationItem() { Text = "Giao diện", Icon = MaterialDesignThemes.Wpf.PackIconKind.Color},
                new NavigationItem() { Text = "Tài khoản", Icon = MaterialDesignThemes.Wpf.PackIconKind.Account},
            };

            // Logic khi bấm vào 1 option
            SettingSelectedCommand = new RelayCommand(ExecuteSettingSelection);
        }

        /// <summary>
        /// Selecting an entry only shows its text in a message box; a null or other item type does
        /// nothing.
        /// </summary>
        private void ExecuteSettingSelection(object selectedItem)
        {
            // Ép kiểu object về NavigationItem
            var item = selectedItem as NavigationItem;
            if (item != null)
            {
                MessageBox.Show("Bạn đã chọn: " + item.Text);
            }
        }
    }
}
