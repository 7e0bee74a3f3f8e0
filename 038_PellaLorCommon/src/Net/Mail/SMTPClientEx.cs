using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace PellaLor.Common.Net.Mail
{
    /// <summary>
    /// The product's SMTP client. QuickSend delivers one mail to one recipient at a mail exchanger: it connects to the
    /// exchanger on the SMTP port (25, or the app setting "SmtpDeliveryPort"), greets it (EHLO, else HELO), gives the
    /// envelope (MAIL FROM, RCPT TO) and the mail (DATA, dot-stuffed) and says QUIT.
    /// </summary>
    public class SMTPClientEx
    {
        /// <summary>
        /// The app setting with the port of the mail exchangers, when it is not the SMTP port 25.
        /// </summary>
        public const string DELIVERY_PORT_SETTING = "SmtpDeliveryPort";

        private const int SMTP_PORT = 25;
        private const int TIMEOUT_MILLISECONDS = 60000;

        /// <summary>
        /// Delivers the mail from the sender to the recipient at the mail exchanger.
        /// </summary>
        /// <returns>Successfull when the exchanger took the mail; NoReciepient with DoNotRetry or Retry when it refused
        /// the recipient permanently or for now; DoNotRetry or Retry when it refused the mail; Retry when it could not
        /// be reached</returns>
        public static SMTPClientStatusEnum QuickSend(MXRecord record, string mailFrom, string mailTo, IMail mail)
        {
            int port;
            if (!int.TryParse(Configuration.AppSettings[DELIVERY_PORT_SETTING], out port))
            {
                port = SMTP_PORT;
            }

            try
            {
                using (TcpClient client = new TcpClient())
                {
                    client.ReceiveTimeout = client.SendTimeout = TIMEOUT_MILLISECONDS;
                    client.Connect(record.Exchange, port);
                    NetworkStream stream = client.GetStream();
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);

                    int reply = ReadReply(reader);
                    if (reply / 100 != 2)
                    {
                        return Refused(reply);
                    }
                    string helo = Environment.MachineName;
                    reply = Command(stream, reader, "EHLO " + helo);
                    if (reply / 100 != 2)
                    {
                        reply = Command(stream, reader, "HELO " + helo);
                        if (reply / 100 != 2)
                        {
                            return Refused(reply);
                        }
                    }
                    reply = Command(stream, reader, "MAIL FROM:<" + mailFrom + ">");
                    if (reply / 100 != 2)
                    {
                        return Refused(reply);
                    }
                    reply = Command(stream, reader, "RCPT TO:<" + mailTo + ">");
                    if (reply / 100 != 2)
                    {
                        return SMTPClientStatusEnum.NoReciepient | Refused(reply);
                    }
                    reply = Command(stream, reader, "DATA");
                    if (reply != 354)
                    {
                        return Refused(reply);
                    }

                    byte[] data;
                    using (MemoryStream content = new MemoryStream())
                    {
                        mail.WriteToStream(content);
                        data = DotStuff(content.ToArray());
                    }
                    stream.Write(data, 0, data.Length);
                    reply = Command(stream, reader, ".");
                    SMTPClientStatusEnum status = reply / 100 == 2 ? SMTPClientStatusEnum.Successfull : Refused(reply);

                    Command(stream, reader, "QUIT");
                    return status;
                }
            }
            catch (SocketException)
            {
                return SMTPClientStatusEnum.Retry;
            }
            catch (IOException)
            {
                return SMTPClientStatusEnum.Retry;
            }
        }

        private static SMTPClientStatusEnum Refused(int reply)
        {
            return reply / 100 == 5 ? SMTPClientStatusEnum.DoNotRetry : SMTPClientStatusEnum.Retry;
        }

        private static int Command(NetworkStream stream, StreamReader reader, string command)
        {
            byte[] line = Encoding.ASCII.GetBytes(command + "\r\n");
            stream.Write(line, 0, line.Length);
            return ReadReply(reader);
        }

        /// <summary>
        /// Reads a reply (its continuation lines "250-…" up to the last "250 …") and gives its code.
        /// </summary>
        private static int ReadReply(StreamReader reader)
        {
            string line;
            do
            {
                line = reader.ReadLine();
                if (line == null)
                {
                    throw new IOException("The connection was closed.");
                }
            } while (line.Length > 3 && line[3] == '-');

            int code;
            return line.Length >= 3 && int.TryParse(line.Substring(0, 3), out code) ? code : 0;
        }

        /// <summary>
        /// The mail as DATA sends it: lines ending in CRLF, a line that begins with a dot given a second one.
        /// </summary>
        private static byte[] DotStuff(byte[] content)
        {
            MemoryStream result = new MemoryStream(content.Length + 16);
            bool lineStart = true;
            for (int i = 0; i < content.Length; i++)
            {
                byte b = content[i];
                if (b == (byte)'\n' && (i == 0 || content[i - 1] != (byte)'\r'))
                {
                    result.WriteByte((byte)'\r');
                }
                if (lineStart && b == (byte)'.')
                {
                    result.WriteByte((byte)'.');
                }
                result.WriteByte(b);
                lineStart = b == (byte)'\n';
            }
            if (!lineStart)
            {
                result.WriteByte((byte)'\r');
                result.WriteByte((byte)'\n');
            }
            return result.ToArray();
        }
    }
}
