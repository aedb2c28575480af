/*
 * A modal prompt shows a file name and returns a typed password. OK copies the PasswordBox value
 * into Password and sets DialogResult true. Cancel sets it false, leaving Password empty.
 */
using System.Windows;

namespace PSTCompress.Views
{
    public partial class PasswordWindow : Window
    {
        public string Password { get; private set; } = string.Empty;

        public PasswordWindow(string fileName)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            FileNameText.Text = fileName;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Password = PstPasswordBox.Password;
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
