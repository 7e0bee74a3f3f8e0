/*
 * Models the extension sets of an X.509 certificate revocation list: the list-wide extensions, the
 * per-entry extensions, the alternative name extension they use, and the record for one revoked
 * certificate. LoadFromTag walks an ASN.1 SEQUENCE of Extension items, and each item goes to
 * AddExtension. AddExtension matches the OID and either replaces a typed holder and sets its bit
 * in Included, or appends a generic extension to the other list. SaveToTag writes back the holders
 * whose Included bits are set, in ascending bit order, then every other extension. Included is the
 * state that load, save and callers all share. TElAlternativeNameExtension converts between raw
 * DER bytes and a general-names list.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using SBUtils;
using SBASN1Tree;
using SBX509Ext;

namespace SBCRL
{
    /// <summary>
    /// Represents CRL Extensions
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElCRLExtensions : TSBDisposableBase
    {
        /// <summary>
        /// Typed holders for the five recognized CRL extensions. The constructor fills each with an
        /// empty object and AddExtension swaps in a fresh one when that OID is read.
        /// </summary>
        internal TElAuthorityKeyIdentifierCRLExtension FAuthorityKeyIdentifier;
        internal TElAlternativeNameExtension FIssuerAlternativeName;
        internal TElCRLNumberCRLExtension FCRLNumber;
        internal TElDeltaCRLIndicatorCRLExtension FDeltaCRLIndicator;
        internal TElIssuingDistributionPointCRLExtension FDistributionPoint;
        /// <summary>
        /// Extensions whose OID matches none of the recognized ones, kept as TElCustomExtension
        /// items in the order they were read or added. The indexer and OtherCount work on this
        /// list.
        /// </summary>
        internal ArrayList FOtherExtensions;
        /// <summary>
        /// Bitmask of recognized extensions to write: 1 authority key identifier, 2 issuer
        /// alternative name, 4 CRL number, 8 delta CRL indicator, 16 issuing distribution point.
        /// For example, 5 writes the key identifier and the CRL number.
        /// </summary>
        internal int FIncluded;

        internal int GetOtherCount()
        {
            return FOtherExtensions.Count;
        }

        /// <summary>
        /// Resizes the other list to exactly Value items. Growing appends blank TElCustomExtension
        /// objects and shrinking drops items from the end, so going from 3 to 1 removes indexes 1
        /// and 2. A negative Value makes ArrayList.RemoveRange throw.
        /// </summary>
        internal void SetOtherCount(int Value)
        {
            while (FOtherExtensions.Count < Value)
                FOtherExtensions.Add(new TElCustomExtension());

            if (FOtherExtensions.Count > Value)
                FOtherExtensions.RemoveRange(Value, FOtherExtensions.Count - Value);
        }

        /// <summary>
        /// Empties only the list of unrecognized extensions; the typed holders and Included stay as
        /// they are.
        /// </summary>
        internal void ClearList()
        {
            FOtherExtensions.Clear();
        }

        /// <summary>
        /// Expects a context tag 0xA0 with exactly one child, the SEQUENCE of Extension items, each
        /// of which holds an OID, an optional BOOLEAN critical flag and an OCTET STRING value.
        /// Returns 0 on success, or the code in Result at the first malformed item; extensions
        /// passed to AddExtension before that item stay loaded.
        /// </summary>
        internal int LoadFromTag(TElASN1ConstrainedTag Tag)
        {
            int i, num;
            TElASN1ConstrainedTag subTag;
            byte[] OID;
            bool Critical;
            int Result = 0x2201;

            if (Tag.TagId != 0xA0)
            {
                return Result;
            }
            if (Tag.Count != 1)
            {
                return Result;
            }

            // Step into the single child; its items are the individual extensions.
            Tag = Tag.GetField(0) as TElASN1ConstrainedTag;
            for (i = 0; i < Tag.Count; i++)
            {
                if (!Tag.GetField(i).IsConstrained || (Tag.GetField(i).TagId != 0x30))
                {
                    return Result;
                }

                subTag = Tag.GetField(i) as TElASN1ConstrainedTag;

                // An extension needs at least the OID and the value.
                if (subTag.Count < 2)
                {
                    return Result;
                }

                if (subTag.GetField(0).IsConstrained || (subTag.GetField(0).TagId != 0x06))
                {
                    return Result;
                }

                OID = (subTag.GetField(0) as TElASN1SimpleTag).Content;

                // With three items the critical flag sits between the OID and the value, so the
                // value is at index 2. With two, critical defaults to false and the value is at
                // index 1. num holds the value's index.
                if (subTag.Count == 3)
                {
                    if (subTag.GetField(1).IsConstrained || (subTag.GetField(1).TagId != 0x01))
                    {
                        return Result;
                    }

                    // Any nonzero first content byte reads as true, so 0xFF gives true and 0x00
                    // gives false; null or empty content reads as false.
                    Critical = ((subTag.GetField(1) as TElASN1SimpleTag).Content != null) && (((subTag.GetField(1) as TElASN1SimpleTag).Content).Length != 0) &&
                      ((subTag.GetField(1) as TElASN1SimpleTag).Content[0] != 0x00);

                    num = 2;
                }
                else
                {
                    Critical = false;

                    num = 1;
                }

                if (subTag.GetField(num).IsConstrained || (subTag.GetField(num).TagId != 0x04))
                {
                    return Result;
                }

                // AddExtension copies the OID and value, so the parsed tag can be released
                // afterwards.
                AddExtension(OID, Critical,
                  (subTag.GetField(num) as TElASN1SimpleTag).Content);
            }

            // Reached when every item passed the checks; an empty SEQUENCE also ends here, with
            // nothing added.
            return 0;
        }

        /// <summary>
        /// Writes a bare SEQUENCE (0x30), without the 0xA0 wrapper that LoadFromTag requires. It
        /// adds one child per set Included bit in the order 1, 2, 4, 8, 16, and then one for each
        /// unrecognized extension.
        /// </summary>
        internal void SaveToTag(TElASN1ConstrainedTag Tag)
        {
            int i;
            TElASN1ConstrainedTag subTag;
            Tag.TagId = 0x30;

            if ((1 & Included) == 1)
            {
                subTag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
                FAuthorityKeyIdentifier.SaveToTag(subTag);
            }

            if ((2 & Included) == 2)
            {
                subTag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
                FIssuerAlternativeName.OID = __Global.SB_OID_EXT_ISSUERALTERNATIVENAME;
                FIssuerAlternativeName.SaveToTag(subTag);
            }

            if ((4 & Included) == 4)
            {
                subTag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
                FCRLNumber.SaveToTag(subTag);
            }

            if ((8 & Included) == 8)
            {
                subTag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
                FDeltaCRLIndicator.SaveToTag(subTag);
            }

            if ((16 & Included) == 16)
            {
                subTag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
                FDistributionPoint.SaveToTag(subTag);
            }

            // Unrecognized extensions always follow the recognized ones, in list order.
            for (i = 0; i <= OtherCount - 1; i++)
            {
                subTag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
                this[i].SaveToTag(subTag);
            }
        }

        /// <summary>
        /// A recognized OID gets a new typed object and sets its Included bit, so a repeated
        /// recognized OID keeps only its last occurrence. An unrecognized OID appends a new
        /// TElCustomExtension, so duplicates are all kept. Always returns 0.
        /// </summary>
        internal int AddExtension(byte[] OID, bool Critical, byte[] Value)
        {
            TElCustomExtension Extension;

            if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_EXT_AUTHORITYKEYIDENTIFIER))
            {
                FAuthorityKeyIdentifier = new TElAuthorityKeyIdentifierCRLExtension();
                FIncluded |= 1;
                Extension = FAuthorityKeyIdentifier;
            }
            else
                if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_EXT_ISSUERALTERNATIVENAME))
                {
                    FIssuerAlternativeName = new TElAlternativeNameExtension(true);
                    FIncluded |= 2;
                    Extension = FIssuerAlternativeName;
                }
                else
                    if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_EXT_CRLNUMBER))
                    {
                        FCRLNumber = new TElCRLNumberCRLExtension();
                        FIncluded |= 4;
                        Extension = FCRLNumber;
                    }
                    else
                        if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_EXT_DELTACRLINDICATOR))
                        {
                            FDeltaCRLIndicator = new TElDeltaCRLIndicatorCRLExtension();
                            FIncluded |= 8;
                            Extension = FDeltaCRLIndicator;
                        }
                        else
                            if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_EXT_ISSUINGDISTRIBUTIONPOINT))
                            {
                                FDistributionPoint = new TElIssuingDistributionPointCRLExtension();
                                FIncluded |= 16;
                                Extension = FDistributionPoint;
                            }
                            else
                            {
                                Extension = new TElCustomExtension();
                                FOtherExtensions.Add(Extension);
                            }

            // OID and value are copied with CloneBuffer so the extension shares no arrays with its
            // source. Value is set last; for TElAlternativeNameExtension that setter decodes the
            // bytes and raises an error when they are malformed.
            Extension.OID = SBUtils.__Global.CloneBuffer(OID);
            Extension.Critical = Critical;
            Extension.Value = SBUtils.__Global.CloneBuffer(Value);
            return 0;
        }

        /// <summary>
        /// ArrayList throws ArgumentOutOfRangeException for an Index outside 0 to OtherCount - 1;
        /// the as cast yields null for an item of another type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public TElCustomExtension GetOther(int Index)
        {
            return FOtherExtensions[Index] as TElCustomExtension;
        }

        /// <summary>
        /// The IsDisposed check makes a repeated call do nothing, and base.Dispose runs in finally
        /// even if releasing a holder throws.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            if (IsDisposed)
                return;

            try
            {
                if (Disposing)
                {
                    ClearList();
                    // Each field goes through an object local because FreeAndNil takes a ref
                    // object parameter, which a typed field cannot be passed to directly; the
                    // result is then cast back into the field.
                    object Obj = FIssuerAlternativeName;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                    FIssuerAlternativeName = Obj as TElAlternativeNameExtension;
                    Obj = FAuthorityKeyIdentifier;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                    FAuthorityKeyIdentifier = Obj as TElAuthorityKeyIdentifierCRLExtension;
                    Obj = FCRLNumber;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                    FCRLNumber = Obj as TElCRLNumberCRLExtension;
                    Obj = FDistributionPoint;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                    FDistributionPoint = Obj as TElIssuingDistributionPointCRLExtension;
                    Obj = FDeltaCRLIndicator;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                    FDeltaCRLIndicator = Obj as TElDeltaCRLIndicatorCRLExtension;
                    Obj = FOtherExtensions;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                    FOtherExtensions = Obj as ArrayList;
                }
            }
            finally
            {
                base.Dispose(Disposing);
            }
        }


        /// <summary>
        /// Creates and initializes an instance of <B>TElCRLExtensions</B> class.
        /// </summary>
        public TElCRLExtensions() 
        {
            // Every holder starts as an empty object while Included is 0, so a new instance saves
            // as an empty SEQUENCE even though every property returns an object.
            FOtherExtensions = new ArrayList();
            FIssuerAlternativeName = new TElAlternativeNameExtension(true);
            FAuthorityKeyIdentifier = new TElAuthorityKeyIdentifierCRLExtension();
            FCRLNumber = new TElCRLNumberCRLExtension();
            FDeltaCRLIndicator = new TElDeltaCRLIndicatorCRLExtension();
            FDistributionPoint = new TElIssuingDistributionPointCRLExtension();
        }
        /// <summary>
        /// The Autority Key Identifier.
        /// </summary>
        /// <remarks>Stores the Authority Key Identifier which helps in finding out which CRL has been signed by which key.</remarks>
        public TElAuthorityKeyIdentifierCRLExtension AuthorityKeyIdentifier
        {
            // Returns the holder even when bit 1 of Included is clear, so a non-null value does
            // not mean the extension is present.
            get { return FAuthorityKeyIdentifier; }
        }

        /// <summary>
        /// Specifies the Issuer Alternative Name.
        /// </summary>
        public TElAlternativeNameExtension IssuerAlternativeName
        {
            get { return FIssuerAlternativeName; }
        }

        /// <summary>
        /// Specifies the CRL Number.
        /// </summary>
        public TElCRLNumberCRLExtension CRLNumber
        {
            get { return FCRLNumber; }
        }

        /// <summary>
        /// Specifies the Delta CRL indicator. 
        /// </summary>
        public TElDeltaCRLIndicatorCRLExtension DeltaCRLIndicator
        {
            get { return FDeltaCRLIndicator; }
        }

        /// <summary>
        /// The Issuing Distribution Point.
        /// </summary>
        public TElIssuingDistributionPointCRLExtension IssuingDistributionPoint
        {
            get { return FDistributionPoint; }
        }

        /// <summary>
        /// IndexerName exposes this read-only indexer as OtherExtensions to languages that call
        /// indexers by name.
        /// </summary>
        [IndexerName("OtherExtensions")]
        public TElCustomExtension this[int Index]
        {
            get { return GetOther(Index); }
        }

        /// <summary>
        /// Number of unrecognized extensions.
        /// </summary>
        public int OtherCount
        {
            get { return GetOtherCount(); }
            // New slots created by raising the count are blank extensions that the caller fills
            // in.
            set { SetOtherCount(value); }
        }

        /// <summary>
        /// Setting a bit makes SaveToTag write the matching holder as it stands. Clearing a bit
        /// drops that extension from the output but keeps the holder.
        /// </summary>
        public int Included
        {
            get { return FIncluded; }
            set { FIncluded = value; }
        }
 
    }
}

namespace SBX509Ext
{
    /// <summary>
    /// Specifies certificate alternative name extension.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElAlternativeNameExtension : TElCustomExtension
    {
        /// <summary>
        /// Decoded general names; SetValue fills it from raw bytes, and GetValue encodes it when no
        /// raw value is stored.
        /// </summary>
        protected internal TElGeneralNames FContent;
        /// <summary>
        /// Picks the OID used when none is stored: true gives the issuer alternative name OID,
        /// false the subject alternative name OID.
        /// </summary>
        protected internal bool FIssuerAltName;

        /// <summary>
        /// Resets by replacing the content with a new, empty general-names list.
        /// </summary>
        protected internal override void Clear()
        {
            FContent = new TElGeneralNames();
        }

        /// <summary>
        /// A non-empty stored OID wins. Otherwise FIssuerAltName decides, so an object built with
        /// true and no OID set reports the issuer alternative name OID.
        /// </summary>
        protected internal override byte[] GetOID()
        {
            byte[] Result;
            if (FOID != null && FOID.Length > 0)
            {
                Result = FOID;
            }
            else
            {
                if (FIssuerAltName)
                {
                    Result = __Global.SB_CERT_OID_ISSUER_ALTERNATIVE_NAME;
                }
                else
                {
                    Result = __Global.SB_CERT_OID_SUBJECT_ALTERNATIVE_NAME;
                }
            }
            return Result;
        }

        /// <summary>
        /// Only the subject or issuer alternative name OID is stored; any other value is ignored
        /// and FOID keeps its previous contents.
        /// </summary>
        protected internal override void SetOID(byte[] Value)
        {
            if (SBUtils.__Global.CompareContent(Value, __Global.SB_CERT_OID_SUBJECT_ALTERNATIVE_NAME) || SBUtils.__Global.CompareContent(Value, __Global.SB_CERT_OID_ISSUER_ALTERNATIVE_NAME))
            {
                FOID = Value;
            }
        }

        /// <summary>
        /// Stores the raw bytes through the base class first, then parses them. The buffer must
        /// decode to exactly one top-level constructed SEQUENCE whose items load into FContent;
        /// otherwise RaiseInvalidExtensionError is called.
        /// </summary>
        protected internal override void SetValue(byte[] Value)
        {
            base.SetValue(Value);
            TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
            try
            {
                if (Tag.LoadFromBuffer(Value))
                {
                    if ((Tag.Count == 1) && (Tag.GetField(0).CheckType(0x30, true)))
                    {
                        FContent.LoadFromTag(Tag.GetField(0) as TElASN1ConstrainedTag, false);
                    }
                    else
                    {
                        RaiseInvalidExtensionError();
                    }
                }
                else
                {
                    RaiseInvalidExtensionError();
                }
            }
            finally
            {
                // The temporary tag is released in finally, on success and on the error paths
                // alike.
                object Obj = Tag;
                SBUtils.__Global.FreeAndNil(ref Obj);
                Tag = Obj as TElASN1ConstrainedTag;
            }
        }

        /// <summary>
        /// A non-empty stored raw value takes precedence over Content; the content is encoded only
        /// when no raw value is held.
        /// </summary>
        protected internal override byte[] GetValue()
        {
            byte[] Result = null;
            TElASN1ConstrainedTag Tag;
            int Size;

            if (FValue != null && FValue.Length > 0)
            {
                Result = FValue;
            }
            else
            {
                Tag = new TElASN1ConstrainedTag();
                try
                {
                    FContent.SaveToTag(Tag);

                    // Two-pass encoding. The first SaveToBuffer call runs with an empty buffer and
                    // a zero Size, and Result is then resized to the Size it reports. The second
                    // call writes into that buffer, and the final SetLength trims to the size it
                    // reports.
                    Size = 0;
                    Tag.SaveToBuffer(ref Result, ref Size);
                    SBUtils.__Global.SetLength(ref Result, Size);

                    Tag.SaveToBuffer(ref Result, ref Size);
                    SBUtils.__Global.SetLength(ref Result, Size);
                }
                finally
                {
                    object Obj = Tag;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                    Tag = Obj as TElASN1ConstrainedTag;
                }
            }

            return Result;
        }

        protected override void Dispose(bool Disposing)
        {
            if (IsDisposed)
                return;

            try
            {
                if (Disposing)
                {
                    // Same object-local round trip as in TElCRLExtensions, needed for the ref
                    // object parameter of FreeAndNil.
                    object Obj = FContent;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                    FContent = Obj as TElGeneralNames;
                }
            }
            finally
            {
                base.Dispose(Disposing);
            }

        }


        /// <summary>
        /// IssuerAltName only chooses the default OID; the content always starts as an empty
        /// general-names list.
        /// </summary>
        public TElAlternativeNameExtension(bool IssuerAltName) : base()
        {
            FContent = new TElGeneralNames();
            FIssuerAltName = IssuerAltName;
        }

        /// <summary>
        /// Access to the extension-specific data.
        /// </summary>
        public TElGeneralNames Content
        {
            get
            {
                return FContent;
            }
        }
    }
}

namespace SBCRL
{
    /// <summary>
    /// Per-entry extensions of one revoked certificate. They follow the same load, dispatch and
    /// save pattern as TElCRLExtensions, but cover reason code, hold instruction code, invalidity
    /// date and certificate issuer.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElCRLEntryExtensions : TSBDisposableBase
    {
        /// <summary>
        /// Typed holders, all created by the constructor; Included decides which ones SaveToTag
        /// writes.
        /// </summary>
        internal TElReasonCodeCRLExtension FReasonCode;
        internal TElHoldInstructionCodeCRLExtension FHoldInstructionCode;
        internal TElInvalidityDateCRLExtension FInvalidityDate;
        internal TElCertificateIssuerCRLExtension FCertificateIssuer;
        internal ArrayList FOtherExtensions;
        /// <summary>
        /// Bitmask of entry extensions to write: 1 reason code, 2 hold instruction code, 4
        /// invalidity date, 8 certificate issuer. For example, 9 writes the reason code and the
        /// certificate issuer.
        /// </summary>
        internal int FIncluded;

        internal int GetOtherCount()
        {
            return FOtherExtensions.Count;
        }

        /// <summary>
        /// Same resize rule as the CRL-level list: blank items are appended or trailing items
        /// removed, and a negative Value throws.
        /// </summary>
        internal void SetOtherCount(int Value)
        {
            while (FOtherExtensions.Count < Value)
                FOtherExtensions.Add(new TElCustomExtension());
            if (FOtherExtensions.Count > Value)
                FOtherExtensions.RemoveRange(Value, FOtherExtensions.Count - Value);
        }

        internal void ClearList()
        {
            FOtherExtensions.Clear();
        }

        /// <summary>
        /// Unlike the CRL-level parser, this one takes the SEQUENCE of extensions directly with no
        /// 0xA0 wrapper, so it mirrors SaveToTag. It returns 0, or the code in Result at the first
        /// malformed item.
        /// </summary>
        internal int LoadFromTag(TElASN1ConstrainedTag Tag)
        {
            int i, num;
            TElASN1ConstrainedTag subTag;
            byte[] OID;
            bool Critical;
            int Result = 0x2201;

            if (Tag.TagId != 0x30)
            {
                return Result;
            }

            for (i = 0; i <= Tag.Count - 1; i++)
            {
                if (!Tag.GetField(i).IsConstrained || Tag.GetField(i).TagId != 0x30)
                {
                    return Result;
                }

                subTag = Tag.GetField(i) as TElASN1ConstrainedTag;

                if (subTag.Count < 2)
                {
                    return Result;
                }

                if (subTag.GetField(0).IsConstrained || subTag.GetField(0).TagId != 0x06)
                {
                    return Result;
                }
                OID = (subTag.GetField(0) as TElASN1SimpleTag).Content;

                // Three items mean an explicit critical flag at index 1 with the value at index 2;
                // otherwise the value is at index 1 and critical is false.
                if (subTag.Count == 3)
                {
                    if (subTag.GetField(1).IsConstrained || subTag.GetField(1).TagId != 0x01)
                    {
                        return Result;
                    }

                    Critical = ((subTag.GetField(1) as TElASN1SimpleTag).Content != null) && (((subTag.GetField(1) as TElASN1SimpleTag).Content).Length != 0) &&
                      ((subTag.GetField(1) as TElASN1SimpleTag).Content[0] != 0x00);

                    num = 2;
                }
                else
                {
                    Critical = false;

                    num = 1;
                }

                if (subTag.GetField(num).IsConstrained || subTag.GetField(num).TagId != 0x04)
                {
                    return Result;
                }

                AddExtension(OID, Critical,
                  (subTag.GetField(num) as TElASN1SimpleTag).Content);
            }

            return 0;
        }

        /// <summary>
        /// Writes the holders whose Included bits are set, in the order 1, 2, 4, 8, then every
        /// unrecognized extension in list order.
        /// </summary>
        internal void SaveToTag(TElASN1ConstrainedTag Tag)
        {
            int i;
            TElASN1ConstrainedTag subTag;
            Tag.TagId = 0x30;

            if ((1 & Included) == 1)
            {
                subTag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
                FReasonCode.SaveToTag(subTag);
            }

            if ((2 & Included) == 2)
            {
                subTag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
                FHoldInstructionCode.SaveToTag(subTag);
            }

            if ((4 & Included) == 4)
            {
                subTag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
                FInvalidityDate.SaveToTag(subTag);
            }

            if ((8 & Included) == 8)
            {
                subTag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
                FCertificateIssuer.SaveToTag(subTag);
            }

            for (i = 0; i <= OtherCount - 1; i++)
            {
                subTag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
                this[i].SaveToTag(subTag);
            }
        }

        /// <summary>
        /// Same routing as the CRL-level AddExtension: a repeated recognized OID keeps the last
        /// occurrence, duplicate unrecognized OIDs are all kept, and the result is always 0.
        /// </summary>
        internal int AddExtension(byte[] OID, bool Critical, byte[] Value)
        {
            TElCustomExtension Extension;

            if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_EXT_REASONCODE))
            {
                FReasonCode = new TElReasonCodeCRLExtension();
                FIncluded |= 1;
                Extension = FReasonCode;
            }
            else
                if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_EXT_HOLDINSTRUCTIONCODE))
                {
                    FHoldInstructionCode = new TElHoldInstructionCodeCRLExtension();
                    FIncluded |= 2;
                    Extension = FHoldInstructionCode;
                }
                else
                    if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_EXT_INVALIDITYDATE))
                    {
                        // Unlike the other recognized OIDs, the invalidity date reuses the holder
                        // created by the constructor, so its OID, flag and value are overwritten
                        // in place.
                        FIncluded |= 4;
                        Extension = FInvalidityDate;
                    }
                    else
                        if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_EXT_CERTIFICATEISSUER))
                        {
                            FCertificateIssuer = new TElCertificateIssuerCRLExtension();
                            FIncluded |= 8;
                            Extension = FCertificateIssuer;
                        }
                        else
                        {
                            Extension = new TElCustomExtension();
                            FOtherExtensions.Add(Extension);
                        }

            Extension.OID = SBUtils.__Global.CloneBuffer(OID);
            Extension.Critical = Critical;
            Extension.Value = SBUtils.__Global.CloneBuffer(Value);

            return 0;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public TElCustomExtension GetOther(int Index)
        {
            return FOtherExtensions[Index] as TElCustomExtension;
        }


        /// <summary>
        /// Releases the holders and the list once; base.Dispose runs in finally whatever happens.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            if (IsDisposed)
                return;

            try
            {
                if (Disposing)
                {
                    ClearList();
                    object Obj = FReasonCode;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                    FReasonCode = Obj as TElReasonCodeCRLExtension;
                    Obj = FHoldInstructionCode;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                    FHoldInstructionCode = Obj as TElHoldInstructionCodeCRLExtension;
                    Obj = FInvalidityDate;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                    FInvalidityDate = Obj as TElInvalidityDateCRLExtension;
                    Obj = FCertificateIssuer;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                    FCertificateIssuer = Obj as TElCertificateIssuerCRLExtension;
                    Obj = FOtherExtensions;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                    FOtherExtensions = Obj as ArrayList;
                }
            }
            finally
            {
                base.Dispose(Disposing);
            }
        }


        /// <summary>
        /// All holders exist from the start with Included 0, so nothing is written until bits are
        /// set or extensions are loaded.
        /// </summary>
        public TElCRLEntryExtensions() : base()
        {
            FOtherExtensions = new ArrayList();

            FReasonCode = new TElReasonCodeCRLExtension();
            FHoldInstructionCode = new TElHoldInstructionCodeCRLExtension();
            FInvalidityDate = new TElInvalidityDateCRLExtension();
            FCertificateIssuer = new TElCertificateIssuerCRLExtension();
        }

        public TElReasonCodeCRLExtension ReasonCode
        {
            get
            {
                return FReasonCode;
            }
        }

        public TElHoldInstructionCodeCRLExtension HoldInstructionCode
        {
            get
            {
                return FHoldInstructionCode;
            }
        }

        public TElInvalidityDateCRLExtension InvalidityDate
        {
            get
            {
                return FInvalidityDate;
            }
        }

        public TElCertificateIssuerCRLExtension CertificateIssuer
        {
            get
            {
                return FCertificateIssuer;
            }
        }

        [IndexerName("OtherExtensions")]
        public TElCustomExtension this[int Index]
        {
            get
            {
                return GetOther(Index);
            }
        }

        public int OtherCount
        {
            get
            {
                return GetOtherCount();
            }
            set
            {
                SetOtherCount(value);
            }
        }

        /// <summary>
        /// Setting a bit makes SaveToTag write that holder as it stands; clearing it leaves the
        /// holder but drops it from the output.
        /// </summary>
        public int Included
        {
            get
            {
                return FIncluded;
            }
            set
            {
                FIncluded = value;
            }
        }
    }

    /// <summary>
    /// Record for one revoked certificate: its serial number, its revocation date and the entry
    /// extensions it owns.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElRevocationItem : TSBDisposableBase
    {

        /// <summary>
        /// The setter stores the caller's array reference without copying, so later changes to that
        /// array show through.
        /// </summary>
        internal byte[] FSerialNumber;
        /// <summary>
        /// Holds default(DateTime), which is DateTime.MinValue, until a date is assigned.
        /// </summary>
        internal DateTime FRevocationDate;
        /// <summary>
        /// Created in the constructor and released in Dispose; the Extensions property has no
        /// setter, so the item keeps this one instance.
        /// </summary>
        internal TElCRLEntryExtensions FExtensions;


        /// <summary>
        /// Frees the owned entry extensions once, then defers to the base class in finally.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            if (IsDisposed)
                return;

            try
            {
                if (Disposing)
                {
                    object Obj = FExtensions;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                    FExtensions = Obj as TElCRLEntryExtensions;
                }
            }
            finally
            {
                base.Dispose(Disposing);
            }
        }


        public TElRevocationItem() : base()
        {
            FExtensions = new TElCRLEntryExtensions();
        }

        public byte[] SerialNumber
        {
            get
            {
                return FSerialNumber;
            }
            set
            {
                FSerialNumber = value;
            }
        }

        public DateTime RevocationDate
        {
            get
            {
                return FRevocationDate;
            }
            set
            {
                FRevocationDate = value;
            }
        }

        public TElCRLEntryExtensions Extensions
        {
            get
            {
                return FExtensions;
            }
        }
    }
}
