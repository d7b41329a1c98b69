/*
 * Prints an order receipt through System.Drawing.Printing. The constructor captures an order, its
 * detail lines and a discount. PrintInvoice, Print and Print80 each create a fresh PrintDocument,
 * choose the paper size and target printer, attach one page handler and call Print. When a page is
 * printed, the handler stores the page Graphics and the margin width in fields that the drawing
 * helpers read. It then passes the shared Offset field through the helpers, so each section lands
 * below the previous one. The wrapping helpers measure the text they draw and advance Offset by
 * the height it actually used.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using SelraNor.Data;
using SelraNor.Models;
using TextHelper;

namespace SelraNor.Helpers
{
    /// <summary>
    /// The fields graphics, currentPageWidth, tabSpace and Offset are overwritten by whichever page
    /// handler runs, so drawing state lives on the instance rather than in the handler's locals.
    /// </summary>
    public class PrintJob
    {
        /// <summary>
        /// Replaced by every entry point before anything else happens; DisplayPrintDialog binds the
        /// dialog to this field, so it must already hold the new document when the dialog opens.
        /// </summary>
        private PrintDocument PrintDocument;
        private Order order { get; set; }
        private List<OrderDetail> products { get; set; }
        private decimal discount { get; set; }
        /// <summary>
        /// Loaded once when the instance is created; the receipt header reads the shop name and
        /// address from its info section.
        /// </summary>
        private AppConfig AppConfig = ConfigHelper.Load();
        /// <summary>
        /// Set at the start of each page handler and read by every drawing helper; calling a helper
        /// outside a PrintPage event would use a null Graphics.
        /// </summary>
        private Graphics graphics;
        /// <summary>
        /// Width of the printable area of the current page; the wrapping helpers derive their
        /// column widths from it.
        /// </summary>
        private int currentPageWidth;

        /// <summary>
        /// Running vertical cursor in pixels below startY; FormatPage58 and FormatPage80 reset it
        /// to 5, while FormatPage and FormatQuantityPage keep adding to whatever value it already
        /// holds.
        /// </summary>
        private int Offset = 5;
        /// <summary>
        /// X distance from startX to the value column in InsertItem and InsertHeaderStyleItem;
        /// FormatPage58 and FormatPage80 recompute it from the page width, and the other handlers
        /// use whatever value is left (200 initially).
        /// </summary>
        private int tabSpace = 200;
        /// <summary>
        /// Minimum width of the right-hand price column in InsertItemWrap, so short prices still
        /// occupy a 60-unit box.
        /// </summary>
        private int priceMinWidth = 60;
        private Font tinyFont = new Font("Arial", 6);
        private Font minifont = new Font("Arial", 8);
        private Font itemfont = new Font("Arial", 9, FontStyle.Bold);
        private Font smallfont = new Font("Arial", 9);
        private Font mediumfont = new Font("Arial", 11);
        private Font largefont = new Font("Arial", 12);
        /// <summary>
        /// Horizontal space between the name column and the price column in InsertItemWrap.
        /// </summary>
        private int colGap = 8;
        private int rightPadding = 5;
        /// <summary>
        /// Row steps added to Offset between lines: 12 for tight rows, 16 for info rows, 20 before
        /// and after section headers.
        /// </summary>
        private int smallinc = 12;
        private int mediuminc = 16;
        private int largeinc = 20;
        /// <summary>
        /// Origin added to every x and y coordinate drawn.
        /// </summary>
        private int startX = 5;
        private int startY = 5;

        /// <summary>
        /// Only stores references; a null products list fails later when a page handler iterates or
        /// sums it, and the default discount of 0 suppresses the discount row.
        /// </summary>
        public PrintJob(Order order, List<OrderDetail> products, decimal discount = 0)
        {
            this.order = order;
            this.products = products;
            this.discount = discount;
        }
        /// <summary>
        /// A missing model, printer or printer name sends the user to the print dialog and always
        /// uses the 80 mm layout there, ignoring model.PaperSize. Otherwise the named printer is
        /// checked, and the paper size and layout are chosen from model.PaperSize.
        /// </summary>
        public void PrintInvoice(PrinterModel model)
        {
            if (model == null || model.Printer == null || string.IsNullOrEmpty(model.Printer.Name))
            {
                PrintDocument = new PrintDocument();
                if (DisplayPrintDialog() == DialogResult.OK)
                {
                    // Zero margins, as for a named printer, so the layout gets the paper's width.
                    PrintDocument.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                    // The dialog path sets no paper size, so the layout width comes from whatever
                    // paper the user's printer settings hold.
                    PrintDocument.PrintPage += FormatPage80;
                    PrintDocument.Print();
                }
                else
                {
                    // Cancelling the dialog prints nothing and only shows this message.
                    MessageBoxCustom.Show("Lỗi: Chưa cấu hình máy in!");
                }
            }
            else
            {
                // Any exception raised while configuring or printing on the named printer is
                // caught and shown as a message; nothing is rethrown to the caller.
                try
                {
                    PrintDocument = new PrintDocument();
                    PrintDocument.PrinterSettings.PrinterName = model.Printer.Name;

                    // IsValid is false when no installed printer has this name; the method returns
                    // before a handler is attached or anything is printed.
                    if (!PrintDocument.PrinterSettings.IsValid)
                    {
                        MessageBoxCustom.Show($"Lỗi: Không tìm thấy máy in '{model.Printer.Name}'! Vui lòng kiểm tra kết nối.");
                        return;
                    }
                    PaperSize selectedSize;

                    // An exact, case-sensitive match on "58mm"; every other value, null included,
                    // takes the 80 mm branch.
                    if (model.PaperSize == "58mm")
                    {
                        // PaperSize dimensions are in hundredths of an inch: 228 is about 58 mm
                        // wide, and 2000 gives a 20-inch-long page.
                        PaperSize default58 = new PaperSize("Custom 58mm", 228, 2000);

                        // Takes the first driver size, in the driver's order, whose name contains
                        // "58" or whose width is 180–240; the custom size is used only when none
                        // matches.
                        selectedSize = PrintDocument.PrinterSettings.PaperSizes
                            .Cast<PaperSize>()
                            .FirstOrDefault(p => p.PaperName.Contains("58") || (p.Width >= 180 && p.Width <= 240))
                            ?? default58;
                        PrintDocument.PrintPage += FormatPage58;
                    }
                    else
                    {
                        // 315 hundredths of an inch is about 80 mm.
                        PaperSize default80 = new PaperSize("Custom 80mm", 315, 2000);

                        selectedSize = PrintDocument.PrinterSettings.PaperSizes
                            .Cast<PaperSize>()
                            .FirstOrDefault(p => p.PaperName.Contains("80") || (p.Width >= 280 && p.Width <= 330))
                            ?? default80;
                        PrintDocument.PrintPage += FormatPage80;
                    }

                    // The size is written into both the document defaults and the printer
                    // defaults, so the two agree on the selected paper.
                    PrintDocument.DefaultPageSettings.PaperSize = selectedSize;
                    PrintDocument.PrinterSettings.DefaultPageSettings.PaperSize = selectedSize;

                    // Zero margins make MarginBounds cover the whole paper, so the handlers lay
                    // out against the full width. With the 315-wide fallback, for example,
                    // pageWidth is 315.
                    PrintDocument.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                    PrintDocument.PrinterSettings.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);

                    PrintDocument.Print();
                }
                catch (Exception ex)
                {
                    MessageBoxCustom.Show($"Lỗi khi in: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Prints with the 58 mm layout on the printer named in the configuration, falling back to
        /// the dialog when no name is configured.
        /// </summary>
        public void Print()
        {
            PrintDocument = new PrintDocument();

            // Mặc định là 58mm
            PaperSize default58 = new PaperSize("58mm", 260, 1000); // width = 58mm
            // These PaperSizes belong to the printer the new document starts with, because the
            // configured name is assigned only later, at the print step.
            PaperSize selectedSize = PrintDocument.PrinterSettings.PaperSizes
                                        .Cast<PaperSize>()
                                        .FirstOrDefault(p => p.PaperName.Contains("58") || (p.Width >= 180 && p.Width <= 230))
                                    ?? default58;

            PrintDocument.DefaultPageSettings.PaperSize = selectedSize;
            PrintDocument.PrinterSettings.DefaultPageSettings.PaperSize = selectedSize;

            // Ép margin = 0
            PrintDocument.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
            PrintDocument.PrinterSettings.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);

            PrintDocument.PrintPage += FormatPage58;

            // A null or empty result sends the user to the print dialog instead.
            var printerName = Config.GetString("Printer", "PrinterName");
            var installedPrinters = PrinterSettings.InstalledPrinters.Cast<string>();
            if (string.IsNullOrEmpty(printerName))
            {
                if (DisplayPrintDialog() == DialogResult.OK) PrintDocument.Print();
                else MessageBoxCustom.Show("Lỗi: Chưa chọn máy in!");
            }
            else if (installedPrinters.Contains(printerName))
            {
                // Reached only when the name equals an installed printer exactly, case included,
                // because Contains here uses ordinary string equality.
                PrintDocument.PrinterSettings.PrinterName = printerName;
                PrintDocument.Print();
            }
            else
            {
                MessageBoxCustom.Show("Lỗi: Không tìm thấy máy in đã chọn!");
            }

        }

        /// <summary>
        /// Same flow as Print, with the 80 mm size and layout. The printer name is matched without
        /// regard to case, and IsValid is checked before printing.
        /// </summary>
        public void Print80()
        {
            PrintDocument = new PrintDocument();

            // Mặc định là 80mm
            PaperSize default80 = new PaperSize("80mm", 315, 2000); // width = 80mm
            PaperSize selectedSize = PrintDocument.PrinterSettings.PaperSizes
                                        .Cast<PaperSize>()
                                        .FirstOrDefault(p => p.PaperName.Contains("80") || (p.Width >= 280 && p.Width <= 330))
                                    ?? default80;

            PrintDocument.DefaultPageSettings.PaperSize = selectedSize;
            PrintDocument.PrinterSettings.DefaultPageSettings.PaperSize = selectedSize;

            // Ép margin = 0
            PrintDocument.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
            PrintDocument.PrinterSettings.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);

            PrintDocument.PrintPage += FormatPage80;

            var printerName = Config.GetString("Printer", "PrinterName");
            var installedPrinters = PrinterSettings.InstalledPrinters.Cast<string>();

            if (string.IsNullOrEmpty(printerName))
            {
                if (DisplayPrintDialog() == DialogResult.OK) PrintDocument.Print();
                else MessageBoxCustom.Show("Lỗi: Chưa chọn máy in!");
            }
            else
            {
                // OrdinalIgnoreCase lets a configured "pos-80" match an installed "POS-80".
                bool isPrinterAvailable = installedPrinters.Any(p =>
                    p.Equals(printerName, StringComparison.OrdinalIgnoreCase));

                if (isPrinterAvailable)
                {
                    PrintDocument.PrinterSettings.PrinterName = printerName;
                    // Even a name found in the installed list is checked again here; an invalid
                    // configuration shows a message and prints nothing.
                    if (!PrintDocument.PrinterSettings.IsValid)
                    {
                        MessageBoxCustom.Show($"Lỗi: Cấu hình máy in không hợp lệ!");
                        return;
                    }
                    PrintDocument.Print();
                }
                else
                {
                    MessageBoxCustom.Show($"Lỗi: Không tìm thấy máy in '{printerName}'! Vui lòng kiểm tra lại kết nối.");
                }
            }
        }

        /// <summary>
        /// Draws one receipt line with the price right-aligned in a box on the right and the name
        /// wrapped in the column to its left. It then advances the caller's Offset by the height
        /// the name used. The ref parameter named Offset shadows the field, and callers pass the
        /// field itself, so the field moves.
        /// </summary>
        private void InsertItemWrap(string name, string price, ref int Offset)
        {
            // 1. Đo giá tiền trước
            int priceWidth = (int)Math.Ceiling(graphics.MeasureString(price, minifont).Width);

            // 2. Khởi tạo vùng giá tiền
            int priceBoxWidth = Math.Max(priceMinWidth, priceWidth + 2);
            // With a page width of 315, leftStart is 10, rightEdge is 300, and a price narrower
            // than 58 gives a box width of 60. colWidth is then 232, and the price box spans
            // 250–310, ending 5 units from the right edge.
            int leftStart = startX + 5;

            int rightEdge = currentPageWidth - leftStart - rightPadding;
            int colWidth = rightEdge - priceBoxWidth - colGap;
            // On very narrow pages the name column is held at 40 units, and the price box then
            // starts further right.
            if (colWidth < 40) colWidth = 40;

            // The box is one line of minifont tall; with NoWrap and Far alignment the price stays
            // on one line flush against the right side.
            var priceRect = new RectangleF(
                leftStart + colWidth + colGap,
                startY + Offset,
                priceBoxWidth,
                minifont.GetHeight(graphics)
            );

            // Canh lề phải cho giá tiền
            using (var sfPrice = new StringFormat { Alignment = StringAlignment.Far, FormatFlags = StringFormatFlags.NoWrap })
            {
                graphics.DrawString(price, minifont, Brushes.Black, priceRect, sfPrice);
            }

            // 3. Vẽ tên sản phẩm (căn trái)
            var nameRect = new RectangleF(
                leftStart,
                startY + Offset,
                colWidth,
                1000f
            );

            // The name rectangle is 1000 units tall, so a long name wraps onto as many lines as it
            // needs within colWidth.
            using (var sfName = new StringFormat { Alignment = StringAlignment.Near })
            {
                graphics.DrawString(name, minifont, Brushes.Black, nameRect, sfName);
            }

            // 4. Tính chiều cao thực tế để xuống dòng
            var measured = graphics.MeasureString(name, minifont, colWidth);
            // MeasureString is given the same colWidth, so it wraps the same way DrawString did. A
            // name that wraps to two lines advances Offset by its two-line height, while a short
            // line still advances at least smallinc (12).
            int usedHeight = (int)Math.Ceiling(measured.Height);
            Offset += Math.Max(usedHeight, smallinc);
        }
        private void DrawAtStart(string text, int Offset)
        {
            graphics.DrawString(text, minifont, Brushes.Black, startX + 5, startY + Offset);
        }
        /// <summary>
        /// Two single-line texts on one row, the key at the left edge and the value at tabSpace;
        /// neither is wrapped or measured, and Offset is left for the caller to advance.
        /// </summary>
        private void InsertItem(string key, string value, int Offset)
        {
            graphics.DrawString(key, minifont, Brushes.Black, startX + 5, startY + Offset);
            graphics.DrawString(value, minifont, Brushes.Black, startX + tabSpace, startY + Offset);
        }
        /// <summary>
        /// Same layout as InsertItem but in the bold itemfont, used for column headings and the
        /// grand total.
        /// </summary>
        private void InsertHeaderStyleItem(string key, string value, int Offset)
        {
            graphics.DrawString(key, itemfont, Brushes.Black, startX + 5, startY + Offset);
            graphics.DrawString(value, itemfont, Brushes.Black, startX + tabSpace, startY + Offset);
        }
        /// <summary>
        /// xOffset shifts the text right from startX, for example to place the customer name after
        /// its label on the same row.
        /// </summary>
        private void DrawBoldLine(string text, int Offset, int xOffset)
        {
            graphics.DrawString(text, itemfont, Brushes.Black, startX + xOffset, startY + Offset);
        }
        private void DrawLine(string text, Font font, int Offset, int xOffset)
        {
            graphics.DrawString(text, font, Brushes.Black, startX + xOffset, startY + Offset);
        }
        private void DrawSimpleString(string text, Font font, int Offset, int xOffset)
        {
            graphics.DrawString(text, font, Brushes.Black, startX + xOffset, startY + Offset);
        }

        /// <summary>
        /// Draws left-aligned text wrapped across the page width minus both paddings, then advances
        /// Offset by the wrapped height. The rightPadding parameter shadows the field of the same
        /// name. On a 228-wide page, x is 10 and the width is 213.
        /// </summary>
        private void DrawWrappedAtStart(string text, Font font, ref int Offset, int leftPadding = 5, int rightPadding = 5)
        {
            float x = startX + leftPadding;
            float width = currentPageWidth - x - rightPadding;
            // Keeps at least 40 units of width on very narrow pages.
            if (width < 40) width = 40;

            var rect = new RectangleF(
                x,
                startY + Offset,
                width,
                1000f // chiều cao đủ lớn để chứa nhiều dòng
            );

            using (var sf = new StringFormat())
            {
                sf.Alignment = StringAlignment.Near; // trái
                graphics.DrawString(text, font, Brushes.Black, rect, sf);
            }

            // Measured with the same width as the drawing rectangle, so Offset moves by exactly
            // the lines that were drawn.
            var measured = graphics.MeasureString(text, font, (int)width);
            Offset += (int)Math.Ceiling(measured.Height);
        }
        /// <summary>
        /// Centers wrapped text between the paddings and advances Offset by its measured height;
        /// unlike DrawWrappedAtStart, it applies no 40-unit minimum width.
        /// </summary>
        private void DrawCenteredWrapped(string text, Font font, ref int Offset, int leftPad = 5, int rightPad = 5)
        {
            float x = startX + leftPad;
            float width = currentPageWidth - x - rightPad;

            var rect = new RectangleF(x, startY + Offset, width, 1000f);
            using (var sf = new StringFormat
            {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Near
            })
            {
                graphics.DrawString(text, font, Brushes.Black, rect, sf);
            }

            var measured = graphics.MeasureString(text, font, (int)width);
            Offset += (int)Math.Ceiling(measured.Height);
        }
        /// <summary>
        /// Lays out the whole 58 mm receipt on a single page: header, order info, item lines,
        /// optional note, totals and footer. HasMorePages is never set, so one page is printed and
        /// anything below the page's bottom edge is lost.
        /// </summary>
        private void FormatPage58(object sender, PrintPageEventArgs e)
        {
            graphics = e.Graphics;
            currentPageWidth = e.MarginBounds.Width;
            int pageWidth = e.MarginBounds.Width;
                        // With a 228-wide page this is max(110, 163) = 163, so the value column
                        // starts at x 168. That lines up with the item price boxes, which
                        // InsertItemWrap starts at 163.
                        tabSpace = Math.Max(110, pageWidth - 65);
            // Reset so that a second print from the same instance starts at the top again.
            Offset = 5;

            // Divider (sát mép trái–phải)
            string divider = new string('-', Math.Max(10, pageWidth / 6));

            Offset += mediuminc;
            DrawLine(divider, largefont, Offset, 0);

            Offset += largeinc + 5;

            // Header (căn giữa sát lề)
            DrawCenteredWrapped("MELLALIO BILLING SYSTEM", smallfont, ref Offset);
            // The wrapping helpers already advanced past their own text; largeinc adds fixed
            // spacing between header lines on top of that.
            Offset += largeinc;
            DrawCenteredWrapped(AppConfig.info.CyberName ?? "", largefont, ref Offset);
            Offset += largeinc;
            // On 58 mm paper the address is left-aligned; FormatPage80 centers it.
            DrawWrappedAtStart(AppConfig.info.Address ?? "", smallfont, ref Offset);

            Offset += mediuminc;
            DrawLine(divider, largefont, Offset, 0);

            // Order info
            Offset += mediuminc;
            DrawAtStart("Mã đơn hàng: #" + order.Id.ToString(), Offset);

            Offset += mediuminc;
            DrawAtStart("Ngày: " + string.Format("{0:dd/MM/yyyy H:mm:ss}", DateTime2.Now), Offset);

            Offset += mediuminc;
            DrawAtStart("Khách Hàng: ", Offset);
            // The bold name shares the label's row, one unit higher and 72 units in from startX,
            // so it follows the label text.
            DrawBoldLine(order.Username ?? "", Offset - 1, 72);

            Offset += mediuminc;
            DrawAtStart("Tên máy: " + order.PcName, Offset);

            // Divider
            Offset += smallinc;
            // A shorter divider indented 30 units: (228 − 60) / 7 gives 24 dashes, with at least
            // 8.
            string dividerHeader = new string('-', Math.Max(8, (pageWidth - 60) / 7));
            DrawLine(dividerHeader, largefont, Offset, 30);

            // Header row
            Offset += largeinc;
            InsertHeaderStyleItem("Tên", "Giá", Offset);

            // Items
            Offset += largeinc;
            foreach (var item in products)
            {
                // The line amount is price times quantity: 15000 × 2 prints as 30000 with
                // current-culture grouping, no decimals and the đ suffix.
                string name = $"{item.ProductName} x {item.Quantity}";
                string price = $"{(item.ProductPrice * item.Quantity):N0}đ";
                // InsertItemWrap advances Offset itself, which is why the divider after the loop
                // needs no extra step.
                InsertItemWrap(name, price, ref Offset);
            }

            // Footer divider
            DrawLine(dividerHeader, largefont, Offset, 30);

            // Note
            if (!string.IsNullOrWhiteSpace(order.Note))
            {
                Offset += largeinc;
                // The trimmed note is passed to WordWrapper.WordWrap with 26 and split on '\n'.
                // The first piece follows the label, and each later piece goes on its own row,
                // indented with spaces and one smallinc lower.
                var wrappedText = WordWrapper.WordWrap(order.Note.Trim(), 26);
                
                var lines = wrappedText.Split('\n');
                
                if (lines.Length > 1)
                {
                    DrawAtStart("Ghi chú: " + lines[0], Offset);

                    for (int i = 1; i < lines.Length; i++)
                    {
                        Offset += smallinc;
                        DrawAtStart("          " + lines[i], Offset);
                    }
                }
                else
                {
                    // With a single piece, the note sits on the label's row.
                    DrawAtStart("Ghi chú: " + wrappedText, Offset);
                }
            }

            // Totals
            Offset += largeinc;
            // The total is recomputed from the detail lines, not read from the order; for example,
            // 50000 with a discount of 5000 prints a grand total of 45,000đ.
            decimal total = products.Sum(x => x.Quantity * x.ProductPrice);
            InsertItem("Tổng giá:", $"{total:n0}đ", Offset);
            // The discount row appears only for a positive discount.
            if (discount > 0)
            {
                Offset += smallinc;
                InsertItem("Giảm giá:", $"{discount:n0}đ", Offset);
            }

            Offset += smallinc;
            var sum = total - discount;
            InsertHeaderStyleItem("Tổng cộng:", $"{sum:N0}đ", Offset);

            // Footer divider
            Offset += 7;
            // This full-width divider reuses the top divider string, so it spans the same width as
            // the header lines.
            DrawLine(divider, largefont, Offset, 0);

            // Footer note
            Offset += largeinc;
            // The footer lines are centered and wrapped, so they fit the 58 mm width.
            DrawCenteredWrapped("* Giá đã bao gồm thuế VAT", smallfont, ref Offset);
            Offset += largeinc;
            DrawCenteredWrapped("Made by receipts.example", smallfont, ref Offset);
        }
        /// <summary>
        /// Same receipt as FormatPage58, sized for 80 mm paper. The address is centered, the
        /// username sits 90 units in, and the note is passed to WordWrap with 42.
        /// </summary>
        private void FormatPage80(object sender, PrintPageEventArgs e)
        {
            graphics = e.Graphics;
            currentPageWidth = e.MarginBounds.Width;

            int pageWidth = e.MarginBounds.Width;
                        // For the 315-wide fallback this is max(200, 225) = 225; narrower pages
                        // keep at least 200.
                        tabSpace = Math.Max(200, pageWidth - 90);
            Offset = 5;

            // divider
            string divider = new string('-', Math.Max(20, (int)(pageWidth / 7d)));

            Offset += mediuminc;
            DrawLine(divider, largefont, Offset, 0);

            Offset += largeinc + 5;

            // Header căn giữa
            DrawCenteredWrapped("MELLALIO BILLING SYSTEM", smallfont, ref Offset);
            Offset += largeinc;
            DrawCenteredWrapped(AppConfig.info.CyberName ?? "", largefont, ref Offset);
            Offset += largeinc;
            DrawCenteredWrapped(AppConfig.info.Address ?? "", smallfont, ref Offset);

            Offset += mediuminc;
            DrawLine(divider, largefont, Offset, 0);

            // Order info
            Offset += mediuminc;
            DrawAtStart("Mã đơn hàng: #" + order.Id.ToString(), Offset);

            Offset += mediuminc;
            DrawAtStart("Ngày: " + string.Format("{0:dd/MM/yyyy H:mm:ss}", DateTime2.Now), Offset);

            Offset += mediuminc;
            DrawAtStart("Khách Hàng: ", Offset);
            DrawBoldLine(order.Username ?? "", Offset - 1, 90);

            Offset += mediuminc;
            DrawAtStart("Tên máy: " + order.PcName, Offset);

            // Header items divider (lùi vào một chút theo Offset = 30)
            Offset += smallinc;
            // (315 − 60) / 7 gives 36 dashes, with at least 15.
            string dividerHeader = new string('-', Math.Max(15, (int)((pageWidth - 60) / 7d)));
            DrawLine(dividerHeader, largefont, Offset, 30);

            // Items header
            Offset += largeinc;
            InsertHeaderStyleItem("Tên", "Giá", Offset);

            // Items
            Offset += largeinc;
            foreach (var item in products)
            {
                string name = $"{item.ProductName} x {item.Quantity}";
                string price = $"{(item.ProductPrice * item.Quantity):N0}đ";
                InsertItemWrap(name, price, ref Offset);
            }

            // Footer divider (cũng offset 30)
            DrawLine(dividerHeader, largefont, Offset, 30);

            // Note
            if (!string.IsNullOrWhiteSpace(order.Note))
            {
                Offset += largeinc;
                var wrappedText = WordWrapper.WordWrap(order.Note.Trim(), 42); // tăng wrap cho giấy rộng hơn
                var lines = wrappedText.Split('\n');

                if (lines.Length > 1)
                {
                    DrawAtStart("Ghi chú: " + lines[0], Offset);
                    for (int i = 1; i < lines.Length; i++)
                    {
                        Offset += smallinc;
                        DrawAtStart("          " + lines[i], Offset);
                    }
                }
                else
                {
                    DrawAtStart("Ghi chú: " + wrappedText, Offset);
                }
            }

            // Totals
            Offset += largeinc;
            // The total arithmetic and the discount row rules are the same as in FormatPage58.
            decimal total = products.Sum(x => x.Quantity * x.ProductPrice);
            InsertItem("Tổng giá:", $"{total:n0}đ", Offset);
            if (discount > 0)
            {
                Offset += smallinc;
                InsertItem("Giảm giá:", $"{discount:n0}đ", Offset);
            }

            Offset += smallinc;
            var sum = total - discount;
            InsertHeaderStyleItem("Tổng cộng:", $"{sum:N0}đ", Offset);

            // Divider cuối (full page width canh giữa logic)
            Offset += 7;
            DrawLine(divider, largefont, Offset, 0);

            // Footer
            Offset += largeinc;
            DrawCenteredWrapped("* Giá đã bao gồm thuế VAT", smallfont, ref Offset);
            Offset += largeinc;
            DrawCenteredWrapped("Made by receipts.example", smallfont, ref Offset);
        }

        /// <summary>
        /// A receipt layout with fixed-length dashed lines instead of width-derived ones and no
        /// footer text. It neither resets Offset nor recomputes tabSpace, so both continue from
        /// whatever values the instance already holds.
        /// </summary>
        private void FormatPage(object sender, PrintPageEventArgs e)
        {
            graphics = e.Graphics;
            currentPageWidth = e.MarginBounds.Width; // hoặc e.PageBounds.Width nếu bạn muốn ăn sát mép

            string line = "-----------------------------------";
            DrawLine(line, largefont, Offset, 0);
            Offset += mediuminc;
            DrawAtStart("Mã đơn hàng: #" + order.Id.ToString(), Offset);
            Offset += mediuminc;
            // A 12-hour clock with an AM/PM designator, unlike the 24-hour H format in
            // FormatPage58 and FormatPage80.
            DrawAtStart("Ngày: " + string.Format("{0:dd/MM/yyyy h:mm:ss tt}", DateTime2.Now), Offset);
            Offset += mediuminc;
            DrawAtStart("Khách Hàng: " + order.Username, Offset);
            InsertHeaderStyleItem("", "              " + order.Username, 0);
            Offset += mediuminc;
            DrawAtStart("Tên máy: " + order.PcName, Offset);
            Offset += smallinc;
            line = "-------------------------";
            DrawLine(line, largefont, Offset, 30);

            Offset += largeinc;
            InsertHeaderStyleItem("Tên. ", "Giá. ", Offset);
            Offset += largeinc;
            foreach (var item in products)
            {
                string name = $"{item.ProductName} x {item.Quantity}";
                string price = $"{(item.ProductPrice * item.Quantity):N0}đ";
                InsertItemWrap(name, price, ref Offset);
            }
            line = "-------------------------";
            DrawLine(line, largefont, Offset, 30);
            // Ghi chú (nằm trước phần tổng tiền)
            if (!string.IsNullOrWhiteSpace(order.Note))
            {
                Offset += largeinc;
                // Notes are passed to WordWrap with 30 here, and continuation rows are indented
                // with 14 spaces.
                var wrappedText = WordWrapper.WordWrap(order.Note.Trim(), 30);

                var lines = wrappedText.Split('\n');

                if (lines.Length > 1)
                {
                    DrawAtStart("Ghi chú: " + lines[0], Offset);

                    for (int i = 1; i < lines.Length; i++)
                    {
                        Offset += smallinc;
                        DrawAtStart("              " + lines[i], Offset);
                    }
                }
                else
                {
                    DrawAtStart("Ghi chú: " + wrappedText, Offset);
                }
            }
            // Totals follow the same arithmetic as the other layouts, but the discount row uses an
            // English label.
            Offset += largeinc;
            decimal total = products.Sum(x => x.Quantity * x.ProductPrice);
            InsertItem("Tổng giá: ", $"{total:n0}đ", Offset);
            if (discount > 0)
            {
                Offset += smallinc;
                InsertItem("Discount: ", $"{discount:n0}đ", Offset);
            }
            Offset += smallinc;
            var sum = total - discount;
            InsertHeaderStyleItem("Tổng cộng: ", $"{sum:N0}đ", Offset);
            Offset += 7;
            line = "--------------------------------------------";
            DrawLine(line, largefont, Offset, 0);

        }
        /// <summary>
        /// A quantity slip: order info, one row per product with its quantity at tabSpace, then the
        /// note, with no prices or totals. It does not set currentPageWidth and does not reset
        /// Offset.
        /// </summary>
        private void FormatQuantityPage(object sender, PrintPageEventArgs e)
        {
            string line = "";
            graphics = e.Graphics;
            Offset += mediuminc;
            DrawAtStart("Tên máy: " + order.PcName, Offset);
            Offset += mediuminc;
            DrawAtStart("Khách Hàng: " + order.Username, Offset);
            Offset += mediuminc;
            DrawAtStart("Ngày: " + string.Format("{0:dd/MM/yyyy h:mm:ss tt}", DateTime2.Now), Offset);
            Offset += mediuminc;
            DrawAtStart("Mã đơn hàng: #" + order.Id.ToString(), Offset);
            Offset += smallinc;
            line = "---------------------------------";
            DrawLine(line, mediumfont, Offset, 0);

            Offset += largeinc;
            InsertHeaderStyleItem("Tên. ", "SL. ", Offset);
            Offset += largeinc;
            foreach (var item in products)
            {
                // Product names are drawn unwrapped on single rows, each followed by a smallinc
                // step.
                InsertItem(item.ProductName, $"{item.Quantity}", Offset);
                Offset += smallinc;
            }
            line = "-------------------------------------------------------";
            DrawLine(line, mediumfont, Offset, 0);
            // Ghi chú (nằm trước phần tổng tiền)
            if (!string.IsNullOrWhiteSpace(order.Note))
            {
                Offset += largeinc;
                var wrappedText = WordWrapper.WordWrap(order.Note.Trim(), 32);

                var lines = wrappedText.Split('\n');

                // For multi-line notes, the label stands alone and every piece, the first
                // included, goes on its own unindented row below it.
                if (lines.Length > 1)
                {
                    DrawAtStart("Ghi chú:", Offset);
                    
                    for (int i = 0; i < lines.Length; i++)
                    {
                        Offset += smallinc;
                        DrawAtStart(lines[i], Offset);
                    }
                }
                else
                {
                    DrawAtStart("Ghi chú: "+wrappedText, Offset);
                }
            }
        }
        // Hiển thị hộp thoại chọn máy in
        private DialogResult DisplayPrintDialog()
        {
            // Setting Document makes the printer the user picks land in
            // PrintDocument.PrinterSettings, which is why callers create the document first and
            // then call Print on it after OK.
            PrintDialog printDialog = new PrintDialog
            {
                UseEXDialog = true,
                AllowSelection = true,
                AllowSomePages = true,
                AllowCurrentPage = true,
                AllowPrintToFile = true,
                ShowHelp = true,
                ShowNetwork = true,
                Document = PrintDocument
            };
            // Callers print only when the result is DialogResult.OK; any other result shows an
            // error message.
            return printDialog.ShowDialog();
        }
    }
}
