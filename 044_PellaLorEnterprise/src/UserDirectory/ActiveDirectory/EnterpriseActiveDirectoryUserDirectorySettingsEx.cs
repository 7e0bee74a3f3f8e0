/*
 * Extends the Active Directory settings with default solution-admin and usergroup-admin group
 * lists and a default security type. When writing, it emits its own data first and then nests the
 * base settings' versioned data inside. The write order is both group lists, the security type as
 * one byte, the base layer's version number, and then the base data. When reading, this layer's
 * version selects the layout, and the embedded base version is handed on to the base reader.
 * InitializeForFirstTimeUse fills the two default lists by locating a directory server and looking
 * up well-known groups.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using PellaLor.Common.IO.Serialization;

using PellaLor.Common.Plugin.v1.UserDirectory;

using PellaLor.Common.UserDirectory.LDAP;

namespace PellaLor.Enterprise.UserDirectory.ActiveDirectory
{
	[Serializable]
	internal class EnterpriseActiveDirectoryUserDirectorySettingsEx : EnterpriseActiveDirectoryUserDirectorySettings
	{
		#region Instance Variables (3)

		private const uint VERSION = 2;

		/// <summary>
		/// Set by the constructors. A version 2 read overwrites it, while a version 1 read leaves
		/// it unchanged.
		/// </summary>
		private SecurityTypeEnum _defaultSecurityType;

		private List<EnterpriseActiveDirectoryGroup> _defaultSolutionAdminGroups = new List<EnterpriseActiveDirectoryGroup>(0);
		private List<EnterpriseActiveDirectoryGroup> _defaultUsergroupAdminGroups = new List<EnterpriseActiveDirectoryGroup>(0);

		#endregion Instance Variables

		#region Constructors (3)

		private EnterpriseActiveDirectoryUserDirectorySettingsEx()
			: base()
		{
		}

		protected EnterpriseActiveDirectoryUserDirectorySettingsEx(
			SecurityTypeEnum defaultSecurityType
			)
			: base()
		{
			_defaultSecurityType = defaultSecurityType;
		}

		protected EnterpriseActiveDirectoryUserDirectorySettingsEx(
			SecurityTypeEnum defaultSecurityType,
			SerializationInfo info,
			StreamingContext context
			)
			: base(info, context)
		{
			_defaultSecurityType = defaultSecurityType;
		}

		#endregion Constructors


		#region Overrides (3)

		/// <summary>
		/// Reads this layer's fields first and then delegates the remainder of the stream to the
		/// base class, mirroring the order used by SerializeObjectDataCallback.
		/// </summary>
		public override void DeserializeObjectDataCallback(
			PellaLor.Common.IO.Serialization.SerializationReaderProxy reader,
			uint version)
		{
			// NOTE: Do not ever change this function, other then to add _new_ variables, to make it backward capatible
			if(version == 2)
			{
				int count = reader.ReadInt32(0);
				_defaultSolutionAdminGroups = new List<EnterpriseActiveDirectoryGroup>(count);
				for(int i = 0; i != count; ++i)
				{
					EnterpriseActiveDirectoryGroup test = reader.ReadObject(null) as EnterpriseActiveDirectoryGroup;
					if(test != null)
						_defaultSolutionAdminGroups.Add(test);
				}

				count = reader.ReadInt32(0);
				_defaultUsergroupAdminGroups = new List<EnterpriseActiveDirectoryGroup>(count);
				for(int i = 0; i != count; ++i)
				{
					EnterpriseActiveDirectoryGroup test = reader.ReadObject(null) as EnterpriseActiveDirectoryGroup;
					if(test != null)
						_defaultUsergroupAdminGroups.Add(test);
				}
				
				// Version 2 adds this byte after the two lists. Version 1 data has no such byte,
				// so the value supplied to the constructor stays.
				_defaultSecurityType = (SecurityTypeEnum)reader.ReadByte((byte)_defaultSecurityType);

				// The base layer stores its own version number, so the base and extension formats
				// can change independently, and the base reader branches on this value.
				uint dse_version = reader.ReadUInt32(base.Version);
				base.DeserializeObjectDataCallback(reader, dse_version);
			}
			else if(version == 1)
			{
				int count = reader.ReadInt32(0);
				_defaultSolutionAdminGroups = new List<EnterpriseActiveDirectoryGroup>(count);
				for(int i = 0; i != count; ++i)
				{
					EnterpriseActiveDirectoryGroup test = reader.ReadObject(null) as EnterpriseActiveDirectoryGroup;
					if(test != null)
						_defaultSolutionAdminGroups.Add(test);
				}

				count = reader.ReadInt32(0);
				_defaultUsergroupAdminGroups = new List<EnterpriseActiveDirectoryGroup>(count);
				for(int i = 0; i != count; ++i)
				{
					EnterpriseActiveDirectoryGroup test = reader.ReadObject(null) as EnterpriseActiveDirectoryGroup;
					if(test != null)
						_defaultUsergroupAdminGroups.Add(test);
				}

				uint dse_version = reader.ReadUInt32(base.Version);
				base.DeserializeObjectDataCallback(reader, dse_version);
			}
			else
			{
				// With an unknown version no extension data is read and the same number goes
				// straight to the base reader, which reads nothing unless it is 1 or 2.
				System.Diagnostics.Debug.Assert(false, "Unknown EnterpriseActiveDirectoryUserDirectorySettingsEx version");
				base.DeserializeObjectDataCallback(reader, version);
			}
		}

		/// <summary>
		/// The write order must mirror the version 2 read branch: the two counted lists, the
		/// security type byte, the base version, then the base data.
		/// </summary>
		public override void SerializeObjectDataCallback(
			PellaLor.Common.IO.Serialization.SerializationWriter writer)
		{
			int count = _defaultSolutionAdminGroups.Count;
			writer.Write(count);
			for(int i = 0; i != count; ++i)
				writer.WriteObject(_defaultSolutionAdminGroups[i]);

			count = _defaultUsergroupAdminGroups.Count;
			writer.Write(count);
			for(int i = 0; i != count; ++i)
				writer.WriteObject(_defaultUsergroupAdminGroups[i]);

			writer.Write((byte)_defaultSecurityType);

			// base.Version calls the base property directly, so it writes the base layer's own
			// number (2) rather than this class's override.
			writer.Write(base.Version);
			base.SerializeObjectDataCallback(writer);
		}

		#endregion Overrides

		#region Methods (1)

		/// <summary>
		/// Appends any groups it finds to the default lists without checking for ones already
		/// present, so calling it twice adds the same groups again. If no directory server is
		/// detected, both lists are left unchanged.
		/// </summary>
		public void InitializeForFirstTimeUse()
		{
			// Look for potential admin groups
			string domainName;
			string computerName;
			if(PellaLor.Common.Platform.EnvironmentEx.GetWellKnownUserName(PellaLor.Common.Interop.Win32.Win32Kernel.WELL_KNOWN_SID_TYPE.WinBuiltinAdministratorsSid, out domainName, out computerName) == true)
			{
				// Everything from the first NUL character on is cut off; for example, "abc\0\0"
				// becomes "abc".
				int nullIndex = computerName.IndexOf("\0", StringComparison.Ordinal);
				if(nullIndex != -1)
					computerName = computerName.Substring(0, nullIndex);
			}

			PellaLor.Common.UserDirectory.LDAP.ActiveDirectoryContextInformation context;
			// Because of short-circuit evaluation, with autodetect on a detection using empty
			// credentials is tried first, and the configured server and credentials are tried only
			// if it fails. With autodetect off, only the configured values are used.
			if(
				(AutoDetectSettings == true && PellaLor.Common.UserDirectory.LDAP.ActiveDirectoryHelper.DetectActiveDirectoryServer(string.Empty, string.Empty, string.Empty, string.Empty, LookupTrustedDomains, out context) == true) ||
				PellaLor.Common.UserDirectory.LDAP.ActiveDirectoryHelper.DetectActiveDirectoryServer(this.Server, this.Username, this.Password, this.Domain, LookupTrustedDomains, out context) == true
				)
			{
				ActiveDirectoryGroupObject group = null;

				// The administrators group name obtained above becomes the first candidate for
				// solution admin, when it is non-empty.
				if(string.IsNullOrEmpty(computerName) == false)
				{
					group = PellaLor.Common.UserDirectory.LDAP.ActiveDirectoryHelper.GetGroup(computerName, context);
					if(group != null)
						_defaultSolutionAdminGroups.Add(new EnterpriseActiveDirectoryGroup(group.Name, group.ObjectGuid));
				}

				// Groups that are not found are skipped; each one found is added with its
				// directory name and GUID.
				group = PellaLor.Common.UserDirectory.LDAP.ActiveDirectoryHelper.GetGroup("PellaLor Solution Administrator Group", context);
				if(group != null)
					_defaultSolutionAdminGroups.Add(new EnterpriseActiveDirectoryGroup(group.Name, group.ObjectGuid));

				group = PellaLor.Common.UserDirectory.LDAP.ActiveDirectoryHelper.GetGroup("PellaLor Administration Group", context);
				if(group != null)
					_defaultSolutionAdminGroups.Add(new EnterpriseActiveDirectoryGroup(group.Name, group.ObjectGuid));

				// This is the only lookup that feeds the usergroup-admin list.
				group = PellaLor.Common.UserDirectory.LDAP.ActiveDirectoryHelper.GetGroup("PellaLor Usergroup Administrator Group", context);
				if(group != null)
					_defaultUsergroupAdminGroups.Add(new EnterpriseActiveDirectoryGroup(group.Name, group.ObjectGuid));
			}
		}

		#endregion Methods

		#region Properties (3)

		public List<EnterpriseActiveDirectoryGroup> DefaultSolutionAdminGroups
		{
			get { return _defaultSolutionAdminGroups; }
			set { _defaultSolutionAdminGroups = value; }
		}

		public List<EnterpriseActiveDirectoryGroup> DefaultUsergroupAdminGroups
		{
			get { return _defaultUsergroupAdminGroups; }
			set { _defaultUsergroupAdminGroups = value; }
		}

		public SecurityTypeEnum DefaultSecurityType
		{
			get { return _defaultSecurityType; }
			set { _defaultSecurityType = value; }
		}

		public override uint Version
		{
			get { return VERSION; }
		}

		#endregion Properties
	}
}
