namespace PellaLor.SMTP.UserDirectory
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using PellaLor.Common;
    using PellaLor.Common.Datatypes;
    using PellaLor.Common.IO.Serialization;
    using PellaLor.Common.Platform;
    using PellaLor.Common.UserDirectory;

    /// <summary>
    /// Criteria for active directory groups
    /// </summary>
    [Obsolete("Use ActiveDirectoryUsergroupCriteriaEx instead")]
    [Serializable]
    internal sealed class ActiveDirectoryUsergroupCriteria : FastSerializableObject, PellaLor.Common.UserDirectory.IUsergroupCriteria
    {
        /// <summary>
        /// Markers for where the parent container starts in an AdsPath. Matching begins at the
        /// first organizational unit or domain component.
        /// </summary>
        static readonly string[] ADSPATH_SEARCH_STRINGS = { ",ou=", ",dc=" };

        /// <summary>
        /// Enum for AdsPath comparisons
        /// </summary>
        public enum EvaluationTypeEnum : byte
        {
            /// <summary>
            /// The AdsPath matches if it equals a criteria
            /// </summary>
            Equals = 1,

            /// <summary>
            /// The AdsPath matches if it ends with a criteria
            /// </summary>
            EndsWith = 2
        }


        private List<IPair<string, string>> _ldapCriteriaList;
        /// <summary>
        /// Constructor
        /// </summary>
        public ActiveDirectoryUsergroupCriteria()
        {
            _ldapCriteriaList = new List<IPair<string, string>>();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="info">serialization info</param>
        /// <param name="context">serialization context</param>
        internal ActiveDirectoryUsergroupCriteria(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _ldapCriteriaList = new List<IPair<string, string>>();
        }

        /// <summary>
        /// Deserializes the object coming from FastSerializableObject
        /// </summary>
        /// <param name="reader">serialization reader</param>
        public override void DeserializeObjectData(SerializationReader reader)
        {
            // The layout must mirror SerializeObjectData: an Int32 count, then First and Second of
            // each pair.
            int c = reader.ReadInt32();
            _ldapCriteriaList = new List<IPair<string, string>>(c);
            for (int i = 0; i != c; i++)
            {
                _ldapCriteriaList.Add(new Pair<string, string>(reader.ReadString(), reader.ReadString()));
            }
        }

        /// <summary>
        /// Serializes the object coming from FastSerializableObject
        /// </summary>
        /// <param name="writer">serialization writer</param>
        public override void SerializeObjectData(SerializationWriter writer)
        {
            int c = _ldapCriteriaList.Count;
            writer.Write(c);
            for (int i = 0; i != c; i++)
            {
                writer.Write(_ldapCriteriaList[i].First);
                writer.Write(_ldapCriteriaList[i].Second);
            }
        }

        #region IUsergroupCriteria Members
        /// <summary>
        /// Not supported, use the AdsPath overload instead
        /// </summary>
        /// <param name="value">not used</param>
        public bool Evaluate(object value)
        {
            throw new NotImplementedException("Use bool Evaluate(string adsPath, EvaluationTypeEnum evaluationType)");
        }
        #endregion

        /// <summary>
        /// Evaluates whether the specified AdsPath matches this filter
        /// </summary>
        /// <param name="adsPath">The AdsPath to test</param>
        /// <param name="evaluationType">How the AdsPath is compared with the criterias</param>
        /// <returns>true if the AdsPath matches</returns>
        public bool Evaluate(string adsPath, EvaluationTypeEnum evaluationType)
        {
            // Lower-cased to match the criteria, which the LDAPCriterias setter stores in lower
            // case.
            adsPath = adsPath.ToLower();
            
            int idxFound, lenFound;
            // Example: "CN=Joe,OU=Sales,DC=x,DC=com" becomes "cn=joe,ou=sales,dc=x,dc=com". The
            // first marker is at index 6, so the path becomes "ou=sales,dc=x,dc=com". A path with
            // neither marker never matches.
            idxFound = Functions.StringIndexOfAny(adsPath, ADSPATH_SEARCH_STRINGS, false, out idxFound, out lenFound);
            if(idxFound != -1)
                adsPath = adsPath.Substring(idxFound + 1);
            else
                return false;
            
            for (int i = 0, c = _ldapCriteriaList.Count; i != c; i++)
            {
                // Only Second of each pair is compared; First plays no part here. With no criteria
                // the result is false.
                if (evaluationType == EvaluationTypeEnum.Equals && adsPath.Equals(_ldapCriteriaList[i].Second, StringComparison.InvariantCulture))
                {
                    return true;
                }
                else if (evaluationType == EvaluationTypeEnum.EndsWith && adsPath.EndsWith(_ldapCriteriaList[i].Second))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets and sets the ldap criterias
        /// </summary>
        public IPair<string, string>[] LDAPCriterias
        {
            get
            {
                return _ldapCriteriaList.ToArray();
            }
            set
            {
                // A null array throws here. An empty array leaves no criteria, so every Evaluate
                // returns false.
                int c = value.Length;

                _ldapCriteriaList = new List<IPair<string, string>>(c);
                for (int i = 0; i != c; i++)
                {
                    // Second is lower-cased on input so that Evaluate can compare it with the
                    // lower-cased path.
                    _ldapCriteriaList.Add(new Pair<string, string>(value[i].First, value[i].Second.ToLower()));
                }

                // Sorted by Second length, longest first. For example, "ou=a,dc=x" (9 chars) comes
                // before "dc=x" (4). Evaluate then tries the most specific criteria first, though
                // the boolean result is the same in either order.
                _ldapCriteriaList.Sort(delegate(IPair<string, string> s1, IPair<string, string> s2)
                {
                    return s1.Second.Length.CompareTo(s2.Second.Length) * -1;
                });
            }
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
