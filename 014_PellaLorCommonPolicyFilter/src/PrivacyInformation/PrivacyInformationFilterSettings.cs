/*
 * Holds one filter configuration: the action to take on a match, the GUIDs of the selected credit
 * card and social security number validators, and a flag for hiding low-accuracy validators. The
 * configuration is persisted two ways. The binary form is versioned: SerializeObjectDataCallback
 * writes the version 3 layout, and DeserializeObjectDataCallback must read the fields back in
 * exactly that order. JSON uses named attributes. Validate, Clone and the cache-key method let the
 * host check, copy and key a configuration.
 */
using global::System;
using global::System.Collections;
using global::System.Collections.Generic;
using global::System.Runtime.Serialization;
using global::PellaLor.Common;
using global::PellaLor.Common.Plugin.v1.Client.Filter;
using global::System.Web.UI;
using global::System.IO;
using global::PellaLor.Common.Data;
using global::PellaLor.Common.IO.Serialization;
using global::System.Net;
using global::PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation {
[Serializable]
public sealed class PrivacyInformationFilterSettings : PellaLor.Common.Data.Settings, IMailFilterSettings {
	/// <summary>
	/// This is the layout SerializeObjectDataCallback writes. Raising it requires a matching new
	/// branch in DeserializeObjectDataCallback.
	/// </summary>
	private const global::System.UInt32 VERSION = 3;
	internal const int DEFAULT_FILTER_ORDER = 600;
	/// <summary>
	/// Used both as the initial field value and as the value passed to the reader when reading the
	/// flag, in both binary and JSON.
	/// </summary>
	private const bool DEFAULT_HIDE_LOW_ACCURACY = true;

	/// <summary>
	/// The numeric values are stored as a byte in both the binary and JSON forms, so renumbering
	/// them would change what stored settings mean.
	/// </summary>
	internal enum CleanTypeEnum {
		ReplaceContentWithSafeContent = 0,
		DeleteEmail = 1,
		LeaveEmailIntact = 2
	}
	
	private const CleanTypeEnum DEFAULT_CLEANTYPE = CleanTypeEnum.ReplaceContentWithSafeContent;
	internal const CleanTypeEnum DEFAULT_INBOUND_CLEANTYPE = CleanTypeEnum.LeaveEmailIntact;
	internal const CleanTypeEnum DEFAULT_INTERNAL_CLEANTYPE = CleanTypeEnum.ReplaceContentWithSafeContent;
	internal const CleanTypeEnum DEFAULT_OUTBOUND_CLEANTYPE = CleanTypeEnum.DeleteEmail;
	/// <summary>
	/// Until something assigns it, this holds 0, which is ReplaceContentWithSafeContent.
	/// </summary>
	private CleanTypeEnum _cleanType;
	/// <summary>
	/// Both lists start empty rather than null, so a new instance passes Validate.
	/// </summary>
	private List<Guid> _creditcardValidatorGuidList = new List<Guid>(0);
	private List<Guid> _socialSecurityNumberValidatorGuidList = new List<Guid>(0);
	private bool _hideLowAccuracy = DEFAULT_HIDE_LOW_ACCURACY;

	public PrivacyInformationFilterSettings() {
	}

	/// <summary>
	/// Private copy constructor behind Clone(). It takes all four fields from the source, and the
	/// lists go through CloneableHelper.Clone.
	/// </summary>
	private PrivacyInformationFilterSettings(PrivacyInformationFilterSettings clone) {
		_creditcardValidatorGuidList = CloneableHelper.Clone<Guid>(clone._creditcardValidatorGuidList);
		_socialSecurityNumberValidatorGuidList = CloneableHelper.Clone<Guid>(clone._socialSecurityNumberValidatorGuidList);
		_hideLowAccuracy = clone._hideLowAccuracy;
		_cleanType = clone._cleanType;
	}

	public PrivacyInformationFilterSettings(SerializationInfo info, StreamingContext context) : base(info, context) {
	}

	/// <summary>
	/// Reads each layout in its own branch. Version 1 holds only the two GUID lists, version 2 adds
	/// the hide flag, and version 3 adds the clean type byte. A field an older layout lacks keeps
	/// its initializer value: a version 1 record leaves _hideLowAccuracy true and _cleanType at
	/// ReplaceContentWithSafeContent. An unrecognized version reads nothing at all.
	/// </summary>
	public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, UInt32 version) {
		if (version == 3) {
			// Each list is stored as a count followed by that many GUIDs. A negative count makes
			// the List constructor throw ArgumentOutOfRangeException.
			int len = reader.ReadInt32(0);
			_creditcardValidatorGuidList = new List<Guid>(len);
			for (int i = 0; i != len; i++) {
				Guid guid = reader.ReadGuid(Guid.Empty);
				// Empty GUIDs are skipped, so the list can end up shorter than the stored count. A
				// count of 3 with one Guid.Empty yields 2 entries.
				if (!Object.Equals(guid, Guid.Empty)) {
					_creditcardValidatorGuidList.Add(guid);
				}
			}
			len = reader.ReadInt32(0);
			_socialSecurityNumberValidatorGuidList = new List<Guid>(len);
			for (int i = 0; i != len; i++) {
				Guid guid = reader.ReadGuid(Guid.Empty);
				if (!Object.Equals(guid, Guid.Empty)) {
					_socialSecurityNumberValidatorGuidList.Add(guid);
				}
			}
			_hideLowAccuracy = reader.ReadBoolean(DEFAULT_HIDE_LOW_ACCURACY);
			// The byte is cast without a range check, so an undefined value such as 7 is stored as
			// is and then fails Validate.
			_cleanType = (CleanTypeEnum)reader.ReadByte((byte)CleanTypeEnum.ReplaceContentWithSafeContent);
			return;
		}
		// Version 3 has already returned, so at this point only versions 2 and 1 are handled.
		if (version == 2) {
			int len = reader.ReadInt32(0);
			_creditcardValidatorGuidList = new List<Guid>(len);
			for (int i = 0; i != len; i++) {
				Guid guid = reader.ReadGuid(Guid.Empty);
				if (!Object.Equals(guid, Guid.Empty)) {
					_creditcardValidatorGuidList.Add(guid);
				}
			}
			len = reader.ReadInt32(0);
			_socialSecurityNumberValidatorGuidList = new List<Guid>(len);
			for (int i = 0; i != len; i++) {
				Guid guid = reader.ReadGuid(Guid.Empty);
				if (!Object.Equals(guid, Guid.Empty)) {
					_socialSecurityNumberValidatorGuidList.Add(guid);
				}
			}
			_hideLowAccuracy = reader.ReadBoolean(DEFAULT_HIDE_LOW_ACCURACY);
		} else if (version == 1) {
			int len = reader.ReadInt32(0);
			_creditcardValidatorGuidList = new List<Guid>(len);
			for (int i = 0; i != len; i++) {
				Guid guid = reader.ReadGuid(Guid.Empty);
				if (!Object.Equals(guid, Guid.Empty)) {
					_creditcardValidatorGuidList.Add(guid);
				}
			}
			len = reader.ReadInt32(0);
			_socialSecurityNumberValidatorGuidList = new List<Guid>(len);
			for (int i = 0; i != len; i++) {
				Guid guid = reader.ReadGuid(Guid.Empty);
				if (!Object.Equals(guid, Guid.Empty)) {
					_socialSecurityNumberValidatorGuidList.Add(guid);
				}
			}
		}
	}

	/// <summary>
	/// Always writes the version 3 layout, in the order the version 3 branch reads it: a count and
	/// its GUIDs for credit cards, a count and its GUIDs for social security numbers, the hide
	/// flag, then the clean type as one byte. The casts route the count, the flag and the byte
	/// through BinaryWriter's Write overloads.
	/// </summary>
	public override void SerializeObjectDataCallback(SerializationWriter writer) {
		int len = _creditcardValidatorGuidList.Count;
		((BinaryWriter)writer).Write(len);
		for (int i = 0; i != len; i++) {
			writer.Write(_creditcardValidatorGuidList[i]);
		}
		len = _socialSecurityNumberValidatorGuidList.Count;
		((BinaryWriter)writer).Write(len);
		for (int i = 0; i != len; i++) {
			writer.Write(_socialSecurityNumberValidatorGuidList[i]);
		}
		((BinaryWriter)writer).Write(_hideLowAccuracy);
		((BinaryWriter)writer).Write((byte)_cleanType);
	}

	public override System.UInt32 Version {
		get { return VERSION; }
	}

	/// <summary>
	/// Writes the same four values as named attributes, with the clean type as a byte. The
	/// attribute names must match those in JsonDeserialize.
	/// </summary>
	public void JsonSerialize(JsonWriter writer) {
		writer.Serialize(
			writer.CreateAttributeSerializer("CreditCardValidators", _creditcardValidatorGuidList, true),
			writer.CreateAttributeSerializer("SocialSecurityNumberValidators", _socialSecurityNumberValidatorGuidList, true),
			writer.CreateAttributeSerializer("HideLowAccuracy", _hideLowAccuracy, true),
			writer.CreateAttributeSerializer("CleanType", (Byte)_cleanType, true));
	}

	/// <summary>
	/// The third argument to each deserializer is the default supplied for that attribute. Unlike
	/// the binary path, this path does not drop Guid.Empty entries from the lists.
	/// </summary>
	public void JsonDeserialize(JsonReader reader) {
		reader.Deserialize(
			reader.CreateAttributeDeserializer("CreditCardValidators", (List<Guid> v) => { _creditcardValidatorGuidList = v; }, new List<Guid>(0), true),
			reader.CreateAttributeDeserializer("SocialSecurityNumberValidators", (List<Guid> v) => { _socialSecurityNumberValidatorGuidList = v; }, new List<Guid>(0), true),
			reader.CreateAttributeDeserializer("HideLowAccuracy", (Boolean v) => { _hideLowAccuracy = v; }, DEFAULT_HIDE_LOW_ACCURACY, true),
			reader.CreateAttributeDeserializer("CleanType", (Byte v) => { _cleanType = (CleanTypeEnum)v; }, (Byte)CleanTypeEnum.ReplaceContentWithSafeContent, true));
	}

	internal CleanTypeEnum CleanType {
		get { return _cleanType; }
		set { _cleanType = value; }
	}

	internal Boolean HideLowAccuracy {
		get { return _hideLowAccuracy; }
		set { _hideLowAccuracy = value; }
	}
	
	/// <summary>
	/// The setters replace the list reference itself. Assigning null leaves the settings failing
	/// Validate.
	/// </summary>
	internal List<Guid> CreditcardValidatorGuidList {
		get { return _creditcardValidatorGuidList; }
		set { _creditcardValidatorGuidList = value; }
	}

	internal List<Guid> SocialSecurityNumberValidatorGuidList {
		get { return _socialSecurityNumberValidatorGuidList; }
		set { _socialSecurityNumberValidatorGuidList = value; }
	}
	
	/// <summary>
	/// The key covers the clean type and both validator lists but not _hideLowAccuracy. Two
	/// settings that differ only in that flag therefore produce the same key.
	/// </summary>
	public void AddProcessingResultCacheKeyMemberVariables(MailFilterProcessingResultCacheKeyBuilder cacheKeyBuilder) {
		cacheKeyBuilder.Append((byte)_cleanType);
		cacheKeyBuilder.Append(_creditcardValidatorGuidList);
		cacheKeyBuilder.Append(_socialSecurityNumberValidatorGuidList);
	}

	public IMailFilterSettings Clone() {
		return new PrivacyInformationFilterSettings(this);
	}

	/// <summary>
	/// True only when the clean type is one of the three defined members and neither list is null.
	/// A byte of 7 read from storage, for example, gives false.
	/// </summary>
	public Boolean Validate() {
		return ValidateCleanTypeEnum(_cleanType) &&
			_creditcardValidatorGuidList != null &&
			_socialSecurityNumberValidatorGuidList != null;
	}

	private static Boolean ValidateCleanTypeEnum(CleanTypeEnum value) {
		return value == CleanTypeEnum.DeleteEmail ||
			value == CleanTypeEnum.LeaveEmailIntact ||
			value == CleanTypeEnum.ReplaceContentWithSafeContent;
	}
}
}
