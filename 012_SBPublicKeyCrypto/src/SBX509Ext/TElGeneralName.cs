/*
 * Holds one ASN.1 GeneralName from an X.509 structure and converts it to and from DER tags.
 * LoadFromTag picks the choice from the tag byte, fills the matching field and sets NameType.
 * SaveToTag picks the encoding from NameType and writes the tag id and content bytes. Other names
 * carrying the permanent-identifier OID are decoded into PermanentIdentifier on load and
 * re-encoded into OtherName before saving, which leaves NameType as gnOtherName afterwards. The
 * directory, EDI-party, other-name and permanent-identifier objects are created with the instance,
 * edited in place through properties and freed by Dispose.
 */
using SBRDN;
using SBConstants;
using SBASN1Tree;
using SBUtils;
using System;
using System.Runtime;
using Microsoft.Win32;

namespace SBX509Ext
{
    public class TElGeneralName : TSBDisposableBase
    {
        private const byte ASN1Sequence = 0x30;

        private const byte ASN1UTF8String = 0x0C;

        private const byte ASN1Object = 0x06;

        /// <summary>
        /// Context tags of the GeneralName choice. The low bits give the choice number, 0x80 marks
        /// the context class and 0x20 a constructed encoding. So 0xA4 is constructed [4] and 0x86
        /// is primitive [6].
        /// </summary>
        private const byte GeneralNameOtherName = 0xA0;

        private const byte GeneralNameRFC822Name = 0x81;

        private const byte GeneralNameDNSName = 0x82;

        private const byte GeneralNameX400Address = 0xA3;

        private const byte GeneralNameDirectoryName = 0xA4;

        private const byte GeneralNameEdiParty = 0xA5;

        /// <summary>
        /// Context tags [0] and [1] for the two fields inside an ediPartyName.
        /// </summary>
        private const byte EdiPartyNameAssigner = 0x80;

        private const byte EdiPartyPartyName = 0x81;

        private const byte GeneralNameURI = 0x86;

        private const byte GeneralNameIPAddress = 0x87;

        private const byte GeneralNameRegisteredID = 0x88;

        protected internal string FRFC822Name;

        protected internal string FDNSName;

        protected internal SBRDN.TElRelativeDistinguishedName FDirectoryName;

        protected internal TElEDIPartyName FEdiPartyName;

        protected internal string FUniformResourceIdentifier;

        /// <summary>
        /// Text produced by OctetsToIPAddress on load and turned back into octets by
        /// IPAddressToOctets on save.
        /// </summary>
        protected internal string FIpAddress;

        /// <summary>
        /// Raw OID content octets, without tag or length, written back unchanged by SaveToTag.
        /// </summary>
        protected internal byte[] FRegisteredID;

        /// <summary>
        /// OID and value of an other name. The value holds what the explicit [0] wrapper contains,
        /// without that wrapper's header.
        /// </summary>
        protected internal TElOtherName FOtherName;

        /// <summary>
        /// Decoded form of an other name whose OID is the permanent-identifier OID. FOtherName
        /// keeps the raw form as well.
        /// </summary>
        protected internal TElPermanentIdentifier FPermanentIdentifier;

        /// <summary>
        /// Selects which field is meaningful. It is gnUnknown after a load that failed or that met
        /// an x400Address.
        /// </summary>
        protected internal TSBGeneralName FNameType;

        /// <summary>
        /// True when every string field is null or empty, the directory name has no entries and
        /// RegisteredID is empty, whatever NameType says. Other-name and permanent-identifier
        /// values are not checked, so a name holding only those counts as empty.
        /// </summary>
        protected internal bool GetIsEmpty()
        {
            return ((FRFC822Name == null) || (FRFC822Name.Length == 0)) && ((FDNSName == null) || (FDNSName.Length == 0)) && ((FDirectoryName.Count == 0))
                   && ((FEdiPartyName.FNameAssigner == null) || (FEdiPartyName.FNameAssigner.Length == 0)) && ((FEdiPartyName.FPartyName == null) || (FEdiPartyName.FPartyName.Length == 0)) && ((FUniformResourceIdentifier == null) || (FUniformResourceIdentifier.Length == 0)) && ((FIpAddress == null) || (FIpAddress.Length == 0)) && ((FRegisteredID == null) || (FRegisteredID.Length == 0));
        }

