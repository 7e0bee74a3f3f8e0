/*
 * Defines the shared constants for certificate storage code: bit flags for choosing which
 * certificate fields a lookup compares, flags for how values are matched, how dates are compared
 * and how key usage is checked, a strict chain-building option, and flags for when a file storage
 * is saved. It also holds two internal ASN.1 buffer constants and two error message texts. All
 * members are static or const, so they are read through the class name and no instance state is
 * shared.
 */
using System.Runtime.InteropServices;
using SBUtils;
using SBPKCS8;
using SBX509;
using SBDSAUtils;
using SBPKCS12;
using SBRSA;
using SBConstants;

namespace SBCustomCertStorage
{
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class __Global
    {
        // Certificate match criteria
        public const short lcIssuer = 1;
        /// <summary>
        /// Each criterion is its own power of two, so several can be ORed into one short; the
        /// highest, 0x1000, still fits below the sign bit of a short.
        /// </summary>
        public const short lcSubject = 2;
        public const short lcValidity = 4;
        public const short lcPublicKeyAlgorithm = 8;
        public const short lcSignatureAlgorithm = 0x10;
        public const short lcPublicKeySize = 0x20;
        public const short lcAuthorityKeyIdentifier = 0x40;
        public const short lcSubjectKeyIdentifier = 0x80;
        public const short lcKeyUsage = 0x100;
        public const short lcEmail = 0x200;
        public const short lcSerialNumber = 0x400;
        public const short lcPublicKeyHash = 0x800;
        public const short lcCertificateHash = 0x1000;

        /// <summary>
        /// These match options are also separate bits and can be combined with the criteria flags'
        /// mask kept apart.
        /// </summary>
        public const short loExactMatch = 1;
        public const short loMatchAll = 2;

        /// <summary>
        /// The date options are separate bits, so a value may set more than one of them.
        /// </summary>
        public const short dloBefore = 1;
        public const short dloAfter = 2;
        public const short dloBetween = 4;

        public const short kuloMatchAll = 1;
        
        // chain search options
        public const short csoStrictChainBuilding = 1;

        // SaveFile options
        public const int fcsoSaveOnDestroy = 1;
        /// <summary>
        /// The save options are int bits, so fcsoSaveOnDestroy | fcsoSaveOnChange gives 5.
        /// </summary>
        public const int fcsoSaveOnFilenameChange = 2;
        public const int fcsoSaveOnChange = 4;

        internal static SBUtils.TBufferTypeConst PKCS7OID = ((TBufferTypeConst)"");
        internal static SBUtils.TBufferTypeConst PKCS7Data = ((TBufferTypeConst)"");
        internal const string SNoSignedData = "No signed data found";
        internal const string SUnableToMountStorage = "Unable to mount file storage";
    }

    /// <summary>
    /// Unit adds no members, so the inherited constants can also be reached as Unit.lcIssuer and so
    /// on.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class Unit : __Global
    {
    }
}
