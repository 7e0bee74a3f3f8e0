/*
 * Sends mail through CDO by copying this sender's host, port, send method and credentials into the
 * configuration fields of the message's CDO object, then calling its Send. Callers set the
 * properties first, then call Send or SendRaw once per message. SendRaw lets failures propagate,
 * while Send turns any exception into a false result. The IMail passed in must be a Mail instance,
 * because its CDO object is read from there.
 */
using System;
using System.Web;
using System.Web.Caching;
using System.Security;
using System.Net.Mail;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using CDO;
using ADODB;

namespace PellaLor.Enterprise.Web.Mail
{
    public class Smtp : IDisposable
    {
        /// <summary>
        /// These values are not the codes CDO expects: SendRaw maps SendUsingPickup (0) to CDO's 1
        /// and SendUsingPort (1) to CDO's 2.
        /// </summary>
        public enum SendMethod
        {
            SendUsingPickup = 0,
            SendUsingPort = 1,
            /// <summary>The names the system diagnostics (MailForm) give the methods.</summary>
            Smtp = SendUsingPort,
            PickUp = SendUsingPickup,
        }

        private string _username;
        private string _password;
        private bool _useAuthentication;
        /// <summary>
        /// Left unset, this is SendUsingPickup, the enum's zero value, so a new sender uses pickup
        /// until SendUsing is assigned.
        /// </summary>
        private Smtp.SendMethod _sendMethod;
        /// <summary>
        /// Port and host are written into the configuration on every branch, pickup included, so
        /// these defaults always end up in the fields.
        /// </summary>
        private int _smtpPort = 25;
        private string _smtpHost = "localhost";

        public Smtp() 
        {
 
        }

        public SendMethod SendUsing
        {
            get { return _sendMethod; }
            set { _sendMethod = value; }
        }

        public bool Authenticate
        {
            get { return _useAuthentication; }
            set { _useAuthentication=value; }
        }

        public string Host
        {
            get { return _smtpHost; }
            set { _smtpHost=value; }
        }

        public int Port
        {
            get { return _smtpPort; }
            set { _smtpPort=value; }
        }

        public string Username
        {
            get { return _username; }
            set { _username=value; }
        }

        public string Password
        {
            get { return _password; }
            set { _password=value; }
        }
        /// <summary>
        /// Catches everything SendRaw throws, including a failed cast or a COM error, so callers
        /// only see true or false; the first assignment is always overwritten.
        /// </summary>
        public bool Send(IMail mail)
        {
            bool flag = true;
            try
            {
                flag = this.SendRaw(mail);
            }
            catch (Exception)
            {
                flag = false;
            }
            return flag;
        }

        /// <summary>The sender holds nothing to free; each message's CDO object goes with the mail.</summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Throws InvalidCastException when the mail is not a Mail. Any failure is rethrown after
        /// the fields are released, so a return value of true means Send completed without an
        /// exception.
        /// </summary>
        public bool SendRaw(IMail mail)
        {
            bool isSend = true;
            ADODB.Fields fields = null;
            try
            {
                CDO.IMessage message1 = ((Mail)mail).MailObject;
                fields = message1.Configuration.Fields;
                // Only the authenticated, non-pickup combination takes this branch. Every other
                // combination goes to the branch below, which writes 1, CDO's pickup code, for
                // pickup and 2 otherwise.
                if (this._useAuthentication && this._sendMethod != SendMethod.SendUsingPickup)
                {
                    fields["http://schemas.microsoft.com/cdo/configuration/sendemailaddress"].Value = mail.FromEmail;
                    fields["http://schemas.microsoft.com/cdo/configuration/sendusing"].Value = 2;
                    fields["http://schemas.microsoft.com/cdo/configuration/smtpserverport"].Value = this._smtpPort;
                    fields["http://schemas.microsoft.com/cdo/configuration/smtpserver"].Value = this._smtpHost;
                    fields["http://schemas.microsoft.com/cdo/configuration/smtpusessl"].Value = false;
                    // Both values must be non-null for credentials to be sent; if either is null,
                    // authentication is set to 0, CDO's anonymous mode. Setting 1 selects CDO's
                    // basic authentication.
                    if (this._username != null && this._password != null)
                    {
                        fields["http://schemas.microsoft.com/cdo/configuration/smtpauthenticate"].Value = 1;
                        fields["http://schemas.microsoft.com/cdo/configuration/sendusername"].Value = this._username;
                        fields["http://schemas.microsoft.com/cdo/configuration/sendpassword"].Value = this._password;
                    }
                    else
                    {
                        fields["http://schemas.microsoft.com/cdo/configuration/smtpauthenticate"].Value = 0;
                    }
                }
                else
                {
                    fields["http://schemas.microsoft.com/cdo/configuration/sendemailaddress"].Value = mail.FromEmail;
                    fields["http://schemas.microsoft.com/cdo/configuration/sendusing"].Value = (this._sendMethod != SendMethod.SendUsingPickup) ? 2 : 1;
                    fields["http://schemas.microsoft.com/cdo/configuration/smtpserverport"].Value = this._smtpPort;
                    fields["http://schemas.microsoft.com/cdo/configuration/smtpserver"].Value = this._smtpHost;
                    fields["http://schemas.microsoft.com/cdo/configuration/smtpusessl"].Value = false;
                }
                // The field changes take effect only once they are committed here, so this must
                // run before Send.
                fields.Update();
                message1.Send();
            }
            catch (Exception e)
            {
                isSend = false;
                throw e;
            }
            finally
            {
                // Releases only the COM wrapper for the fields collection; the message object is
                // left to the mail that owns it.
                if (fields!=null)
                {
                    Marshal.ReleaseComObject(fields); 
                    fields = null;
                }
            }
            return isSend;
        }
    }
}
