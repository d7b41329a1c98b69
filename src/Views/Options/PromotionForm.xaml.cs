/*
 * Shows the promotions that are not soft-deleted in a grid and lets the user add, edit or delete
 * them, checking the current user's promotion permission before each change. Each change opens a
 * modal dialog or updates the database and then calls LoadData. LoadData replaces the shared db
 * context and rebuilds the grid rows as display strings. Edits therefore look up the promotion
 * again by the row's Id.
 */
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Enums;
using SelraNor.Helpers;
using SelraNor.Views.Options.Promotions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace SelraNor.Views.Options;

public partial class PromotionForm : Window
{
    /// <summary>
    /// LoadData replaces this context on each reload, and edit and delete query whichever instance
    /// is current.
    /// </summary>
    DBContext db;
    /// <summary>
    /// This collection is bound once in the constructor. LoadData clears and refills it rather than
    /// assigning a new list, so the grid binding stays valid.
    /// </summary>
    ObservableCollection<PromotionTempModel> dgList;
    public PromotionForm()
    {
        InitializeComponent();
        db = new DBContext();
        dgList = new ObservableCollection<PromotionTempModel>();
        dataGrid.ItemsSource = dgList;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        LoadData();
    }

    private void btnClose_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Needs CREATE permission. The dialog is modal, and the grid reloads after it closes whatever
    /// the user did in it.
    /// </summary>
    private void btnAdd_Click(object sender, RoutedEventArgs e)
    {
        if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.PROMOTION, PermissionAction.CREATE))
        {
            MessageBoxCustom.Show("Bạn không có quyền thực hiện thao tác này!");
            return;
        }
        SelectPromotionForm window = new SelectPromotionForm();
        window.ShowDialog();
        LoadData();
    }

    /// <summary>
    /// Needs UPDATE permission. The row holds only display strings, so the promotion is read again
    /// by Id to pick the editor for its Type. A type not listed opens nothing but still reloads.
    /// </summary>
    private void btnEdit_Click(object sender, RoutedEventArgs e)
    {
        if (dataGrid.SelectedIndex < 0) return;
        if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.PROMOTION, PermissionAction.UPDATE))
        {
            MessageBoxCustom.Show("Bạn không có quyền thực hiện thao tác này!");
            return;
        }

        PromotionTempModel item = dataGrid.SelectedItem as PromotionTempModel;
        int promotionId = item.Id;
        // Because soft-deleted rows are filtered out, a promotion deleted since the last load
        // gives the error message instead of an editor.
        var data = db.Promotions.FirstOrDefault(x => x.DeletedAt == null && x.Id == promotionId);
        if (data == null)
        {
            MessageBoxCustom.Show("Đã xảy ra lỗi, hãy thử lại!");
            return;
        }
        switch (data.Type)
        {
            case PromotionType.Weekly:
                EditWeeklyPromotionForm weekly = new EditWeeklyPromotionForm(promotionId);
                weekly.ShowDialog();
                break;
            case PromotionType.Monthly:
                EditMonthlyPromotionForm monthly = new EditMonthlyPromotionForm(promotionId);
                monthly.ShowDialog();
                break;
            case PromotionType.Period:
                EditPeriodPromotionForm period = new EditPeriodPromotionForm(promotionId);
                period.ShowDialog();
                break;
        }
        LoadData();
    }

    /// <summary>
    /// Does the same as btnEdit_Click but fails silently when nothing is selected, the permission
    /// is missing or the row is gone.
    /// </summary>
    private void dg_RowDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (dataGrid.SelectedIndex < 0) return;
        if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.PROMOTION, PermissionAction.UPDATE)) return;
        PromotionTempModel item = dataGrid.SelectedItem as PromotionTempModel;
        int promotionId = item.Id;
        var data = db.Promotions.FirstOrDefault(x => x.DeletedAt == null && x.Id == promotionId);
        if (data == null) return;
        switch (data.Type)
        {
            case PromotionType.Weekly:
                EditWeeklyPromotionForm weekly = new EditWeeklyPromotionForm(promotionId);
                weekly.ShowDialog();
                break;
            case PromotionType.Monthly:
                EditMonthlyPromotionForm monthly = new EditMonthlyPromotionForm(promotionId);
                monthly.ShowDialog();
                break;
            case PromotionType.Period:
                EditPeriodPromotionForm period = new EditPeriodPromotionForm(promotionId);
                period.ShowDialog();
                break;
        }
        LoadData();
    }

    private void btnDelete_Click(object sender, RoutedEventArgs e)
    {
        if (dataGrid.SelectedIndex < 0) return;
        if (StaticData.User == null || !StaticData.User.HavePermission(PermissionName.PROMOTION, PermissionAction.DELETE))
        {
            MessageBoxCustom.Show("Bạn không có quyền thực hiện thao tác này!");
            return;
        }
        PromotionTempModel item = dataGrid.SelectedItem as PromotionTempModel;
        // A null result, such as the dialog being closed without a choice, is treated the same as
        // No.
        bool? res = MessageBoxCustom.Show($"Xác nhận xoá khuyến mãi đã chọn?", MessageType.Confirmation, MessageDialogButtonType.YesNo);
        if (res == null || res == false) return;

        int promotionId = item.Id;
        var data = db.Promotions.FirstOrDefault(x => x.DeletedAt == null && x.Id == promotionId);
        // If the row is already gone, the grid is only refreshed and no error is shown.
        if (data == null)
        {
            LoadData();
            return;
        }
        // Deletion is soft: setting DeletedAt hides the row from every query in this form.
        data.DeletedAt = DateTime2.Now;
        db.SaveChanges();
        LoadData();
        MessageBoxCustom.Show("Xoá khuyến mãi thành công!");
    }

    private void LoadData()
    {
        // A fresh context is used so the dialogs' saved changes are read, not entities this form
        // already loaded.
        db = new DBContext();
        List<Models.Promotion> list = db.Promotions.Where(x => x.DeletedAt == null).ToList();


        List<PromotionTempModel> tmp = new List<PromotionTempModel>();
        foreach (var data in list)
        {
            PromotionTempModel temp = new PromotionTempModel();
            temp.Id = data.Id;
            temp.TopupValue = string.Format("{0:N0}đ", data.MinValue);
            // A percent above zero takes precedence over the fixed amount. For example, percent 10
            // gives "10%", while percent 0 with value 50000 gives "50,000đ" (separators follow the
            // current culture).
            temp.PromotionValue = data.PromotionPercent > 0 ? string.Format("{0:N0}%", data.PromotionPercent) : string.Format("{0:N0}đ", data.PromotionValue);

            switch (data.Type)
            {
                case PromotionType.Weekly:
                    temp.Type = "Theo tuần";
                    temp.Time = WeekDayToString(data.DayOfWeek);
                    break;
                case PromotionType.Monthly:
                    temp.Type = "Theo tháng";
                    // DayOfMonth is shown as stored, without any conversion.
                    temp.Time = data.DayOfMonth;
                    break;
                case PromotionType.Period:
                    temp.Type = "Theo thời gian";
                    temp.Time = string.Format("{0:dd/MM/yyyy} - {1:dd/MM/yyyy}", data.StartDate, data.EndDate);
                    break;
            }
            temp.Status = data.IsActive ? "Bật" : "Tắt";

            tmp.Add(temp);
        }

        dgList.Clear();
        tmp.ForEach(dgList.Add);
    }

    /// <summary>
    /// Turns a comma-separated list of day numbers into short labels, with 1 as CN and 2 to 7 as T2
    /// to T7. For example, "1,3,7" gives "CN,T3,T7". Empty entries are skipped and numbers outside
    /// 1 to 7 are dropped. A non-numeric entry makes int.Parse throw.
    /// </summary>
    private static string WeekDayToString(string weekday)
    {

        string[] days = weekday.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
        List<string> tmp = new List<string>();
        foreach (string day in days)
        {
            switch (int.Parse(day))
            {
                case 1:
                    tmp.Add("CN");
                    break;
                case 2:
                    tmp.Add("T2");
                    break;
                case 3:
                    tmp.Add("T3");
                    break;
                case 4:
                    tmp.Add("T4");
                    break;
                case 5:
                    tmp.Add("T5");
                    break;
                case 6:
                    tmp.Add("T6");
                    break;
                case 7:
                    tmp.Add("T7");
                    break;
                default:
                    break;
            }
        }
        return string.Join(",", tmp);
    }

    /// <summary>
    /// This is the grid row: every column except Id is preformatted text, so it cannot be used to
    /// sort or compute on the underlying values.
    /// </summary>
    private class PromotionTempModel
    {
        public int Id { get; set; }
        public string TopupValue { get; set; }
        public string PromotionValue { get; set; }
        public string Type { get; set; }
        public string Time { get; set; }
        public string Status { get; set; }
    }
}
