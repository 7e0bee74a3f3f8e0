#region Using Directives
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using PellaLor.Common.Datatypes;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Plugin.v1;

using m = PellaLor.Common.Net.Mail.MailStrategy;

using FP = System.Text.Encoding;
#endregion

namespace PellaLor.Common.Net.Mail
{
    /// <summary>
    /// Create mail instance.
    /// </summary>
    public sealed class MailFactory : ISingleton
    {
        #region Public
        #region Methods

        /// <summary>
        /// A fixed prefix plus a fresh GUID per call, so nested multiparts built from separate
        /// calls get distinct boundaries.
        /// </summary>
        public static string GenerateBoundary()
        {
            return "----_=_NextPart_" + Functions.GenerateGUID(false);
        }

        /// <summary>
        /// Create a mail from the given mail template.
        /// </summary>
        /// <param name="template">The template of the new mail.</param>
        /// <returns>The newly created mail.</returns>
        public IPluginMail CreateMail(string template)
        {
            return this.CreateMail<PluginMail>(template);
        }
        /// <summary>
        /// Create a mail from the given mail template.
        /// </summary>
        /// <typeparam name="TMAIL">Mail type to be created.</typeparam>
        /// <param name="template">The template of the new mail.</param>
        /// <returns>The newly created mail.</returns>
        public TMAIL CreateMail<TMAIL>(string template) where TMAIL : PluginMail
        {
            // The pooled copy lives only for this call and is disposed once the buffer-based
            // overload returns.
            using (ASCIIStringBuffer pooledTemplate = new ASCIIStringBuffer(template))
            {
                return this.CreateMail<TMAIL>(pooledTemplate);
            }
        }

        /// <summary>
        /// Create a mail from the given mail template.
        /// </summary>
        /// <remarks>
        /// This routine does not change the state of the templateToUse parameter.
        /// </remarks>
        /// <param name="template">The template of the new mail.</param>
        /// <returns>The newly created mail.</returns>
        public IPluginMail CreateMail(IASCIIStringBuffer template)
        {
            return this.CreateMail<PluginMail>(template);
        }
        /// <summary>
        /// Create a mail from the given mail template.
        /// </summary>
        /// <remarks>
        /// This routine does not change the state of the templateToUse parameter.
        /// </remarks>
        /// <typeparam name="TMAIL">Mail type to be created.</typeparam>
        /// <param name="template">The template of the new mail.</param>
        /// <returns>The newly created mail.</returns>
        public TMAIL CreateMail<TMAIL>(IASCIIStringBuffer template) where TMAIL : PluginMail
        {
            // An IMailInstantiator registered in the container for TMAIL takes precedence.
            // Otherwise the generic fallback creates the mail.
            IMailInstantiator<TMAIL> instantiator;
            if (false == ObjectContainer.TryResolveSingleton<IMailInstantiator<TMAIL>>(out instantiator))
            {
                instantiator = ArbitraryMailTypeInstantiator<TMAIL>.Current;
            }

            TMAIL result = instantiator.Create(template);
            // Any Message-ID or Date in the template is overwritten, so every created mail counts
            // as new. Date uses local time.
            result.MessageID = m.GenerateMessageID();
            result.Date = DateTime.Now;

            return result;
        }

        /// <summary>
        /// Create a mail from the given mail template.
        /// </summary>
        /// <param name="template">The template of the new mail.</param>
        /// <returns>The newly created mail.</returns>
        public IPluginMail CreateMail(byte[] template)
        {
            return this.CreateMail<PluginMail>(template);
        }
        /// <summary>
        /// Create a mail from the given mail template.
        /// </summary>
        /// <typeparam name="TMAIL">Mail type to be created.</typeparam>
        /// <param name="template">The template of the new mail.</param>
        /// <returns>The newly created mail.</returns>
        public TMAIL CreateMail<TMAIL>(byte[] template) where TMAIL : PluginMail
        {
            // These are the same steps as the buffer-based overload, and the two must be kept in
            // step.
            IMailInstantiator<TMAIL> instantiator;
            if (false == ObjectContainer.TryResolveSingleton<IMailInstantiator<TMAIL>>(out instantiator))
            {
                instantiator = ArbitraryMailTypeInstantiator<TMAIL>.Current;
            }

            TMAIL result = instantiator.Create(template);
            result.MessageID = m.GenerateMessageID();
            result.Date = DateTime.Now;

            return result;
        }

