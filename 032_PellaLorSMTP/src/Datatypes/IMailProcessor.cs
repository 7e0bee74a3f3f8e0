/*
 * Declares the mail processor: it answers whether a sender is accepted and gives a three-valued
 * answer for a sender and recipient pair. It turns an inbound transaction into a result and takes
 * a write-only switch that allows or stops processing.
 */
using System;

using PellaLor.Common;
using PellaLor.Common.Datatypes;

using PellaLor.MailGateway.Processing;
using PellaLor.SMTP.Net.Mail;

namespace PellaLor.SMTP.Datatypes
{
    public interface IMailProcessor : IExDisposable
    {
        #region Public Methods

        //---METHODS---
        TriState AcceptRecipient(String mailFrom, String rcptTo);
        Boolean AcceptSender(String emailAddress);
        MailProcessorResult ProcessMail(IInboundTransactionData transaction, Boolean catchAllResendToOriginalRecipient);
        #endregion Public Methods

        #region Public Properties
        //---PROPERTIES---
        Boolean ProcessingAllowed { set; }
        #endregion Public Properties
    }
}
