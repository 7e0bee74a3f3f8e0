/*
 * Defines constants in one static holder class: integer codes grouped by name prefix, error codes
 * built from a facility base, and property identifiers made by casting strings to
 * TBufferTypeConst. Nothing here runs logic; other code reads these values, and the Unit class in
 * the DES code derives from __Global to reach them without qualifying each name. Each integer
 * group starts at 0 and counts up by one with no gaps. The property identifiers are static
 * readonly rather than const because a const field cannot hold the result of a user-defined
 * conversion.
 */
using SBUtils;

namespace SBCryptoProv {

    /// <summary>
    /// No constructor is declared, so the default public one exists, but an instance carries no
    /// state; members are read through the type name or inherited by deriving classes.
    /// </summary>
    public class __Global {
        /// <summary>
        /// Algorithm class codes 0 to 4; callers compare plain integers against these, so
        /// renumbering changes the meaning of any value already stored or passed around.
        /// </summary>
        public const int SB_ALGCLASS_NONE = 0;
        public const int SB_ALGCLASS_BLOCK = 1;
        public const int SB_ALGCLASS_STREAM = 2;
        public const int SB_ALGCLASS_PUBLICKEY = 3;
        public const int SB_ALGCLASS_HASH = 4;
        /// <summary>
        /// Symmetric mode codes 0 to 7 with DEFAULT at 0. The integer 1 is SB_ALGCLASS_BLOCK in the
        /// group above and SB_SYMENC_MODE_BLOCK here, so a bare int does not say which group it
        /// belongs to; keep each value paired with its group.
        /// </summary>
        public const int SB_SYMENC_MODE_DEFAULT = 0;
        public const int SB_SYMENC_MODE_BLOCK = 1;
        public const int SB_SYMENC_MODE_CBC = 2;
        public const int SB_SYMENC_MODE_CFB8 = 3;
        public const int SB_SYMENC_MODE_CTR = 4;
        public const int SB_SYMENC_MODE_ECB = 5;
        public const int SB_SYMENC_MODE_CCM = 6;
        public const int SB_SYMENC_MODE_GCM = 7;
        /// <summary>
        /// Only two padding codes exist, 0 for none and 1 for PKCS5; any other integer has no
        /// constant here.
        /// </summary>
        public const int SB_SYMENC_PADDING_NONE = 0;
        public const int SB_SYMENC_PADDING_PKCS5 = 1;
        /// <summary>
        /// Verification result codes 0 to 3; success is 0, so a success check is a comparison with
        /// zero, and the three non-zero codes separate a bad signature, a missing key and other
        /// failure.
        /// </summary>
        public const int SB_VR_SUCCESS = 0;
        public const int SB_VR_INVALID_SIGNATURE = 1;
        public const int SB_VR_KEY_NOT_FOUND = 2;
        public const int SB_VR_FAILURE = 3;
        /// <summary>
        /// Operation type codes 0 to 12 in one consecutive run; appending a new operation at the
        /// end keeps the existing numbers unchanged.
        /// </summary>
        public const int SB_OPTYPE_NONE = 0;
        public const int SB_OPTYPE_ENCRYPT = 1;
        public const int SB_OPTYPE_DECRYPT = 2;
        public const int SB_OPTYPE_SIGN = 3;
        public const int SB_OPTYPE_SIGN_DETACHED = 4;
        public const int SB_OPTYPE_VERIFY = 5;
        public const int SB_OPTYPE_VERIFY_DETACHED = 6;
        public const int SB_OPTYPE_HASH = 7;
        public const int SB_OPTYPE_KEY_GENERATE = 8;
        public const int SB_OPTYPE_KEY_DECRYPT = 9;
        public const int SB_OPTYPE_RANDOM = 10;
        public const int SB_OPTYPE_KEY_CREATE = 11;
        public const int SB_OPTYPE_KEYSTORAGE_CREATE = 12;
        /// <summary>
        /// Error codes combine the facility base, the error flag and a small number: 0x15000 +
        /// 0x800 + 0x1 gives 0x15801, and each ERROR_CP_ value below follows this pattern, so
        /// subtracting 0x15800 leaves the distinguishing number, for example 7 for
        /// ERROR_CP_BUFFER_TOO_SMALL.
        /// </summary>
        public const int ERROR_FACILITY_CRYPTOPROV = 0x15000;
        public const int ERROR_CRYPTOPROV_ERROR_FLAG = 0x800;
        public const int ERROR_CP_NOT_INITIALIZED = 0x15801;
        public const int ERROR_CP_FEATURE_NOT_SUPPORTED = 0x15802;
        public const int ERROR_CP_INVALID_KEY_SIZE = 0x15805;
        public const int ERROR_CP_INVALID_IV_SIZE = 0x15806;
        public const int ERROR_CP_BUFFER_TOO_SMALL = 0x15807;
        /// <summary>
        /// This value is 1 and lies outside the 0x158xx pattern of the ERROR_CP_ codes above, so it
        /// cannot be built from the facility and flag constants.
        /// </summary>
        public const int SB_CRYPTOPROV_GENERAL_ERROR = 1;

