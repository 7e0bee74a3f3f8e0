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
        /// The value at the index of the property as a string, or null
        /// </summary>
        public static string GetString(ResultPropertyCollection properties, string name, int index)
        {
            if (properties != null && properties.Contains(name) && properties[name].Count > index && properties[name][index] != null)
            {
                return properties[name][index].ToString();
            }
            return null;
        }

        /// <summary>
        /// The number of values of the property; 0 when it is missing
        /// </summary>
        public static int GetCount(ResultPropertyCollection properties, string name)
        {
            return properties != null && properties.Contains(name) ? properties[name].Count : 0;
        }

        /// <summary>
        /// The first value of a binary property such as objectSid, or null
        /// </summary>
        public static byte[] GetBytes(ResultPropertyCollection properties, string name)
        {
            if (properties != null && properties.Contains(name) && properties[name].Count > 0)
            {
                // Mono's directory client hands every value as text, binary ones decoded as UTF-8
                string text = properties[name][0] as string;
                return text != null ? System.Text.Encoding.UTF8.GetBytes(text) : properties[name][0] as byte[];
            }
            return null;
        }

        /// <summary>
        /// The first value of the property as a 32-bit number (e.g. userAccountControl), or 0
        /// </summary>
        public static int GetInt32(ResultPropertyCollection properties, string name)
        {
            return (int)GetInt64(properties, name);
        }

        /// <summary>
        /// The first value of the property as a 64-bit number (e.g. groupType), or 0
        /// </summary>
        public static long GetInt64(ResultPropertyCollection properties, string name)
        {
            ulong value;
            return TryGetUInt64(properties, name, out value) ? unchecked((long)value) : 0;
        }

        /// <summary>
        /// The first value of the property as an unsigned 64-bit number (e.g. msExchRecipientTypeDetails); false when the
        /// property is missing or holds no number
        /// </summary>
        public static bool TryGetUInt64(ResultPropertyCollection properties, string name, out ulong value)
        {
            value = 0;
            if (properties != null && properties.Contains(name) && properties[name].Count > 0 && properties[name][0] != null)
            {
                object raw = properties[name][0];
                try
                {
                    if (raw is string)
                    {
                        long parsed;
                        if (long.TryParse((string)raw, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out parsed))
                        {
                            value = unchecked((ulong)parsed);
                            return true;
                        }
                        return ulong.TryParse((string)raw, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out value);
                    }
                    value = unchecked((ulong)Convert.ToInt64(raw, System.Globalization.CultureInfo.InvariantCulture));
                    return true;
                }
                catch (FormatException) { }
                catch (InvalidCastException) { }
                catch (OverflowException) { }
            }
            return false;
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
            byte[] bytes = GetBytes(properties, name);
            if (bytes != null && bytes.Length == 16)
            {
                return new Guid(bytes);
            }
            return Guid.Empty;
        }
    }
}
