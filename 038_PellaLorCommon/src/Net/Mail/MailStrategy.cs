using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Mail.Mime;

namespace PellaLor.Common.Net.Mail
{
	/// <summary>
	/// The MIME side of MailStrategy: parsing a mail into its entity tree, finding parts, the
	/// encoded words of headers (RFC 2047), mailbox lists, mail dates and message ids.
	/// </summary>
	public static partial class MailStrategy
	{
		/// <summary>
		/// One mailbox of a From/To/Cc header: the address and the display name.
		/// </summary>
		[Serializable]
		public sealed class MailboxData : IEquatable<MailboxData>
		{
			/// <summary>
			/// The "no mailbox" value, e.g. a mail without From.
			/// </summary>
			public static readonly MailboxData Empty = new MailboxData(String.Empty);

			private readonly string _emailAddress;
			private readonly string _displayName;

			public MailboxData(string emailAddress)
				: this(emailAddress, null)
			{
			}

			internal MailboxData(string emailAddress, string displayName)
			{
				_emailAddress = emailAddress ?? String.Empty;
				_displayName = displayName;
			}

			public string EmailAddress
			{
				get { return _emailAddress; }
			}

			/// <summary>
			/// The mailbox as a header writes it: "&lt;a@b&gt;", or with a display name
			/// "\"Name\" &lt;a@b&gt;", the name encoded where it is not plain ASCII.
			/// </summary>
			public string EncodeToHeaderValue()
			{
				if (String.IsNullOrEmpty(_displayName))
				{
					return "<" + _emailAddress + ">";
				}
				string name = EncodeHeaderValue(_displayName);
				return (name == _displayName ? "\"" + name.Replace("\"", "\\\"") + "\"" : name) + " <" + _emailAddress + ">";
			}

			/// <summary>
			/// Mailboxes are equal by address, ignoring case.
			/// </summary>
			public bool Equals(MailboxData other)
			{
				return !object.ReferenceEquals(other, null) && String.Equals(_emailAddress, other._emailAddress, StringComparison.OrdinalIgnoreCase);
			}

			public override bool Equals(object obj)
			{
				return Equals(obj as MailboxData);
			}

			public override int GetHashCode()
			{
				return StringComparer.OrdinalIgnoreCase.GetHashCode(_emailAddress);
			}

			public static bool operator ==(MailboxData left, MailboxData right)
			{
				return object.ReferenceEquals(left, null) ? object.ReferenceEquals(right, null) : left.Equals(right);
			}

			public static bool operator !=(MailboxData left, MailboxData right)
			{
				return !(left == right);
			}

			public override string ToString()
			{
				return EncodeToHeaderValue();
			}

			/// <summary>
			/// The mailbox for a reader (a quarantine list): "Name &lt;a@b&gt;" with the display
			/// name as it is, not encoded, when includeDisplayName is true and there is one, else
			/// the address alone.
			/// </summary>
			public string ToString(bool includeDisplayName)
			{
				if (!includeDisplayName || String.IsNullOrEmpty(_displayName))
				{
					return _emailAddress;
				}
				return _displayName + " <" + _emailAddress + ">";
			}
		}

		/// <summary>
		/// An address split at its last '@' into mailbox (local part) and domain.
		/// </summary>
		[Serializable]
		public sealed class EmailAddressData : IEquatable<EmailAddressData>
		{
			/// <summary>
			/// The "no address" value, e.g. the null sender or text without '@'.
			/// </summary>
			public static readonly EmailAddressData Empty = new EmailAddressData(String.Empty, String.Empty);

			private readonly string _mailbox;
			private readonly string _domain;

			internal EmailAddressData(string mailbox, string domain)
			{
				_mailbox = mailbox;
				_domain = domain;
			}

			public string Mailbox
			{
				get { return _mailbox; }
			}

			public string Domain
			{
				get { return _domain; }
			}

			/// <summary>
			/// True for the data of no address (neither mailbox nor domain).
			/// </summary>
			public bool IsEmpty
			{
				get { return _mailbox.Length == 0 && _domain.Length == 0; }
			}

			public string EmailAddress
			{
				get { return _mailbox.Length == 0 && _domain.Length == 0 ? String.Empty : _mailbox + "@" + _domain; }
			}

			/// <summary>
			/// Addresses are equal ignoring case.
			/// </summary>
			public bool Equals(EmailAddressData other)
			{
				return !object.ReferenceEquals(other, null) && String.Equals(EmailAddress, other.EmailAddress, StringComparison.OrdinalIgnoreCase);
			}

			public override bool Equals(object obj)
			{
				return Equals(obj as EmailAddressData);
			}

			public override int GetHashCode()
			{
				return StringComparer.OrdinalIgnoreCase.GetHashCode(EmailAddress);
			}

			public static bool operator ==(EmailAddressData left, EmailAddressData right)
			{
				return object.ReferenceEquals(left, null) ? object.ReferenceEquals(right, null) : left.Equals(right);
			}

			public static bool operator !=(EmailAddressData left, EmailAddressData right)
			{
				return !(left == right);
			}

			public override string ToString()
			{
				return EmailAddress;
			}
		}

