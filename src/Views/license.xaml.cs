/*
 * Drives the licence activation dialog. A radio pair switches between typing a key and choosing a
 * licence file. Activate passes the chosen input to a LicenseController built from the
 * CToolDetails identifiers. On success the user may restart at once, which hands a delayed
 * relaunch to a hidden command shell and then ends this process. A separate handler produces an
 * offline licence request for one module and shows the returned file name.
 */
using LicenseApi;
using Microsoft.Win32;
using PSTCompress.ToolDetails;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace PSTCompress.Views
{
    /// <summary>
    /// Interaction logic for license.xaml
    /// </summary>
    public partial class license : Window
    {
        public license()
        {
            InitializeComponent();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnActivate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // IsChecked is a nullable bool, so comparing with true treats an unset state like
                // unchecked and sends it to the file branch.
                if (radiobuttonOnline.IsChecked == true)
                {
                    // Online Activation via product key
                    string _productKey = tbLicenseKey.Text.Trim();
                    // The key is trimmed first, so a key of only spaces counts as empty and stops
                    // here before any controller is created.
                    if (string.IsNullOrEmpty(_productKey))
                    {
                        MessageBox.Show("Please enter a valid license key.", CToolDetails.ToolTile, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    // Tool id and name both come from CToolDetails, so online and offline
                    // activation identify the same product.
                    LicenseApi.LicenseController licenseController = new LicenseApi.LicenseController(CToolDetails.ToolId, CToolDetails.ToolName);

                    string _message = "";

                    // The ref string carries back whatever text the call leaves in it; on failure
                    // that text is shown as-is, with no caption or icon.
                    bool isValidFile = licenseController.ActivateLicenseByKey(_productKey, CToolDetails.ModuleId, ref _message);
                    if (!isValidFile)
                    {
                        MessageBox.Show(_message);
                    }
                    else
                    {
                        // Ask the user if they want to restart now
                        MessageBoxResult result = MessageBox.Show(
                            "License activated successfully.\n\nDo you want to restart the application now?",
                            CToolDetails.ToolTile,
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Information);
                        // Choosing No just keeps the app running; activation has already returned
                        // true and is not undone.
                        if (result == MessageBoxResult.Yes)
                        {
                            // Restart using Environment.ProcessPath (the actual exe path)
                            string exePath = Environment.ProcessPath;
                            int currentPid = Process.GetCurrentProcess().Id;

                            // cmd /C waits two seconds and then starts the same executable. The
                            // pause gives this process time to exit first. The hidden, non-shell
                            // start keeps a console window from showing.
                            var psi = new ProcessStartInfo
                            {
                                FileName = "cmd.exe",
                                Arguments = $"/C timeout /t 2 /nobreak > nul && start \"\" \"{exePath}\"",
                                CreateNoWindow = true,
                                UseShellExecute = false,
                                WindowStyle = ProcessWindowStyle.Hidden
                            };

                            Process.Start(psi);
                            // Shutdown asks WPF to close down, and Environment.Exit then ends the
                            // process at once while the delayed relaunch waits in the shell.
                            Application.Current.Shutdown();
                            Environment.Exit(0);
                        }

                    }
                }
                else
                {
                    // Offline Activation via file
                    string licenseFilePath = LicenseFilePathTextBox.Text.Trim();
                    // Only a non-empty path to an existing file gets through; a missing file gets
                    // the same warning as a blank box.
                    if (string.IsNullOrEmpty(licenseFilePath) || !File.Exists(licenseFilePath))
                    {
                        MessageBox.Show("Please select a valid file path.", CToolDetails.ToolTile, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    LicenseApi.LicenseController licenseController = new LicenseApi.LicenseController(CToolDetails.ToolId, CToolDetails.ToolName);

                    string _message = "";

                    // Unlike the key branch, only the file path is passed here, with no module id.
                    bool isValidFile = licenseController.ActivateLicense(licenseFilePath, ref _message);
                    if (!isValidFile)
                    {
                        MessageBox.Show(_message);
                    }
                    else
                    {
                        // Ask the user if they want to restart now
                        MessageBoxResult result = MessageBox.Show(
                            "License activated successfully.\n\nDo you want to restart the application now?",
                            CToolDetails.ToolTile,
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Information);
                        // These are the same restart steps as the online branch, so a change to
                        // one belongs in the other too.
                        if (result == MessageBoxResult.Yes)
                        {
                            // Restart using Environment.ProcessPath (the actual exe path)
                            string exePath = Environment.ProcessPath;
                            int currentPid = Process.GetCurrentProcess().Id;

                            var psi = new ProcessStartInfo
                            {
                                FileName = "cmd.exe",
                                Arguments = $"/C timeout /t 2 /nobreak > nul && start \"\" \"{exePath}\"",
                                CreateNoWindow = true,
                                UseShellExecute = false,
                                WindowStyle = ProcessWindowStyle.Hidden
                            };

                            Process.Start(psi);
                            Application.Current.Shutdown();
                            Environment.Exit(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }

        }

        private void BrowseLicenseFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            // The filter lists .lic files first, so that is the default choice; All Files lets
            // another extension be picked.
            openFileDialog.Filter = "License Files (*.lic)|*.lic|All Files (*.*)|*.*";
            openFileDialog.Title = "Select License File";

            // ShowDialog returns a nullable bool, so only an explicit OK copies the path; a cancel
            // leaves the box as it was.
            if (openFileDialog.ShowDialog() == true)
            {
                LicenseFilePathTextBox.Text = openFileDialog.FileName;
            }
        }

        private void GenerateFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LicenseApi.LicenseController licenseController = new LicenseApi.LicenseController(CToolDetails.ToolId, CToolDetails.ToolName);

                // The request holds a single entry for this tool's module, priced with
                // PriceModel3.
                List<SubscriptionRequestModel> subscriptionRequests = new List<SubscriptionRequestModel>();

                LicenseApi.SubscriptionRequestModel subscriptionRequestModel = new LicenseApi.SubscriptionRequestModel()
                {
                    ModuleIndex = CToolDetails.ModuleId,
                    ModelName = CToolDetails.ModuleName,
                    pricingType = PricingType.PriceModel3
                };

                subscriptionRequests.Add(subscriptionRequestModel);


                // The returned name is shown so the user can pass the request to support.
                string _licenseFileName = licenseController.GenerateCustomLicenceRequest(subscriptionRequests);

                MessageBox.Show("Please share this file with our support team: " + _licenseFileName);

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Offline mode makes the key box read-only and enables the file box and Browse button. The
        /// null checks matter because Checked can fire while the XAML is still loading, before
        /// later-declared controls exist. The online button starts checked and is declared above
        /// the text boxes.
        /// </summary>
        private void radiobuttonOffline_Checked(object sender, RoutedEventArgs e)
        {
            if (radiobuttonOffline.IsChecked == true)
            {
                if (tbLicenseKey != null) tbLicenseKey.IsReadOnly = true;
                if (LicenseFilePathTextBox != null) LicenseFilePathTextBox.IsReadOnly = false;
                if (btnBrowseLicenseFile != null) btnBrowseLicenseFile.IsEnabled = true;
            }
        }

        /// <summary>
        /// This mirrors the offline handler: the key box becomes editable, and the file path box
        /// and Browse button are locked.
        /// </summary>
        private void radiobuttonOnline_Checked(object sender, RoutedEventArgs e)
        {
            if (radiobuttonOnline.IsChecked == true)
            {
                if (tbLicenseKey != null) tbLicenseKey.IsReadOnly = false;
                if (LicenseFilePathTextBox != null) LicenseFilePathTextBox.IsReadOnly = true;
                if (btnBrowseLicenseFile != null) btnBrowseLicenseFile.IsEnabled = false;
            }
        }
    }
}
