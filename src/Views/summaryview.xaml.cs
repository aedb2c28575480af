/*
 * Restricts a text box to numeric entry: typed text with anything but digits or a dot is rejected,
 * and a paste is kept only if it parses as a double.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace PSTCompress.Views
{
    public partial class SummaryView
    {
        /// <summary>
        /// The regex matches any single character outside 0-9 and '.', so one match anywhere
        /// rejects the input; typing "1.2.3" still passes because each character is allowed.
        /// </summary>
        private static readonly Regex _numericRegex = new Regex("[^0-9.]");  // Allow only numbers and a decimal point
        public SummaryView()
        {
            InitializeComponent();
        }

        private void NumberOnly_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = _numericRegex.IsMatch(e.Text);  // Reject if not numeric or '.'
        }

        private void NumberOnly_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string pasteText = (string)e.DataObject.GetData(typeof(string));
                // Paste uses double.TryParse rather than the regex, so a pasted "-5" is accepted
                // while typing '-' is not.
                if (!double.TryParse(pasteText, out _))
                {
                    // Cancel if pasted content is not a valid number
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();  // Cancel paste if data is not a string
            }
        }

    }
}
