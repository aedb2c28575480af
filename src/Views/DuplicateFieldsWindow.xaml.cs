/*
 * The duplicate-field picker over FieldCategoryViewModel: choosing a category shows its fields.
 */
using PSTCompress.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace PSTCompress.Views
{
    public partial class DuplicateFieldsWindow : Window
    {
        public DuplicateFieldsWindow()
        {
            InitializeComponent();
        }

        private void Category_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This runs only when the DataContext is the picker view model and the chosen item is
            // a string. A cleared selection gives null, so it is ignored and the fields already
            // shown stay.
            if (DataContext is FieldCategoryViewModel viewModel && ((ListBox)sender).SelectedItem is string category)
                viewModel.ShowCategory(category);
        }
    }
}
