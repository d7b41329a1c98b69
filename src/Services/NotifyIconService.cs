/*
 * Creates the tray icon, stores it in the shared StaticData.NotifyIcon slot, and later tears it
 * down. A click on the icon asks Windows to bring the current process's main window to the front.
 * Init must run before Dispose, because Dispose dereferences the stored icon without a null check.
 */
using SelraNor.Data;
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;
namespace SelraNor.Services
{
    public class NotifyIconService
    {
        public void Init()
        {
            StaticData.NotifyIcon = new NotifyIcon();
            StaticData.NotifyIcon.Text = "Phần mềm quản lý";
            StaticData.NotifyIcon.Icon = Properties.Resources.mellalio16;
            StaticData.NotifyIcon.Click += NotifyIcon_Click;
            StaticData.NotifyIcon.Visible = true;
        }

        public void Dispose()
        {
            StaticData.NotifyIcon.Visible = false;
            StaticData.NotifyIcon.Icon.Dispose();
            StaticData.NotifyIcon.Icon = null;
            StaticData.NotifyIcon.Dispose();
            StaticData.NotifyIcon = null;
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        private void NotifyIcon_Click(object sender, EventArgs e)
        {
            var proc = Process.GetCurrentProcess();
            // MainWindowHandle is zero when the process has no main window, so the click then has
            // nothing to raise.
            SetForegroundWindow(proc.MainWindowHandle);
        }
    }
}
