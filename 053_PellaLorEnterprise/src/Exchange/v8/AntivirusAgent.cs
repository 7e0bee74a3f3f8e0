/*
 * Hooks the transport's submitted-message event to hand each message to a remote service and act
 * on its answer. The factory creates a new agent on every call, while all agents share one static
 * BaseEventHandler that supplies the service address, file names and the CallAndWait helper. For
 * each message the handler asks the service whether the recipients are local and saves the raw
 * MIME to a file. It then has the service process that file, and finally deletes the message,
 * rewrites its content or stamps it with an X-SEM-SMTP header.
 */
using System;
using System.Text;
using Microsoft.Exchange.Data.Mime;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Smtp;
using Microsoft.Exchange.Data.Transport.Routing;

namespace PellaLor.Enterprise.Exchange.v8
{
    using Tools.IO;

    using MailServer = PellaLor.Enterprise.MailServer;

    public class AntivirusAgentFactory : RoutingAgentFactory
    {
        public override RoutingAgent CreateAgent(SmtpServer server)
        {
            return new AntivirusAgent();
        }
    }
    
    public class AntivirusAgent : RoutingAgent
    {
        /// <summary>
        /// These delegate shapes match the remote server methods, so those methods can be passed to
        /// CallAndWait.
        /// </summary>
        delegate int DoSMTPCheckDelegate(string[] toAddrs, string fromAddrs);
        delegate string ProcessSMTPMessageDelegate(string messageID, string filename, string fromAddr, string[] toAddrs);

        private static MailServer.BaseEventHandler _baseEventHandler = new MailServer.BaseEventHandler();

        public AntivirusAgent()
            : base()
        {
            this.OnSubmittedMessage += new SubmittedMessageEventHandler(this.SubmittedMessageHandler);
        }

        protected void SubmittedMessageHandler(SubmittedMessageEventSource source, QueuedMessageEventArgs args)
        {
            // Everything runs inside one try whose catch discards any exception, so a failure at
            // any step lets the message continue with whatever changes were already made.
            try
            {
                // The outcome code is 0 to leave the message alone, 1 when the service returned
                // nothing, 2 when the content was replaced and 3 to delete; codes 1 and 2 are
                // written into the header.
                int action = 0;

                MailItem mailItem = args.MailItem;
                // This handler appends that header whenever it acts, so a message already carrying
                // it is passed over.
                Header spamheader = mailItem.Message.RootPart.Headers.FindFirst("X-SEM-SMTP");
                if (spamheader != null)
                    return;

                // Only messages with a Content-class header are examined, and the rest go through
                // untouched.
                Header emailType = mailItem.Message.RootPart.Headers.FindFirst("Content-class");
                if (emailType != null)
                {
                    string fromAddr = mailItem.FromAddress.ToString();

                    EnvelopeRecipientCollection recipients = mailItem.Recipients;
                    string[] toAddrs = new string[recipients.Count];
                    int ii = 0;
                    foreach (EnvelopeRecipient recipient in recipients)
                        toAddrs[ii++] = recipient.Address.ToString();


                    // Activator.GetObject builds a remoting proxy for the address the shared
                    // handler reports, and both server calls below run on that remote object.
                    MailServer.IExchangeServer server = (MailServer.IExchangeServer)Activator.GetObject(typeof(MailServer.IExchangeServer), _baseEventHandler.GetExchangeServerAddress());
                    
                    MailServer.BaseEventHandler bHandler;
                    bHandler = _baseEventHandler;
                    bool excHandler = false;
                    bool excProcess = false;
                    DoSMTPCheckDelegate del;
                    del = new DoSMTPCheckDelegate(server.DoSMTPCheck);
                    
                    int checkResult =(int) bHandler.CallAndWait(excHandler, excProcess, del, toAddrs, fromAddr);

                    // Only Local and LocalFiltered results lead to saving and processing; any
                    // other result leaves action at 0.
                    if (checkResult == (int) MailServer.SMTPCheckResult.Local ||
                        checkResult == (int) MailServer.SMTPCheckResult.LocalFiltered)
                    {
                        string id = mailItem.Message.MessageId;
                        // A message ID is passed to ProcessSMTPMessage, so when one is missing a
                        // GUID-based ID is made and written back to the message.
                        if (id == null || id.Length == 0)
                        {
                            id = String.Format("<SEM-{0}@PELLALOR.COM>", Guid.NewGuid().ToString("D"));
                            mailItem.Message.MessageId = id;
                        }

                        string filename = _baseEventHandler.GenerateFilename();
                        System.IO.Stream stream = mailItem.GetMimeReadStream();
                        
                        // Processing happens only if the MIME stream was saved under the generated
                        // file name.
                        if (MessageFileStore.SaveMessage(ref stream, filename, mailItem.MimeStreamLength, true))
                        {
                            bHandler = _baseEventHandler;
                            excHandler = false;
                            excProcess = false;
                            ProcessSMTPMessageDelegate pdel;
                            pdel = new ProcessSMTPMessageDelegate(server.ProcessSMTPMessage);

                            string processResult = (string)bHandler.CallAndWait(excHandler, excProcess, pdel, id, filename, fromAddr, toAddrs);
                            
                            // For LocalFiltered, a non-empty answer changes nothing. For Local,
                            // the exact marker string means delete, and any other text replaces
                            // the whole MIME content as ASCII bytes.
                            if (processResult.Length != 0)
                            {
                                if (checkResult != (int)MailServer.SMTPCheckResult.LocalFiltered)
                                {
                                    if (checkResult == (int)MailServer.SMTPCheckResult.Local)
                                    {
                                        if (processResult == "{C020D21D-B871-4940-9975-1CAA75C9F36D}{DeleteMessage}")
                                            action = 3;
                                        else
                                        {
                                            action = 2;

                                            System.IO.Stream outputstream = mailItem.GetMimeWriteStream();
                                            try
                                            {
                                                byte[] replacement = Encoding.ASCII.GetBytes(processResult);
                                                outputstream.Write(replacement, 0, replacement.Length);
                                                outputstream.Flush();
                                            }
                                            finally
                                            {
                                                if (outputstream != null)
                                                    outputstream.Dispose();
                                            }
                                        }
                                    }
                                }
                            }
                            else
                                action = 1;
                        }
                    }

                    if (action == 3)
                        source.Delete();
                    else
                    {
                        if (action != 0)
                        {
                            spamheader = Header.Create("X-SEM-SMTP");
                            spamheader.Value = Convert.ToString(action);
                            mailItem.Message.RootPart.Headers.AppendChild(spamheader);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        protected void SetContentStream(Object stream)
        {
        }
    }
}
