using System;

namespace Util.Download
{
    /// <summary>
    /// Raised once when a book's objects have all been transferred, or when one failed.
    /// </summary>
    public class DownloadUploadCompletedEventArgs : EventArgs
    {
        public DownloadUploadCompletedEventArgs(DownloadUploadCompleteState state)
        {
            State = state;
        }

        public DownloadUploadCompleteState State { get; private set; }
    }

    /// <summary>
    /// Progress of a book transfer.
    /// </summary>
    public class DownloadUploadProgressChangedEventArgs : EventArgs
    {
    }
}
