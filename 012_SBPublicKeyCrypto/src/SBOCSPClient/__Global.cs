/*
 * Builds the pieces an OCSP client needs to identify a certificate and to encode request fields. A
 * process-wide TElOCSPClientManager is shared through a use count: OCSPClientManagerAddRef creates
 * it on first use, and OCSPClientManagerRelease frees it when the count returns to zero, so each
 * AddRef needs one matching Release. The hashing helpers turn an issuer name or public key into
 * the digests of an OCSP certificate ID. The Write helpers emit DER byte arrays through SBASN1 for
 * nonces, extensions and algorithm identifiers.
 */
using System;

using SBCustomCertStorage;
using SBLDAPClient;
using SBUtils;
using SBStrUtils;
using SBSocket;
using SBWinSock;
using SBWinsockSockets;
using SBChunkMan;
using SBActiveSocket;
using SBLDAPXchgClient;
using SBHashFunction;
using SBPKCS7;
using SBPKCS7Utils;
using SBX509;
using SBRDN;
using SBSHA;
using SBCustomCertStorageProviders;
using SBPublicKeyCryptography;
using SBConstants;
using SBASN1Tree;
using SBASN1;
using SBOCSPCommon;
using SBOCSPResponse;
using SBOCSPRequest;
using SBMD;
using SBSocketCommon;
using SBWinsockDynamic;
using SBCRLCommon;
using SBLDAPMessages;

namespace SBOCSPClient
{
	public sealed class __Global
	{
		/// <summary>
		/// Shared manager instance; null until the first AddRef and null again after the last
		/// Release.
		/// </summary>
		internal static TElOCSPClientManager OCSPClientManager = null;
		/// <summary>
		/// Number of AddRef calls not yet matched by a Release.
		/// </summary>
		internal static int OCSPClientManagerUseCount = 0;
		/// <summary>
		/// Option bit values; being 1 and 2, they can be combined with bitwise or.
		/// </summary>
		public const int ocoIncludeVersion = 1;
		public const int ocoIncludeSupportedResponseTypes = 2;
		
		internal const string SInvalidOCSPResponse = "Invalid OCSP response";
		internal const string SInvalidSingleResponse = "Invalid single OCSP response";
		internal const string SUnsupportedSignatureAlgorithm = "Unsupported signature algorithm";
		
		/// <summary>
		/// Only static members live here; the private constructor keeps the class from being
		/// instantiated.
		/// </summary>
		private __Global() {}
		
		/// <summary>
		/// Every caller gets the same instance while the count is above zero; each call raises the
		/// count by one.
		/// </summary>
		public static TElOCSPClientManager OCSPClientManagerAddRef()
		{
			if (OCSPClientManager == null)
				OCSPClientManager = new TElOCSPClientManager();
			OCSPClientManagerUseCount++;
			return OCSPClientManager;
		}

		public static void OCSPClientManagerRelease()
		{
			// When the count reaches zero the manager is freed and the field becomes null, so a
			// later AddRef builds a fresh one.
			OCSPClientManagerUseCount--;
			if (OCSPClientManagerUseCount == 0)
			{
				// FreeAndNil takes an object by ref, so the field goes through a local and is cast
				// back to pick up the null.
				object tempRefparam = OCSPClientManager;
				SBUtils.__Global.FreeAndNil(ref tempRefparam);
				OCSPClientManager = tempRefparam as TElOCSPClientManager;
			}
		}

		/// <summary>
		/// SHA-1 of the whole array, converted from the 160-bit digest record into a 20-byte array.
		/// </summary>
		internal static byte[] SHA1Digest(byte[] d)
		{
			SBUtils.TMessageDigest160 Digest = SBSHA.__Global.HashSHA1(d);
			return SBUtils.__Global.DigestToBinary160(Digest);
		}

