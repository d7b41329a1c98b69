/*
 * Settings window for scheduled database backups. On load it reads the saved config and fills the
 * checkbox, radio buttons, pickers and day list from it. The user can then pick a folder, run an
 * immediate backup or save a schedule. Both the backup and save buttons require FolderAddress,
 * which comes either from the config on load or from the folder dialog. Saving reloads the config,
 * overwrites the folder, method and user input, computes NextBackupTime through DatabaseHelper and
 * writes the result with ConfigHelper.
 */
using HandyControl.Controls;
using SelraNor.Data;
using MessageBox = System.Windows.MessageBox;
using SelraNor.Enums;
using SelraNor.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace SelraNor.Views
{
    public partial class PriodicBackupForm : System.Windows.Window,INotifyPropertyChanged
    {

        /// <summary>
        /// Backing field for Enable; it is copied from chkEnable by the Checked handler and set
        /// directly in Window_Loaded.
        /// </summary>
        private bool _enable;
        public bool Enable
        {
            get { return _enable; }
            set
            {
                _enable = value;
                // Raised on every set, even when the value does not change.
                OnPropertyChanged(nameof(Enable));
            }
        }
        /// <summary>
        /// Chosen backup folder; it stays null until the config supplies one or the dialog returns
        /// OK, and while it is null or empty both backup and save stop with a prompt.
        /// </summary>
        public string FolderAddress;
        /// <summary>
        /// Display list for cboWeek, Monday first; each DayOfWeek appears exactly once, so the
        /// lookup by Day in Window_Loaded matches at most one entry.
        /// </summary>
        public List<Week> weeks = new List<Week>
        {
            new Week { Day = DayOfWeek.Monday, Name = "Thứ Hai" },
            new Week { Day = DayOfWeek.Tuesday, Name = "Thứ Ba" },
            new Week { Day = DayOfWeek.Wednesday, Name = "Thứ Tư" },
            new Week { Day = DayOfWeek.Thursday, Name = "Thứ Năm" },
            new Week { Day = DayOfWeek.Friday, Name = "Thứ Sáu" },
            new Week { Day = DayOfWeek.Saturday, Name = "Thứ Bảy" },
            new Week { Day = DayOfWeek.Sunday, Name = "Chủ nhật" },
            
        };
        public PriodicBackupForm()
        {
            InitializeComponent();
            cboWeek.ItemsSource = weeks;
            cboWeek.SelectedValue = "Day";
            cboWeek.DisplayMemberPath = "Name";
            // Makes the window its own binding source, so XAML bindings to Enable resolve and
            // follow PropertyChanged.
            this.DataContext = this;
        }

        private void Window_Closed(object sender, EventArgs e)
        {

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The config is read here and read again in btnOk_Click; between the two loads only
            // the control values and FolderAddress carry the state.
            var config = ConfigHelper.Load();
            if (config.FolderAddress != null)
            {
                FolderAddress = config.FolderAddress;
                txtBackupAddress.Text = FolderAddress;
            }
            // Start from off so a config with MethodBackup None leaves the schedule disabled; the
            // branch below turns it on for any other method.
            chkEnable.IsChecked = false;
            Enable = false;
            if(config.MethodBackup != BackupMethod.None)
            {
                chkEnable.IsChecked = true;
                Enable = true;
                switch (config.MethodBackup)
                {
                    case BackupMethod.Minutely:
                        radMinutely.IsChecked = true;
                        nudMinute.Value = config.UserInput.IntervalMinutes;
                        break;
                    case BackupMethod.Daily:
                        radDaily.IsChecked = true ;
                        // Only hour and minute matter, and year, month and day 1 are a placeholder
                        // date; for example ScheduledHour 22 and ScheduledMinute 30 show 22:30,
                        // while values outside 0–23 or 0–59 make the DateTime constructor throw.
                        DailyPicker.SelectedTime =  new DateTime(1,1,1, config.UserInput.ScheduledHour, config.UserInput.ScheduledMinute, 0);    
                        break;
                    case BackupMethod.Weekly:
                        radWeekly.IsChecked = true;
                        WeeklyPicker.SelectedTime = new DateTime(1, 1, 1, config.UserInput.ScheduledHour, config.UserInput.ScheduledMinute, 0);
                        // FirstOrDefault yields null when no entry has the saved day, which leaves
                        // the combo box with no selection.
                        cboWeek.SelectedItem = weeks.Where(w => w.Day == config.UserInput.ScheduledDayOfWeek).FirstOrDefault();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Copies the checkbox state into Enable on every check and uncheck.
        /// </summary>
        private void chkEnable_Checked(object sender, RoutedEventArgs e)
        {
            if (chkEnable.IsChecked == true)
            {
                Enable = true;
            }
            else
            {
                Enable = false;
            }
        }
        private void btnChoseFolder_Click(object sender, RoutedEventArgs e)
        {
            // WinForms dialog used from WPF; only an OK result changes FolderAddress, so
            // cancelling keeps the previous folder.
            var folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderDialog.Description = "Chọn thư mục lưu trữ";
            folderDialog.ShowNewFolderButton = true;
            var result = folderDialog.ShowDialog();
            if(result == System.Windows.Forms.DialogResult.OK)
            {
                FolderAddress = folderDialog.SelectedPath;
                txtBackupAddress.Text = FolderAddress;
            }
        }

        private void btnBackup_Click(object sender, RoutedEventArgs e)
        {
            // Checks the field rather than the text box, so the folder must have come from the
            // config or the dialog.
            if(string.IsNullOrEmpty(FolderAddress))
            {
                MessageBoxCustom.Show("Vui lòng chọn thư mục lưu trữ!");
                return;
            }
            // A null return is treated as failure; any other value is the path of the written
            // backup and is shown to the user.
            var destinationFile = DatabaseHelper.BackupToFolder(FolderAddress, DateTime.Now);
            if (destinationFile != null)
                MessageBoxCustom.Show($"Sao lưu thành công!\n{destinationFile}");
            else
                MessageBoxCustom.Show("Sao lưu thất bại! Xem chi tiết trong thư mục Log.", MessageType.Error);
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(FolderAddress))
            {
                MessageBoxCustom.Show("Vui lòng chọn thư mục lưu trữ!");
                return;
            }
            // Starts from the stored config so settings this form does not edit are kept when it
            // is saved.
            var config = ConfigHelper.Load();
            config.FolderAddress = FolderAddress;
            if (Enable)
            {
               // A fresh UserInput drops the values of the previously saved method, so only the
               // fields of the chosen option are stored.
               config.UserInput = new UserInput();

                if (radDaily.IsChecked == true)
                {
                    // Each validation failure returns before Save, leaving the stored config
                    // untouched.
                    if (!DailyPicker.SelectedTime.HasValue)
                    {
                        MessageBoxCustom.Show("Vui lòng chọn thời gian!");
                        return;
                    }
                    var time = DailyPicker.SelectedTime.Value;
                    config.MethodBackup = BackupMethod.Daily;
                    config.UserInput.ScheduledHour = time.Hour;
                    config.UserInput.ScheduledMinute = time.Minute;
                }
                else if (radMinutely.IsChecked == true)
                {
                    // Intervals below 2 are rejected; the value is cast to int when stored, which
                    // drops any fraction.
                    if (nudMinute.Value < 2)
                    {
                        MessageBoxCustom.Show("Vui lòng nhập số phút (tối thiểu 30)!");
                        return;
                    }
                    config.MethodBackup = BackupMethod.Minutely;
                    config.UserInput.IntervalMinutes = (int)nudMinute.Value;
                }
                else if (radWeekly.IsChecked == true)
                {
                    // A weekly schedule needs both a day and a time.
                    if (!WeeklyPicker.SelectedTime.HasValue || cboWeek.SelectedItem == null)
                    {
                        MessageBoxCustom.Show("Vui lòng chọn đầy đủ Thứ và Giờ!");
                        return;
                    }
                    var time = WeeklyPicker.SelectedTime.Value;
                    config.MethodBackup = BackupMethod.Weekly;
                    config.UserInput.ScheduledHour = time.Hour;
                    config.UserInput.ScheduledMinute = time.Minute;
                    // The combo box items are Week objects, so the selected item casts directly
                    // and its Day is what gets saved.
                    var selectedDay = (Week)cboWeek.SelectedItem;
                    config.UserInput.ScheduledDayOfWeek = selectedDay.Day;
                }
                // Computed only after the method and UserInput are filled in, because
                // CalculateNextRunTime receives the whole config.
                config.NextBackupTime = DatabaseHelper.CalculateNextRunTime(config);
            }
            else
            {
                // DateTime.MinValue is the value written when periodic backup is switched off;
                // None makes Window_Loaded show it off next time.
                config.NextBackupTime = DateTime.MinValue;
                config.MethodBackup = BackupMethod.None;
            }
            // Saved in both branches; the message then shows the computed next run, or
            // DateTime.MinValue when the schedule is off.
            ConfigHelper.Save(config);
            MessageBoxCustom.Show($"Lưu thành công! Lần chạy tới: {config.NextBackupTime}");
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        // INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the caller's name when no argument is given; Enable passes its
        /// name explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
    /// <summary>
    /// Pairs a DayOfWeek with the label that cboWeek shows through its DisplayMemberPath of Name.
    /// </summary>
    public class Week
    {
        public DayOfWeek Day { get; set; }
        public string Name { get; set; }
    }
} 
