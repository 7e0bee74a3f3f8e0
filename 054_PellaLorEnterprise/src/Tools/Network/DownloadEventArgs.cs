using System;

namespace PellaLor.Enterprise.Tools.Network
{
	/// <summary>
	/// This class holds the download information so it can be passed trough.
	/// </summary>
    public sealed class DownloadEventArgs : EventArgs
    {
        /// <summary>
        /// Only the constructors assign these fields; the properties expose them read-only.
        /// </summary>
        private Int32 p;
        private String s;

        /// <summary>
        /// When the download percentage changes.
        /// </summary>
        /// <param name="percentDone">The new value being displayed.</param>
        public DownloadEventArgs(Int32 percentDone)
        {
            // DownloadState stays null with this constructor.
            p = percentDone;
        }

        /// <summary>
        /// When the download status changes to display new information.
        /// </summary>
        /// <param name="state">The new message to display.</param>
        public DownloadEventArgs(String state)
        {
            // PercentDone stays 0 with this constructor, the same value a real 0% report carries.
            s = state;
        }

        /// <summary>
        /// When the download progress range changes.
        /// </summary>
        /// <param name="percentDone">The new percentage value being displayed.</param>
        /// <param name="state">The new message to display.</param>
        public DownloadEventArgs(Int32 percentDone, String state)
        {
            p = percentDone;
            s = state;
        }

        /// <summary>
        /// Returns the percent done for the download.
        /// </summary>
        public Int32 PercentDone
        {
            get
            {
                return p;
            }
        }

        /// <summary>
        /// Returns the current status for the download.
        /// </summary>
        public String DownloadState
        {
            get
            {
                return s;
            }
        }
    }
}
