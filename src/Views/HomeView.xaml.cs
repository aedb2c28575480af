/*
 * The Home page: the PST file list and its commands, all bound to HomeViewModel.
 */
namespace PSTCompress.Views
{
    public partial class HomeView
    {
        public HomeView()
        {
            InitializeComponent();
        }
    }
}
