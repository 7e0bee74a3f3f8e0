/*
 * Holds Active Directory criteria as two pair lists, (name, LDAP path) and (name, group Guid), and
 * decides whether an ADsPath falls under one of the paths. The LDAPCriterias setter lowercases and
 * sorts the paths, and Evaluate lowercases its input, so matching ignores case only for paths that
 * came in through the setter. Both lists are written to and read from a binary stream and from
 * JSON, and each reader must mirror its writer's field order. The two-argument Evaluate reads only
 * the LDAP list; group criteria are only stored and serialized.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.UserDirectory;

namespace PellaLor.Enterprise.UserDirectory.ActiveDirectory.Obsolete
{
	/// <summary>
	/// This provides information regarding active directory atributes needed to evaluate
	/// where a user is
	/// </summary>
	[Serializable]
	[Obsolete("Use EnterpriseActiveDirectoryUsergroupCriteriaEx instead")]
	internal sealed class EnterpriseActiveDirectoryUsergroupCriteria : FastSerializableObject, IUsergroupCriteria
	{
		/// <summary>
		/// The comparison is negated, so paths sort longest first: "ou=a,dc=x" (9 chars) comes
		/// before "dc=x" (4). List.Sort is not stable, so paths of equal length may end up in any
		/// order.
		/// </summary>
		private static Comparison<IPair<string, string>> InternalLDAPSortMethod = (s1, s2) => s1.Second.Length.CompareTo(s2.Second.Length) * -1;

		/// <summary>
		/// Pairs are (name, path); Evaluate compares the input against Second.
		/// </summary>
		private List<IPair<string, string>> _ldapCriteriaList = new List<IPair<string, string>>();

		/// <summary>
		/// Pairs are (name, group Guid); in the code shown they are used only by the binary and
		/// JSON forms.
		/// </summary>
		private List<IPair<string, Guid>> _groupCriteriaList = new List<IPair<string, Guid>>();

		public EnterpriseActiveDirectoryUsergroupCriteria()
		{
		}

		private EnterpriseActiveDirectoryUsergroupCriteria(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#region IFastSerializableObject Members
		/// <summary>
		/// Reads exactly the layout SerializeObjectData writes: an Int32 count, that many string
		/// pairs, another Int32 count, then string-and-Guid pairs. A negative count makes the List
		/// constructor throw ArgumentOutOfRangeException. Pairs keep their stored order and case;
		/// they are not lowercased or re-sorted as the LDAPCriterias setter does.
		/// </summary>
		public override void DeserializeObjectData(SerializationReader reader)
		{
			int criteriaLength = reader.ReadInt32();
			_ldapCriteriaList = new List<IPair<string, string>>(criteriaLength);
			for(int i = 0; i != criteriaLength; i++)
			{
				_ldapCriteriaList.Add(new Pair<string, string>(reader.ReadString(),
				                                               reader.ReadString()));
			}

			criteriaLength = reader.ReadInt32();
			_groupCriteriaList = new List<IPair<string, Guid>>(criteriaLength);
			for(int i = 0; i != criteriaLength; i++)
			{
				_groupCriteriaList.Add(new Pair<string, Guid>(reader.ReadString(),
				                                              reader.ReadGuid()));
			}
		}

		/// <summary>
		/// Any change to the field order here must be matched in DeserializeObjectData, which reads
		/// by position and has no field names.
		/// </summary>
		public override void SerializeObjectData(SerializationWriter writer)
		{
			int ldapCriteriaCount = _ldapCriteriaList.Count;
			writer.Write(ldapCriteriaCount);
			for(int i = 0; i != ldapCriteriaCount; i++)
			{
				writer.Write(_ldapCriteriaList[i].First);
				writer.Write(_ldapCriteriaList[i].Second);
			}

			int groupCriteria = _groupCriteriaList.Count;
			writer.Write(groupCriteria);
			for(int i = 0; i != groupCriteria; i++)
			{
				writer.Write(_groupCriteriaList[i].First);
				writer.Write(_groupCriteriaList[i].Second);
			}
		}
		#endregion

		#region IJSONWritableObjectWithSurrogate/IJSONReadableObjectWithSurrogate Members
		private const string LDAPCriteriaNamesAttributeName = "ldapCriteriaNames";
		private const string LDAPCriteriaPathsAttributeName = "ldapCriteriaPaths";
		private const string GroupCriteriaNamesAttributeName = "groupCriteriaNames";
		private const string GroupCriteriaIDsAttributeName = "groupCriteriaIDs";

		/// <summary>
		/// Each list of pairs is written as two lists of the same length: the firsts and the seconds.
		/// </summary>
		public void JsonSerialize(JsonWriter writer)
		{
			// Guids are written in the "D" form, 36 characters with hyphens, which new
			// Guid(string) in JsonDeserialize parses back.
			writer.Serialize
			(
				writer.CreateAttributeSerializer(LDAPCriteriaNamesAttributeName, _ldapCriteriaList.ConvertAll(p => p.First), true),
				writer.CreateAttributeSerializer(LDAPCriteriaPathsAttributeName, _ldapCriteriaList.ConvertAll(p => p.Second), true),
				writer.CreateAttributeSerializer(GroupCriteriaNamesAttributeName, _groupCriteriaList.ConvertAll(p => p.First), true),
				writer.CreateAttributeSerializer(GroupCriteriaIDsAttributeName, _groupCriteriaList.ConvertAll(p => p.Second.ToString("D")), true)
			);
		}

		/// <summary>
		/// Missing attributes give empty lists; the pairs are joined again by position.
		/// </summary>
		public void JsonDeserialize(JsonReader reader)
		{
			List<string> ldapNames = null, ldapPaths = null, groupNames = null, groupIDs = null;
			reader.Deserialize
			(
				reader.CreateAttributeDeserializer<string>(LDAPCriteriaNamesAttributeName, v => ldapNames = v, new List<string>(), true),
				reader.CreateAttributeDeserializer<string>(LDAPCriteriaPathsAttributeName, v => ldapPaths = v, new List<string>(), true),
				reader.CreateAttributeDeserializer<string>(GroupCriteriaNamesAttributeName, v => groupNames = v, new List<string>(), true),
				reader.CreateAttributeDeserializer<string>(GroupCriteriaIDsAttributeName, v => groupIDs = v, new List<string>(), true)
			);

			// Each loop stops at the shorter list of its pair: 3 names with 2 paths give 2 pairs,
			// and the third name is dropped. A group ID that is not a Guid string makes new Guid
			// throw FormatException.
			_ldapCriteriaList = new List<IPair<string, string>>(ldapNames.Count);
			for(int i = 0; i != ldapNames.Count && i != ldapPaths.Count; i++)
			{
				_ldapCriteriaList.Add(new Pair<string, string>(ldapNames[i], ldapPaths[i]));
			}

			_groupCriteriaList = new List<IPair<string, Guid>>(groupNames.Count);
			for(int i = 0; i != groupNames.Count && i != groupIDs.Count; i++)
			{
				_groupCriteriaList.Add(new Pair<string, Guid>(groupNames[i], new Guid(groupIDs[i])));
			}
		}
		#endregion

		#region IUsergroupCriteria Members
		public bool Evaluate(object value)
		{
			throw new NotImplementedException("Use bool Evaluate(string adsPath, EvaluationTypeEnum evaluationType)");
		}

		public bool Evaluate(string adsPath, EvaluationTypeEnum evaluationType)
		{
			// This lowercasing matches the lowercasing of paths in the LDAPCriterias setter.
			adsPath = adsPath.ToLower();
			int startIndex;
			int matchedLength;

			string[] testStrings = new[] {
				",ou=",
				",dc="
			};

			// A result of -1 means neither prefix was found and nothing matches. Otherwise the
			// text after the comma at the returned index is kept: if that is the comma before
			// ",ou=" in "cn=ann,ou=sales,dc=corp", adsPath becomes "ou=sales,dc=corp".
			startIndex = Functions.StringIndexOfAny(adsPath, testStrings, false, out startIndex, out matchedLength);
			if(startIndex != -1)
			{
				adsPath = adsPath.Substring(startIndex + 1);
				for(int i = 0, count = _ldapCriteriaList.Count; i != count; i++)
				{
					// Equals needs the whole remaining path. EndsWith also accepts a criterion
					// that names a parent, so "dc=corp" matches "ou=sales,dc=corp". Any other
					// evaluationType matches nothing, and the first hit returns true.
					if(
						(evaluationType == EvaluationTypeEnum.Equals && adsPath.Equals(_ldapCriteriaList[i].Second, StringComparison.InvariantCulture)) ||
						(evaluationType == EvaluationTypeEnum.EndsWith && adsPath.EndsWith(_ldapCriteriaList[i].Second)))
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// The getter returns a copy, so editing the array leaves the criteria unchanged; assign a
		/// new array instead. A null array, or a null Second in any pair, throws a
		/// NullReferenceException.
		/// </summary>
		public IPair<string, string>[] LDAPCriterias
		{
			get { return _ldapCriteriaList.ToArray(); }
			set
			{
				int count = value.Length;
				_ldapCriteriaList = new List<IPair<string, string>>(count);
				for(int i = 0; i != count; i++)
				{
					_ldapCriteriaList.Add(new Pair<string, string>(value[i].First, value[i].Second.ToLower()));
				}
				_ldapCriteriaList.Sort(InternalLDAPSortMethod);
			}
		}
		#endregion

		#region System.Object Members
		public override void RegisterSerializationSurrogate()
		{
			base.RegisterSerializationSurrogate();
		}
		#endregion

		#region Nested type: EvaluationTypeEnum
		/// <summary>
		/// The values are 1 and 2. Zero or any other byte fits neither branch in Evaluate, so every
		/// criterion fails.
		/// </summary>
		public enum EvaluationTypeEnum : byte
		{
			Equals = 0x01,
			EndsWith = 0x02
		}
		#endregion
	}
}
