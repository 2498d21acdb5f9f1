/*
 * Checks the update server and decides what to do at startup. The constructor first honours a
 * snooze date when launched with "start", then either goes straight to downloading in "repair"
 * mode or runs UpdateAvailable. UpdateAvailable fetches the XML through UpdateGetXML, which fills
 * the shared DARTUpdate fields, replaces the updater itself when its version differs, and then
 * either reports that DART is up to date or reveals the download and not-now controls. The button
 * handlers save the snooze choice or open the download window.
 */
using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using System.Xml;

using System.Threading.Tasks;

using System.Diagnostics;

using AppUpdater.UI.Helpers;
using System.IO;

namespace AppUpdater.UI.Views {
    /// <summary>
    /// Interaction logic for NewUpdateWindow.xaml
    /// </summary>
    public partial class NewUpdateWindow : MahApps.Metro.Controls.MetroWindow {
        public NewUpdateWindow() {
            if (Environment.GetCommandLineArgs().Contains("start")) {
                // With "start", the app exits silently until the snoozed RunDate is reached.
                if (DateTime.Today < Properties.Settings.Default.RunDate) {
                    Application.Current.Shutdown();
                    return;
                }
            }

            // Repair skips the version and updater checks and downloads the package named in the
            // XML.
            if (Environment.GetCommandLineArgs().Contains("repair")) {
                InitializeComponent();
                UpdateGetXML();
                Window download = new DownloadWindow();
                download.Show();
                this.Close();
            } else { // Normal update mode (no repair requested)
                InitializeComponent();
                UpdateAvailable();
            }
        }

        private bool UpdateAvailable() {
            if (!UpdateGetXML()) {
                downloadAvailableTitle.Text = "Update failed!";
                downloadAvailableSubtitle.Text = "No connection to the server!";
                // After 3 seconds the app shuts down; the continuation may run off the UI thread,
                // so shutdown is marshalled through the dispatcher.
                Task
                .Delay(3000)
                .ContinueWith(t => this.Dispatcher.Invoke(new Action(() => {
                    Application.Current.Shutdown();
                })));
                return false;

            } else {
                // Update the updater when a new version is available
                if (DARTUpdate.currentUpdaterVersion != DARTUpdate.newUpdaterVersion) {
                    try {
                        var rnd = new Random(Guid.NewGuid().GetHashCode());

                        string fileUpdaterFilename = Path.GetFileName(DARTUpdate.urlUpdater);
                        string fileUpdaterTemp = Path.Combine(Path.GetTempPath(), fileUpdaterFilename);

                        WebClient webClient = new WebClient();
                        webClient.DownloadFile(DARTUpdate.urlUpdater + "?random=" + rnd.Next().ToString(), fileUpdaterTemp);

                        if (File.Exists(fileUpdaterTemp)) {
                            // Make sure the update is pushed to computer
                            Properties.Settings.Default.LastUpdaterVersion = DARTUpdate.newUpdaterVersion;
                            Properties.Settings.Default.Save();


                            ProcessStartInfo startInfo = new ProcessStartInfo();
                            startInfo.FileName = fileUpdaterTemp;
                            // The installer is started with the /S argument.
                            startInfo.Arguments = " /S";
                            Process.Start(startInfo); // Start the installer silently

                            Application.Current.Shutdown();
                        }
                    } catch { }
                }

                // Equal strings mean the installed version matches the server's; otherwise the
                // update is offered.
                if (DARTUpdate.currentVersion == DARTUpdate.newVersion) {
                    downloadAvailableTitle.Text = DARTUpdate.currentVersion;
                    downloadAvailableSubtitle.Text = "DART is up to date!";
                    Task
                    .Delay(3000)
                    .ContinueWith(t => this.Dispatcher.Invoke(new Action(() => {
                        Application.Current.Shutdown();
                    })));
                    return false;
                } else {
                    WindowSetUpdateAvailable();
                    return true;
                }
            }
        }

        private bool UpdateGetXML() {
            try {
                var rnd = new Random(Guid.NewGuid().GetHashCode());

                WebClient wc = new WebClient();
                // Random query string gives each request a distinct URL.
                var XMLString = Encoding.UTF8.GetString(wc.DownloadData(DARTUpdate.urlUpdaterXml + "?random=" + rnd.Next().ToString()));

                XmlDocument xd = new XmlDocument();
                // A null resolver stops the parser from fetching external resources such as DTDs.
                xd.XmlResolver = null;
                xd.LoadXml(XMLString);
                // Absolute paths, so the root element must be "configuration". A missing node
                // throws a NullReferenceException and returns false, but fields assigned before it
                // keep their new values.
                DARTUpdate.newVersion = xd.DocumentElement.SelectSingleNode("/configuration/dart/version").InnerText;
                DARTUpdate.urlDART = xd.DocumentElement.SelectSingleNode("/configuration/dart/url").InnerText;
                DARTUpdate.changelog = xd.DocumentElement.SelectSingleNode("/configuration/changelog").InnerText;
                DARTUpdate.newUpdaterVersion = xd.DocumentElement.SelectSingleNode("/configuration/updater/version").InnerText;
                DARTUpdate.urlUpdater = xd.DocumentElement.SelectSingleNode("/configuration/updater/url").InnerText;

                return true;
            } catch {
                return false;
            }
        }

        void WindowSetUpdateAvailable() {
            downloadAvailableTitle.Text = "DART Update Available!";
            downloadAvailableSubtitle.Text = "A new software update is available.";
            downloadAvailableDownloadButton.Visibility = Visibility.Visible;
            downloadAvailableNotNowButton.Visibility = Visibility.Visible;
            downloadAvailableSnoozeCheckbox.Visibility = Visibility.Visible;
        }

        private void NotNowButton_Click(object sender, RoutedEventArgs e) {
            // Snooze on: RunDate is a week away, so "start" launches exit until then. Snooze off:
            // RunDate is today, so the next "start" launch proceeds because today is not earlier
            // than today.
            if (downloadAvailableSnoozeCheckbox.IsOn) {
                Properties.Settings.Default.RunDate = DateTime.Today.AddDays(7);
            } else {
                Properties.Settings.Default.RunDate = DateTime.Today;
            }
            Properties.Settings.Default.Save();
            Application.Current.Shutdown();
        }

        private void DownloadButton_Click(object sender, RoutedEventArgs e) {
            // The download window begins downloading in its constructor.
            Window DownloadWindow = new DownloadWindow();
            DownloadWindow.Show();
            this.Close();
        }

        private void ToggleSwitch_Toggled(object sender, RoutedEventArgs e) {

        }
    }
}
