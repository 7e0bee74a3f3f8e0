using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.UserDirectory;

namespace PellaLor.Tests.Pop3Greylist
{
	/// <summary>
	/// The engine's side of the plug-in host for the tests: one usergroup with one user; the mails
	/// that plug-ins send and the errors they publish are recorded.
	/// </summary>
	internal sealed class RecordingPluginHost : PluginHost
	{
		public static readonly Guid UsergroupID = new Guid("{0E3A7B52-5C1D-4F7B-9C55-7A1B2C3D4E01}");
		public const string SystemFromAddress = "postmaster@local.example";

		private readonly TestUser _user;
		private readonly TestUsergroupList _usergroups = new TestUsergroupList();

		public RecordingPluginHost(Guid uniqueUserID, string primarySMTPAddress)
		{
			_user = new TestUser(uniqueUserID, primarySMTPAddress);
		}

		/// <summary>Sender, recipients and the text of each mail sent.</summary>
		public readonly List<Tuple<string, string[], string>> Mails = new List<Tuple<string, string[], string>>();

		public readonly List<Exception> Errors = new List<Exception>();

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
			get { return _usergroups; }
		}

		public override PluginUserList GetUserList()
		{
			return new PluginUserList(new IPluginUser[] { _user });
		}

		public override PluginUserList GetUserList(Guid usergroupID)
		{
			return GetUserList();
		}

		public override IPluginUser GetUser(Guid uniqueUserID)
		{
			return uniqueUserID == _user.UniqueID ? _user : null;
		}

		public override IPluginUser GetUser(string smtpAddress)
		{
			return Functions.StringCompareIgnoreCase(smtpAddress, _user.PrimarySMTPAddress) ? _user : null;
		}

		private bool Record(string from, string[] to, byte[] mail)
		{
			lock (Mails)
			{
				Mails.Add(Tuple.Create(from, to, Encoding.ASCII.GetString(mail)));
			}
			return true;
		}

		public override bool SendMail(PluginHostCallbackProcessingTypeEnum processType, string fromEmailAddress, string toEmailAddress, IPluginMail mail, IPolicyActionPostProcessingEmailManipulationHandler sender)
		{
			return Record(fromEmailAddress, new string[] { toEmailAddress }, mail.GetMailBytes());
		}

		public override bool SendMail(PluginHostCallbackProcessingTypeEnum processType, string fromEmailAddress, string[] toEmailAddresses, IPluginMail mail, IPolicyActionPostProcessingEmailManipulationHandler sender)
		{
			return Record(fromEmailAddress, toEmailAddresses, mail.GetMailBytes());
		}

		public override bool SendMail<TSETTINGS>(PluginHostCallbackProcessingTypeEnum processType, string fromEmailAddress, string toEmailAddress, Stream mailStream, IPlugin<TSETTINGS> sender)
		{
			return Record(fromEmailAddress, new string[] { toEmailAddress }, new BinaryReader(mailStream).ReadBytes((int) mailStream.Length));
		}

		public override bool SendMail<TSETTINGS>(PluginHostCallbackProcessingTypeEnum processType, string fromEmailAddress, string toEmailAddress, IPluginMail mail, IPlugin<TSETTINGS> sender)
		{
			return Record(fromEmailAddress, new string[] { toEmailAddress }, mail.GetMailBytes());
		}

		public override bool SendMail<TSETTINGS>(PluginHostCallbackProcessingTypeEnum processType, string fromEmailAddress, string[] toEmailAddresses, Stream mailStream, IPlugin<TSETTINGS> sender)
		{
			return Record(fromEmailAddress, toEmailAddresses, new BinaryReader(mailStream).ReadBytes((int) mailStream.Length));
		}

		public override bool SendMail<TSETTINGS>(PluginHostCallbackProcessingTypeEnum processType, string fromEmailAddress, string[] toEmailAddresses, IPluginMail mail, IPlugin<TSETTINGS> sender)
		{
			return Record(fromEmailAddress, toEmailAddresses, mail.GetMailBytes());
		}

		public override bool ValidateMailboxCredentials<TSETTINGS>(string login, string password, IPlugin<TSETTINGS> sender)
		{
			return false;
		}

		public override void PublishToErrorLog<TSETTINGS>(IPlugin<TSETTINGS> sender, Exception exception, bool includeExtendedCallstack)
		{
			lock (Errors)
			{
				Errors.Add(exception);
			}
		}

		public override object PluginMethodInvocation(Guid moduleGUID, string methodName, object[] parameters, bool returnValueExpected)
		{
			throw new NotSupportedException();
		}

		internal sealed class TestUser : IPluginUser
		{
			private readonly Guid _uniqueID;
			private readonly string _address;

			public TestUser(Guid uniqueID, string address)
			{
				_uniqueID = uniqueID;
				_address = address;
			}

			public Guid UniqueID { get { return _uniqueID; } }
			public string Name { get { return _address; } }
			public UserTypeEnum UserType { get { return UserTypeEnum.User; } }
			public string PrimarySMTPAddress { get { return _address; } }
			public string[] SecondarySMTPAddresses { get { return new string[0]; } }
			public string Username { get { return _address; } }
			public UserStateEnum UserState { get { return UserStateEnum.FilterEnabled; } }
			public SecurityTypeEnum SecurityType { get { return default(SecurityTypeEnum); } }
			public int LanguageID { get { return 0; } }
			public Guid PolicyGUID { get { return Guid.Empty; } }
			public Guid UserConfigurationPolicyGUID { get { return Guid.Empty; } }
			public Guid UsergroupID { get { return RecordingPluginHost.UsergroupID; } }

			public bool Equals(IPluginUser other)
			{
				return other != null && other.UniqueID == _uniqueID;
			}

			public IPluginUser Clone()
			{
				return this;
			}
		}

		private sealed class TestUsergroup : IPluginUsergroup
		{
			public Guid UsergroupID { get { return RecordingPluginHost.UsergroupID; } }
			public string Name { get { return "Test"; } }
			public int DefaultLanguageID { get { return 0; } }
			public string AdministrationModuleAddress { get { return "127.0.0.1"; } }
			public int AdministrationModulePort { get { return 0; } }
			public string SystemFromAddress { get { return RecordingPluginHost.SystemFromAddress; } }
			public TimeZoneTypeEnum TimeZoneType { get { return default(TimeZoneTypeEnum); } }
		}

		[Serializable]
		private sealed class TestUsergroupList : Settings, IPluginUsergroupList
		{
			private readonly IPluginUsergroup _usergroup = new TestUsergroup();

			public override uint Version
			{
				get { return 1; }
			}

			public override void SerializeObjectDataCallback(PellaLor.Common.IO.Serialization.SerializationWriter writer)
			{
			}

			public IPluginUsergroup GetUsergroup(Guid usergroupID)
			{
				return usergroupID == RecordingPluginHost.UsergroupID ? _usergroup : null;
			}

			public int Count
			{
				get { return 1; }
			}

			public IEnumerator<IPluginUsergroup> GetEnumerator()
			{
				yield return _usergroup;
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
		}
	}
}