        #region Property strings

        /// <summary>
        /// Provider property identifiers; static readonly fields are set once by the type
        /// initializer and cannot be reassigned afterwards.
        /// </summary>
        public static readonly TBufferTypeConst
            SB_PROVPROP_DLL_PATH = (TBufferTypeConst)"dll-path@mivazo.com",
            SB_PROVPROP_SESSION_HANDLE = (TBufferTypeConst)"session-handle@mivazo.com",
            SB_PROVPROP_WINDOW_HANDLE = (TBufferTypeConst)"window-handle@mivazo.com";

        /// <summary>
        /// Key property identifiers, most grouped by a text prefix such as rsa-, dsa-, elg-, dh-,
        /// p11-, ec- or gost-. Four of them, hash-algorithm, mgf-algorithm, trailer-field and
        /// salt-size, have exactly the same text as context identifiers declared further down, so
        /// such a pair cannot be told apart by text alone; the label identifiers do differ,
        /// strlabel here and str-label there.
        /// </summary>
        public static readonly TBufferTypeConst SB_KEYPROP_KEYFORMAT = (TBufferTypeConst)"key-format@mivazo.com",
            SB_KEYPROP_HASH_ALGORITHM = (TBufferTypeConst)"hash-algorithm@mivazo.com",
            SB_KEYPROP_MGF_ALGORITHM = (TBufferTypeConst)"mgf-algorithm@mivazo.com",
            SB_KEYPROP_TRAILER_FIELD = (TBufferTypeConst)"trailer-field@mivazo.com",
            SB_KEYPROP_SALT_SIZE = (TBufferTypeConst)"salt-size@mivazo.com",
            SB_KEYPROP_STRLABEL = (TBufferTypeConst)"strlabel@mivazo.com",
            SB_KEYPROP_RSA_M = (TBufferTypeConst)"rsa-m@mivazo.com",
            SB_KEYPROP_RSA_E = (TBufferTypeConst)"rsa-e@mivazo.com",
            SB_KEYPROP_RSA_D = (TBufferTypeConst)"rsa-d@mivazo.com",
            SB_KEYPROP_DSA_STRICT_VALIDATION = (TBufferTypeConst)"dsa-strict@mivazo.com",
            SB_KEYPROP_RSA_RAWKEY = (TBufferTypeConst)"rsa-raw-key@mivazo.com",
            SB_KEYPROP_DSA_P = (TBufferTypeConst)"dsa-p@mivazo.com",
            SB_KEYPROP_DSA_Q = (TBufferTypeConst)"dsa-q@mivazo.com",
            SB_KEYPROP_DSA_G = (TBufferTypeConst)"dsa-g@mivazo.com",
            SB_KEYPROP_DSA_X = (TBufferTypeConst)"dsa-x@mivazo.com",
            SB_KEYPROP_DSA_Y = (TBufferTypeConst)"dsa-y@mivazo.com",
            SB_KEYPROP_DSA_QBITS = (TBufferTypeConst)"dsa-qbits@mivazo.com",
            SB_KEYPROP_ELGAMAL_P = (TBufferTypeConst)"elg-p@mivazo.com",
            SB_KEYPROP_ELGAMAL_G = (TBufferTypeConst)"elg-g@mivazo.com",
            SB_KEYPROP_ELGAMAL_X = (TBufferTypeConst)"elg-x@mivazo.com",
            SB_KEYPROP_ELGAMAL_Y = (TBufferTypeConst)"elg-y@mivazo.com",
            SB_KEYPROP_DH_P = (TBufferTypeConst)"dh-p@mivazo.com",
            SB_KEYPROP_DH_G = (TBufferTypeConst)"dh-g@mivazo.com",
            SB_KEYPROP_DH_X = (TBufferTypeConst)"dh-x@mivazo.com",
            SB_KEYPROP_DH_Y = (TBufferTypeConst)"dh-y@mivazo.com",
            SB_KEYPROP_DH_PEER_Y = (TBufferTypeConst)"dh-peer-y@mivazo.com",
            SB_KEYPROP_WIN32_CERTCONTEXT = (TBufferTypeConst)"win32-certcontext@mivazo.com",
            SB_KEYPROP_EFFECTIVE_KEY_LENGTH = (TBufferTypeConst)"effective-key-length@mivazo.com",
            SB_KEYPROP_PKCS11_KEY_HANDLE = (TBufferTypeConst)"p11-key-handle@mivazo.com",
            SB_KEYPROP_PKCS11_SESSION_HANDLE = (TBufferTypeConst)"p11-session-handle@mivazo.com",
            SB_KEYPROP_PKCS11_PUBKEY_HANDLE = (TBufferTypeConst)"p11-pubkey-handle@mivazo.com",
            SB_KEYPROP_PKCS11_PERSISTENT = (TBufferTypeConst)"p11-persistent@mivazo.com",
            SB_KEYPROP_PKCS11_LABEL = (TBufferTypeConst)"p11-label@mivazo.com",
            SB_KEYPROP_PKCS11_SUBJECT = (TBufferTypeConst)"p11-subject@mivazo.com",
            SB_KEYPROP_PKCS11_ID = (TBufferTypeConst)"p11-id@mivazo.com",
            SB_KEYPROP_PKCS11_SENSITIVE = (TBufferTypeConst)"p11-sensitive@mivazo.com",
            SB_KEYPROP_PKCS11_PRIVATE = (TBufferTypeConst)"p11-private@mivazo.com",
            SB_KEYPROP_PKCS11_CREATE_PUBLIC = (TBufferTypeConst)"p11-create-public@mivazo.com",
            SB_KEYPROP_PKCS11_ADD_PRIVATE_FLAG = (TBufferTypeConst)"p11-add-private-flag@mivazo.com",
            SB_KEYPROP_PKCS11_FORCE_OBJECT_CREATION = (TBufferTypeConst)"p11-force-object-creation@mivazo.com",
            SB_KEYPROP_EC_CURVE = (TBufferTypeConst)"ec-curve@mivazo.com",
            SB_KEYPROP_EC_CURVE_INT = (TBufferTypeConst)"ec-curve-int@mivazo.com",
            SB_KEYPROP_EC_FIELD_TYPE = (TBufferTypeConst)"ec-field-type@mivazo.com",
            SB_KEYPROP_EC_FIELD_TYPE_INT = (TBufferTypeConst)"ec-field-type-int@mivazo.com",
            SB_KEYPROP_EC_FIELD_BITS = (TBufferTypeConst)"ec-field-bits@mivazo.com",
            SB_KEYPROP_EC_SUBGROUP_BITS = (TBufferTypeConst)"ec-subgroup-bits@mivazo.com",
            SB_KEYPROP_EC_FIELD = (TBufferTypeConst)"ec-field@mivazo.com",
            SB_KEYPROP_EC_FIELD_INT = (TBufferTypeConst)"ec-field-int@mivazo.com",
            SB_KEYPROP_EC_P = (TBufferTypeConst)"ec-p@mivazo.com",
            SB_KEYPROP_EC_M = (TBufferTypeConst)"ec-m@mivazo.com",
            SB_KEYPROP_EC_K1 = (TBufferTypeConst)"ec-k1@mivazo.com",
            SB_KEYPROP_EC_K2 = (TBufferTypeConst)"ec-k2@mivazo.com",
            SB_KEYPROP_EC_K3 = (TBufferTypeConst)"ec-k3@mivazo.com",
            SB_KEYPROP_EC_A = (TBufferTypeConst)"ec-a@mivazo.com",
            SB_KEYPROP_EC_B = (TBufferTypeConst)"ec-b@mivazo.com",
            SB_KEYPROP_EC_N = (TBufferTypeConst)"ec-n@mivazo.com",
            SB_KEYPROP_EC_H = (TBufferTypeConst)"ec-h@mivazo.com",
            SB_KEYPROP_EC_SEED = (TBufferTypeConst)"ec-seed@mivazo.com",
            SB_KEYPROP_EC_X = (TBufferTypeConst)"ec-x@mivazo.com",
            SB_KEYPROP_EC_Y = (TBufferTypeConst)"ec-y@mivazo.com",
            SB_KEYPROP_EC_BP = (TBufferTypeConst)"ec-bp@mivazo.com",
            SB_KEYPROP_EC_D = (TBufferTypeConst)"ec-d@mivazo.com",
            SB_KEYPROP_EC_QX = (TBufferTypeConst)"ec-qx@mivazo.com",
            SB_KEYPROP_EC_QY = (TBufferTypeConst)"ec-qy@mivazo.com",
            SB_KEYPROP_EC_Q = (TBufferTypeConst)"ec-q@mivazo.com",
            SB_KEYPROP_EC_COMPRESS_POINTS = (TBufferTypeConst)"ec-compress@mivazo.com",
            SB_KEYPROP_EC_HYBRID_POINTS = (TBufferTypeConst)"ec-hybrid@mivazo.com",
            SB_KEYPROP_GOST_R3410_1994_T = (TBufferTypeConst)"gost-R3410-1994_t@mivazo.com",
            SB_KEYPROP_GOST_R3410_1994_P = (TBufferTypeConst)"gost-R3410-1994_p@mivazo.com",
            SB_KEYPROP_GOST_R3410_1994_Q = (TBufferTypeConst)"gost-R3410-1994_q@mivazo.com",
            SB_KEYPROP_GOST_R3410_1994_A = (TBufferTypeConst)"gost-R3410-1994_a@mivazo.com",
            SB_KEYPROP_GOST_R3410_1994_X0 = (TBufferTypeConst)"gost-R3410-1994_x0@mivazo.com",
            SB_KEYPROP_GOST_R3410_1994_C = (TBufferTypeConst)"gost-R3410-1994_c@mivazo.com",
            SB_KEYPROP_GOST_R3410_1994_D = (TBufferTypeConst)"gost-R3410-1994_d@mivazo.com",
            SB_KEYPROP_GOST_R3410_1994_X = (TBufferTypeConst)"gost-R3410-1994_x@mivazo.com",
            SB_KEYPROP_GOST_R3410_1994_Y = (TBufferTypeConst)"gost-R3410-1994_y@mivazo.com",
            SB_KEYPROP_GOST_R3410_PARAMSET = (TBufferTypeConst)"gost-R3410_paramset@mivazo.com",
            SB_KEYPROP_GOST_R3410_DIGEST_PARAMSET = (TBufferTypeConst)"gost-R3410_digest_paramset@mivazo.com",
            SB_KEYPROP_GOST_R3410_ENCRYPTION_PARAMSET = (TBufferTypeConst)"gost-R3410_encryption_paramset@mivazo.com";

