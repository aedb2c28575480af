/*
 * Limits keyboard entry on this page: a date picker takes no typed keys except Tab, and a text box
 * accepts typed or pasted text only when it is all digits.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace PSTCompress.Views
{
    public partial class ViewPage
    {
        public ViewPage()
        {
            InitializeComponent();
        }

        private void DatePicker_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Allow only Tab and prevent all other keyboard typing
            if (e.Key != Key.Tab)
            {
                e.Handled = true; // Block all other key input
            }
        }

        private void NumberOnlyTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The anchored pattern needs one or more digits and nothing else, so '.' or '-' is
            // rejected, and so is an empty composition.
            e.Handled = !Regex.IsMatch(e.Text, "^[0-9]+$");
        }

        private void NumberOnlyTextBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string pasteText = (string)e.DataObject.GetData(typeof(string));
                // Typing uses the same pattern, so a paste containing a space or a sign is
                // cancelled as a whole.
                if (!Regex.IsMatch(pasteText, "^[0-9]+$"))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }
        
    }
}
