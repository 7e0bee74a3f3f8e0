using System;
using System.Collections.Generic;

namespace PellaLor.MailGateway.UserDirectory.ActiveDirectory.Obsolete
{
    /// <summary>
    ///     Holds AD groups-search criteria.
    /// </summary>
    [Serializable]
    [Obsolete("Use MailGatewayActiveDirectoryUsergroupCriteriaEx instead")]
    internal sealed class MailGatewayActiveDirectoryUsergroupCriteria : Common.IO.Serialization.FastSerializableObject, Common.UserDirectory.IUsergroupCriteria
    {
        #region Constructor and Destructor

        #region MailGatewayActiveDirectoryUsergroupCriteria()
        /// <summary>
        ///     Instantiates a new instance of this class.
        /// </summary>
        public MailGatewayActiveDirectoryUsergroupCriteria() { }
        #endregion


        #region MailGatewayActiveDirectoryUsergroupCriteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        /// <summary>
        ///     Deserialization constructor.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        private MailGatewayActiveDirectoryUsergroupCriteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
        #endregion

        #endregion


        #region Methods

        #region DeserializeObjectData
        /// <summary>
        ///     Deserialization logic.
        /// </summary>
        /// <param name="reader"></param>
        public override void DeserializeObjectData(Common.IO.Serialization.SerializationReader reader)
        {
#pragma warning disable 612,618
            // The layout is an Int32 count followed by First then Second for each pair, the same
            // order SerializeObjectData writes. Pairs read here are stored as written, without the
            // lowercasing and length sort that the LDAPCriterias setter applies.
            int len = reader.ReadInt32();
            this._ldapCriteriaList = new List<Common.Datatypes.IPair<string, string>>(len);
            for (int i = 0; i != len; ++i) {
                this._ldapCriteriaList.Add(new Common.Datatypes.Pair<string, string>(reader.ReadString(), reader.ReadString()));
            }
#pragma warning restore 612,618
        }
        #endregion

        #region SerializeObjectData
        /// <summary>
        ///     Serialization logic.
        /// </summary>
        /// <param name="writer"></param>
        public override void SerializeObjectData(Common.IO.Serialization.SerializationWriter writer)
        {
#pragma warning disable 612,618
            // This must stay in step with DeserializeObjectData: the count comes first, then First
            // and Second of each pair. Any other order makes stored data unreadable.
            int len = this._ldapCriteriaList.Count;
            writer.Write(len);
            for (int i = 0; i != len; ++i) {
                writer.Write(this._ldapCriteriaList[i].First);
                writer.Write(this._ldapCriteriaList[i].Second);
            }
#pragma warning restore 612,618
        }
        #endregion

        #region JsonSerialize
        /// <summary>
        ///     Not implemented.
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

        #region Evaluate
        /// <summary>
        ///     Not implemented. Use <see cref="Evaluate(string, EvaluationTypeEnum)"/> instead.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool Evaluate(object value)
        {
            throw new NotImplementedException("Use bool Evaluate(string adsPath, EvaluationTypeEnum evaluationType)");
        }
        #endregion

        #region Evaluate
        /// <summary>
        ///     Evaluates value.
        /// </summary>
        /// <param name="adsPath">Value</param>
        /// <param name="evaluationType"><see cref="EvaluationTypeEnum"/> defining how the evaluating is to be done.</param>
        /// <returns>true if evaluation was true; otherwise false.</returns>
        public bool Evaluate(string adsPath, EvaluationTypeEnum evaluationType)
        {
            bool result = false; // Assume failed evaluation.

            // The LDAPCriterias setter lowercases each criterion, so the path is lowercased too,
            // which makes the comparisons below case-insensitive in effect. A null adsPath throws
            // here.
            adsPath = adsPath.ToLower();

#pragma warning disable 612,618
            int firstIndexOfAnADSPathSearchString, lastIndexOfAnADSPathSearchString;
            // The returned index overwrites the first out value. If neither ",ou=" nor ",dc=" is
            // found, the result is false and no criteria are checked.
            firstIndexOfAnADSPathSearchString = Common.Functions.StringIndexOfAny(adsPath, ADSPATH_SEARCH_STRINGS, false, out firstIndexOfAnADSPathSearchString, out lastIndexOfAnADSPathSearchString);
            if(firstIndexOfAnADSPathSearchString != -1) // Are we able to find the first section of the adsPath which is unique to the usergroup name etc.? 
            {
                // The +1 drops the leading comma. For "cn=mygroup,ou=myorg,dc=example,dc=com" with
                // the index of ",ou=" at 10, the remainder is "ou=myorg,dc=example,dc=com".
                adsPath = adsPath.Substring(firstIndexOfAnADSPathSearchString + 1);

                // Only Second of each pair is compared, and First is not used in evaluation. An
                // empty list gives false.
                for(int i = 0, ii = this._ldapCriteriaList.Count; i != ii; ++i)
                {
                    // Equals uses an invariant-culture comparison and EndsWith uses the current
                    // culture, but both are case-sensitive. The first criterion that matches ends
                    // the search.
                    if((evaluationType == EvaluationTypeEnum.Equals && adsPath.Equals(this._ldapCriteriaList[i].Second, StringComparison.InvariantCulture)) || (evaluationType == EvaluationTypeEnum.EndsWith && adsPath.EndsWith(this._ldapCriteriaList[i].Second)))
                    {
                        result = true;
                        break;
                    }
                }
            }
#pragma warning restore 612,618

            return result;
        }
        #endregion

