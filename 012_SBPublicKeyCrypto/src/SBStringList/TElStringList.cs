/*
 * Keeps an ordered list of strings with a parallel list of per-item objects, plus change
 * notification, text conversion and name=value lookups. The strings live in the inherited
 * ArrayList and the objects in fObjects; the insert, remove, exchange, reverse and sort methods
 * defined here change both at the same index, so object i stays paired with string i. Changes call
 * TriggerChange, which fires OnChange at once unless BeginUpdate has raised the nesting counter.
 * In that case it only sets fChanged, and EndUpdate fires one event when the counter returns to
 * zero. Text splits on CR, LF or CRLF when set and joins with CRLF when read.
 */
using System;
using SBUtils;

namespace SBStringList
{
	public class TElStringList : System.Collections.ArrayList
	{

		/// <summary>
		/// Parallel to the base list: fObjects[i] is the object attached to string i, so both lists
		/// must keep equal length.
		/// </summary>
		protected System.Collections.ArrayList fObjects;
		protected bool fCaseSensitive;
		protected bool fUnicode;
		protected TNotifyEvent fOnChange;
		/// <summary>
		/// Set when a change happens inside an update block, so that EndUpdate can fire one
		/// deferred OnChange.
		/// </summary>
		protected bool fChanged;
		/// <summary>
		/// Nesting depth of BeginUpdate calls; OnChange fires only when this is zero.
		/// </summary>
		protected int FUpdating;
		protected char FDelimiter;
		protected char FQuoteChar;

		/// <summary>
		/// Uses the supplied comparer if there is one. Otherwise it compares the items as strings,
		/// ignoring case when fCaseSensitive is false; the as cast turns non-string items into
		/// null.
		/// </summary>
		protected int DoCompare(object obj1, object obj2, System.Collections.IComparer comparer)
		{
			int tempResult;
			
			if (comparer != null)
				tempResult = comparer.Compare(obj1, obj2);
			else
				tempResult = String.Compare(obj1 as string,obj2 as string, !fCaseSensitive);

			return tempResult;
		}

		/// <summary>
		/// Hoare-style quicksort over the inclusive range [L, R], swapping strings and fObjects
		/// together so the pairings survive. After each partition it recurses into [L, J] and loops
		/// on [I, R] instead of recursing, so only the left side adds stack depth.
		/// </summary>
		protected void QuickSort(int L, int R, System.Collections.IComparer comparer)
		{
			
			int I, J;
			object P;

			if (L >= R)
				return;

			do
			{
				I = L;
				J = R;
				// The pivot is taken by value from the middle, so it stays fixed even after its
				// slot is swapped.
				P = base[(L + R) >> 1];
				do 
				{
					while(DoCompare(base[I], P, comparer) < 0)
						I++;
					while(DoCompare(base[J], P, comparer) > 0)
						J--;
					if (I <= J)
					{
						if (I != J)
						{
							object TI = base[I];
							base[I] = base[J];
							base[J] = TI;
							object TO = fObjects[I];
							fObjects[I] = fObjects[J];
							fObjects[J] = TO;
						}
						I++;
						J--;
					}
				}
				while(I <= J);

				if (L < J)
					QuickSort(L, J, comparer);
				L = I;
			}
			while(I < R);
		}

		protected virtual void TriggerChange()
		{

			if (FUpdating > 0)
				fChanged = true;
			else
			{
				if (fOnChange != null)
					fOnChange(this);
			}
		}

		/// <summary>
		/// Each string is followed by CRLF, the last one included. An empty list gives "", and
		/// ["a","b"] gives "a\r\nb\r\n".
		/// </summary>
		protected string GetText()
		{
			System.Text.StringBuilder tempBuilder = new System.Text.StringBuilder();
			for (int k = 0; k <= Count - 1; k++)
			{
				tempBuilder.Append(base[k]);
				tempBuilder.Append("\r\n");
			}

			return tempBuilder.ToString();
		}

