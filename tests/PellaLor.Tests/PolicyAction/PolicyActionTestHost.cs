using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy;
using PellaLor.Common.UserDirectory;

namespace PellaLor.Tests.PolicyAction
{
	/// <summary>
	/// What the rule tests hand a policy action they apply directly (the jobs run through the engine's harness): a plug-in
	/// host over one usergroup that records the mails the actions give it to send, and a mail transaction with the filters'
	/// verdict.
	/// </summary>
	internal sealed class RecordingPluginHost : PluginHost
	{
		internal sealed class SentMail
		{
			public string[] To;
			public string Subject;
			public string Headers;
			public string HtmlBody;
		}

		public readonly List<SentMail> Sent = new List<SentMail>();

		public readonly TestUsergroup Usergroup = new TestUsergroup();

		public readonly PluginUserList Users = new PluginUserList();

		/// <summary>The plug-in services the host hands plug-in method calls to, as the engine's host does.</summary>
		public PluginServiceManager Services;

		public override bool HasValidLicense
		{
			get { return true; }
		}

		public override bool ValidateProductKey(string productKey, int languageID, out string processResult)
		{
			processResult = null;
			return false;
		}

		public override IPluginUsergroupList UsergroupList
		{
			get { return new TestUsergroupList(Usergroup); }
		}

		public override PluginUserList GetUserList()
		{
			return Users;
		}

		public override PluginUserList GetUserList(Guid usergroupID)
		{
			return Users.GetUsergroupUsers(usergroupID);
		}

		public override IPluginUser GetUser(Guid uniqueUserID)
		{
			return null;
		}

		public override IPluginUser GetUser(string smtpAddress)
		{
			return null;
		}

		private bool Record(PluginHostCallbackProcessingTypeEnum processType, string from, string[] to, IPluginMail mail)
		{
			Sent.Add(new SentMail
			{
				To = to,
				Subject = mail.Subject,
				Headers = mail.AllHeaders.GetAsText(),
				HtmlBody = mail.HtmlBody
			});
			return true;
		}

		public override bool SendMail(PluginHostCallbackProcessingTypeEnum processType, string fromEmailAddress, string toEmailAddress, IPluginMail mail,
			PellaLor.Common.Policy.PolicyAction.IPolicyActionPostProcessingEmailManipulationHandler sender)
		{
			return Record(processType, fromEmailAddress, new[] { toEmailAddress }, mail);
		}

		public override bool SendMail(PluginHostCallbackProcessingTypeEnum processType, string fromEmailAddress, string[] toEmailAddresses, IPluginMail mail,
			PellaLor.Common.Policy.PolicyAction.IPolicyActionPostProcessingEmailManipulationHandler sender)
		{
			return Record(processType, fromEmailAddress, toEmailAddresses, mail);
		}

		public override bool SendMail<TSETTINGS>(PluginHostCallbackProcessingTypeEnum processType, string fromEmailAddress, string toEmailAddress, Stream mailStream, IPlugin<TSETTINGS> sender)
		{
			using (PluginMail mail = new PluginMail(mailStream))
			{
				return Record(processType, fromEmailAddress, new[] { toEmailAddress }, mail);
			}
		}

		public override bool SendMail<TSETTINGS>(PluginHostCallbackProcessingTypeEnum processType, string fromEmailAddress, string toEmailAddress, IPluginMail mail, IPlugin<TSETTINGS> sender)
		{
			return Record(processType, fromEmailAddress, new[] { toEmailAddress }, mail);
		}

		public override bool SendMail<TSETTINGS>(PluginHostCallbackProcessingTypeEnum processType, string fromEmailAddress, string[] toEmailAddresses, Stream mailStream, IPlugin<TSETTINGS> sender)
		{
			using (PluginMail mail = new PluginMail(mailStream))
			{
				return Record(processType, fromEmailAddress, toEmailAddresses, mail);
			}
		}

		public override bool SendMail<TSETTINGS>(PluginHostCallbackProcessingTypeEnum processType, string fromEmailAddress, string[] toEmailAddresses, IPluginMail mail, IPlugin<TSETTINGS> sender)
		{
			return Record(processType, fromEmailAddress, toEmailAddresses, mail);
		}

		public override bool ValidateMailboxCredentials<TSETTINGS>(string login, string password, IPlugin<TSETTINGS> sender)
		{
			return false;
		}

		public override object PluginMethodInvocation(Guid moduleGUID, string methodName, object[] parameters, bool returnValueExpected)
		{
			IPluginService service = Services == null ? null : Services.GetPluginService(moduleGUID);
			if (service == null)
			{
				throw new MissingMethodException(moduleGUID.ToString(), methodName);
			}
			return service.PluginMethodInvocation(methodName, parameters, returnValueExpected);
		}
	}

	/// <summary>
	/// The mail formatter the engine registers (its own waits for the product's font resources): a plain HTML mail.
	/// </summary>
	internal sealed class TestSolutionEmailFormatter : ISolutionEmailFormatter
	{
		public SingletonDisposeStrategyEnum DisposeStrategy { get { return default(SingletonDisposeStrategyEnum); } }
		public ISolutionEmailStyleInformation StyleInformation { get { throw new NotSupportedException(); } }

		public IPluginMail CreateSolutionEmail(string html, bool embedContentInTable = false, string title = null)
		{
			return new PluginMail(Encoding.UTF8.GetBytes("MIME-Version: 1.0\r\nContent-Type: text/html; charset=utf-8\r\n\r\n" + html + "\r\n"));
		}