        /// <summary>
        /// Runs after an other name is loaded. When the OID matches the permanent-identifier OID,
        /// the value is parsed into FPermanentIdentifier and NameType becomes
        /// gnPermanentIdentifier. Any other OID leaves it as gnOtherName. A null value is parsed
        /// with Count 0.
        /// </summary>
        protected internal void TryKnownOtherNames()
        {
            if (SBUtils.__Global.CompareContent(FOtherName.FOID, SBUtils.__Global.SB_CERT_OID_PERMANENT_IDENTIFIER))
            {
                ParsePermanentIdentifier(FOtherName.FValue, 0, ((FOtherName.FValue) == null) ? 0 : ((System.Array) (FOtherName.FValue)).Length);
                FNameType = TSBGeneralName.gnPermanentIdentifier;
            }
        }

        /// <summary>
        /// Inverse of TryKnownOtherNames, run at the start of SaveToTag. A permanent identifier is
        /// encoded into OtherName's OID and Value, and NameType becomes gnOtherName so the
        /// other-name branch writes it. Other types are left untouched.
        /// </summary>
        protected internal void SaveKnownOtherNames()
        {
            byte[] OID = null;
            byte[] Content = null;
            if (NameType == TSBGeneralName.gnPermanentIdentifier)
            {
                SavePermanentIdentifier(ref OID, ref Content);
                FOtherName.OID = OID;
                FOtherName.Value = Content;
                NameType = TSBGeneralName.gnOtherName;
            }
        }

        /// <summary>
        /// Expects exactly one SEQUENCE holding an optional UTF8String identifier followed by an
        /// optional OID assigner. Any other shape returns without changes, and a field whose tag
        /// does not match keeps its previous value. For a sequence holding only an OID, the first
        /// check fails, i stays 0, and the OID is taken as the assigner.
        /// </summary>
        protected internal void ParsePermanentIdentifier(byte[] Buffer, int StartIndex, int Count)
        {
            int i = 0;
            SBASN1Tree.TElASN1ConstrainedTag Tag = new SBASN1Tree.TElASN1ConstrainedTag();
            try
            {
                if (Tag.LoadFromBuffer(Buffer, StartIndex, Count))
                {
                    if ((Tag.Count != 1) || !(Tag.GetField(0).CheckType(ASN1Sequence, true)))
                        return;
                    SBASN1Tree.TElASN1ConstrainedTag Items = (SBASN1Tree.TElASN1ConstrainedTag) Tag.GetField(0);
                    i = 0;
                    if (i >= Items.Count)
                        return;
                    if (Items.GetField(i).CheckType(ASN1UTF8String, false))
                    {
                        FPermanentIdentifier.FPermanentIdentifier = ((SBASN1Tree.TElASN1SimpleTag) Items.GetField(i)).Content;
                        i++;
                    }
                    if (i < Items.Count)
                    {
                        if (Items.GetField(i).CheckType(ASN1Object, false))
                            FPermanentIdentifier.FAssigner = ((SBASN1Tree.TElASN1SimpleTag) Items.GetField(i)).Content;
                    }
                }
            }
            finally
            {
                // The temporary tree is freed even when loading throws.
                object Obj = Tag;
                SBUtils.__Global.FreeAndNil(ref Obj);
                Tag = Obj as SBASN1Tree.TElASN1ConstrainedTag;
            }
        }

