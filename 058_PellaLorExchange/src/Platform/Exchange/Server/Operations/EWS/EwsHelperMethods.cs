/*
 * Small helpers for Exchange Web Services calls. One relaxes XML reading of messages. One turns on
 * gzip and deflate response decompression when the configuration asks for it. The Compare
 * overloads decide whether two extended-property paths name the same property, with one overload
 * for each generated schema namespace (2007, 2010, 2013, 2016, 2019). All overloads follow the
 * same rules, and ComparePropertyTags applies the tag rule on its own. Each method returns its
 * argument or a boolean and keeps no state apart from the compression flag.
 */
using System;
using System.Xml;

using PellaLor.Common;
using PellaLor.Exchange;

namespace PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS
{
    internal static class EWSHelperMethods
    {
        /// <summary>
        /// Read once, when the class is first initialized. A later change to ExchangeConfiguration
        /// does not affect requests made after that.
        /// </summary>
        private static readonly bool UseHttpCompression = ExchangeConfiguration.EwsUseHttpCompression;

        /// <summary>
        /// Only an XmlTextReader is changed; any other reader is returned untouched. The same
        /// object comes back, not a copy.
        /// </summary>
        internal static XmlReader GetReaderForMessage(XmlReader reader)
        {
            XmlTextReader xmlTextReader = reader as XmlTextReader;
            if (xmlTextReader != null)
            {
                // With normalization off, whitespace and attribute values stay as read, and
                // character references outside the valid XML range are not rejected. This lets
                // message content that would otherwise throw still be read.
                xmlTextReader.Normalization = false;
            }

            return reader;
        }

        /// <summary>
        /// Only an HttpWebRequest, and only when the flag is set, gets decompression. The request
        /// then accepts gzip or deflate and the response body is unpacked automatically. The same
        /// request object is returned.
        /// </summary>
        internal static System.Net.WebRequest GetEwsWebRequest(System.Net.WebRequest request)
        {
            System.Net.HttpWebRequest httpWebRequest = request as System.Net.HttpWebRequest;

            if (httpWebRequest != null
                && UseHttpCompression)
            {
                httpWebRequest.AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate;
            }

            return request;
        }

        /// <summary>
        /// Two paths match when both tags are present, both parse as hex, and the parsed numbers
        /// are equal. The numbers are compared, not the strings. If a tag is missing or does not
        /// parse, the check falls through to a case-insensitive name comparison. A null argument,
        /// or one path with only a tag and the other with only a name, gives false.
        /// </summary>
        internal static bool Compare(Ex2019WebServices.PathToExtendedFieldType ef1, Ex2019WebServices.PathToExtendedFieldType ef2)
        {
            if ((ef1 != null)
                && (ef2 != null))
            {
                if (ef1.PropertyTag != null
                    && ef2.PropertyTag != null)
                {
                    // These starting values are always overwritten by the out parameters and never
                    // affect the result.
                    int tag1 = Int32.MinValue;
                    int tag2 = Int32.MinValue;

                    if ((Conversion.TryConvertHexToInt32(ef1.PropertyTag, out tag1))
                        && (Conversion.TryConvertHexToInt32(ef2.PropertyTag, out tag2)))
                    {
                        return tag1 == tag2;
                    }
                }

                // Reached only when the tag check did not decide; for example, one tag is "zz" and
                // cannot be parsed.
                if (ef1.PropertyName != null
                    && ef2.PropertyName != null)
                {
                    return Functions.StringCompareIgnoreCase(ef1.PropertyName, ef2.PropertyName);
                }
            }

            return false;
        }

        /// <summary>
        /// Same rules as the Ex2019 overload, applied to the Ex2016 generated type.
        /// </summary>
        internal static bool Compare(Ex2016WebServices.PathToExtendedFieldType ef1, Ex2016WebServices.PathToExtendedFieldType ef2)
        {
            if ((ef1 != null)
                && (ef2 != null))
            {
                if (ef1.PropertyTag != null
                    && ef2.PropertyTag != null)
                {
                    int tag1 = Int32.MinValue;
                    int tag2 = Int32.MinValue;

                    if ((Conversion.TryConvertHexToInt32(ef1.PropertyTag, out tag1))
                        && (Conversion.TryConvertHexToInt32(ef2.PropertyTag, out tag2)))
                    {
                        return tag1 == tag2;
                    }
                }

                if (ef1.PropertyName != null
                    && ef2.PropertyName != null)
                {
                    return Functions.StringCompareIgnoreCase(ef1.PropertyName, ef2.PropertyName);
                }
            }

            return false;
        }

