using System;
using System.IO;
using System.Linq;
using System.Text;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Plugin.v1;
using Xunit;

namespace PellaLor.Tests.Mail
{
	public class MailTests
	{
		private static readonly byte[] AttachmentBytes = Enumerable.Range(0, 300).Select(i => (byte)(i * 7)).ToArray();

		/// <summary>A mail of text and HTML alternatives and a base64 file, with a folded, encoded Subject.</summary>
		private static byte[] MultipartMail(string lineBreak = "\r\n")
		{
			string text =
				"Return-Path: <anna@example.org>\r\n"
				+ "From: \"Anna Muster\" <anna@example.org>\r\n"
				+ "To: bob@example.org, \"Carl, C.\" <carl@example.org>\r\n"
				+ "Subject: =?utf-8?B?R3LDvMOfZQ==?=\r\n =?iso-8859-1?Q?_aus_K=F6ln?=\r\n"
				+ "Message-ID: <1234@example.org>\r\n"
				+ "MIME-Version: 1.0\r\n"
				+ "Content-Type: multipart/mixed;\r\n\tboundary=\"outer\"\r\n"
				+ "\r\n"
				+ "This is a multi-part message in MIME format.\r\n"
				+ "--outer\r\n"
				+ "Content-Type: multipart/alternative; boundary=\"inner\"\r\n"
				+ "\r\n"
				+ "--inner\r\n"
				+ "Content-Type: text/plain; charset=utf-8\r\n"
				+ "Content-Transfer-Encoding: quoted-printable\r\n"
				+ "\r\n"
				+ "Gr=C3=BC=C3=9Fe, a long line that goes on and on and on and is folded by a soft=\r\n line break.\r\n"
				+ "--outer is no delimiter here\r\n"
				+ "--inner\r\n"
				+ "Content-Type: text/html; charset=utf-8\r\n"
				+ "\r\n"
				+ "<p>Gr\u00c3\u00bc\u00c3\u009fe</p>\r\n"
				+ "--inner--\r\n"
				+ "\r\n"
				+ "--outer\r\n"
				+ "Content-Type: application/octet-stream; name=\"data.bin\"\r\n"
				+ "Content-Disposition: attachment; filename=\"=?utf-8?Q?d=C3=A4ta.bin?=\"\r\n"
				+ "Content-Transfer-Encoding: base64\r\n"
				+ "\r\n"
				+ Convert.ToBase64String(AttachmentBytes, Base64FormattingOptions.InsertLineBreaks) + "\r\n"
				+ "--outer--\r\n"
				+ "epilogue\r\n";
			return Encoding.GetEncoding(28591).GetBytes(text.Replace("\r\n", lineBreak));
		}

		private static byte[] ReadAll(IMailAttachment attachment)
		{
			using (Stream stream = attachment.GetStream())
			using (MemoryStream copy = new MemoryStream())
			{
				stream.CopyTo(copy);
				return copy.ToArray();
			}
		}

		[Fact]
		public void AMultipartMailIsParsedIntoTheMailModelAndWrittenBack()
		{
			using (IPluginMail mail = new MailFactory().CreateMail(MultipartMail()))
			{
				Assert.Equal("Grüße aus Köln", mail.Subject);
				Assert.Equal("anna@example.org", mail.From.EmailAddress);
				Assert.Equal(new[] { "bob@example.org", "carl@example.org" }, mail.To.Select(m => m.EmailAddress));
				Assert.Equal("Grüße, a long line that goes on and on and on and is folded by a soft line break.\r\n--outer is no delimiter here", mail.TextBody);
				Assert.Equal("<p>Grüße</p>", mail.HtmlBody);
				Assert.Equal(1, mail.AttachmentCount);
				IMailAttachment attachment = mail.GetAttachment(0);
				Assert.Equal("däta.bin", attachment.Name);
				Assert.Equal("application/octet-stream", attachment.ContentType);
				Assert.False(attachment.IsInline);
				Assert.Equal(AttachmentBytes, ReadAll(attachment));
				// the factory gives every mail it creates a new Message-ID
				Assert.NotEqual("<1234@example.org>", mail.MessageID);

				byte[] written = mail.GetMailBytes();
				Assert.Equal(written.Length, mail.Length);
				using (PluginMail again = new PluginMail(written))
				{
					Assert.Equal(mail.AllHeaders.Select(h => h.Name + ": " + h.Value), again.AllHeaders.Select(h => h.Name + ": " + h.Value));
					Assert.Equal(mail.MessageID, again.MessageID);
					Assert.Equal(mail.Subject, again.Subject);
					Assert.Equal(mail.TextBody, again.TextBody);
					Assert.Equal(mail.HtmlBody, again.HtmlBody);
					Assert.Equal(1, again.AttachmentCount);
					Assert.Equal(AttachmentBytes, ReadAll(again.GetAttachment(0)));
					Assert.True(mail.Equals(again));
				}
			}
		}

