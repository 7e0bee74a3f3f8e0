using System.Runtime.InteropServices;

namespace PellaLor.Common.IO.Serialization
{
    [ComVisible(false)]
    public sealed class VersionDeserializationBinderInformation
    {
        public readonly string Typename;
        public readonly string ReplacementTypename;
        public readonly string AssemblyVersionSearchString;
        public readonly string AssemblyVersionReplaceString;

        /// <summary>
        /// Sentinel value for Typename meaning the entry applies to every type in the assembly, not
        /// to one named type.
        /// </summary>
        public static readonly string ANYTYPE = "ANYGIVENTYPEINASSEMBLY";

        /// <summary>
        /// A rule: objects of the type (or ANYTYPE) in an assembly whose name matches the search
        /// expression bind to the replacement type, in the assembly name with the match replaced.
        /// </summary>
        public VersionDeserializationBinderInformation(string typename, string replacementTypename, string assemblyVersionSearchString, string assemblyVersionReplaceString)
        {
            Typename = typename;
            ReplacementTypename = replacementTypename;
            AssemblyVersionSearchString = assemblyVersionSearchString;
            AssemblyVersionReplaceString = assemblyVersionReplaceString;
        }

        /// <summary>
        /// A rule that binds objects of the type, in an assembly whose name matches the search
        /// expression ("Name, Version=…"), to the replacement type in its assembly as it is loaded now.
        /// </summary>
        public VersionDeserializationBinderInformation(string typename, string assemblyVersionSearchString, System.Type replacementType)
            : this(typename, replacementType.FullName, assemblyVersionSearchString,
                   replacementType.Assembly.GetName().Name + ", Version=" + replacementType.Assembly.GetName().Version.ToString(4))
        {
        }
    }
}
