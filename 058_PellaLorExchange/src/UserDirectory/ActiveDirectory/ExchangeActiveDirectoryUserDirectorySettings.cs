using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PellaLor.Common.Interop.Win32;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Platform;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory.LDAP;
using PellaLor.Enterprise.UserDirectory.ActiveDirectory;

namespace PellaLor.Exchange.UserDirectory.ActiveDirectory
{
	/// <summary>
	/// Represents Exchange user directory settings.
	/// These settings can be made by the end user using SEM.
	/// </summary>
	[Serializable]
	internal sealed class ExchangeActiveDirectoryUserDirectorySettings : EnterpriseActiveDirectoryUserDirectorySettings
	{
		#region constructors, initialization, deserialization

		/// <summary>
		/// Creates Active Directory user directory settings for Exchange.
		/// </summary>
		public ExchangeActiveDirectoryUserDirectorySettings()
			: base()
		{
		}

		/// <summary>
		/// Deserializes object of AD user directory settings.
		/// </summary>
		/// <param name="info">serialization info</param>
		/// <param name="context">streaming context</param>
		private ExchangeActiveDirectoryUserDirectorySettings(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
		#endregion
		#region implementation of PellaLor.Common.Data.Settings abstract class

		/// <expdoc />
		/// <exbugs />
		public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
		{
			//V2 version 2
			if (version == 2)
			{
				// The version 2 layout is: solution admin groups (count, then objects), usergroup
				// admin groups (count, then objects), a security byte, the base class version,
				// then the base data. It must match SerializeObjectDataCallback exactly.
				int count = reader.ReadInt32(0);
				_defaultSolutionAdminGroups = new List<EnterpriseActiveDirectoryGroup>(count);
				for (int i = 0; i != count; ++i)
				{
					// Null groups are skipped, so a list can come back shorter than the stored
					// count.
					EnterpriseActiveDirectoryGroup group = reader.ReadObject<EnterpriseActiveDirectoryGroup>();
					if (group != null)
					{
						_defaultSolutionAdminGroups.Add(group);
					}
				}
				count = reader.ReadInt32(0);
				_defaultUsergroupAdminGroups = new List<EnterpriseActiveDirectoryGroup>(count);
				for (int i = 0; i != count; ++i)
				{
					EnterpriseActiveDirectoryGroup group = reader.ReadObject<EnterpriseActiveDirectoryGroup>();
					if (group != null)
					{
						_defaultUsergroupAdminGroups.Add(group);
					}
				}

				// V2 version 2 - new property
				_defaultSecurityType = (SecurityTypeEnum)reader.ReadByte(DEFAULT_SECURITY_TYPE);

				// read version of EnterpriseActiveDirectoryUserDirectorySettings class
				uint enterpriseActiveDirectoryUserDirectorySettingsVersion = reader.ReadUInt32(base.Version);
				// The base class reads with the version stored in the stream, not its current
				// Version, so older base layouts still load.
				base.DeserializeObjectDataCallback(reader, enterpriseActiveDirectoryUserDirectorySettingsVersion);
			}
				//V2 version 1
			else if (version == 1)
			{
				int count = reader.ReadInt32(0);
				_defaultSolutionAdminGroups = new List<EnterpriseActiveDirectoryGroup>(count);
				for (int i = 0; i != count; ++i)
				{
					EnterpriseActiveDirectoryGroup group = reader.ReadObject<EnterpriseActiveDirectoryGroup>();
					if (group != null)
					{
						_defaultSolutionAdminGroups.Add(group);
					}
				}
				count = reader.ReadInt32(0);
				_defaultUsergroupAdminGroups = new List<EnterpriseActiveDirectoryGroup>(count);
				for (int i = 0; i != count; ++i)
				{
					EnterpriseActiveDirectoryGroup group = reader.ReadObject<EnterpriseActiveDirectoryGroup>();
					if (group != null)
					{
						_defaultUsergroupAdminGroups.Add(group);
					}
				}
				// read version of EnterpriseActiveDirectoryUserDirectorySettings class
				uint enterpriseActiveDirectoryUserDirectorySettingsVersion = reader.ReadUInt32(base.Version);
				base.DeserializeObjectDataCallback(reader, enterpriseActiveDirectoryUserDirectorySettingsVersion);
			}
		}

		/// <expdoc />
		/// <exbugs />
		public override void SerializeObjectDataCallback(SerializationWriter writer)
		{
			// allways serialize version of class we are saving here - remember to update constructor
			// when storing new members !!!

			int count = _defaultSolutionAdminGroups.Count;
			// Always writes the current version 2 layout, whatever version was read.
			writer.Write(count);
			for (int i = 0; i != count; ++i)
			{
				writer.WriteObject(_defaultSolutionAdminGroups[i]);
			}
			count = _defaultUsergroupAdminGroups.Count;
			writer.Write(count);
			for (int i = 0; i != count; ++i)
			{
				writer.WriteObject(_defaultUsergroupAdminGroups[i]);
			}

			// Stored as a byte, so SecurityTypeEnum values must fit 0-255 to survive a round trip.
			writer.Write((byte)_defaultSecurityType);

			// The base version is written ahead of its data so the reader can pass it to
			// base.DeserializeObjectDataCallback.
			writer.Write(base.Version);
			base.SerializeObjectDataCallback(writer);
		}
		#endregion
		/// <summary>
		/// Gets and sets default solution administrator groups
		/// </summary>
		public List<EnterpriseActiveDirectoryGroup> DefaultSolutionAdminGroups
		{
			get { return _defaultSolutionAdminGroups; }
			set { _defaultSolutionAdminGroups = value; }
		}

		/// <summary>
		/// Gets and sets default usergroup administrator groups
		/// </summary>
		public List<EnterpriseActiveDirectoryGroup> DefaultUsergroupAdminGroups
		{
			get { return _defaultUsergroupAdminGroups; }
			set { _defaultUsergroupAdminGroups = value; }
		}

		/// <summary>
		/// Gets and sets default connection security type to be used with domain controllers in trusted domains
		/// </summary>
		public SecurityTypeEnum DefaultSecurityType
		{
			get { return _defaultSecurityType; }
			set { _defaultSecurityType = value; }
		}

		/// <summary>
		/// Initializes settings during the first time application is loaded.
		/// </summary>
		internal void InitializeForFirstTimeUse()
		{
			// Enumerate potential administrator group names
			const string SOLUTION_ADMIN_GROUP_NAME = "PellaLor Solution Administrator Group";
			const string ADMIN_GROUP_NAME = "PellaLor Administration Group";
			const string USERGROUP_ADMIN_GROUP_NAME = "PellaLor Usergroup Administrator Group";

			// Query local group name for administrators, this is required to be language independent
			string administratorsDescription;
			// The builtin Administrators group is looked up by SID because its name differs
			// between system languages.
			string administratorSid;

			// Get the local admin SID and then the local group name
			// Then strip off any null off the end, this seems to be a bug in newer platforms, AD enumeration balks at the null 
			if (EnvironmentEx.GetWellKnownUserName(Win32Kernel.WELL_KNOWN_SID_TYPE.WinBuiltinAdministratorsSid, out administratorSid, out administratorsDescription)) 
			{
				// A trailing NUL in the name makes the directory group lookup fail, so the name is
				// cut at the first NUL.
				if (administratorsDescription.IndexOf('\0') != -1)
				{
					administratorsDescription = administratorsDescription.Substring(0,administratorsDescription.IndexOf('\0'));
				}
			}

			// Autodetect AD server with empty settings provided, then with PellaLor settings if not found
			ActiveDirectoryContextInformation adci;
			// With AutoDetectSettings, detection is tried with empty credentials first. The
			// configured Server/Username/Password/Domain are used only if that fails or
			// auto-detect is off.
			if ((AutoDetectSettings && ActiveDirectoryHelper.DetectActiveDirectoryServer(string.Empty, string.Empty, string.Empty, string.Empty, LookupTrustedDomains, out adci))
				|| ActiveDirectoryHelper.DetectActiveDirectoryServer(Server, Username, Password, Domain, LookupTrustedDomains, out adci))
			{
				ActiveDirectoryGroupObject group = null;

				// If the administrator description is available, find the inherent "builtin" admin group in this
				// domain and assign that as the default                                                             
				if (!string.IsNullOrEmpty(administratorsDescription))
				{
					// A group is added only if it exists; missing groups are skipped without
					// error, so the lists can stay empty.
					group = ActiveDirectoryHelper.GetGroup(administratorsDescription, adci);
					if (group != null)
					{
						_defaultSolutionAdminGroups.Add(
							new EnterpriseActiveDirectoryGroup(group.Name, group.ObjectGuid));
					}
				}

				// Look for the solution administrators group specified explicitly
				group = ActiveDirectoryHelper.GetGroup(SOLUTION_ADMIN_GROUP_NAME, adci);
				if (group != null)
				{
					_defaultSolutionAdminGroups.Add(
						new EnterpriseActiveDirectoryGroup(group.Name, group.ObjectGuid));
				}
				// Look for the administrators group specified explicitly
				group = ActiveDirectoryHelper.GetGroup(ADMIN_GROUP_NAME, adci);
				// This group also goes into the solution admin list, not a list of its own.
				if (group != null)
				{
					_defaultSolutionAdminGroups.Add(
						new EnterpriseActiveDirectoryGroup(group.Name, group.ObjectGuid));
				}
				// Look for the usergroup administrators group specified explicitly
				group = ActiveDirectoryHelper.GetGroup(USERGROUP_ADMIN_GROUP_NAME, adci);
				if (group != null)
				{
					_defaultUsergroupAdminGroups.Add(
						new EnterpriseActiveDirectoryGroup(group.Name, group.ObjectGuid));
				}
			}
		}

		/// <summary>
		/// Gets the versioin of this class.
		/// </summary>
		public override uint Version
		{
			get { return VERSION; }
		}

		#region private and data

		private const uint VERSION = 2;

		private List<EnterpriseActiveDirectoryGroup> _defaultSolutionAdminGroups = new List<EnterpriseActiveDirectoryGroup>(0);
		private List<EnterpriseActiveDirectoryGroup> _defaultUsergroupAdminGroups = new List<EnterpriseActiveDirectoryGroup>(0);
		/// <summary>
		/// 4 is the stored byte for settings saved before version 2; the cast has to give the
		/// intended SecurityTypeEnum member.
		/// </summary>
		private const byte DEFAULT_SECURITY_TYPE = 4; // Default value for settings before version 2
																					 // V2 version 2
		private SecurityTypeEnum _defaultSecurityType = SecurityTypeEnum.Negotiate;
		#endregion
	}
}
