using System.Windows;
using SelraNor.Classes;
using SelraNor.Helpers;
using SelraNor.Services;

namespace SelraNor
{
    /// <summary>
    /// The program's start. Before App.xaml opens the Login window it starts the tray icon, the
    /// reference rows, the server the client PCs connect to, the charging of online members and
    /// the agency sync jobs.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new NotifyIconService().Init();
            DataUpdater.EnsureData();
            SocketService.InitServerSocket();
            PaymentService.Init();
            _ = new TaskSchedulerHelper().Execute();
        }
    }
}
