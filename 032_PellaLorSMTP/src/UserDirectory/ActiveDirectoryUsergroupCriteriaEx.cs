/*
 * Decides whether an Active Directory object belongs to a user group by matching the container
 * part of its ADsPath against a list of units. Evaluate lowercases the path and cuts it at the
 * first ',ou=' or ',dc=', which drops the object's own name. It then compares the rest with each
 * unit's AdsPath, either for equality or as a suffix, depending on the evaluation type. The
 * LDAPCriterias setter stores clones sorted longest path first. The unit list and the evaluation
 * type go through the versioned binary serializer; JSON is not supported.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using PellaLor.Common;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.UserDirectory.LDAP;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Data;
using static PellaLor.Common.Functions;

namespace PellaLor.SMTP.UserDirectory
{
    [Serializable]
    internal sealed class ActiveDirectoryUsergroupCriteriaEx : Settings, IUsergroupCriteria
    {
        /* EMBEDED CLASSES */
        public enum EvaluationTypeEnum : byte
        {
            /// <summary>
            /// Each value is stored as a single byte in serialized data, so existing values must
            /// keep their numbers.
            /// </summary>
            None = 0,
            Equals = 1,
            EndsWith = 2,
            // the names the administration's user group dialog gives them: no automatic membership, membership by
            // the units chosen (each unit itself, the default), and every new user (under the domains' roots)
            NoAutomaticUserMembershipDetermination = None,
            DetermineUserMembershipBasedOnOrganizationalUnits = Equals,
            DetermineAllNewUsers = EndsWith
        }

        /* CONSTANTS */
        private const uint VERSION = 1;
        /// <summary>
        /// Used by both constructors before any serialized data is read.
        /// </summary>
        private const EvaluationTypeEnum DEFAULT_EVALUATION_TYPE = EvaluationTypeEnum.Equals;

        /// <summary>
        /// The leading comma means a marker is found only after the object's own name, never at the
        /// very start of the path.
        /// </summary>
        private static readonly string[] ADSPATH_SEARCH_STRINGS = new string[] { ",ou=", ",dc=" };

        /* MEMBER VARIABLES */
        private List<ActiveDirectoryUnitInformation> _ldapCriteriaList;
        private EvaluationTypeEnum _evaluationType;

        /* INITIALIZATION */
        public ActiveDirectoryUsergroupCriteriaEx()
            : base()
        {
            _ldapCriteriaList = new List<ActiveDirectoryUnitInformation>();
            _evaluationType = DEFAULT_EVALUATION_TYPE;
        }

        /* DESERIALIZATION */
        private ActiveDirectoryUsergroupCriteriaEx(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            // Sets the same defaults as the public constructor; data of a version other than 1
            // leaves them in place.
            _ldapCriteriaList = new List<ActiveDirectoryUnitInformation>();
            _evaluationType = DEFAULT_EVALUATION_TYPE;
        }

        public override void DeserializeObjectDataCallback(PellaLor.Common.IO.Serialization.SerializationReaderProxy reader, UInt32 version)
        {
            // Only version 1 is read; any other version keeps the empty list and the Equals type.
            if (version == 1)
            {
                // Read order must match SerializeObjectDataCallback: the type byte, then the
                // count, then each unit.
                _evaluationType = (EvaluationTypeEnum)reader.ReadByte((byte)EvaluationTypeEnum.Equals);

                int ldapCriteriaListCount = reader.ReadInt32(0);
                _ldapCriteriaList = new List<ActiveDirectoryUnitInformation>(ldapCriteriaListCount);
                for (int i = 0; i != ldapCriteriaListCount; ++i)
                {
                    // Entries that do not read back as ActiveDirectoryUnitInformation are dropped,
                    // so the list can end up shorter than the stored count.
                    ActiveDirectoryUnitInformation ldapUnit = reader.ReadObject(null) as ActiveDirectoryUnitInformation;
                    if (ldapUnit != null)
                        _ldapCriteriaList.Add(ldapUnit);
                }
            }
        }
        public override void SerializeObjectDataCallback(PellaLor.Common.IO.Serialization.SerializationWriter writer)
        {
            writer.Write((byte)_evaluationType);

            int ldapCriteriaListCount = _ldapCriteriaList.Count;
            writer.Write(ldapCriteriaListCount);
            for (int i = 0; i != ldapCriteriaListCount; ++i)
                writer.WriteObject(_ldapCriteriaList[i]);
        }

        /* METHODS */
        public bool Evaluate(object value)
        {
            // Anything that is not a string, null included, evaluates to false.
            if (!(value is string))
                return false;

            return Evaluate(value as string);
        }
        public bool Evaluate(string adsPath)
        {
            // Matching is case-sensitive after this step, so a stored AdsPath holding upper-case
            // letters never matches; a null path throws here.
            adsPath = adsPath.ToLower();

            int searchPos;
            int searchSize;

            // E.g. 'CN=Jo,OU=Sales,DC=ex' becomes 'cn=jo,ou=sales,dc=ex'; ',ou=' is found at index
            // 5, and the substring from 6 leaves 'ou=sales,dc=ex'.
            searchPos = Functions.StringIndexOfAny(adsPath, ADSPATH_SEARCH_STRINGS, false, out searchPos, out searchSize);
            // A path with no ou or dc container, such as a bare 'cn=x', never matches.
            if (searchPos == -1)
                return false;

            adsPath = adsPath.Substring(searchPos + 1);

            for (int i = 0, count = _ldapCriteriaList.Count; i != count; ++i)
            {
                // Equals requires the container to be exactly a listed unit, while EndsWith also
                // accepts units nested below one, e.g. 'ou=a,ou=sales,dc=ex' for 'ou=sales,dc=ex';
                // with None nothing matches.
                if (_evaluationType == EvaluationTypeEnum.Equals && adsPath.Equals(_ldapCriteriaList[i].AdsPath, StringComparison.InvariantCulture)
                    || _evaluationType == EvaluationTypeEnum.EndsWith && adsPath.EndsWith(_ldapCriteriaList[i].AdsPath, StringComparison.InvariantCulture))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Matches like Evaluate(string), but uses the evaluation type the caller passes instead of
        /// the stored one.
        /// </summary>
        public bool Evaluate(string adsPath, EvaluationTypeEnum evaluationType)
        {
            adsPath = adsPath.ToLower();

            int searchPos;
            int searchSize;

            searchPos = Functions.StringIndexOfAny(adsPath, ADSPATH_SEARCH_STRINGS, false, out searchPos, out searchSize);
            if (searchPos == -1)
                return false;

            adsPath = adsPath.Substring(searchPos + 1);

            for (int i = 0, count = _ldapCriteriaList.Count; i != count; ++i)
            {
                if (evaluationType == EvaluationTypeEnum.Equals && adsPath.Equals(_ldapCriteriaList[i].AdsPath, StringComparison.InvariantCulture)
                    || evaluationType == EvaluationTypeEnum.EndsWith && adsPath.EndsWith(_ldapCriteriaList[i].AdsPath))
                {
                    return true;
                }
            }
            return false;
        }

        /* MEMBERS */
        public EvaluationTypeEnum EvaluationType
        {
            get { return _evaluationType; }
            set { _evaluationType = value; }
        }
        public ActiveDirectoryUnitInformation[] LDAPCriterias
        {
            // Returns a new array on each call, so adding or removing items in it does not change
            // the stored list.
            get { return _ldapCriteriaList.ToArray(); }
            set
            {
                // A null array throws on Length, and a null element throws on Clone.
                int valueCount = value.Length;
                _ldapCriteriaList = new List<ActiveDirectoryUnitInformation>(valueCount);
                for (int i = 0; i != valueCount; ++i)
                    _ldapCriteriaList.Add(value[i].Clone() as ActiveDirectoryUnitInformation);
                // Negating the comparison sorts by AdsPath length, longest first, e.g.
                // 'ou=a,ou=b,dc=c' before 'ou=b,dc=c'; paths of equal length have no fixed order.
                _ldapCriteriaList.Sort(delegate(ActiveDirectoryUnitInformation s1, ActiveDirectoryUnitInformation s2)
                {
                    return s1.AdsPath.Length.CompareTo(s2.AdsPath.Length) * -1;
                });
            }
        }

        public override void RegisterSerializationSurrogate()
        {
            base.RegisterSerializationSurrogate();
        }

        public override uint Version
        {
            get { return VERSION; }
        }

        public override bool Equals(object obj)
        {
            if (!(obj is ActiveDirectoryUsergroupCriteriaEx))
                return false;
            return Equals(obj as ActiveDirectoryUsergroupCriteriaEx);
        }
        public bool Equals(ActiveDirectoryUsergroupCriteriaEx criteria)
        {
            if (criteria != null)
            {
                if (object.ReferenceEquals(this, criteria))
                    return true;

                // Compares the lists position by position, so the same units in a different order
                // are unequal.
                if (_evaluationType == criteria.EvaluationType
                    && _ldapCriteriaList != null
                    && criteria.LDAPCriterias != null)
                {
                    int count = _ldapCriteriaList.Count;
                    int criteriaCount = criteria.LDAPCriterias.Length;

                    if (count == criteriaCount)
                    {
                        int i = 0;
                        for (; i != count && _ldapCriteriaList[i].Equals(criteria.LDAPCriterias[i]); ++i)
                        {
                        }

                        // i reaches count only if every pair matched; two empty lists with the
                        // same type are therefore equal.
                        return i == count;
                    }
                }
            }
            return false;
        }

        #region JsonSerialize
        /// <summary>
        ///     Not implemented (the criteria of the older Active Directory user groups are not written as JSON).
        /// </summary>
        /// <param name="writer"></param>
        public void JsonSerialize(Common.IO.Serialization.JSON.JsonWriter writer)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region JsonDeserialize
        /// <summary>
        ///     Not implemented.
        /// </summary>
        /// <param name="reader"></param>
        public void JsonDeserialize(Common.IO.Serialization.JSON.JsonReader reader)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
