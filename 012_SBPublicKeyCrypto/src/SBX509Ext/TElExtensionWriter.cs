/*
 * Serializes a TElCertificateExtensions object into DER bytes for an X.509 Extensions field.
 * WriteExtensions reads the Included bit mask and calls one WriteExtension* helper for each
 * selected extension, in a fixed order. Any other extensions stored as raw OID/critical/value
 * triples are added at the end. The whole list is wrapped in a SEQUENCE and, when UseA3Prefix is
 * set, also in a context tag [3]. Each helper builds its inner value from ASN.1 pieces. To get
 * context-specific tags, it often overwrites the first byte of a universally tagged encoding. It
 * then hands that value to WriteExtension, which adds the standard OID/critical/OCTET STRING
 * envelope.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using SBUtils;
using SBASN1;
using SBASN1Tree;

namespace SBX509Ext
{
	/// <summary>
	/// This class is used to write a set of extensions (optionally in the familiar
	/// A-3-prefixed form of a sequence).
	/// </summary>
	public class TElExtensionWriter
	{
		/// <summary>
		/// The extensions object given to the constructor. Every writer method reads its values
		/// from it, and it is never replaced after construction.
		/// </summary>
		public TElCertificateExtensions Extensions
		{
			get
			{
				return FCertificateExtensions;
			}
		}

		/// <summary>
		/// When true, WriteExtensions wraps its SEQUENCE in an extra 0xA3 tag and length. 0xA3 is
		/// the context-specific constructed tag [3], under which extensions sit inside a
		/// certificate body.
		/// </summary>
		public bool UseA3Prefix
		{
			get
			{
				return FUseA3Prefix;
			}

			set
			{
				FUseA3Prefix = value;
			}
		}

		/// <summary>
		/// CertExtensions only sets the initial UseA3Prefix value. By default the output carries
		/// the certificate-style [3] wrapper, and callers that need a bare SEQUENCE pass false.
		/// </summary>
		public TElExtensionWriter(TElCertificateExtensions Exts, bool CertExtensions = true)
		{
			FCertificateExtensions = Exts;
			FUseA3Prefix = CertExtensions;
		}

		/// <summary>
		/// Builds one encoded extension per selected bit in Included and returns the encoded list.
		/// The order is fixed by the checks below, not by the order of the bits. If no bit is set
		/// and OtherCount is 0, the result is a SEQUENCE with no elements, still prefixed when
		/// UseA3Prefix is true.
		/// </summary>
		public byte[] WriteExtensions()
		{
			ArrayList List = new ArrayList();
			try
			{
				if ((FCertificateExtensions.Included & (int) X509IncludeExtensions.ieAuthorityKeyIdentifier) == (int) X509IncludeExtensions.ieAuthorityKeyIdentifier)
				{
					List.Add(WriteExtensionAuthorityKeyIdentifier());
				}

				if ((FCertificateExtensions.Included & (int) X509IncludeExtensions.ieSubjectKeyIdentifier) == (int) X509IncludeExtensions.ieSubjectKeyIdentifier)
				{
					List.Add(WriteExtensionSubjectKeyIdentifier());
				}

				if ((FCertificateExtensions.Included & (int) X509IncludeExtensions.ieBasicConstraints) == (int) X509IncludeExtensions.ieBasicConstraints)
				{
					List.Add(WriteExtensionBasicConstraints());
				}

				if ((FCertificateExtensions.Included & (int) X509IncludeExtensions.ieKeyUsage) == (int) X509IncludeExtensions.ieKeyUsage)
				{
					List.Add(WriteExtensionKeyUsage());
				}

				if ((FCertificateExtensions.Included & (int) X509IncludeExtensions.iePrivateKeyUsagePeriod) == (int) X509IncludeExtensions.iePrivateKeyUsagePeriod)
				{
					List.Add(WriteExtensionPrivateKeyUsagePeriod());
				}

				if ((FCertificateExtensions.Included & (int) X509IncludeExtensions.ieCertificatePolicies) == (int) X509IncludeExtensions.ieCertificatePolicies)
				{
					List.Add(WriteExtensionCertificatePolicies());
				}

				if ((FCertificateExtensions.Included & (int) X509IncludeExtensions.iePolicyMappings) == (int) X509IncludeExtensions.iePolicyMappings)
				{
					List.Add(WriteExtensionPolicyMappings());
				}

				if ((FCertificateExtensions.Included & (int) X509IncludeExtensions.ieSubjectAltName) == (int) X509IncludeExtensions.ieSubjectAltName)
				{
					List.Add(WriteExtensionSubjectAltName());
				}

				if ((FCertificateExtensions.Included & (int) X509IncludeExtensions.ieIssuerAltName) == (int) X509IncludeExtensions.ieIssuerAltName)
				{
					List.Add(WriteExtensionIssuerAltName());
				}

				if ((FCertificateExtensions.Included & (int) X509IncludeExtensions.ieNameConstraints) == (int) X509IncludeExtensions.ieNameConstraints)
				{
					List.Add(WriteExtensionNameConstraints());
				}

				if ((FCertificateExtensions.Included & (int) X509IncludeExtensions.iePolicyConstraints) == (int) X509IncludeExtensions.iePolicyConstraints)
				{
					List.Add(WriteExtensionPolicyConstraints());
				}

				if ((FCertificateExtensions.Included & (int) X509IncludeExtensions.ieExtendedKeyUsage) == (int) X509IncludeExtensions.ieExtendedKeyUsage)
				{
					List.Add(WriteExtensionExtendedKeyUsage());
				}

				if ((FCertificateExtensions.Included & (int) X509IncludeExtensions.ieCRLDistributionPoint) == (int) X509IncludeExtensions.ieCRLDistributionPoint)
				{
					List.Add(WriteExtensionCRLDistributionPoints());
				}

				if ((FCertificateExtensions.Included & (int) X509IncludeExtensions.ieAuthorityInfoAccess) == (int) X509IncludeExtensions.ieAuthorityInfoAccess)
				{
					List.Add(WriteExtensionAuthorityInformationAccess());
				}

				if ((FCertificateExtensions.Included & (int) X509IncludeExtensions.ieNetscapeCertType) == (int) X509IncludeExtensions.ieNetscapeCertType)
				{
					List.Add(WriteExtensionNetscapeCertType());
				}

				// The seven Netscape string extensions share WriteExtensionNetscapeString. Each
				// converts its text to UTF-8 and is always written as non-critical.
				if ((FCertificateExtensions.Included & (int) X509IncludeExtensions.ieNetscapeBaseURL) == (int) X509IncludeExtensions.ieNetscapeBaseURL)
				{
					List.Add(WriteExtensionNetscapeString(__Global.SB_CERT_OID_NETSCAPE_BASE_URL.Data, SBUtils.__Global.StrToUTF8(Extensions.NetscapeBaseURL.Content)));
				}

				if ((FCertificateExtensions.Included & (int) X509IncludeExtensions.ieNetscapeRevokeURL) == (int) X509IncludeExtensions.ieNetscapeRevokeURL)
				{
					List.Add(WriteExtensionNetscapeString(__Global.SB_CERT_OID_NETSCAPE_REVOKE_URL.Data, SBUtils.__Global.StrToUTF8(Extensions.NetscapeRevokeURL.Content)));
				}

				if ((FCertificateExtensions.Included & (int) X509IncludeExtensions.ieNetscapeCARevokeURL) == (int) X509IncludeExtensions.ieNetscapeCARevokeURL)
				{
					List.Add(WriteExtensionNetscapeString(__Global.SB_CERT_OID_NETSCAPE_CA_REVOKE_URL.Data, SBUtils.__Global.StrToUTF8(Extensions.NetscapeCARevokeURL.Content)));
				}

				if ((FCertificateExtensions.Included & (int) X509IncludeExtensions.ieNetscapeRenewalURL) == (int) X509IncludeExtensions.ieNetscapeRenewalURL)
				{
					List.Add(WriteExtensionNetscapeString(__Global.SB_CERT_OID_NETSCAPE_RENEWAL_URL.Data, SBUtils.__Global.StrToUTF8(Extensions.NetscapeRenewalURL.Content)));
				}

				if ((FCertificateExtensions.Included & (int) X509IncludeExtensions.ieNetscapeCAPolicy) == (int) X509IncludeExtensions.ieNetscapeCAPolicy)
				{
					List.Add(WriteExtensionNetscapeString(__Global.SB_CERT_OID_NETSCAPE_CA_POLICY.Data, SBUtils.__Global.StrToUTF8(Extensions.NetscapeCAPolicy.Content)));
				}

				if ((FCertificateExtensions.Included & (int) X509IncludeExtensions.ieNetscapeServerName) == (int) X509IncludeExtensions.ieNetscapeServerName)
				{
					List.Add(WriteExtensionNetscapeString(__Global.SB_CERT_OID_NETSCAPE_SERVER_NAME.Data, SBUtils.__Global.StrToUTF8(Extensions.NetscapeServerName.Content)));
				}

				if ((FCertificateExtensions.Included & (int) X509IncludeExtensions.ieNetscapeComment) == (int) X509IncludeExtensions.ieNetscapeComment)
				{
					List.Add(WriteExtensionNetscapeString(__Global.SB_CERT_OID_NETSCAPE_COMMENT.Data, SBUtils.__Global.StrToUTF8(Extensions.NetscapeComment.Content)));
				}

				if ((FCertificateExtensions.Included & (int) X509IncludeExtensions.ieCommonName) == (int) X509IncludeExtensions.ieCommonName)
				{
					// The common name is written as a non-critical extension whose value is a
					// PrintableString built from the UTF-8 bytes of the content.
					List.Add(WriteExtension(SBUtils.__Global.SB_CERT_OID_COMMON_NAME.Data, false, SBASN1.__Global.WritePrintableString(SBUtils.__Global.StrToUTF8(Extensions.CommonName.Content))));
				}

				// Unlike the other bits, this one also needs at least one attribute. With the bit
				// set and an empty attribute list, nothing is written.
				if (((FCertificateExtensions.Included & (int) X509IncludeExtensions.ieSubjectDirAttributes) == (int) X509IncludeExtensions.ieSubjectDirAttributes) && FCertificateExtensions.SubjectDirectoryAttributes.Attributes.Count > 0)
				{
					List.Add(WriteExtensionSubjectDirectoryAttributes());
				}

				// Raw extensions are added last, in index order, with their stored value bytes
				// passed through unchanged as the OCTET STRING content.
				int i = FCertificateExtensions.OtherCount - 1;
				for (int _i = 0; _i <= i; _i++)
				{
					List.Add(WriteExtension(FCertificateExtensions[_i].OID, FCertificateExtensions[_i].Critical, FCertificateExtensions[_i].Value));
				}

				byte[] result = SBASN1.__Global.WriteSequence(List);
				if (FUseA3Prefix)
				{
					// Builds the prefix as the 0xA3 tag byte, then the length of the encoded
					// SEQUENCE from WriteSize, then the SEQUENCE itself.
					result = (byte[]) ((TBufferTypeConst) '\u00A3' + SBASN1.__Global.WriteSize((uint) ((result != null) ? result.Length : 0)) + result);
				}

				return result;
			}
			finally
			{
				// The temporary list is released even when a writer throws, so only the finished
				// byte array leaves the method.
				object ListObj = List;
				SBUtils.__Global.FreeAndNil(ref ListObj);
			}
		}

		/// <summary>
		/// Shared by all writer methods; set only in the constructor.
		/// </summary>
		private TElCertificateExtensions FCertificateExtensions;
		private bool FUseA3Prefix;

		/// <summary>
		/// Encodes one Extension as SEQUENCE { OID, BOOLEAN critical, OCTET STRING value }. The
		/// critical flag is written even when false. Value must already be the complete DER
		/// encoding of the extension's own structure.
		/// </summary>
		public byte[] WriteExtension(byte[] OID, bool Critical, byte[] Value)
		{
			byte[][] E = default(byte[][]);
			SBUtils.__Global.SetLength(ref E, 3);
			E[0] = SBASN1.__Global.WriteOID(OID);
			E[1] = SBASN1.__Global.WriteBoolean(Critical);
			E[2] = SBASN1.__Global.WriteOctetString(Value);
			return SBASN1.__Global.WriteSequence(E);
		}

		/// <summary>
		/// The CA flag is always written. The path length is appended as a second INTEGER only when
		/// PathLenConstraint is 0 or more, so a negative value means no path length element.
		/// </summary>
		public byte[] WriteExtensionBasicConstraints()
		{
			byte[][] E = default(byte[][]);
			SBUtils.__Global.SetLength(ref E, 1);
			E[0] = SBASN1.__Global.WriteBoolean(FCertificateExtensions.BasicConstraints.CA);
			if (FCertificateExtensions.BasicConstraints.PathLenConstraint >= 0)
			{
				int Len = FCertificateExtensions.BasicConstraints.PathLenConstraint;
				SBUtils.__Global.SetLength(ref E, 2);
				E[1] = SBASN1.__Global.WriteInteger(SBUtils.__Global.SwapSomeInt(Len), 2);
			}

			return WriteExtension(__Global.SB_CERT_OID_BASIC_CONSTRAINTS.Data, FCertificateExtensions.BasicConstraints.Critical, SBASN1.__Global.WriteSequence(E));
		}

		/// <summary>
		/// Builds a two-byte bit string in which key-usage bit 0 is the high bit of the first byte.
		/// For example, DigitalSignature plus KeyCertSign gives First = 128 | 4 = 0x84.
		/// DecipherOnly is bit 8 and therefore lands in the high bit of the second byte. Both bytes
		/// are always passed to WriteBitString, even when Second is 0.
		/// </summary>
		public byte[] WriteExtensionKeyUsage()
		{
			byte First = 0;
			byte Second = 0;
			if (FCertificateExtensions.KeyUsage.DigitalSignature)
			{
				First = (byte) (First | 128);
			}

			if (FCertificateExtensions.KeyUsage.NonRepudiation)
			{
				First = (byte) (First | 64);
			}

			if (FCertificateExtensions.KeyUsage.KeyEncipherment)
			{
				First = (byte) (First | 32);
			}

			if (FCertificateExtensions.KeyUsage.DataEncipherment)
			{
				First = (byte) (First | 16);
			}

			if (FCertificateExtensions.KeyUsage.KeyAgreement)
			{
				First = (byte) (First | 8);
			}

			if (FCertificateExtensions.KeyUsage.KeyCertSign)
			{
				First = (byte) (First | 4);
			}

			if (FCertificateExtensions.KeyUsage.CRLSign)
			{
				First = (byte) (First | 2);
			}

			if (FCertificateExtensions.KeyUsage.EncipherOnly)
			{
				First = (byte) (First | 1);
			}

			if (FCertificateExtensions.KeyUsage.DecipherOnly)
			{
				Second = (byte) (Second | 128);
			}

			byte[] BS = default(byte[]);
			SBUtils.__Global.SetLength(ref BS, 2);
			BS[0] = First;
			BS[1] = Second;
			return WriteExtension(__Global.SB_CERT_OID_KEY_USAGE.Data, FCertificateExtensions.KeyUsage.Critical, SBASN1.__Global.WriteBitString(BS));
		}

		/// <summary>
		/// Encodes PrivateKeyUsagePeriod as a SEQUENCE of two GeneralizedTime values. Their tags
		/// are replaced by context tags, so both dates are always present.
		/// </summary>
		public byte[] WriteExtensionPrivateKeyUsagePeriod()
		{
			byte[][] F = default(byte[][]);
			SBUtils.__Global.SetLength(ref F, 2);
			byte[] T = SBASN1.__Global.WriteGeneralizedTime(FCertificateExtensions.PrivateKeyUsagePeriod.NotBefore);
			// Replacing the universal GeneralizedTime tag byte with 0x80 turns the value into
			// implicit [0] for notBefore. The length and content bytes stay as encoded.
			T[0] = 0x80;
			F[0] = T;
			T = SBASN1.__Global.WriteGeneralizedTime(FCertificateExtensions.PrivateKeyUsagePeriod.NotAfter);
			// 0x80 | 1 is implicit [1], which marks notAfter.
			T[0] = 0x80 | 1;
			F[1] = T;
			return WriteExtension(__Global.SB_CERT_OID_PRIVATE_KEY_USAGE_PERIOD.Data, FCertificateExtensions.PrivateKeyUsagePeriod.Critical, SBASN1.__Global.WriteSequence(F));
		}

		/// <summary>
		/// Serializes the general-names list into a constrained tag and uses that tag's encoding
		/// directly as the extension value.
		/// </summary>
		public byte[] WriteExtensionSubjectAltName()
		{
			TElASN1ConstrainedTag nm = new TElASN1ConstrainedTag();
			try
			{
				FCertificateExtensions.SubjectAlternativeName.Content.SaveToTag(nm);
				int j = 0;
				byte[] B = default(byte[]);
				// SaveToBuffer is called twice. The first call runs on an empty buffer so that j
				// receives the needed size, and the buffer is sized to j before the second call
				// fills it.
				nm.SaveToBuffer(ref B, ref j);
				SBUtils.__Global.SetLength(ref B, j);
				nm.SaveToBuffer(ref B, ref j);
				SBUtils.__Global.SetLength(ref B, j);
				return WriteExtension(__Global.SB_CERT_OID_SUBJECT_ALTERNATIVE_NAME.Data, FCertificateExtensions.SubjectAlternativeName.Critical, B);
			}
			finally
			{
				object nmObj = nm;
				SBUtils.__Global.FreeAndNil(ref nmObj);
			}
		}

		/// <summary>
		/// Same two-pass encoding as the subject alternative name, but for the issuer alternative
		/// names and their own OID and critical flag.
		/// </summary>
		public byte[] WriteExtensionIssuerAltName()
		{
			byte[] B = default(byte[]);
			TElASN1ConstrainedTag nm = new TElASN1ConstrainedTag();
			try
			{
				FCertificateExtensions.IssuerAlternativeName.Content.SaveToTag(nm);
				int j = 0;
				nm.SaveToBuffer(ref B, ref j);
				SBUtils.__Global.SetLength(ref B, j);
				nm.SaveToBuffer(ref B, ref j);
				SBUtils.__Global.SetLength(ref B, j);
				return WriteExtension(__Global.SB_CERT_OID_ISSUER_ALTERNATIVE_NAME.Data, FCertificateExtensions.IssuerAlternativeName.Critical, B);
			}
			finally
			{
				object nmObj = nm;
				SBUtils.__Global.FreeAndNil(ref nmObj);
			}
		}

		/// <summary>
		/// Collects one OID per enabled predefined purpose, in a fixed order, followed by the
		/// custom purpose OIDs in index order. If nothing is enabled and there are no custom
		/// entries, the extension holds an empty SEQUENCE.
		/// </summary>
		public byte[] WriteExtensionExtendedKeyUsage()
		{
			ArrayList items = new ArrayList();
			if (FCertificateExtensions.ExtendedKeyUsage.ServerAuthentication)
			{
				items.Add(SBASN1.__Global.WriteOID(((TBufferTypeConst) __Global.SB_CERT_OID_SERVER_AUTHENTICATION).Data));
			}

			if (FCertificateExtensions.ExtendedKeyUsage.ClientAuthentication)
			{
				items.Add(SBASN1.__Global.WriteOID(((TBufferTypeConst) __Global.SB_CERT_OID_CLIENT_AUTHENTICATION).Data));
			}

			if (FCertificateExtensions.ExtendedKeyUsage.CodeSigning)
			{
				items.Add(SBASN1.__Global.WriteOID(((TBufferTypeConst) __Global.SB_CERT_OID_CODE_SIGNING).Data));
			}

			if (FCertificateExtensions.ExtendedKeyUsage.EmailProtection)
			{
				items.Add(SBASN1.__Global.WriteOID(((TBufferTypeConst) __Global.SB_CERT_OID_EMAIL_PROTECTION).Data));
			}

			if (FCertificateExtensions.ExtendedKeyUsage.TimeStamping)
			{
				items.Add(SBASN1.__Global.WriteOID(((TBufferTypeConst) __Global.SB_CERT_OID_TIME_STAMPING).Data));
			}

			if (FCertificateExtensions.ExtendedKeyUsage.OCSPSigning)
			{
				items.Add(SBASN1.__Global.WriteOID(((TBufferTypeConst) __Global.SB_CERT_OID_OCSP_SIGNING).Data));
			}

			int i = FCertificateExtensions.ExtendedKeyUsage.CustomUsageCount - 1;
			for (int _i = 0; _i <= i; _i++)
			{
				items.Add(SBASN1.__Global.WriteOID(FCertificateExtensions.ExtendedKeyUsage[_i]));
			}

			return WriteExtension(__Global.SB_CERT_OID_EXTENDED_KEY_USAGE.Data, FCertificateExtensions.ExtendedKeyUsage.Critical, SBASN1.__Global.WriteSequence(items));
		}

		/// <summary>
		/// Each mapping becomes SEQUENCE { issuerDomainPolicy, subjectDomainPolicy }, and E holds
		/// one entry per mapping in list order. F is a two-slot scratch array that is refilled and
		/// encoded on each pass.
		/// </summary>
		public byte[] WriteExtensionPolicyMappings()
		{
			byte[][] E = default(byte[][]);
			SBUtils.__Global.SetLength(ref E, FCertificateExtensions.PolicyMappings.Count);
			byte[][] F = default(byte[][]);
			SBUtils.__Global.SetLength(ref F, 2);
			int i;
			int i2 = FCertificateExtensions.PolicyMappings.Count - 1;
			for (i = 0; i <= i2; i++)
			{
				F[0] = SBASN1.__Global.WriteOID(FCertificateExtensions.PolicyMappings[i].IssuerDomainPolicy);
				F[1] = SBASN1.__Global.WriteOID(FCertificateExtensions.PolicyMappings[i].SubjectDomainPolicy);
				E[i] = SBASN1.__Global.WriteSequence(F);
			}

			return WriteExtension(__Global.SB_CERT_OID_POLICY_MAPPINGS.Data, FCertificateExtensions.PolicyMappings.Critical, SBASN1.__Global.WriteSequence(E));
		}

		/// <summary>
		/// Encodes NameConstraints as SEQUENCE { [0] permitted subtrees, [1] excluded subtrees }.
		/// Each subtree is SEQUENCE { base name, [0] minimum, [1] maximum }. Both subtree lists are
		/// always written, even when a list is empty.
		/// </summary>
		public byte[] WriteExtensionNameConstraints()
		{
			byte[][] E = default(byte[][]);
			byte[][] F = default(byte[][]);
			SBUtils.__Global.SetLength(ref F, 3);
			SBUtils.__Global.SetLength(ref E, FCertificateExtensions.NameConstraints.PermittedCount);
			byte[][] G = default(byte[][]);
			SBUtils.__Global.SetLength(ref G, 2);
			byte[] B = default(byte[]);
			int i2;
			int i = FCertificateExtensions.NameConstraints.PermittedCount - 1;
			for (i2 = 0; i2 <= i; i2++)
			{
				// Encodes the subtree's base general name through a simple tag with the same
				// two-pass SaveToBuffer sizing used elsewhere.
				TElGeneralName nm = FCertificateExtensions.NameConstraints[i2].Base;
				TElASN1SimpleTag tag = new TElASN1SimpleTag();
				nm.SaveToTag(tag);
				int j = 0;
				tag.SaveToBuffer(ref B, ref j);
				SBUtils.__Global.SetLength(ref B, j);
				tag.SaveToBuffer(ref B, ref j);
				SBUtils.__Global.SetLength(ref B, j);
				F[0] = B;
				// Minimum and maximum are written as INTEGERs. Their tag bytes are then replaced
				// with implicit [0] (0x80) and [1] (0x81) respectively.
				B = SBASN1.__Global.WriteInteger(FCertificateExtensions.NameConstraints[i2].Minimum, 2);
				B[0] = 0x80;
				F[1] = B;
				B = SBASN1.__Global.WriteInteger(FCertificateExtensions.NameConstraints[i2].Maximum, 2);
				B[0] = 0x80 | 1;
				F[2] = B;
				E[i2] = SBASN1.__Global.WriteSequence(F);
			}

			// The permitted SEQUENCE's tag is replaced with 160 (0xA0, constructed [0]), which
			// marks permittedSubtrees.
			B = SBASN1.__Global.WriteSequence(E);
			B[0] = 160;
			G[0] = B;
			// E is reused for the excluded list: it is resized to ExcludedCount, and every slot is
			// filled by the loop below.
			SBUtils.__Global.SetLength(ref E, FCertificateExtensions.NameConstraints.ExcludedCount);
			int i3 = FCertificateExtensions.NameConstraints.ExcludedCount - 1;
			for (i2 = 0; i2 <= i3; i2++)
			{
				TElGeneralName nm = FCertificateExtensions.NameConstraints.get_ExcludedSubtrees(i2).Base;
				TElASN1SimpleTag tag = new TElASN1SimpleTag();
				nm.SaveToTag(tag);
				int j = 0;
				tag.SaveToBuffer(ref B, ref j);
				SBUtils.__Global.SetLength(ref B, j);
				tag.SaveToBuffer(ref B, ref j);
				SBUtils.__Global.SetLength(ref B, j);
				F[0] = B;
				B = SBASN1.__Global.WriteInteger(FCertificateExtensions.NameConstraints.get_ExcludedSubtrees(i2).Minimum, 2);
				B[0] = 0x80;
				F[1] = B;
				B = SBASN1.__Global.WriteInteger(FCertificateExtensions.NameConstraints.get_ExcludedSubtrees(i2).Maximum, 2);
				B[0] = 0x80 | 1;
				F[2] = B;
				E[i2] = SBASN1.__Global.WriteSequence(F);
			}

			// 160 | 1 is 0xA1, constructed [1], which marks excludedSubtrees.
			B = SBASN1.__Global.WriteSequence(E);
			B[0] = 160 | 1;
			G[1] = B;
			return WriteExtension(__Global.SB_CERT_OID_NAME_CONSTRAINTS.Data, FCertificateExtensions.NameConstraints.Critical, SBASN1.__Global.WriteSequence(G));
		}

		/// <summary>
		/// Both constraint values are always written. Their INTEGER tags are changed to 128
		/// (implicit [0], requireExplicitPolicy) and 129 (implicit [1], inhibitPolicyMapping).
		/// </summary>
		public byte[] WriteExtensionPolicyConstraints()
		{
			byte[][] E = default(byte[][]);
			SBUtils.__Global.SetLength(ref E, 2);
			E[0] = SBASN1.__Global.WriteInteger(FCertificateExtensions.PolicyConstraints.RequireExplicitPolicy, 2);
			E[1] = SBASN1.__Global.WriteInteger(FCertificateExtensions.PolicyConstraints.InhibitPolicyMapping, 2);
			byte[] tmpBA = E[0];
			tmpBA[0] = 128;
			E[0] = tmpBA;
			tmpBA = E[1];
			tmpBA[0] = 129;
			E[1] = tmpBA;
			return WriteExtension(__Global.SB_CERT_OID_POLICY_CONSTRAINTS.Data, FCertificateExtensions.PolicyConstraints.Critical, SBASN1.__Global.WriteSequence(E));
		}

		/// <summary>
		/// Each policy is encoded by WritePolicyInformation, and the resulting entries are
		/// collected in list order into a SEQUENCE.
		/// </summary>
		public byte[] WriteExtensionCertificatePolicies()
		{
			byte[][] E = default(byte[][]);
			SBUtils.__Global.SetLength(ref E, FCertificateExtensions.CertificatePolicies.Count);
			byte[] B;
			int i;
			int i2 = FCertificateExtensions.CertificatePolicies.Count - 1;
			for (i = 0; i <= i2; i++)
			{
				B = WritePolicyInformation(FCertificateExtensions.CertificatePolicies[i]);
				E[i] = B;
			}

			return WriteExtension(__Global.SB_CERT_OID_CERTIFICATE_POLICIES.Data, FCertificateExtensions.CertificatePolicies.Critical, SBASN1.__Global.WriteSequence(E));
		}

		/// <summary>
		/// Encodes AuthorityKeyIdentifier as SEQUENCE { [0] keyIdentifier, optional [1] issuer
		/// names, optional [2] serial }. The key identifier is always emitted, even if it is empty.
		/// </summary>
		public byte[] WriteExtensionAuthorityKeyIdentifier()
		{
			ArrayList F = new ArrayList();
			byte[] B = SBASN1.__Global.WriteOctetString(FCertificateExtensions.AuthorityKeyIdentifier.KeyIdentifier);
			// The OCTET STRING tag becomes 0x80, implicit [0].
			B[0] = 0x80;
			F.Add(B);
			if (FCertificateExtensions.AuthorityKeyIdentifier.AuthorityCertIssuer.Count > 0)
			{
				TElASN1ConstrainedTag nm = new TElASN1ConstrainedTag();
				try
				{
					FCertificateExtensions.AuthorityKeyIdentifier.AuthorityCertIssuer.SaveToTag(nm);
					int j = 0;
					nm.SaveToBuffer(ref B, ref j);
					SBUtils.__Global.SetLength(ref B, j);
					nm.SaveToBuffer(ref B, ref j);
					SBUtils.__Global.SetLength(ref B, j);
				}
				finally
				{
					object nmObj = nm;
					SBUtils.__Global.FreeAndNil(ref nmObj);
				}

				// 0xA0 | 1 is constructed [1], for the issuer general names. It is applied only on
				// this branch, after B has been refilled with the names' encoding.
				B[0] = 0xA0 | 1;
				F.Add(B);
			}

			// The serial goes in as raw content under primitive tag [2] (0x80 | 2), and only when
			// it is non-empty.
			B = FCertificateExtensions.AuthorityKeyIdentifier.AuthorityCertSerial;
			if ((B != null ? B.Length : 0) != 0)
			{
				F.Add(SBASN1.__Global.WritePrimitive(0x80 | 2, B));
			}

			return WriteExtension(__Global.SB_CERT_OID_AUTHORITY_KEY_IDENTIFIER.Data, FCertificateExtensions.AuthorityKeyIdentifier.Critical, SBASN1.__Global.WriteSequence(F));
		}

		/// <summary>
		/// Each distribution point is encoded by WriteDistributionPoint, and the entries are
		/// collected in list order into a SEQUENCE.
		/// </summary>
		public byte[] WriteExtensionCRLDistributionPoints()
		{
			byte[][] E = default(byte[][]);
			SBUtils.__Global.SetLength(ref E, FCertificateExtensions.CRLDistributionPoints.Count);
			byte[] B;
			int i;
			int i2 = FCertificateExtensions.CRLDistributionPoints.Count - 1;
			for (i = 0; i <= i2; i++)
			{
				B = WriteDistributionPoint(FCertificateExtensions.CRLDistributionPoints[i]);
				E[i] = B;
			}

			return WriteExtension(__Global.SB_CERT_OID_CRL_DISTRIBUTION_POINTS.Data, FCertificateExtensions.CRLDistributionPoints.Critical, SBASN1.__Global.WriteSequence(E));
		}

		/// <summary>
		/// Each access description becomes SEQUENCE { accessMethod OID, accessLocation general name
		/// }. The location is encoded through a simple tag with two-pass sizing, and that tag is
		/// freed after each pass.
		/// </summary>
		public byte[] WriteExtensionAuthorityInformationAccess()
		{
			byte[][] E = default(byte[][]);
			SBUtils.__Global.SetLength(ref E, FCertificateExtensions.AuthorityInformationAccess.Count);
			byte[][] F = default(byte[][]);
			SBUtils.__Global.SetLength(ref F, 2);
			byte[] B = default(byte[]);
			int i;
			int i2 = FCertificateExtensions.AuthorityInformationAccess.Count - 1;
			for (i = 0; i <= i2; i++)
			{
				TElAccessDescription ad = FCertificateExtensions.AuthorityInformationAccess[i];
				F[0] = SBASN1.__Global.WriteOID(ad.AccessMethod);
				TElASN1SimpleTag nm = new TElASN1SimpleTag();
				try
				{
					ad.AccessLocation.SaveToTag(nm);
					int j = 0;
					nm.SaveToBuffer(ref B, ref j);
					SBUtils.__Global.SetLength(ref B, j);
					nm.SaveToBuffer(ref B, ref j);
					SBUtils.__Global.SetLength(ref B, j);
				}
				finally
				{
					object nmObj = nm;
					SBUtils.__Global.FreeAndNil(ref nmObj);
				}

				F[1] = B;
				E[i] = SBASN1.__Global.WriteSequence(F);
			}

			return WriteExtension(__Global.SB_CERT_OID_AUTHORITY_INFORMATION_ACCESS.Data, FCertificateExtensions.AuthorityInformationAccess.Critical, SBASN1.__Global.WriteSequence(E));
		}

		/// <summary>
		/// Maps CertType flags onto a single bit-string byte from the high bit down. For example,
		/// CertType = 1 | 16 gives 128 | 4 = 0x84. The extension is always written as non-critical.
		/// </summary>
		public byte[] WriteExtensionNetscapeCertType()
		{
			byte[] BS = default(byte[]);
			byte cbyte = 0;
			if ((Extensions.NetscapeCertType.CertType & 1) == 1)
			{
				cbyte = (byte) (cbyte | 128);
			}

			if ((Extensions.NetscapeCertType.CertType & 2) == 2)
			{
				cbyte = (byte) (cbyte | 64);
			}

			if ((Extensions.NetscapeCertType.CertType & 4) == 4)
			{
				cbyte = (byte) (cbyte | 32);
			}

			if ((Extensions.NetscapeCertType.CertType & 8) == 8)
			{
				cbyte = (byte) (cbyte | 16);
			}

			if ((Extensions.NetscapeCertType.CertType & 16) == 16)
			{
				cbyte = (byte) (cbyte | 4);
			}

			if ((Extensions.NetscapeCertType.CertType & 32) == 32)
			{
				cbyte = (byte) (cbyte | 2);
			}

			if ((Extensions.NetscapeCertType.CertType & 64) == 64)
			{
				cbyte = (byte) (cbyte | 1);
			}

			SBUtils.__Global.SetLength(ref BS, 1);
			BS[0] = cbyte;
			return WriteExtension(__Global.SB_CERT_OID_NETSCAPE_CERT_TYPE.Data, false, SBASN1.__Global.WriteBitString(BS));
		}

		/// <summary>
		/// Tag 22 is the universal IA5String tag, so ANetStr is wrapped as an IA5String and written
		/// as a non-critical extension.
		/// </summary>
		public byte[] WriteExtensionNetscapeString(byte[] AOID, byte[] ANetStr)
		{
			return WriteExtension(AOID, false, SBASN1.__Global.WritePrimitive(22, ANetStr));
		}

		/// <summary>
		/// The key identifier is wrapped in an OCTET STRING, and that encoding becomes the
		/// extension value, so the output nests two OCTET STRINGs.
		/// </summary>
		public byte[] WriteExtensionSubjectKeyIdentifier()
		{
			byte[] B = SBASN1.__Global.WriteOctetString(FCertificateExtensions.SubjectKeyIdentifier.KeyIdentifier);
			return WriteExtension(__Global.SB_CERT_OID_SUBJECT_KEY_IDENTIFIER.Data, FCertificateExtensions.SubjectKeyIdentifier.Critical, B);
		}

		/// <summary>
		/// Encodes SEQUENCE { policyIdentifier, SEQUENCE OF qualifiers }. The qualifier SEQUENCE is
		/// added only when a CPS URI or user-notice data exists, so a bare policy is just SEQUENCE
		/// { OID }.
		/// </summary>
		public byte[] WritePolicyInformation(TElSinglePolicyInformation P)
		{
			ArrayList SQ1 = new ArrayList();
			ArrayList SQ2 = new ArrayList();
			ArrayList SQ3 = new ArrayList();
			try
			{
				SQ1.Add(SBASN1.__Global.WriteOID(P.PolicyIdentifier));
				if (((P.CPSURI != null) ? P.CPSURI.Length : 0) > 0)
				{
					// The CPS qualifier is SEQUENCE { CPS-URI OID, IA5String URI } and is always
					// placed first in the qualifier list.
					SQ3.Add(SBASN1.__Global.WriteOID(((TBufferTypeConst) __Global.SB_CERT_OID_CPSURI).Data));
					SQ3.Add(SBASN1.__Global.WriteStringPrimitive((byte)22, P.CPSURI));
					SQ2.Add(SBASN1.__Global.WriteSequence(SQ3));
				}

				// The notice qualifier is written if any one of organization, explicit text or
				// notice numbers is non-empty. In that case the notice reference and the explicit
				// text are both emitted.
				if (((P.FUserNotice.FOrganization != null) ? P.FUserNotice.FOrganization.Length : 0) > 0 || ((P.FUserNotice.FExplicitText != null) ? P.FUserNotice.FExplicitText.Length : 0) > 0 || ((P.FUserNotice.FNoticeNumbers != null) ? P.FUserNotice.FNoticeNumbers.Length : 0) > 0)
				{
					// SQ3 still holds the CPS qualifier parts, which have already been encoded
					// into SQ2, so it is cleared before being reused here.
					SQ3.Clear();
					ArrayList SQ4 = new ArrayList();
					ArrayList SQ5 = new ArrayList();
					ArrayList SQ6 = new ArrayList();
					SQ3.Add(SBASN1.__Global.WriteOID(((TBufferTypeConst) __Global.SB_CERT_OID_USERNOTICE).Data));
					SQ5.Add(SBASN1.__Global.WriteStringPrimitive((byte)22, P.UserNotice.Organization));
					int i;
					int i2 = P.UserNotice.NoticeNumbersCount - 1;
					for (i = 0; i <= i2; i++)
					{
						SQ6.Add(SBASN1.__Global.WriteInteger(P.UserNotice[i], 2));
					}

					SQ5.Add(SBASN1.__Global.WriteSequence(SQ6));
					// Builds SEQUENCE { SEQUENCE { organization, SEQUENCE OF noticeNumber },
					// VisibleString explicitText } as the notice body.
					SQ4.Add(SBASN1.__Global.WriteSequence(SQ5));
					SQ4.Add(SBASN1.__Global.WriteVisibleString(P.UserNotice.ExplicitText));
					SQ3.Add(SBASN1.__Global.WriteSequence(SQ4));
					object SQObj = SQ4;
					SBUtils.__Global.FreeAndNil(ref SQObj);
					SQObj = SQ5;
					SBUtils.__Global.FreeAndNil(ref SQObj);
					SQObj = SQ6;
					SBUtils.__Global.FreeAndNil(ref SQObj);
					SQ2.Add(SBASN1.__Global.WriteSequence(SQ3));
				}

				if (SQ2.Count > 0)
				{
					SQ1.Add(SBASN1.__Global.WriteSequence(SQ2));
				}

				return SBASN1.__Global.WriteSequence(SQ1);
			}
			finally
			{
			}
		}

		/// <summary>
		/// Encodes DistributionPoint as a SEQUENCE of the optional fields [0] name, [1] reasons and
		/// [2] CRL issuer. Each field is appended only when its Included bit is set. The name and
		/// issuer also need a non-empty list, so E grows one slot at a time and keeps field order.
		/// </summary>
		public byte[] WriteDistributionPoint(TElDistributionPoint P)
		{
			byte[][] E = default(byte[][]);
			SBUtils.__Global.SetLength(ref E, 0);
			byte[] B = default(byte[]);
			if (P.Name.Count > 0 && (P.Included & (int) CRLDPIncludeFields.cifName) == (int) CRLDPIncludeFields.cifName)
			{
				TElASN1ConstrainedTag nm = new TElASN1ConstrainedTag();
				try
				{
					P.Name.SaveToTag(nm);
					int j = 0;
					nm.SaveToBuffer(ref B, ref j);
					SBUtils.__Global.SetLength(ref B, j);
					nm.SaveToBuffer(ref B, ref j);
					SBUtils.__Global.SetLength(ref B, j);
					// The general-names tag becomes 0xA0, for fullName [0]. It is then wrapped
					// again under 0xA0 as distributionPoint [0], which gives two nested [0] tags.
					B[0] = 0x80 | 32;
				}
				finally
				{
					object nmObj = nm;
					SBUtils.__Global.FreeAndNil(ref nmObj);
				}

				SBUtils.__Global.SetLength(ref E, 1);
				E[0] = SBASN1.__Global.WritePrimitive(0x80 | 32, B);
			}

			if ((P.Included & (int) CRLDPIncludeFields.cifReasons) == (int) CRLDPIncludeFields.cifReasons)
			{
				// Packs reason flags into a 16-bit word, with unspecified at value 1 up to
				// reserved at 1024. For example, rfKeyCompromise plus rfCACompromise gives 64 | 32
				// = 96.
				ushort wrd = 0;
				if ((P.ReasonFlags & (int) CRLDPReasonFlags.rfReserved) == (int) CRLDPReasonFlags.rfReserved)
				{
					wrd = (ushort) (wrd | 1024);
				}

				if ((P.ReasonFlags & (int) CRLDPReasonFlags.rfAACompromise) == (int) CRLDPReasonFlags.rfAACompromise)
				{
					wrd = (ushort) (wrd | 512);
				}

				if ((P.ReasonFlags & (int) CRLDPReasonFlags.rfCertHold) == (int) CRLDPReasonFlags.rfCertHold)
				{
					wrd = (ushort) (wrd | 256);
				}

				if ((P.ReasonFlags & (int) CRLDPReasonFlags.rfPrivilegeWithdrawn) == (int) CRLDPReasonFlags.rfPrivilegeWithdrawn)
				{
					wrd = (ushort) (wrd | 128);
				}

				if ((P.ReasonFlags & (int) CRLDPReasonFlags.rfUnspecified) == (int) CRLDPReasonFlags.rfUnspecified)
				{
					wrd = (ushort) (wrd | 1);
				}

				if ((P.ReasonFlags & (int) CRLDPReasonFlags.rfKeyCompromise) == (int) CRLDPReasonFlags.rfKeyCompromise)
				{
					wrd = (ushort) (wrd | 64);
				}

				if ((P.ReasonFlags & (int) CRLDPReasonFlags.rfCACompromise) == (int) CRLDPReasonFlags.rfCACompromise)
				{
					wrd = (ushort) (wrd | 32);
				}

				if ((P.ReasonFlags & (int) CRLDPReasonFlags.rfAffiliationChanged) == (int) CRLDPReasonFlags.rfAffiliationChanged)
				{
					wrd = (ushort) (wrd | 16);
				}

				if ((P.ReasonFlags & (int) CRLDPReasonFlags.rfSuperseded) == (int) CRLDPReasonFlags.rfSuperseded)
				{
					wrd = (ushort) (wrd | 8);
				}

				if ((P.ReasonFlags & (int) CRLDPReasonFlags.rfCessationOfOperation) == (int) CRLDPReasonFlags.rfCessationOfOperation)
				{
					wrd = (ushort) (wrd | 4);
				}

				if ((P.ReasonFlags & (int) CRLDPReasonFlags.rfCertificateHold) == (int) CRLDPReasonFlags.rfCertificateHold)
				{
					wrd = (ushort) (wrd | 2);
				}

				B = SBASN1.__Global.WriteBitString(SBUtils.__Global.GetByteArrayFromWord(wrd));
				// The bit string's tag is replaced with 0x81, implicit [1], for the reasons field.
				B[0] = 0x80 | 1;
				SBUtils.__Global.SetLength(ref E, ((E != null) ? E.Length : 0) + 1);
				E[((E != null) ? E.Length : 0) - 1] = B;
			}

			if (P.CRLIssuer.Count > 0 && (P.Included & (int) CRLDPIncludeFields.cifIssuer) == (int) CRLDPIncludeFields.cifIssuer)
			{
				TElASN1ConstrainedTag nm = new TElASN1ConstrainedTag();
				try
				{
					P.CRLIssuer.SaveToTag(nm);
					int j = 0;
					nm.SaveToBuffer(ref B, ref j);
					SBUtils.__Global.SetLength(ref B, j);
					nm.SaveToBuffer(ref B, ref j);
					SBUtils.__Global.SetLength(ref B, j);
					// 0x80 | 34 is 0xA2, constructed [2], for the cRLIssuer names.
					B[0] = 0x80 | 34;
				}
				finally
				{
					object nmObj = nm;
					SBUtils.__Global.FreeAndNil(ref nmObj);
				}

				SBUtils.__Global.SetLength(ref E, ((E != null) ? E.Length : 0) + 1);
				E[((E != null) ? E.Length : 0) - 1] = B;
			}

			return SBASN1.__Global.WriteSequence(E);
		}

		/// <summary>
		/// Encodes the attribute list with SaveAttributes, passing 32 | 16 = 0x30, the universal
		/// constructed SEQUENCE tag byte. The result is written as a non-critical extension with
		/// the same two-pass buffer sizing used above.
		/// </summary>
		public byte[] WriteExtensionSubjectDirectoryAttributes()
		{
			TElASN1ConstrainedTag nm = new TElASN1ConstrainedTag();
			try
			{
				SBPKCS7Utils.__Global.SaveAttributes(nm, Extensions.SubjectDirectoryAttributes.Attributes, 32 | 16);
				int j = 0;
				byte[] B = default(byte[]);
				nm.SaveToBuffer(ref B, ref j);
				SBUtils.__Global.SetLength(ref B, j);
				nm.SaveToBuffer(ref B, ref j);
				SBUtils.__Global.SetLength(ref B, j);
				return WriteExtension((byte[]) __Global.SB_CERT_OID_SUBJECT_DIRECTORY_ATTRIBUTES, false, B);
			}
			finally
			{
				object nmObj = nm;
				SBUtils.__Global.FreeAndNil(ref nmObj);
			}
		}
		
	}


}
