#region Imports

using System;
using System.Collections.Generic;
using PellaLor.Common.UserDirectory;

#endregion

namespace PellaLor.Common.Plugin.v1.UserDirectory
{
    /// <summary>
    /// The search of the administration's search controls over plug-in users: which field of a
    /// user a search looks in, and how its values must match the search term.
    /// </summary>
    public static class PluginUserSearchHelper
    {
        /// <summary>
        /// The fields a search looks in, by the index of the search control's field (username, full
        /// name, e-mail address, as the search controls list them).
        /// </summary>
        public enum SearchFieldTypeEnum
        {
            Username = 0,
            DisplayName = 1,
            Email = 2,
            /// <summary>The e-mail addresses of the distribution groups.</summary>
            DistributionList = 3,
            /// <summary>Every value a directory entry is found by: username, name and e-mail addresses.</summary>
            LdapEnabled = 4
        }

        /// <summary>
        /// How a value must match the search term (the search controls' where field).
        /// </summary>
        public enum WhereFieldEnum : byte
        {
            Equals = 1,
            StartsWith = 2,
            EndsWith = 4,
            Contains = 8
        }

        /// <summary>
        /// The field of the search control's field index.
        /// </summary>
        public static SearchFieldTypeEnum ConvertSearchFieldIndex(int searchFieldIndex)
        {
            return (SearchFieldTypeEnum)searchFieldIndex;
        }

        /// <summary>
        /// True when one of the user's values of the field matches the search term.
        /// </summary>
        public static bool IsMatch(IPluginUser user, SearchFieldTypeEnum searchField, WhereFieldEnum whereField, string searchTerm, bool ignoreCase)
        {
            foreach (string value in GetValues(user, searchField))
            {
                if (IsMatch(value, whereField, searchTerm, ignoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The user's values of the field that match the search term (case-insensitive).
        /// </summary>
        public static string[] GetSearchResult(IPluginUser user, SearchFieldTypeEnum searchField, WhereFieldEnum whereField, string searchTerm)
        {
            List<string> result = new List<string>();
            foreach (string value in GetValues(user, searchField))
            {
                if (IsMatch(value, whereField, searchTerm, true))
                {
                    result.Add(value);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// True when the address is the user's primary or one of its secondary addresses (case-insensitive).
        /// </summary>
        public static bool HasEmailAddress(IPluginUser user, string emailAddress)
        {
            foreach (string address in GetEmailAddresses(user))
            {
                if (String.Equals(address, emailAddress, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private static IEnumerable<string> GetEmailAddresses(IPluginUser user)
        {
            if (!String.IsNullOrEmpty(user.PrimarySMTPAddress))
            {
                yield return user.PrimarySMTPAddress;
            }
            if (user.SecondarySMTPAddresses != null)
            {
                foreach (string address in user.SecondarySMTPAddresses)
                {
                    if (!String.IsNullOrEmpty(address))
                    {
                        yield return address;
                    }
                }
            }
        }

        private static IEnumerable<string> GetValues(IPluginUser user, SearchFieldTypeEnum searchField)
        {
            switch (searchField)
            {
                case SearchFieldTypeEnum.Username:
                    return new string[] { user.Username };
                case SearchFieldTypeEnum.DisplayName:
                    return new string[] { user.Name };
                case SearchFieldTypeEnum.Email:
                    return GetEmailAddresses(user);
                case SearchFieldTypeEnum.DistributionList:
                    return user.UserType == UserTypeEnum.DistributionGroup ? GetEmailAddresses(user) : new string[0];
                case SearchFieldTypeEnum.LdapEnabled:
                    List<string> values = new List<string>();
                    values.Add(user.Username);
                    values.Add(user.Name);
                    values.AddRange(GetEmailAddresses(user));
                    return values;
                default:
                    return new string[0];
            }
        }

        private static bool IsMatch(string value, WhereFieldEnum whereField, string searchTerm, bool ignoreCase)
        {
            if (value == null || searchTerm == null)
            {
                return false;
            }

            StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            switch (whereField)
            {
                case WhereFieldEnum.Equals:
                    return String.Equals(value, searchTerm, comparison);
                case WhereFieldEnum.StartsWith:
                    return value.StartsWith(searchTerm, comparison);
                case WhereFieldEnum.EndsWith:
                    return value.EndsWith(searchTerm, comparison);
                case WhereFieldEnum.Contains:
                    return value.IndexOf(searchTerm, comparison) >= 0;
                default:
                    return false;
            }
        }
    }
}