        #region LDAPCriterias

        /// <summary>
        ///     Contains search criterias to be used when validating an adsPath.
        /// </summary>
        /// <example>
        ///     DN Usergroup criterias e.g.
        ///         LDAPCriteria: CN=MyGroup,OU=MyOrg,DC=example,DC=com             ; Entire path to usergroup in AD.
        ///
        ///     DC OU usergroup criteria e.g.
        ///         LDAPCriteria: MyOrg,OU=MyOGroup,DC=example,DC=com              ; Entire path to OU and usergroup in AD.
        ///         LDAPCriteria: MyGroup                                           ; The usergroup's name.
        ///
        ///     DC OU usergroup criteria e.g.
        ///         LDAPCriteria: MyOrg,MyOGroup,DC=example,DC=com                 ; Entire path to OU and usergroup in AD.
        ///         LDAPCriteria: MyGroup                                           ; The usergroup's name.
        ///
        ///     OU usergroup criteria e.g.
        ///         LDAPCriteria: OU=MyOrg,OU=MyOGroup                              ; Entire path to OU and usergroup in AD.
        ///                                                                         ; May not be root (e.g. MyOGroup,MyOrg does not work).
        ///         LDAPCriteria: MyGroup                                           ; The usergroup's name.
        /// </example>
        #pragma warning disable 612,618
        public Common.Datatypes.IPair<string, string>[] LDAPCriterias
        {
            // Each call returns a new array, so changing the array does not change the list,
            // though the pair objects are the same ones.
            get { return (this._ldapCriteriaList.ToArray()); }

            set
            {
                // A null array, or a pair with a null Second, throws. Second is lowercased to
                // match the lowercased path in Evaluate, while First is kept as given.
                int len = value.Length;
                this._ldapCriteriaList = new List<Common.Datatypes.IPair<string, string>>(len);
                for (int i = 0; i != len; ++i)
                {
                    this._ldapCriteriaList.Add(new Common.Datatypes.Pair<string, string>(value[i].First, value[i].Second.ToLower()));
                }

                // Sort: LDAPCriterias of strings with greater length come first....
                this._ldapCriteriaList.Sort(delegate (Common.Datatypes.IPair<string, string> s1, Common.Datatypes.IPair<string, string> s2)
                {
                    // Negating the length comparison puts the longest Second first, e.g.
                    // "ou=myorg,dc=example" (19) before "mygroup" (7). List.Sort is not stable, so
                    // pairs of equal length may change order.
                    return (s1.Second.Length.CompareTo(s2.Second.Length) * -1);
                });
            }
        }
        #endregion
        #pragma warning restore 612,618

        #region RegisterSerializationSurrogate
        /// <summary>
        ///     Registers the custom surrogate that should be used during serialization.
        /// </summary>
        public override void RegisterSerializationSurrogate()
        {
            // Registering lets SerializationWriter route this type through the surrogate, whose
            // Deserialize turns the old layout into the newer criteria type.
            Common.IO.Serialization.SerializationWriter.TypeSurrogates.Add(new MailGatewayActiveDirectoryUsergroupCriteriaFastSerializationTypeSurrogate());
        }
        #endregion

        #endregion


        #region Fields

        // Used to split adsPath up into useful pieces.
        private static readonly string[] ADSPATH_SEARCH_STRINGS = new string[]
        {
            ",ou=",
            ",dc="
        };

        // Contains search criterias to be used when validating an adsPath.
        private List<Common.Datatypes.IPair<string, string>> _ldapCriteriaList = new List<Common.Datatypes.IPair<string, string>>();
        #endregion

        #region Nested types

        #region EvaluationTypeEnum
        /// <summary>
        ///     Defines the evaluationtype which is used when doing an adsPath evaluation.
        /// </summary>
        public enum EvaluationTypeEnum : byte
        {
            /// <summary>
            ///     A crucial complete equal match is done.
            /// </summary>
            Equals = 1,

            /// <summary>
            ///     The specified path should end at the usergroup.
            /// </summary>
            EndsWith
        }
        #endregion

        #endregion
    }
}
