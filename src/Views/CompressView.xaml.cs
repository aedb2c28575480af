/*
 * The run page: per-file grid, progress and the Stop, Open Destination and Home commands, all bound
 * to CompressViewModel.
 */
namespace PSTCompress.Views
{
    public partial class CompressView
    {
        public CompressView()
        {
            InitializeComponent();
        }
    }
}