        /// <summary>
        /// Only three algorithm property identifiers exist, all about sizes, and none shares its
        /// text with a key or context identifier.
        /// </summary>
        public static readonly TBufferTypeConst
            SB_ALGPROP_DIGEST_SIZE = (TBufferTypeConst)"digest-size@mivazo.com",
            SB_ALGPROP_BLOCK_SIZE = (TBufferTypeConst)"block-size@mivazo.com",
            SB_ALGPROP_DEFAULT_KEY_SIZE = (TBufferTypeConst)"default-key-size@mivazo.com";

        /// <summary>
        /// Context property identifiers; the GOST entries come in pairs, one paramset and one
        /// parameters identifier each for R3411-1994 and 28147-1989.
        /// </summary>
        public static readonly TBufferTypeConst
            SB_CTXPROP_SKIP_KEYSTREAM_BYTES = (TBufferTypeConst)"skip-keystream-bytes@mivazo.com",
            SB_CTXPROP_USE_ALGORITHM_PREFIX = (TBufferTypeConst)"use-algorithm-prefix@mivazo.com",
            SB_CTXPROP_HASH_ALGORITHM = (TBufferTypeConst)"hash-algorithm@mivazo.com",
            SB_CTXPROP_INPUT_IS_HASH = (TBufferTypeConst)"input-is-hash@mivazo.com",
            SB_CTXPROP_HASH_FUNC_OID = (TBufferTypeConst)"hash-func-oid@mivazo.com",
            SB_CTXPROP_ALGORITHM_SCHEME = (TBufferTypeConst)"alg-scheme@mivazo.com",
            SB_CTXPROP_SALT_SIZE = (TBufferTypeConst)"salt-size@mivazo.com",
            SB_CTXPROP_STR_LABEL = (TBufferTypeConst)"str-label@mivazo.com",
            SB_CTXPROP_TRAILER_FIELD = (TBufferTypeConst)"trailer-field@mivazo.com",
            SB_CTXPROP_MGF_ALGORITHM = (TBufferTypeConst)"mgf-algorithm@mivazo.com",
            SB_CTXPROP_PADDING_TYPE = (TBufferTypeConst)"padding-type@mivazo.com",
            SB_CTXPROP_GOSTR3411_1994_PARAMSET = (TBufferTypeConst)"gost-R3411-1994-paramset@mivazo.com",
            SB_CTXPROP_GOSTR3411_1994_PARAMETERS = (TBufferTypeConst)"gost-R3411-1994-parameters@mivazo.com",
            SB_CTXPROP_GOST28147_1989_PARAMSET = (TBufferTypeConst)"gost-28147-1989-paramset@mivazo.com",
            SB_CTXPROP_GOST28147_1989_PARAMETERS = (TBufferTypeConst)"gost-28147-1989-parameters@mivazo.com",
            SB_CTXPROP_AEAD_NONCE = (TBufferTypeConst)"aead-nonce@mivazo.com",
            SB_CTXPROP_AEAD_TAG_SIZE = (TBufferTypeConst)"aead-tag-size@mivazo.com",
            SB_CTXPROP_AEAD_ASSOCIATED_DATA = (TBufferTypeConst)"aead-associated-data@mivazo.com",
            SB_CTXPROP_CCM_ASSOCIATED_DATA_SIZE = (TBufferTypeConst)"ccm-a-size@mivazo.com",
            SB_CTXPROP_CCM_PAYLOAD_SIZE = (TBufferTypeConst)"ccm-payload-size@mivazo.com",
            SB_CTXPROP_CTR_LITTLE_ENDIAN = (TBufferTypeConst)"ctr-little-endian@mivazo.com";

        #endregion
    }
}