		/// <summary>
		/// Uses 1-based positions in start and i, shifted by one on each Value access. For example,
		/// "a\r\nb" adds "a", steps over the LF as part of the CRLF pair, then the tail check adds
		/// "b". The input "a\n\nb" adds "a", "" and "b". A trailing line break adds no empty final
		/// item.
		/// </summary>
		protected void SetText(string Value)
		{
			int i, j;
			int start;
			int len;
			
			// The update block makes Clear and each Add defer their events, so listeners see one
			// notification for the whole reload.
			BeginUpdate();
			try
			{ 
				Clear();
				start = 1;
				i = 1;
				len = (Value == null ? 0 : Value.Length);
				if (len > 0)
				{
					while (i <= len)
					{
						if ((Value[i-1] != '\r') && (Value[i-1] != '\n'))
							i++;
						else
						{
							j = i;
							String s = Value.Substring(start-1, j-start);
							Add(s);
							start = j + 1;
							i++;
							if ((i <= len) && (Value[i-2] == '\r') && (Value[i-1] == '\n'))
							{
								start++;
								i++;
							}
						}
					}

					if (i > start)
					{
						String s = Value.Substring(start-1, i-start);
						Add(s);
					}
				}
				TriggerChange();
			}
			finally
			{
				EndUpdate();
			}
		}

		protected string GetString(int index)
		{
			return base[index] as string;
		}

