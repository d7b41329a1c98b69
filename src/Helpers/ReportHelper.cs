/*
 * Builds two printable reports from finished orders in a date range and opens each in a modal
 * preview window. Each public method first reads orders and lookup tables inside one DBContext
 * scope and turns them into report items and running totals. Once that scope is disposed, it lays
 * the results out as a landscape FlowDocument with a title block, bordered tables and a dated
 * signature footer, then hands the document to ReportPreviewForm. The general report lists top-up,
 * withdrawal and service orders row by row under a summary of totals. The service report groups
 * sold items by category with per-category and grand totals, and both share CreateRow and
 * CreateCell for table cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using SelraNor.Classes;
using SelraNor.Enums;
using SelraNor.Models;
using SelraNor.Views;
using SelraNor.Views.Options;
using static SelraNor.Views.Options.GeneralReportForm;
using static SelraNor.Views.Options.ServiceRevenueReportForm;

namespace SelraNor.Helpers
{
    /// <summary>
    /// Holds no state between calls: each report method opens and disposes its own DBContext, so
    /// one instance can print any number of reports.
    /// </summary>
    public class ReportHelper
    {
        /// <summary>
        /// Both dates are inclusive bounds. An empId of zero or less means all staff, and empName
        /// is only printed in the header, never used to filter.
        /// </summary>
        public void PrintGeneralReport(DateTime fromDate, DateTime toDate, int empId, string empName)
        {
            // Running totals per order kind. Top-ups feed cash in, withdrawals cash out, and
            // product or combo orders the service total; only cash in and cash out enter the
            // balance.
            decimal totalCashIn = 0;
            decimal totalCashOut = 0;
            decimal totalService = 0;

            // Danh sách hiển thị trên Form
            List<GeneralReportItem> previewList = new List<GeneralReportItem>();

            using (var db = new DBContext())
            {
                // All users are loaded once so the staff name of each row is looked up in memory
                // instead of one query per order.
                var employees = db.Users.Select(u => new { u.Id, u.UserName }).ToList();

                // Lấy tất cả giao dịch trong khoảng thời gian
                var query = db.Orders.Where(x =>
                    x.CreateAt >= fromDate && x.CreateAt <= toDate
                    && x.OrderTypeId != OrderType.Bonus
                    && x.OrderStatus == RequestState.FINISH);

                // A non-positive id skips this filter, so orders approved by anyone are included.
                if (empId > 0)
                {
                    query = query.Where(x => x.ApprovedUserId == empId);
                }

                // Only the columns the report needs are fetched, newest first, so row 1 in the
                // report is the latest order.
                var rawData = query.Select(o => new
                {
                    o.Id,
                    o.Username,
                    o.CreateAt,
                    o.OrderTypeId,
                    o.Price,
                    o.ApprovedUserId
                }).OrderByDescending(x => x.CreateAt).ToList();

                int rowNum = 1;

                foreach (var item in rawData)
                {
                    // Rows are numbered in the newest-first order. A missing username, or an
                    // approver id not found among the loaded users, gets a fixed fallback text
                    // instead of null.
                    var generalItem = new GeneralReportItem
                    {
                        Stt = rowNum++,
                        Username = item.Username ?? "Khách vãng lai",
                        CreatedAt = item.CreateAt,
                        StaffName = employees.FirstOrDefault(u => u.Id == item.ApprovedUserId)?.UserName ?? "Hệ thống"
                    };

                    // An order type not matched by any case still gets a row, but with no type
                    // name and both fees left at zero, so both money columns print "-".
                    switch (item.OrderTypeId)
                    {
                        case OrderType.Topup:
                            generalItem.OrderTypeName = "Nạp tiền";
                            generalItem.TimeFee = item.Price;
                            totalCashIn += item.Price;
                            break;
                        case OrderType.Withdraw:
                            generalItem.OrderTypeName = "Rút tiền";
                            // The withdrawal is stored negative so the detail column shows it as a
                            // deduction in red, while the total keeps it positive. A 50,000
                            // withdrawal gives TimeFee -50,000 and adds 50,000 to totalCashOut.
                            generalItem.TimeFee = -item.Price;
                            totalCashOut += item.Price;
                            break;
                        case OrderType.BuyProduct:
                        case OrderType.BuyCombo:
                            generalItem.OrderTypeName = "Dịch vụ";
                            // Service orders fill only the service column, leaving TimeFee at zero
                            // so that column prints "-".
                            generalItem.ServiceFee = item.Price;
                            totalService += item.Price;
                            break;
                    }
                    previewList.Add(generalItem);
                }
            }

            // Service revenue is deliberately left out. With 500,000 in, 120,000 out and 80,000 of
            // service, the balance is 380,000.
            decimal balance = totalCashIn - totalCashOut;

            // --- BẮT ĐẦU XUẤT PDF QUA FLOWDOCUMENT ---
            FlowDocument doc = new FlowDocument();
            // 1123 by 794 are device-independent units at 96 per inch, which is 297 mm by 210 mm
            // rounded.
            doc.PageWidth = 1123;  // A4 Landscape width
            doc.PageHeight = 794;  // A4 Landscape height
            // An infinite column width keeps the content in a single column across the page
            // instead of letting the FlowDocument split it into several columns.
            doc.ColumnWidth = double.PositiveInfinity;
            doc.PagePadding = new Thickness(30, 20, 30, 20);
            doc.FontFamily = new FontFamily("Times New Roman");
            doc.FontSize = 13;

            // 1. Header
            Paragraph header = new Paragraph();
            header.TextAlignment = TextAlignment.Center;
            header.Inlines.Add(new Run("BÁO CÁO TỔNG HỢP DOANH THU") { FontWeight = FontWeights.Bold, FontSize = 22, Foreground = Brushes.DarkBlue });
            header.Inlines.Add(new LineBreak());
            // Seconds are printed because both bounds are inclusive down to the second.
            header.Inlines.Add(new Run($"Từ: {fromDate:dd/MM/yyyy HH:mm:ss}   Đến: {toDate:dd/MM/yyyy HH:mm:ss}") { FontStyle = FontStyles.Italic });
            header.Inlines.Add(new LineBreak());
            header.Inlines.Add(new Run($"Nhân viên: {empName}"));
            doc.Blocks.Add(header);

            // 2. Bảng Tóm Tắt Tài Chính (Summary Box)
            Table summaryTable = new Table();
            summaryTable.CellSpacing = 0;
            summaryTable.BorderBrush = Brushes.Black;
            summaryTable.BorderThickness = new Thickness(1);

            // Define columns
            for (int i = 0; i < 4; i++) summaryTable.Columns.Add(new TableColumn() { Width = new GridLength(1, GridUnitType.Star) });

            // Header Row
            TableRowGroup summaryHeader = new TableRowGroup();
            summaryHeader.FontWeight = FontWeights.Bold;
            summaryHeader.Background = Brushes.LightGray;
            summaryHeader.Rows.Add(CreateRow(new[] { "Tổng Nạp (+)", "Tổng Rút (-)", "Tổng Dịch Vụ (Info)", "THỰC THU (=)" }));
            summaryTable.RowGroups.Add(summaryHeader);

            // Data Row
            TableRowGroup summaryBody = new TableRowGroup();
            summaryBody.FontWeight = FontWeights.Bold;
            summaryBody.FontSize = 14;
            TableRow dataRow = new TableRow();
            dataRow.Cells.Add(CreateCell(totalCashIn.ToString("N0"), TextAlignment.Center));
            dataRow.Cells.Add(CreateCell(totalCashOut.ToString("N0"), TextAlignment.Center));
            dataRow.Cells.Add(CreateCell(totalService.ToString("N0"), TextAlignment.Center));
            // Only the balance cell is set apart in red, on top of the bold row style.
            dataRow.Cells.Add(CreateCell(balance.ToString("N0"), TextAlignment.Center, true, Brushes.Red));
            summaryBody.Rows.Add(dataRow);
            summaryTable.RowGroups.Add(summaryBody);

            doc.Blocks.Add(summaryTable);
            // The single-space paragraph keeps a blank line between the summary and detail tables.
            doc.Blocks.Add(new Paragraph(new Run(" "))); // Spacer

            // 3. Bảng Chi Tiết (Detail Table)
            Table detailTable = new Table();
            detailTable.CellSpacing = 0;
            detailTable.BorderBrush = Brushes.Gray;
            detailTable.BorderThickness = new Thickness(0.5);

            // Columns width: STT(0.5), User(2), Time(1.5), Staff(1.5), Money(1.2), Service(1.2)
            detailTable.Columns.Add(new TableColumn() { Width = new GridLength(0.5, GridUnitType.Star) });
            detailTable.Columns.Add(new TableColumn() { Width = new GridLength(2, GridUnitType.Star) });
            detailTable.Columns.Add(new TableColumn() { Width = new GridLength(1.5, GridUnitType.Star) });
            detailTable.Columns.Add(new TableColumn() { Width = new GridLength(1.5, GridUnitType.Star) });
            detailTable.Columns.Add(new TableColumn() { Width = new GridLength(1.2, GridUnitType.Star) });
            // Star widths are proportional shares of the usable width: the six columns add up to
            // 7.9, so the row number column gets 0.5/7.9 of it.
            detailTable.Columns.Add(new TableColumn() { Width = new GridLength(1.2, GridUnitType.Star) });

            // Header
            TableRowGroup detailHeader = new TableRowGroup();
            detailHeader.Background = Brushes.AliceBlue;
            detailHeader.FontWeight = FontWeights.Bold;
            detailHeader.Rows.Add(CreateRow(new[] { "STT", "Tên Đăng Nhập", "Ngày Giờ", "Nhân Viên", "Phí Giờ", "Phí Dịch Vụ" }));
            detailTable.RowGroups.Add(detailHeader);

            // Body
            TableRowGroup detailBody = new TableRowGroup();
            // The table is built from the same list passed to the preview form, so the printed
            // rows and the preview list match in content and order.
            foreach (var item in previewList)
            {
                TableRow row = new TableRow();
                row.Cells.Add(CreateCell(item.Stt.ToString(), TextAlignment.Center));
                row.Cells.Add(CreateCell(item.Username, TextAlignment.Left)); // Username Left Align
                row.Cells.Add(CreateCell(item.CreatedAt.ToString("dd/MM/yy HH:mm"), TextAlignment.Center));
                row.Cells.Add(CreateCell(item.StaffName, TextAlignment.Left));

                // Cột Phí Giờ (Có thể âm)
                var timeCell = CreateCell(item.TimeFee == 0 ? "-" : item.TimeFee.ToString("N0"), TextAlignment.Right);
                // Only negative amounts, which come from withdrawals, turn red; the colour is set
                // on the cell and inherited by its paragraph.
                if (item.TimeFee < 0) timeCell.Foreground = Brushes.Red;
                row.Cells.Add(timeCell);

                // A zero service fee, including a service sold at price 0, prints "-" rather than
                // 0.
                row.Cells.Add(CreateCell(item.ServiceFee == 0 ? "-" : item.ServiceFee.ToString("N0"), TextAlignment.Right));

                detailBody.Rows.Add(row);
            }
            detailTable.RowGroups.Add(detailBody);
            doc.Blocks.Add(detailTable);

            // 4. Footer
            Paragraph footer = new Paragraph();
            footer.Margin = new Thickness(0, 20, 20, 0);
            footer.TextAlignment = TextAlignment.Right;
            // The footer date comes from the local clock at print time, not from the report range.
            footer.Inlines.Add(new Run($"Ngày {DateTime.Now.Day} tháng {DateTime.Now.Month} năm {DateTime.Now.Year}"));
            footer.Inlines.Add(new LineBreak());
            footer.Inlines.Add(new Run("Người lập báo cáo   ") { FontWeight = FontWeights.Bold });
            doc.Blocks.Add(footer);

            // Hiển thị Form Preview mới
            string fileName = "Bao_Cao_Doanh_Thu_Tong_Hop";
            // This preview receives the item list as well as the document; the service report uses
            // the two-argument form.
            var previewForm = new ReportPreviewForm(doc, previewList, fileName);
            // ShowDialog blocks, so this method returns only after the preview window is closed.
            previewForm.ShowDialog();
        }

        /// <summary>
        /// Service revenue of the finished product and combo orders in the range, grouped by
        /// category. Product lines come from the orders' details, a combo's bundled product among
        /// them at price 0; a combo order has no category, so it also adds one line at the order
        /// price under "Combo", which only shows when every category is reported.
        /// </summary>
        public void PrintShiftRevenueReport(string title, DateTime fromDate, DateTime toDate, int employeeId, string employeeName, int categoryId, string categoryName)
        {
            // Sum of the category totals kept by the category filter, shown as the grand total.
            decimal totalMoney = 0;

            // One group per category, shown in the preview
            List<ReportCategoryGroup> groups = new List<ReportCategoryGroup>();

            using (var db = new DBContext())
            {
                // Finished product and combo orders in the period
                var query = db.Orders.Where(x =>
                    x.CreateAt >= fromDate && x.CreateAt <= toDate
                    && (x.OrderTypeId == OrderType.BuyProduct || x.OrderTypeId == OrderType.BuyCombo)
                    && x.OrderStatus == RequestState.FINISH);

                // Zero means every staff member, as in PrintGeneralReport.
                if (employeeId > 0)
                {
                    query = query.Where(x => x.ApprovedUserId == employeeId);
                }

                // The matching orders are loaded in full because the combo lines below need their
                // ComboName and Price.
                var orders = query.ToList();
                var orderIds = orders.Select(x => x.Id).ToList();
                // Details are fetched for the loaded order ids only; with no matching orders the
                // list is empty and no details are returned.
                var details = db.OrderDetails.Where(x => orderIds.Contains(x.OrderId)).ToList();
                // Products and categories are loaded whole so category and name lookups below run
                // in memory.
                var products = db.Products.Select(p => new { p.Id, p.CategoryId }).ToList();
                var categories = db.Categories.Select(c => new { c.Id, c.Name }).ToList();

                // One line per sold item; CategoryId -1 marks the combo lines, 0 a product that no
                // longer exists.
                var lines = details.Select(d => new
                {
                    CategoryId = products.FirstOrDefault(p => p.Id == d.ProductId)?.CategoryId ?? 0,
                    d.ProductName,
                    Price = d.ProductPrice,
                    d.Quantity
                }).Concat(orders.Where(o => o.OrderTypeId == OrderType.BuyCombo).Select(o => new
                {
                    CategoryId = -1,
                    ProductName = o.ComboName,
                    Price = o.Price,
                    Quantity = 1
                }));

                // Zero means every category.
                if (categoryId > 0)
                {
                    // This filter runs after the combo lines are appended, so choosing a category
                    // drops both the combo lines (-1) and items of missing products (0).
                    lines = lines.Where(x => x.CategoryId == categoryId);
                }

                // Each distinct category id, including -1 and 0, becomes one group; their order
                // here does not matter because the tables are sorted by name when drawn.
                foreach (var cate in lines.GroupBy(x => x.CategoryId))
                {
                    var group = new ReportCategoryGroup
                    {
                        CategoryName = cate.Key == -1 ? "Combo" : categories.FirstOrDefault(c => c.Id == cate.Key)?.Name ?? "Khác",
                        // The same product sold at two prices gets two lines.
                        Products = cate.GroupBy(x => new { x.ProductName, x.Price }).Select(p => new ReportProductItem
                        {
                            ProductName = p.Key.ProductName,
                            Price = p.Key.Price,
                            Quantity = p.Sum(x => x.Quantity),
                            TotalMoney = p.Sum(x => x.Price * x.Quantity)
                        }).OrderBy(p => p.ProductName).ToList()
                    };
                    // Lines with the same name and price are merged first. For example 20,000 x 3
                    // and 20,000 x 2 become one row of 5 totalling 100,000, and with another row
                    // at 25,000 x 1 the category total is 125,000.
                    group.TotalCategoryMoney = group.Products.Sum(p => p.TotalMoney);
                    totalMoney += group.TotalCategoryMoney;
                    groups.Add(group);
                }
            }

            // --- BẮT ĐẦU XUẤT PDF QUA FLOWDOCUMENT ---
            FlowDocument doc = new FlowDocument();
            // Same landscape page setup as the general report, so both print on the same paper
            // size.
            doc.PageWidth = 1123;  // A4 Landscape width
            doc.PageHeight = 794;  // A4 Landscape height
            doc.ColumnWidth = double.PositiveInfinity;
            doc.PagePadding = new Thickness(30, 20, 30, 20);
            doc.FontFamily = new FontFamily("Times New Roman");
            doc.FontSize = 13;

            // 1. Header
            Paragraph header = new Paragraph();
            header.TextAlignment = TextAlignment.Center;
            header.Inlines.Add(new Run(title) { FontWeight = FontWeights.Bold, FontSize = 22, Foreground = Brushes.DarkBlue });
            header.Inlines.Add(new LineBreak());
            header.Inlines.Add(new Run($"Từ: {fromDate:dd/MM/yyyy HH:mm:ss}   Đến: {toDate:dd/MM/yyyy HH:mm:ss}") { FontStyle = FontStyles.Italic });
            header.Inlines.Add(new LineBreak());
            // The category name is printed as given by the caller and is not checked against
            // categoryId.
            header.Inlines.Add(new Run($"Nhân viên: {employeeName}   Danh mục: {categoryName}"));
            doc.Blocks.Add(header);

            // 2. One detail table per category
            foreach (var group in groups.OrderBy(g => g.CategoryName))
            {
                doc.Blocks.Add(new Paragraph(new Run(group.CategoryName)) { FontWeight = FontWeights.Bold, FontSize = 15 });

                Table detailTable = new Table();
                detailTable.CellSpacing = 0;
                detailTable.BorderBrush = Brushes.Gray;
                detailTable.BorderThickness = new Thickness(0.5);

                // Columns width: STT(0.5), Product(3), Price(1.2), Quantity(1), Money(1.2)
                detailTable.Columns.Add(new TableColumn() { Width = new GridLength(0.5, GridUnitType.Star) });
                detailTable.Columns.Add(new TableColumn() { Width = new GridLength(3, GridUnitType.Star) });
                detailTable.Columns.Add(new TableColumn() { Width = new GridLength(1.2, GridUnitType.Star) });
                detailTable.Columns.Add(new TableColumn() { Width = new GridLength(1, GridUnitType.Star) });
                detailTable.Columns.Add(new TableColumn() { Width = new GridLength(1.2, GridUnitType.Star) });

                // Header
                TableRowGroup detailHeader = new TableRowGroup();
                detailHeader.Background = Brushes.AliceBlue;
                detailHeader.FontWeight = FontWeights.Bold;
                detailHeader.Rows.Add(CreateRow(new[] { "STT", "Tên Sản Phẩm", "Đơn Giá", "Số Lượng", "Thành Tiền" }));
                detailTable.RowGroups.Add(detailHeader);

                // Body
                TableRowGroup detailBody = new TableRowGroup();
                // Row numbers restart at 1 for each category table.
                int rowNum = 1;
                foreach (var item in group.Products)
                {
                    TableRow row = new TableRow();
                    row.Cells.Add(CreateCell((rowNum++).ToString(), TextAlignment.Center));
                    row.Cells.Add(CreateCell(item.ProductName, TextAlignment.Left));
                    row.Cells.Add(CreateCell(item.Price.ToString("N0"), TextAlignment.Right));
                    row.Cells.Add(CreateCell(item.Quantity.ToString("N0"), TextAlignment.Center));
                    row.Cells.Add(CreateCell(item.TotalMoney.ToString("N0"), TextAlignment.Right));
                    detailBody.Rows.Add(row);
                }

                // Category total row
                TableRow totalRow = new TableRow();
                // The label cell spans the first four columns so the amount lands in the last
                // column; it is built directly because CreateCell cannot set ColumnSpan.
                totalRow.Cells.Add(new TableCell(new Paragraph(new Run($"Tổng {group.CategoryName}")) { FontWeight = FontWeights.Bold })
                {
                    ColumnSpan = 4,
                    Padding = new Thickness(5),
                    TextAlignment = TextAlignment.Right,
                    BorderBrush = Brushes.Black,
                    BorderThickness = new Thickness(0.5)
                });
                totalRow.Cells.Add(CreateCell(group.TotalCategoryMoney.ToString("N0"), TextAlignment.Right, true));
                detailBody.Rows.Add(totalRow);

                detailTable.RowGroups.Add(detailBody);
                doc.Blocks.Add(detailTable);
            }

            // 3. Grand total
            Paragraph total = new Paragraph();
            // The top margin separates the grand total from the last category table.
            total.Margin = new Thickness(0, 20, 0, 0);
            total.TextAlignment = TextAlignment.Right;
            total.Inlines.Add(new Run($"TỔNG DOANH THU: {totalMoney:N0}") { FontWeight = FontWeights.Bold, FontSize = 16, Foreground = Brushes.Red });
            doc.Blocks.Add(total);

            // 4. Footer
            Paragraph footer = new Paragraph();
            footer.Margin = new Thickness(0, 20, 20, 0);
            footer.TextAlignment = TextAlignment.Right;
            footer.Inlines.Add(new Run($"Ngày {DateTime.Now.Day} tháng {DateTime.Now.Month} năm {DateTime.Now.Year}"));
            footer.Inlines.Add(new LineBreak());
            footer.Inlines.Add(new Run("Người lập báo cáo   ") { FontWeight = FontWeights.Bold });
            doc.Blocks.Add(footer);

            // Hiển thị Form Preview mới
            string fileName = "Bao_Cao_Doanh_Thu_Dich_Vu";
            // This preview gets the document only, without an item list.
            var previewForm = new ReportPreviewForm(doc, fileName);
            previewForm.ShowDialog();
        }

        // Helper tạo dòng table
        private TableRow CreateRow(string[] cells)
        {
            // Used for header rows: every cell is centred and bold, whatever the row group sets.
            TableRow row = new TableRow();
            foreach (var text in cells)
            {
                row.Cells.Add(CreateCell(text, TextAlignment.Center, true));
            }
            return row;
        }

        // Helper tạo ô table
        private TableCell CreateCell(string text, TextAlignment align, bool bold = false, Brush color = null)
        {
            // Bold and colour go on the inner paragraph, while alignment, padding and border go on
            // the cell. Each cell draws its own 0.5 border, which the tables' zero cell spacing
            // places edge to edge.
            var p = new Paragraph(new Run(text));
            if (bold) p.FontWeight = FontWeights.Bold;
            // With no colour passed, the paragraph inherits its foreground. That is why setting a
            // colour on the returned cell, as the time fee column does, still takes effect.
            if (color != null) p.Foreground = color;

            return new TableCell(p)
            {
                Padding = new Thickness(5),
                TextAlignment = align,
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(0.5)
            };
        }
    }
}
