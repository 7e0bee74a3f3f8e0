using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Text;
using PellaLor.Common.Core.Mail;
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
	/// One mail as the engine hands it to a filter: the mail the test writes, its SMTP sender data,
	/// the spam score of the filters before, and the result the filter writes.
	/// </summary>
	internal sealed class FilterTransaction : ReferenceCounter, IMailFilterTransaction
	{
		private readonly FilterResultData _result = new FilterResultData();
		private readonly IPluginMail _mail;
		private readonly MailFilterSenderData _senderData;
		private readonly uint _spamScore;

		/// <summary>A plain text mail.</summary>
		public FilterTransaction(string subject, string body, string senderIP = "192.0.2.10", string mailFrom = "anna@example.org", uint spamScore = 0)
			: this("From: <" + mailFrom + ">\r\nTo: <bob@example.net>\r\nSubject: " + subject + "\r\n"
				+ "MIME-Version: 1.0\r\nContent-Type: text/plain; charset=us-ascii\r\n\r\n" + body + "\r\n", senderIP, mailFrom, spamScore)
		{
		}

		/// <summary>The mail of the given header and body lines, read as the engine reads mails for the filters.</summary>
		public FilterTransaction(string eml, string senderIP, string mailFrom, uint spamScore)
		{
			_mail = new CoreMailInstantiator().Create(Encoding.ASCII.GetBytes("Message-ID: <" + Guid.NewGuid().ToString("N") + "@example.org>\r\n" + eml));
			_mail.SenderIPAddress = IPAddress.Parse(senderIP);
			_senderData = new MailFilterSenderData(_mail.SenderIPAddress, "mail.example.org", mailFrom);
			_spamScore = spamScore;
		}

		public MailFilterCacheFilterResultEnum CacheFilterResult { get; set; }
		public MailFilterResponseEnum TransactionState { get { return MailFilterResponseEnum.Accepted; } }
		public uint TransactionSpamScore { get { return _spamScore; } }
		public IMailFilterResult FilterResult { get { return _result; } }
		public IPluginMail Mail { get { return _mail; } }
		public ReadOnlyCollection<string> MailTo { get { return new ReadOnlyCollection<string>(new[] { "bob@example.net" }); } }
		public string MailFrom { get { return _senderData.MailFrom.EmailAddress; } }
		public IPluginUser User { get { return null; } }
		public IPAddress SenderIPAddress { get { return _mail.SenderIPAddress; } }
		public MailDirectionEnum MailDirection { get { return MailDirectionEnum.Inbound; } }
		public long TransactionID { get { return 1; } }
		public IMailFilterUserSettings MailFilterUserSettings { get { return null; } }
		public MailFilterSettingsTypeEnum[] MailFilterSettingsOrder { get { return new[] { MailFilterSettingsTypeEnum.Global }; } }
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
