/*
 * Downloads the package archive named by DARTUpdate.urlDART into the temp folder and then installs
 * it on the Desktop. The constructor starts the download, and everything after that is driven by
 * the downloader's events: a start event checks disk space and may cancel, progress events move
 * the bar, and the completion event waits for any running DART process to close, extracts the
 * archive, records the new version, deletes the archive, copies shortcuts and opens the release
 * notes. Errors at any stage go through DownloaderShowError, which turns the window into a red
 * error state with an Exit button.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using System.IO;

using Ionic.Zip;

using Downloader;


using MahApps.Metro.Controls;

using AppUpdater.UI.Helpers;

namespace AppUpdater.UI.Views {
    /// <summary>
    /// Interaction logic for DownloadWindow.xaml
    /// </summary>
    public partial class DownloadWindow : MetroWindow {
        /// <summary>
        /// Static so the started-event handler can cancel the same download that StartDownloading
        /// began.
        /// </summary>
        static DownloadService downloader;

        public DownloadWindow() {
            InitializeComponent();
            // StartDownloading runs on the UI thread, and its task isn't awaited, so the
            // constructor returns after the first await while the download carries on.
            Application.Current.Dispatcher.Invoke(new Action(() => { StartDownloading(); }));
        }

        private async Task StartDownloading() {
            // Random value appended as a query string, giving each request a distinct URL.
            var rnd = new Random(Guid.NewGuid().GetHashCode());

            DownloadConfiguration downloadOpt = new DownloadConfiguration()
            {
                BufferBlockSize = 10240,
                ChunkCount = 1, // file parts to download
                MaximumBytesPerSecond = 0, // zero means no speed limit
                MaxTryAgainOnFailover = 1, // the maximum number of times to fail
                OnTheFlyDownload = false, // caching in-memory or not
                ParallelDownload = false // download parts of file as parallel or not
            };

            downloader = new DownloadService(downloadOpt);

            downloader.DownloadProgressChanged += OnDownloadProgressChanged;
            downloader.DownloadFileCompleted += OnDownloadFileCompleted;
            downloader.DownloadStarted += OnDownloadStarted;

            // Example: if urlDART ends in /pkg.zip, the archive is saved as pkg.zip in the user's
            // temp folder. OnDownloadFileCompleted rebuilds this same path, so the two must stay
            // in step.
            string fileDartZIPFilename = Path.GetFileName(DARTUpdate.urlDART);
            string fileDartZIPTemp = Path.Combine(Path.GetTempPath(), fileDartZIPFilename);
            Console.WriteLine(fileDartZIPTemp);

            // Delete files if they were in temp
            File.Delete(fileDartZIPTemp);

            // Exceptions thrown by the call itself show the error state; errors reported through
            // the completion event are handled in OnDownloadFileCompleted instead.
            try {
                await downloader.DownloadFileTaskAsync(DARTUpdate.urlDART + "?random=" + rnd.Next().ToString(), fileDartZIPTemp);
            } catch {
                DownloaderShowError("Download Error!", "DART update failed!");
            }
        }

        private void DownloaderShowError(string errorTitle, string errorText) {
            // Queues the UI changes on the window's dispatcher, so callers need not be on the UI
            // thread.
            this.Dispatcher.BeginInvoke(new Action(() => {
                this.UpdateStatusTitle.Text = errorTitle;
                this.UpdateStatusText.Text = errorText;
                // A full bar in red marks the failure, and the button text changes to Exit.
                this.downloadProgressBar.Value = 100;
                this.downloadProgressBar.Foreground = Brushes.Tomato;
                this.downloadCancelButton.Content = "Exit";
            }));
        }

        private void ZIP_Extract(string zipFilePath, string targetDir) {
            using (ZipFile zip = ZipFile.Read(zipFilePath)) {
                zip.ExtractProgress += Zip_ExtractProgress;
                // Existing files are overwritten without prompting, and each extracted entry
                // reports progress to Zip_ExtractProgress.
                zip.ExtractAll(targetDir, ExtractExistingFileAction.OverwriteSilently);
            }
        }

        private void Zip_ExtractProgress(object sender, ExtractProgressEventArgs e) {
            this.Dispatcher.BeginInvoke(new Action(() => {
                if (e.TotalBytesToTransfer > 0)
                    this.downloadProgressBar.Value = Convert.ToInt32(100 * e.BytesTransferred / e.TotalBytesToTransfer);
            }));
        }

        private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e) {
            try {
                this.Dispatcher.BeginInvoke(new Action(() => {
                    this.downloadProgressBar.Value = e.ProgressPercentage;
                }));
            } catch { }
        }

        private void OnDownloadStarted(object sender, DownloadStartedEventArgs e) {
            try {
                // Free space is measured on the drive holding the Windows system folder, e.g. a
                // root such as C:\, matched against DriveInfo.Name.
                var driveName = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
                long totalFreeSpace = GetTotalFreeSpace(driveName);
                long totalBytesToReceive = e.TotalBytesToReceive;

                // Check for 3 times bigger than ZIP (1x for zip, 2x for unpacked)
                if (totalFreeSpace < totalBytesToReceive * 3) {
                    DownloaderShowError("Not enough disk space!", "Disk space required: ~" + ( totalBytesToReceive*3/1024/1024).ToString() + "MB");
                    // Cancelling raises the completion event with Cancelled set, which only logs,
                    // so the disk-space message stays on screen.
                    downloader.CancelAsync();
                }
            } catch { }
        }

        private void OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e) {
            if (e.Cancelled == true) {
                Console.WriteLine("Download canceled!");
            } else if (e.Error != null) { // We have error(s) :(
                Console.Error.WriteLine(e.Error);
                DownloaderShowError("Download Error!", "DART update failed!");
            } else { // OK
                Console.WriteLine("Download completed successfully.");

                // Same temp path as StartDownloading computes.
                string fileDartZIPFilename = Path.GetFileName(DARTUpdate.urlDART);
                string fileDartZIPTemp = Path.Combine(Path.GetTempPath(), fileDartZIPFilename);

                // The result was placed to the Desktop root, delete folder with "DART "
                string dirDesktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                // Get array of upgradeable DART Blocks
                bool dirDesktopStudioExists = Directory.EnumerateDirectories(dirDesktopFolder + @"\", "DART *").SelectMany(parent => Directory.EnumerateDirectories(parent, "DART Studio")).ToArray().Length > 0;

                try {
                    if (File.Exists(fileDartZIPTemp)) {
                        // Close DART if it is run - to upgrade
                        if (ProcessHelper.ProcessExists("DART ")) {
                            this.Dispatcher.BeginInvoke(new Action(() => {
                                this.UpdateStatusTitle.Text = "DART is running!";
                                this.UpdateStatusText.Text = "Please close it!";

                                // Wait for close forsce active curreny window
                                this.Activate();
                                this.WindowState = WindowState.Normal;
                                this.Focus();
                            }));

                            // Polls every 300 ms until no matching process remains, with no time
                            // limit.
                            do {
                                Thread.Sleep(300);
                            } while (ProcessHelper.ProcessExists("DART "));
                        }

                        // Install the new version of DART
                        this.Dispatcher.BeginInvoke(new Action(() => {
                            this.UpdateStatusTitle.Text = "DART is getting better!";
                            this.UpdateStatusText.Text = "New DART update is installing.";
                        }));

                        // Short pause before extraction, leaving time for the queued status text
                        // to be shown.
                        Thread.Sleep(300);

                        ZIP_Extract(fileDartZIPTemp, dirDesktopFolder);
                         
                        // When no Studio folder existed before, the one just extracted under "DART
                        // 4" is removed, so only installs that already had Studio keep it.
                        if (!dirDesktopStudioExists)
                            Directory.Delete(dirDesktopFolder + @"\DART 4\DART Studio\", true);

                    } else {
                        DownloaderShowError("Download Error!", "DART update failed!");
                        return;
                    }

                } catch {
                    DownloaderShowError("Install Error!", "DART installation failed!");
                    // On an install failure the archive is removed and the saved version is left
                    // unchanged, so the next check still offers this update.
                    File.Delete(fileDartZIPTemp);
                    return;
                }

                // Mark update as installed
                //Make sure the update is pushed to computer
                Properties.Settings.Default.LastVersion = DARTUpdate.newVersion;
                // Reached only after a successful extraction, so LastVersion records only versions
                // that were installed.
                Properties.Settings.Default.Save();

                // Delete archive
                File.Delete(fileDartZIPTemp);

                // Copy shortcuts to the desktop
                try {
                    // Shortcut files are read from the current working directory and overwrite
                    // desktop copies; one failed copy skips the rest silently.
                    File.Copy("DART Creator 4.lnk", dirDesktopFolder + @"\DART Creator 4.lnk", true);
                    File.Copy("DART Experience 4.lnk", dirDesktopFolder + @"\DART Experience 4.lnk", true);
                    File.Copy("DART Range 4.lnk", dirDesktopFolder + @"\DART Range 4.lnk", true);
                    if (dirDesktopStudioExists)
                        File.Copy("DART Studio 4.lnk", dirDesktopFolder + @"\DART Studio 4.lnk", true);
                } catch { }

                // Opens the release notes for DARTUpdate.newVersion, then closes this window.
                this.Dispatcher.BeginInvoke(new Action(() => {
                    Window ReleaseNotes = new ReleaseNotesWindow();
                    ReleaseNotes.Show();
                    this.Close();
                }));
            }
        }

        /// <summary>
        /// Returns free bytes on the ready drive whose root name equals driveName, or -1 when none
        /// matches.
        /// </summary>
        private long GetTotalFreeSpace(string driveName) {
            foreach (DriveInfo drive in DriveInfo.GetDrives()) {
                if (drive.IsReady && drive.Name == driveName) {
                    return drive.TotalFreeSpace;
                }
            }
            return -1;
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            // Ends the whole application, including any download still running.
            Application.Current.Shutdown();
        }
    }
}