		protected void SetString(int index, string Value)
		{
			// Replaces only the string; the object paired with index is kept.
			base[index] = (string) Value;
			TriggerChange();
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public object GetObject(int index)
		{
			return fObjects[index];
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void SetObject(int index, object Value)
		{
			// Does not call TriggerChange, so attaching an object raises no OnChange.
			fObjects[index] = Value;
		}

		public TElStringList()
		{
			
			fObjects = new System.Collections.ArrayList();
		}

		/// <summary>
		/// Copies only the strings through Text, so every object in the result becomes null and
		/// strings containing CR or LF are split into several items.
		/// </summary>
		public void Assign(TElStringList Source)
		{

			if (Source != null)
				Text = Source.Text;
			else
				Text = "";
		}

		public void BeginUpdate()
		{

			FUpdating++;
		}

		public void EndUpdate()
		{

			// Decrements first, so only the outermost EndUpdate releases a deferred event. The
			// flag is cleared before firing, so TriggerChange takes its immediate path once.
			FUpdating--;
			if((FUpdating == 0) && fChanged)
			{
				fChanged = false;
				TriggerChange();
			}
		}

		public int Add(string value)
		{
			int i;
			
			// Inside the update block TriggerChange only sets fChanged, and EndUpdate then fires
			// it, giving one event per call.
			BeginUpdate();
			try
			{
				i = base.Add((string) value);
				// Inserts the null at the index just returned, which is the end, keeping fObjects
				// aligned.
				fObjects.Insert(i, null);
				TriggerChange();
			}
			finally
			{
				EndUpdate();
			}

			return i;
		}

		public int Add(byte[] Value)
		{
			
			// The index from the string overload is discarded, and 0 is returned.
			Add(SBUtils.__Global.StringOfBytes(Value));
			return 0;
		}

		public int Add(string name, string value)
		{
			int i;
			
			BeginUpdate();
			try
			{
				// Stored as a single "name=value" string, which IndexOfName, Name and Value later
				// split at the first '='.
				i = base.Add(name + "=" + value);
				fObjects.Insert(i, null);
				TriggerChange();
			}
			finally
			{
				EndUpdate();
			}

			return i;
		}

		public int AddObject(string Value, object obj)
		{
			int i;
			
			BeginUpdate();
			try
			{
				i = base.Add(Value);
				fObjects.Insert(i, obj);
				TriggerChange();
			}
			finally
			{
				EndUpdate();
			}

			return i;
		}

		public override void AddRange(System.Collections.ICollection c)
		{
			
			// Appends by inserting at Count, then pads fObjects with one null per new item.
			base.InsertRange(Count, c);
			for (int i = 0; i <= c.Count - 1; i++)
				fObjects.Add(null);
			TriggerChange();
		}

		public override void Clear()
		{
			
			base.Clear();
			fObjects.Clear();
			TriggerChange();
		}

		public override object Clone()
		{
			
			TElStringList result = new TElStringList();
			result.AddRange(this);
			// Replaces the nulls that AddRange put in with a shallow copy of this list's objects,
			// so the clone's pairings match while the object references are shared.
			result.fObjects = fObjects.Clone() as System.Collections.ArrayList;

			return result;
		}

		public virtual bool ContainsObject(object item)
		{
			
			return fObjects.Contains(item);
		}

		public virtual void Exchange(int index1, int index2)
		{
			
			object po;
			
			object pc = base[index1];
			base[index1] = base[index2];
			base[index2] = pc;

			po = fObjects[index1];
			fObjects[index1] = fObjects[index2];
			fObjects[index2] = po;
			TriggerChange();
		}

		public virtual System.Collections.ArrayList GetObjectsRange(int index, int Count)
		{
			
			return fObjects.GetRange(index, Count);
		}

		public int IndexOf(string Value)
		{

			return IndexOf(Value, 0, Count);
		}

		public int IndexOf(string Value, int StartIndex)
		{

			return IndexOf(Value, StartIndex, Count - StartIndex);
		}

		/// <summary>
		/// The Count parameter is the number of slots scanned from StartIndex and hides the
		/// property inside this method. The case-insensitive path lowercases both sides before
		/// comparing.
		/// </summary>
		public int IndexOf(string Value, int StartIndex, int Count)
		{
			
			string lowval;
			int i;

			if (fCaseSensitive)
			{
				for (i = StartIndex; i <= StartIndex + Count - 1; i++)
					if (this[i].Equals(Value))
						return i;
				
				return -1;
			}
			else
			{
				lowval = Value.ToLower();
				for (i = StartIndex; i <= StartIndex + Count - 1; i++)
					if (this[i].ToLower().Equals(lowval))
						return i;
				return -1;
			}
		}

		public int IndexOfObject(object obj)
		{
			return fObjects.IndexOf(obj);
		}

		public int IndexOfObject(object obj, int StartIndex)
		{
			return fObjects.IndexOf(obj, StartIndex);
		}

		public int IndexOfObject(object obj, int StartIndex, int Count)
		{
			return fObjects.IndexOf(obj, StartIndex, Count);
		}

		
		/// <summary>
		/// Matches the text before the first '=' in each item and skips items without '='. For
		/// example, "Key=v" is found by IndexOfName("key") only when CaseSensitive is false.
		/// </summary>
		public int IndexOfName(string name)
		{
			string val = name.ToLower();
			for (int i = 0; i <= Count - 1; i++)
			{
				string item = this[i];
				
				int p = item.IndexOf('=', 0, item.Length);
				if (p != -1)
				{
					if (!CaseSensitive)
					{
						if (item.Substring(0, p).ToLower().Equals(val))
							return i;
					}
					else if (item.Substring(0, p).Equals(name))
						return i;
				}
			}
			return -1;
		}

		public string Name(int Index)
		{
			string s = this[Index];
			int p = s.IndexOf('=', 0, s.Length);
			if (p == -1)
				return "";
			else 
				return s.Substring(0, p);
		}

		public string Value(int Index)
		{
			string s = this[Index];
			int p = s.IndexOf('=', 0, s.Length);
			if (p == -1)
				return "";
			else 
				return s.Substring(p + 1, s.Length - p - 1);
		}

		public string Value(string Name)
		{
			int k = IndexOfName(Name);
			if (k == -1)
				return "";
			else
			{
				string s = this[k];
				int p = s.IndexOf('=', 0, s.Length);
				if (p == -1)
					return "";
				else 
					return s.Substring(p + 1, s.Length - p - 1);
			}
		}

		public override void InsertRange(int Index, System.Collections.ICollection C)
		{
			
			base.InsertRange(Index, C);
			for (int i = 0; i <= C.Count - 1; i++)
				fObjects.Insert(Index + i, null);
			TriggerChange();
		}

		public int LastIndexOf(string Value)
		{

			return LastIndexOf(Value, Count - 1, Count);
		}

		public int LastIndexOf(string Value, int StartIndex)
		{

			return LastIndexOf(Value, StartIndex, Count - StartIndex);
		}

		/// <summary>
		/// Scans from the high end down to StartIndex, so it returns the last match in the range.
		/// </summary>
		public int LastIndexOf(string Value, int StartIndex, int Count)
		{
			
			string lowval;
			int i;
			
			if (fCaseSensitive)
			{
				for (i = StartIndex + Count - 1; i >= StartIndex; i--)
					if (this[i].Equals(Value))
						return i;
				return -1;
			}
			else
			{
				lowval = Value.ToLower();
				for (i = StartIndex + Count - 1; i >= StartIndex; i--)
					if (this[i].ToLower().Equals(lowval))
						return i;
				return -1;
			}
		}

		public int LastIndexOfObject(object obj)
		{
			return fObjects.LastIndexOf(obj);
		}

		public int LastIndexOfObject(object obj, int StartIndex)
		{
			return fObjects.LastIndexOf(obj, StartIndex);
		}

		public int LastIndexOfObject(object obj, int StartIndex, int Count)
		{
			return fObjects.LastIndexOf(obj, StartIndex, Count);
		}

		/// <summary>
		/// Reads the bytes from the current position to the end in a single Read call and decodes
		/// them with Encoding. It then assigns the result to Text, which replaces the list
		/// contents.
		/// </summary>
		public void LoadFromStream(System.IO.Stream Stream, System.Text.Encoding Encoding)
		{
			
			byte[] Buf = null;
			SBUtils.__Global.SetLength(ref Buf, (int)(Stream.Length - Stream.Position));

			Stream.Read(Buf, 0, (int)(Stream.Length - Stream.Position));

			Text = Encoding.GetString(Buf, 0, Buf == null ? 0 : Buf.Length);
		}

		public void SaveToStream(System.IO.Stream Stream, System.Text.Encoding Encoding)
		{
			
			// The written text ends with CRLF after every item, as built by GetText.
			byte[] Buf = Encoding.GetBytes(Text);
			Stream.Write(Buf, 0, Buf == null ? 0 : Buf.Length);
		}

		public virtual void Remove(string s)
		{
			
			// If s is absent, IndexOf gives -1, and RemoveAt treats that as nothing to do.
			int i = IndexOf(s);
			RemoveAt(i);
		}

		public override void RemoveAt(int Index)
		{
			if(Index != (-1))
			{
				base.RemoveAt(Index);
				fObjects.RemoveAt(Index);
				TriggerChange();
			}
		}

		public override void RemoveRange(int Index, int Count)
		{

			base.RemoveRange(Index, Count);
			fObjects.RemoveRange(Index, Count);
			TriggerChange();
		}

		public override void Reverse()
		{

			base.Reverse(0, Count);
			fObjects.Reverse();
			TriggerChange();
		}

		public override void Reverse(int Index, int Count)
		{

			base.Reverse(Index, Count);
			fObjects.Reverse(Index, Count);
			TriggerChange();
		}

		public override void Sort()
		{
			
			Sort(0, Count, null);
		}

		public override void Sort(System.Collections.IComparer Comparer)
		{

			Sort(0, Count, Comparer);
		}

		/// <summary>
		/// Sorts the range [Index, Index+Count-1], clipped to the last item when it runs past the
		/// end. With 5 items, Sort(2, 10, c) sorts positions 2 to 4.
		/// </summary>
		public override void Sort(int Index, int Count, System.Collections.IComparer Comparer)
		{

			if (Index + Count < this.Count)
				QuickSort(Index, Index + Count - 1, Comparer);
			else
				QuickSort(Index, this.Count - 1, Comparer);
			TriggerChange();
		}

		/// <summary>
		/// Unlike Add, this uses no update block, so TriggerChange fires directly.
		/// </summary>
		public int Insert(int Index, string value)
		{
			int retval;

			
			base.Insert(Index, (string) value);
			fObjects.Insert(Index, null);
			retval = Index;
			TriggerChange();
			
			return retval;
		}

		public int InsertObject(int Index, string value, object obj)
		{
			int retval;

			
			base.Insert(Index, (string) value);
			fObjects.Insert(Index, obj);
			retval = Index;
			TriggerChange();
			
			return retval;
		}

		public string Text
		{ 
			get
			{ 
				return GetText();
			}
			set 
			{ 
				SetText(value);
			}
		}

		public bool CaseSensitive
		{
			get
			{ 
				return fCaseSensitive;
			}
			set
			{
				fCaseSensitive = value;
			}
		}

		/// <summary>
		/// IndexerName exposes this indexer as Strings to other .NET languages. It hides the base
		/// object indexer and returns null for non-string items.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Strings")]
		public string this[int index]
		{ 
			get
			{ 
				return GetString(index);
			}
			set 
			{ 
				SetString(index, value);
			}
		}

		public object get_Objects(int index)
		{ 
			return GetObject(index);
		}

		public void set_Objects(int index, object value)
		{ 
			SetObject(index, value);
		}

		/// <summary>
		/// Combines delegates so that several handlers can subscribe; the as cast keeps the field
		/// typed as TNotifyEvent.
		/// </summary>
		public event TNotifyEvent OnChange
		{
			add
			{
				fOnChange = System.Delegate.Combine(fOnChange, value) as TNotifyEvent;
			}
			remove
			{
				fOnChange = System.Delegate.Remove(fOnChange, value) as TNotifyEvent;
			}
		}

	}
} // namespace SBStringList
