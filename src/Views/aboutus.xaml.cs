/*
 * The About window: the tool's title, copyright, web site and contact addresses from CToolDetails.
 */
using PSTCompress.ToolDetails;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace PSTCompress.Views
{
    public partial class aboutus : Window
    {
        public aboutus()
        {
            InitializeComponent();
            // Owner is taken from the application's main window, so callers need not set it.
            Owner = Application.Current.MainWindow;
            TitleText.Text = CToolDetails.ToolTile;
            CopyrightText.Text = CToolDetails.Copyright;
            HomeText.Text = CToolDetails.HomeMainLink;
            // new Uri throws UriFormatException when HomeMainLink is not an absolute URI, which
            // would stop this window from opening.
            HomeLink.NavigateUri = new Uri(CToolDetails.HomeMainLink);
            SalesText.Text = "Sales: " + CToolDetails.SalesLink;
            SupportText.Text = "Support: " + CToolDetails.SupportLink;
        }

        private void Link_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // A WPF Hyperlink in a window does not open a browser by itself. On .NET Core and
            // later, UseShellExecute defaults to false, and it must be true for a URL to open in
            // the default browser.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }
    }
}
