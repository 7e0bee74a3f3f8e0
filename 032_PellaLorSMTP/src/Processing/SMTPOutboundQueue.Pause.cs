namespace PellaLor.SMTP.Processing
{
    /// <summary>
    /// The other half of the outbound queue: pausing and resuming it from the administration (ISMTPMailQueue).
    /// </summary>
    public sealed partial class SMTPOutboundQueue
    {
        /// <summary>
        /// Stops the worker threads; the queued mails stay in the queue folder and are taken up again on resume.
        /// </summary>
        public void PauseQueue()
        {
            StopQueue();
        }

        /// <summary>
        /// Starts the worker threads again over the mails of the queue folder.
        /// </summary>
        public void ResumeQueue()
        {
            InitializeQueue();
        }
    }
}