        /// <summary>
        /// Builds SEQUENCE { UTF8String identifier, OID assigner }, leaving out each part that is
        /// null or empty. It returns the encoding together with the permanent-identifier OID.
        /// </summary>
        protected internal void SavePermanentIdentifier(ref byte[] OID, ref byte[] Content)
        {
            SBASN1Tree.TElASN1SimpleTag Tag = null;
            SBASN1Tree.TElASN1ConstrainedTag Seq = new SBASN1Tree.TElASN1ConstrainedTag();
            try
            {
                Seq.TagId = ASN1Sequence;
                if (((FPermanentIdentifier.FPermanentIdentifier) != null) && (((System.Array) (FPermanentIdentifier.FPermanentIdentifier)).Length > 0))
                {
                    Tag = (SBASN1Tree.TElASN1SimpleTag) Seq.GetField(Seq.AddField(false));
                    Tag.TagId = ASN1UTF8String;
                    Tag.Content = FPermanentIdentifier.FPermanentIdentifier;
                }
                if (((FPermanentIdentifier.FAssigner) != null) && (((System.Array) (FPermanentIdentifier.FAssigner)).Length > 0))
                {
                    Tag = (SBASN1Tree.TElASN1SimpleTag) Seq.GetField(Seq.AddField(false));
                    Tag.TagId = ASN1Object;
                    Tag.Content = FPermanentIdentifier.FAssigner;
                }
                // The casts make no copy: OID refers to the same array as
                // SB_CERT_OID_PERMANENT_IDENTIFIER.
                OID = (byte[]) ((byte[]) SBUtils.__Global.SB_CERT_OID_PERMANENT_IDENTIFIER);
                int Idx = 0;
                // SaveToBuffer runs twice, each time followed by SetLength to Idx. Content is
                // therefore sized from what the first call leaves in Idx before the second call
                // fills it. The same two-pass pattern is used in LoadFromTag and SaveToTag.
                Seq.SaveToBuffer(ref Content, ref Idx);
                SBUtils.__Global.SetLength(ref Content, Idx);
                Seq.SaveToBuffer(ref Content,  ref Idx);
                SBUtils.__Global.SetLength(ref Content, Idx);
            }
            finally
            {
                object Obj = Seq;
                SBUtils.__Global.FreeAndNil(ref Obj);
                Seq = Obj as SBASN1Tree.TElASN1ConstrainedTag;
            }
        }

        /// <summary>
        /// Overloads rather than overrides object.Equals, so callers typed as object do not reach
        /// it. Two names are equal only if they agree on emptiness and NameType and the field for
        /// that type matches. Strings compare ordinally and case-sensitively, so "abc" and "ABC"
        /// differ. gnUnknown matches no case and yields false.
        /// </summary>
        protected internal bool Equals(SBX509Ext.TElGeneralName Other)
        {
            bool Result = false;
            if ((GetIsEmpty() == Other.GetIsEmpty()) && (NameType == Other.NameType))
            {
                switch (NameType)
                {
                    case TSBGeneralName.gnRFC822Name: 
                        Result = RFC822Name == Other.RFC822Name;
                        break;
                    case TSBGeneralName.gnDNSName: 
                        Result = DNSName == Other.DNSName;
                        break;
                    case TSBGeneralName.gnDirectoryName: 
                        Result = SBRDN.__Global.CompareRDN(DirectoryName, Other.DirectoryName);
                        break;
                    case TSBGeneralName.gnEdiPartyName: 
                        Result = (EdiPartyName.NameAssigner == Other.EdiPartyName.NameAssigner) && (EdiPartyName.PartyName == Other.EdiPartyName.PartyName);
                        break;
                    case TSBGeneralName.gnUniformResourceIdentifier: 
                        Result = UniformResourceIdentifier == Other.UniformResourceIdentifier;
                        break;
                    case TSBGeneralName.gnIPAddress: 
                        Result = IpAddress == Other.IpAddress;
                        break;
                    case TSBGeneralName.gnRegisteredID: 
                        Result = SBUtils.__Global.CompareBufferType(RegisteredID, Other.RegisteredID);
                        break;
                    case TSBGeneralName.gnOtherName: 
                        Result = SBUtils.__Global.CompareBufferType(OtherName.OID, Other.OtherName.OID) && SBUtils.__Global.CompareBufferType(OtherName.Value, Other.OtherName.Value);
                        break;
                    case TSBGeneralName.gnPermanentIdentifier: 
                        Result = SBUtils.__Global.CompareBufferType(PermanentIdentifier.Assigner, Other.PermanentIdentifier.Assigner) && SBUtils.__Global.CompareBufferType(PermanentIdentifier.PermanentIdentifier, Other.PermanentIdentifier.PermanentIdentifier);
                        break;
                }
            }
            return Result;
        }

        /// <summary>
        /// Frees the four owned sub-objects only on explicit disposal. base.Dispose runs even if
        /// freeing one of them throws.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            if (!FDisposed)
            {
                try
                {
                    if (Disposing)
                    {
                        object Obj = FDirectoryName;
                        SBUtils.__Global.FreeAndNil(ref Obj);
                        FDirectoryName = Obj as SBRDN.TElRelativeDistinguishedName;
                        Obj = FEdiPartyName;
                        SBUtils.__Global.FreeAndNil(ref Obj);
                        FEdiPartyName = Obj as TElEDIPartyName;
                        Obj = FOtherName;
                        SBUtils.__Global.FreeAndNil(ref Obj);
                        FOtherName = Obj as TElOtherName;
                        Obj = FPermanentIdentifier;
                        SBUtils.__Global.FreeAndNil(ref Obj);
                        FPermanentIdentifier = Obj as TElPermanentIdentifier;
                    }
                }
                finally
                {
                    base.Dispose(Disposing);
                }
            }
        }

