using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace UWPAppTuner
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
    }
}