        /// <summary>
        /// Same rules as the Ex2019 overload, applied to the Ex2013 generated type.
        /// </summary>
        internal static bool Compare(Ex2013WebServices.PathToExtendedFieldType ef1, Ex2013WebServices.PathToExtendedFieldType ef2)
        {
            if ((ef1 != null)
                && (ef2 != null))
            {
                if (ef1.PropertyTag != null
                    && ef2.PropertyTag != null)
                {
                    int tag1 = Int32.MinValue;
                    int tag2 = Int32.MinValue;

                    if ((Conversion.TryConvertHexToInt32(ef1.PropertyTag, out tag1))
                        && (Conversion.TryConvertHexToInt32(ef2.PropertyTag, out tag2)))
                    {
                        return tag1 == tag2;
                    }
                }

                if (ef1.PropertyName != null
                    && ef2.PropertyName != null)
                {
                    return Functions.StringCompareIgnoreCase(ef1.PropertyName, ef2.PropertyName);
                }
            }

            return false;
        }

        /// <summary>
        /// Same rules as the Ex2019 overload, applied to the Ex2010 generated type.
        /// </summary>
        internal static bool Compare(Ex2010WebServices.PathToExtendedFieldType ef1, Ex2010WebServices.PathToExtendedFieldType ef2)
        {
            if ((ef1 != null)
                && (ef2 != null))
            {
                if (ef1.PropertyTag != null
                    && ef2.PropertyTag != null)
                {
                    int tag1 = Int32.MinValue;
                    int tag2 = Int32.MinValue;

                    if ((Conversion.TryConvertHexToInt32(ef1.PropertyTag, out tag1))
                        && (Conversion.TryConvertHexToInt32(ef2.PropertyTag, out tag2)))
                    {
                        return tag1 == tag2;
                    }
                }

                if (ef1.PropertyName != null
                    && ef2.PropertyName != null)
                {
                    return Functions.StringCompareIgnoreCase(ef1.PropertyName, ef2.PropertyName);
                }
            }

            return false;
        }

        /// <summary>
        /// Same rules as the Ex2019 overload, applied to the Ex2007 generated type.
        /// </summary>
        internal static bool Compare(Ex2007WebServices.PathToExtendedFieldType ef1, Ex2007WebServices.PathToExtendedFieldType ef2)
        {
            if ((ef1 != null)
                && (ef2 != null))
            {
                if (ef1.PropertyTag != null
                    && ef2.PropertyTag != null)
                {
                    int tag1 = Int32.MinValue;
                    int tag2 = Int32.MinValue;

                    if ((Conversion.TryConvertHexToInt32(ef1.PropertyTag, out tag1))
                        && (Conversion.TryConvertHexToInt32(ef2.PropertyTag, out tag2)))
                    {
                        return tag1 == tag2;
                    }
                }

                if (ef1.PropertyName != null
                    && ef2.PropertyName != null)
                {
                    return Functions.StringCompareIgnoreCase(ef1.PropertyName, ef2.PropertyName);
                }
            }

            return false;
        }

        /// <summary>
        /// The tag step of Compare without the name fallback. It gives false if either string is
        /// null or fails to parse as hex, and otherwise compares the two parsed numbers.
        /// </summary>
        internal static bool ComparePropertyTags(string propertyTag1, string propertyTag2)
        {
            if (propertyTag1 != null
                && propertyTag2 != null)
            {
                int tag1 = Int32.MinValue;
                int tag2 = Int32.MinValue;

                if ((Conversion.TryConvertHexToInt32(propertyTag1, out tag1))
                    && (Conversion.TryConvertHexToInt32(propertyTag2, out tag2)))
                {
                    return tag1 == tag2;
                }
            }

            return false;
        }
    }
}
