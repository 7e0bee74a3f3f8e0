#region Imports

using System;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Common.Net.Mail.Mime;
#endregion

namespace PellaLor.Common.Plugin.v1.Client.Filter
{
    /// <summary>
    /// Reference counted. IMailFilterTransaction and IMailTransaction both expose it as
    /// FilterResult, so one result can have several holders at once.
    /// </summary>
    public interface IMailFilterResult : IReferenceCounter
    {
        /// <summary>
        /// Must be != <code>MailFilterSettings.UNDEFINEDSCORE</code> or <code>Magic.MAX_POSSIBLE_SPAM_SCORE</code>
        /// </summary>
        UInt32 Score { get; set; }

        /// <summary>
        /// Must be != <code>MAILFILTERRESPONSE_UNDEFINED</code> after a successfull mail processing and can have one value of the following list:
        /// <pre>
        /// MailFilterResponseEnum.Pass
        /// MailFilterResponseEnum.PassMail
        /// MailFilterResponseEnum.PassRelay (not supported anymore)
        /// MailFilterResponseEnum.Reject
        /// MailFilterResponseEnum.Deny 
        /// MailFilterResponseEnum.Discard
        /// MailFilterResponseEnum.Defer
        /// MailFilterResponseEnum.DeferIfReject
        /// MailFilterResponseEnum.DeferIfPermit
        /// MailFilterResponseEnum.Accept
        /// MailFilterResponseEnum.Greylist
        /// MailFilterResponseEnum.GreylistTarpit
        /// MailFilterResponseEnum.AllowIfAbsent
        /// MailFilterResponseEnum.AllowIfPresent
        /// </pre>
        /// </summary>
        MailFilterResponseEnum Result { get; set; }

        /// <summary>
        /// Human-readable cause of Result. MailFilterEmailManipulationHandler also receives a
        /// filter result reason as a string.
        /// </summary>
        String Reason { get; set; }

        /// <summary>
        /// GUID of the filter that the Reason belongs to.
        /// </summary>
        Guid ReasonFilterGUID { get; set; }

        /// <summary>
        /// A list of mail header items which shall be inserted/change in to the message after the internal filters have been processed.
        /// </summary>
        ReferenceCountedObjectList<MailHeaderItem> MailHeaders { get; }

        /// <summary>
        /// This member is only to be used when Result is set to MailFilterResponseEnum.Greylist or MAILFILTERRESPONSE_GREYLIST_TARPIT, and expresses the time when the message shall be retried.
        /// When Result is set to MAILFILTERRESPONSE_GREYLIST_TARPIT this member is not used.
        /// </summary>
        DateTime RetryTime { get; set; }

        /// <summary>
        /// A callback delegate which can be set by a filter to manipulate the processed email.
        /// </summary>
        MailFilterEmailManipulationHandler EmailManipulationHandler { get; set; }
    }
}
