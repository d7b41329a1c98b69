using System.Windows;

namespace SelraNor
{
    /// <summary>
    /// The program's start: App.xaml opens the Login window first.
    /// </summary>
    public partial class App : Application
    {
    }
}
