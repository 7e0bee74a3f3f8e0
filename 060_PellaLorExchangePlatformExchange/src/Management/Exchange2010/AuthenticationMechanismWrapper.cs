/*
 * Exposes the integer values of the PowerShell AuthenticationMechanism enumeration, read by
 * reflection when the class is first used. Each field starts from a fixed number and is
 * overwritten by the enumeration member whose lower-cased name matches. Callers can therefore use
 * these values without a compile-time reference to that type.
 */
using System;
using System.Reflection;

using PellaLor.Common.Reflection.GAC;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Management.Exchange2010
{
    internal static class AuthenticationMechanismWrapper
    {
        static AuthenticationMechanismWrapper()
        {
            // These numbers stay in place for any name the loaded enumeration lacks.
            Default = 0;
            Basic = 1;
            Negotiate = 2;
            NegotiateWithImplicitCredential = 3;
            Credssp = 4;
            Digest = 5;
            Kerberos = 6;

            ManagementLoader.EnsureLoad();

            Type wrappedType = ManagementLoader.GetType("System.Management.Automation.Runspaces.AuthenticationMechanism", AssemblyCacheEnumEx.GetAssembly("System.Management.Automation"));
            wrappedType.GetFields(BindingFlags.Static | BindingFlags.Public);
            var values = Enum.GetValues(wrappedType);
            foreach (var val in values)
            {
                // Lower-casing makes the match case-insensitive, so a member named "Kerberos"
                // becomes "kerberos" and sets Kerberos. Names not listed in the switch are
                // ignored.
                switch (Enum.GetName(wrappedType, val).ToLowerInvariant())
                {
                    case "default":
                        Default = (Int32)val;
                        break;
                    case "basic":
                        Basic = (Int32)val;
                        break;
                    case "negotiate":
                        Negotiate = (Int32)val;
                        break;
                    case "negotiatewithimplicitcredential":
                        NegotiateWithImplicitCredential = (Int32)val;
                        break;
                    case "credssp":
                        Credssp = (Int32)val;
                        break;
                    case "digest":
                        Digest = (Int32)val;
                        break;
                    case "kerberos":
                        Kerberos = (Int32)val;
                        break;
                }
            }
        }


        /// <summary>
        /// Assigned only in the static constructor above, so every field holds either its starting
        /// number or the enumeration's value.
        /// </summary>
        public static readonly Int32 Default;
        public static readonly Int32 Basic;
        public static readonly Int32 Negotiate;
        public static readonly Int32 NegotiateWithImplicitCredential;
        public static readonly Int32 Credssp;
        public static readonly Int32 Digest;
        public static readonly Int32 Kerberos;
    }
}