		public string AddTransparentGifAttachment(IPluginMail mail) { throw new NotSupportedException(); }
		public void FormatSolutionHtmlBody(IPluginMail mail, IASCIIStringBuffer html, bool embedContentInTable = false) { throw new NotSupportedException(); }
		public void FormatSolutionHtmlBody(IPluginMail mail, StringBuilder html, bool embedContentInTable = false) { throw new NotSupportedException(); }
		public void FormatSolutionHtmlBody(IPluginMail mail, string html, bool embedContentInTable = false) { throw new NotSupportedException(); }
		public IPluginMail CreateSolutionEmail(bool embedContentInTable = false, string title = null) { throw new NotSupportedException(); }
		public IPluginMail CreateSolutionEmail(StringBuilder html, bool embedContentInTable = false, string title = null) { return CreateSolutionEmail(html.ToString(), embedContentInTable, title); }
		public IPluginMail CreateSolutionEmail<TMAIL>(StringBuilder html, bool embedContentInTable = false, string title = null) where TMAIL : PluginMail { throw new NotSupportedException(); }
		public IPluginMail CreateSolutionEmail<TMAIL>(string html = null, bool embedContentInTable = false, string title = null) where TMAIL : PluginMail { throw new NotSupportedException(); }

		public void Dispose()
		{
		}
	}

	internal sealed class TestUsergroup : IPluginUsergroup
	{
		public Guid UsergroupID { get; } = Guid.NewGuid();
		public string Name { get { return "example.org"; } }
		public int DefaultLanguageID { get { return 1033; } }
		public string AdministrationModuleAddress { get { return "http://127.0.0.1"; } }
		public int AdministrationModulePort { get { return 8080; } }
		public string SystemFromAddress { get { return "postmaster@example.org"; } }
		public TimeZoneTypeEnum TimeZoneType { get { return default(TimeZoneTypeEnum); } }
	}

	internal sealed class TestUsergroupList : FastSerializableObject, IPluginUsergroupList
	{
		private readonly IPluginUsergroup _usergroup;

		public TestUsergroupList(IPluginUsergroup usergroup)
		{
			_usergroup = usergroup;
		}

		public uint Version { get { return 1; } }
		public int Count { get { return 1; } }

		public IPluginUsergroup GetUsergroup(Guid usergroupID)
		{
			return usergroupID == _usergroup.UsergroupID ? _usergroup : null;
		}

		public IEnumerator<IPluginUsergroup> GetEnumerator()
		{
			yield return _usergroup;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public override void SerializeObjectData(SerializationWriter writer)
		{
		}

		public override void DeserializeObjectData(SerializationReader reader)
		{
		}
	}

	internal sealed class TestUser : IPluginUser
	{
		public TestUser(string address, Guid usergroupID)
		{
			PrimarySMTPAddress = address;
			UsergroupID = usergroupID;
		}

		public Guid UniqueID { get; } = Guid.NewGuid();
		public string Name { get { return PrimarySMTPAddress; } }
		public UserTypeEnum UserType { get { return UserTypeEnum.User; } }
		public string PrimarySMTPAddress { get; }
		public string[] SecondarySMTPAddresses { get { return new string[0]; } }
		public string Username { get { return PrimarySMTPAddress; } }
		public UserStateEnum UserState { get { return UserStateEnum.FilterEnabled; } }
		public SecurityTypeEnum SecurityType { get { return SecurityTypeEnum.User; } }
		public int LanguageID { get { return 1033; } }
		public Guid PolicyGUID { get; } = Guid.NewGuid();
		public Guid UserConfigurationPolicyGUID { get { return PolicyGUID; } }
		public Guid UsergroupID { get; }

		public bool Equals(IPluginUser other)
		{
			return other != null && other.UniqueID == UniqueID;
		}

		public IPluginUser Clone()
		{
			return this;
		}
	}

	internal sealed class TestFilterResult : ReferenceCounter, IMailFilterResult
	{
		public uint Score { get; set; }
		public MailFilterResponseEnum Result { get; set; }
		public string Reason { get; set; }
		public Guid ReasonFilterGUID { get; set; }
		public ReferenceCountedObjectList<MailHeaderItem> MailHeaders { get; } = new ReferenceCountedObjectList<MailHeaderItem>();
		public DateTime RetryTime { get; set; }
		public MailFilterEmailManipulationHandler EmailManipulationHandler { get; set; }

		protected override void DisposeReference(bool disposing)
		{
		}
	}

	internal sealed class TestTransaction : ReferenceCounter, IMailTransaction
	{
		private IPluginMail _mail;

		public TestTransaction(IPluginMail mail, MailFilterResponseEnum verdict, string reason, params string[] mailTo)
		{
			_mail = mail;
			FilterResult = new TestFilterResult { Result = verdict, Reason = reason };
			MailTo = new List<string>(mailTo);
		}

		public ReferenceCountedObjectList<MailHeaderItem> FilterResultMailHeaders { get; } = new ReferenceCountedObjectList<MailHeaderItem>();
		public IMailFilterResult FilterResult { get; set; }
		public IPluginMail Mail { get { return _mail; } }
		public List<string> MailTo { get; }

		public void SetMail(IPluginMail mail)
		{
			_mail = mail;
		}

		protected override void DisposeReference(bool disposing)
		{
			_mail.Dispose();
		}
	}
}