		[Fact]
		public void HeadersAreFoundByNameOrTypeUnfoldedAndWrittenBackAsTheyCame()
		{
			byte[] eml = MultipartMail();
			using (PluginMail mail = new PluginMail(eml))
			{
				MailHeaderCollection headers = mail.AllHeaders;
				Assert.True(headers.Contains("content-TYPE"));
				Assert.Equal(1, headers.GetMailHeaderTypeCount(MailHeaderTypeEnum.CONTENT_TYPE));
				Assert.Equal(MailHeaderTypeEnum.RETURN_PATH, headers[0].MailHeaderType);
				MailHeaderItem contentType = headers.Single(h => h.MailHeaderType == MailHeaderTypeEnum.CONTENT_TYPE);
				Assert.Equal("multipart/mixed;\tboundary=\"outer\"", contentType.Value);
				Assert.Equal(new[] { "multipart/mixed", "boundary=\"outer\"" }, contentType.AttributeList);
				Assert.Equal(new[] { "anna@example.org" }, mail.SenderEmailAddressCollection);
				Assert.Equal("\"Anna Muster\" <anna@example.org>", mail.From.EncodeToHeaderValue());

				// nothing changed: the very bytes come back, folding and all
				Assert.False(mail.Modified);
				Assert.Equal(eml, mail.GetMailBytes());

				// a changed header is written anew and the length follows it
				mail.Subject = "Neu";
				Assert.True(mail.Modified);
				string written = Encoding.ASCII.GetString(mail.GetMailBytes());
				Assert.Contains("\r\nSubject: Neu\r\n", written);
				Assert.DoesNotContain("K=F6ln", written);
				Assert.Equal(written.Length, mail.Length);
			}

			// the Date header is read past a zone comment of any length after its offset
			using (PluginMail dated = new PluginMail(Encoding.ASCII.GetBytes("Date: Tue, 5 Mar 2024 14:07:09 +0100 (W. Europe Standard Time)\r\nSubject: x\r\n\r\nbody\r\n")))
			{
				Assert.Equal(new DateTime(2024, 3, 5, 13, 7, 9), dated.Date.ToUniversalTime());
			}
		}

		[Fact]
		public void MultipartBoundariesKeepTheirLineBreaksPreambleAndEpilogue()
		{
			// bare LF line breaks, as some mailers write them, come back unchanged
			byte[] eml = MultipartMail("\n");
			using (PluginMail mail = new PluginMail(eml))
			{
				Assert.Equal("<p>Grüße</p>", mail.HtmlBody);
				Assert.Equal(AttachmentBytes, ReadAll(mail.GetAttachment(0)));
				Assert.Equal(eml, mail.GetMailBytes());

				// a file added later goes into the multipart/mixed and reads back after a new parse
				mail.AddAttachment(new MemoryStream(new byte[] { 1, 2, 3 }), "neu.bin", "application/octet-stream");
				using (PluginMail again = new PluginMail(mail.GetMailBytes()))
				{
					Assert.Equal(2, again.AttachmentCount);
					Assert.Equal(new byte[] { 1, 2, 3 }, ReadAll(again.GetAttachment(1)));
					string written = Encoding.GetEncoding(28591).GetString(again.GetMailBytes());
					Assert.StartsWith("This is a multi-part message in MIME format.\n--outer\n", written.Substring(written.IndexOf("\n\n", StringComparison.Ordinal) + 2));
					Assert.EndsWith("--outer--\nepilogue\n", written);
				}
			}
		}

