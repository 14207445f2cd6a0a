// Stand-in for the Downloader package's DownloadService (the package is not served here): downloads
// a URL to a file in one stream, with the configured timeout and number of retries.
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Downloader
{
    /// <summary>
    /// This stub always downloads in one stream and ignores ChunkCount, ParallelDownload,
    /// ParallelCount, RangeDownload, MinimumSizeOfChunking and
    /// ReserveStorageSpaceBeforeStartingDownload, whereas the Downloader package can split a
    /// download into chunks fetched in parallel.
    /// </summary>
    public class DownloadConfiguration
    {
        public int BufferBlockSize { get; set; } = 8192;
        public int ChunkCount { get; set; } = 1;
        /// <summary>How many times a failed download is tried again.</summary>
        public int MaxTryAgainOnFailover { get; set; }
        public bool ParallelDownload { get; set; }
        public int ParallelCount { get; set; } = 1;
        /// <summary>Milliseconds to wait for the response and for each read.</summary>
        public int Timeout { get; set; } = 100000;
        public bool RangeDownload { get; set; }
        public long MinimumSizeOfChunking { get; set; }
        public bool ReserveStorageSpaceBeforeStartingDownload { get; set; }
    }

    public class DownloadService
    {
        private readonly DownloadConfiguration _configuration;
        private CancellationTokenSource _cancellation = new CancellationTokenSource();

        public DownloadService() : this(new DownloadConfiguration())
        {
        }

        public DownloadService(DownloadConfiguration configuration)
        {
            _configuration = configuration;
        }

        public event EventHandler<AsyncCompletedEventArgs> DownloadFileCompleted;

        public async Task DownloadFileTaskAsync(string address, string fileName)
        {
            _cancellation = new CancellationTokenSource();
            Exception error = null;
            for (var attempt = 0; attempt <= _configuration.MaxTryAgainOnFailover && !_cancellation.IsCancellationRequested; attempt++)
            {
                try
                {
                    await Task.Run(() => Download(address, fileName, _cancellation.Token));
                    error = null;
                    break;
                }
                catch (Exception e)
                {
                    error = e;
                }
            }

            var cancelled = _cancellation.IsCancellationRequested;
            DownloadFileCompleted?.Invoke(this, new AsyncCompletedEventArgs(cancelled ? null : error, cancelled, null));
        }

        public void CancelAsync()
        {
            _cancellation.Cancel();
        }

        private void Download(string address, string fileName, CancellationToken cancellation)
        {
            var request = (HttpWebRequest)WebRequest.Create(address);
            request.Timeout = _configuration.Timeout;
            request.ReadWriteTimeout = _configuration.Timeout;
            using (cancellation.Register(request.Abort))
            using (var response = request.GetResponse())
            using (var source = response.GetResponseStream())
            using (var target = File.Create(fileName))
            {
                var buffer = new byte[Math.Max(_configuration.BufferBlockSize, 1024)];
                int read;
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    cancellation.ThrowIfCancellationRequested();
                    target.Write(buffer, 0, read);
                }
            }
        }
    }
}
