/*
 * Backs the promotion list. LoadData reads promotions with no DeletedAt through a new DBContext
 * and flattens each one into display strings in PromotionsList. The add, edit and delete commands
 * check the current user's promotion permission, open a dialog or ask for confirmation, then call
 * LoadData again so the list matches the database. Deleting is soft: it stamps DeletedAt instead
 * of removing the row.
 */
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Enums;
using SelraNor.Helpers;
using SelraNor.ViewModel;
using SelraNor.Models;
using SelraNor.Views.Options.Promotions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace SelraNor.ViewModel.Option
{
    internal class PromotionViewModel : BaseViewModel
    {
        /// <summary>
        /// Replaced on every LoadData. Edit and delete look up and save through whichever context
        /// the most recent load created.
        /// </summary>
        DBContext db;
        public ObservableCollection<PromotionTempModel> PromotionsList { get; set; }
        public ICommand AddPromotionCommand { get; set; }
        public ICommand EditPromotionCommand { get; set; }
        public ICommand DeletePromotionCommand { get; set; }

        PromotionTempModel _selectedItem;
        public PromotionTempModel SelectedItem { get => _selectedItem; set { _selectedItem = value; OnPropertyChanged(nameof(SelectedItem)); } }

        public PromotionViewModel()
        {
            AddPromotionCommand = new RelayCommand(p => AddPromotion(), null);
            EditPromotionCommand = new RelayCommand(p => EditPromotion(), null);
            DeletePromotionCommand = new RelayCommand(p => DeletePromotion(), null);
            LoadData();
        }

        void LoadData()
        {
            db = new DBContext();

            PromotionsList = new ObservableCollection<PromotionTempModel>();
            var promotions = db.Promotions.Where(x => x.DeletedAt == null).ToList();
            var temps = new List<PromotionTempModel>();
            foreach (var item in promotions)
            {
                var temp = new PromotionTempModel();
                temp.Id = item.Id;
                // N0 adds group separators and drops decimals, following the current culture;
                // under en-US, 50000 shows as 50,000đ.
                temp.TopupValue = $"{item.MinValue:N0}đ";
                // A positive percentage takes precedence over the fixed amount. Percent 10 shows
                // as 10%; percent 0 with value 20000 shows the amount instead.
                temp.PromotionValue = item.PromotionPercent > 0 ? $"{item.PromotionPercent:N0}%" : $"{item.PromotionValue:N0}đ";
                // A type outside these three cases leaves Type and Time null in the row.
                switch (item.Type)
                {
                    case PromotionType.Weekly:
                        temp.Type = "Theo tuần";
                        temp.Time = WeekDayToString(item.DayOfWeek);
                        break;
                    case PromotionType.Monthly:
                        temp.Type = "Theo tháng";
                        // DayOfMonth is shown exactly as stored, with no formatting.
                        temp.Time = item.DayOfMonth;
                        break;
                    case PromotionType.Period:
                        temp.Type = "Theo thời gian";
                        temp.Time = $"{item.StartDate:dd/MM/yyyy} - {item.EndDate:dd/MM/yyyy}";
                        break;
                }
                temp.Status = item.IsActive ? "Bật" : "Tắt";
                temps.Add(temp);
            }
            PromotionsList.Clear();
            temps.ForEach(PromotionsList.Add);

            // Required because PromotionsList now refers to a new collection instance; the
            // property has no notifying setter of its own.
            OnPropertyChanged(nameof(PromotionsList));
        }

        void AddPromotion()
        {
            // A missing user is treated the same as a user without the permission.
            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.PROMOTION, PermissionAction.CREATE))
            {
                MessageBoxCustom.Show("Bạn không có quyền thực hiện thao tác này!");
                return;
            }

            var form = new SelectPromotionForm();
            // ShowDialog blocks until the form closes, so the reload that follows picks up
            // whatever the form saved.
            form.ShowDialog();

            LoadData();
        }

        void EditPromotion()
        {
            if (SelectedItem == null)
                return;

            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.PROMOTION, PermissionAction.UPDATE))
            {
                MessageBoxCustom.Show("Bạn không có quyền thực hiện thao tác này!");
                return;
            }

            var pId = SelectedItem.Id;
            // Re-reads the promotion because it may have been deleted since the list loaded. Its
            // Type then chooses which of the three edit forms opens.
            var selectedPromotion = db.Promotions.Where(x => x.DeletedAt == null && x.Id == pId).FirstOrDefault();
            if (selectedPromotion == null)
            {
                MessageBoxCustom.Show("Đã xảy ra lỗi, hãy thử lại!");
                return;
            }

            switch (selectedPromotion.Type)
            {
                case PromotionType.Weekly:
                    var f1 = new EditWeeklyPromotionForm(pId);
                    f1.ShowDialog();
                    break;
                case PromotionType.Monthly:
                    var f2 = new EditMonthlyPromotionForm(pId);
                    f2.ShowDialog();
                    break;
                case PromotionType.Period:
                    var f3 = new EditPeriodPromotionForm(pId);
                    f3.ShowDialog();
                    break;
            }

            LoadData();
        }

        void DeletePromotion()
        {
            if (SelectedItem == null)
                return;

            if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.PROMOTION, PermissionAction.DELETE))
            {
                MessageBoxCustom.Show("Bạn không có quyền thực hiện thao tác này!");
                return;
            }

            // Copied before the confirmation dialog; the rest of the method uses this copy, not
            // the property.
            var selectedItem = SelectedItem;

            var r = MessageBoxCustom.Show("Xác nhận xoá khuyến mãi đã chọn?", MessageType.Warning, MessageDialogButtonType.YesNo);
            // Only an explicit true continues; a null or false result cancels the delete.
            if (r.HasValue && r.Value)
            {
                var pId = selectedItem.Id;
                var selectedPromotion = db.Promotions.Where(x => x.DeletedAt == null && x.Id == pId).FirstOrDefault();
                // If the row is already gone, the list is refreshed without showing a message.
                if (selectedPromotion == null)
                    LoadData();
                else
                {
                    // The row stays in the table; the DeletedAt filter in LoadData hides it from
                    // then on.
                    selectedPromotion.DeletedAt = DateTime2.Now;
                    db.SaveChanges();

                    LoadData();
                    MessageBoxCustom.Show("Xoá khuyến mãi thành công!");
                }
            }
        }

        /// <summary>
        /// Turns a comma-separated list of day numbers into short labels, mapping 1 to CN and 2–7
        /// to T2–T7; for example, "1,3,7" becomes "CN,T3,T7". Empty entries are dropped and numbers
        /// outside 1–7 are skipped. A non-numeric entry makes int.Parse throw, and a null input
        /// throws at Split; either way LoadData is aborted.
        /// </summary>
        private static string WeekDayToString(string weekday)
        {
            var s = weekday.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            var res = new List<string>();
            foreach (var item in s)
            {
                switch (int.Parse(item))
                {
                    case 1:
                        res.Add("CN");
                        break;
                    case 2:
                        res.Add("T2");
                        break;
                    case 3:
                        res.Add("T3");
                        break;
                    case 4:
                        res.Add("T4");
                        break;
                    case 5:
                        res.Add("T5");
                        break;
                    case 6:
                        res.Add("T6");
                        break;
                    case 7:
                        res.Add("T7");
                        break;
                    default:
                        break;
                }
            }
            return String.Join(",", res);
        }

        /// <summary>
        /// Display-only row. Every field except Id is preformatted text, so only Id is used to find
        /// the database record again.
        /// </summary>
        public class PromotionTempModel
        {
            public int Id { get; set; }
            public string TopupValue { get; set; }
            public string PromotionValue { get; set; }
            public string Type { get; set; }
            public string Time { get; set; }
            public string Status { get; set; }
        }
    }
}
