using System.IO;
using PellaLor.Common;
using PellaLor.Common.IO;
using PellaLor.Enterprise;
using PellaLor.Enterprise.Processing;
using PellaLor.Exchange.Plugin.v1.Server;

namespace PellaLor.Exchange.Processing
{
    /// <summary>
    /// A ExchangeMailProcessorRetryQueue object.
    /// 
    /// @version v1.0
    /// @since 01/12/2010
    /// @since 01/12/2010 - Created
    /// </summary>
    public sealed class ExchangeMailProcessorRetryQueue : MailProcessorRetryQueue
    {
        /// <summary>
        /// Cached once built; the getter fills it on first use.
        /// </summary>
        private string _retryQueuePath;
        public ExchangeMailProcessorRetryQueue()
        {
        }

        /// <summary>
        /// Built lazily as WorkPath\Queue\Retry. The directory is created on first read, so callers
        /// can write into the path straight away.
        /// </summary>
        protected override string RetryQueuePath
        {
            get
            {
                // An empty or null cache triggers a rebuild. The directory check runs only on that
                // first pass, not on every read.
                if (string.IsNullOrEmpty(_retryQueuePath))
                {
                    _retryQueuePath = Path.Combine(Configuration.WorkPath, "Queue\\Retry");
                    DirectoryHelper.DirectoryEnsureExists(_retryQueuePath);
                }

                return _retryQueuePath;
            }
        }

        /// <summary>
        /// No per-item work is done here for this queue.
        /// </summary>
        protected override void ProcessQueueObject(ref RetryQueueItem item)
        {
        }
    }
}
