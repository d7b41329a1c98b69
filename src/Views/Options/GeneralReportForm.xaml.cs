/*
 * Lets the user pick a reporting period and an employee, then passes them to
 * ReportHelper.PrintGeneralReport. The constructor fills the employee combo with a placeholder of
 * Id 0 and a range of users, and sets the pickers of both modes to today. Window_Loaded then
 * chooses the combo value from the signed-in user's role. The generate button builds a from/to
 * pair for whichever mode's radio button is checked and hands it to GenerateReport, which checks
 * the order of the two times and reads the combo.
 */
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Enums;
using SelraNor.Helpers;
using SelraNor.Models;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace SelraNor.Views.Options
{
    /// <summary>
    /// Interaction logic for GeneralReportForm.xaml
    /// </summary>
    public partial class GeneralReportForm : Window
    {
        /// <summary>
        /// Items source for the employee combo through the DataContext set below. It is filled in
        /// the constructor and not changed afterwards.
        /// </summary>
        public ObservableCollection<User> Employees { get; set; }
        public GeneralReportForm()
        {
            InitializeComponent();
            HandyControl.Tools.ConfigHelper.Instance.SetLang("en");
            DataContext = this;

            // The combo shows UserName and its SelectedValue is the user's Id, so GenerateReport
            // and Window_Loaded read and set plain ints.
            cboEmployee.DisplayMemberPath = "UserName";
            cboEmployee.SelectedValuePath = "Id";
            Employees = new ObservableCollection<User>();
            // Placeholder with Id 0. GenerateReport keeps employeeId 0 and the default name when
            // it is selected.
            Employees.Add(new User { Id = 0, UserName = "Tất cả" });

            dtpFromShiftRevenue.SelectedDate = DateTime2.Now.Date;
            tpFromShiftRevenue.SelectedTime = DateTime2.StartOfDay();

            dtpToShiftRevenue.SelectedDate = DateTime2.Now.Date;
            tpToShiftRevenue.SelectedTime = DateTime2.EndOfDay();

            dtpFromDayRevenue.SelectedDate = DateTime2.Now.Date;
            dtpToDayRevenue.SelectedDate = DateTime2.Now.Date;

            // Adds only users whose role id lies between the signed-in user's role id and Staff,
            // inclusive. If the signed-in role id is above Staff, only the placeholder is listed.
            using (var db = new DBContext())
                db.Users.Where(x => x.UserRoleId <= UserRoleType.Staff && x.UserRoleId >= StaticData.User.UserRoleId).ToList().ForEach(Employees.Add);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnGenerateReport_Click(object sender, RoutedEventArgs e)
        {
            DateTime from, to;
            // A cleared time picker falls back to 00:00:00 for the start and 23:59:59 for the end.
            var fromT = tpFromShiftRevenue.SelectedTime?.TimeOfDay ?? TimeSpan.Zero;
            var toT = tpToShiftRevenue.SelectedTime?.TimeOfDay ?? new TimeSpan(23, 59, 59);

            if (rdoShiftRevenue.IsChecked.GetValueOrDefault())
            {
                // Picked date plus time of day. For example, the 5th with 08:00 gives the 5th at
                // 08:00.
                from = (dtpFromShiftRevenue.SelectedDate ?? DateTime.Now).Date + fromT;
                to = (dtpToShiftRevenue.SelectedDate ?? DateTime.Now).Date + toT;
                GenerateReport(from, to);
            }
            else if (rdoDayRevenue.IsChecked.GetValueOrDefault())
            {
                var fromDate = (dtpFromDayRevenue.SelectedDate ?? DateTime2.Now).Date;
                // The result is cut back to the same day two lines below. For example, picking the
                // 10th gives the 10th at 23:59:59, then .Date gives the 10th at 00:00, and adding
                // 23:59:59 gives the 10th at 23:59:59 again. If neither radio button is checked,
                // no report is generated.
                var toDate = (dtpToDayRevenue.SelectedDate ?? DateTime2.Now).Date.AddDays(1).AddSeconds(-1);
                var fromTimeDay = new TimeSpan(0, 0, 0);
                var toTimeDay = new TimeSpan(23, 59, 59);
                from = fromDate.Date + fromTimeDay;
                to = toDate.Date + toTimeDay;
                GenerateReport(from, to);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Roles up to Manager start on the placeholder. Any other role is locked to its own
            // Id, so it can only report on itself.
            if (StaticData.User.UserRoleId <= UserRoleType.Manager)
            {
                cboEmployee.SelectedValue = 0;
            }
            else
            {
                cboEmployee.SelectedValue = StaticData.User.Id;
                cboEmployee.IsEnabled = false;
            }
        }

        public class GeneralReportItem
        {
            public int Stt { get; set; }
            public string Username { get; set; }
            public DateTime CreatedAt { get; set; }
            public string StaffName { get; set; }
            public string OrderTypeName { get; set; }
            public decimal TimeFee { get; set; }
            public decimal ServiceFee { get; set; }
        }
        private void GenerateReport(DateTime from, DateTime to)
        {
            // Equal times pass this check, so a zero-length period still prints.
            if (from > to)
            {
                MessageBox.Show("Thời gian không hợp lệ!");
                return;
            }

            int employeeId = 0;
            string employeeName = "Tất cả";

            // The cast relies on SelectedValuePath being Id, which is an int.
            if (cboEmployee.SelectedValue != null && ((int)cboEmployee.SelectedValue) != 0)
            {
                employeeId = (int)cboEmployee.SelectedValue;
                if (cboEmployee.SelectedItem is User user)
                    employeeName = user.UserName;
            }

            // The period, the employee Id and the display name go to the report as they are.
            // Nothing is saved here.
            ReportHelper printReport = new ReportHelper();
            printReport.PrintGeneralReport(from, to, employeeId, employeeName);
        }
    }
}