		[Fact]
		public void ACutOffMailIsReadAsFarAsItGoesAndAnEmptyOneNotAtAll()
		{
			string text = Encoding.GetEncoding(28591).GetString(MultipartMail());
			byte[] cut = Encoding.GetEncoding(28591).GetBytes(text.Substring(0, text.IndexOf("Content-Transfer-Encoding: base64", StringComparison.Ordinal) + 40));
			using (PluginMail mail = new PluginMail(cut))
			{
				Assert.Equal("<p>Grüße</p>", mail.HtmlBody);
				Assert.Equal(1, mail.AttachmentCount);
				Assert.Equal(cut, mail.GetMailBytes());
			}

			Entity root;
			TNEFEntity tnef;
			Assert.False(MailStrategy.ParseMail(new ASCIIStringBuffer(0), out root, out tnef));
			Assert.Null(root);

			using (PluginMail mail = new PluginMail(cut))
			{
				Assert.Throws<IllegalMailStateException>(() => mail.MailDirection);
			}
		}
			[Fact]
		public void BodiesSetOnTheFactorysTemplateAreWrittenInTheirPartsEncoding()
		{
			using (IPluginMail mail = new MailFactory().CreateMultipartMail())
			{
				mail.TextBody = "plain";
				mail.HtmlBody = "<b>Grüße</b>";
				string written = Encoding.ASCII.GetString(mail.GetMailBytes());
				Assert.Contains("quoted-printable\r\n\r\n<b>Gr=FC=DFe</b>\r\n--", written);
				using (PluginMail again = new PluginMail(mail.GetMailBytes()))
				{
					Assert.Equal("plain", again.TextBody);
					Assert.Equal("<b>Grüße</b>", again.HtmlBody);
				}
			}
		}

		[Fact]
		public void APlainMailWithoutContentTypeIsConvertedToMultipartMixedAroundItsText()
		{
			byte[] eml = Encoding.ASCII.GetBytes("From: anna@example.org\r\nSubject: Hallo\r\n\r\nplain text\r\n");
			using (PluginMail mail = new PluginMail(eml))
			using (IPluginMail mixed = new MailFactory().ConvertToMultipartMixed(mail))
			{
				Assert.Equal(EntityTypeEnum.MultipartMixed, ((PluginMail)mixed).RootEntity.EntityType);
				Assert.Equal("Hallo", mixed.Subject);
				Assert.Equal("plain text\r\n", mixed.TextBody);
			}
		}

		private static void WriteTnefAttribute(BinaryWriter writer, byte level, uint id, byte[] data)
		{
			writer.Write(level);
			writer.Write(id);
			writer.Write(data.Length);
			writer.Write(data);
			writer.Write((ushort)data.Sum(b => b));
		}

		[Fact]
		public void AWinmailDatPartGivesSubjectBodyAndFilesOfItsTnefStream()
		{
			MemoryStream tnef = new MemoryStream();
			using (BinaryWriter writer = new BinaryWriter(tnef))
			{
				writer.Write(0x223E9F78u);
				writer.Write((ushort)1);
				WriteTnefAttribute(writer, 1, 0x00018004, Encoding.ASCII.GetBytes("From Outlook\0"));
				WriteTnefAttribute(writer, 1, 0x0002800C, Encoding.ASCII.GetBytes("Body text"));
				WriteTnefAttribute(writer, 2, 0x00069002, new byte[14]);
				WriteTnefAttribute(writer, 2, 0x00018010, Encoding.ASCII.GetBytes("report.xls\0"));
				WriteTnefAttribute(writer, 2, 0x0006800F, AttachmentBytes);
			}
			string eml =
				"Content-Type: multipart/mixed; boundary=\"b\"\r\n\r\n"
				+ "--b\r\nContent-Type: application/ms-tnef; name=\"winmail.dat\"\r\nContent-Transfer-Encoding: base64\r\n\r\n"
				+ Convert.ToBase64String(tnef.ToArray(), Base64FormattingOptions.InsertLineBreaks) + "\r\n--b--\r\n";
			using (PluginMail mail = new PluginMail(Encoding.ASCII.GetBytes(eml)))
			{
				Assert.Equal("From Outlook", mail.Subject);
				Assert.Equal("Body text", mail.TextBody);
				Assert.Equal(1, mail.AttachmentCount);
				Assert.Equal("report.xls", mail.GetAttachment(0).Name);
				Assert.Equal(AttachmentBytes, ReadAll(mail.GetAttachment(0)));
			}
		}
	}
}
