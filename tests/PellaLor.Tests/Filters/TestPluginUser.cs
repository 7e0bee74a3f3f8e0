using System;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory;

namespace PellaLor.Tests.Filters
{
	/// <summary>
	/// The receiving or sending user of a mail, as the host's user directory hands it to the filters.
	/// </summary>
	internal sealed class TestPluginUser : IPluginUser
	{
		private readonly Guid _uniqueID;
		private readonly string _address;

		public TestPluginUser(Guid uniqueID, string address)
		{
			_uniqueID = uniqueID;
			_address = address;
		}

		public Guid UniqueID { get { return _uniqueID; } }
		public string Name { get { return _address; } }
		public UserTypeEnum UserType { get { return default(UserTypeEnum); } }
		public string PrimarySMTPAddress { get { return _address; } }
		public string[] SecondarySMTPAddresses { get { return new string[0]; } }
		public string Username { get { return _address; } }
		public UserStateEnum UserState { get { return default(UserStateEnum); } }
		public SecurityTypeEnum SecurityType { get { return default(SecurityTypeEnum); } }
		public int LanguageID { get { return 2057; } }
		public Guid PolicyGUID { get { return Guid.Empty; } }
		public Guid UserConfigurationPolicyGUID { get { return Guid.Empty; } }
		public Guid UsergroupID { get { return Guid.Empty; } }

		public bool Equals(IPluginUser other)
		{
			return other != null && other.UniqueID == _uniqueID;
		}

		public IPluginUser Clone()
		{
			return new TestPluginUser(_uniqueID, _address);
		}
	}
}
