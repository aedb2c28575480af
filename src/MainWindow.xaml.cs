/*
 * The shell window: its view model picks the page on show, and the status line is set from the
 * licence state at start.
 */
using LicenseApi;
using PSTCompress.ToolDetails;
using PSTCompress.ViewModels;
using PSTCompress.Views;
using System.Windows;

namespace PSTCompress
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            var viewModel = new MainViewModel();
            viewModel.SetVersionStatus(new LicenseController(CToolDetails.ToolId, CToolDetails.ToolName).GetLicenceStatus(150000));
            DataContext = viewModel;
        }

        private void License_Click(object sender, RoutedEventArgs e)
        {
            new license { Owner = this }.ShowDialog();
        }
    }
}
