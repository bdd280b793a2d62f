// Stand-in for FileDownloader of the Campari.Software.Networking library, which no registry here
// serves: downloads a file into a folder under the name that its URI ends in.
using System;
using System.IO;
using System.Net;

namespace Campari.Software.Networking
{
    public class FileDownloadCompletedEventArgs : EventArgs
    {
        public FileDownloadCompletedEventArgs(bool canceled, Exception error, string result)
        {
            Canceled = canceled;
            Error = error;
            Result = result;
        }

        public bool Canceled { get; private set; }

        public Exception Error { get; private set; }

        /// <summary>The path of the saved file.</summary>
        public string Result { get; private set; }
    }

    public class FileDownloader : IDisposable
    {
        private WebClient client = new WebClient();

        public bool Overwrite { get; set; }

        public event EventHandler<FileDownloadCompletedEventArgs> DownloadCompleted;

        public void DownloadAsync(Uri uri, string folder)
        {
            string path = Path.Combine(folder, Path.GetFileName(uri.LocalPath));
            if (File.Exists(path) && !Overwrite)
            {
                OnDownloadCompleted(false, new IOException(path + " exists."), path);
                return;
            }
            client.DownloadFileCompleted += (sender, e) => OnDownloadCompleted(e.Cancelled, e.Error, path);
            client.DownloadFileAsync(uri, path);
        }

        private void OnDownloadCompleted(bool canceled, Exception error, string path)
        {
            if (DownloadCompleted != null)
                DownloadCompleted(this, new FileDownloadCompletedEventArgs(canceled, error, path));
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
