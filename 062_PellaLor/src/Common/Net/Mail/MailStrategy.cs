/*
 * Parses mail date headers, builds patterns that match addresses, domains, wildcard domains and
 * links, and fingerprints raw mail bytes. The static constructor sets all shared state once, in
 * this order: culture and date formats, then patterns, then the two halves of message IDs. A
 * failure in the formats or patterns is rethrown, which leaves the type unusable, while the
 * message-ID halves fall back to fixed text. ConvertMailDateTimeToDateTime normalises a header and
 * tries all formats in one call.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;

using PellaLor.Common.Platform;
using PellaLor.Common.Diagnostics;

namespace PellaLor.Common.Net.Mail
{
	/// <summary>
	/// This class contains static methods that relates to the concept of Mail, mainly focusing on safe SMTP protocol handling
	/// </summary>
	[ComVisible(false)]
	public static partial class MailStrategy
	{
		[ComVisible(false)]
		public enum CreateMailSignatureAlgorithmTypeEnum
		{
			MD5 = 0
			, MurMurHash3 = 1
			, Auto = 0x02
		}

		/// <summary>
		/// Fixed at type load from the bitness of the process, not of the machine: a 64-bit process
		/// gets MurMurHash3 and a 32-bit one gets MD5.
		/// </summary>
		public static readonly CreateMailSignatureAlgorithmTypeEnum DEFAULT_MAIL_SIGNATURE_ALGORITHM = (EnvironmentEx.Is64BitMode ? CreateMailSignatureAlgorithmTypeEnum.MurMurHash3 : CreateMailSignatureAlgorithmTypeEnum.MD5);

		/// <summary>
		/// The signature of the mail held in eml, as Mail.CreateMailSignature makes it; null when
		/// the bytes are no mail.
		/// </summary>
		public static byte[] CreateMailSignature(byte[] eml, CreateMailSignatureAlgorithmTypeEnum signatureType)
		{
			// Any exception, whether from reading the bytes as mail or from signing, becomes null;
			// the using block disposes the Mail before the result is returned.
			try
			{
				using (Mail mail = new Mail(eml))
				{
					return mail.CreateMailSignature(signatureType);
				}
			}
			catch (Exception)
			{
				return null;
			}
		}

		private static readonly CultureInfo _defaultMailHeaderCulture;
		private static readonly string[] DATETIME_FORMATS;

		// regex to verify email format
		private static readonly Regex _fullemailValidatorRegEx;
		private static readonly Regex _domainValidatorRegEx;
		private static readonly Regex _wildcarddomainValidatorRegEx;
		private static readonly Regex _extractUrisRegEx;
		
		private static readonly string _generateMessageID_Prefix;
		private static readonly string _generateMessageID_Postfix;
		
		static MailStrategy()
		{
			_defaultMailHeaderCulture = CultureInfo.InvariantCulture;
			DATETIME_FORMATS = InitializeDateTimeFormats();

			_fullemailValidatorRegEx = InitializeRegularExpression(@"^([a-zA-Z0-9_]+(?:[a-zA-Z0-9-._=+]*[a-zA-Z0-9_=+])?)@([a-zA-Z0-9_]+(?:[a-zA-Z0-9-._]*[a-zA-Z0-9])?)\.([a-zA-Z0-9_]+[a-zA-Z0-9-._]*[a-zA-Z0-9])$", (RegexOptions.Compiled));
			_domainValidatorRegEx = InitializeRegularExpression(@"^([a-zA-Z0-9_]+(?:[a-zA-Z0-9-._]*[a-zA-Z0-9])?)\.([a-zA-Z0-9_]+[a-zA-Z0-9-._]*[a-zA-Z0-9])$", (RegexOptions.Compiled));
			// Matches either a lone "*" or a dotted domain whose labels may also hold * and ?; the
			// last character must be a letter or digit, so "*.example.com" passes and "example.*"
			// fails.
			_wildcarddomainValidatorRegEx = InitializeRegularExpression(@"^([*])$|^([a-zA-Z0-9_*?]+(?:[a-zA-Z0-9-._*?]*[a-zA-Z0-9*?])?)\.([a-zA-Z0-9_*?]+[a-zA-Z0-9-._*?]*[a-zA-Z0-9])$", (RegexOptions.Compiled)); 
			_extractUrisRegEx = InitializeRegularExpression(@"((?:(?:http[s]?://)|(?:www[.]))(?:[^""'<>. \r\n]+[.])+[^""'<>. \r\n]+)", (RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled));
			
			_generateMessageID_Prefix = InitializeGenerateMessageID(true);
			_generateMessageID_Postfix = InitializeGenerateMessageID(false);	
		}
		
		private static string[] InitializeDateTimeFormats()
		{
			try
			{
				// Covers every mix of optional short or long weekday, one- or two-digit day, two-
				// or four-digit year and one- or two-digit hour, ending in either a literal GMT or
				// a numeric offset.
				return new string[] {
					// According to RFC1123 & RFC822
					"R",
					"r",
					"d MMM yy H':'mm':'ss 'GMT'",
					"d MMM yy H':'mm':'ss zzz",
					"d MMM yy HH':'mm':'ss 'GMT'",
					"d MMM yy HH':'mm':'ss zzz",
					"d MMM yyyy H':'mm':'ss 'GMT'",
					"d MMM yyyy H':'mm':'ss zzz",
					"d MMM yyyy HH':'mm':'ss 'GMT'",
					"d MMM yyyy HH':'mm':'ss zzz",
					"dd MMM yy H':'mm':'ss 'GMT'",
					"dd MMM yy H':'mm':'ss zzz",
					"dd MMM yy HH':'mm':'ss 'GMT'",
					"dd MMM yy HH':'mm':'ss zzz",
					"dd MMM yyyy H':'mm':'ss 'GMT'",
					"dd MMM yyyy H':'mm':'ss zzz",
					"dd MMM yyyy HH':'mm':'ss 'GMT'",
					"dd MMM yyyy HH':'mm':'ss zzz",
					"ddd, d MMM yy H':'mm':'ss 'GMT'",
					"ddd, d MMM yy H':'mm':'ss zzz",
					"ddd, d MMM yy HH':'mm':'ss 'GMT'",
					"ddd, d MMM yy HH':'mm':'ss zzz",
					"ddd, d MMM yyyy H':'mm':'ss 'GMT'",
					"ddd, d MMM yyyy H':'mm':'ss zzz",
					"ddd, d MMM yyyy HH':'mm':'ss 'GMT'",
					"ddd, d MMM yyyy HH':'mm':'ss zzz",
					"ddd, dd MMM yy H':'mm':'ss 'GMT'",
					"ddd, dd MMM yy H':'mm':'ss zzz",
					"ddd, dd MMM yy HH':'mm':'ss 'GMT'",
					"ddd, dd MMM yy HH':'mm':'ss zzz",
					"ddd, dd MMM yyyy H':'mm':'ss 'GMT'",
					"ddd, dd MMM yyyy H':'mm':'ss zzz",
					"ddd, dd MMM yyyy HH':'mm':'ss 'GMT'",
					"ddd, dd MMM yyyy HH':'mm':'ss zzz",
					"dddd, d MMM yy H':'mm':'ss 'GMT'",
					"dddd, d MMM yy H':'mm':'ss zzz",
					"dddd, d MMM yy HH':'mm':'ss 'GMT'",
					"dddd, d MMM yy HH':'mm':'ss zzz",
					"dddd, d MMM yyyy H':'mm':'ss 'GMT'",
					"dddd, d MMM yyyy H':'mm':'ss zzz",
					"dddd, d MMM yyyy HH':'mm':'ss 'GMT'",
					"dddd, d MMM yyyy HH':'mm':'ss zzz",
					"dddd, dd MMM yy H':'mm':'ss 'GMT'",
					"dddd, dd MMM yy H':'mm':'ss zzz",
					"dddd, dd MMM yy HH':'mm':'ss 'GMT'",
					"dddd, dd MMM yy HH':'mm':'ss zzz",
					"dddd, dd MMM yyyy H':'mm':'ss 'GMT'",
					"dddd, dd MMM yyyy H':'mm':'ss zzz",
					"dddd, dd MMM yyyy HH':'mm':'ss 'GMT'",
					"dddd, dd MMM yyyy HH':'mm':'ss zzz",
					
					// According to the ISO8601 standard
					//  "s" == 2000-05-30T15:26:31
					//  "u" == 2000-05-30 15:26:31Z
					"s",
					"u"
				};
			}
			catch (Exception ex)
			{
				TraceManager.ForceEventTrace(TraceEventType.Critical, 0, "MailStrategy.InitializeDateTimeFormats failed ; {0} {1}", ex.Message, ex.StackTrace);
				throw;
			}
		}
		
		private static Regex InitializeRegularExpression(string regex, RegexOptions options)
		{
			try
			{
				return new Regex(regex, options);
			}
			catch (Exception ex)
			{
				if ((options & RegexOptions.Compiled) == RegexOptions.Compiled)
				{
					// The flag is cleared before the recursive call, so there is at most one
					// retry; a second failure is logged and rethrown.
					return InitializeRegularExpression(regex, options & ~RegexOptions.Compiled);
				}
				TraceManager.ForceEventTrace(TraceEventType.Critical, 0, "MailStrategy.InitializeRegularExpression failed ; {0} ; {1} {2}", regex, ex.Message, ex.StackTrace);
				throw;
			}
		}

		private static string InitializeGenerateMessageID(bool isPrefix)
		{
			if (isPrefix)
			{
				try
				{
					return "<" + WhitelabelConfiguration.ProductShortName + "-";
				}
				catch (Exception ex)
				{
					TraceManager.ForceEventTrace(TraceEventType.Critical, 0, "MailStrategy.InitializeGenerateMessageID(true) failed ; {0} {1}", ex.Message, ex.StackTrace);
					return "<SEM-";
				}
			}
			else
			{
				try
				{
					return "@" + EnvironmentEx.NetworkName + ">";
				}
				catch (Exception ex)
				{
					TraceManager.ForceEventTrace(TraceEventType.Critical, 0, "MailStrategy.InitializeGenerateMessageID(false) failed ; {0} {1}", ex.Message, ex.StackTrace);
					return "@UnknownNetworkName.local>";
				}
			}
		}

		/// <summary>
		/// Converts an "cast" RFC1123 or RFC822 string to a date time 
		/// </summary>
		public static DateTime ConvertMailDateTimeToDateTime(string dateTime)
		{
			// Stays DateTime.MinValue unless a format matches. A null input throws at the first
			// EndsWith, which lies outside the try. The first step drops a trailing note, so "…
			// +0000 (UTC)" becomes "… +0000".
			DateTime returnTime = DateTime.MinValue;

			// preparse date string: remove ( UTC_XXXX), fill :: in GMT offset, and shift GMT offset when it's XXXXXX+- instead of XXXXXX-+.
			if (dateTime.EndsWith(")", StringComparison.InvariantCulture) && dateTime.LastIndexOf('(') >= 0) dateTime = dateTime.Substring(0, dateTime.LastIndexOf('(')).TrimEnd();
			// Adds the colon that a zzz offset needs: "+0100" becomes "+01:00". "10:00:00" is left
			// alone because its third-to-last character is already a colon.
			if (dateTime.EndsWith("0", StringComparison.InvariantCulture) && dateTime[dateTime.Length - 3] != ':') dateTime = dateTime.Insert(dateTime.Length - 2, ":");
			// Runs after the colon step, so "+-0500" first becomes "+-05:00" and then "-05:00".
			if (dateTime.IndexOf("+-", StringComparison.InvariantCulture) >= 0) dateTime = dateTime.Replace("+-", "-");

			try
			{
				// Succeeds on the first format that fits. AllowWhiteSpaces lets extra spaces pass,
				// and a string that carries a zzz offset is converted to local time.
				returnTime = DateTime.ParseExact(dateTime, DATETIME_FORMATS, _defaultMailHeaderCulture, DateTimeStyles.AllowWhiteSpaces);
			}
			catch (Exception)
			{
				// haven't found something
			}

			return returnTime;
		}
	}
}
