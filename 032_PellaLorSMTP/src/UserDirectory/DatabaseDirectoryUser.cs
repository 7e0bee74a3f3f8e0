/*
 * A directory user kept in the service's own database, adding a stored password value to the base
 * User data. ValidatePassword hashes a candidate with SHA-256 and compares it to that value, so
 * Password must hold the hash, not the plain text. Both the full constructor and Clone go through
 * Populate. Serialization writes the password after the base fields, and reading takes it back in
 * the same order.
 */
using System;

using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Security;
using PellaLor.Common.UserDirectory;

namespace PellaLor.SMTP.UserDirectory;

[Serializable]
public sealed class DatabaseDirectoryUser : User, IDatabaseDirectoryUser
{
	/// <summary>
	/// Null until Populate, the Password setter or deserialization fills it.
	/// </summary>
	private string _password = null;

	#region Constructors

	public DatabaseDirectoryUser(Guid    uniqueID,           string           username,           string        name,
	                             string  password,           string           primarySMTPAddress,
	                             string[] secondarySMTPAddresses,               Guid             usergroupID,
	                             UserStateEnum userState, UserTypeEnum userType, Guid policyGUID, Guid userConfigurationPolicyGUID, int languageID, SecurityTypeEnum securityType): base()
	{
		Populate(uniqueID, username, name, password, primarySMTPAddress, secondarySMTPAddresses, usergroupID,
		         userState, userType, policyGUID, userConfigurationPolicyGUID, languageID, securityType);
	}

	/// <summary>
	/// An empty user, which the store fills (Populate) when it reads the user.
	/// </summary>
	public DatabaseDirectoryUser()
	{
	}

	internal DatabaseDirectoryUser(System.Runtime.Serialization.SerializationInfo info,
	                               System.Runtime.Serialization.StreamingContext context) : base(info,context)
	{
	}

	#endregion Constructors

	/// <summary>
	/// Passes everything but the password to the base overload, then sets the field directly,
	/// bypassing the Password setter and its SetUpdateFlag call.
	/// </summary>
	public void Populate(Guid    uniqueID,           string           username,           string        name,
	                     string  password,           string           primarySMTPAddress,
	                     string[] secondarySMTPAddresses, Guid usergroupID,
	                     UserStateEnum userState, UserTypeEnum userType, Guid policyGUID, Guid userConfigurationPolicyGUID, int languageID, SecurityTypeEnum securityType)
	{
		Populate(uniqueID, username, name, primarySMTPAddress, secondarySMTPAddresses, usergroupID, userState,
		         userType, policyGUID, userConfigurationPolicyGUID, languageID, securityType);

		_password = password;
	}

#region Properties

	public string Password
	{
		get
		{
			return _password;
		}
		set
		{
			// Setting the property marks the user as changed through SetUpdateFlag.
			_password = value;
			SetUpdateFlag();
		}
	}

	public override UserDirectoryTypeEnum UserDirectoryType
	{
		get
		{
			return UserDirectoryTypeEnum.DatabaseDirectory;
		}
	}
#endregion Properties

#region Methods

	/// <summary>
	/// Returns true only when the stored value equals the SHA-256 hash of the given text; with a
	/// null stored value it returns false for any string the hash returns.
	/// </summary>
	public bool ValidatePassword(string password)
	{
		return Password == Hashing.SHA256Hash(password);
	}

	public override void DeserializeObjectData(SerializationReader reader)
	{
		base.DeserializeObjectData(reader);

		// Must come after the base fields, mirroring the order SerializeObjectData writes them in.
		_password = reader.ReadString();
	}

	public override void SerializeObjectData(SerializationWriter writer)
	{
		base.SerializeObjectData(writer);

		writer.Write(_password);
	}

#endregion Methods

#region ICloneable implementation

	public override Common.Plugin.v1.UserDirectory.IPluginUser Clone()
	{
		Guid   uniqueID = UniqueID;
		string username = Username;
		string name = Name;
		string password = Password;
		string primarySMTPAddress = PrimarySMTPAddress;
		// The secondary addresses are copied into a new array, so changing the clone's array
		// leaves this user's array alone.
		string[] secondarySMTPAddresses = new string[SecondarySMTPAddresses.Length];
		Array.Copy(SecondarySMTPAddresses, secondarySMTPAddresses, secondarySMTPAddresses.Length);
		Guid usergroupID = UsergroupID;

		UserStateEnum userState = UserState;
		UserTypeEnum userType = UserType;
		Guid policyGUID = PolicyGUID;
		Guid userConfigurationPolicyGUID = UserConfigurationPolicyGUID;
		int languageID = LanguageID;
		SecurityTypeEnum securityType = SecurityType;

		return new DatabaseDirectoryUser(uniqueID, username, name, password, primarySMTPAddress,
		                                 secondarySMTPAddresses,
		                                 usergroupID, userState, userType, policyGUID,  userConfigurationPolicyGUID, languageID, securityType);
	}
#endregion
}
