/*
 * Obsolete usergroup criteria that decide whether an Active Directory path belongs to a usergroup.
 * The path's parent container is compared with a list of stored paths, either for equality or as a
 * suffix. The list and the evaluation type are kept in a versioned binary format, and a type
 * surrogate is registered for the writer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.IO;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.UserDirectory;

using PellaLor.Common.UserDirectory.LDAP;

namespace PellaLor.MailGateway.UserDirectory.ActiveDirectory.Obsolete
{
    [Obsolete]
    [Serializable]
    internal sealed class MailGatewayActiveDirectoryUsergroupCriteriaEx : Settings, IUsergroupCriteria
    {
        #region Member Constants
        private const uint VERSION = 1;
        
        /// <summary>
        /// Stored as a single byte, so the numeric values must stay stable.
        /// </summary>
        public enum EvaluationTypeEnum : byte
        {
            None,
            Equals,
            EndsWith
        }

        private const EvaluationTypeEnum DEFAULT_EVALUATION_TYPE = EvaluationTypeEnum.Equals;
        #endregion

        #region Constructor & Destructor
        /// <summary>
        /// Initialize a new instance of the ActiveDirectoryUsergroupCriteriaEx
        /// </summary>
        public MailGatewayActiveDirectoryUsergroupCriteriaEx()
        {
        }

        /// <summary>
        /// Initialize a new instance of the ActiveDirectoryUsergroupCriteriaEx
        /// </summary>
        private MailGatewayActiveDirectoryUsergroupCriteriaEx(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        #endregion

        #region Methods
        #region Public

        #region IFastSerializableObject
        /// <summary>
        /// Only version 1 is read, and any other version keeps the defaults. Null units are
        /// dropped, so the list can come out shorter than the count in the stream. Unlike the
        /// LDAPCriterias setter, no sort is done here.
        /// </summary>
        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            if (version == VERSION)
            {
                // Equals is the value used when the stream holds no byte.
                _evaluationType = (EvaluationTypeEnum) reader.ReadByte((byte)EvaluationTypeEnum.Equals);

                int count = reader.ReadInt32(0);
                _ldapCriteriaList = new List<ActiveDirectoryUnitInformation>(count);

                for (int i = 0; i != count; i++)
                {
                    ActiveDirectoryUnitInformation unit = reader.ReadObject(null) as ActiveDirectoryUnitInformation;

                    if (unit != null)
                    {
                        _ldapCriteriaList.Add(unit);
                    }
                }
            }
        }

        /// <summary>
        /// Format: evaluation type byte, then an Int32 count, then each unit as an object.
        /// DeserializeObjectDataCallback reads in this order.
        /// </summary>
        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            writer.Write((byte)_evaluationType);

            int count = _ldapCriteriaList.Count;
            writer.Write(count);

            for (int i = 0; i != count; i++)
            {
                writer.WriteObject(_ldapCriteriaList[i]);
            }
        }
        #endregion
        #endregion

        #region JsonSerialize / JsonDeserialize
        /// <summary>
        ///     Not implemented, as in the older criteria (MailGatewayActiveDirectoryUsergroupCriteria): these obsolete
        ///     criteria are only read back from the binary form.
        /// </summary>
        public void JsonSerialize(JsonWriter writer)
        {
            throw new NotImplementedException();
        }

        public void JsonDeserialize(JsonReader reader)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region IUsergroupCriteria Members

        /// <summary>
        /// Any value that is not a string evaluates to false.
        /// </summary>
        public bool Evaluate(object value)
        {
            return (value is String && Evaluate(value as String));
        }

        #region	AD User properties
        /// <summary>
        /// The first ",ou=" or ",dc=" in the path marks where the object's own name ends.
        /// </summary>
        private static readonly string[] ADSPATH_SEARCH_STRINGS = new string[] { ",ou=", ",dc=" };

        /// <summary>
        /// Lowercases the path and drops everything up to the first separator's comma, then
        /// compares the rest with every stored path using the field's evaluation type. For example,
        /// "CN=Ann,OU=Sales,DC=ex,DC=com" becomes "ou=sales,dc=ex,dc=com". Stored paths are
        /// compared case-sensitively, so only lowercase ones can match. A path with no separator is
        /// false.
        /// </summary>
        public bool Evaluate(string adsPath)
        {
            adsPath = adsPath.ToLower();
            
            // First we strip off of the distinguished name
            int startIndex, matchIndex;
            startIndex = Functions.StringIndexOfAny(adsPath, ADSPATH_SEARCH_STRINGS, false, out startIndex, out matchIndex);

            if (startIndex != -1)
            {
                // Remove the guid
                adsPath = adsPath.Substring(startIndex + 1);

                // Check for a match
                for (int i = 0, cnt = _ldapCriteriaList.Count; i != cnt; i++)
                {
                    // Equals matches only the exact parent container. EndsWith also matches
                    // objects deeper inside the stored container, for example
                    // "ou=team,ou=sales,dc=ex,dc=com" against "ou=sales,dc=ex,dc=com".
                    if (_evaluationType == EvaluationTypeEnum.Equals && adsPath.Equals(_ldapCriteriaList[i].AdsPath, StringComparison.InvariantCulture) ||
                        _evaluationType == EvaluationTypeEnum.EndsWith && adsPath.EndsWith(_ldapCriteriaList[i].AdsPath, StringComparison.InvariantCulture))
                    {
                        return true;
                    }    
                }
            }

            return false;
        }

        #endregion //AD User Properties

        /// <summary>
        /// Same evaluation as the single-argument overload, but it uses the evaluation type given
        /// by the caller instead of the stored one.
        /// </summary>
        public bool Evaluate(string adsPath, EvaluationTypeEnum evaluationType)
        {
            adsPath = adsPath.ToLower();
            
            // First we strip off of the distinguished name
            int startIndex, matchIndex;
            startIndex = Functions.StringIndexOfAny(adsPath, ADSPATH_SEARCH_STRINGS, false, out startIndex, out matchIndex);

            if (startIndex != -1)
            {
                // Remove the guid
                adsPath = adsPath.Substring(startIndex + 1);

                // Check for a match
                for (int i = 0, cnt = _ldapCriteriaList.Count; i != cnt; i++)
                {
                    if (evaluationType == EvaluationTypeEnum.Equals && adsPath.Equals(_ldapCriteriaList[i].AdsPath, StringComparison.InvariantCulture) ||
                        evaluationType == EvaluationTypeEnum.EndsWith && adsPath.EndsWith(_ldapCriteriaList[i].AdsPath))
                    {
                        return true;
                    }    
                }
            }
            
            return false;
        }
        
        #endregion //IUsergroupCriteria Members

        /// <summary>
        /// EvaluationType used to criteria check AD users against the AD paths
        /// Used by ActiveDirectoryUsergroupCriteriaEx instance.
        /// </summary>
        public MailGatewayActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum EvaluationType
        {
            get { return _evaluationType; }
            set { _evaluationType = value; }
        }

        /// <summary>
        /// LDAP criterias.
        /// </summary>
        public ActiveDirectoryUnitInformation[] LDAPCriterias
        {
            // Returns a new array on each read, so changing it does not change the criteria.
            get { return _ldapCriteriaList.ToArray(); }
            // Stores clones of the given units, sorted by path length with the longest first.
            // Because Evaluate stops at the first match, this order decides which path is checked
            // first but not the result.
            set
            {
                int cnt = value.Length;

                _ldapCriteriaList = new List<ActiveDirectoryUnitInformation>(cnt);

                // Copy the info
                for (int i = 0; i != cnt; i++)
                {
                    _ldapCriteriaList.Add(value[i].Clone());
                }

                _ldapCriteriaList.Sort(delegate(ActiveDirectoryUnitInformation s1, ActiveDirectoryUnitInformation s2)
                                           {
                                               return s1.AdsPath.Length.CompareTo(s2.AdsPath.Length) * -1;
                                           });
            }
        }
        #endregion

        #region Properties
        #region Public
        /// <summary>
        /// Version for serialization management
        /// </summary>
        public override uint Version
        {
            get { return VERSION; }
        }
        
        public override bool Equals(object obj)
        {
            return (obj is MailGatewayActiveDirectoryUsergroupCriteriaEx && Equals(obj as MailGatewayActiveDirectoryUsergroupCriteriaEx));
        }

        /// <summary>
        /// Equal when the evaluation types match and both lists hold equal units in the same order.
        /// The same paths in another order compare as different.
        /// </summary>
        public bool Equals(MailGatewayActiveDirectoryUsergroupCriteriaEx criteria)
        {
            if (criteria != null)
            {
                if (Object.ReferenceEquals(this, criteria))
                {
                    return true;
                }

                if (_evaluationType == criteria.EvaluationType &&
                    _ldapCriteriaList != null && 
                    criteria.LDAPCriterias != null)
                {
                    int result = _ldapCriteriaList.Count;
                    int secondResult = criteria.LDAPCriterias.Length;

                    if (result == secondResult)
                    {
                        int i = 0;

                        // Advances while the units are equal. Reaching the end means every pair
                        // matched.
                        for (; ((i != result) && _ldapCriteriaList[i].Equals(criteria.LDAPCriterias[i])); i++)
                            ;

                        return (i == result);
                    }
                }
            }

            return false;
        }
        #endregion //Public
        #endregion //Properties

        #region Private Member Variables
        /// <summary>
        /// The list of AD paths that it checks towards the users AD paths
        /// </summary>
        private List<ActiveDirectoryUnitInformation> _ldapCriteriaList = new List<ActiveDirectoryUnitInformation>();

        /// <summary>
        /// EvaluationType the criteria uses to evaluate the LDAP Criteria towards the AD users
        /// </summary>
        private MailGatewayActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum _evaluationType = EvaluationTypeEnum.Equals;
        #endregion //Private Member Variables

        public override void RegisterSerializationSurrogate()
        {
            // Adds a surrogate instance for this type to the writer's type surrogates each time it
            // is called.
            SerializationWriter.TypeSurrogates.Add(new MailGatewayActiveDirectoryUsergroupCriteriaExFastSerializationTypeSurrogate());
        }
    }
}
