/*
 * Lists installed Windows printers through WMI and reads one printer's live state through the
 * print spooler, returning Vietnamese labels for display. GetPrinters keeps only USB or network
 * printers, and GetPrinterStatus maps a queue's flags to a single status string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Printing;
using SelraNor.Models;

namespace SelraNor.Helpers
{
    public static class PrintersHelper
    {
        public static List<PrinterInfo> GetPrinters()
        {
            List<PrinterInfo> printers = new List<PrinterInfo>();

            string defaultPrinter = new System.Drawing.Printing.PrintDocument().PrinterSettings.PrinterName;

            using ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Printer");
            using ManagementObjectCollection results = searcher.Get();
            foreach (ManagementObject printer in results)
            {
                string name = printer["Name"]?.ToString();
                string port = printer["PortName"]?.ToString();
                // A missing Network property counts as false.
                bool network = (bool)(printer["Network"] ?? false);

                // Bỏ qua phần mềm ảo
                if (string.IsNullOrEmpty(name) ||
                    name.Contains("Microsoft Print to PDF") ||
                    name.Contains("OneNote") ||
                    name.Contains("Fax") ||
                    name.Contains("XPS"))
                    continue;

                string connType = "Khác";
                if (port != null && port.ToUpper().Contains("USB"))
                {
                    connType = "USB";
                }
                else if (network || (port != null && (port.Contains(".") || port.StartsWith("IP_") || port.StartsWith("WSD"))))
                {
                    connType = "LAN/Wifi";
                }

                // Printers left at the fallback label are dropped from the list.
                if (connType == "USB" || connType == "LAN/Wifi")
                {
                    printers.Add(new PrinterInfo
                    {
                        Name = name,
                        Port = port,
                        ConnectionType = connType
                    });
                }
            }
            return printers;
        }

        public static string GetPrinterStatus(string printerName)
        {
            try
            {
                using (LocalPrintServer ps = new LocalPrintServer())
                {
                    PrintQueue queue = ps.GetPrintQueue(printerName);
                    // Refresh reloads the queue's properties so the flags show its current state
                    // rather than the state when the queue object was fetched.
                    queue.Refresh();
                    // Flags are checked in a fixed order and the first true one decides, so a
                    // queue that is both offline and jammed reports offline.
                    if (queue.IsOffline) return "Mất kết nối";
                    if (queue.IsDoorOpened) return "Nắp mở";
                    if (queue.IsPaperJammed) return "Kẹt giấy";
                    if (queue.IsBusy) return "Đang bận";
                    if (queue.IsOutputBinFull) return "Khay giấy ra đầy";
                    if (queue.IsInError) return "Lỗi không xác định";
                    if (queue.IsNotAvailable) return "Không khả dụng";
                    if (queue.IsWaiting) return "Đang chờ";
                    return "Sẵn sàng";
                }
            }
            catch (Exception)
            {
                // Any failure, including a name that matches no local queue, yields this label
                // instead of an exception.
                return "Không tìm thấy máy in";
            }
        }
    }
}
