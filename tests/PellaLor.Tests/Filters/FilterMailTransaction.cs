using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Text;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Tests.Filters
{
	/// <summary>
	/// One mail as the engine hands it to a filter's FilterMessage: the MIME text the test writes,
	/// its SMTP envelope (sender address, MAIL FROM, RCPT TO), the receiving user and the order in
	/// which global and user settings apply, and the result the filter writes.
	/// </summary>
	internal sealed class FilterMailTransaction : ReferenceCounter, IMailFilterTransaction
	{
		private readonly FilterResultData _result = new FilterResultData();
		private readonly IPluginMail _mail;
		private readonly MailFilterSenderData _senderData;
		private readonly string[] _mailTo;
		private readonly IPluginUser _user;
		private readonly MailDirectionEnum _direction;

		public FilterMailTransaction(string mime, string senderIP = "192.0.2.10", string mailFrom = "anna@example.org",
			string[] mailTo = null, IPluginUser user = null, MailDirectionEnum direction = MailDirectionEnum.Inbound)
		{
			_mail = new MailFactory().CreateMail(Encoding.UTF8.GetBytes(mime));
			_mail.SenderIPAddress = IPAddress.Parse(senderIP);
			_mail.MailDirection = direction;
			_senderData = new MailFilterSenderData(_mail.SenderIPAddress, "mail.example.org", mailFrom);
			_mailTo = mailTo ?? new[] { "bob@example.net" };
			_user = user;
			_direction = direction;
		}

		/// <summary>
		/// A plain text mail from the sender to the recipients in To.
		/// </summary>
		public static string TextMail(string from, string to, string subject, string body)
		{
			return "From: <" + from + ">\r\nTo: " + to + "\r\nSubject: " + subject + "\r\nMessage-ID: <1@example.org>\r\n"
				+ "MIME-Version: 1.0\r\nContent-Type: text/plain; charset=us-ascii\r\n\r\n" + body + "\r\n";
		}

		public MailFilterCacheFilterResultEnum CacheFilterResult { get; set; }
		public MailFilterResponseEnum TransactionState { get { return MailFilterResponseEnum.Accepted; } }
		public uint TransactionSpamScore { get { return 0; } }
		public IMailFilterResult FilterResult { get { return _result; } }
		public IPluginMail Mail { get { return _mail; } }
		public ReadOnlyCollection<string> MailTo { get { return new ReadOnlyCollection<string>(_mailTo); } }
		public string MailFrom { get { return _senderData.MailFrom.EmailAddress; } }
		public IPluginUser User { get { return _user; } }
		public IPAddress SenderIPAddress { get { return _mail.SenderIPAddress; } }
		public MailDirectionEnum MailDirection { get { return _direction; } }
		public long TransactionID { get { return 1; } }
		public IMailFilterUserSettings MailFilterUserSettings { get { return null; } }
		public MailFilterSettingsTypeEnum[] MailFilterSettingsOrder { get { return new[] { MailFilterSettingsTypeEnum.GlobalSettings, MailFilterSettingsTypeEnum.UserSettings }; } }
		public MailFilterSenderData SenderData { get { return _senderData; } }

		public void ReleasedToPool()
		{
		}

		protected override void DisposeReference(bool disposing)
		{
			_mail.Dispose();
		}

		private sealed class FilterResultData : ReferenceCounter, IMailFilterResult
		{
			private readonly ReferenceCountedObjectList<MailHeaderItem> _headers = new ReferenceCountedObjectList<MailHeaderItem>();

			public uint Score { get; set; }
			public MailFilterResponseEnum Result { get; set; }
			public string Reason { get; set; }
			public Guid ReasonFilterGUID { get; set; }
			public ReferenceCountedObjectList<MailHeaderItem> MailHeaders { get { return _headers; } }
			public DateTime RetryTime { get; set; }
			public MailFilterEmailManipulationHandler EmailManipulationHandler { get; set; }

			protected override void DisposeReference(bool disposing)
			{
			}
		}
	}
}
