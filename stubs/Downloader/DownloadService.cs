// Replacement for the Downloader package (not served by NuGet here), written from DownloadWindow's calls:
// it streams one HTTP response into a file with .NET's own HttpClient and raises its events on the
// download's own thread. Of DownloadConfiguration only BufferBlockSize acts (it sizes the read buffer).
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Downloader {
    public class DownloadConfiguration {
        public int BufferBlockSize { get; set; } = 8000;
        public int ChunkCount { get; set; }
        public long MaximumBytesPerSecond { get; set; }
        public int MaxTryAgainOnFailover { get; set; }
        public bool OnTheFlyDownload { get; set; }
        public bool ParallelDownload { get; set; }
    }

    public class DownloadStartedEventArgs : EventArgs {
        public long TotalBytesToReceive { get; set; }
    }

    public class DownloadProgressChangedEventArgs : EventArgs {
        public double ProgressPercentage { get; set; }
    }

    public class DownloadService {
        private readonly DownloadConfiguration config;
        /// <summary>
        /// The token source is made once per service, so after CancelAsync every later download on
        /// the same instance stops at once and reports cancelled; the Downloader package instead
        /// starts each download with a fresh token, so one service can be used again after a
        /// cancel.
        /// </summary>
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();

        public event EventHandler<DownloadStartedEventArgs> DownloadStarted;
        public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;
        public event EventHandler<AsyncCompletedEventArgs> DownloadFileCompleted;

        public DownloadService(DownloadConfiguration config) {
            this.config = config;
        }

        public void CancelAsync() {
            this.cancel.Cancel();
        }

        public Task DownloadFileTaskAsync(string url, string fileName) {
            return Task.Run(() => this.Download(url, fileName));
        }

        private async Task Download(string url, string fileName) {
            Exception error = null;
            try {
                using (HttpClient client = new HttpClient())
                using (HttpResponseMessage response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, this.cancel.Token)) {
                    response.EnsureSuccessStatusCode();
                    long total = response.Content.Headers.ContentLength ?? -1;
                    this.DownloadStarted?.Invoke(this, new DownloadStartedEventArgs { TotalBytesToReceive = total });

                    using (Stream input = await response.Content.ReadAsStreamAsync())
                    using (FileStream output = File.Create(fileName)) {
                        byte[] buffer = new byte[this.config.BufferBlockSize];
                        long received = 0;
                        int read;
                        while (!this.cancel.IsCancellationRequested && (read = await input.ReadAsync(buffer, 0, buffer.Length, this.cancel.Token)) > 0) {
                            output.Write(buffer, 0, read);
                            received += read;
                            if (total > 0)
                                this.DownloadProgressChanged?.Invoke(this, new DownloadProgressChangedEventArgs { ProgressPercentage = 100.0 * received / total });
                        }
                    }
                }
            } catch (Exception e) {
                error = e;
            }

            bool cancelled = this.cancel.IsCancellationRequested;
            this.DownloadFileCompleted?.Invoke(this, new AsyncCompletedEventArgs(cancelled ? null : error, cancelled, null));
        }
    }
}
