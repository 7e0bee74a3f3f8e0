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
    }
}
