// Stand-in for the OBS SDK's OBS.Model.TransferStatus (not served by NuGet): the progress of one
// object transfer.
using System;

namespace OBS.Model
{
    public class TransferStatus : EventArgs
    {
        public long TransferredBytes { get; internal set; }
        public long TotalBytes { get; internal set; }
        public long NewlyTransferredBytes { get; internal set; }

        public int TransferPercentage
        {
            get { return TotalBytes <= 0 ? 100 : (int)(TransferredBytes * 100 / TotalBytes); }
        }
    }
}
