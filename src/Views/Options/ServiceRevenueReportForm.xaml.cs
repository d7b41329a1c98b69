using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Enums;
using SelraNor.Helpers;
using SelraNor.Models;
using ClosedXML.Excel;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace SelraNor.Views.Options;

public partial class ServiceRevenueReportForm : Window
{
    public ObservableCollection<User> Employees { get; set; }
    public ObservableCollection<Category> Categories { get; set; }

    public ServiceRevenueReportForm()
    {
        InitializeComponent();

        // Cấu hình hiển thị cho ComboBox Danh mục
        cboCategory.DisplayMemberPath = "Name"; // Hiển thị tên
        cboCategory.SelectedValuePath = "Id";   // Lấy giá trị là Id

        // Cấu hình hiển thị cho ComboBox Nhân viên
        cboEmployee.DisplayMemberPath = "UserName"; // Hiển thị tên
        cboEmployee.SelectedValuePath = "Id";   // Lấy giá trị là Id

        // Khởi tạo danh sách
        Employees = new ObservableCollection<User>();
        Categories = new ObservableCollection<Category>();
        // The window binds to itself once both collections exist, so the ComboBox ItemsSource
        // bindings find Employees and Categories (the window raises no change for them).
        this.DataContext = this;
        // Id 0 is the "all" entry; Window_Loaded selects it by value, and the report receives 0 as
        // "no employee filter".
        Employees.Add(new User { Id = 0, UserName = "Tất cả" }); // Option "Tất cả"
        Categories.Add(new Category { Id = 0, Name = "Tất cả" }); // Option "Tất cả"


        // Khởi tạo giá trị mặc định cho DatePicker/TimePicker
        this.dtpFromShiftRevenue.SelectedDate = DateTime2.Now.Date;
        this.tpFromShiftRevenue.SelectedTime = DateTime2.StartOfDay();

        dtpToShiftRevenue.SelectedDate = DateTime2.Now.Date;
        tpToShiftRevenue.SelectedTime = DateTime2.EndOfDay();


        this.dtpFromDayRevenue.SelectedDate = DateTime2.Now.Date;
        dtpToDayRevenue.SelectedDate = DateTime2.Now.Date;

        // Tải dữ liệu
        using (DBContext db = new DBContext())
        {
            db.Categories.Where(x => x.DeletedAt == null).ToList().ForEach(Categories.Add);
            // Only users whose role id lies between the current user's role id and 3 are listed,
            // so a user never sees staff with a lower role id than their own.
            db.Users.Where(x => x.UserRoleId <= UserRoleType.Staff && x.UserRoleId >= StaticData.User.UserRoleId).ToList().ForEach(Employees.Add);
        }
    }

    // Sự kiện Hủy
    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
        this.Close();
    }

    // Sự kiện Tạo Báo cáo (gọi hàm in tương ứng)
    private void btnGenerateReport_Click(object sender, RoutedEventArgs e)
    {
        // Logic Báo cáo Ca
        DateTime fromShiftDate = this.dtpFromShiftRevenue.SelectedDate ?? DateTime.Now;
        TimeSpan fromShiftTime = this.tpFromShiftRevenue.SelectedTime?.TimeOfDay ?? TimeSpan.Zero;
        // Only the date part of the picker is kept and the chosen time is added, e.g. 05/03 plus
        // 08:30 gives 05/03 08:30.
        DateTime fromDate = fromShiftDate.Date + fromShiftTime;


        DateTime toShiftDate = this.dtpToShiftRevenue.SelectedDate ?? DateTime.Now;
        // A missing end time falls back to 23:59:59, so an unset picker still covers the whole end
        // day.
        TimeSpan toShiftTime = this.tpToShiftRevenue.SelectedTime?.TimeOfDay ?? new TimeSpan(23, 59, 59);
        DateTime toDate = toShiftDate.Date + toShiftTime;

        // "Doanh thu theo ngày" covers whole days from the day pickers, as in GeneralReportForm.
        if (rdoDayRevenue.IsChecked == true)
        {
            fromDate = (dtpFromDayRevenue.SelectedDate ?? DateTime2.Now).Date;
            toDate = (dtpToDayRevenue.SelectedDate ?? DateTime2.Now).Date + new TimeSpan(23, 59, 59);
        }

        string employeeName = "Tất cả";
        // Lấy ID NHÂN VIÊN
        int selectedEmployeeIdReport = 0;
        // SelectedValue comes from SelectedValuePath "Id", so the cast to int holds for any User
        // item.
        if (cboEmployee.SelectedValue != null)
        {
            selectedEmployeeIdReport = (int)cboEmployee.SelectedValue;
            User selectedEmp = cboEmployee.SelectedItem as User;
            employeeName = selectedEmp?.UserName ?? "Không xác định";
        }

        // Lấy ID Category
        int selectedCategoryId = 0;
        string categoryName = "Tất cả";
        // Category 0 is treated like no selection, so categoryName stays "Tất cả".
        if (cboCategory.SelectedValue != null && (int)cboCategory.SelectedValue != 0)
        {
            selectedCategoryId = (int)cboCategory.SelectedValue;
            Category selectedCat = cboCategory.SelectedItem as Category;
            if (selectedCat != null)
            {
                categoryName = selectedCat.Name;
            }
        }


        ReportHelper reportHelper = new ReportHelper();
        reportHelper.PrintShiftRevenueReport("DOANH THU DỊCH VỤ THEO CA", fromDate, toDate, selectedEmployeeIdReport, employeeName, selectedCategoryId, categoryName);
    }


    // Sự kiện khi cửa sổ được tải (để chọn mặc định ComboBox)
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // Role ids 0 and 1 may report on everyone; other roles are locked to their own id.
        if (StaticData.User.UserRoleId <= UserRoleType.Admin)
        {
            cboEmployee.SelectedValue = 0;
        }
        else
        {
            cboEmployee.SelectedValue = StaticData.User.Id;
            cboEmployee.IsEnabled = false;
        }

        // Selecting by value needs the items already loaded, which the constructor does before
        // Loaded fires.
        cboCategory.SelectedValue = 0;
    }




    public event PropertyChangedEventHandler PropertyChanged;
    private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }


    // Các lớp Model ReportProductItem và ReportCategoryGroup phải được định nghĩa
    public class ReportProductItem
    {
        public string ProductName { get; set; }
        public decimal Price { get; set; }
        public int Quantity { get; set; }
        public decimal TotalMoney { get; set; }
    }

    public class ReportCategoryGroup
    {
        public string CategoryName { get; set; }
        public List<ReportProductItem> Products { get; set; } = new List<ReportProductItem>();
        public decimal TotalCategoryMoney { get; set; }
    }
}
