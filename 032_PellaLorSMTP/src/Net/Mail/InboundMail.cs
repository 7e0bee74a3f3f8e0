/*
 * Wraps a received message as a CoreMail that is also exposed through the plugin and inbound mail
 * interfaces. Create is the only way to build one: it records the direction, hands the raw message
 * buffer to SetEml and runs Initialize. If Initialize fails, Create disposes the half-built object
 * and returns null, so callers must check the result. Senders added through IInboundMail go to the
 * inherited sender list, and SMTPMailFrom reads back the entry at its highest index.
 */
using PellaLor.Common;
using static PellaLor.Common.Configuration;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Threading;
using PellaLor.Common.Datatypes;
using static PellaLor.Common.Functions;
using PellaLor.Common.Net;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Web;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Core.Mail;

namespace PellaLor.SMTP.Net.Mail
{
    public sealed class InboundMail : CoreMail
        , Common.Plugin.v1.IPluginMail
        , IInboundMail
    {
        private InboundMail(MailDirectionEnum mailDirection)
            : base()
        {
            _mailDirection = mailDirection;
        }

        public static IInboundMail Create(Common.Datatypes.IASCIIStringBuffer eml, MailDirectionEnum mailDirection)
        {
            InboundMail mail = new InboundMail(mailDirection);

            // A failed initialization must not leak the object, so it is disposed before null is
            // returned.
            if (!mail.CreateInternal(eml))
            {
                mail.Dispose();
                mail = null;
            }
            return mail;
        }

        private bool CreateInternal(Common.Datatypes.IASCIIStringBuffer eml)
        {
            SetEml(eml);

            return Initialize();
        }

        /* MEMBERS*/

        public string SMTPMailFrom
        {
            get
            {
                // Returns null when no sender has been recorded; e.g. after two plain AddSender
                // calls, the second address is returned.
                if (_senderEmailAddressCollection.Count == 0)
                    return null;
                else
                    return _senderEmailAddressCollection[_senderEmailAddressCollection.Count - 1];
            }
        }

        void IInboundMail.AddSender(string email)
        {
            AddSender(email);
        }

        void IInboundMail.AddSender(int pos, string email)
        {
            AddSender(pos, email);
        }
    }
}
