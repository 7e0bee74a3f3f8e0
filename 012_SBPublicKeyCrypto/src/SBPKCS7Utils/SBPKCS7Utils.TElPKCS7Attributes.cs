/*
 * Keeps a list of attribute identifiers, each a byte array, paired index for index with an
 * ArrayList of byte-array values, and can write the whole list out as an ASN.1 tag. FAttributes
 * and FValues must stay the same length. SetCount, Remove and Copy always change both together, so
 * an index from FindAttribute or the indexer is also valid for get_Values.
 */
namespace SBPKCS7Utils {
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using System.ComponentModel;
    using SBUtils;

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElPKCS7Attributes : TSBDisposableBase {
    	
    	internal ArrayList FAttributes;
    	
    	/// <summary>
    	/// Each element is an ArrayList of byte[] values belonging to the identifier at the same
    	/// index in FAttributes.
    	/// </summary>
    	internal ArrayList FValues;
    	
    	internal int GetCount() {
    		return FAttributes.Count;
    	}
    	
    	/// <summary>
    	/// Shrinking drops the trailing entries of both lists. Growing appends placeholder entries,
    	/// each with a fresh empty value list; for example, going from 2 to 4 adds two of each.
    	/// </summary>
    	internal void SetCount(int Value) {
    		if (Value < FAttributes.Count) {
    			FValues.RemoveRange(Value, FAttributes.Count - Value);
    			FAttributes.RemoveRange(Value, FAttributes.Count - Value);
    		} else if (Value > FAttributes.Count) {
    			while (FAttributes.Count < Value) FAttributes.Add("");
    			while (FValues.Count < Value) FValues.Add(new ArrayList());
    		}
    	}
    
    	[EditorBrowsable(EditorBrowsableState.Never)]
    	public byte[] GetAttribute(int Index) {
    		byte[] result;
    		// An index at or past Count returns the shared empty buffer instead of throwing.
    		if (Index < FAttributes.Count) result = FAttributes[Index] as byte[];
    		 else result = SBUtils.__Global.EmptyBuffer;
    		return result;
    	}
    	
    	[EditorBrowsable(EditorBrowsableState.Never)]
    	public void SetAttribute(int Index, byte[] Value) {
    		// An index at or past Count is ignored without any error.
    		if (Index < FAttributes.Count) FAttributes[Index] = Value;
    	}
    	
    	[EditorBrowsable(EditorBrowsableState.Never)]
    	public ArrayList GetValues(int Index) {
    		ArrayList result;
    		// Returns null for an index past the end of the value lists.
    		if (Index < FValues.Count) result = FValues[Index] as ArrayList;
    		 else result = null;
    		return result;
    	}
    	
    	protected override void Dispose(bool Disposing) {
    		if (Disposed) return;
    		try {
    			if (Disposing) {
    				object tmp1 = FAttributes; SBUtils.__Global.FreeAndNil(ref tmp1); FAttributes = tmp1 as ArrayList;
    				FValues.Clear();
    				object tmp2 = FValues; SBUtils.__Global.FreeAndNil(ref tmp2); FValues = tmp2 as ArrayList;
    			}
    		} finally {
    			base.Dispose(Disposing);
    		}
    	}
    	
    	public TElPKCS7Attributes() : base() {
    		FAttributes = new ArrayList();
    		FValues = new ArrayList();
    	}
    	
    	public bool Remove(int Index) {
    		bool result;
    		if (Index < FAttributes.Count) {
    			FAttributes.RemoveAt(Index);
    			FValues.RemoveAt(Index);
    			result = true;
    		} else {
    			result = false;
    		}
    		return result;
    	}
    	
    	/// <summary>
    	/// Appends rather than replaces. If Dest holds 3 entries and this holds 2, Dest grows to 5,
    	/// and slots 3 and 4 receive cloned identifiers plus cloned values added to the empty lists
    	/// that growing created.
    	/// </summary>
    	public void Copy(TElPKCS7Attributes Dest) {
    		if (Dest == null) return;
    		int i = 0, j = 0;
    		int cnt = Dest.Count;
    		Dest.Count = cnt + FAttributes.Count;
    		for(i = 0; i < FAttributes.Count; i++) {
    			Dest.FAttributes[cnt+i] = SBUtils.__Global.CloneBuffer(FAttributes[i] as byte[]);
    			for(j = 0; j < get_Values(i).Count; j++) {
    				Dest.get_Values(cnt+i).Add(SBUtils.__Global.CloneBuffer(get_Values(i)[j] as byte[]));
    			}
    		}
    	}

    	/// <summary>
    	/// Builds a temporary tag, fills it through SaveAttributes with tag argument 49, and
    	/// returns the result of the tag's own SaveToBuffer. The tag is freed even if saving
    	/// throws.
    	/// </summary>
    	public bool SaveToBuffer(ref byte[] Buffer, ref int Size)
    	{
    		bool Result;
    		SBASN1Tree.TElASN1ConstrainedTag Seq;
    		Seq = new SBASN1Tree.TElASN1ConstrainedTag();
    		try
    		{
    			SBPKCS7Utils.__Global.SaveAttributes(Seq, this, 49);
    			Result = Seq.SaveToBuffer(ref Buffer, ref Size);
    		}
    		finally
    		{
    			object tmp1 = Seq; SBUtils.__Global.FreeAndNil(ref tmp1); Seq = tmp1 as SBASN1Tree.TElASN1ConstrainedTag;
    		}
    		return Result;
    	}
    	
    	/// <summary>
    	/// Compares identifiers by content and returns the first matching index, or -1.
    	/// </summary>
    	public int FindAttribute(byte[] Name) {
    		int result;
    		int i;
    		result = -1;
    		for(i = 0; i < FAttributes.Count; i++) {
    			if (SBUtils.__Global.CompareContent(FAttributes[i] as byte[], Name)) {
    				result = i;
    				return result;
    			}
    		}
    		return result;
    	}
    	
    	[IndexerName("Attributes")]
    	public byte[] this[int Index] {
    		get {
    			return GetAttribute(Index);
    		}
    		set {
    			SetAttribute(Index, value);
    		}
    	}
    	
    	[SpecialName]
    	public ArrayList get_Values(int Index) {
    		return GetValues(Index);
    	}
    	
    	public int Count {
    		get {
    			return GetCount();
    		}
    		set {
    			SetCount(value);
    		}
    	}
    	
    }
} // namespace SBPKCS7Utils
