namespace PellaLor.Common.UserDirectory.LDAP
{
    using System;
    using System.DirectoryServices;

    /// <summary>
    /// Reads the properties of a DirectoryEntry; a property the entry does not hold reads as the empty value
    /// </summary>
    public static class PropertyHelper
    {
        /// <summary>
        /// The value of the property as a string, or null
        /// </summary>
        public static string GetString(PropertyCollection properties, string name)
        {
            object value = properties[name].Value;
            return value == null ? null : value.ToString();
        }

        /// <summary>
        /// The value of the property as an integer, or 0
        /// </summary>
        public static int GetInt32(PropertyCollection properties, string name)
        {
            object value = properties[name].Value;
            return value == null ? 0 : Convert.ToInt32(value);
        }
    }
}
