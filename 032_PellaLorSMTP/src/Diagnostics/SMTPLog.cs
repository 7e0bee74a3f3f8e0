using PellaLor.Common.Diagnostics;

namespace PellaLor.SMTP.Diagnostics
{
    /// <summary>
    /// The other half of the SMTP protocol logs' base: its construction, a queue of its own for each direction.
    /// </summary>
    public abstract partial class SMTPLog
    {
        /// <summary>
        /// Creates the log of the inbound or the outbound SMTP protocol; its file logger writes into the folder of
        /// that type (InitializeDataLogger).
        /// </summary>
        protected SMTPLog(SMTPLogTypeEnum type)
            : base(type == SMTPLogTypeEnum.Inbound ? "SMTPInboundLog" : "SMTPOutboundLog")
        {
        }
    }
}
