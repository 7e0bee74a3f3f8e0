/*
 * Implements two X.509 extensions that turn between their DER value bytes and typed fields. The
 * subject key identifier is an OCTET STRING read into one byte array. The authority key identifier
 * is a SEQUENCE of optional context-tagged parts, a key ID, issuer general names and a serial
 * number, which SetValue parses in that order and GetValue rebuilds when no raw value is stored.
 * Each OID is fixed by GetOID and SetOID ignores its argument. Temporary ASN.1 trees are freed in
 * finally blocks, so they are released even when RaiseInvalidExtensionError throws.
 */
using System.Collections;
using SBUtils;
using SBConstants;
using SBASN1;
using SBASN1Tree;
using SBX509;

namespace SBX509Ext
{
	/// <summary>
	///  X509 Subject key identifier extension.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElSubjectKeyIdentifierExtension : TElCustomExtension
	{
		/// <summary>
		///  Contains binary key ID.
		/// </summary>
		protected internal byte[] FKeyIdentifier;

		/// <summary>
		///  Inherited from TElCustomExtension
		/// </summary>
		protected internal override void Clear()
		{
			// Leaves an empty key identifier rather than null.
			SBUtils.__Global.SetLength(ref FKeyIdentifier, 0);
		}

		/// <summary>
		///  Inherited from TElCustomExtension
		/// </summary>
		protected internal override byte[] GetOID()
		{
			return (byte[])__Global.SB_CERT_OID_SUBJECT_KEY_IDENTIFIER;
		}

		/// <summary>
		///  Inherited from TElCustomExtension
		/// </summary>
		protected internal override void SetOID(byte[] Value)
		{
		}

		/// <summary>
		///  Inherited from TElCustomExtension
		/// </summary>
		protected internal override void SetValue(byte[] Value)
		{
			// The base class gets the raw bytes before parsing, and the parse below may still
			// reject them.
			base.SetValue(Value);
            
			TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();

			try
			{
				if (Tag.LoadFromBuffer(Value))
				{
					// The value must decode to exactly one primitive OCTET STRING (0x04); anything
					// else, including extra top-level elements, is rejected.
					if (Tag.Count == 1 && Tag.GetField(0).CheckType(0x04, false))
					{
						FKeyIdentifier = (Tag.GetField(0) as TElASN1SimpleTag).Content;
					}
					else
						RaiseInvalidExtensionError();
				}
				else
					RaiseInvalidExtensionError();
			}
			finally
			{
				object TagObj = Tag;
				SBUtils.__Global.FreeAndNil(ref TagObj);
			}
		}

		/// <summary>
		///  Binary key ID.
		/// </summary>
		public byte[] KeyIdentifier
		{
			get
			{
				return FKeyIdentifier;
			}
			set
			{
				FKeyIdentifier = value;
			}
		}
	}

