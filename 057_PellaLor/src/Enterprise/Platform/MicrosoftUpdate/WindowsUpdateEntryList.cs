/*
 * A list of update entries that also carries a UTC timestamp and a tri-state flag for whether
 * Microsoft Update is enabled. All list operations forward to an inner List. Serialization writes
 * the timestamp, the flag as a signed byte, the count, then each entry as an object; version 1
 * deserialization reads them back in that order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Datatypes;

namespace PellaLor.Enterprise.Platform.MicrosoftUpdate
{
	[Serializable]
	public sealed class WindowsUpdateEntryList
		: Settings, IList<WindowsUpdateEntry>, IJSONWritableObject,
		  IJSONWritableObjectWithSurrogate
	{
		public WindowsUpdateEntryList()
			: this(DefaultCapacity)
		{
		}

		public WindowsUpdateEntryList(Int32 capacity)
			: this(TriState.Unknown, capacity)
		{
		}

		public WindowsUpdateEntryList(
			TriState microsoftUpdateEnabled, Int32 capacity)
		{
			_list = new List<WindowsUpdateEntry>(capacity);
			// The timestamp is set at construction and replaced only on deserialization.
			_dtUTCTimestamp = DateTime.UtcNow;
			_microsoftUpdateEnabled = microsoftUpdateEnabled;
		}

		private WindowsUpdateEntryList(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#region Settings implementation

		public override void SerializeObjectDataCallback(SerializationWriter writer)
		{
			writer.Write(_dtUTCTimestamp);
			// The flag is stored as one signed byte and cast back to TriState when read.
			writer.Write((SByte)_microsoftUpdateEnabled);
			Int32 count = _list.Count;
			writer.Write(count);
			for (var i = 0; i != count; ++i)
			{
				writer.WriteObject(_list[i]);
			}
		}

		public override void DeserializeObjectDataCallback(
			SerializationReaderProxy reader, uint version)
		{
			switch (version)
			{
				case 1:
					_dtUTCTimestamp = reader.ReadDateTime(DateTime.UtcNow);
					_microsoftUpdateEnabled = (TriState)reader.ReadSByte(-1);
					Int32 count = reader.ReadInt32(DefaultCapacity);
					// Capacity comes from the stored count; a negative count would make the List
					// constructor throw.
					_list = new List<WindowsUpdateEntry>(count);
					for (var i = 0; i != count; ++i)
					{
						// Anything that does not read back as a WindowsUpdateEntry, including
						// null, is skipped, so Count after reading can be lower than the stored
						// count.
						var obj = reader.ReadObject(null) as WindowsUpdateEntry;
						if (obj != null)
						{
							_list.Add(obj);
						}
					}
					break;
			}
		}

		public override UInt32 Version
		{
			get { return DataFormatVersion; }
		}

		#endregion Settings implementation

		#region Own code

		private const UInt32 DataFormatVersion = 1;

		/// <summary>
		/// Initial capacity for the parameterless constructor; it does not limit how many entries
		/// can be added.
		/// </summary>
		private const Int32 DefaultCapacity = 4;

		private DateTime _dtUTCTimestamp;

		/// <summary>
		/// Defaults to Unknown; write-only, like the entry's properties, and read only by
		/// serialization.
		/// </summary>
		private TriState _microsoftUpdateEnabled = TriState.Unknown;
		public TriState MicrosoftUpdateEnabled
		{
			set { _microsoftUpdateEnabled = value; }
		}

		private List<WindowsUpdateEntry> _list;

		#endregion Own code

		#region IList<WindowsUpdateEntry> implementation

		public Int32 IndexOf(WindowsUpdateEntry item)
		{
			return _list.IndexOf(item);
		}

		public void Insert(Int32 index, WindowsUpdateEntry item)
		{
			_list.Insert(index, item);
		}

		public void RemoveAt(Int32 index)
		{
			_list.RemoveAt(index);
		}

		public WindowsUpdateEntry this[Int32 index]
		{
			get { return _list[index]; }
			set { _list[index] = value; }
		}

		#endregion  // IList<WindowsUpdateEntry> implementation

		#region ICollection<WindowsUpdateEntry> implementation

		public void Add(WindowsUpdateEntry item)
		{
			_list.Add(item);
		}

		public void Clear()
		{
			_list.Clear();
		}

		public Boolean Contains(WindowsUpdateEntry item)
		{
			return _list.Contains(item);
		}

		public void CopyTo(WindowsUpdateEntry[] array,
			Int32 arrayIndex)
		{
			_list.CopyTo(array, arrayIndex);
		}

		public Int32 Count
		{
			get { return _list.Count; }
		}

		/// <summary>
		/// Always writable; every change goes straight to the inner list.
		/// </summary>
		public Boolean IsReadOnly
		{
			get { return false; }
		}

		public Boolean Remove(WindowsUpdateEntry item)
		{
			return _list.Remove(item);
		}

		#endregion  // ICollection<WindowsUpdateEntry> implementation

		#region IEnumerable<WindowsUpdateEntry> implementation

		public IEnumerator<WindowsUpdateEntry> GetEnumerator()
		{
			return _list.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return _list.GetEnumerator();
		}

		#endregion  // IEnumerable<WindowsUpdateEntry> implementation
	}
}
