using System;
using System.IO;
using PellaLor.Enterprise.Tools.IO;
using System.Net;
using System.Threading;
using PellaLor.Enterprise.Tools.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Net.Security;

namespace PellaLor.Enterprise.Tools.Network
{
	/// <summary>
	/// Downloads a file from a remote source.
	/// </summary>
    public sealed class FileDownloader : IDisposable
    {
		/// <summary>
		/// Bytes requested per Read call (16 KB).
		/// </summary>
		private const int downloadBlockSize = 16384;


        private WaitHandle cancelEvent;
        private string _errorMessage;

        #region Accessors
        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
        }
        #endregion

        public FileDownloader()
        {
        }

        /// <summary>
        /// Downloads the data using the DownloadData specified.
        /// </summary>
        protected bool Download(String file, DownloadData data, WaitHandle cancelEvent)
        {            
            bool result = false;
            // Cleared on each call so ErrorMessage only describes the latest download.
            _errorMessage = null;

            FileStream downloadFile=null;
            long totalSize = 0;
            try
            {
                this.cancelEvent = cancelEvent;
                //open output file for appending
                downloadFile = File.Open(file, FileMode.Append, FileAccess.Write);
                Byte[] bytRead = new Byte[downloadBlockSize];
                int Count = 0;
                // FileMode.Append keeps any partial local copy, so counting starts from StartPoint
                // and the new bytes extend that copy.
                totalSize = data.StartPoint;
                while (!HasUserCancelled() && (Count = data.DownloadStream.Read(bytRead, 0, downloadBlockSize)) > 0)
                {
                    totalSize += Count;                    
                    downloadFile.Write(bytRead, 0, Count);
                }

                // True only when the local copy reaches exactly FileSize bytes. Example:
                // StartPoint 4000 plus 6000 bytes read against a FileSize of 10000 gives true; a
                // FileSize of 12000 gives false and sets the message below.
                result = totalSize == data.FileSize;
                
                if (totalSize != data.FileSize)
                {
                    _errorMessage = string.Format("Download failed: Totalsize={0}, FileSize={1}, StartPoint={2}", totalSize, data.FileSize, data.StartPoint);
                }
            }
            catch (Exception ex)
            {
				// Any exception, including one caused by a null data, ends as false with its text
				// in ErrorMessage.
				_errorMessage = ex.Message;
                result = false;
            }   
            finally
            {
                // data is closed on every path, so it cannot be reused after this call.
                if (data != null)
                {
                    data.Close();
                }

                if (downloadFile != null)
                {
                    downloadFile.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Downloads a file from the specified url and saves it to the specified file location via the supplied proxy.
        /// </summary>
        public bool Download(String url, String file, String proxyServer, Int32 proxyPort, String username, String password, String domain, WaitHandle cancelEvent)
        {
            // An exception thrown by Create is not caught here and reaches the caller.
            DownloadData data = DownloadData.Create(url, file, proxyServer, proxyPort, username, password, domain);
            return Download(file, data,cancelEvent);
        }

        /// <summary>
        /// Downloads a file from the specified url and saves it to the specified file location.
        /// </summary>
        public bool Download(String url, String file, WebProxy proxy, WaitHandle cancelEvent)
        {
            DownloadData data = DownloadData.Create(url, file, proxy);
            return Download(file, data, cancelEvent);
        }

        /// <summary>
        /// Downloads a file from the specified url and saves it to the specified file location.
        /// </summary>
        public bool Download(String url, String file, WaitHandle cancelEvent)
        {
            DownloadData data = DownloadData.Create(url, file);
            return Download(file, data, cancelEvent);

        }

        private bool HasUserCancelled()
        {
            // A zero timeout only polls the handle and never blocks.
            return this.cancelEvent != null && this.cancelEvent.WaitOne(0,false);
        }

        public void Dispose()
        {
            // Drops the reference only; the wait handle itself is not closed here.
            this.cancelEvent = null;
        }
    }
}
