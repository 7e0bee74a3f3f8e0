using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Threading;

using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Net.Mail.Mime
{
    /// <summary>
    /// One mail header. A parsed header keeps its original text and is written back byte for
    /// byte, folding included; a created header is written as "Name: value" and counts as
    /// Modified. Items are shared between collections by reference count.
    /// </summary>
    [Serializable]
    public sealed class MailHeaderItem : IMailHeaderItem, PellaLor.Common.Net.Mail.ISimpleMailHeader, IReferenceCounter, IComparable<MailHeaderItem>, IEquatable<MailHeaderItem>
    {
        /// <summary>
        /// Header text is read and written byte for byte (ISO-8859-1); encoded words stay encoded.
        /// </summary>
        internal static readonly Encoding HEADER_ENCODING = Encoding.GetEncoding(28591);

        private readonly string _name;
        private readonly string _value;
        private readonly string _rawText;
        private readonly MailHeaderTypeEnum _mailHeaderType;
        private ReadOnlyCollection<string> _attributeList;
        private long _references = 1;

        /// <summary>
        /// A new header. A value that holds line breaks must be folded already (each break
        /// followed by a space or tab).
        /// </summary>
        public MailHeaderItem(string name, string value)
        {
            _name = name;
            _value = value ?? String.Empty;
            _mailHeaderType = GetMailHeaderType(name);
        }

        /// <summary>
        /// A parsed header from its whole text: the first line, its continuation lines and the
        /// final line break.
        /// </summary>
        internal MailHeaderItem(string rawText)
        {
            _rawText = rawText;
            int colon = rawText.IndexOf(':');
            _name = rawText.Substring(0, colon).Trim();
            _value = rawText.Substring(colon + 1).TrimStart(' ', '\t').TrimEnd('\r', '\n');
            _mailHeaderType = GetMailHeaderType(_name);
        }

        #region IMailHeaderItem Members

        public string Name
        {
            get { return _name; }
        }

        public string Value
        {
            get { return Unfold(_value); }
        }

        public MailHeaderTypeEnum MailHeaderType
        {
            get { return _mailHeaderType; }
        }

        public ReadOnlyCollection<string> AttributeList
        {
            get
            {
                if (_attributeList == null)
                {
                    _attributeList = SplitAttributes(Value).AsReadOnly();
                }
                return _attributeList;
            }
        }

        public bool Modified
        {
            get { return _rawText == null; }
        }

        #endregion

        /// <summary>
        /// The unquoted value of the attribute of that name ("boundary", "charset", "filename"
        /// …), or null.
        /// </summary>
        internal string GetAttribute(string name)
        {
            ReadOnlyCollection<string> attributes = AttributeList;
            for (int i = 1; i < attributes.Count; i++)
            {
                int equals = attributes[i].IndexOf('=');
                if (equals > 0 && Functions.StringCompareIgnoreCase(attributes[i].Substring(0, equals).Trim(), name))
                {
                    return attributes[i].Substring(equals + 1).Trim().Trim('"');
                }
            }
            return null;
        }

        public void Write(Stream stream)
        {
            byte[] data = HEADER_ENCODING.GetBytes(_rawText ?? (_name + ": " + _value + "\r\n"));
            stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// A copy with a reference count of its own; a parsed header stays unmodified.
        /// </summary>
        public MailHeaderItem Clone()
        {
            return _rawText != null ? new MailHeaderItem(_rawText) : new MailHeaderItem(_name, _value);
        }

        #region IReferenceCounter Members

        public long ReferenceCount
        {
            get { return Interlocked.Read(ref _references); }
        }

        public long AddReference()
        {
            return Interlocked.Increment(ref _references);
        }

        public long ReleaseReference()
        {
            if (Interlocked.CompareExchange(ref _references, 0, 0) != 0)
            {
                return Interlocked.Decrement(ref _references);
            }
            return 0;
        }

        /// <summary>
        /// A header holds no resources; Dispose only gives back one reference.
        /// </summary>
        public void Dispose()
        {
            ReleaseReference();
        }

        #endregion

        #region IComparable<MailHeaderItem>, IEquatable<MailHeaderItem> Members

        /// <summary>
        /// 0 when name (ignoring case) and unfolded value are equal, else the order of name, then value.
        /// </summary>
        public int CompareTo(MailHeaderItem other)
        {
            if (other == null)
            {
                return -1;
            }
            int result = String.Compare(_name, other._name, StringComparison.OrdinalIgnoreCase);
            return result != 0 ? result : String.CompareOrdinal(Value, other.Value);
        }

        public bool Equals(MailHeaderItem other)
        {
            return CompareTo(other) == 0;
        }

        #endregion

        #region Helpers

        private static MailHeaderTypeEnum GetMailHeaderType(string name)
        {
            MailHeaderTypeEnum type;
            string enumName = name.Trim().Replace('-', '_');
            if (enumName.Length != 0 && Char.IsLetter(enumName[0]) && Enum.TryParse(enumName, true, out type) && type != MailHeaderTypeEnum.UNKNOWN)
            {
                return type;
            }
            return MailHeaderTypeEnum.UNKNOWN;
        }

        /// <summary>
        /// Removes the line breaks of a folded value (RFC 5322 2.2.3); the white space that
        /// starts each continuation line stays.
        /// </summary>
        internal static string Unfold(string value)
        {
            if (value.IndexOf('\n') == -1 && value.IndexOf('\r') == -1)
            {
                return value;
            }
            return value.Replace("\r\n", String.Empty).Replace("\n", String.Empty).Replace("\r", String.Empty);
        }

        private static List<string> SplitAttributes(string value)
        {
            List<string> result = new List<string>();
            bool quoted = false;
            int start = 0;
            for (int i = 0; i <= value.Length; i++)
            {
                if (i == value.Length || (value[i] == ';' && !quoted))
                {
                    string attribute = value.Substring(start, i - start).Trim();
                    if (attribute.Length != 0)
                    {
                        result.Add(attribute);
                    }
                    start = i + 1;
                }
                else if (value[i] == '"')
                {
                    quoted = !quoted;
                }
            }
            return result;
        }

        #endregion
    }
}
