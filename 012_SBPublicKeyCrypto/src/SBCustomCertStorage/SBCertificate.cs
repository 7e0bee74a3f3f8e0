/*
 * Holds a storage error type and a signed-data object made of a version, a signer list,
 * certificate and CRL stores, a content type and content kept as an ordered list of ASN.1
 * data-source parts. Reading Content joins all parts' buffers in list order, and writing it
 * replaces every part with a single one. Saving hands the work to the owning message's
 * SaveSignedData, which fills a temporary ASN.1 tag, and only that tag's first field is written
 * out. FOwner must be set before either save method is called. Dispose releases the lists and
 * stores once, guarded by FDisposed.
 */
#region Using directives

using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.IO;
using SBASN1Tree;
using SBUtils;

#endregion
namespace SBCustomCertStorage {

#region Utility types...

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class EElCertStorageError : ESecureBlackboxError
	{
		/// <summary>
		/// Each constructor passes its arguments unchanged to the matching ESecureBlackboxError
		/// constructor and adds no state of its own.
		/// </summary>
		public EElCertStorageError(string Message) : base(Message) {}
		public EElCertStorageError(string Message, Int32 Code, Int32 Fake = 0): base(Message, Code, Fake) {}
		public EElCertStorageError(string Message, Int32 Code, bool InsertCodeToErrorMessage, Int32 Fake = 0) : base(Message, Code, InsertCodeToErrorMessage, Fake) {}
	}

#endregion
}