		/// <summary>
		/// Hashes the DER form of the certificate's issuer name with the hash algorithm given by
		/// OID, as needed for the issuerNameHash field of an OCSP CertID.
		/// </summary>
		internal static byte[] issuerNameHash(SBX509.TElX509Certificate cert, byte[] Hash_OID)
		{
			byte[] temp;
			byte[] result;
			SBASN1Tree.TElASN1ConstrainedTag Tag;
			SBHashFunction.TElHashFunction h;
			int PutSize;
			Tag = new SBASN1Tree.TElASN1ConstrainedTag();
			cert.IssuerRDN.SaveToTag(Tag);
			temp = null;
			PutSize = (int)0;
			// PutSize from this first pass sizes the buffer; the second pass fills it, and the
			// length is then cut to the final PutSize.
			Tag.SaveToBuffer(ref temp, ref PutSize);
			SBUtils.__Global.SetLength(ref temp, PutSize);
			Tag.SaveToBuffer(ref temp, ref PutSize);
			SBUtils.__Global.SetLength(ref temp, PutSize);
			// The hash object is freed in the finally block even if Update or Finish throws.
			h = new SBHashFunction.TElHashFunction(Hash_OID, null);
			try
			{
				h.Update(temp, 0, PutSize);
				result = h.Finish();
			}
			finally
			{
				object tempRefparam = h;
				SBUtils.__Global.FreeAndNil(ref tempRefparam);
				h = tempRefparam as SBHashFunction.TElHashFunction;
			}
			object tempRefparam2 = Tag;
			SBUtils.__Global.FreeAndNil(ref tempRefparam2);
			Tag = tempRefparam2 as SBASN1Tree.TElASN1ConstrainedTag;
			return result;
		}

		/// <summary>
		/// SHA-1 of the certificate's public key blob; unlike GetOCSPCertID, the algorithm here is
		/// fixed.
		/// </summary>
		internal static byte[] publicKeyHash(SBX509.TElX509Certificate cert)
		{
			byte[] keyBits;
			cert.GetPublicKeyBlob(out keyBits);
			return SHA1Digest(keyBits);
		}

		/// <summary>
		/// Produces SEQUENCE { SEQUENCE { nonce OID, OCTET STRING value } }, a one-item extension
		/// list holding the nonce.
		/// </summary>
		internal static byte[] WriteNonce(byte[] value)
		{
			byte[] noncebit;
			byte[][] temp = default(byte[][]);
			SBUtils.__Global.SetLength(ref temp, 2);
			temp[0] = SBASN1.__Global.WriteOID(SBOCSPCommon.__Global.SB_OCSP_OID_NONCE);
			temp[1] = SBASN1.__Global.WriteOctetString(value);
			noncebit = SBASN1.__Global.WriteSequence(temp);
			// The two-item array is reused as a one-item array so the inner extension can be
			// wrapped in the outer sequence.
			SBUtils.__Global.SetLength(ref temp, 1);
			temp[0] = noncebit;
			return SBASN1.__Global.WriteSequence(temp);
		}

		/// <summary>
		/// Encodes SEQUENCE { OID, value }. A nonzero valueType is written as the tag byte around
		/// the raw value; for example, 4 gives an OCTET STRING. Zero means value is already encoded
		/// and is inserted unchanged.
		/// </summary>
		internal static byte[] WriteExtension(byte[] oid, byte[] value, int valueType)
		{
			byte[][] temp = default(byte[][]);
			SBUtils.__Global.SetLength(ref temp, 2);
			temp[0] = SBASN1.__Global.WriteOID(oid);
			if (valueType != 0)
				temp[1] = SBASN1.__Global.WritePrimitive((byte)valueType, value);
			else
				temp[1] = value;
			return SBASN1.__Global.WriteSequence(temp);
		}

		/// <summary>
		/// AlgorithmIdentifier form SEQUENCE { OID, NULL }; the parameters are always NULL.
		/// </summary>
		internal static byte[] WriteHashAlgorithm(byte[] Hash_Oid)
		{
			byte[][] temp = default(byte[][]);
			SBUtils.__Global.SetLength(ref temp, 2);
			temp[0] = SBASN1.__Global.WriteOID(Hash_Oid);
			temp[1] = SBASN1.__Global.WriteNULL();
			return SBASN1.__Global.WriteSequence(temp);
		}

