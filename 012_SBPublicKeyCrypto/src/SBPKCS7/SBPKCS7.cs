/*
 * Models three PKCS#7/CMS structures in memory: enveloped data with its recipients, originator
 * certificates, CRLs and unprotected attributes; the encrypted content it carries; and
 * authenticated data with its MAC, digest, attributes and recipients. Content is stored as an
 * ordered list of TElASN1DataSource parts. Reading it as one buffer joins the parts, and setting
 * it replaces them with a single part. Enveloped data serializes itself through its owning
 * TElPKCS7Message, so that owner must be set before saving. Authenticated data caches the encoded
 * form of its authenticated attributes and rebuilds it only when the cache is empty.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using SBUtils;
using SBASN1Tree;
using SBCustomCertStorage;
using SBCRLStorage;
using SBPKCS7Utils;

namespace SBPKCS7
{
    /// <summary>The component is used to read or write PKCS#7 envelopes.</summary>
    [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
    public class TElPKCS7EnvelopedData : System.IDisposable
    {
        internal int FVersion;
        /// <summary>
        /// Holds TElPKCS7Recipient objects created by AddRecipient; GetRecipient reads entries with
        /// an "as" cast, so an entry of another type would come back as null.
        /// </summary>
        internal System.Collections.ArrayList FRecipientList;
        internal TElPKCS7EncryptedContent FEncryptedContent;
        /// <summary>
        /// An integer algorithm code, kept apart from the byte-array identifier stored in
        /// FEncryptedContent; nothing in this class keeps the two in step.
        /// </summary>
        internal int FContentEncryptionAlgorithm;
        internal bool FCMSFormat;
        internal TElMemoryCertStorage FOriginatorCertificates;
        internal TElMemoryCRLStorage FOriginatorCRLs;
        internal TElPKCS7Attributes FUnprotectedAttributes;

        internal bool FDisposed;
        /// <summary>
        /// Not assigned by this class, yet SaveToBuffer calls through it, so it must be set before
        /// saving or that call fails on a null reference.
        /// </summary>
        internal TElPKCS7Message FOwner;
        internal int GetRecipientCount()
        {
            return FRecipientList.Count;
        }

        /// <summary>
        /// Empties the recipients, originator certificates, originator CRLs and unprotected
        /// attributes, but leaves the version, algorithm, CMS flag and encrypted content as they
        /// are.
        /// </summary>
        internal void Clear()
        {
            FRecipientList.Clear();
            FOriginatorCertificates.Clear();
            FOriginatorCRLs.Clear();
            // The attribute collection is emptied by setting its Count to zero.
            FUnprotectedAttributes.Count = 0;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public TElPKCS7Recipient GetRecipient(int Index)
        {
            // An out-of-range index yields null rather than an exception; with two recipients,
            // indexes -1 and 2 both return null.
            TElPKCS7Recipient Result;
            if ((Index >= 0) && (Index < FRecipientList.Count))
            {
                Result = FRecipientList[Index] as TElPKCS7Recipient;
            }
            else
            {
                Result = null;
            }

            return Result;
        }

        /// <summary>
        /// Version and ContentEncryptionAlgorithm stay at their default of zero until they are set.
        /// </summary>
        public TElPKCS7EnvelopedData()
        {
            FEncryptedContent = new TElPKCS7EncryptedContent();
            FRecipientList = new System.Collections.ArrayList();
            FCMSFormat = false;
            // The certificate storage is created with a null component owner, so this object is
            // responsible for freeing it.
            FOriginatorCertificates = new TElMemoryCertStorage((Component)null);
            FOriginatorCRLs = new TElMemoryCRLStorage();
            FUnprotectedAttributes = new TElPKCS7Attributes();
            
            FDisposed = false;
        }
        
        public virtual void Dispose()
        {
            // The flag makes a second Dispose call do nothing, which keeps already released
            // members from being freed again.
            if (!FDisposed)
            {
                // The lists and storages are emptied before they are released.
                Clear();
                // FreeAndNil takes an object by reference, so each field is passed through an
                // object local and then cast back, leaving the field null afterwards.
                object o1 = FRecipientList;
				SBUtils.__Global.FreeAndNil(ref o1);
				FRecipientList = o1 as System.Collections.ArrayList;
                object o2 = FEncryptedContent;
				SBUtils.__Global.FreeAndNil(ref o2);
				FEncryptedContent = o2 as TElPKCS7EncryptedContent;
                object o3 = FOriginatorCertificates;
                SBUtils.__Global.FreeAndNil(ref o3);
                FOriginatorCertificates = o3 as TElMemoryCertStorage;
                object o4 = FOriginatorCRLs;
                SBUtils.__Global.FreeAndNil(ref o4);
                FOriginatorCRLs = o4 as TElMemoryCRLStorage;
                object o5 = FUnprotectedAttributes;
				SBUtils.__Global.FreeAndNil(ref o5);
				FUnprotectedAttributes = o5 as TElPKCS7Attributes;
                FDisposed = true;
            }
        }

        /// <summary>This method adds a new recipient to the RecipientInfos list.</summary>
        /// <returns>The index of the recipient added.</returns>
        public int AddRecipient()
        {
            // ArrayList.Add returns the new element's position, which is the count before the add;
            // with three recipients this returns 3. The new recipient is empty and is filled in
            // through the indexer.
            return FRecipientList.Add(new TElPKCS7Recipient());
        }

        /// <summary>This method removes the specified recipient.</summary>
        /// <param name="Index">Specifies recipient's index in the RecipientInfos list.</param>
        public bool RemoveRecipient(int Index)
        {
            bool Result;
            // For an invalid index the list is left unchanged and false is returned. A successful
            // removal moves every later recipient down one index.
            if ((Index >= 0) && (Index < FRecipientList.Count))
            {
                FRecipientList.RemoveAt(Index);
                Result = true;
            }
            else
            {
                Result = false;
            }

            return Result;
        }

        /// <summary>This method saves the enveloped data to the buffer.</summary>
        /// <param name="Buffer">The buffer where the result will be stored.</param>
        /// <param name="StartIndex">The position in the buffer at which the data is put.</param>
        /// <param name="Size">The size of the data. It will contain the actual size saved after return from this call.</param>
        public bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
        {
            // Has the owner build the enveloped-data ASN.1 tree into Tag, then encodes the tree's
            // first field. Size is in/out: on entry it is the capacity offered to the encoder, and
            // after a successful save it is the number of bytes written. Buffer is not resized
            // here, so it must already hold StartIndex plus that many bytes.
            bool Result = false;
            TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
            try
            {
                FOwner.SaveEnvelopedData(Tag);
                // If the owner added no fields, nothing is encoded and the result stays false.
                if (Tag.Count > 0)
                {
                	byte[] TempBuffer = null;
                    // The temporary buffer is sized to the caller's Size, so that value is the
                    // room the encoder gets.
                    SBUtils.__Global.SetLength(ref TempBuffer, Size);
                    Result = Tag.GetField(0).SaveToBuffer(ref TempBuffer, ref Size);
                    if (Result)
                    {
                        // Runs only on success and uses the updated Size; for example, a 300-byte
                        // encoding with StartIndex 10 fills Buffer[10] through Buffer[309].
                        SBUtils.__Global.Move(TempBuffer, 0, Buffer, StartIndex, Size);
                    }
                }
            }
            finally
            {
                // Because this runs in finally, the tag tree is released even when the owner's
                // save or the encode throws.
                object o1 = Tag;
                SBUtils.__Global.FreeAndNil(ref o1);
                Tag = o1 as TElASN1ConstrainedTag;
            }
            
            return Result;
        }

        /// <summary>Specifies the version of the message.
        /// </summary>
        public int Version
        {
            get
            {
                return FVersion;
            }
            set
            {
                FVersion = value;
            }
        }
        /// <summary>Provides indexed access to recipients of the message.</summary>
        /// <param name="Index">The index of recipient.</param>
        [IndexerName("Recipients")]
        public TElPKCS7Recipient this[int Index]
        {
            get
            {
                return GetRecipient(Index);
            }
        }
        /// <summary>
        /// Represents a number of recipients of the message.
        /// </summary>
        public int RecipientCount
        {
            get
            {
                return GetRecipientCount();
            }
        }
        /// <summary>This value contains encrypted content.</summary>
        public TElPKCS7EncryptedContent EncryptedContent
        {
            get
            {
                return FEncryptedContent;
            }
            set
            {
                FEncryptedContent = value;
            }
        }
        /// <summary>Contains the encryption algorithm for the message.</summary>
        public int ContentEncryptionAlgorithm
        {
            get
            {
                return FContentEncryptionAlgorithm;
            }
            set
            {
                FContentEncryptionAlgorithm = value;
            }
        }
        /// <summary>Specifies whether the message uses the CMS format.
        /// </summary>
        public bool CMSFormat
        {
            get
            {
                return FCMSFormat;
            }
            set
            {
                FCMSFormat = value;
            }
        }
        /// <summary>A collection of originator certificates.</summary>
        public TElMemoryCertStorage OriginatorCertificates
        {
            get
            {
                return FOriginatorCertificates;
            }
        }
        /// <summary>A collection of originator CRLs.</summary>
        public TElMemoryCRLStorage OriginatorCRLs
        {
            get
            {
                return FOriginatorCRLs;
            }
        }
        /// <summary>Contains unprotected attributes found in a message.</summary>
        public TElPKCS7Attributes UnprotectedAttributes
        {
            get
            {
                return FUnprotectedAttributes;
            }
        }
    }

    /// <summary>The component represents encrypted message contents.</summary>
    [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
    public class TElPKCS7EncryptedContent : System.IDisposable
    {
        internal byte[] FContentType;
        internal byte[] FContentEncryptionAlgorithm;
        internal byte[] FContentEncryptionAlgorithmParams;
        /// <summary>
        /// False until set; it records a choice about how the content parts are encoded.
        /// </summary>
        internal bool FUseImplicitContentEncoding;
        /// <summary>
        /// The order of the parts matters, because GetEncryptedContent joins them in list order.
        /// </summary>
        internal System.Collections.ArrayList FEncryptedContentParts;
        
        internal bool FDisposed;
        internal int AddContentPart(TElASN1DataSource DataSource)
        {
            // The source is cloned into a new object, so the list never holds the caller's
            // instance and later changes to it do not reach this content.
            TElASN1DataSource ds = new TElASN1DataSource();
            DataSource.Clone(ds);
            return FEncryptedContentParts.Add(ds);
        }

        internal int AddContentPart(byte[] Value)
        {
            TElASN1DataSource ds = new TElASN1DataSource();
            ds.Init(Value);
            return FEncryptedContentParts.Add(ds);
        }

        internal void ClearContentParts()
        {
            FEncryptedContentParts.Clear();
        }

        internal int GetEncryptedContentPartCount()
        {
            return FEncryptedContentParts.Count;
        }

        /// <summary>
        /// Joins the bytes of every part in list order. With no parts the result is EmptyBuffer;
        /// parts of 3 and 5 bytes give an 8-byte array. A new array is built on every call.
        /// </summary>
        internal byte[] GetEncryptedContent()
        {
            int i;
        	
            byte[] Result = SBUtils.__Global.EmptyBuffer;
            for (i = 0; i <= (FEncryptedContentParts.Count - 1); i++)
            {
                // The TBufferTypeConst "+" operator concatenates two buffers.
                Result = (byte[])((TBufferTypeConst)Result + (FEncryptedContentParts[i] as TElASN1DataSource).ToBuffer());
            }
        	
            return Result;
        }

        internal void SetEncryptedContent(byte[] Value)
        {
            // Any existing parts are dropped first, so after the set exactly one part holds Value.
            ClearContentParts();
            AddContentPart(Value);
        }

        internal TElASN1DataSource GetDataSource()
        {
            // Creates an empty first part when there are none, so callers always receive a part to
            // fill. If parts already exist, the first one is returned and the rest are left in
            // place.
            if (GetEncryptedContentPartCount() == 0)
            {
                FEncryptedContentParts.Add(new TElASN1DataSource());
            }

            return GetEncryptedContentPart(0);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public TElASN1DataSource GetEncryptedContentPart(int Index)
        {
            // Unlike GetRecipient, this has no range check; an index outside the list makes
            // ArrayList throw ArgumentOutOfRangeException.
            return FEncryptedContentParts[Index] as TElASN1DataSource;
        }

        public TElPKCS7EncryptedContent()
        {
            FEncryptedContentParts = new System.Collections.ArrayList();
            FUseImplicitContentEncoding = false;

            FDisposed = false;
        }

        public virtual void Dispose()
        {
            if (!FDisposed)
            {
                // The parts are cleared before the list itself is released; the flag makes
                // repeated calls harmless.
                ClearContentParts();
                object o1 = FEncryptedContentParts;
				SBUtils.__Global.FreeAndNil(ref o1);
				FEncryptedContentParts = o1 as System.Collections.ArrayList;
                FDisposed = true;
            }
        }

        /// <summary>Specifies the type of the content.</summary>
        public byte[] ContentType
        {
            get
            {
                return FContentType;
            }
            set
            {
                FContentType = value;
            }
        }

        /// <summary>Specifies the encryption algorithm identifier.</summary>
        public byte[] ContentEncryptionAlgorithm
        {
            get
            {
                return FContentEncryptionAlgorithm;
            }
            set
            {
                FContentEncryptionAlgorithm = value;
            }
        }

        /// <summary>Specifies the encryption algorithm parameters.</summary>
        public byte[] ContentEncryptionAlgorithmParams
        {
            get
            {
                return FContentEncryptionAlgorithmParams;
            }
            set
            {
                FContentEncryptionAlgorithmParams = value;
            }
        }

        /// <summary>Specifies the encrypted content.</summary>
        public byte[] EncryptedContent
        {
            get
            {
                // Each read rebuilds the joined buffer from every part, so for large content it is
                // cheaper to keep the result than to read it again.
                return GetEncryptedContent();
            }
            set
            {
                SetEncryptedContent(value);
            }
        }

        [IndexerName("EncryptedContentParts")]
        public TElASN1DataSource this[int Index]
        {
            get
            {
                return GetEncryptedContentPart(Index);
            }
        }
        public int EncryptedContentPartCount
        {
            get
            {
                return GetEncryptedContentPartCount();
            }
        }
        /// <summary>Used internally.</summary>
        public TElASN1DataSource DataSource
        {
            get
            {
                // Reading this property can add an empty part when the list is empty, so it is not
                // a pure read.
                return GetDataSource();
            }
        }

        /// <summary>Specifies whether the EncryptedContentPart should be encoded implicitly.</summary>
        public bool UseImplicitContentEncoding
        {
            get
            {
                return FUseImplicitContentEncoding;
            }
            set
            {
                FUseImplicitContentEncoding = value;
            }
        }
    }

	/// <summary>The component represents an authenticated message.</summary>
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
    public class TElPKCS7AuthenticatedData : System.IDisposable
    {
        internal int FVersion;
        /// <summary>
        /// Declared with the base storage type, but the constructor stores a memory storage in it.
        /// </summary>
        internal TElCustomCertStorage FOriginatorCerts;
        internal byte[] FMacAlgorithm;
        internal byte[] FMacAlgorithmParams;
        internal byte[] FDigestAlgorithm;
        internal byte[] FDigestAlgorithmParams;
        internal byte[] FContentType;
        internal System.Collections.ArrayList FContentParts;
        internal TElPKCS7Attributes FAuthenticatedAttributes;
        internal TElPKCS7Attributes FUnauthenticatedAttributes;
        /// <summary>
        /// Only stored here; this class neither computes nor checks the MAC.
        /// </summary>
        internal byte[] FMac;
        internal System.Collections.ArrayList FRecipientList;
        /// <summary>
        /// Cached encoding of FAuthenticatedAttributes. A null or empty value means it must be
        /// rebuilt; any other value is returned as is, even after the attributes change.
        /// </summary>
        internal byte[] FAuthenticatedAttributesPlain;
        
        internal bool FDisposed;
        internal int GetRecipientCount()
        {
            return FRecipientList.Count;
        }

        internal byte[] GetAuthenticatedAttributesPlain()
        {
            int Size;
            TElASN1ConstrainedTag authTag;
            byte[] local;
            // A non-empty cache is returned without re-encoding, so changes to
            // AuthenticatedAttributes stay invisible until RecalculateAuthenticatedAttributes
            // empties the cache.
            if ((FAuthenticatedAttributesPlain != null) && (FAuthenticatedAttributesPlain.Length > 0))
            {
                local = FAuthenticatedAttributesPlain;
            }
            else
            {
                authTag = new TElASN1ConstrainedTag();
                // Writes the attributes into authTag, passing 0x31 as the tag value.
                SBPKCS7Utils.__Global.SaveAttributes(authTag, FAuthenticatedAttributes, 0x31);
                // Two-pass encoding: the first save, given an empty buffer and Size 0, is used to
                // learn the needed length in Size. The buffer is then sized to that length and the
                // save is repeated to write the bytes.
                Size = 0;
                SBUtils.__Global.SetLength(ref FAuthenticatedAttributesPlain, Size);
                authTag.SaveToBuffer(ref FAuthenticatedAttributesPlain, ref Size);
                // The cache field itself receives the encoding, so the next call takes the fast
                // path, unless the attributes encode to nothing.
                SBUtils.__Global.SetLength(ref FAuthenticatedAttributesPlain, Size);
                authTag.SaveToBuffer(ref FAuthenticatedAttributesPlain, ref Size);
                local = FAuthenticatedAttributesPlain;
            }

            return local;
        }

        internal int AddContentPart(TElASN1DataSource DataSource)
        {
            TElASN1DataSource ds;
            ds = new TElASN1DataSource();
            DataSource.Clone(ds);
            // Cloning keeps the caller's data source out of the list, the same as in the
            // encrypted-content class.
            return FContentParts.Add(ds);
        }

        internal int AddContentPart(byte[] Value)
        {
            TElASN1DataSource ds;
            ds = new TElASN1DataSource();
            ds.Init(Value);
            return FContentParts.Add(ds);
        }

        internal int AddContentPart(byte[] Buffer, int StartIndex, int Size)
        {
            TElASN1DataSource ds;
            ds = new TElASN1DataSource();
            // The new part covers only Size bytes of Buffer starting at StartIndex; for example,
            // StartIndex 4 and Size 10 cover Buffer[4] through Buffer[13].
            ds.Init(Buffer, StartIndex, Size);
            return FContentParts.Add(ds);
        }

        internal void ClearContentParts()
        {
            FContentParts.Clear();
        }

        internal int GetContentPartCount()
        {
            return FContentParts.Count;
        }

        /// <summary>
        /// Joins all content parts in order through the public count and accessor; no parts give
        /// EmptyBuffer.
        /// </summary>
        internal byte[] GetContent()
        {
            int i;
            byte[] Result;
            Result = SBUtils.__Global.EmptyBuffer;
            for (i = 0; i <= (ContentPartCount - 1); i++)
            {
                Result = (byte[])((TBufferTypeConst)Result + get_ContentParts(i).ToBuffer());
            }

            return Result;
        }

        internal void SetContent(byte[] Value)
        {
            // Replaces every existing part with a single part holding Value.
            ClearContentParts();
            AddContentPart(Value);
        }

        internal TElASN1DataSource GetDataSource()
        {
            // Adds an empty first part when none exists, so part 0 can always be returned and
            // filled by the caller.
            if (GetContentPartCount() == 0)
            {
                FContentParts.Add(new TElASN1DataSource());
            }

            return GetContentPart(0);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public TElPKCS7Recipient GetRecipient(int Index)
        {
            TElPKCS7Recipient Result;
            // Out-of-range indexes return null, matching the enveloped-data recipient lookup.
            if ((Index >= 0) && (Index < FRecipientList.Count))
            {
                Result = FRecipientList[Index] as TElPKCS7Recipient;
            }
            else
            {
                Result = null;
            }

            return Result;
        }

        /// <summary>This method returns the content part specified by the Index value.
        /// </summary>
        /// <param name="Index">Specifies the index of the data to return.</param>
        /// <returns>A TElASN1DataSource object specified by the Index.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public TElASN1DataSource GetContentPart(int Index)
        {
            // No range check here; an invalid index throws from ArrayList.
            return FContentParts[Index] as TElASN1DataSource;
        }

        public TElPKCS7AuthenticatedData()
        {
            // ContentType, the algorithm identifiers and Mac start as null, and the attribute
            // cache starts empty, so the first read of AuthenticatedAttributesPlain encodes the
            // attributes.
            FRecipientList = new System.Collections.ArrayList();
            FAuthenticatedAttributes = new TElPKCS7Attributes();
            FUnauthenticatedAttributes = new TElPKCS7Attributes();
            
            FOriginatorCerts = new TElMemoryCertStorage((Component)null);
            FContentParts = new System.Collections.ArrayList();
            
            FVersion = 0;

            FDisposed = false;
        }

        public virtual void Dispose()
        {
            if (!FDisposed)
            {
                // The recipient list is emptied before release. The cached attribute bytes and the
                // MAC are not touched, since they are plain arrays.
                FRecipientList.Clear();
                ClearContentParts();
                object o1 = FContentParts;
				SBUtils.__Global.FreeAndNil(ref o1);
				FContentParts = o1 as System.Collections.ArrayList;
                object o2 = FRecipientList;
				SBUtils.__Global.FreeAndNil(ref o2);
				FRecipientList = o2 as System.Collections.ArrayList;
                object o3 = FAuthenticatedAttributes;
				SBUtils.__Global.FreeAndNil(ref o3);
				FAuthenticatedAttributes = o3 as TElPKCS7Attributes;
                object o4 = FUnauthenticatedAttributes;
				SBUtils.__Global.FreeAndNil(ref o4);
				FUnauthenticatedAttributes = o4 as TElPKCS7Attributes;
                object o5 = FOriginatorCerts;
				SBUtils.__Global.FreeAndNil(ref o5);
				FOriginatorCerts = o5 as TElCustomCertStorage;
                FDisposed = true;
			}
		}

        /// <summary>This method adds a new recipient to the recipient list.</summary>
        /// <returns>This  method returns the index of the recipient added.</returns>
        public int AddRecipient()
        {
            // Returns the index of the new, empty recipient, which equals the recipient count
            // before the call.
            return FRecipientList.Add(new TElPKCS7Recipient());
        }

        /// <summary>This method removes the specified recipient.</summary>
        /// <param name="Index">Index of the recipient to remove.</param>
        public bool RemoveRecipient(int Index)
        {
            bool Result;
            // An invalid index returns false and leaves the list unchanged; a successful removal
            // shifts later recipients down by one.
            if ((Index >= 0) && (Index < FRecipientList.Count))
            {
                FRecipientList.RemoveAt(Index);
                Result = true;
            }
            else
            {
                Result = false;
            }

            return Result;
        }

        /// <summary>This method recalculates authenticated attributes.</summary>
        /// <remarks>Call this method after you've changed the attributes.</remarks>
        public void RecalculateAuthenticatedAttributes()
        {
            // Emptying the cache is what forces the next line to re-encode; without it the getter
            // would return the stale bytes from before the attributes changed.
            SBUtils.__Global.SetLength(ref FAuthenticatedAttributesPlain, 0);
            GetAuthenticatedAttributesPlain();
        }
        
        /// <summary>Specifies the message version.</summary>
        public int Version
        {
            get
            {
                return FVersion;
            }
            set
            {
                FVersion = value;
            }
        }
        
        /// <summary>A collection of originator certificates.
        /// </summary>
        public TElCustomCertStorage OriginatorCerts
        {
            get
            {
                return FOriginatorCerts;
            }
        }
        
        /// <summary>A collection of recipients.</summary>
        [IndexerName("Recipients")]
        public TElPKCS7Recipient this[int Index]
        {
            get
            {
                return GetRecipient(Index);
            }
        }
        
        /// <summary>Total number of recipients in the message.</summary>
        public int RecipientCount
        {
            get
            {
                return GetRecipientCount();
            }
        }
        
        /// <summary>Specifies the MAC algorithm identifier used to protect message content.</summary>
        public byte[] MacAlgorithm
        {
            get
            {
                return FMacAlgorithm;
            }
            set
            {
                FMacAlgorithm = value;
            }
        }
        
        /// <summary>Specifies the identifier of the digest algorithm.
        /// </summary>
        public byte[] DigestAlgorithm
        {
            get
            {
                return FDigestAlgorithm;
            }
            set
            {
                FDigestAlgorithm = value;
            }
        }
        
        /// <summary>The content type of the protected content.</summary>
        public byte[] ContentType
        {
            get
            {
                return FContentType;
            }
            set
            {
                FContentType = value;
            }
        }
        
        /// <summary>The protected content.</summary>
        public byte[] Content
        {
            get
            {
                return GetContent();
            }
            set
            {
                SetContent(value);
            }
        }
        
        /// <summary>A collection of authenticated attributes protected by MAC.</summary>
        public TElPKCS7Attributes AuthenticatedAttributes
        {
            get
            {
                return FAuthenticatedAttributes;
            }
        }

        /// <summary>A collection of unauthenticated attributes.</summary>
        public TElPKCS7Attributes UnauthenticatedAttributes
        {
            get
            {
                return FUnauthenticatedAttributes;
            }
        }

        /// <summary>The authentication code, which protects the message.</summary>
        public byte[] Mac
        {
            get
            {
                return FMac;
            }
            set
            {
                FMac = value;
            }
        }
        
        /// <summary>
        /// A public form of GetContentPart with the same lack of range checking; GetContent uses it
        /// to walk the parts.
        /// </summary>
        public TElASN1DataSource get_ContentParts(int Index)
        {
            return GetContentPart(Index);
        }

        /// <summary>This property returns the number of content parts.
        /// </summary>
        public int ContentPartCount
        {
            get
            {
                return GetContentPartCount();
            }
        }

        /// <summary>Provides the direct access to the content parts for this data.
        /// </summary>
        public TElASN1DataSource DataSource
        {
            get
            {
                // Reading this may create an empty first part, which raises ContentPartCount from
                // 0 to 1.
                return GetDataSource();
            }
        }

        /// <summary>This property contains the authenticated attributes in an encoded form.
        /// </summary>
        public byte[] AuthenticatedAttributesPlain
        {
            get
            {
                // The first read, or the first read after a recalculation, performs the two-pass
                // encoding; later reads return the cached bytes.
                return GetAuthenticatedAttributesPlain();
            }
        }

    }
}
