/*
 * Holds a list of update entries together with a UTC creation time and a tri-state flag saying
 * whether Microsoft Update is enabled. The IList members forward to an inner List, including its
 * exceptions and with no null checks. Binary serialization writes the timestamp, the flag as an
 * sbyte, the count and each entry, in that order, and JSON output carries the same three values.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Data;
using PellaLor.Common.Threading;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Enterprise.Platform.MicrosoftUpdate.Process;

namespace PellaLor.Enterprise.Platform.MicrosoftUpdate
{
	[Serializable]
	public sealed class WindowsUpdateEntryList : Settings, IList<WindowsUpdateEntry>, IJSONWritableObject, IJSONWritableObjectWithSurrogate
	{
		const uint VERSION = 1;

		const int DEFAULT_LIST_CAPACITY = 4;

		const TriState DEFAULT_MICROSOFT_UPDATE_ENABLED = TriState.Unassigned;

		DateTime _dtUTCTimestamp;
		TriState _microsoftUpdateEnabled = DEFAULT_MICROSOFT_UPDATE_ENABLED;

		List<WindowsUpdateEntry> _list;

		public WindowsUpdateEntryList()
			: this(DEFAULT_LIST_CAPACITY)
		{
		}

		public WindowsUpdateEntryList(
			int capacity
			)
			: this(TriState.Unassigned, capacity)
		{
		}

		public WindowsUpdateEntryList(
			TriState microsoftUpdateEnabled,
			int capacity
			)
		{
			_list = new List<WindowsUpdateEntry>(capacity);
			// The timestamp records construction and is not changed by Add or the other list
			// methods; deserialization replaces it.
			_dtUTCTimestamp = DateTime.UtcNow;
			_microsoftUpdateEnabled = microsoftUpdateEnabled;
		}

		/// <summary>
		/// _list is not created here and is left to DeserializeObjectDataCallback.
		/// </summary>
		private WindowsUpdateEntryList(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public override void SerializeObjectDataCallback(
			SerializationWriter writer
			)
		{
			writer.Write(_dtUTCTimestamp);
			// TriState is narrowed to sbyte, and the reader casts it back in the same order.
			writer.Write((sbyte)_microsoftUpdateEnabled);
			int count = _list.Count;
			writer.Write(count);
			for (int i = 0; i != count; ++i)
			{
				writer.WriteObject(_list[i]);
			}
		}

		/// <summary>
		/// Reading must follow the write order: timestamp, flag, count, then entries.
		/// </summary>
		public override void DeserializeObjectDataCallback(
			SerializationReaderProxy reader,
			uint version
			)
		{
			if (version == 1)
			{
				_dtUTCTimestamp = reader.ReadDateTime(DateTime.UtcNow);
				_microsoftUpdateEnabled = (TriState)reader.ReadSByte((sbyte)TriState.Unassigned);
				int count = reader.ReadInt32(DEFAULT_LIST_CAPACITY);
				// The stored count sizes the list, so a negative count throws
				// ArgumentOutOfRangeException here.
				_list = new List<WindowsUpdateEntry>(count);
				for (int i = 0; i != count; ++i)
				{
					// Null entries and objects of another type are skipped, so Count can be below
					// the stored count; for example, a stored count of 3 with one null read gives
					// 2.
					WindowsUpdateEntry entry = reader.ReadObject(null) as WindowsUpdateEntry;
					if (entry != null)
					{
						_list.Add(entry);
					}
				}
			}
		}

		public void JsonSerialize(
			JsonWriter writer
			)
		{
			writer.Serialize(
				writer.CreateAttributeSerializer("UTCTimestamp", _dtUTCTimestamp, true),
				writer.CreateAttributeSerializer("MicrosoftUpdateEnabled", (int)_microsoftUpdateEnabled, true),
				writer.CreateAttributeSerializer("Entries", _list, true)
				);
		}

		public override uint Version
		{
			get
			{
				return (VERSION);
			}
		}

		public DateTime UTCTimeStamp
		{
			get
			{
				return (_dtUTCTimestamp);
			}
		}

		public TriState MicrosoftUpdateEnabled
		{
			get
			{
				return (_microsoftUpdateEnabled);
			}
			set
			{
				_microsoftUpdateEnabled = value;
			}
		}

		#region IList Members

		public int IndexOf(WindowsUpdateEntry item)
		{
			return (_list.IndexOf(item));
		}

		public void Insert(int index, WindowsUpdateEntry item)
		{
			_list.Insert(index, item);
		}

		public void RemoveAt(int index)
		{
			_list.RemoveAt(index);
		}

		public WindowsUpdateEntry this[int index]
		{
			get
			{
				return (_list[index]);
			}
			set
			{
				_list[index] = value;
			}
		}

		public void Add(WindowsUpdateEntry item)
		{
			_list.Add(item);
		}

		public void Clear()
		{
			_list.Clear();
		}

		public bool Contains(WindowsUpdateEntry item)
		{
			return (_list.Contains(item));
		}

		public void CopyTo(WindowsUpdateEntry[] array, int arrayIndex)
		{
			_list.CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get
			{
				return (_list.Count);
			}
		}

		/// <summary>
		/// Always writable, so Add, Insert, Remove and Clear act on the inner list.
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				return (false);
			}
		}

		public bool Remove(WindowsUpdateEntry item)
		{
			return (_list.Remove(item));
		}

		public IEnumerator<WindowsUpdateEntry> GetEnumerator()
		{
			return (_list.GetEnumerator());
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return (_list.GetEnumerator());
		}

		#endregion
	}
}