        /// <summary>
        /// Sub-objects are created up front, so the properties, Assign and GetIsEmpty find them
        /// non-null until disposal.
        /// </summary>
        public TElGeneralName() : base()
        {
            FDirectoryName = new SBRDN.TElRelativeDistinguishedName();
            FEdiPartyName = new SBX509Ext.TElEDIPartyName();
            FOtherName = new SBX509Ext.TElOtherName();
            FPermanentIdentifier = new SBX509Ext.TElPermanentIdentifier();
        }

        /// <summary>
        /// Copies every field, not only the one NameType selects. Strings and byte arrays are
        /// shared by reference with Source, while the directory name goes through its own Assign. A
        /// null Source fails the is test and throws EElCertificateError.
        /// </summary>
        public void Assign(TElGeneralName Source)
        {
            if (!(Source is TElGeneralName))
                throw new EElCertificateError("Invalid type cast");
            FRFC822Name = Source.FRFC822Name;
            FDNSName = Source.FDNSName;
            FDirectoryName.Assign(Source.FDirectoryName);
            FEdiPartyName.FNameAssigner = Source.FEdiPartyName.FNameAssigner;
            FEdiPartyName.FPartyName = Source.FEdiPartyName.FPartyName;
            FUniformResourceIdentifier = Source.FUniformResourceIdentifier;
            FIpAddress = Source.FIpAddress;
            FRegisteredID = Source.FRegisteredID;
            FOtherName.FOID = Source.FOtherName.FOID;
            FOtherName.FValue = Source.FOtherName.FValue;
            FPermanentIdentifier.FPermanentIdentifier = Source.FPermanentIdentifier.FPermanentIdentifier;
            FPermanentIdentifier.FAssigner = Source.FPermanentIdentifier.FAssigner;
            FNameType = Source.FNameType;
        }

        /// <summary>
        /// Same as Dest.Assign(this). A null Dest fails the is test and throws EElCertificateError.
        /// </summary>
        public void AssignTo(TElGeneralName Dest)
        {
            if (!(Dest is TElGeneralName))
                throw new EElCertificateError("Invalid type cast");
            Dest.Assign(this);
        }