		private static readonly Regex _encodedWordRegEx = new Regex(@"=\?([^?\s]+)\?([bBqQ])\?([^?\s]*)\?=(?:[ \t]+(?==\?[^?\s]+\?[bBqQ]\?[^?\s]*\?=))?", RegexOptions.Compiled);

		#region MIME

		/// <summary>
		/// Parses the raw mail into its entity tree; tnefEntity is the first application/ms-tnef
		/// part, or null. False, with no tree, for an empty buffer.
		/// </summary>
		public static bool ParseMail(IASCIIStringBuffer eml, out Entity rootEntity, out TNEFEntity tnefEntity)
		{
			rootEntity = null;
			tnefEntity = null;
			if (eml == null || eml.Length == 0)
			{
				return false;
			}

			string text = MailHeaderItem.HEADER_ENCODING.GetString(eml.InternalBuffer, 0, eml.Length);
			rootEntity = Entity.Parse(text, 0, text.Length);
			tnefEntity = LocateMimePart(EntityTypeEnum.TNEFEntity, rootEntity) as TNEFEntity;
			return true;
		}

		/// <summary>
		/// The first entity of that type, depth first in mail order, the root included; null
		/// when there is none (or no root).
		/// </summary>
		public static Entity LocateMimePart(EntityTypeEnum entityType, Entity rootEntity)
		{
			if (rootEntity == null)
			{
				return null;
			}
			if (rootEntity.EntityType == entityType)
			{
				return rootEntity;
			}
			Multipart multipart = rootEntity as Multipart;
			if (multipart != null)
			{
				foreach (Entity sibling in multipart.Siblings)
				{
					Entity result = LocateMimePart(entityType, sibling);
					if (result != null)
					{
						return result;
					}
				}
			}
			return null;
		}

		#endregion

		#region Header values

		/// <summary>
		/// Decodes the encoded words of a header value (RFC 2047: =?charset?B|Q?text?=); white
		/// space between two encoded words goes. A word in an unknown charset stays as it is.
		/// </summary>
		public static string DecodeHeaderValue(this string value)
		{
			if (value == null || value.IndexOf("=?", StringComparison.Ordinal) == -1)
			{
				return value;
			}
			return _encodedWordRegEx.Replace(value, (match) =>
			{
				try
				{
					Encoding encoding = Encoding.GetEncoding(match.Groups[1].Value.Split('*')[0]);
					byte[] data;
					if (match.Groups[2].Value == "B" || match.Groups[2].Value == "b")
					{
						data = Convert.FromBase64String(match.Groups[3].Value);
					}
					else
					{
						List<byte> bytes = new List<byte>();
						string text = match.Groups[3].Value;
						for (int i = 0; i < text.Length; i++)
						{
							if (text[i] == '_')
							{
								bytes.Add(0x20);
							}
							else if (text[i] == '=' && i + 2 < text.Length)
							{
								bytes.Add(Convert.ToByte(text.Substring(i + 1, 2), 16));
								i += 2;
							}
							else
							{
								bytes.Add((byte)text[i]);
							}
						}
						data = bytes.ToArray();
					}
					return encoding.GetString(data);
				}
				catch (Exception ex) when (ex is ArgumentException || ex is FormatException)
				{
					return match.Value;
				}
			});
		}

		/// <summary>
		/// Encodes a value for a header: printable ASCII stays as it is, anything else becomes one
		/// UTF-8 "B" encoded word.
		/// </summary>
		public static string EncodeHeaderValue(string value)
		{
			if (value == null)
			{
				return null;
			}
			foreach (char c in value)
			{
				if (c < 0x20 || c > 0x7E)
				{
					return "=?utf-8?B?" + Convert.ToBase64String(Encoding.UTF8.GetBytes(value)) + "?=";
				}
			}
			return value;
		}

		/// <summary>
		/// The mailboxes of an address list header ("Name" &lt;a@b&gt;, c@d, …): commas inside
		/// quotes or angle brackets do not split; display names are decoded. Entries without an
		/// address are left out.
		/// </summary>
		public static List<MailboxData> ExtractMailboxListFromHeader(string value)
		{
			List<MailboxData> result = new List<MailboxData>();
			if (String.IsNullOrEmpty(value))
			{
				return result;
			}

			bool quoted = false;
			int angle = 0;
			int start = 0;
			for (int i = 0; i <= value.Length; i++)
			{
				char c = i == value.Length ? ',' : value[i];
				if (c == '"' && (i == 0 || value[i - 1] != '\\'))
				{
					quoted = !quoted;
				}
				else if (!quoted && c == '<')
				{
					angle++;
				}
				else if (!quoted && c == '>' && angle > 0)
				{
					angle--;
				}
				else if (!quoted && angle == 0 && (c == ',' || c == ';'))
				{
					string entry = value.Substring(start, i - start).Trim();
					start = i + 1;

					int open = entry.LastIndexOf('<');
					int close = entry.LastIndexOf('>');
					string address;
					string displayName = null;
					if (open != -1 && close > open)
					{
						address = entry.Substring(open + 1, close - open - 1).Trim();
						displayName = DecodeHeaderValue(entry.Substring(0, open).Trim().Trim('"').Replace("\\\"", "\""));
					}
					else
					{
						address = entry;
					}
					if (address.Length != 0)
					{
						result.Add(new MailboxData(address, displayName));
					}
				}
			}
			return result;
		}

