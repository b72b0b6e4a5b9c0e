using System.Windows;

namespace LISST_ABS
{
    /// <summary>
    /// Starts MainWindow.xaml, which finds the instrument.
    /// </summary>
    public partial class App : Application
    {
    }
}
