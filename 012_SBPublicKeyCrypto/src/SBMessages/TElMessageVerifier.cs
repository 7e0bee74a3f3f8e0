/*
 * Verifies PKCS#7/CMS messages of two kinds: signed data, checked against signer certificates, and
 * authenticated data, checked by recomputing a MAC with a key recovered through a recipient
 * certificate. Every public Verify and VerifyDetached overload ends up in InternalVerify.
 * InternalVerify resets per-message state, parses the message, computes content digests and hands
 * each signer to VerifySingle, which checks the signature, any countersignatures and, optionally,
 * timestamp tokens. Results of the last run stay in fields (algorithm, attributes, certificate
 * identifiers, countersignature results, timestamps, signing time) and are read back through
 * properties until the next call resets them. The VerificationOptions bit mask steers certificate
 * lookup, digest checks, timestamp checks and parsing leniency.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;

namespace SBMessages
{
	/// <summary>
	/// All results of a verification live in instance fields, so one instance cannot run two
	/// verifications at the same time without mixing their results.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElMessageVerifier : TElMessageProcessor
	{
		/// <summary>
		/// Set to true when a signer takes the PSS branch of VerifySingle; only the constructor
		/// sets it to false, so it stays true for later messages on the same instance.
		/// </summary>
		bool FUsePSS;
		/// <summary>
		/// Caller-supplied storage, searched for signer certificates when option bit 2 is set and
		/// required for authenticated data, where it must hold a recipient certificate with its
		/// private key. Dispose does not free it.
		/// </summary>
		SBCustomCertStorage.TElCustomCertStorage FCertStorage;
		/// <summary>
		/// Owned storage filled with the certificates embedded in a signed message; it is searched
		/// first when option bit 1 is set, and Reset empties it one entry at a time.
		/// </summary>
		SBCustomCertStorage.TElMemoryCertStorage FCertificates;

		/// <summary>
		/// Owned; receives the attributes copied from each checked signer or from the authenticated
		/// data, and is what ExtractValuesFromAttributes scans for the signing time.
		/// </summary>
		SBPKCS7Utils.TElPKCS7Attributes FAttributes;
		/// <summary>
		/// Holds the hash algorithm of the last check; 32767 is the value this class stores when no
		/// algorithm was resolved, as in Reset and the PSS failure paths.
		/// </summary>
		int FAlgorithm;
		int FMacAlgorithm;
		/// <summary>
		/// Default true; when false, VerifySingle returns right after the main signature check,
		/// skipping both countersignatures and timestamps.
		/// </summary>
		bool FVerifyCountersignatures;
		/// <summary>
		/// When true, detached input bytes are taken as the finished digest instead of data to be
		/// hashed.
		/// </summary>
		bool FInputIsDigest;
		System.DateTime FSigningTime;
		/// <summary>
		/// Issuer and serial-number copies: FCertIDs for the signers or MAC recipients of the
		/// message, FCSCertIDs for every countersignature parsed during the run.
		/// </summary>
		System.Collections.ArrayList FCertIDs;
		System.Collections.ArrayList FCSCertIDs;
		/// <summary>
		/// One attribute collection per parsed countersignature, in the same order as FCSCertIDs.
		/// </summary>
		System.Collections.ArrayList FCSAttributes;
		/// <summary>
		/// Owned timestamp info objects, one per timestamp-token attribute met, disposed by
		/// ClearTimestamps.
		/// </summary>
		System.Collections.ArrayList FTimestamps;
		/// <summary>
		/// Per-countersignature result codes, indexed like the countersigners of the signer checked
		/// most recently.
		/// </summary>
		int[] FCSVerificationResults;
		TSBMessageSignatureType FSignatureType;
		/// <summary>
		/// Bit mask, default 15 (bits 1, 2, 4 and 8): 1 searches FCertificates, 2 searches
		/// FCertStorage, 4 enables VerifyMessageDigests, 8 enables VerifyTimestamps, 16 parses the
		/// input as bare signed data without an outer ContentInfo, 32 lets a digest OID that is not
		/// a plain hash be resolved through its signature algorithm.
		/// </summary>
		short FVerificationOptions;
		TSBCertIDsEvent FOnCertIDs;

		/// <summary>
		/// Scans the collected attributes for signing-time entries and converts the value by its
		/// ASN.1 tag: 23 is UTCTime, 24 GeneralizedTime, and any other tag leaves FSigningTime
		/// unchanged. The loop does not stop at a match, so when several signing-time values were
		/// collected the last one with a recognised tag wins.
		/// </summary>
		void ExtractValuesFromAttributes()
		{
			int I = 0;
			byte[] T = null;
			int N = 0;

			for (I = 0; I <= (FAttributes.Count - 1); I++)
			{
				if ((SBUtils.__Global.CompareContent(FAttributes[I], SBConstants.__Global.SB_OID_SIGNING_TIME)) && (FAttributes.get_Values(I).Count > 0))
				{
					T = FAttributes.get_Values(I)[0] as byte[];
					// Returns the attribute content and reports its ASN.1 tag number in N, which
					// selects the time format below.
					T = SBASN1Tree.__Global.UnformatAttributeValue(T, out N);
					if (N == 23)
					{
						FSigningTime = SBUtils.__Global.UTCTimeToDateTime(SBUtils.__Global.StringOfBytes(T), false);
					}
					else if (N == 24)
					{
						FSigningTime = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(T));
					}
				}
			}
		}

		/// <summary>
		/// Only stores the reference; the storage remains the caller's.
		/// </summary>
		protected void SetCertStorage(SBCustomCertStorage.TElCustomCertStorage Value)
		{
			FCertStorage = Value;
		}

		/// <summary>
		/// Checks one signer and returns 0 or an error code. It finds the signer certificate and
		/// matches the signature algorithm to the key type. It then derives the signed value: the
		/// hash of the DER authenticated attributes when present, otherwise the Digest passed in.
		/// Finally it dispatches to the DSA, RSA, PSS or ECDSA check. For top-level signers it goes
		/// on to countersignatures and, with option bit 8, timestamps. Countersign is true only on
		/// the recursive call made for a countersignature.
		/// </summary>
		protected int VerifySingle(SBPKCS7.TElPKCS7Signer Signer, SBPKCS7.TElPKCS7SignedData Data, byte[] Digest, SBASN1Tree.TElASN1DataSource DataSource, bool Countersign = false)
		{
			int Result = 0;
			SBX509.TElX509Certificate Certificate = null;
			int SigAlgorithm = 0;
			int HashAlgorithm = 0;
			byte[] CalcValue = null;
			byte[] Decryption = null;
			byte[] DigestValue = null;
			int N = 0;
			int ValuePos = 0;
			int K = 0;
			int M = 0;
			int NN = 0;
			int QQ = 0;
			int i;
			SBPKCS7.TElPKCS7Signer CSSigner = null;

			// Returns 8194 when neither option-enabled certificate source holds a certificate
			// matching the signer's Issuer.
			Certificate = FindSignerCertificate(Signer);
			if (Certificate == null)
			{
				return 8194;
			}

			// FAlgorithm briefly holds the signature algorithm and is overwritten with the hash
			// algorithm after hashing.
			SigAlgorithm = SBUtils.__Global.GetSigAlgorithmByOID(Signer.DigestEncryptionAlgorithm);
			FAlgorithm = SigAlgorithm;
			// Pairs the signature algorithm with the certificate's key type. For the group sent to
			// DecryptRSAForSigner the signature is decrypted now, so Decryption is ready for the
			// byte comparison after hashing. The PSS, DSA and ECDSA groups only pass a
			// compatibility test here, and any other pairing returns 8200.
			if (((SigAlgorithm == 0)
				|| (SigAlgorithm == 2)
				|| (SigAlgorithm == 3)
				|| ((SigAlgorithm >= 7) && (SigAlgorithm <= 10)))
				&& (Certificate.PublicKeyAlgorithm == 0))
			{
				if (!DecryptRSAForSigner(Certificate, Signer, ref Decryption))
				{
					Result = 8204;
					return Result;
				}
			}
			else if (((SigAlgorithm == 11) && ((Certificate.PublicKeyAlgorithm == 0) || (Certificate.PublicKeyAlgorithm == 11)))
				|| (((SigAlgorithm == 4) || (SigAlgorithm == 5)) && (Certificate.PublicKeyAlgorithm == 4))
				|| (((SigAlgorithm >= 15) && (SigAlgorithm <= 21)) && (Certificate.PublicKeyAlgorithm == 21)))
			{
			}
			else
			{
				Result = 8200;
				return Result;
			}

			// With option bit 32, a digest OID that is not a known hash is read as a
			// signature-algorithm OID and mapped to its hash; 32767 remains when neither lookup
			// succeeds.
			HashAlgorithm = SBUtils.__Global.GetHashAlgorithmByOID(Signer.DigestAlgorithm);
			if ((HashAlgorithm == 32767) && ((FVerificationOptions & 32) == 32))
			{
				HashAlgorithm = SBUtils.__Global.GetAlgorithmByOID(Signer.DigestAlgorithm, false);
				if (HashAlgorithm != 32767)
				{
					HashAlgorithm = SBUtils.__Global.GetHashAlgorithmBySigAlgorithm(HashAlgorithm);
				}
			}

			// With authenticated attributes the signature covers their DER encoding, not the
			// content, so the attribute bytes are hashed here. The content itself is matched later
			// against the message-digest attribute by VerifyMessageDigests. Without attributes the
			// caller's Digest is the signed value, and the empty buffer passed by
			// VerifyAllSignatures2 stays empty.
			if (Signer.AuthenticatedAttributes.Count > 0)
			{
				SBHashFunction.TElHashFunction Hasher = null;
				try
				{
					Hasher = new SBHashFunction.TElHashFunction(HashAlgorithm, (SBCryptoProv.TElCPParameters)null, FCryptoProviderManager, (SBCryptoProv.TElCustomCryptoProvider)null);
				}
				catch
				{
					// Failure to create the hash function for the resolved algorithm ends the
					// check with 8212.
					Result = 8212;
					return Result;
				}
				try
				{
					Hasher.Update(Signer.AuthenticatedAttributesPlain, 0, ((Signer.AuthenticatedAttributesPlain) == null) ? (0) : (((System.Array)Signer.AuthenticatedAttributesPlain).Length));
					CalcValue = Hasher.Finish();
				}
				finally
				{
					{
						object Temp = Hasher;
						SBUtils.__Global.FreeAndNil(ref Temp);
						Hasher = Temp as SBHashFunction.TElHashFunction;
					}
				}
			}
			else
			{
				CalcValue = SBUtils.__Global.CloneBuffer(Digest);
			}

			DigestValue = CalcValue;

			FAlgorithm = HashAlgorithm;

			// FAlgorithm now holds the hash algorithm, which is what the HashAlgorithm property
			// reports unless the PSS parameters or a later countersignature check replace it.
			if ((SigAlgorithm == 4) || (SigAlgorithm == 5))
			{
				if (VerifyDSA(Certificate, Signer, DigestValue))
				{
					Result = 0;
				}
				else
				{
					Result = 8204;
				}
			}
			else if ((SigAlgorithm == 0) || (SigAlgorithm == 2) || (SigAlgorithm == 3)
				|| ((SigAlgorithm >= 7) && (SigAlgorithm <= 10)))
			{
				// The value decrypted from the signature must equal the computed digest byte for
				// byte; a mismatch here gives 8205, whereas DSA and ECDSA failures give 8204.
				if (SBUtils.__Global.CompareContent(DigestValue, Decryption))
				{
					Result = 0;
				}
				else
				{
					Result = 8205;
				}
			}
			else if (SigAlgorithm == 11)
			{
				FUsePSS = true;

				// ReadPSSParams decodes the parameters into the hash algorithm (written straight
				// into FAlgorithm), K, M, NN and QQ; only FAlgorithm and K are passed on to
				// VerifyRSAPSS.
				if (!SBPublicKeyCrypto.TElRSAKeyMaterial.MetaClass.Instance.ReadPSSParams(Signer.DigestEncryptionAlgorithmParams, 0, ((Signer.DigestEncryptionAlgorithmParams) == null) ? (0) : (((System.Array)Signer.DigestEncryptionAlgorithmParams).Length), ref FAlgorithm, ref K, ref M, ref NN, ref QQ))
				{
					FAlgorithm = 32767;
					Result = 8200;
					return Result;
				}

				// For PSS the already computed value is passed to verification as it is. An empty
				// value means the hash is not available.
				DigestValue = CalcValue;
				if (((DigestValue) == null) || (((System.Array)DigestValue).Length == 0))
				{
					FAlgorithm = 32767;
					Result = 8200;
					return Result;
				}

				if (VerifyRSAPSS(Certificate, Signer, DigestValue, FAlgorithm, K))
				{
					Result = 0;
				}
				else
				{
					Result = 8205;
				}
			}
			else if ((SigAlgorithm >= 15) && (SigAlgorithm <= 21))
			{
				if (VerifyECDSA(Certificate, Signer, DigestValue))
				{
					Result = 0;
				}
				else
				{
					Result = 8204;
				}
			}
			else
			{
				Result = 8200;
			}

			// The recursive call for a countersignature returns here, so countersignatures nested
			// inside a countersignature, and timestamps on it, are never examined.
			if (!FVerifyCountersignatures || Countersign)
			{
				return Result;
			}

			// Countersignatures are examined only if the main signature passed. Each value of each
			// countersignature attribute must be a single DER SEQUENCE (tag 32|16, i.e. 48)
			// holding a SignerInfo. A malformed value sets 8210 and breaks out of that attribute's
			// values. Every parsed one gets its issuer copy and attributes appended to FCSCertIDs
			// and FCSAttributes before any check runs.
			if (Result == 0)
			{
				System.Collections.ArrayList CSSigners = new System.Collections.ArrayList();
				for (i = 0; i <= Signer.UnauthenticatedAttributes.Count - 1; i++)
				{
					if (SBUtils.__Global.CompareContent(Signer.UnauthenticatedAttributes[i], SBConstants.__Global.SB_OID_COUNTER_SIGNATURE))
					{
						for (int j = 0; j <= Signer.UnauthenticatedAttributes.get_Values(i).Count - 1; j++)
						{
							byte[] Plain = Signer.UnauthenticatedAttributes.get_Values(i)[j] as byte[];
							SBASN1Tree.TElASN1ConstrainedTag CSSTag = new SBASN1Tree.TElASN1ConstrainedTag();
							try
							{
								if (!CSSTag.LoadFromBuffer(Plain))
								{
									Result = 8210;
									break;
								}

								if ((CSSTag.Count != 1) || (!CSSTag.GetField(0).CheckType(((byte)32) | ((byte)16), true)))
								{
									Result = 8210;
									break;
								}

								CSSigner = new SBPKCS7.TElPKCS7Signer();

								if (SBPKCS7.__Global.ProcessSignerInfo(CSSTag.GetField(0), CSSigner) != 0)
								{
									Result = 8210;
									{
										object Temp = CSSigner;
										SBUtils.__Global.FreeAndNil(ref Temp);
										CSSigner = Temp as SBPKCS7.TElPKCS7Signer;
									}

									break;
								}
							}
							finally
							{
								{
									object Temp = CSSTag;
									SBUtils.__Global.FreeAndNil(ref Temp);
									CSSTag = Temp as SBASN1Tree.TElASN1ConstrainedTag;
								}
							}
							CSSigners.Add(CSSigner);
							// A separate TElPKCS7FakedIssuer is filled field by field, copying
							// each RDN's OID, value, tag and group, so the stored identifier is
							// its own object, distinct from the parsed signer.
							SBPKCS7.TElPKCS7Issuer Issuer = new TElPKCS7FakedIssuer();
							Issuer.SerialNumber = CSSigner.Issuer.SerialNumber;
							Issuer.Issuer.Count = CSSigner.Issuer.Issuer.Count;
							for (int k = 0; k <= Issuer.Issuer.Count - 1; k++)
							{
								Issuer.Issuer.set_OIDs(k, CSSigner.Issuer.Issuer.get_OIDs(k));
								Issuer.Issuer[k] = CSSigner.Issuer.Issuer[k];
								Issuer.Issuer.set_Tags(k, CSSigner.Issuer.Issuer.get_Tags(k));
								Issuer.Issuer.set_Groups(k, CSSigner.Issuer.Issuer.get_Groups(k));
							}
							FCSCertIDs.Add(Issuer);
							SBPKCS7Utils.TElPKCS7Attributes Attrs = new SBPKCS7Utils.TElPKCS7Attributes();
							CSSigner.AuthenticatedAttributes.Copy(Attrs);
							CSSigner.UnauthenticatedAttributes.Copy(Attrs);
							FCSAttributes.Add(Attrs);
						}
					}
				}

				// Sized to the countersignatures found for this signer. With several top-level
				// signers it ends up describing only the last one that reached this point, while
				// FCSCertIDs and FCSAttributes keep entries from all of them.
				SBUtils.__Global.SetLength(ref FCSVerificationResults, CSSigners.Count);
				for (i = 0; i <= CSSigners.Count - 1; i++)
				{
					ValuePos = 0;
					CSSigner = CSSigners[i] as SBPKCS7.TElPKCS7Signer;
					// A countersignature signs the parent's signature value, so EncryptedDigest is
					// hashed with the countersigner's own digest algorithm; an empty hash is
					// recorded as 8200 without calling VerifySingle.
					CalcValue = Signer.EncryptedDigest;
					HashAlgorithm = SBUtils.__Global.GetHashAlgorithmByOID(CSSigner.DigestAlgorithm);
					CalcValue = CalculateDigest(CalcValue, 0, ((CalcValue) == null) ? (0) : (((System.Array)CalcValue).Length), HashAlgorithm, null, null, false);
					if (((CalcValue) == null) || (((System.Array)CalcValue).Length == 0))
					{
						ValuePos = 8200;
					}

					if (ValuePos == 0)
					{
						// Recursive check with Countersign true; the hash just computed is used as
						// the signed value only when the countersigner has no authenticated
						// attributes.
						ValuePos = VerifySingle(CSSigner, null, CalcValue, null, true);
					}

					// Any failing countersignature turns an otherwise successful result into 8210,
					// while its exact code stays available per index.
					if (ValuePos != 0)
					{
						FCSVerificationResults[i] = ValuePos;
						if (Result == 0)
						{
							Result = 8210;
						}
					}
					else
					{
						// With attributes, the countersignature covered them instead, so the
						// parent-signature hash must also equal the countersigner's message-digest
						// attribute. The code starts at 8205 and drops to 0 only on a match, so a
						// missing attribute, or one with no values, leaves 8205.
						if (CSSigner.AuthenticatedAttributes.Count > 0)
						{
							ValuePos = 8205;
							for (int j = 0; j <= CSSigner.AuthenticatedAttributes.Count - 1; j++)
							{
								if (SBUtils.__Global.CompareContent(CSSigner.AuthenticatedAttributes[j], SBConstants.__Global.SB_OID_MESSAGE_DIGEST))
								{
									if (CSSigner.AuthenticatedAttributes.get_Values(j).Count > 0)
									{
										Decryption = SBASN1Tree.__Global.UnformatAttributeValue(CSSigner.AuthenticatedAttributes.get_Values(j)[0] as byte[], out N);
									}
									else
									{
										Decryption = SBUtils.__Global.EmptyBuffer;
									}

									if (SBUtils.__Global.CompareContent(Decryption, CalcValue))
									{
										ValuePos = 0;
									}

									break;
								}
							}
						}

						FCSVerificationResults[i] = ValuePos;
						if ((ValuePos != 0) && (Result == 0))
						{
							Result = 8210;
						}
					}
				}
			}

			// Timestamps are checked only when everything above succeeded and option bit 8 is set;
			// their result replaces Result.
			if ((Result == 0) && ((FVerificationOptions & 8) == 8))
			{
				Result = VerifyTimestamps(Signer);
			}

			return Result;
		}

		/// <summary>
		/// With option bit 4, recomputes the content digest for each signer that has authenticated
		/// attributes and compares it with that signer's message-digest attribute. Signers without
		/// attributes are skipped because VerifySingle already checked their signature over the
		/// content. The stream is rewound to Offset for each signer, so it must be seekable, and a
		/// Count of 0 means everything from Offset to the end. It returns 8205 on the first
		/// mismatch, 8211 when a signer has attributes but no message-digest one, and 8200 on any
		/// exception.
		/// </summary>
		protected int VerifyMessageDigests(SBPKCS7.TElPKCS7Message Msg, System.IO.Stream Stream, long Offset, long Count)
		{
			int Result = 0;
			byte[] ComputedDigest = null;
			SBHashFunction.TElHashFunction Hasher = null;
			int Alg = 0;
			byte[] PlainDigest = null;
			bool Flag = false;
			int K, I;
			int PlainLength;
			int ComputedLength;

			if (!((FVerificationOptions & 4) == 4))
			{
				return Result;
			}

			if (Count == 0)
			{
				Count = Stream.Length - Offset;
			}

			for (K = 0; K <= Msg.SignedData.SignerCount - 1; K++)
			{
				if (Msg.SignedData[K].AuthenticatedAttributes.Count == 0)
				{
					continue;
				}

				Flag = false;
				try
				{
					Stream.Position = Offset;
					// With InputIsDigest the Count bytes at Offset are compared directly, without
					// hashing.
					if (FInputIsDigest)
					{
						SBUtils.__Global.SetLength(ref ComputedDigest, (int)Count);
						Stream.Read(ComputedDigest, 0, ((ComputedDigest) == null) ? (0) : (((System.Array)ComputedDigest).Length));
					}
					else
					{
						// The algorithm is resolved here with GetAlgorithmByOID, not with the hash
						// lookup and option-32 fallback used in VerifySingle.
						Alg = SBUtils.__Global.GetAlgorithmByOID(Msg.SignedData[K].DigestAlgorithm, false);
						Hasher = new SBHashFunction.TElHashFunction(Alg, (SBCryptoProv.TElCPParameters)null, FCryptoProviderManager, (SBCryptoProv.TElCustomCryptoProvider)null);
						try
						{
							Hasher.Update(Stream, Count);
							ComputedDigest = Hasher.Finish();
						}
						finally
						{
							{
								object Temp = Hasher;
								SBUtils.__Global.FreeAndNil(ref Temp);
								Hasher = Temp as SBHashFunction.TElHashFunction;
							}
						}
					}

					for (I = 0; I <= Msg.SignedData[K].AuthenticatedAttributes.Count - 1; I++)
					{
						if (SBUtils.__Global.CompareContent(Msg.SignedData[K].AuthenticatedAttributes[I], SBConstants.__Global.SB_OID_MESSAGE_DIGEST))
						{
							Flag = true;
							// Only the first value of the attribute is compared.
							PlainDigest = Msg.SignedData[K].AuthenticatedAttributes.get_Values(I)[0] as byte[];
							PlainLength = ((PlainDigest) == null) ? (0) : (((System.Array)PlainDigest).Length);
							ComputedLength = ((ComputedDigest) == null) ? (0) : (((System.Array)ComputedDigest).Length);

							// The stored value is still DER-wrapped, so it must be an OCTET STRING
							// (tag 4) whose single length byte equals the digest size. Example: a
							// 32-byte digest needs a 34-byte value that starts with 4, 32 and
							// continues with the same 32 bytes.
							if ((PlainLength == ComputedLength + 2)
								&& (PlainDigest[0] == 4)
								&& (PlainDigest[1] == ComputedLength)
								&& SBUtils.__Global.CompareMem(PlainDigest, 2, ComputedDigest, 0, ComputedLength))
							{
								Result = 0;
							}
							else
							{
								Result = 8205;
								return Result;
							}
						}
					}

					if (!Flag)
					{
						Result = 8211;
						break;
					}
				}
				catch
				{
					Result = 8200;
					return Result;
				}
			}

			return Result;
		}

		/// <summary>
		/// Walks the signer's unauthenticated attributes for timestamp tokens and parses the first
		/// value of each into a TElClientTSPInfo. It then checks that the token's message imprint
		/// is the hash of this signer's signature value. Each parsed info object is added to
		/// FTimestamps whether or not it checked out. The first nonzero code is returned, and later
		/// tokens are still parsed and stored.
		/// </summary>
		protected int VerifyTimestamps(SBPKCS7.TElPKCS7Signer Signer)
		{
			int Result = 0;
			int I = 0;
			int Res = 0;
			byte[] Timestamp = null;
			SBTSPClient.TElClientTSPInfo Info = null;
			SBASN1Tree.TElASN1ConstrainedTag ConstrainedTag = null;
			SBASN1Tree.TElASN1ConstrainedTag ConstrainedTag2 = null;
			int Pos = 0;
			byte[] ImprintReArrEnc = null;
			byte[] ComputedDigest = null;
			byte[] MessageAlgorithmOID = null;
			byte[] MessageAlgorithmParams = null;
			SBHashFunction.TElHashFunction Hash = null;
			SBUtils.__Global.SetLength(ref Timestamp, 0);

			for (I = 0; I <= Signer.UnauthenticatedAttributes.Count - 1; I++)
			{
				if (SBUtils.__Global.CompareContent(Signer.UnauthenticatedAttributes[I], SBConstants.__Global.SB_OID_TIMESTAMP_TOKEN) && Signer.UnauthenticatedAttributes.get_Values(I).Count > 0)
				{
					Timestamp = Signer.UnauthenticatedAttributes.get_Values(I)[0] as byte[];
					Info = new SBTSPClient.TElClientTSPInfo();
					Res = Info.ParseCMS(Timestamp);
					// When parsing fails with this particular validation result, the token is read
					// as a SEQUENCE of two SEQUENCEs, and the second element is re-serialized into
					// Timestamp and parsed again as the token.
					if (Res != 0 && Info.LastValidationResult == 81921)
					{
						ConstrainedTag = new SBASN1Tree.TElASN1ConstrainedTag();
						try
						{
							if (ConstrainedTag.LoadFromBuffer(Timestamp))
							{
								if (ConstrainedTag.Count == 1 && ConstrainedTag.GetField(0).CheckType(48, true))
								{
									ConstrainedTag2 = ConstrainedTag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
									if (ConstrainedTag2.Count == 2 &&
										ConstrainedTag2.GetField(0).CheckType(48, true) &&
										ConstrainedTag2.GetField(1).CheckType(48, true))
									{
										Pos = 0;
										ConstrainedTag2.GetField(1).SaveToBuffer(ref Timestamp, 0, ref Pos);
										SBUtils.__Global.SetLength(ref Timestamp, Pos);
										ConstrainedTag2.GetField(1).SaveToBuffer(ref Timestamp, 0, ref Pos);
										SBUtils.__Global.SetLength(ref Timestamp, Pos);
										Res = Info.ParseCMS(Timestamp);
									}
								}
							}
						}
						finally
						{
							{
								object Temp = ConstrainedTag;
								SBUtils.__Global.FreeAndNil(ref Temp);
								ConstrainedTag = Temp as SBASN1Tree.TElASN1ConstrainedTag;
							}
						}
					}
					if (Res == 0)
					{
						ConstrainedTag = new SBASN1Tree.TElASN1ConstrainedTag();
						try
						{
							// The imprint must be a SEQUENCE of an AlgorithmIdentifier SEQUENCE
							// and an OCTET STRING (tag 4); any other shape gives 8218.
							ImprintReArrEnc = Info.MessageImprint;
							if (ConstrainedTag.LoadFromBuffer(ImprintReArrEnc))
							{
								if (ConstrainedTag.Count == 1 && ConstrainedTag.GetField(0).CheckType(48, true))
								{
									ConstrainedTag2 = ConstrainedTag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
									if (ConstrainedTag2.Count == 2 &&
										ConstrainedTag2.GetField(0).CheckType(48, true) &&
										ConstrainedTag2.GetField(1).CheckType(4, false))
									{
										// If the algorithm identifier cannot be read, Res keeps
										// the code from ProcessAlgorithmIdentifier instead of
										// 8218.
										Res = SBPKCS7.__Global.ProcessAlgorithmIdentifier(ConstrainedTag2.GetField(0), ref MessageAlgorithmOID, ref MessageAlgorithmParams, false);
										if (Res == 0)
										{
											Hash = new SBHashFunction.TElHashFunction(MessageAlgorithmOID, (SBCryptoProv.TElCPParameters)null, FCryptoProviderManager, (SBCryptoProv.TElCustomCryptoProvider)null);
											try
											{
												// The timestamp covers the signature value, so
												// EncryptedDigest is hashed with the imprint's
												// algorithm.
												ComputedDigest = SBUtils.__Global.CloneBuffer(Signer.EncryptedDigest);
												Hash.Update(ComputedDigest, 0, ((ComputedDigest) == null) ? (0) : (((System.Array)ComputedDigest).Length));
												ComputedDigest = Hash.Finish();
											}
											finally
											{
												{
													object Temp = Hash;
													SBUtils.__Global.FreeAndNil(ref Temp);
													Hash = Temp as SBHashFunction.TElHashFunction;
												}
											}
											// MessageAlgorithmParams is reused to hold the
											// imprint's hashed value; the lengths and then the
											// bytes must match, otherwise 8218.
											MessageAlgorithmParams = (ConstrainedTag2.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content;
											if ((((MessageAlgorithmParams) == null) ? (0) : (((System.Array)MessageAlgorithmParams).Length)) != (((ComputedDigest) == null) ? (0) : (((System.Array)ComputedDigest).Length))
												|| !SBUtils.__Global.CompareContent(MessageAlgorithmParams, ComputedDigest))
											{
												Res = 8218;
											}
											else
											{
												Res = 0;
											}
										}
									}
									else
									{
										Res = 8218;
									}
								}
								else
								{
									Res = 8218;
								}
							}
							else
							{
								Res = 8218;
							}
						}
						finally
						{
							{
								object Temp = ConstrainedTag;
								SBUtils.__Global.FreeAndNil(ref Temp);
								ConstrainedTag = Temp as SBASN1Tree.TElASN1ConstrainedTag;
							}
						}
					}
					// Keeps the first failure; later tokens cannot replace it.
					if (Result == 0 && Res != 0)
					{
						Result = Res;
					}

					FTimestamps.Add(Info);
				}
			}
			return Result;
		}

		protected int GetCertIDCount()
		{
			return FCertIDs.Count;
		}

		protected int GetCountersignatureCertIDCount()
		{
			return FCSCertIDs.Count;
		}

		/// <summary>
		/// Empties all three identifier lists, countersignature ones included;
		/// FCSVerificationResults is cleared separately by Reset.
		/// </summary>
		protected void ClearCertIDs()
		{
			FCertIDs.Clear();
			FCSCertIDs.Clear();
			FCSAttributes.Clear();
		}

		/// <summary>
		/// Goes through the recipients in order. For each it takes the first storage certificate
		/// matching the recipient's issuer, and stops at the first such certificate that has a
		/// private key. A match without a private key lets the search move on to the next
		/// recipient. Returns 8194 when no matching certificate with a private key was found and
		/// 8195 when DecryptKey cannot recover the key into Key. FCertStorage must not be null,
		/// which InternalVerify checks before calling.
		/// </summary>
		protected int ExtractMACKey(SBPKCS7.TElPKCS7AuthenticatedData AuthData, ref byte[] Key)
		{
			int Result = 0;
			SBX509.TElX509Certificate Cert = null;
			SBPKCS7.TElPKCS7Recipient Recipient = null;
			bool Found = false;
			int I = 0;
			int J = 0;

			Found = false;
			Cert = null;
			Recipient = null;

			for (I = 0; I <= AuthData.RecipientCount - 1; I++)
			{
				for (J = 0; J <= FCertStorage.Count - 1; J++)
				{
					if (__Global.CertCorrespondsToIssuer(FCertStorage[J], AuthData[I].Issuer))
					{
						Cert = FCertStorage[J];
						Recipient = AuthData[I];
						Found = true;
						break;
					}
				}
				if (Found && Cert.PrivateKeyExists)
				{
					break;
				}
			}

			if ((Found == false) || !Cert.PrivateKeyExists)
			{
				Result = 8194;
				return Result;
			}

			if (DecryptKey(Cert, Recipient, ref Key) == false)
			{
				Result = 8195;
				return Result;
			}

			return 0;
		}

		/// <summary>
		/// Unlike the identifier getters, the index is not range-checked here, so an out-of-range
		/// value raises ArrayList's ArgumentOutOfRangeException.
		/// </summary>
		protected SBTSPClient.TElClientTSPInfo GetTimestamp(int Index)
		{
			return FTimestamps[Index] as SBTSPClient.TElClientTSPInfo;
		}

		protected int GetTimestampCount()
		{
			return FTimestamps.Count;
		}

		/// <summary>
		/// Disposes each stored info object that supports IDisposable before emptying the list.
		/// </summary>
		protected void ClearTimestamps()
		{
			int I;

			for (I = 0; I <= FTimestamps.Count - 1; I++)
			{
				if (FTimestamps[I] is System.IDisposable)
				{
					(FTimestamps[I] as System.IDisposable).Dispose();
				}
			}

			FTimestamps.Clear();
		}

		/// <summary>
		/// Gets list of certificate identifiers received during the last verification operation.
		/// </summary>
		/// <remarks>
		/// List of certificate identifiers extracted by verifier during the last verification operation is
		/// available by index. Please note, this list is reset on each message verification.
		/// 
		/// Use the <see cref="CertIDCount"/> to obtain the actual identifiers count.
		/// </remarks>
		/// <param name="Index">Index of certificate identifier to obtain.</param>
		/// <returns>Certificate identifier.</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public SBPKCS7.TElPKCS7Issuer GetCertIDs(int Index)
		{
			if ((Index >= 0) && (Index < FCertIDs.Count))
			{
				return FCertIDs[Index] as SBPKCS7.TElPKCS7Issuer;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Returns null for an index outside the recorded countersignatures.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public SBPKCS7.TElPKCS7Issuer GetCountersignatureCertIDs(int Index)
		{
			if ((Index >= 0) && (Index < FCSCertIDs.Count))
			{
				return FCSCertIDs[Index] as SBPKCS7.TElPKCS7Issuer;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Returns 8214 instead of throwing for an index outside the current results, including
		/// before any countersignature was checked.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public int GetCountersignatureVerificationResults(int Index)
		{
			if ((Index >= 0) && (Index < (FCSVerificationResults == null ? 0 : FCSVerificationResults.Length)))
			{
				return FCSVerificationResults[Index];
			}
			else
			{
				return 8214;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public SBPKCS7Utils.TElPKCS7Attributes GetCountersignatureAttributes(int Index)
		{
			if ((Index >= 0) && (Index < FCSAttributes.Count))
			{
				return FCSAttributes[Index] as SBPKCS7Utils.TElPKCS7Attributes;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Frees only objects this class created; FCertStorage is left alone. Lists are emptied,
		/// and timestamp infos disposed, before the lists themselves are freed, and base.Dispose
		/// runs even if that throws. FDisposed makes repeated calls do nothing.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						{
							object Temp = FCertificates;
							SBUtils.__Global.FreeAndNil(ref Temp);
							FCertificates = Temp as SBCustomCertStorage.TElMemoryCertStorage;
						}

						{
							object Temp = FAttributes;
							SBUtils.__Global.FreeAndNil(ref Temp);
							FAttributes = Temp as SBPKCS7Utils.TElPKCS7Attributes;
						}

						ClearCertIDs();

						{
							object Temp = FCertIDs;
							SBUtils.__Global.FreeAndNil(ref Temp);
							FCertIDs = Temp as System.Collections.ArrayList;
						}

						{
							object Temp = FCSCertIDs;
							SBUtils.__Global.FreeAndNil(ref Temp);
							FCSCertIDs = Temp as System.Collections.ArrayList;
						}

						{
							object Temp = FCSAttributes;
							SBUtils.__Global.FreeAndNil(ref Temp);
							FCSAttributes = Temp as System.Collections.ArrayList;
						}

						ClearTimestamps();

						{
							object Temp = FTimestamps;
							SBUtils.__Global.FreeAndNil(ref Temp);
							FTimestamps = Temp as System.Collections.ArrayList;
						}
					}
					FDisposed = true;
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		/// <summary>
		/// Rebuilds FCertIDs from the signers' issuer fields, or from the recipients when AuthData
		/// is true, copying every RDN entry into a new TElPKCS7FakedIssuer. OnCertIDs fires
		/// afterwards, before any signature or MAC is checked, and receives the live FCertIDs list.
		/// </summary>
		protected void ExtractCertificateIDs(SBPKCS7.TElPKCS7Message Msg, bool AuthData = false)
		{
			ClearCertIDs();

			int I = 0;
			int J = 0;
			SBPKCS7.TElPKCS7Issuer CertID = null;

			if (!AuthData)
			{
				for (I = 0; I <= Msg.SignedData.SignerCount - 1; I++)
				{
					CertID = new TElPKCS7FakedIssuer();
					CertID.SerialNumber = Msg.SignedData[I].Issuer.SerialNumber;
					CertID.Issuer.Count = Msg.SignedData[I].Issuer.Issuer.Count;

					for (J = 0; J <= CertID.Issuer.Count - 1; J++)
					{
						CertID.Issuer.set_OIDs(J, Msg.SignedData[I].Issuer.Issuer.get_OIDs(J));
						CertID.Issuer[J] = Msg.SignedData[I].Issuer.Issuer[J];
						CertID.Issuer.set_Tags(J, Msg.SignedData[I].Issuer.Issuer.get_Tags(J));
						CertID.Issuer.set_Groups(J, Msg.SignedData[I].Issuer.Issuer.get_Groups(J));
					}

					FCertIDs.Add(CertID);
				}
			}
			else
			{
				for (I = 0; I <= Msg.AuthenticatedData.RecipientCount - 1; I++)
				{
					CertID = new TElPKCS7FakedIssuer();
					CertID.SerialNumber = Msg.AuthenticatedData[I].Issuer.SerialNumber;
					CertID.Issuer.Count = Msg.AuthenticatedData[I].Issuer.Issuer.Count;

					for (J = 0; J <= CertID.Issuer.Count - 1; J++)
					{
						CertID.Issuer.set_OIDs(J, Msg.AuthenticatedData[I].Issuer.Issuer.get_OIDs(J));
						CertID.Issuer[J] = Msg.AuthenticatedData[I].Issuer.Issuer[J];
						CertID.Issuer.set_Tags(J, Msg.AuthenticatedData[I].Issuer.Issuer.get_Tags(J));
						CertID.Issuer.set_Groups(J, Msg.AuthenticatedData[I].Issuer.Issuer.get_Groups(J));
					}

					FCertIDs.Add(CertID);
				}
			}

			if (FOnCertIDs != null)
			{
				FOnCertIDs(this, FCertIDs);
			}
		}
		/// <summary>
		/// Called at the start of InternalVerify so that properties never mix two messages.
		/// FSigningTime returns to the OLE Automation zero, which SigningTime then reports when no
		/// signing-time attribute is found. FUsePSS, FSignatureType and FErrorInfo are not touched
		/// here.
		/// </summary>
		protected void Reset()
		{
			ClearCertIDs();

			FAlgorithm = 32767;
			FMacAlgorithm = 32767;

			FAttributes.Count = 0;
			while (FCertificates.Count > 0)
			{
				FCertificates.Remove(0);
			}

			ClearTimestamps();
			SBUtils.__Global.SetLength(ref FCSVerificationResults, 0);
			FSigningTime = System.DateTime.FromOADate(0);
		}

		/// <summary>
		/// Requires one precomputed hash per signer, in signer order: 8198 for no signers, 8207
		/// when the counts differ. Each signer's attributes are copied into FAttributes just before
		/// it is checked. The loop stops at the first failure, so later signers are neither checked
		/// nor copied.
		/// </summary>
		protected int VerifyAllSignatures(SBPKCS7.TElPKCS7SignedData Data, System.Collections.ArrayList Hashes)
		{
			int I = 0;
			int Result = 0;
			byte[] DG = null;

			if (Data.SignerCount == 0)
			{
				Result = 8198;
				return Result;
			}

			if (Hashes.Count != Data.SignerCount)
			{
				Result = 8207;
				return Result;
			}

			Result = 0;

			for (I = 0; I <= Data.SignerCount - 1; I++)
			{
				Data[I].AuthenticatedAttributes.Copy(FAttributes);
				Data[I].UnauthenticatedAttributes.Copy(FAttributes);
				DG = Hashes[I] as byte[];
				Result = VerifySingle(Data[I], Data, DG, null, false);
				if (Result != 0)
				{
					break;
				}
			}

			return Result;
		}

		/// <summary>
		/// Same loop without a hash list: an empty digest is passed, so the signed value comes only
		/// from the authenticated attributes when a signer has them.
		/// </summary>
		protected int VerifyAllSignatures2(SBPKCS7.TElPKCS7Message Msg, SBASN1Tree.TElASN1DataSource DataSource)
		{
			int I = 0;
			int Result = 0;

			if (Msg.SignedData.SignerCount == 0)
			{
				Result = 8198;
				return Result;
			}

			Result = 0;

			for (I = 0; I <= Msg.SignedData.SignerCount - 1; I++)
			{
				Msg.SignedData[I].AuthenticatedAttributes.Copy(FAttributes);
				Msg.SignedData[I].UnauthenticatedAttributes.Copy(FAttributes);
				Result = VerifySingle(Msg.SignedData[I], Msg.SignedData, SBUtils.__Global.EmptyBuffer, DataSource, false);
				if (Result != 0)
				{
					break;
				}
			}

			return Result;
		}

		/// <summary>
		/// Searches the embedded certificates first (bit 1) and the external storage only when that
		/// found nothing (bit 2). Returns null when neither bit is set, when nothing matches, or
		/// when the storage is needed and FCertStorage is null.
		/// </summary>
		protected SBX509.TElX509Certificate FindSignerCertificate(SBPKCS7.TElPKCS7Signer Signer)
		{
			bool Found = false;
			int I = 0;
			SBX509.TElX509Certificate Result = null;

			if ((FVerificationOptions & 1) == 1)
			{
				for (I = 0; I <= FCertificates.Count - 1; I++)
				{
					if (__Global.CertCorrespondsToIssuer(FCertificates[I], Signer.Issuer))
					{
						Result = FCertificates[I];
						Found = true;
						break;
					}
				}
			}

			if (!Found && ((FVerificationOptions & 2) == 2))
			{
				if (FCertStorage == null)
				{
					return Result;
				}
				for (I = 0; I <= FCertStorage.Count - 1; I++)
				{
					if (__Global.CertCorrespondsToIssuer(FCertStorage[I], Signer.Issuer))
					{
						Result = FCertStorage[I];
						break;
					}
				}
			}

			return Result;
		}

		/// <summary>
		/// Central routine behind every overload. Source is detached content, or null for
		/// enveloping messages; Signature is the encoded message; Output receives the embedded
		/// content when Source is null. A count of 0 means read to the end. Returns 0 on success
		/// and 8203 for a content type that is neither signed nor authenticated data.
		/// </summary>
		protected int InternalVerify(System.IO.Stream Source, System.IO.Stream Signature, System.IO.Stream Output, long SourceCount = 0, long SigCount = 0)
		{
			int Result = -1;
			SBPKCS7.TElPKCS7Message Message = null;
			byte[] HashKey = null;
			byte[] ComputedMAC = null;
			int I = 0;
			int J = 0;
			byte[] Buf = new byte[65536];
			SBUtils.__Global.CheckLicenseKey();
			byte[] ComputedDigest = null;
			System.Collections.ArrayList ComputedMACHolder = null;
			SBHashFunction.TElHashFunction Hasher = null;
			System.Collections.ArrayList Hashes = null;
			SBASN1Tree.TElASN1DataSource DataSource = null;
			System.IO.Stream Stream = null;
			long Offset;
			long Count;
			bool Flag;

			if (SBUtils.__Global.GetVersion() != 0 || SBUtils.__Global.GetUserName() != SBUtils.__Global.GetCompanyName())
			{
				System.Threading.Thread.Sleep(1500);
			}

			Reset();

			Result = 8214;

			Message = new SBPKCS7.TElPKCS7Message();
			// Option bit 16 makes the parser expect signed data without the outer ContentInfo
			// wrapper.
			if ((FVerificationOptions & 16) == 16)
			{
				Message.NoOuterContentInfo = true;
				Message.ContentType = SBPKCS7.TSBPKCS7ContentType.ctSignedData;
			}

			// A parse failure returns 8198 after freeing the message.
			if (Message.LoadFromStream(Signature, (int)SigCount) != 0)
			{
				Result = 8198;
				{
					object Temp = Message;
					SBUtils.__Global.FreeAndNil(ref Temp);
					Message = Temp as SBPKCS7.TElPKCS7Message;
				}

				return Result;
			}

			if (Message.ContentType == SBPKCS7.TSBPKCS7ContentType.ctSignedData)
			{
				FSignatureType = TSBMessageSignatureType.mstPublicKey;
				// Embedded certificates go into FCertificates so FindSignerCertificate can use
				// them under option bit 1.
				for (I = 0; I <= Message.SignedData.Certificates.Count - 1; I++)
				{
					FCertificates.Add(Message.SignedData.Certificates[I], true);
				}

				ExtractCertificateIDs(Message, false);

				if (Source != null)
				{
					// Remembers where detached content starts, so VerifyMessageDigests can rewind
					// there after hashing has consumed the stream.
					Offset = Source.Position;
				}
				else
				{
					Offset = 0;
				}

				try
				{
					Hashes = new System.Collections.ArrayList();
					try
					{
						ComputedMACHolder = new System.Collections.ArrayList();
						try
						{
							Hasher = null;
							// One hasher per signer goes into ComputedMACHolder in signer order,
							// and CalculateDigests fills Hashes from them. A hasher that cannot be
							// created leaves that signer without an entry and sets 8212, but the
							// loop continues, and VerifyAllSignatures sets Result again
							// afterwards.
							for (I = 0; I <= Message.SignedData.SignerCount - 1; I++)
							{
								try
								{
									try
									{
										Hasher = new SBHashFunction.TElHashFunction(Message.SignedData[I].DigestAlgorithm, (SBCryptoProv.TElCPParameters)null, FCryptoProviderManager, (SBCryptoProv.TElCustomCryptoProvider)null);
									}
									catch
									{
										// Only with option bit 32 is the OID retried as a
										// signature algorithm mapped to its hash; every other
										// failure is rethrown to the per-signer catch.
										if ((FVerificationOptions & 32) == 32)
										{
											J = SBUtils.__Global.GetAlgorithmByOID(Message.SignedData[I].DigestAlgorithm, false);
											if (J != 32767)
											{
												J = SBUtils.__Global.GetHashAlgorithmBySigAlgorithm(J);
												if (J != 32767)
												{
													Hasher = new SBHashFunction.TElHashFunction(J, (SBCryptoProv.TElCPParameters)null, FCryptoProviderManager, (SBCryptoProv.TElCustomCryptoProvider)null);
												}
												else
												{
													throw;
												}
											}
											else
											{
												throw;
											}
										}
										else
										{
											throw;
										}
									}
									ComputedMACHolder.Add(Hasher);
								}
								catch
								{
									Result = 8212;
								}
							}

							if (Source != null)
							{
								if (!InputIsDigest)
								{
									DataSource = new SBASN1Tree.TElASN1DataSource();
									try
									{
										DataSource.Init(Source, Offset, SourceCount);
										// FAlgorithm is taken from the first signer only, until
										// VerifySingle replaces it.
										FAlgorithm = SBUtils.__Global.GetHashAlgorithmByOID(Message.SignedData[0].DigestAlgorithm);
										CalculateDigests(null, 0, 0, ComputedMACHolder, Hashes, null, DataSource, true);
									}
									finally
									{
										{
											object Temp = DataSource;
											SBUtils.__Global.FreeAndNil(ref Temp);
											DataSource = Temp as SBASN1Tree.TElASN1DataSource;
										}
									}
								}
								else
								{
									// The source bytes are the digest itself: SourceCount 0 takes
									// the rest of the stream, the buffer is trimmed to the bytes
									// actually read, and the same array is added once per hasher.
									if (SourceCount == 0)
									{
										SourceCount = Source.Length - Source.Position;
									}

									SBUtils.__Global.SetLength(ref ComputedDigest, (int)SourceCount);
									SourceCount = Source.Read(ComputedDigest, 0, ((ComputedDigest) == null) ? (0) : (((System.Array)ComputedDigest).Length));
									SBUtils.__Global.SetLength(ref ComputedDigest, (int)SourceCount);
									for (I = 0; I <= ComputedMACHolder.Count - 1; I++)
									{
										Hashes.Add(ComputedDigest);
									}
								}
							}
							else
							{
								// Enveloping case: the digests are computed over the content
								// stored inside the message.
								CalculateDigests(null, 0, 0, ComputedMACHolder, Hashes, Message.SignedData, null, true);
							}
						}
						finally
						{
							{
								object Temp = ComputedMACHolder;
								SBUtils.__Global.FreeAndNil(ref Temp);
								ComputedMACHolder = Temp as System.Collections.ArrayList;
							}
						}

						Result = VerifyAllSignatures(Message.SignedData, Hashes);
					}
					finally
					{
						{
							object Temp = Hashes;
							SBUtils.__Global.FreeAndNil(ref Temp);
							Hashes = Temp as System.Collections.ArrayList;
						}
					}
				}
				catch (System.Exception E)
				{
					// Any exception while hashing or verifying becomes 8214 with its message in
					// FErrorInfo; the embedded content is still copied to Output below.
					FErrorInfo = E.Message;
					Result = 8214;
				}

				// Copies each embedded content part in 65536-byte chunks, reading at Offset within
				// the part. This runs before the result check, so Output receives the content even
				// when verification failed.
				if ((Source == null) && (Output != null))
				{
					for (I = 0; I <= Message.SignedData.ContentPartCount - 1; I++)
					{
						Offset = 0;
						while (Offset < Message.SignedData.get_ContentParts(I).Size)
						{
							Count = Message.SignedData.get_ContentParts(I).Read(Buf, 0, ((Buf) == null) ? (0) : (((System.Array)Buf).Length), Offset);
							Output.Write(Buf, 0, (int)Count);
							Offset = Offset + Count;
						}
					}
				}

				if (Result != 0)
				{
					{
						object Temp = Message;
						SBUtils.__Global.FreeAndNil(ref Temp);
						Message = Temp as SBPKCS7.TElPKCS7Message;
					}

					return Result;
				}

				// The content digest check reads the detached source from its saved Offset, or the
				// whole of Output from position 0. Output is used only if non-empty, and
				// Output.Length includes anything the caller had already written to it. With
				// neither stream, no message-digest check takes place.
				if (Source != null)
				{
					Stream = Source;
					Count = SourceCount;
				}
				else if ((Output != null) && (Output.Length > 0))
				{
					Stream = Output;
					Offset = 0;
					Count = Output.Length;
				}
				else
				{
					Stream = null;
					Offset = 0;
					Count = 0;
				}

				if (Stream != null)
				{
					Result = VerifyMessageDigests(Message, Stream, Offset, Count);
				}
			}
			else if (Message.ContentType == SBPKCS7.TSBPKCS7ContentType.ctAuthenticatedData)
			{
				// Authenticated data needs a non-empty FCertStorage to find the recipient key;
				// otherwise 8194.
				FSignatureType = TSBMessageSignatureType.mstMAC;
				if ((FCertStorage == null) || (FCertStorage.Count == 0))
				{
					{
						object Temp = Message;
						SBUtils.__Global.FreeAndNil(ref Temp);
						Message = Temp as SBPKCS7.TElPKCS7Message;
					}

					Result = 8194;
					return Result;
				}

				ExtractCertificateIDs(Message, true);
				if (Message.AuthenticatedData.RecipientCount == 0)
				{
					Result = 8198;
					{
						object Temp = Message;
						SBUtils.__Global.FreeAndNil(ref Temp);
						Message = Temp as SBPKCS7.TElPKCS7Message;
					}

					return Result;
				}

				// Fails with 8194 or 8195 as described in ExtractMACKey.
				Result = ExtractMACKey(Message.AuthenticatedData, ref HashKey);
				if (Result != 0)
				{
					{
						object Temp = Message;
						SBUtils.__Global.FreeAndNil(ref Temp);
						Message = Temp as SBPKCS7.TElPKCS7Message;
					}

					return Result;
				}

				Message.AuthenticatedData.AuthenticatedAttributes.Copy(FAttributes);
				Message.AuthenticatedData.UnauthenticatedAttributes.Copy(FAttributes);
				FMacAlgorithm = SBUtils.__Global.GetAlgorithmByOID(Message.AuthenticatedData.MacAlgorithm, false);
				// With authenticated attributes the MAC covers their DER encoding, which
				// RecalculateAuthenticatedAttributes rebuilds first. A matching MAC is then
				// followed by hashing the content and comparing it with the message-digest
				// attribute. Without attributes the MAC is computed directly over the content.
				if (Message.AuthenticatedData.AuthenticatedAttributes.Count > 0)
				{
					Message.AuthenticatedData.RecalculateAuthenticatedAttributes();
					if (!CalculateMAC(Message.AuthenticatedData.AuthenticatedAttributesPlain, 0, 
						((Message.AuthenticatedData.AuthenticatedAttributesPlain) == null) ? (0) : 
							(((System.Array)Message.AuthenticatedData.AuthenticatedAttributesPlain).Length), HashKey, ref ComputedMAC, FMacAlgorithm, null, null, false))
					{
						{
							object Temp = Message;
							SBUtils.__Global.FreeAndNil(ref Temp);
							Message = Temp as SBPKCS7.TElPKCS7Message;
						}

						Result = 8200;
						return Result;
					}

					// 8208 marks a MAC mismatch; on a match, ComputedMAC is reused below to hold
					// the decoded message-digest attribute.
					if (!SBUtils.__Global.CompareContent(ComputedMAC, Message.AuthenticatedData.Mac))
					{
						Result = 8208;
					}
					else
					{
						try
						{
							FAlgorithm = SBUtils.__Global.GetHashAlgorithmByOID(Message.AuthenticatedData.DigestAlgorithm);
							if (Source != null)
							{
								Offset = Source.Position;
								DataSource = new SBASN1Tree.TElASN1DataSource();
								try
								{
									DataSource.Init(Source, Offset, SourceCount);
									ComputedDigest = CalculateDigest(null, 0, 0, FAlgorithm, null, DataSource, true);
								}
								finally
								{
									{
										object Temp = DataSource;
										SBUtils.__Global.FreeAndNil(ref Temp);
										DataSource = Temp as SBASN1Tree.TElASN1DataSource;
									}
								}
							}
							else
							{
								ComputedDigest = CalculateDigest(null, 0, 0, FAlgorithm, Message.AuthenticatedData, null, true);
							}
						}
						catch (System.Exception E)
						{
							FErrorInfo = E.Message;
							{
								object Temp = Message;
								SBUtils.__Global.FreeAndNil(ref Temp);
								Message = Temp as SBPKCS7.TElPKCS7Message;
							}

							Result = 8214;
							return Result;
						}

						// An empty content digest gives 8200. Otherwise the result stays 8205
						// unless a message-digest attribute is found with an equal first value.
						if ((((ComputedDigest) == null) ? (0) : (((System.Array)ComputedDigest).Length)) > 0)
						{
							Result = 8205;
							for (I = 0; I <= Message.AuthenticatedData.AuthenticatedAttributes.Count - 1; I++)
							{
								if (SBUtils.__Global.CompareContent(Message.AuthenticatedData.AuthenticatedAttributes[I], SBConstants.__Global.SB_OID_MESSAGE_DIGEST))
								{
									if (Message.AuthenticatedData.AuthenticatedAttributes.get_Values(I).Count > 0)
									{
										ComputedMAC = SBASN1Tree.__Global.UnformatAttributeValue(Message.AuthenticatedData.AuthenticatedAttributes.get_Values(I)[0] as byte[], out J);
										if (SBUtils.__Global.CompareContent(ComputedMAC, ComputedDigest))
										{
											Result = 0;
										}
									}

									break;
								}
							}
						}
						else
						{
							Result = 8200;
						}
					}
				}
				else
				{
					try
					{
						if (Source != null)
						{
							Offset = Source.Position;
							DataSource = new SBASN1Tree.TElASN1DataSource();
							try
							{
								DataSource.Init(Source, Offset, SourceCount);
								Flag = CalculateMAC(null, 0, 0, HashKey, ref ComputedMAC, FMacAlgorithm, null, DataSource, true);
							}
							finally
							{
								{
									object Temp = DataSource;
									SBUtils.__Global.FreeAndNil(ref Temp);
									DataSource = Temp as SBASN1Tree.TElASN1DataSource;
								}
							}
						}
						else
						{
							Flag = CalculateMAC(null, 0, 0, HashKey, ref ComputedMAC, FMacAlgorithm, Message.AuthenticatedData, null, true);
						}
					}
					catch (System.Exception E)
					{
						FErrorInfo = E.Message;
						{
							object Temp = Message;
							SBUtils.__Global.FreeAndNil(ref Temp);
							Message = Temp as SBPKCS7.TElPKCS7Message;
						}

						Result = 8214;
						return Result;
					}

					if (!Flag)
					{
						Result = 8200;
						return Result;
					}

					if (SBUtils.__Global.CompareContent(ComputedMAC, Message.AuthenticatedData.Mac))
					{
						Result = 0;
					}
					else
					{
						Result = 8208;
					}
				}

				// Same chunked copy as for signed data, run whatever the MAC result.
				if ((Source == null) && (Output != null))
				{
					for (I = 0; I <= Message.AuthenticatedData.ContentPartCount - 1; I++)
					{
						Offset = 0;
						while (Offset < Message.AuthenticatedData.get_ContentParts(I).Size)
						{
							Count = Message.AuthenticatedData.get_ContentParts(I).Read(Buf, 0, ((Buf) == null) ? (0) : (((System.Array)Buf).Length), Offset);
							Output.Write(Buf, 0, (int)Count);
							Offset = Offset + Count;
						}
					}
				}
			}
			else
			{
				Result = 8203;
			}

			// Reached by successful signed-data runs and by authenticated-data or unknown-type
			// runs that did not return early; failed signed-data runs return before this, so
			// SigningTime keeps its reset value there.
			ExtractValuesFromAttributes();

			{
				object Temp = Message;
				SBUtils.__Global.FreeAndNil(ref Temp);
				Message = Temp as SBPKCS7.TElPKCS7Message;
			}

			return Result;
		}

		/// <summary>
		/// Defaults: options 15 (bits 1, 2, 4 and 8), countersignature checking on, InputIsDigest
		/// off; FCertStorage stays null until a caller assigns it.
		/// </summary>
		public TElMessageVerifier(System.ComponentModel.Component AOwner) : base()
		{
			FCertificates = new SBCustomCertStorage.TElMemoryCertStorage((System.ComponentModel.Component)null);
			FAttributes = new SBPKCS7Utils.TElPKCS7Attributes();
			FCertIDs = new System.Collections.ArrayList();
			FCSCertIDs = new System.Collections.ArrayList();
			FCSAttributes = new System.Collections.ArrayList();
			FSignatureType = TSBMessageSignatureType.mstPublicKey;

			FUsePSS = false;
			FVerifyCountersignatures = true;
			FInputIsDigest = false;
			FVerificationOptions = 15;
			FTimestamps = new System.Collections.ArrayList();
			FDisposed = false;
			FSigningTime = System.DateTime.FromOADate(0);

			FErrorInfo = "";
		}

		public TElMessageVerifier() : this(null)
		{
		}

		/// <summary>
		/// Enveloping verification into a caller-allocated OutBuffer. OutSize must be at least the
		/// input length: with 1000 input bytes and OutSize 500 the call returns 8196 and sets
		/// OutSize to 1000 so the caller can retry. Content is copied only if it fits in OutSize,
		/// and OutSize then becomes the number of bytes copied; otherwise OutSize is left as it
		/// was.
		/// </summary>
		public virtual int Verify(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize)
		{
			FErrorInfo = "";

			if (OutSize < (((InBuffer) == null) ? (0) : (((System.Array)InBuffer).Length)))
			{
				int Result = 8196;
				OutSize = ((InBuffer) == null) ? (0) : (((System.Array)InBuffer).Length);
				return Result;
			}

			System.IO.MemoryStream Source = new System.IO.MemoryStream();

			try
			{
				System.IO.MemoryStream Stream = new System.IO.MemoryStream();
				try
				{
					Source.Write(InBuffer, 0, ((InBuffer) == null) ? (0) : (((System.Array)InBuffer).Length));
					Source.Position = 0;
					int Result = InternalVerify(null, Source, Stream);

					if (Stream.Length <= OutSize)
					{
						Stream.Position = 0;

						OutSize = Stream.Read(OutBuffer, 0, (int)Stream.Length);
					}

					return Result;
				}
				finally
				{
					{
						object Temp = Stream;
						SBUtils.__Global.FreeAndNil(ref Temp);
						Stream = Temp as System.IO.MemoryStream;
					}
				}
			}
			finally
			{
				{
					object Temp = Source;
					SBUtils.__Global.FreeAndNil(ref Temp);
					Source = Temp as System.IO.MemoryStream;
				}
			}
		}

		/// <summary>
		/// Copies the input slice, verifies into a temporary buffer of OutSize bytes, and moves the
		/// content to OutBuffer at OutStartIndex only when the result is 0.
		/// </summary>
		public int Verify(byte[] InBuffer, int InStartIndex, int InSize, byte[] OutBuffer, int OutStartIndex, ref int OutSize)
		{
			byte[] Buf = SBUtils.__Global.CloneBuffer(InBuffer, InStartIndex, InSize);
			byte[] _Out = null;
			SBUtils.__Global.SetLength(ref _Out, OutSize);
			int Result = Verify(Buf, ref _Out, ref OutSize);
			if (Result == 0)
			{
				SBUtils.__Global.Move(_Out, 0, OutBuffer, OutStartIndex, OutSize);
			}
			return Result;
		}

		/// <summary>
		/// Wraps both buffers in memory streams at position 0 and passes no Output, so the content
		/// digest check rereads the data buffer from its start.
		/// </summary>
		public virtual int VerifyDetached(byte[] Buffer, byte[] Signature)
		{
			FErrorInfo = "";

			System.IO.Stream Source = new System.IO.MemoryStream();
			try
			{
				System.IO.Stream Stream = new System.IO.MemoryStream();
				try
				{
					Source.Write(Buffer, 0, ((Buffer) == null) ? (0) : (((System.Array)Buffer).Length));
					Source.Position = 0;

					Stream.Write(Signature, 0, ((Signature) == null) ? (0) : (((System.Array)Signature).Length));
					Stream.Position = 0;
					int Result = InternalVerify(Source, Stream, null);

					return Result;
				}
				finally
				{
					{
						object Temp = Stream;
						SBUtils.__Global.FreeAndNil(ref Temp);
						Stream = Temp as System.IO.Stream;
					}
				}
			}
			finally
			{
				{
					object Temp = Source;
					SBUtils.__Global.FreeAndNil(ref Temp);
					Source = Temp as System.IO.Stream;
				}
			}
		}

		public int VerifyDetached(byte[] InBuffer, int InStartIndex, int InSize, byte[] SigBuffer, int SigStartIndex, int SigSize)
		{
			byte[] Buf = SBUtils.__Global.CloneBuffer(InBuffer, InStartIndex, InSize);
			byte[] TempSig = SBUtils.__Global.CloneBuffer(SigBuffer, SigStartIndex, SigSize);
			return VerifyDetached(Buf, TempSig);
		}

		/// <summary>
		/// A message whose embedded content has size 0 counts as detached. A parse failure or any
		/// other content type returns false, so false does not prove the message carries content.
		/// </summary>
		public static bool IsSignatureDetached(byte[] Signature)
		{
			SBUtils.__Global.CheckLicenseKey();

			SBPKCS7.TElPKCS7Message Message = new SBPKCS7.TElPKCS7Message();
			try
			{
				int _Status = Message.LoadFromBuffer(Signature);
				if (_Status == 0)
				{
					if (Message.ContentType == SBPKCS7.TSBPKCS7ContentType.ctSignedData)
					{
						return Message.SignedData.DataSource.Size == 0;
					}
					else if (Message.ContentType == SBPKCS7.TSBPKCS7ContentType.ctAuthenticatedData)
					{
						return Message.AuthenticatedData.DataSource.Size == 0;
					}
				}
			}
			finally
			{
				{
					object Temp = Message;
					SBUtils.__Global.FreeAndNil(ref Temp);
					Message = Temp as SBPKCS7.TElPKCS7Message;
				}
			}

			return false;
		}

		public static bool IsSignatureDetached(byte[] Signature, int StartIndex, int Size)
		{
			byte[] Buf = SBUtils.__Global.CloneBuffer(Signature, StartIndex, Size);
			return IsSignatureDetached(Buf);
		}

		/// <summary>
		/// Stream variant of the same test; Count is cast to int and passed to LoadFromStream,
		/// where 0 means read to the end as elsewhere in this class.
		/// </summary>
		public static bool IsSignatureDetached(System.IO.Stream Signature, long Count = 0)
		{
			SBUtils.__Global.CheckLicenseKey();

			SBPKCS7.TElPKCS7Message Message = new SBPKCS7.TElPKCS7Message();
			try
			{
				int _Status = Message.LoadFromStream(Signature, (int)Count);
				if (_Status == 0)
				{
					if (Message.ContentType == SBPKCS7.TSBPKCS7ContentType.ctSignedData)
					{
						return Message.SignedData.DataSource.Size == 0;
					}
					else if (Message.ContentType == SBPKCS7.TSBPKCS7ContentType.ctAuthenticatedData)
					{
						return Message.AuthenticatedData.DataSource.Size == 0;
					}
				}
			}
			finally
			{
				{
					object Temp = Message;
					SBUtils.__Global.FreeAndNil(ref Temp);
					Message = Temp as SBPKCS7.TElPKCS7Message;
				}
			}

			return false;
		}

		/// <summary>
		/// InCount limits how much of InStream is read as the message. The content is written to
		/// OutStream, and VerifyMessageDigests then reads it back from position 0, so OutStream
		/// must be readable and seekable when it receives content.
		/// </summary>
		public int Verify(System.IO.Stream InStream, System.IO.Stream OutStream, long InCount = 0)
		{
			FErrorInfo = "";
			return InternalVerify(null, InStream, OutStream, 0, InCount);
		}

		/// <summary>
		/// InStream is hashed from its current position and rewound there for the digest check, so
		/// it must be seekable.
		/// </summary>
		public int VerifyDetached(System.IO.Stream InStream, System.IO.Stream SigStream, long InCount = 0, long SigCount = 0)
		{
			FErrorInfo = "";
			return InternalVerify(InStream, SigStream, null, InCount, SigCount);
		}

		/// <summary>
		/// Provides access to certificate storage associated with message verifier.
		/// </summary>
		public SBCustomCertStorage.TElMemoryCertStorage Certificates
		{
			get
			{
				return FCertificates;
			}
		}

		/// <summary>
		/// Provides access to the authenticated and unauthenticated attributes of the received message.
		/// </summary>
		public SBPKCS7Utils.TElPKCS7Attributes Attributes
		{
			get
			{
				return FAttributes;
			}
		}

		/// <summary>Reports hash algorithm used in signature verification operation.</summary>
		public int HashAlgorithm
		{
			// Reports the last value written to FAlgorithm, which after countersignature checks
			// can be a countersigner's hash algorithm.
			get
			{
				return FAlgorithm;
			}
		}

		/// <summary>
		/// Reports MAC algorithm used in authenticated message processing.
		/// </summary>
		/// <remarks>
		/// This property is intended to be used when verifying an authenticated message. The value returned in
		/// this property is only valid when the message verifier contains an authenticated message.
		/// </remarks>
		public int MacAlgorithm
		{
			get
			{
				return FMacAlgorithm;
			}
		}

		/// <summary>
		/// Provides access to the certificate identifiers extracted from the received message.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("CertIDs")]
		public SBPKCS7.TElPKCS7Issuer this[int Index]
		{
			get
			{
				return GetCertIDs(Index);
			}
		}

		public int CertIDCount
		{
			get
			{
				return GetCertIDCount();
			}
		}

		/// <summary>
		/// Provides access to the identifiers of the certificates used to verify message countersignatures.
		/// </summary>
		/// <param name="Index">Index of certificate identifier to obtain.</param>
		public SBPKCS7.TElPKCS7Issuer get_CountersignatureCertIDs(int Index)
		{
			return GetCountersignatureCertIDs(Index);
		}

		public int CountersignatureCertIDCount
		{
			get
			{
				return GetCountersignatureCertIDCount();
			}
		}

		/// <summary>
		/// Provides access to the outcome of the countersignature verification.
		/// </summary>
		/// <param name="Index">Index of the countersignature to verify.</param>
		public int get_CountersignatureVerificationResults(int Index)
		{
			return GetCountersignatureVerificationResults(Index);
		}

		/// <summary>
		/// Provides access to the authenticated attributes received as part of countersignatures.
		/// </summary>
		/// <param name="Index">Index of the countersignature in question.</param>
		public SBPKCS7Utils.TElPKCS7Attributes get_CountersignatureAttributes(int Index)
		{
			return GetCountersignatureAttributes(Index);
		}

		/// <summary>Provides access to the encountered message signature type. </summary>
		public TSBMessageSignatureType SignatureType
		{
			get
			{
				return FSignatureType;
			}
		}

		/// <summary>
		/// True after any PSS signature was met by this instance, since only the constructor clears
		/// it.
		/// </summary>
		public bool UsePSS
		{
			get
			{
				return FUsePSS;
			}
		}

		/// <summary>Tells the verifier whether the input is actually a message digest.</summary>
		public bool InputIsDigest
		{
			get
			{
				return FInputIsDigest;
			}
			set
			{
				FInputIsDigest = value;
			}
		}

		/// <summary>Provides access to the timestamp information of the received message.</summary>
		public SBTSPClient.TElClientTSPInfo get_Timestamps(int Index)
		{
			return GetTimestamp(Index);
		}

		public int TimestampCount
		{
			get
			{
				return GetTimestampCount();
			}
		}

		/// <summary>Reports message's signing time.</summary>
		/// <remarks>
		/// This property reports the moment of time when message was signed. It cannot be used for timestamping 
		/// purposes, as it is created by a computer clock, however reliable. It is not recommended to use this 
		/// property for non-informational purposes, as it is possible to forge a message with false signing 
		/// time information. However, value reported in this field can be used for information purposes as it 
		/// is often signed along with the message. If message's signing time is absent, this property is set to
		/// zero ("TDateTime(0)").
		/// </remarks>
		public System.DateTime SigningTime
		{
			get
			{
				return FSigningTime;
			}
		}

		/// <summary>
		/// Provides access to the storage containing trusted and intermediate certificates.
		/// </summary>
		public SBCustomCertStorage.TElCustomCertStorage CertStorage
		{
			get
			{
				return FCertStorage;
			}
			// Replacing the storage does not free the previous one.
			set
			{
				SetCertStorage(value);
			}
		}

		/// <summary>
		/// Determines whether the message verifier verifies the countersignatures, if any are received.
		/// </summary>
		public bool VerifyCountersignatures
		{
			get
			{
				return FVerifyCountersignatures;
			}
			set
			{
				FVerifyCountersignatures = value;
			}
		}

		/// <summary>Controls the message verification process.</summary>
		public short VerificationOptions
		{
			get
			{
				return FVerificationOptions;
			}
			// Takes effect on the next verification; see the field for the meaning of each bit.
			set
			{
				FVerificationOptions = value;
			}
		}

		/// <summary>Occurs when signer's certificates are received from a message being verified.</summary>
		/// <param name="Sender">Event sender object.</param>
		/// <param name="CertIDs">Array of certificate IDs extracted from the message.</param>
		public event TSBCertIDsEvent OnCertIDs
		{
			add
			{
				FOnCertIDs = System.Delegate.Combine(FOnCertIDs, value) as TSBCertIDsEvent;
			}
			remove
			{
				FOnCertIDs = System.Delegate.Remove(FOnCertIDs, value) as TSBCertIDsEvent;
			}
		}
	}
}
