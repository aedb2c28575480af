/*
 * The program's start: App.xaml opens MainWindow.
 */
using System.Windows;

namespace PSTCompress
{
    public partial class App : Application
    {
    }
}
