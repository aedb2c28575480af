/*
 * Acts as the shell's view model: it owns the Home page, tracks which page object is on screen
 * through CurrentView, and shows the licence state as text and colour. The constructor first
 * publishes itself as Instance, which HomeViewModel's NextCommand uses to switch pages. It then
 * creates the Home page, shows it, wires the About command and applies the Aspose.Email licence.
 */
using LicenseApi;
using PSTCompress.Core;
using PSTCompress.loggers;
using PSTCompress.Views;
using System;
using System.IO;
using System.Text;
using System.Windows;

namespace PSTCompress.ViewModels
{
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Set on each constructor call, so other view models reach the most recently created
        /// MainViewModel.
        /// </summary>
        public static MainViewModel Instance { get; private set; }
        /// <summary>
        /// Assigning a page here is how navigation happens, as HomeViewModel's NextCommand does.
        /// </summary>
        public object CurrentView
        {
            get { return _currentView; }
            set { _currentView = value; OnPropertyChanged("CurrentView"); }
        }
        public HomeViewModel HomePage { get; private set; }
        public ViewPageViewModel ViewPage { get; set; }
        public SummaryViewModel SummaryPage { get; set; }
        public RelayCommand NextCommand { get; set; } = null;
        public RelayCommand BackCommand { get; set; } = null;
        public RelayCommand AboutCommand { get; set; } = null;
        private object _currentView = null;
        public MainViewModel()
        { 
            // Set before anything else, so pages created here can find this object once their
            // commands run.
            Instance = this;
            HomePage = new HomeViewModel();
            _currentIndex = 0;
            CurrentView = HomePage;
            AboutCommand = new RelayCommand(About);
            setAsposeLic();
           
        }

        /// <summary>
        /// Opens the About window modally; the command waits until the window is closed.
        /// </summary>
        private void About(object parameter)
        {
            new aboutus().ShowDialog();
        }

        /// <summary>
        /// Encodes the embedded licence text as UTF-8 bytes and hands Aspose.Email a memory stream
        /// over them. Any failure is only logged, and construction carries on.
        /// </summary>
        private void setAsposeLic()
        {
            try
            {
                Aspose.Email.License aspLic = new Aspose.Email.License();
                string lic = @"<?xml version=""1.0""?>
 <License>
  <Data>
    <LicensedTo>india</LicensedTo>
    <EmailTo>licensee@mail.example</EmailTo>
    <LicenseType>Developer OEM</LicenseType>
    <LicenseNote>1 Developer And Unlimited Deployment Locations</LicenseNote>
    <OrderID>ORDER_ID_PLACEHOLDER</OrderID>
    <UserID>USER_ID_PLACEHOLDER</UserID>
    <OEM>This is a redistributable license</OEM>
    <Products>
      <Product>Aspose.Total Product Family</Product>
    </Products>
    <EditionType>Professional</EditionType>
    <SerialNumber>SERIAL_NUMBER_PLACEHOLDER</SerialNumber>
    <SubscriptionExpiry>20270720</SubscriptionExpiry>
    <LicenseExpiry>20260820</LicenseExpiry>
    <ExpiryNote>This is a temporary license for non-commercial use only and it will expire on 2026-08-20</ExpiryNote>
    <LicenseVersion>3.0</LicenseVersion>
    <LicenseInstructions>https://purchase.aspose.com/policies/use-license</LicenseInstructions>
  </Data>
  <Signature>SIGNATURE_PLACEHOLDER</Signature>
</License>";
                byte[] byteArray = Encoding.UTF8.GetBytes(lic);
                var stream = new MemoryStream(byteArray);
                aspLic.SetLicense(stream);
             
            }
            catch (Exception ex)
            {
                CLogger funlogger = CLogger.GetObject();
                funlogger.WriteLog(ex.Message);
            }
        }

        private int _currentIndex;
        private string _versionStatusText;
        private System.Windows.Media.Brush _versionStatusBrush;

        /// <summary>
        /// SetVersionStatus sets both status properties together, and each assignment raises a
        /// change notice even when the value is the same.
        /// </summary>
        public string VersionStatusText
        {
            get => _versionStatusText;
            set
            {
                _versionStatusText = value;
                OnPropertyChanged(nameof(VersionStatusText));
            }
        }

        public System.Windows.Media.Brush VersionStatusBrush
        {
            get => _versionStatusBrush;
            set
            {
                _versionStatusBrush = value;
                OnPropertyChanged(nameof(VersionStatusBrush));
            }
        }

        /// <summary>
        /// Maps the tool's edition to a message and a colour: Pro shows green, Trial shows blue,
        /// and any other value falls through to the Demo text in red.
        /// </summary>
        public void SetVersionStatus(ToolVersion toolVersion)
        {
            if (toolVersion == ToolVersion.Pro)
            {
                VersionStatusText = "You are using Professional Version.";
                VersionStatusBrush = System.Windows.Media.Brushes.Green;
            }
            else if (toolVersion == ToolVersion.Trial)
            {
                VersionStatusText = "Your license has expired.";
                VersionStatusBrush = System.Windows.Media.Brushes.Blue;
            }
            else
            {
                VersionStatusText = "You are using Demo Version.";
                VersionStatusBrush = System.Windows.Media.Brushes.Red;
            }
        }
    }
}
