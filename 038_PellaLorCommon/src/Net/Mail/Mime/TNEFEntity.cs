using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Net.Mail.Mime
{
    /// <summary>
    /// An application/ms-tnef part (winmail.dat): the message that Outlook packs into TNEF. The
    /// TNEF stream (signature 0x223E9F78, a key, then attributes of level, id, length, data and
    /// checksum) is read on first use for the subject, message id, text body, the HTML body of
    /// the MAPI properties and the attached files.
    /// </summary>
    public class TNEFEntity : Entity, IAttachmentContainer
    {
        private const uint TNEF_SIGNATURE = 0x223E9F78;
        private const uint ATT_SUBJECT = 0x00018004;
        private const uint ATT_MESSAGE_ID = 0x00018009;
        private const uint ATT_BODY = 0x0002800C;
        private const uint ATT_ATTACH_REND_DATA = 0x00069002;
        private const uint ATT_ATTACH_TITLE = 0x00018010;
        private const uint ATT_ATTACH_DATA = 0x0006800F;
        private const uint ATT_MSG_PROPS = 0x00069003;
        /// <summary>PR_BODY_HTML as string8 and PR_HTML as binary.</summary>
        private const ushort PROP_ID_HTML = 0x1013;

        private bool _decoded;
        private string _subject;
        private string _messageID;
        private string _textBody;
        private string _htmlBody;
        private readonly List<KeyValuePair<string, byte[]>> _files = new List<KeyValuePair<string, byte[]>>();

        public TNEFEntity(MediaType mediaType, MailHeaderCollection headers, IASCIIStringBuffer body)
            : base(mediaType, headers, body)
        {
        }

        public override EntityTypeEnum EntityType
        {
            get { return EntityTypeEnum.TNEFEntity; }
        }

        public string TNEFSubject
        {
            get { Decode(); return _subject; }
        }

        public string MessageID
        {
            get { Decode(); return _messageID; }
        }

        public string TextBody
        {
            get { Decode(); return _textBody; }
        }

        public string HtmlBody
        {
            get { Decode(); return _htmlBody; }
        }

        #region IAttachmentContainer Members

        public IMailAttachment[] GetAttachmentInformation()
        {
            Decode();
            IMailAttachment[] result = new IMailAttachment[_files.Count];
            for (int i = 0; i != result.Length; i++)
            {
                MailHeaderCollection headers = new MailHeaderCollection(3);
                headers.Add(new MailHeaderItem("Content-Type", "application/octet-stream;name=\"" + _files[i].Key + "\""));
                headers.Add(new MailHeaderItem("Content-Disposition", "attachment;filename=\"" + _files[i].Key + "\""));
                result[i] = new Attachment(new MediaType("application", "octet-stream"), headers, new ASCIIStringBuffer(_files[i].Value));
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Reads the TNEF stream once; a stream that is not TNEF or ends early leaves what was
        /// read so far.
        /// </summary>
        private void Decode()
        {
            if (_decoded)
            {
                return;
            }
            _decoded = true;

            Encoding ansi = MailHeaderItem.HEADER_ENCODING;
            BinaryReader reader = new BinaryReader(new MemoryStream(DecodeBody()));
            try
            {
                if (reader.ReadUInt32() != TNEF_SIGNATURE)
                {
                    return;
                }
                reader.ReadUInt16();
                string title = null;
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    reader.ReadByte();
                    uint id = reader.ReadUInt32();
                    byte[] data = reader.ReadBytes(reader.ReadInt32());
                    reader.ReadUInt16();
                    switch (id)
                    {
                        case ATT_SUBJECT:
                            _subject = ansi.GetString(data).TrimEnd('\0');
                            break;
                        case ATT_MESSAGE_ID:
                            _messageID = ansi.GetString(data).TrimEnd('\0');
                            break;
                        case ATT_BODY:
                            _textBody = ansi.GetString(data).TrimEnd('\0');
                            break;
                        case ATT_ATTACH_REND_DATA:
                            title = null;
                            break;
                        case ATT_ATTACH_TITLE:
                            title = ansi.GetString(data).TrimEnd('\0');
                            break;
                        case ATT_ATTACH_DATA:
                            _files.Add(new KeyValuePair<string, byte[]>(title ?? "attachment" + _files.Count.ToString(System.Globalization.CultureInfo.InvariantCulture), data));
                            break;
                        case ATT_MSG_PROPS:
                            _htmlBody = ReadHtmlProperty(data);
                            break;
                    }
                }
            }
            catch (EndOfStreamException)
            {
            }
        }

        /// <summary>
        /// Looks for the HTML body in a MAPI property list: a count, then per property its type
        /// and id, a name for named ids (0x8000 and up) and the value; variable-length and
        /// multi-valued values carry a count and per value a length, padded to 4 bytes.
        /// </summary>
        private static string ReadHtmlProperty(byte[] data)
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(data));
            try
            {
                uint count = reader.ReadUInt32();
                for (uint i = 0; i != count; i++)
                {
                    ushort type = reader.ReadUInt16();
                    ushort id = reader.ReadUInt16();
                    if (id >= 0x8000)
                    {
                        reader.ReadBytes(16);
                        if (reader.ReadUInt32() == 0)
                        {
                            reader.ReadUInt32();
                        }
                        else
                        {
                            Skip(reader, reader.ReadInt32());
                        }
                    }

                    ushort baseType = (ushort)(type & 0x0FFF);
                    bool variable = baseType == 0x001E || baseType == 0x001F || baseType == 0x0102 || baseType == 0x000D;
                    if (variable || (type & 0x1000) != 0)
                    {
                        uint values = reader.ReadUInt32();
                        for (uint v = 0; v != values; v++)
                        {
                            int length = variable ? reader.ReadInt32() : FixedSize(baseType);
                            byte[] value = reader.ReadBytes(length);
                            reader.ReadBytes((4 - length % 4) % 4);
                            if (id == PROP_ID_HTML && v == 0)
                            {
                                return baseType == 0x001F ? Encoding.Unicode.GetString(value).TrimEnd('\0') : Encoding.UTF8.GetString(value).TrimEnd('\0');
                            }
                        }
                    }
                    else
                    {
                        int size = FixedSize(baseType);
                        reader.ReadBytes(size + (4 - size % 4) % 4);
                    }
                }
            }
            catch (EndOfStreamException)
            {
            }
            return null;
        }

        private static int FixedSize(ushort type)
        {
            switch (type)
            {
                case 0x0002:
                case 0x000B:
                    return 2;
                case 0x0005:
                case 0x0006:
                case 0x0007:
                case 0x0014:
                case 0x0040:
                    return 8;
                case 0x0048:
                    return 16;
                default:
                    return 4;
            }
        }

        private static void Skip(BinaryReader reader, int length)
        {
            reader.ReadBytes(length + (4 - length % 4) % 4);
        }
    }
}
