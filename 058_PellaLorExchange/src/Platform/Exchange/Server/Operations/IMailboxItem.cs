/*
 * Defines the base disposable mailbox item, identified by a string ID, and a variant that can
 * return its content as an ExchMail.
 */
using System;
using System.Net.Mime;

using PellaLor.Common;
using PellaLor.Common.Net.Mail;


namespace PellaLor.Exchange.Platform.Exchange.Server.Operations
{
    internal interface IMailboxItem : IDisposable
    {
        String ID { get; }
    }

    internal interface IMailboxToolbarCommandItem : IMailboxItem
    {
        PellaLor.Exchange.Net.Mail.ExchMail GetMimeContent();
    }
}
