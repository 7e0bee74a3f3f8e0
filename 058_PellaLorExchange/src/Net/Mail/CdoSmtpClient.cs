using System;
using System.Text;

using PellaLor.Common;
using PellaLor.Common.Net.Mail;
using PellaLor.Exchange.Security;
using PellaLor.Exchange.Platform.Exchange.Server.Operations.ExOleDB;

using CDO;
using ADODB;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Diagnostics;

namespace PellaLor.Exchange.Net.Mail
{
    /// <summary>
    /// Mail transport through CDO.
    /// </summary>
    internal sealed class CdoSmtpClient
    {
        private const int DEFAULT_SMTP_PORT = 25;
        private const string DEFAULT_SMTP_HOST = "localhost";

        private int _smtpPort = DEFAULT_SMTP_PORT;
        private string _smtpHost = DEFAULT_SMTP_HOST;
        /// <summary>
        /// With the default pickup method, Host and Port are written to the configuration but no
        /// SMTP connection is used.
        /// </summary>
        private SendMethodEnum _sendMethod = SendMethodEnum.SendUsingPickup;

        internal CdoSmtpClient() { }
        
        internal SendMethodEnum SendUsing
        {
            get { return _sendMethod; }
            set { _sendMethod = value; }
        }

        internal string Host
        {
            get { return _smtpHost; }
            set { _smtpHost = value; }
        }

        /// <summary>
        /// Gets or sets smtp port.
        /// </summary>
        internal int Port
        {
            get
            {
                return _smtpPort;
            }
            set
            {
                _smtpPort = value;
            }
        }

        /// <summary>
        /// Sends a mail message using CDO.
        /// </summary>
        /// <param name="mail">The mail to send.</param>
        /// <param name="fromAddress">From email address.</param>
        /// <param name="recipientAddresses">Recipient email addresses.</param>
        /// <returns>true if succesfull, else false.</returns>
        internal bool Send(IPluginMail mail, string fromAddress, string[] recipientAddresses)
        {
            return Send(mail, fromAddress, recipientAddresses, null);
        }

        /// <summary>
        /// Sends a mail message using CDO.
        /// </summary>
        /// <param name="mail">The mail to send.</param>
        /// <param name="fromAddress">From email address.</param>
        /// <param name="recipientAddresses">Recipient email addresses.</param>
        /// <param name="sendUsingAccount">The account to use, 
        /// or null if account should not be used.</param>
        /// <returns>true if succesfull, else false.</returns>
        internal bool Send(IPluginMail mail, string fromAddress, string[] recipientAddresses, SystemUserAccount sendUsingAccount)
        {
            // Any exception from SendRaw, including a null argument, becomes false here. Callers
            // that need the error should call SendRaw.
            try
            {
                return this.SendRaw(mail, fromAddress, recipientAddresses, sendUsingAccount);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends a raw mail message using CDO.
        /// </summary>
        /// <param name="mail">The mail to send.</param>
        /// <param name="fromAddress">From email address.</param>
        /// <param name="recipientAddresses">Recipient email addresses.</param>
        /// <returns>true if succesfull.</returns>
        internal bool SendRaw(IPluginMail mail, string fromAddress, string[] recipientAddresses)
        {
            return this.SendRaw(mail, fromAddress, recipientAddresses, null);
        }

        /// <summary>
        /// Sends a mail message using CDO.
        /// </summary>
        /// <param name="mail">The mail to send.</param>
        /// <param name="fromAddress">From email address.</param>
        /// <param name="recipientAddresses">Recipient email addresses.</param>
        /// <param name="sendUsingAccount">The account to use, 
        /// or null if account should not be used.</param>
        /// <returns>true if succesfull.</returns>
        internal bool SendRaw(IPluginMail mail, string fromAddress, string[] recipientAddresses, SystemUserAccount sendUsingAccount)
        {
            IMessage message = null;
            Fields config = null;
            try
            {
                message = new MessageClass();

                Stream mailStream = null;
                try
                {
                    mailStream = message.GetStream();
                    // Writing starts at position 0, so the message body consists of exactly the
                    // mail bytes.
                    mailStream.Position = 0;
                    ADOHelper.SaveByteArrayToADODBStream(mailStream, mail.GetMailBytes());
                }
                finally
                {
                    // Closed even when saving the bytes throws, before the exception leaves this
                    // method.
                    ADOHelper.CloseStream(ref mailStream, false);
                }

                StringBuilder sbRecipients = new StringBuilder(128);

                // A null recipient array throws here. An empty array leaves To empty.
                foreach (string recipientAddress in recipientAddresses)
                {
                    if (sbRecipients.Length > 0)
                    {
                        sbRecipients.Append(", ");
                    }
                    // Addresses are joined with ", "; for example two recipients give "a, b" after
                    // conversion.
                    sbRecipients.Append(MailStrategy.ConvertToSMTPAddress(recipientAddress));

                }

                message.From = MailStrategy.ConvertToSMTPAddress(fromAddress);
                message.To = sbRecipients.ToString();

                config = message.Configuration.Fields;

                // The unconverted fromAddress is used for the configuration, while From gets the
                // converted address.
                config["http://schemas.microsoft.com/cdo/configuration/sendemailaddress"].Value = fromAddress;
                config["http://schemas.microsoft.com/cdo/configuration/smtpserverport"].Value = _smtpPort;
                config["http://schemas.microsoft.com/cdo/configuration/smtpserver"].Value = _smtpHost;
                config["http://schemas.microsoft.com/cdo/configuration/smtpusessl"].Value = false;

                // Port delivery with authentication is used only when an account is given and the
                // method is not pickup. SendUsingPort without an account still uses pickup.
                if (sendUsingAccount == null || _sendMethod == SendMethodEnum.SendUsingPickup)
                {
                    config["http://schemas.microsoft.com/cdo/configuration/sendusing"].Value = (int)CdoSendUsing.cdoSendUsingPickup;
                }
                else
                {
                    config["http://schemas.microsoft.com/cdo/configuration/sendusing"].Value = (int)CdoSendUsing.cdoSendUsingPort;

                    // Always true here, since a null account already took the pickup branch.
                    if (sendUsingAccount != null)
                    {
                        config["http://schemas.microsoft.com/cdo/configuration/smtpauthenticate"].Value = 1;
                        config["http://schemas.microsoft.com/cdo/configuration/sendusername"].Value = sendUsingAccount.Username;
                        // The CDO field takes a plain string, so the secure password is converted
                        // to an unprotected string for this call.
                        config["http://schemas.microsoft.com/cdo/configuration/sendpassword"].Value = Conversion.ConvertToUnsecureString(sendUsingAccount.Password);
                    }
                }

                // Update must run before Send, or the settings above are not applied to the
                // message.
                config.Update();
                message.Send();
            }
            finally
            {
                // Released in finally so the COM objects are freed on failure too. The fields are
                // released before the message they came from.
                if (config != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(config);
                    config = null;
                    
                }
                if (message != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(message);
                    message = null;
                }                
            }
            // Reached only when Send returned without throwing. Failures always surface as
            // exceptions, never as false.
            return true;
        }

        /// <summary>
        /// The values match CDO's cdoSendUsingPickup (1) and cdoSendUsingPort (2), but SendRaw maps
        /// them explicitly instead of casting.
        /// </summary>
        internal enum SendMethodEnum
        {
            SendUsingPickup = 1,
            SendUsingPort = 2
        }
    }
}