namespace SBPKCS7 {
  #region Utility types...
  //
  //	TElPKCS7SignedData
  //	Encapsulates the actual signed message
  //	
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElPKCS7SignedData : System.IDisposable 
    { 
      /// <summary>
      /// Stored and returned by the Version property with no range check.
      /// </summary>
      internal Int32 FVersion;
      internal ArrayList FSignerList;
      /// <summary>
      /// Created empty in the constructor with a null argument and released in Dispose; callers
      /// reach it through Certificates.
      /// </summary>
      internal SBCustomCertStorage.TElMemoryCertStorage FCertStorage;
      internal SBCRLStorage.TElMemoryCRLStorage FCRLStorage;
      internal TElPKCS7Message FOwner;
      /// <summary>
      /// Exposed read-only through EncodedCertificates; no method here assigns it, so it stays null
      /// unless set from inside the assembly.
      /// </summary>
      internal byte [] FEncodedCertificates;
      internal byte [] FEncodedCRLs;
      internal byte [] FEnvelopedContentPrefix;
      internal byte [] FEnvelopedContentPostfix;
      internal bool FDisposed;
      internal byte [] FContentType;
      /// <summary>
      /// Ordered list of TElASN1DataSource parts; GetContent concatenates them in this order, so
      /// the index returned by each AddContentPart overload is that part's position in the output.
      /// </summary>
      internal ArrayList FContentParts;
      #region Internal methods
      //
      //	AddContentPart
      //
      internal Int32 AddContentPart(TElASN1DataSource DataSource)
      {
        TElASN1DataSource Part = new TElASN1DataSource();
        // The caller's source is cloned into a fresh object rather than stored directly, so the
        // list holds its own instance.
        DataSource.Clone(Part);
        // ArrayList.Add returns the zero-based index of the new part.
        return FContentParts.Add(Part);
      }
      //
      //	AddContentPart
      //
      internal Int32 AddContentPart(byte [] Data)
      {
        TElASN1DataSource Part = new TElASN1DataSource();
        Part.Init(Data);
        return FContentParts.Add(Part);
      }
      //
      //	AddContentPart
      //
      internal Int32 AddContentPart(byte [] Buffer, Int32 StartIndex, Int32 Size)
      {
        TElASN1DataSource Part = new TElASN1DataSource();
        Part.Init(Buffer, StartIndex, Size);
        return FContentParts.Add(Part);
      }
      //
      //	GetSignerCount
      //
      internal Int32 GetSignerCount() 
      {
        return FSignerList.Count;
      }
      //
      //	GetContentPartCount
      //
      internal Int32 GetContentPartCount() 
      {
        return (Int32)FContentParts.Count;
      }
      //
      //	GetContent
      //
      internal byte [] GetContent()
      {
        Int32 I;
        Int32 stop__1;
        byte [] Result;
        Result = SBUtils.__Global.EmptyBuffer;
        // With no parts, stop__1 is -1, the guard below skips the loop, and the empty buffer is
        // returned.
        stop__1 = ContentPartCount - 1;
        I = 0;
        if (I <= stop__1)
        do
        {
          // Appends through TBufferTypeConst's + operator. For example, parts of 3 and 5 bytes
          // give an 8-byte result in part order. Each call builds a new buffer.
          Result = (byte[])((SBUtils.TBufferTypeConst)Result + get_ContentParts(I).ToBuffer());
        } while (!(I++ == stop__1));
        return Result;
      }
      //
      //	SetContent
      //
      internal void SetContent(byte [] Value)
      {
        // Afterwards the content is exactly one part built from Value, whatever number of parts
        // there was before.
        ClearContentParts();
        AddContentPart(Value);
      }
      //
      //	GetDataSource
      //
      internal TElASN1DataSource GetDataSource() 
      {
        // Adds an empty part when none exist, so part 0 is always available to return; reading
        // DataSource can therefore grow the list.
        if (GetContentPartCount() == 0)
          FContentParts.Add(new TElASN1DataSource());
        return GetContentPart(0);
      }

      #endregion
      [EditorBrowsable(EditorBrowsableState.Never)]
      public
      TElPKCS7Signer GetSigner(Int32 Index) 
      {
        // The as cast yields null for any item that is not a TElPKCS7Signer. An index out of range
        // throws from ArrayList.
        return FSignerList[Index] as TElPKCS7Signer;
      }
      [EditorBrowsable(EditorBrowsableState.Never)]
      public
      TElASN1DataSource GetContentPart(Int32 Index) 
      {
        return FContentParts[Index] as TElASN1DataSource;
      }

      #region Constructor & destructor
      //
      //	TElPKCS7SignedData.Create
      //
      public TElPKCS7SignedData()
      {
        FCertStorage = new SBCustomCertStorage.TElMemoryCertStorage(null);
        FCRLStorage = new SBCRLStorage.TElMemoryCRLStorage();
        FSignerList = new ArrayList();
        FContentParts = new ArrayList();
        FDisposed = false;
      }
      //
      //	TElPKCS7SignedData.Destroy
      //
      public virtual void Dispose() 
      {
        // The flag makes repeated Dispose calls do nothing after the first one.
        if (!FDisposed)
        {
          ClearContentParts();

          // FreeAndNil takes a ref object, so each field goes through a local object and the
          // result is cast back into the typed field.
          object Obj = FContentParts;
          SBUtils.__Global.FreeAndNil(ref Obj);
          FContentParts = Obj as ArrayList;
			Obj = FCertStorage;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FCertStorage = Obj as SBCustomCertStorage.TElMemoryCertStorage;
			Obj = FCRLStorage;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FCRLStorage = Obj as SBCRLStorage.TElMemoryCRLStorage;
			// The signers are removed before the list itself is released.
			FSignerList.Clear();
			Obj = FSignerList;
			SBUtils.__Global.FreeAndNil(ref Obj);
          FSignerList = Obj as ArrayList;
          FDisposed = true;
        }
      }
      #endregion
      //
      //	TElPKCS7SignedData.AddContentPart
      //
      public Int32 AddContentPart() 
      {
        return FContentParts.Add(new TElASN1DataSource());
      }
      //
      //	TElPKCS7SignedData.ClearContentParts
      //
      public void ClearContentParts() 
      {
        FContentParts.Clear();
      }
      //
      //	TElPKCS7SignedData.AddSigner
      //
      public Int32 AddSigner() 
      {
        return FSignerList.Add(new TElPKCS7Signer());
      }
      //
      //	TElPKCS7SignedData.RemoveSigner
      //
      public bool RemoveSigner(Int32 Index) 
      {
        bool Result;
        // Only the upper bound is checked. A negative Index passes the check, and RemoveAt then
        // throws rather than the method returning false.
        if (Index < FSignerList.Count)
        {
          FSignerList.RemoveAt(Index);
          Result = true;
        }
        else
          Result = false;
        return Result;
      }
      //
      //	TElPKCS7SignedData.SaveToBuffer
      //
      public bool SaveToBuffer(ref byte [] Buffer, Int32 StartIndex, ref Int32 Size)
      {
        TElASN1ConstrainedTag Tag;
        byte [] TempBuffer = null;
        bool Result = false;
        Tag = new TElASN1ConstrainedTag();
        try
        {
          // The owner encodes this signed data into Tag, so a null FOwner throws here. The finally
          // block still frees Tag.
          FOwner.SaveSignedData(Tag);
          if (Tag.Count > 0)
          {
            // On entry, Size is taken as the capacity of the scratch buffer.
            SBUtils.__Global.SetLength(ref TempBuffer, Size);
            // Size is passed by reference, and the value it holds afterwards is the number of
            // bytes moved. For example, a capacity of 1024 with a 300-byte result copies 300 bytes
            // to Buffer starting at StartIndex.
            Result = Tag.GetField(0).SaveToBuffer(ref TempBuffer, ref Size);
            // Buffer is touched only on success, and it must have room from StartIndex onward.
            // When Tag is empty, the method returns false and leaves Size as it was.
            if (Result)
              SBUtils.__Global.Move(TempBuffer, 0, Buffer, StartIndex, Size);
          }
        }
        finally
        {
          object Obj = Tag;
          SBUtils.__Global.FreeAndNil(ref Obj);
          Tag = Obj as TElASN1ConstrainedTag;
        }
        return Result;
      }
      //
      //	TElPKCS7SignedData.SaveToStream
      //
      public void SaveToStream(System.IO.Stream Stream) 
      {
      TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
      try
      {
        FOwner.SaveSignedData(Tag);
        // When the owner adds no field, nothing is written to Stream and no error is raised.
        if (Tag.Count > 0)
          Tag.GetField(0).SaveToStream(Stream);
      }
      finally
      {
        object Obj = Tag;
        SBUtils.__Global.FreeAndNil(ref Obj);
        Tag = Obj as TElASN1ConstrainedTag;
      }
      }
      #region Properties
      //
      //	TElPKCS7SignedData.GetVersion
      //
      //
      //	TElPKCS7SignedData.SetVersion
      //
      public Int32 Version
      {
        get { return FVersion; }
        set { FVersion = value; }
      }
      //
      //	TElPKCS7SignedData.GetSigners
      //
      [System.Runtime.CompilerServices.IndexerName("Signers")]
      public TElPKCS7Signer this[Int32 Index] 
      {
        // IndexerName exposes this indexer as Signers to other .NET languages. It is read-only, so
        // signers are added and removed through AddSigner and RemoveSigner.
        get { return GetSigner(Index); }
      }
      //
      //	TElPKCS7SignedData.GetSignerCount
      //
      public Int32 SignerCount
      {
        get { return GetSignerCount(); }
      }
      //
      //	TElPKCS7SignedData.GetCertificates
      //
      public SBCustomCertStorage.TElMemoryCertStorage Certificates
      {
    	get { return FCertStorage; }
      }
      //
      //	TElPKCS7SignedData.GetContent
      //
      //
      //	TElPKCS7SignedData.SetContent
      //
      public byte [] Content { 
        // Each read allocates a fresh concatenation of all parts, so repeated reads of large
        // content cost a copy every time.
        get { return GetContent(); }
        set { SetContent(value); }
      }

      //
      //	TElPKCS7SignedData.GetContentType
      //
      //
      //	TElPKCS7SignedData.SetContentType
      //
      public byte [] ContentType
      {
        get { return FContentType; }
        // The array is stored as given, not copied.
        set { FContentType = value; }
      }
      //
      //	TElPKCS7SignedData.GetContentParts
      //
      public TElASN1DataSource get_ContentParts(Int32 Index) 
      {
        return GetContentPart(Index);
      }
      //
      //	TElPKCS7SignedData.GetContentPartCount
      //
      public Int32 ContentPartCount
      {
        get { return GetContentPartCount(); }
      }
      //
      //	TElPKCS7SignedData.GetDataSource
      //
      public TElASN1DataSource DataSource
      {
        // This getter may add an empty part as a side effect, through GetDataSource.
        get { return GetDataSource(); }
      }

      //
      //	TElPKCS7SignedData.GetEncodedCertificates
      //
      public byte [] EncodedCertificates
      {
        get { return FEncodedCertificates; }
      }
      //
      //	TElPKCS7SignedData.GetEncodedCRLs
      //
      public byte [] EncodedCRLs
      {
        get { return FEncodedCRLs; }
      }

      //
      //	TElPKCS7SignedData.GetEnvelopedContentPrefix
      //
      public byte [] EnvelopedContentPrefix
      {
        get { return FEnvelopedContentPrefix; }
      }
      //
      //	TElPKCS7SignedData.GetEnvelopedContentPostfix
      //
      public byte [] EnvelopedContentPostfix
      {
        get { return FEnvelopedContentPostfix; }
      }
      #endregion
    } // ElPKCS7SignedData
  #endregion
} // namespace