        /// <summary>
        /// Decodes one GeneralName tag and returns false for an unrecognised tag or a malformed
        /// other name. NameType is reset to gnUnknown first. Fields of other choices are not
        /// cleared, so a reused instance keeps their old values.
        /// </summary>
        public bool LoadFromTag(SBASN1Tree.TElASN1CustomTag Tag)
        {
            byte[] Tmp = default(byte[]);
            int Idx;
            bool OldFlag;
            bool Result = true;
            FNameType = TSBGeneralName.gnUnknown;
            if (Tag.CheckType(GeneralNameOtherName, true))
            {
                // An other name must be a constructed [0] with exactly two fields: an OID, then an
                // explicit [0] wrapping the value.
                if ((((SBASN1Tree.TElASN1ConstrainedTag) Tag).Count == 2) && (((SBASN1Tree.TElASN1ConstrainedTag) Tag).GetField(0).CheckType(ASN1Object, false)) && (((SBASN1Tree.TElASN1ConstrainedTag) Tag).GetField(1).CheckType(GeneralNameOtherName, true)))
                {
                    FOtherName.OID = ((SBASN1Tree.TElASN1SimpleTag) ((SBASN1Tree.TElASN1ConstrainedTag) Tag).GetField(0)).Content;
                    // The inner [0] header is switched off so Value holds only the wrapped
                    // encoding. The old flag is restored afterwards so the caller's tree is left
                    // as it was.
                    OldFlag = ((SBASN1Tree.TElASN1ConstrainedTag) Tag).GetField(1).WriteHeader;
                    ((SBASN1Tree.TElASN1ConstrainedTag) Tag).GetField(1).WriteHeader = false;
                    Idx = 0;
                    ((SBASN1Tree.TElASN1ConstrainedTag) Tag).GetField(1).SaveToBuffer(ref Tmp, ref Idx);
                    SBUtils.__Global.SetLength(ref Tmp, Idx);
                    ((SBASN1Tree.TElASN1ConstrainedTag) Tag).GetField(1).SaveToBuffer(ref Tmp, ref Idx);
                    SBUtils.__Global.SetLength(ref Tmp, Idx);
                    ((SBASN1Tree.TElASN1ConstrainedTag) Tag).GetField(1).WriteHeader = OldFlag;
                    FOtherName.Value = Tmp;
                    FNameType = TSBGeneralName.gnOtherName;
                    TryKnownOtherNames();
                }
                else
                    Result = false;
            }
            else
            {
                if (Tag.CheckType(GeneralNameRFC822Name, false))
                {
                    FRFC822Name = SBUtils.__Global.StringOfBytes(((SBASN1Tree.TElASN1SimpleTag) Tag).Content);
                    FNameType = TSBGeneralName.gnRFC822Name;
                }
                else if (Tag.CheckType(GeneralNameDNSName, false))
                {
                    FDNSName = SBUtils.__Global.StringOfBytes(((SBASN1Tree.TElASN1SimpleTag) Tag).Content);
                    FNameType = TSBGeneralName.gnDNSName;
                }
                else
                {
                    // Result stays true but NameType remains gnUnknown, so SaveToTag later returns
                    // false for this name.
                    if (Tag.CheckType(GeneralNameX400Address, true))
                    {
                        // x400Address is accepted but not loaded
                    }
                    else if (Tag.CheckType(GeneralNameDirectoryName, true))
                    {
                        // The Name inside [4] is loaded with its own SEQUENCE header. Any other
                        // shape leaves FDirectoryName as it was but still sets the type.
                        if ((((SBASN1Tree.TElASN1ConstrainedTag) Tag).Count == 1) && (((SBASN1Tree.TElASN1ConstrainedTag) Tag).GetField(0).CheckType(ASN1Sequence, true)))
                        {
                            FDirectoryName.LoadFromTag(((SBASN1Tree.TElASN1ConstrainedTag) ((SBASN1Tree.TElASN1ConstrainedTag) Tag).GetField(0)), true);
                        }
                        FNameType = TSBGeneralName.gnDirectoryName;
                    }
                    else if (Tag.CheckType(GeneralNameEdiParty, true))
                    {
                        // Both parts are optional. A missing assigner becomes an empty string, and
                        // a second field without tag [1] leaves PartyName unchanged.
                        Idx = 0;
                        if ((Idx < ((SBASN1Tree.TElASN1ConstrainedTag) Tag).Count) && ((SBASN1Tree.TElASN1ConstrainedTag) Tag).GetField(Idx).CheckType(EdiPartyNameAssigner, false))
                        {
                            FEdiPartyName.NameAssigner = SBUtils.__Global.StringOfBytes((((SBASN1Tree.TElASN1SimpleTag) ((SBASN1Tree.TElASN1ConstrainedTag) Tag).GetField(Idx)).Content));
                            Idx++;
                        }
                        else
                            FEdiPartyName.NameAssigner = "";
                        if (Idx < ((SBASN1Tree.TElASN1ConstrainedTag) Tag).Count)
                        {
                            if (((SBASN1Tree.TElASN1ConstrainedTag) Tag).GetField(Idx).CheckType(EdiPartyPartyName, false))
                            {
                                FEdiPartyName.PartyName = SBUtils.__Global.StringOfBytes((((SBASN1Tree.TElASN1SimpleTag) ((SBASN1Tree.TElASN1ConstrainedTag) Tag).GetField(Idx)).Content));
                            }
                        }
                        FNameType = TSBGeneralName.gnEdiPartyName;
                    }
                    else if (Tag.CheckType(GeneralNameURI, false))
                    {
                        FUniformResourceIdentifier = SBUtils.__Global.StringOfBytes(((SBASN1Tree.TElASN1SimpleTag) Tag).Content);
                        FNameType = TSBGeneralName.gnUniformResourceIdentifier;
                    }
                    else if (Tag.CheckType(GeneralNameIPAddress, false))
                    {
                        FIpAddress = __Global.OctetsToIPAddress(((SBASN1Tree.TElASN1SimpleTag) Tag).Content);
                        FNameType = TSBGeneralName.gnIPAddress;
                    }
                    else if (Tag.CheckType(GeneralNameRegisteredID, false))
                    {
                        FRegisteredID = ((SBASN1Tree.TElASN1SimpleTag) Tag).Content;
                        FNameType = TSBGeneralName.gnRegisteredID;
                    }
                    else
                        Result = false;
                }
            }

            return Result;
        }

