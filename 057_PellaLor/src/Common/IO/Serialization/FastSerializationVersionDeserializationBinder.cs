/*
 * Maps serialized type and assembly names onto loadable types by rewriting the assembly part with
 * regex rules taken from one static rule list. BindToType applies the first rule whose type name
 * matches, or is the ANYTYPE wildcard, and whose pattern matches the assembly name, then resolves
 * the result with Type.GetType. If that yields nothing, it falls back to GetType with the
 * untouched assembly name; GetType reapplies the rules and can substitute a replacement type name.
 * The list is static, so every binder instance and every GetType call share the same rules in the
 * same order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace PellaLor.Common.IO.Serialization
{
    /// <summary>
    /// Serialization binder which can be used when deserializing old serialized data.
    /// </summary>
    public sealed class FastSerializationVersionDeserializationBinder: SerializationBinder
    {
        /// <summary>
        /// Information list with the information which is allowed to convert between.
        /// </summary>
        private static readonly VersionDeserializationBinderInformationList _versionConvertionInfo = new VersionDeserializationBinderInformationList();
        
        /// <summary>
        /// Binds a type by its assembly version id and type to another.
        /// </summary>
        /// <param name="assemblyName"></param>
        /// <param name="typeName"></param>
        /// <returns></returns>
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = null;
            // Kept because the loop may overwrite assemblyName, and the fallback below needs the
            // name as it was received.
            string originalAssemblyName = assemblyName;

            foreach (VersionDeserializationBinderInformation info in VersionConvertionInfo)
            {
                if ((typeName == info.Typename || info.Typename == VersionDeserializationBinderInformation.ANYTYPE) == false) continue;
                // AssemblyVersionSearchString is used as a regex pattern, and a new Regex is built
                // for each rule on each call.
                Regex regex = new Regex(info.AssemblyVersionSearchString);
                if (regex.Match(assemblyName).Success == false) continue;
                
                assemblyName = regex.Replace(assemblyName, info.AssemblyVersionReplaceString);
                break;
            }

            try
            {
                type = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
            }
            catch
            {
                type = null;
            }

            if (type == null)
            {
                // With throwOnError true, this either returns a type or throws, so BindToType
                // never returns null from this branch.
                type = GetType(String.Format("{0}, {1}", typeName, originalAssemblyName), true);
            }


            return type;
        }


        /// <summary>
        /// Gets a type by its type name and its assembly name with version string.
        /// </summary>
        /// <param name="typeString"></param>
        /// <param name="throwOnError"></param>
        /// <returns></returns>
        internal static Type GetType(string typeString, bool throwOnError)
        {
            Regex regPart = new Regex("(.*?), (.*?,.*)");
            Match match = regPart.Match(typeString);
            if (match.Success)
            {
                string asmTypeName = match.Groups[1].Value;
                string asmVersion = match.Groups[2].Value;

                foreach (VersionDeserializationBinderInformation info in VersionConvertionInfo)
                {
                    if ((asmTypeName == info.Typename || info.Typename == VersionDeserializationBinderInformation.ANYTYPE) == false) continue;
                    Regex regex = new Regex(info.AssemblyVersionSearchString);
                    if (regex.Match(asmVersion).Success == false) continue;

                    // A wildcard rule keeps the original type name, while a specific rule swaps in
                    // ReplacementTypename.
                    if (info.Typename == VersionDeserializationBinderInformation.ANYTYPE)
                    {
                        typeString = asmTypeName + ", " + regex.Replace(asmVersion, info.AssemblyVersionReplaceString);
                    }
                    else
                    {
                        typeString = info.ReplacementTypename + ", " + regex.Replace(asmVersion, info.AssemblyVersionReplaceString);
                    }
                    // Returns on the first matching rule; with throwOnError false, the result can
                    // be null.
                    return Type.GetType(typeString, throwOnError);
                }
            }

            // Reached when the string does not split or no rule matches, and it throws regardless
            // of throwOnError.
            throw new ArgumentException("Could not load " + typeString);
        }

        
        /// <summary>
        /// Gets the version convertion info.
        /// </summary>
        /// <value>The version convertion info.</value>
        public static VersionDeserializationBinderInformationList VersionConvertionInfo
        {
            get
            {
                return _versionConvertionInfo;
            }
        }
        #region Nested type: VersionDeserializationBinderInformationList

        /// <summary>
        /// List of VersionDeserializationBinderInformation objects.
        /// </summary>
        public sealed class VersionDeserializationBinderInformationList : System.Collections.Generic.IEnumerable<VersionDeserializationBinderInformation>
        {
            /// <summary>
            /// Both enumerators walk this list in insertion order, which decides which rule wins.
            /// </summary>
            private readonly System.Collections.Generic.List<VersionDeserializationBinderInformation> _list;


            public VersionDeserializationBinderInformationList()
            {
                _list = new List<VersionDeserializationBinderInformation>();
            }


            #region IEnumerable<VersionDeserializationBinderInformation> Members

            public System.Collections.Generic.IEnumerator<VersionDeserializationBinderInformation> GetEnumerator()
            {
                return _list.GetEnumerator();
            }

            #endregion

            #region IEnumerable Members

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return _list.GetEnumerator();
            }

            #endregion
        }

        #endregion
    }
}
