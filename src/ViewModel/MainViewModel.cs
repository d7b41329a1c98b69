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

        private bool _isChecked; // 1. Declare the backing field (private field)

        // 2. Define the public property with the proper syntax
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;         // Assign the new value to the backing field
                OnPropertyChanged("IsChecked"); // Tell the view so it updates the display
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

            // Logic when an option is clicked
            SettingSelectedCommand = new RelayCommand(ExecuteSettingSelection);
        }

        /// <summary>
        /// Selecting an entry only shows its text in a message box; a null or other item type does
        /// nothing.
        /// </summary>
        private void ExecuteSettingSelection(object selectedItem)
        {
            // Cast the object to NavigationItem
            var item = selectedItem as NavigationItem;
            if (item != null)
            {
                MessageBox.Show("Bạn đã chọn: " + item.Text);
            }
        }
    }
}