		/// <summary>
		/// Fills both CertID hashes using the algorithm DigestAlg: the name hash is taken over the
		/// DER of Cert's issuer name, and the key hash over Issuer's public key blob. With a null
		/// Issuer, or a key blob of zero length, IssuerKeyHash is the empty buffer instead of a
		/// digest.
		/// </summary>
		internal static void GetOCSPCertID(SBX509.TElX509Certificate Cert, SBX509.TElX509Certificate Issuer, int DigestAlg, ref byte[] IssuerNameHash, ref byte[] IssuerKeyHash)
		{
			SBHashFunction.TElHashFunction h;
			SBASN1Tree.TElASN1ConstrainedTag Tag;
			int PutSize;
			byte[] Buf = null;
			byte[] buf2 = null;
			Tag = new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				Cert.IssuerRDN.SaveToTag(Tag);
				PutSize = (int)0;
				// Same two-pass sizing as in issuerNameHash: the first PutSize sets the length,
				// and the second call fills the buffer.
				Tag.SaveToBuffer(ref Buf, ref PutSize);
				SBUtils.__Global.SetLength(ref Buf, PutSize);
				Tag.SaveToBuffer(ref Buf, ref PutSize);
				SBUtils.__Global.SetLength(ref Buf, PutSize);
			}
			finally
			{
				object tempRefparam = Tag;
				SBUtils.__Global.FreeAndNil(ref tempRefparam);
				Tag = tempRefparam as SBASN1Tree.TElASN1ConstrainedTag;
			}
			if (Issuer != null)
			{
				PutSize = (int)0;
				// The same two-pass sizing, applied to the issuer's key blob.
				Issuer.GetPublicKeyBlob(ref buf2, ref PutSize);
				SBUtils.__Global.SetLength(ref buf2, PutSize);
				Issuer.GetPublicKeyBlob(ref buf2, ref PutSize);
				SBUtils.__Global.SetLength(ref buf2, PutSize);
			}
			else
				SBUtils.__Global.SetLength(ref buf2, 0);
			h = new SBHashFunction.TElHashFunction(DigestAlg, null);
			try
			{
				h.Update(Buf, 0, ((System.Array)Buf) != null ? ((System.Array)Buf).Length : 0);
				IssuerNameHash = h.Finish();
				// Reset drops the name bytes from the hash state, so the key hash covers only
				// buf2.
				h.Reset();
				if ((((System.Array)buf2) != null ? ((System.Array)buf2).Length : 0) > 0)
				{
					h.Update(buf2, 0, ((System.Array)buf2) != null ? ((System.Array)buf2).Length : 0);
					IssuerKeyHash = h.Finish();
				}
				else
					IssuerKeyHash = SBUtils.__Global.EmptyBuffer;
			}
			finally
			{
				object tempRefparam2 = h;
				SBUtils.__Global.FreeAndNil(ref tempRefparam2);
				h = tempRefparam2 as SBHashFunction.TElHashFunction;
			}
		}

		/// <summary>
		/// Works like the certificate overload, but the issuer name comes from the PKCS#7 signer's
		/// Issuer field; Issuer still supplies the key blob.
		/// </summary>
		internal static void GetOCSPCertID(SBPKCS7.TElPKCS7Issuer Signer, SBX509.TElX509Certificate Issuer, int DigestAlg, ref byte[] IssuerNameHash, ref byte[] IssuerKeyHash)
		{
			SBHashFunction.TElHashFunction h;
			SBASN1Tree.TElASN1ConstrainedTag Tag;
			int PutSize;
			byte[] Buf = null;
			byte[] buf2 = null;
			Tag = new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				Signer.Issuer.SaveToTag(Tag);
				PutSize = (int)0;
				Tag.SaveToBuffer(ref Buf, ref PutSize);
				SBUtils.__Global.SetLength(ref Buf, PutSize);
				Tag.SaveToBuffer(ref Buf, ref PutSize);
				SBUtils.__Global.SetLength(ref Buf, PutSize);
			}
			finally
			{
				object tempRefparam = Tag;
				SBUtils.__Global.FreeAndNil(ref tempRefparam);
				Tag = tempRefparam as SBASN1Tree.TElASN1ConstrainedTag;
			}
			if (Issuer != null)
			{
				PutSize = (int)0;
				Issuer.GetPublicKeyBlob(ref buf2, ref PutSize);
				SBUtils.__Global.SetLength(ref buf2, PutSize);
				Issuer.GetPublicKeyBlob(ref buf2, ref PutSize);
				SBUtils.__Global.SetLength(ref buf2, PutSize);
			}
			else
				SBUtils.__Global.SetLength(ref buf2, 0);
			h = new SBHashFunction.TElHashFunction(DigestAlg, null);
			try
			{
				h.Update(Buf, 0, ((System.Array)Buf) != null ? ((System.Array)Buf).Length : 0);
				IssuerNameHash = h.Finish();
				h.Reset();
				if ((((System.Array)buf2) != null ? ((System.Array)buf2).Length : 0) > 0)
				{
					h.Update(buf2, 0, ((System.Array)buf2) != null ? ((System.Array)buf2).Length : 0);
					IssuerKeyHash = h.Finish();
				}
				else
					IssuerKeyHash = SBUtils.__Global.EmptyBuffer;
			}
			finally
			{
				object tempRefparam3 = h;
				SBUtils.__Global.FreeAndNil(ref tempRefparam3);
				h = tempRefparam3 as SBHashFunction.TElHashFunction;
			}
		}
	}
}
