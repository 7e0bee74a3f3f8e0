namespace PellaLor.Common.UserDirectory.LDAP
{
    using System;
    using System.DirectoryServices;

    /// <summary>
    /// Reads the properties of a SearchResult; a property the result does not hold reads as the empty value
    /// </summary>
    public static class ResultPropertyHelper
    {
        /// <summary>
        /// The first value of the property as a string, or null
        /// </summary>
        public static string GetString(ResultPropertyCollection properties, string name)
        {
            if (properties != null && properties.Contains(name) && properties[name].Count > 0 && properties[name][0] != null)
            {
                return properties[name][0].ToString();
            }
            return null;
        }

        /// <summary>
        /// All values of the property as strings; empty when the property is missing
        /// </summary>
        public static string[] GetStringArray(ResultPropertyCollection properties, string name)
        {
            if (properties != null && properties.Contains(name))
            {
                ResultPropertyValueCollection values = properties[name];
                string[] strings = new string[values.Count];
                for (int i = 0; i != strings.Length; i++)
                {
                    strings[i] = Convert.ToString(values[i]);
                }
                return strings;
            }
            return new string[0];
        }

        /// <summary>
        /// The GUID held in a binary property such as objectGUID, or Guid.Empty
        /// </summary>
        public static Guid GetObjectGuid(ResultPropertyCollection properties, string name)
        {
            if (properties != null && properties.Contains(name) && properties[name].Count > 0)
            {
                byte[] bytes = properties[name][0] as byte[];
                if (bytes != null && bytes.Length == 16)
                {
                    return new Guid(bytes);
                }
            }
            return Guid.Empty;
        }
    }
}