        /// <summary>
        /// Writes this name into Tag by setting TagId and Content, with constructed choices
        /// pre-encoded into Content. Returns false for gnUnknown, including names loaded from an
        /// x400Address. Because SaveKnownOtherNames runs first, saving a permanent identifier
        /// changes NameType to gnOtherName.
        /// </summary>
        public bool SaveToTag(SBASN1Tree.TElASN1SimpleTag Tag)
        {
            SBASN1Tree.TElASN1SimpleTag Field = null;
            SBASN1Tree.TElASN1ConstrainedTag Seq = null;
            int Idx;
            byte[] Buf = default(byte[]);
            bool Result = true;
            SaveKnownOtherNames();
            if (FNameType == TSBGeneralName.gnRFC822Name)
            {
                Tag.Content = SBUtils.__Global.StrToUTF8(FRFC822Name);
                Tag.TagId = GeneralNameRFC822Name;
            }
            else if (FNameType == TSBGeneralName.gnDNSName)
            {
                Tag.Content = SBUtils.__Global.StrToUTF8(FDNSName);
                Tag.TagId = GeneralNameDNSName;
            }
            else
            {
                if (FNameType == TSBGeneralName.gnDirectoryName)
                {
                    Seq = new SBASN1Tree.TElASN1ConstrainedTag();
                    try
                    {
                        FDirectoryName.SaveToTag(Seq);
                        Idx = 0;
                        // The header is kept, so Content holds the Name's SEQUENCE inside [4], the
                        // single SEQUENCE child that LoadFromTag checks for.
                        Seq.WriteHeader = true;
                        Seq.SaveToBuffer(ref Buf, ref Idx);
                        SBUtils.__Global.SetLength(ref Buf, Idx);
                        Seq.SaveToBuffer(ref Buf, ref Idx);
                        SBUtils.__Global.SetLength(ref Buf,  Idx);
                        Tag.TagId = GeneralNameDirectoryName;
                        Tag.Content = Buf;
                    }
                    finally
                    {
                        object Obj = Seq;
                        SBUtils.__Global.FreeAndNil(ref Obj);
                        Seq = Obj as SBASN1Tree.TElASN1ConstrainedTag;
                    }
                }
                else if (FNameType == TSBGeneralName.gnEdiPartyName)
                {
                    Seq = new SBASN1Tree.TElASN1ConstrainedTag();
                    try
                    {
                        // The assigner is written only when it is non-empty, while the party-name
                        // field is always written.
                        if (((FEdiPartyName.NameAssigner) != null) && (FEdiPartyName.NameAssigner.Length > 0))
                        {
                            Field = (SBASN1Tree.TElASN1SimpleTag) Seq.GetField(Seq.AddField(false));
                            Field.TagId = EdiPartyNameAssigner;
                            Field.Content = SBUtils.__Global.StrToUTF8(FEdiPartyName.NameAssigner);
                        }
                        Field = (SBASN1Tree.TElASN1SimpleTag) Seq.GetField(Seq.AddField(false));
                        Field.TagId = EdiPartyPartyName;
                        Field.Content = SBUtils.__Global.StrToUTF8(FEdiPartyName.PartyName);
                        // No SEQUENCE header is written, so the fields sit directly inside [5],
                        // the layout LoadFromTag reads.
                        Seq.WriteHeader = false;
                        Idx = 0;
                        Seq.SaveToBuffer(ref Buf, ref Idx);
                        SBUtils.__Global.SetLength(ref Buf, Idx);
                        Seq.SaveToBuffer(ref Buf, ref Idx);
                        SBUtils.__Global.SetLength(ref Buf, Idx);
                        Tag.TagId = GeneralNameEdiParty;
                        Tag.Content = Buf;
                    }
                    finally
                    {
                        object Obj = Seq;
                        SBUtils.__Global.FreeAndNil(ref Obj);
                        Seq = Obj as SBASN1Tree.TElASN1ConstrainedTag;
                    }
                }
                else if (FNameType == TSBGeneralName.gnUniformResourceIdentifier)
                {
                    Tag.Content = SBUtils.__Global.StrToUTF8(FUniformResourceIdentifier);
                    Tag.TagId = GeneralNameURI;
                }
                else if (FNameType == TSBGeneralName.gnIPAddress)
                {
                    Tag.Content = __Global.IPAddressToOctets(FIpAddress);
                    Tag.TagId = GeneralNameIPAddress;
                }
                else if (FNameType == TSBGeneralName.gnRegisteredID)
                {
                    Tag.Content = FRegisteredID;
                    Tag.TagId = GeneralNameRegisteredID;
                }
                else if (FNameType == TSBGeneralName.gnOtherName)
                {
                    Seq = new SBASN1Tree.TElASN1ConstrainedTag();
                    try
                    {
                        Field = (SBASN1Tree.TElASN1SimpleTag) Seq.GetField(Seq.AddField(false));
                        Field.TagId = ASN1Object;
                        Field.Content = FOtherName.FOID;
                        // FValue is wrapped back in an explicit [0], undoing the header stripping
                        // in LoadFromTag.
                        Field = (SBASN1Tree.TElASN1SimpleTag) Seq.GetField(Seq.AddField(false));
                        Field.TagId = GeneralNameOtherName;
                        Field.Content = FOtherName.FValue;
                        // Only the OID and wrapped value go inside the outer [0], the two-field
                        // layout LoadFromTag requires.
                        Seq.WriteHeader = false;
                        Idx = 0;
                        Seq.SaveToBuffer(ref Buf, ref Idx);
                        SBUtils.__Global.SetLength(ref Buf, Idx);
                        Seq.SaveToBuffer(ref Buf, ref Idx);
                        SBUtils.__Global.SetLength(ref Buf, Idx);
                        Tag.TagId = GeneralNameOtherName;
                        Tag.Content = Buf;
                    }
                    finally
                    {
                        object Obj = Seq;
                        SBUtils.__Global.FreeAndNil(ref Obj);
                        Seq = Obj as SBASN1Tree.TElASN1ConstrainedTag;
                    }
                }
                else
                    Result = false;
            }

            return Result;
        }