        /// <summary>
        /// Creates a multipart mail with alternative option with empty body content.
        /// </summary>
        /// <returns>The newly created mail.</returns>
        public IPluginMail CreateMultipartMail()
        {
            return CreateMultipartMail<PluginMail>();
        }
        /// <summary>
        /// Creates a multipart mail with alternative option with empty body content.
        /// </summary>
        /// <typeparam name="TMAIL">Mail type to be created.</typeparam>
        /// <returns>The newly created mail.</returns>
        public TMAIL CreateMultipartMail<TMAIL>() where TMAIL : PluginMail
        {
            // The three placeholders are replaced by plain text substitution, and each boundary
            // token gets its own GenerateBoundary call. Both alternative parts are left with empty
            // bodies for the caller to fill.
            return CreateMail<TMAIL>(Functions.Replace(
                "Content-Type: multipart/mixed;\r\n"
                + "\tboundary=\"BOUNDARY_MULTIPART_MIXED\"\r\n"
                + "MIME-Version: 1.0\r\n"
                + "X-Mailer: PRODUCT_NAME v5.0.7.6\r\n"
                + "\r\n"
                + "--BOUNDARY_MULTIPART_MIXED\r\n"
                + "Content-Type: multipart/alternative;\r\n"
                + "\tboundary=\"BOUNDARY_MULTIPART_ALTERNATIVE\"\r\n"
                + "\r\n"
                + "This is a multi-part message in MIME format\r\n"
                + "\r\n"
                + "--BOUNDARY_MULTIPART_ALTERNATIVE\r\n"
                + "Content-Type: text/plain; charset=\"iso-8859-1\"\r\n"
                + "Content-Transfer-Encoding: quoted-printable\r\n"
                + "\r\n"
                + "--BOUNDARY_MULTIPART_ALTERNATIVE\r\n"
                + "Content-Type: text/html; charset=\"iso-8859-1\"\r\n"
                + "Content-Transfer-Encoding: quoted-printable\r\n"
                + "\r\n"
                + "--BOUNDARY_MULTIPART_ALTERNATIVE--\r\n"
                + "\r\n"
                + "--BOUNDARY_MULTIPART_MIXED--\r\n",
                new Pair<string, string>("PRODUCT_NAME", WhitelabelConfiguration.ProductName),
                new Pair<string, string>("BOUNDARY_MULTIPART_MIXED", GenerateBoundary()),
                new Pair<string, string>("BOUNDARY_MULTIPART_ALTERNATIVE", GenerateBoundary())));
        }

        /// <summary>
        /// Creates a plain mail with empty body content.
        /// </summary>
        /// <returns>The newly created mail.</returns>
        public IPluginMail CreatePlainMail()
        {
            return CreatePlainMail<PluginMail>();
        }
        /// <summary>
        /// Creates a plain mail with empty body content.
        /// </summary>
        /// <typeparam name="TMAIL">Mail type to be created.</typeparam>
        /// <returns>The newly created mail.</returns>
        public IPluginMail CreatePlainMail<TMAIL>() where TMAIL : PluginMail
        {
            // Same layout, but with only an empty text/plain part inside multipart/alternative,
            // still wrapped in multipart/mixed.
            return CreateMail<TMAIL>(Functions.Replace(
                "Content-Type: multipart/mixed;\r\n"
                + "\tboundary=\"BOUNDARY_MULTIPART_MIXED\"\r\n"
                + "MIME-Version: 1.0\r\n"
                + "X-Mailer: PRODUCT_NAME v5.0.7.6\r\n"
                + "\r\n"
                + "This is a multi-part message in MIME format\r\n"
                + "\r\n"
                + "--BOUNDARY_MULTIPART_MIXED\r\n"
                + "Content-Type: multipart/alternative;\r\n"
                + "\tboundary=\"BOUNDARY_MULTIPART_ALTERNATIVE\"\r\n"
                + "\r\n"
                + "--BOUNDARY_MULTIPART_ALTERNATIVE\r\n"
                + "Content-Type: text/plain; charset=\"iso-8859-1\"\r\n"
                + "Content-Transfer-Encoding: quoted-printable\r\n"
                + "\r\n"
                + "--BOUNDARY_MULTIPART_ALTERNATIVE--\r\n"
                + "\r\n"
                + "--BOUNDARY_MULTIPART_MIXED--\r\n",
                new Pair<string, string>("PRODUCT_NAME", WhitelabelConfiguration.ProductName),
                new Pair<string, string>("BOUNDARY_MULTIPART_MIXED", GenerateBoundary()),
                new Pair<string, string>("BOUNDARY_MULTIPART_ALTERNATIVE", GenerateBoundary())));
        }

