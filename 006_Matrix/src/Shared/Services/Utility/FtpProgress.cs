using System;

namespace Matrix.Shared.Services.Utility
{
    /// <summary>
    /// Immutable snapshot of a transfer's progress; every value is fixed at construction and has no
    /// setter.
    /// </summary>
    public class FtpProgress
    {
        /// <summary>
        /// Gets the transfer progress.
        /// </summary>
        public float Progress { get; }

        /// <summary>
        /// Gets the length of the data transferred in bytes.
        /// </summary>
        public long TransferredBytes { get; }

        /// <summary>
        /// Gets the length of time it has taken for data to be transferred.
        /// </summary>
        public TimeSpan TransferTime { get; }

        /// <summary>
        /// Gets the speed of the copy.
        /// </summary>
        public double TransferSpeed { get; }

        /// <summary>
        /// Gets the estimated time taken to transfer the rest of the stream.
        /// </summary>
        public TimeSpan ETA { get; }

        /// <summary>
        /// Values are stored exactly as given, with no range or consistency checks between them.
        /// </summary>
        public FtpProgress(float progress, long transferredBytes, TimeSpan transferTime, double transferSpeed, TimeSpan eta)
        {
            Progress = progress;
            TransferredBytes = transferredBytes;
            TransferTime = transferTime;
            TransferSpeed = transferSpeed;
            ETA = eta;
        }
    }
}
