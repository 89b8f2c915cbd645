using System.Windows;

namespace RalmeTec
{
    /// <summary>
    /// The WPF application; Launcher starts it with App.Main() and it opens MainWindow.
    /// </summary>
    public partial class App : Application
    {
    }
}