        #region CreateNonDeliveryMail()

        /// <summary>
        /// Create a non-delivery mail that return mail to sender, with the original mail attached.
        /// </summary>
        /// <param name="originalMail">Original mail.</param>
        /// <param name="toAddress">Recipient address.</param>
        /// <param name="errorMessage">The error message to be included.</param>
        /// <param name="failedEmailAddresses">Array of failed email addresses.</param>
        /// <returns>Non-Delivery report mail.</returns>
        public IPluginMail CreateNonDeliveryMail(IPluginMail originalMail, string toAddress, string errorMessage, string[] failedEmailAddresses)
        {
            return this.CreateNonDeliveryMail(originalMail, toAddress, errorMessage, failedEmailAddresses, true);
        }

        /// <summary>
        /// Create a non-delivery mail that return mail to sender.
        /// </summary>
        /// <param name="originalMail">Original mail.</param>
        /// <param name="toAddress">Recipient address.</param>
        /// <param name="errorMessage">The error message to be included.</param>
        /// <param name="attachOriginalEmail">Flag specifies that the report should include the original email.</param>
        /// <param name="failedEmailAddresses">Array of failed email addresses.</param>
        /// <returns>Non-Delivery report mail.</returns>
        public IPluginMail CreateNonDeliveryMail(IPluginMail originalMail, string toAddress, string errorMessage, string[] failedEmailAddresses, bool attachOriginalEmail)
        {
            return this.CreateNonDeliveryMail<PluginMail>(originalMail, toAddress, errorMessage, failedEmailAddresses, attachOriginalEmail);
        }
        /// <summary>
        /// Create a non-delivery mail that return mail to sender.
        /// </summary>
        /// <typeparam name="TMAIL">Mail type to be created.</typeparam>
        /// <param name="originalMail">Original mail.</param>
        /// <param name="toAddress">Recipient address.</param>
        /// <param name="errorMessage">The error message to be included.</param>
        /// <param name="attachOriginalEmail">Flag specifies that the report should include the original email.</param>
        /// <param name="failedEmailAddresses">Array of failed email addresses.</param>
        /// <returns>Non-Delivery report mail.</returns>
        public TMAIL CreateNonDeliveryMail<TMAIL>(IPluginMail originalMail, string toAddress, string errorMessage, string[] failedEmailAddresses, bool attachOriginalEmail) where TMAIL : PluginMail
        {
            // result stays null until CreateMail succeeds. Any exception in the try block is
            // caught, so on failure the caller gets null rather than an exception and must check
            // for it.
            TMAIL result = default(TMAIL);

            Stream mailStream = null;
            IASCIIStringBuffer pooled = null;
            IASCIIStringBuffer pooledMailTemplate = null;
            try
            {
                StringBuilder builder = new StringBuilder(256);

                // Each failed address goes on its own CRLF-terminated line. An empty array leaves
                // the list blank, while a null array throws and the method returns null.
                foreach (string address in failedEmailAddresses)
                {
                    builder.Append(address);
                    builder.Append("\r\n");
                }

                #region Setup MailTemplate

                // The two templates differ only in the trailing message/rfc822 part that holds
                // REPORT_MAIL. Both use an empty From and Return-Path plus
                // X-Auto-Response-Suppress, the usual way to keep a bounce from causing further
                // bounces or auto-replies.
                pooledMailTemplate = new ASCIIStringBuffer(attachOriginalEmail
                    ? 
                    "Content-Type: multipart/report; report-type=delivery-status;\r\n"
                    + "\tboundary=\"BOUNDARY_MULTIPART_REPORT\"\r\n"
                    + "MIME-Version: 1.0\r\n"
                    + "X-Mailer: PRODUCT_NAME v5.0.7.6\r\n"
                    + "Subject: Undelivered Mail Returned to Sender\r\n"
                    + "From: <>\r\n"
                    + "Return-Path: <>\r\n"
                    + "X-Auto-Response-Suppress: DR, OOF, NDR, RN, NRN, AutoReply\r\n"
                    + "\r\n"
                    + "This is a multi-part message in MIME format\r\n"
                    + "\r\n"
                    + "--BOUNDARY_MULTIPART_REPORT\r\n"
                    + "Content-Type: text/plain;\r\n"
                    + "\r\n"
                    + "TEXT_REPORT\r\n"
                    + "--BOUNDARY_MULTIPART_REPORT\r\n"
                    + "Content-Type: message/delivery-status;\r\n"
                    + "\r\n"
                    + "TEXT_REPORT\r\n"
                    + "--BOUNDARY_MULTIPART_REPORT\r\n"
                    + "Content-Type: message/rfc822;\r\n"
                    + "\r\n"
                    + "REPORT_MAIL\r\n"
                    + "--BOUNDARY_MULTIPART_REPORT--\r\n"
                    :
                    "Content-Type: multipart/report; report-type=delivery-status;\r\n"
                    + "\tboundary=\"BOUNDARY_MULTIPART_REPORT\"\r\n"
                    + "MIME-Version: 1.0\r\n"
                    + "X-Mailer: PRODUCT_NAME v5.0.7.6\r\n"
                    + "Subject: Undelivered Mail Returned to Sender\r\n"
                    + "From: <>\r\n"
                    + "Return-Path: <>\r\n"
                    + "X-Auto-Response-Suppress: DR, OOF, NDR, RN, NRN, AutoReply\r\n"
                    + "\r\n"
                    + "This is a multi-part message in MIME format\r\n"
                    + "\r\n"
                    + "--BOUNDARY_MULTIPART_REPORT\r\n"
                    + "Content-Type: text/plain;\r\n"
                    + "\r\n"
                    + "TEXT_REPORT\r\n"
                    + "--BOUNDARY_MULTIPART_REPORT\r\n"
                    + "Content-Type: message/delivery-status;\r\n"
                    + "\r\n"
                    + "TEXT_REPORT\r\n"
                    + "--BOUNDARY_MULTIPART_REPORT--\r\n"
                );

                // Each Replace spans 0 to the buffer's current Length, which is read again for
                // every call. After one replacement changes the size, the next call still covers
                // the whole template.
                pooledMailTemplate.Replace("PRODUCT_NAME", WhitelabelConfiguration.ProductName, 0, pooledMailTemplate.Length);
                pooledMailTemplate.Replace("BOUNDARY_MULTIPART_REPORT", GenerateBoundary(), 0, pooledMailTemplate.Length);
                // TEXT_REPORT appears in both the text/plain and the message/delivery-status
                // parts. The Reason block is added only when errorMessage is non-null, and an
                // empty string still adds the heading.
                pooledMailTemplate.Replace(
                    "TEXT_REPORT",
                    "This is the " + WhitelabelConfiguration.ProductShortName + " program.\r\n\r\n"
                    + "I'm sorry to have to inform you that the attached e-mail could not be delivered to the following destinations:\r\n\r\n"
                    + builder.ToString() + "\r\n"
                    + (errorMessage != null ? "Reason:\r\n" + errorMessage : String.Empty),
                    0,
                    pooledMailTemplate.Length
                );

                if (attachOriginalEmail)
                {
                    // The original mail is written into its own buffer. The stream is closed and
                    // nulled before GetBufferCopy, so the copy is taken after writing has ended
                    // and the finally block does not dispose the stream again. The replacement
                    // works on bytes because the serialized mail is raw bytes.
                    pooled = new ASCIIStringBuffer();
                    mailStream = pooled.GetStream();
                    originalMail.WriteToStream(mailStream);
                    mailStream.Dispose();
                    mailStream = null;
                    pooledMailTemplate.Replace(FP.ASCII.GetBytes("REPORT_MAIL"), pooled.GetBufferCopy(), 0, pooledMailTemplate.Length);
                }

                // CreateMail gives the report a new Message-ID and Date. To is then set to exactly
                // one mailbox built from toAddress.
                result = this.CreateMail<TMAIL>(pooledMailTemplate);
                result.To = new List<m.MailboxData>(1) { new m.MailboxData(m.ConvertToEmailAddress(toAddress)) };

                #endregion
            }
            catch (Exception)
            {
                // Only a mail that was already created needs disposing. A failure before
                // CreateMail leaves result null.
                if (result != null)
                {
                    result.Dispose();
                    result = default(TMAIL);
                }
            }
            finally
            {
                if (pooledMailTemplate != null)
                {
                    pooledMailTemplate.Dispose();
                    pooledMailTemplate = null;
                }

                if (pooled != null)
                {
                    pooled.Dispose();
                    pooled = null;
                }

                // mailStream is still set here only if WriteToStream threw before the stream was
                // closed.
                if (mailStream != null)
                {
                    mailStream.Dispose();
                    mailStream = null;
                }
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Will convert a mail into a mail which has type multipart/mixed.
        /// </summary>
        /// <param name="mail">Mail which will be converted.</param>
        /// <returns>Mail type multipart/mixed or null.</returns>
        public IPluginMail ConvertToMultipartMixed(IPluginMail mail)
        {
            // Only text/plain, text/html, multipart/related and multipart/alternative roots are
            // rewrapped. An existing multipart/mixed comes back as the very same instance, not a
            // copy, so the caller must not dispose both. A missing root entity or any other type
            // yields null.
            Entity rootEntity = (mail as Mail).RootEntity;

            // NOTE: Verify we have a text/* type of entity which we
            // support to be converted into multipart/mixed.
            if (rootEntity != null)
            {
                switch (rootEntity.EntityType)
                {
                    case EntityTypeEnum.MultipartMixed:
                        return mail;
                    case EntityTypeEnum.PlainText:
                    case EntityTypeEnum.HtmlText:
                    case EntityTypeEnum.MultipartRelated:
                    case EntityTypeEnum.MultipartAlternative:
                        break;
                    default:
                        return null;
                }
            }
            else
            {
                return null;
            }

            Multipart multipartMixed = null;
            IASCIIStringBuffer pooled = null;
            Stream stream = null;
            try
            {
                // NOTE: Generate boundary using Guid. Setup MIME header.
                string boundary = GenerateBoundary();
                // Top-level headers move to the new root in their original order. Content-Type is
                // replaced in place by multipart/mixed with the new boundary, or added last when the
                // root has none.
                // Content-Transfer-Encoding is dropped because it describes the old body, and the
                // cloned body keeps its own copy through CloneEntityHelper. All other headers are
                // cloned, so the input mail's header items are left as they were.
                MailHeaderCollection mailHeaders = new MailHeaderCollection(rootEntity.Headers.Count);
                bool contentTypeAdded = false;
                foreach (MailHeaderItem item in rootEntity.Headers)
                {
                    switch (item.MailHeaderType)
                    {
                        case MailHeaderTypeEnum.CONTENT_TYPE:
                            mailHeaders.Add(new MailHeaderItem("Content-Type", "multipart/mixed;\r\n    boundary=\"" + boundary + "\""));
                            contentTypeAdded = true;
                            break;
                        case MailHeaderTypeEnum.CONTENT_TRANSFER_ENCODING:
                            break;
                        default:
                            mailHeaders.Add(item.Clone());
                            break;
                    }
                }

                if (!contentTypeAdded)
                {
                    mailHeaders.Add(new MailHeaderItem("Content-Type", "multipart/mixed;\r\n    boundary=\"" + boundary + "\""));
                }

                // NOTE: Create a multipart/mixed MIME based structure.
                multipartMixed = new Multipart(new MediaType("multipart", "mixed"), mailHeaders, new ASCIIStringBuffer("\r\nThis is a multi-part message in MIME format.\r\n\r\n"));
                multipartMixed.Boundary = boundary;
                // The preamble buffer is 50 bytes: 2 for the leading CRLF, 44 for the sentence and
                // 4 for the two trailing CRLFs, so Range(0, 50) spans all of it. If the text
                // changes, this length must change with it. The inner containers use Range(0, 2)
                // the same way for their single CRLF.
                multipartMixed.Preamble = new Range(0, 50);
                multipartMixed.EndBoundaryState = Multipart.EndBoundaryStateEnum.PrefixEndBoundaryWithNewlinie;

                // The resulting nesting for a text/plain or text/html root is mixed > related >
                // alternative > text. A multipart/alternative root gives mixed > related >
                // alternative, and a multipart/related root goes straight under mixed. Each
                // container level calls GenerateBoundary again, so no two levels share a boundary.
                if (EntityTypeEnum.MultipartRelated == rootEntity.EntityType)
                {
                    // NOTE: no alternative mode so we can simply add the parts to the
                    // mulipart container...
                    multipartMixed.Siblings.AddFirst(CloneEntityHelper(rootEntity));
                }
                else
                {
                    // NOTE: Create a multipart/alternative inside a multipart/related MIME based structure.
                    boundary = GenerateBoundary();
                    MailHeaderCollection relatedHeaders = new MailHeaderCollection(1);
                    relatedHeaders.Add(new MailHeaderItem("Content-Type", "multipart/related;\r\n    boundary=\"" + boundary + "\""));
                    Multipart multipartRelated = new Multipart(new MediaType("multipart", "related"), relatedHeaders, new ASCIIStringBuffer("\r\n"));
                    multipartRelated.Preamble = new Range(0, 2);
                    multipartRelated.Boundary = boundary;
                    multipartRelated.EndBoundaryState = Multipart.EndBoundaryStateEnum.PrefixEndBoundaryWithNewlinie;

                    multipartMixed.Siblings.AddFirst(multipartRelated);

                    if (EntityTypeEnum.PlainText == rootEntity.EntityType
                        || EntityTypeEnum.HtmlText == rootEntity.EntityType)
                    {
                        // NOTE: We must have a container for the alternative...
                        boundary = GenerateBoundary();
                        MailHeaderCollection alternativeHeaders = new MailHeaderCollection(1);
                        alternativeHeaders.Add(new MailHeaderItem("Content-Type", "multipart/alternative;\r\n    boundary=\"" + boundary + "\""));
                        Multipart multipartAlternative = new Multipart(new MediaType("multipart", "alternative"), alternativeHeaders, new ASCIIStringBuffer("\r\n"));
                        multipartAlternative.Preamble = new Range(0, 2);
                        multipartAlternative.Boundary = boundary;
                        multipartAlternative.EndBoundaryState = Multipart.EndBoundaryStateEnum.PrefixEndBoundaryWithNewlinie;

                        multipartAlternative.Siblings.AddFirst(CloneEntityHelper(rootEntity));

                        multipartRelated.Siblings.AddFirst(multipartAlternative);
                    }
                    else
                    {
                        multipartRelated.Siblings.AddFirst(CloneEntityHelper(rootEntity));
                    }
                }

                pooled = new ASCIIStringBuffer();
                stream = pooled.GetStream();
                multipartMixed.Write(stream);

                // The new mail is built from the serialized tree with the same runtime type as the
                // input, so derived mail types are kept. The input mail itself is not modified.
                // The tree, stream and buffer are all disposed in the finally block once the
                // instance exists.
                return AssemblyInspector.CreateInstance(mail.GetType(), pooled) as IPluginMail;
            }
            finally
            {
                if (multipartMixed != null)
                {
                    multipartMixed.Dispose();
                    multipartMixed = null;
                }

                if (stream != null)
                {
                    stream.Dispose();
                    stream = null;
                }

                if (pooled != null)
                {
                    pooled.Dispose();
                    pooled = null;
                }
            }
        }
        #endregion
        #endregion

        #region Private
        #region Methods

        /// <summary>
        /// Returns a clone that keeps only Content-Type and Content-Transfer-Encoding. The other
        /// headers already sit on the outer multipart/mixed, and keeping them here would repeat
        /// them on the inner part. The loop runs backwards so RemoveAt never shifts an index that
        /// is still to be visited.
        /// </summary>
        private static Entity CloneEntityHelper(Entity entity)
        {
            Entity result = entity.Clone();

            MailHeaderCollection headers = result.Headers;
            for (int index = headers.Count - 1; index != -1; index--)
            {
                switch (headers[index].MailHeaderType)
                {
                    case MailHeaderTypeEnum.CONTENT_TYPE:
                    case MailHeaderTypeEnum.CONTENT_TRANSFER_ENCODING:
                        break;
                    default:
                        headers.RemoveAt(index);
                        break;
                }
            }

            return result;
        }

        #endregion
        #endregion

        #region ISingleton Members

        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get { return SingletonDisposeStrategyEnum.Normal; }
        }

        /// <summary>
        /// Nothing is held, so Dispose only suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