        public string RFC822Name
        {
            get
            {
                return FRFC822Name;
            }
            set
            {
                FRFC822Name = value;
            }
        }


        public string DNSName
        {
            get
            {
                return FDNSName;
            }
            set
            {
                FDNSName = value;
            }
        }


        /// <summary>
        /// Owned instance edited in place. Dispose frees it, so it is not usable after the name is
        /// disposed.
        /// </summary>
        public SBRDN.TElRelativeDistinguishedName DirectoryName
        {
            get
            {
                return FDirectoryName;
            }
        }


        /// <summary>
        /// Owned instance. LoadFromTag and SaveToTag use its NameAssigner and PartyName properties,
        /// while Assign and GetIsEmpty use its fields directly.
        /// </summary>
        public TElEDIPartyName EdiPartyName
        {
            get
            {
                return FEdiPartyName;
            }
        }

        public string UniformResourceIdentifier
        {
            get
            {
                return FUniformResourceIdentifier;
            }
            set
            {
                FUniformResourceIdentifier = value;
            }
        }


        public string IpAddress
        {
            get
            {
                return FIpAddress;
            }
            set
            {
                FIpAddress = value;
            }
        }


        public byte[] RegisteredID
        {
            get
            {
                return FRegisteredID;
            }
            set
            {
                FRegisteredID = value;
            }
        }


        /// <summary>
        /// Owned instance. Changing its OID or Value does not change NameType, which must be
        /// gnOtherName for SaveToTag to write it.
        /// </summary>
        public TElOtherName OtherName
        {
            get
            {
                return FOtherName;
            }
        }

        /// <summary>
        /// Filled on load only when an other name carries the permanent-identifier OID. To save it,
        /// NameType must be gnPermanentIdentifier.
        /// </summary>
        public TElPermanentIdentifier PermanentIdentifier
        {
            get
            {
                return FPermanentIdentifier;
            }
        }

        /// <summary>
        /// The setter neither validates nor clears fields. SaveToTag encodes only the field
        /// matching this value.
        /// </summary>
        public SBX509Ext.TSBGeneralName NameType
        {
            get
            {
                return FNameType;
            }
            set
            {
                FNameType = value;
            }
        }


        public bool IsEmpty
        {
            get
            {
                return GetIsEmpty();
            }
        }

    }
}
