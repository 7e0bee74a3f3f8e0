/*
 * Stores Active Directory connection settings and persists them in a versioned binary layout.
 * These are the credentials, domain, server, the autodetect and trusted-domain flags,
 * organizational units, a cache timeout and a group list. SerializeObjectDataCallback writes the
 * fields in a fixed order and runs each credential string through EncryptValue.
 * DeserializeObjectDataCallback reads them back in that same order, decrypting, and picks its
 * branch from the stored version number. Version 2 data carries the autodetect flag after the
 * server; version 1 data does not, so that flag keeps its initial value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;

using PellaLor.Common.Plugin.v1;

namespace PellaLor.Enterprise.UserDirectory.ActiveDirectory
{
	[Serializable]
	internal class EnterpriseActiveDirectoryUserDirectorySettings : Settings, IEnterpriseUserDirectorySettings
	{
		#region Instance Variables (11)

		/// <summary>
		/// Returned by Version, and the reader branches on it, so any change to the written order
		/// needs a new number and a matching read branch.
		/// </summary>
		private const uint VERSION = 2;

		internal const bool DEFAULT_LOOKUP_TRUSTED_DOMAINS = false;
		private bool _lookupTrustedDomains = false;

		private List<PellaLor.Common.UserDirectory.LDAP.ActiveDirectoryUnitInformation> _organizationalUnits = new List<PellaLor.Common.UserDirectory.LDAP.ActiveDirectoryUnitInformation>(0);
		private List<EnterpriseActiveDirectoryGroup> _groupList = new List<EnterpriseActiveDirectoryGroup>(0);

		/// <summary>
		/// Holds 10800 (180 * 60). It is also the value restored when reading the lists or timeout
		/// fails.
		/// </summary>
		private const int DEFAULT_CACHE_TIMEOUT_MINUTES = 180 * 60;
		private int _cacheTimeoutMinutes = DEFAULT_CACHE_TIMEOUT_MINUTES;

		private string _username = string.Empty;
		private string _password = string.Empty;
		private string _domain = string.Empty;
		private string _server = string.Empty;

		private const bool DEFAULT_AUTODETECT_SETTINGS = true;
		private bool _autodetect = DEFAULT_AUTODETECT_SETTINGS;

		#endregion Instance Variables

		#region Constructors (2)

		public EnterpriseActiveDirectoryUserDirectorySettings()
			: base()
		{
		}

		protected EnterpriseActiveDirectoryUserDirectorySettings(
			SerializationInfo info,
			StreamingContext context
			)
			: base(info, context)
		{
		}

		#endregion Constructors


		#region Static Methods (2)

		/// <summary>
		/// Null or empty input maps to an empty string without calling the cipher, so empty
		/// credentials round-trip as empty strings.
		/// </summary>
		private static string EncryptValue(
			string value
			)
		{
			if(string.IsNullOrEmpty(value) == true)
				return string.Empty;

			return PellaLor.Common.Security.Cryptography.PublicKeyEncryptString(value);
		}

		private static string DecryptValue(
			string value
			)
		{
			if(string.IsNullOrEmpty(value) == true)
				return string.Empty;

			return PellaLor.Common.Security.Cryptography.PublicKeyDecryptString(value);
		}

		#endregion Static Methods

		#region Overrides (3)

		/// <summary>
		/// Any version other than 1 or 2 reads nothing and leaves every field at its current value.
		/// </summary>
		public override void DeserializeObjectDataCallback(
			PellaLor.Common.IO.Serialization.SerializationReaderProxy reader,
			uint version)
		{
			// NOTE: Do not ever change this function, other then to add _new_ variables, to make it backward capatible
			if(version == VERSION)
			{
				_lookupTrustedDomains = reader.ReadBoolean(false);

				_username = DecryptValue(reader.ReadString(string.Empty));
				_password = DecryptValue(reader.ReadString(string.Empty));
				_domain = DecryptValue(reader.ReadString(string.Empty));
				_server = DecryptValue(reader.ReadString(string.Empty));
				_autodetect = reader.ReadBoolean(DEFAULT_AUTODETECT_SETTINGS);

				// The flags and credentials are read outside the try, so a failure there
				// propagates to the caller. A failure while reading the lists or the timeout is
				// absorbed by the catch instead.
				try
				{
					// Both lists are nulled first so the catch can tell which one was never
					// rebuilt. A list that was already created is kept even if it is only partly
					// filled.
					_organizationalUnits = null;
					_groupList = null;

					int count = reader.ReadInt32(0);
					_organizationalUnits = new List<PellaLor.Common.UserDirectory.LDAP.ActiveDirectoryUnitInformation>(count);
					// Entries that do not read as the expected type are skipped, so the list can
					// end up shorter than count.
					for(int i = 0; i != count; ++i)
					{
						PellaLor.Common.UserDirectory.LDAP.ActiveDirectoryUnitInformation test = reader.ReadObject(null) as PellaLor.Common.UserDirectory.LDAP.ActiveDirectoryUnitInformation;
						if(test != null)
							_organizationalUnits.Add(test);
					}

					// The timeout sits between the two lists in the stream, matching the order
					// SerializeObjectDataCallback uses.
					_cacheTimeoutMinutes = reader.ReadInt32(DEFAULT_CACHE_TIMEOUT_MINUTES);

					count = reader.ReadInt32(0);
					_groupList = new List<EnterpriseActiveDirectoryGroup>(count);
					for(int i = 0; i != count; ++i)
					{
						EnterpriseActiveDirectoryGroup test = reader.ReadObject() as EnterpriseActiveDirectoryGroup;
						if(test != null)
							_groupList.Add(test);
					}

				}
				catch(Exception)
				{
					// Any failure resets the timeout to 10800, even if it had been read
					// successfully, and guarantees neither list is left null.
					_cacheTimeoutMinutes = DEFAULT_CACHE_TIMEOUT_MINUTES;

					if(_organizationalUnits == null)
						_organizationalUnits = new List<PellaLor.Common.UserDirectory.LDAP.ActiveDirectoryUnitInformation>(0);

					if(_groupList == null)
						_groupList = new List<EnterpriseActiveDirectoryGroup>(0);
				}
			}
			else if(version == 1)
			{
				// The version 1 layout is the same as version 2 except that it has no autodetect
				// flag after the server, so _autodetect keeps its initial value of true.
				_lookupTrustedDomains = reader.ReadBoolean(false);

				_username = DecryptValue(reader.ReadString(string.Empty));
				_password = DecryptValue(reader.ReadString(string.Empty));
				_domain = DecryptValue(reader.ReadString(string.Empty));
				_server = DecryptValue(reader.ReadString(string.Empty));

				try
				{
					_organizationalUnits = null;
					_groupList = null;

					int count = reader.ReadInt32(0);
					_organizationalUnits = new List<PellaLor.Common.UserDirectory.LDAP.ActiveDirectoryUnitInformation>(count);
					for(int i = 0; i != count; ++i)
					{
						PellaLor.Common.UserDirectory.LDAP.ActiveDirectoryUnitInformation test = reader.ReadObject(null) as PellaLor.Common.UserDirectory.LDAP.ActiveDirectoryUnitInformation;
						if(test != null)
							_organizationalUnits.Add(test);
					}

					_cacheTimeoutMinutes = reader.ReadInt32(DEFAULT_CACHE_TIMEOUT_MINUTES);

					count = reader.ReadInt32(0);
					_groupList = new List<EnterpriseActiveDirectoryGroup>(count);
					for(int i = 0; i != count; ++i)
					{
						EnterpriseActiveDirectoryGroup test = reader.ReadObject() as EnterpriseActiveDirectoryGroup;
						if(test != null)
							_groupList.Add(test);
					}

				}
				catch(Exception)
				{
					_cacheTimeoutMinutes = DEFAULT_CACHE_TIMEOUT_MINUTES;

					if(_organizationalUnits == null)
						_organizationalUnits = new List<PellaLor.Common.UserDirectory.LDAP.ActiveDirectoryUnitInformation>(0);

					if(_groupList == null)
						_groupList = new List<EnterpriseActiveDirectoryGroup>(0);
				}
			}
		}

		/// <summary>
		/// Always writes the version 2 layout, in this order: trusted flag, four encrypted strings,
		/// autodetect flag, unit count and units, timeout, group count and groups. It must stay in
		/// step with the version 2 read branch.
		/// </summary>
		public override void SerializeObjectDataCallback(
			PellaLor.Common.IO.Serialization.SerializationWriter writer)
		{
			writer.Write(_lookupTrustedDomains);

			writer.Write(EncryptValue(_username));
			writer.Write(EncryptValue(_password));
			writer.Write(EncryptValue(_domain));
			writer.Write(EncryptValue(_server));
			writer.Write(_autodetect);

			// The count is written ahead of the items so the reader knows how many objects to read
			// back.
			int count = _organizationalUnits.Count;
			writer.Write(count);
			foreach(PellaLor.Common.UserDirectory.LDAP.ActiveDirectoryUnitInformation iter in _organizationalUnits)
				writer.WriteObject(iter);

			writer.Write(_cacheTimeoutMinutes);

			count = _groupList.Count;
			writer.Write(count);
			foreach(EnterpriseActiveDirectoryGroup iter in _groupList)
				writer.WriteObject(iter);
		}

		public override uint Version
		{
			get { return VERSION; }
		}

		#endregion Overrides

		#region Properties (9)

		public bool AutoDetectSettings
		{
			get { return _autodetect; }
			set { _autodetect = value; }
		}

		public int CacheTimeoutMinutes
		{
			get { return _cacheTimeoutMinutes; }
			set { _cacheTimeoutMinutes = value; }
		}

		public bool LookupTrustedDomains
		{
			get { return _lookupTrustedDomains; }
			set { _lookupTrustedDomains = value; }
		}

		public List<PellaLor.Common.UserDirectory.LDAP.ActiveDirectoryUnitInformation> OrganizationalUnits
		{
			get { return _organizationalUnits; }
			set { _organizationalUnits = value; }
		}

		public List<EnterpriseActiveDirectoryGroup> ActiveDirectoryGroups
		{
			get { return _groupList; }
			set { _groupList = value; }
		}

		public string Server
		{
			get { return _server; }
			set { _server = value; }
		}

		public string Username
		{
			get { return _username; }
			set { _username = value; }
		}

		/// <summary>
		/// The password is held decrypted in memory; only its serialized form passes through
		/// EncryptValue.
		/// </summary>
		public string Password
		{
			get { return _password; }
			set { _password = value; }
		}

		public string Domain
		{
			get { return _domain; }
			set { _domain = value; }
		}

		#endregion Properties
	}
}