	/// <summary>
	///  Base X509 Authority key extension.
	///  Uses full format of the extension (KeyID + Cert issuer + cert serial).
	///  <para>(Using partial format with KeyID only is also supported.)</para>
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElAuthorityKeyIdentifierExtension : TElCustomExtension
	{
		/// <summary>
		///  Contains binary key ID.
		/// </summary>
		protected internal byte[] FKeyIdentifier;

		/// <summary>
		///  Contains issuer name ID.
		/// </summary>
		protected internal TElGeneralNames FAuthorityCertIssuer;

		/// <summary>
		///  Contains cert serial ID.
		/// </summary>
		protected internal byte[] FAuthorityCertSerial;

		/// <summary>
		/// The issuer collection is created here, so SetValue and GetValue can use it without a
		/// null check.
		/// </summary>
		public TElAuthorityKeyIdentifierExtension()
		{
			FAuthorityCertIssuer = new TElGeneralNames();
		}

		/// <summary>
		///  Inherited from TElCustomExtension
		/// </summary>
		protected internal override void Clear()
		{
			SBUtils.__Global.SetLength(ref FKeyIdentifier, 0);
			SBUtils.__Global.SetLength(ref FAuthorityCertSerial, 0);
			// A new empty collection replaces the issuer names, so AuthorityCertIssuer never
			// returns null after Clear.
			FAuthorityCertIssuer = new TElGeneralNames();
		}

		/// <summary>
		///  Inherited from TElCustomExtension
		/// </summary>
		protected internal override byte[] GetOID()
		{
			return (byte[])__Global.SB_CERT_OID_AUTHORITY_KEY_IDENTIFIER;
		}

		/// <summary>
		///  Inherited from TElCustomExtension
		/// </summary>
		protected internal override void SetOID(byte[] Value)
		{
		}

		/// <summary>
		///  Inherited from TElCustomExtension
		/// </summary>
		protected internal override void SetValue(byte[] Value)
		{
			base.SetValue(Value);
			
            TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();

			try
			{
				if (Tag.LoadFromBuffer(Value))
				{
					// The value must be exactly one constructed SEQUENCE (0x30); its parts are
					// then read in a fixed order by the pos cursor.
					if (Tag.Count == 1 && Tag.GetField(0).CheckType(0x30, true))
					{
						var seq = Tag.GetField(0) as TElASN1ConstrainedTag; // it's a sequence tag
						int pos = 0;

						// The key ID is taken either as primitive [0] (0x80) or as constructed [0]
						// (0xA0) wrapping an OCTET STRING.
						if (pos < seq.Count && seq.GetField(pos).CheckType(0x80, false))
						{
							FKeyIdentifier = (seq.GetField(pos) as TElASN1SimpleTag).Content;
							pos++;
						}
						else if (pos < seq.Count && seq.GetField(pos).CheckType(0xA0, true))
						{
							if ((seq.GetField(pos) as TElASN1ConstrainedTag).Count > 0 && (seq.GetField(pos) as TElASN1ConstrainedTag).GetField(0).CheckType(0x04, false))
							{
								FKeyIdentifier = ((seq.GetField(pos) as TElASN1ConstrainedTag).GetField(0) as TElASN1SimpleTag).Content;
							}

							// The cursor moves past a constructed [0] even when it holds no OCTET
							// STRING, and the key ID is then left as it was.
							pos++;
						}

						// Parts must follow the order [0], [1], [2]; one that is out of order is
						// skipped silently. For a SEQUENCE of [0] and [2], pos becomes 1 after
						// [0], the [1] check fails at pos 1, and [2] is read at pos 1.
						if (pos < seq.Count && seq.GetField(pos).CheckType(0xA1, true))
						{
							FAuthorityCertIssuer.LoadFromTag(seq.GetField(pos) as TElASN1ConstrainedTag, true);
							pos++;
						}

						if (pos < seq.Count && seq.GetField(pos).CheckType(0x82, false))
						{
							// The serial is read only when it sits at the current cursor, and it
							// is stored as a cloned buffer.
							FAuthorityCertSerial = SBUtils.__Global.CloneBuffer((seq.GetField(pos) as TElASN1SimpleTag).Content);
						}
					}
					else
						RaiseInvalidExtensionError();
				}
				else
					RaiseInvalidExtensionError();
			}
			finally
			{
				object TagObj = Tag;
				SBUtils.__Global.FreeAndNil(ref TagObj);
			}
		}

		/// <summary>
		///  Inherited from TElCustomExtension
		/// </summary>
		protected internal override byte[] GetValue()
		{
			// While FValue holds bytes they are returned as they stand, so changes to
			// KeyIdentifier, AuthorityCertIssuer or AuthorityCertSerial show only once FValue is
			// empty.
			byte[] LValue = FValue;
			int TmpBufferSize;
            if (LValue != null)
                TmpBufferSize = LValue.Length;
            else
                TmpBufferSize = 0;

			byte[] Result;
			if (TmpBufferSize > 0)
				Result = FValue;
			else
			{
				System.Collections.ArrayList Values = new System.Collections.ArrayList();
                try
                {
                    byte[] TmpBuffer = SBASN1.__Global.WriteOctetString(KeyIdentifier);
                    // Overwrites the OCTET STRING's tag byte with 0x80 to give implicit [0]; for a
                    // 20-byte key ID the part begins 80 14. This part is added even when the key
                    // ID is empty.
                    TmpBuffer[0] = 0x80;
                    Values.Add(TmpBuffer);

                    if (AuthorityCertIssuer.Count > 0)
                    {
                        var tag = new TElASN1ConstrainedTag();
                        
                        try
                        {
                            AuthorityCertIssuer.SaveToTag(tag);
                            int pos = 0;
                            // Two-pass encode: the first call with pos 0 yields the length, and
                            // the second writes into the buffer sized to it.
                            tag.SaveToBuffer(ref TmpBuffer, ref pos);
                            SBUtils.__Global.SetLength(ref TmpBuffer, pos);
                            tag.SaveToBuffer(ref TmpBuffer, ref pos);
                            SBUtils.__Global.SetLength(ref TmpBuffer, pos);
                        }
                        finally
                        {
                            object TagObj = tag;
                            SBUtils.__Global.FreeAndNil(ref TagObj);
                        }

                        // The first byte, the SEQUENCE tag of the general names, becomes 0xA1 for
                        // implicit constructed [1]; this part is left out when there are no names.
                        TmpBuffer[0] = 0xA1;
                        Values.Add(TmpBuffer);
                    }

                    TmpBuffer = AuthorityCertSerial;
                    if (TmpBuffer != null && TmpBuffer.Length != 0)
                    {
                        // The serial becomes a primitive [2] (0x82) part only when it is
                        // non-empty.
                        Values.Add(SBASN1.__Global.WritePrimitive(0x82, TmpBuffer));
                    }

                    Result = SBASN1.__Global.WriteSequence(Values);
                }
				finally
				{
                    object ValuesObj = Values;
                    SBUtils.__Global.FreeAndNil(ref ValuesObj);
				}
			}
			return Result;
		}

		/// <summary>
		///  Inherited from TElCustomExtension
		/// </summary>
        protected override void Dispose(bool Disposing)
		{
			// FDisposed guards against a second run, and the base Dispose runs in finally even if
			// freeing the issuer names throws.
			if (!FDisposed)
			{
                try
                {
				    if (Disposing)
				    {
                        object IssuerObj = FAuthorityCertIssuer;
                        SBUtils.__Global.FreeAndNil(ref IssuerObj);
                        // The field is set from the ref variable, so it holds whatever FreeAndNil
                        // leaves there.
                        FAuthorityCertIssuer = IssuerObj as TElGeneralNames;
				    }
                }
                finally
                {
				    base.Dispose(Disposing);
                }
			}
		}

		/// <summary>
		///  Binary key ID.
		/// </summary>
		public byte[] KeyIdentifier
		{
			get
			{
				return FKeyIdentifier;
			}
			set
			{
				FKeyIdentifier = value;
			}
		}

		/// <summary>
		///  Issuer names of the authority certificate.
		/// </summary>
		public TElGeneralNames AuthorityCertIssuer
		{
			// There is no setter; callers change the existing collection, which is the one
			// GetValue encodes.
			get
			{
				return FAuthorityCertIssuer;
			}
		}

		/// <summary>
		///  Serial number of the authority certificate.
		/// </summary>
		public byte[] AuthorityCertSerial
		{
			get
			{
				return FAuthorityCertSerial;
			}
			set
			{
				FAuthorityCertSerial = value;
			}
		}
	}
}