		/// <summary>
		/// The bare address of "&lt;a@b&gt;", "Name &lt;a@b&gt;" or " a@b ".
		/// </summary>
		public static string ConvertToEmailAddress(this string address)
		{
			if (address == null)
			{
				return null;
			}
			int open = address.LastIndexOf('<');
			int close = address.LastIndexOf('>');
			if (open != -1 && close > open)
			{
				address = address.Substring(open + 1, close - open - 1);
			}
			return address.Trim();
		}

		/// <summary>
		/// The address in the angle brackets of the SMTP protocol: "a@b" and "Name &lt;a@b&gt;"
		/// give "&lt;a@b&gt;"; null for null.
		/// </summary>
		public static string ConvertToSMTPAddress(string address)
		{
			address = ConvertToEmailAddress(address);
			return address == null ? null : "<" + address + ">";
		}

		/// <summary>
		/// Splits a bare address at its last '@'; Empty when there is no mailbox or no domain.
		/// </summary>
		public static EmailAddressData SplitEmailAddress(this string emailAddress)
		{
			int at = emailAddress == null ? -1 : emailAddress.LastIndexOf('@');
			if (at <= 0 || at == emailAddress.Length - 1)
			{
				return EmailAddressData.Empty;
			}
			return new EmailAddressData(emailAddress.Substring(0, at), emailAddress.Substring(at + 1));
		}

		/// <summary>
		/// True for a well-formed address such as "first.last@example.org".
		/// </summary>
		public static bool ValidateEmail(string emailAddress)
		{
			return emailAddress != null && _fullemailValidatorRegEx.IsMatch(emailAddress);
		}

		/// <summary>
		/// True for a domain name of at least two labels, e.g. "example.org".
		/// </summary>
		public static bool ValidateDomain(string domain)
		{
			return domain != null && _domainValidatorRegEx.IsMatch(domain);
		}

		/// <summary>
		/// Like ValidateDomain, with '*' and '?' allowed as wildcards; "*" alone is valid.
		/// </summary>
		public static bool ValidateWildcardDomain(string domain)
		{
			return domain != null && _wildcarddomainValidatorRegEx.IsMatch(domain);
		}

		#endregion

		#region Dates and ids

		/// <summary>
		/// The RFC 5322 form of a date, e.g. "Tue, 01 Dec 2026 10:15:00 +0100"; a local or
		/// unspecified time carries the local offset, a UTC time +0000.
		/// </summary>
		public static string ConvertDateTimeToMailDateTime(this DateTime dateTime)
		{
			TimeSpan offset = dateTime.Kind == DateTimeKind.Utc ? TimeSpan.Zero : TimeZoneInfo.Local.GetUtcOffset(dateTime);
			return dateTime.ToString("ddd, dd MMM yyyy HH':'mm':'ss ", CultureInfo.InvariantCulture)
				+ (offset < TimeSpan.Zero ? "-" : "+")
				+ Math.Abs(offset.Hours).ToString("00", CultureInfo.InvariantCulture)
				+ Math.Abs(offset.Minutes).ToString("00", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// A new Message-ID: "&lt;" + product short name + "-" + GUID + "@" + network name + "&gt;".
		/// </summary>
		public static string GenerateMessageID()
		{
			return _generateMessageID_Prefix + Functions.GenerateGUID(false) + _generateMessageID_Postfix;
		}

		#endregion
	
		/// <summary>
		/// CR and LF end a line
		/// </summary>
		public static bool IsEndOfLineMarker(char chr)
		{
			return chr == '\r' || chr == '\n';
		}

		public static bool IsEndOfLineMarker(byte chr)
		{
			return chr == (byte)'\r' || chr == (byte)'\n';
		}

		/// <summary>
		/// Finds the first CR or LF at or after startPos. index is its position. markerCount is 1,
		/// or 2 when the next byte is also CR or LF, so "\r\n", "\n\n" and "\r\r" each count as one
		/// break. Returns false, with index and markerCount 0, when no marker lies before endPos.
		/// (joined from the older mail strategy of the older Enterprise line)
		/// </summary>
		public static bool IndexOfNewLine(byte[] buffer, int startPos, int endPos, out int index, out byte markerCount)
		{
			index = 0;
			markerCount = 0;

			bool isPrevEndOfLineMarker = false;
			bool isEol = false;

			index = startPos;
			while (index != endPos)
			{
				isEol = IsEndOfLineMarker(buffer[index]);
				if (isPrevEndOfLineMarker && !isEol)
				{
					break;
				}

				if (isEol)
				{
					markerCount++;

					if (isPrevEndOfLineMarker)
					{
						break;
					}

					isPrevEndOfLineMarker = true;
				}
				index++;
			}

			if (isPrevEndOfLineMarker)
			{
				index--;
				return true;
			}
			else
			{
				index = 0;
				markerCount = 0;
				return false;
			}
		}
	}
}
