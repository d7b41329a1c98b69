/*
 * Preview window that shows a report FlowDocument and exports it in two ways: the
 * GeneralReportItem rows go to an .xlsx workbook through ClosedXML, and the document itself goes
 * to the Windows PDF printer queue. The rows and title are kept from the constructor for the Excel
 * export, while the PDF export works from the document currently in the viewer. Failures in either
 * export are reported in message boxes rather than thrown.
 */
using static SelraNor.Views.Options.GeneralReportForm;
using ClosedXML.Excel;
using System;
using System.Collections.Generic;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.Win32; 

namespace SelraNor.Views
{
    public partial class ReportPreviewForm : Window
    {
        /// <summary>
        /// Rows for the Excel export; null when the form was opened with only a document.
        /// </summary>
        private List<GeneralReportItem> _data;
        private string _reportTitle;
        public ReportPreviewForm(FlowDocument doc, List<GeneralReportItem> data, string title)
        {
            InitializeComponent();
            docReader.Document = doc;
            _data = data;
            _reportTitle = title;
            // Excel export is offered only when rows were supplied.
            btnExportExcel.IsEnabled = data != null;
        }
        /// <summary>
        /// For reports without GeneralReportItem rows: only the document is shown, there is nothing
        /// for the Excel export, so its button is disabled.
        /// </summary>
        public ReportPreviewForm(FlowDocument doc, string title) : this(doc, null, title) { }
        private void BtnExportExcel_Click(object sender, RoutedEventArgs e)
        {
            // The suggested file name is the report title followed by today's date in yyyyMMdd
            // form.
            SaveFileDialog sfd = new SaveFileDialog
            {
                Filter = "Excel Workbook|*.xlsx",
                FileName = $"{_reportTitle}_{DateTime.Now:yyyyMMdd}.xlsx"
            };

            if (sfd.ShowDialog() == true)
            {
                using (XLWorkbook wb = new XLWorkbook())
                {
                    var ws = wb.Worksheets.Add("BaoCao");
                    ws.Cell(1, 1).Value = _reportTitle.ToUpper();
                    // The title sits in A1, merged across columns 1 to 6 and bolded; row 2 stays
                    // empty as a gap before the table.
                    ws.Range(1, 1, 1, 6).Merge().Style.Font.Bold = true;

                    // InsertTable builds one column per public property of GeneralReportItem, with
                    // the header row at row 3 and data starting at row 4.
                    var table = ws.Cell(3, 1).InsertTable(_data);
                    // Only the first two headers are renamed; the other columns keep their
                    // property names.
                    table.Field(0).Name = "STT";
                    table.Field(1).Name = "Tên Đăng Nhập";

                    ws.Columns().AdjustToContents();
                    // A file that is open in another program (or not writable) is reported, not
                    // thrown.
                    try
                    {
                        wb.SaveAs(sfd.FileName);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Lỗi khi xuất Excel: " + ex.Message);
                        // Returning inside the using block still disposes the workbook and skips
                        // the success message.
                        return;
                    }
                }
                MessageBox.Show("Xuất Excel thành công!");
            }
        }

        private void BtnExportPDF_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FlowDocument doc = docReader.Document;
                if (doc == null)
                {
                    MessageBox.Show("Không tìm thấy dữ liệu báo cáo!");
                    return;
                }
                PrintDialog printDialog = new PrintDialog();
                LocalPrintServer server = new LocalPrintServer();
                // GetPrintQueue throws PrintQueueException when no queue has this name, and the
                // catch below handles that case.
                PrintQueue pdfQueue = server.GetPrintQueue("Microsoft Print to PDF"); 
                if (pdfQueue != null)
                {
                    printDialog.PrintQueue = pdfQueue;
                    printDialog.PrintTicket = pdfQueue.DefaultPrintTicket;
                }
                else
                {
                    MessageBox.Show("Không tìm thấy máy in 'Microsoft Print to PDF'.");
                    return;
                }
                // The page size comes from the printable area of the queue's default ticket, so
                // the document paginates to that page.
                PrintCapabilities capabilities = pdfQueue.GetPrintCapabilities(printDialog.PrintTicket);
                if (capabilities.PageImageableArea != null)
                {
                    doc.PageHeight = capabilities.PageImageableArea.ExtentHeight;
                    doc.PageWidth = capabilities.PageImageableArea.ExtentWidth;
                    doc.PagePadding = new Thickness(50);
                    // An infinite column width keeps the FlowDocument in one column instead of
                    // splitting each page into several; these settings also change the document
                    // shown in the viewer.
                    doc.ColumnWidth = double.PositiveInfinity;
                }
                IDocumentPaginatorSource idpSource = doc;

                if (idpSource != null)
                {
                    string fileName = $"Bao_Cao_{DateTime.Now:yyyyMMdd}";
                    // The second argument is the print job description; the PDF printer decides
                    // where the output file goes.
                    printDialog.PrintDocument(idpSource.DocumentPaginator, fileName);
                    MessageBox.Show("Xuất PDF thành công!");
                }
            }
            catch (PrintQueueException)
            {
                MessageBox.Show("Không tìm thấy máy in 'Microsoft Print to PDF'. Hãy chắc chắn nó đã được cài đặt.");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Lỗi khi xuất PDF: " + ex.Message);
            }
        }
    }
}
