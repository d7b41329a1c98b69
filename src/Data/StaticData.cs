/*
 * Holds process-wide state in static properties: the main window, one TCP server, lists of client
 * models and pending PersonalComputer entries, the tray NotifyIcon, the current User, a connection
 * flag, two report forms and the cart view model. The server, lists, icon and cart are created
 * when the class is first touched. The window, user and report forms stay null until a caller
 * assigns them. Every setter replaces the shared instance for all readers, while code holding an
 * older reference keeps using the old object.
 */
using System.Collections.Generic;
using SocketSharp;
using SocketSharp.Tcp;
using SelraNor.Models;
using System.Windows.Forms;
using SelraNor.ViewModel;
using System.Data.Entity.Validation;
using SelraNor.Views.Options;

namespace SelraNor.Data
{
    public class StaticData
    {
        private static MainWindow mainWindow;

        public static MainWindow MainWindow { get => mainWindow; set => mainWindow = value; }

        /// <summary>
        /// This is created once at type initialization and reused by every reader unless a caller
        /// assigns a new one.
        /// </summary>
        private static TCPServer server = new TCPServer();

        public static TCPServer Server { get => server; set => server = value; }

        private static List<ClientModel> clientList = new List<ClientModel>();

        public static List<ClientModel> ClientList { get => clientList; set => clientList = value; }

        private static List<PersonalComputer> pendingClientList = new List<PersonalComputer>();

        public static List<PersonalComputer> PendingClientList { get => pendingClientList; set => pendingClientList = value; }

        /// <summary>
        /// It starts as true, so the first reader treats the request list as changed.
        /// </summary>
        private static bool requestListChanged = true;

        public static bool RequestListChanged { get => requestListChanged; set => requestListChanged = value; }

        /// <summary>
        /// MessageNotify returns early if this is set to null.
        /// </summary>
        private static NotifyIcon notifyIcon = new NotifyIcon();

        public static NotifyIcon NotifyIcon { get => notifyIcon; set => notifyIcon = value; }

        private static User user = null;

        public static User User { get => user; set => user = value; }

        private static bool isConnected = false;

        public static bool IsConnected { get => isConnected; set => isConnected = value; }

        private static ReportForm reportForm = null;

        public static ReportForm ReportForm { get => reportForm; set => reportForm = value; }

        private static ProductReportForm productReportForm = null;
        public static ProductReportForm ProductReportForm { get => productReportForm; set => productReportForm = value; }

        private static CartViewModel cartViewModel = new CartViewModel();
        public static CartViewModel CartViewModel { get => cartViewModel; set => cartViewModel = value; }
    }
}
