/*
 * Keeps an ordered list of routing entries together with an SSL certificate manager. Both are
 * persisted in a versioned binary format and as JSON. Version 2 binary data holds the entry count,
 * each entry and then the manager. Version 1 data holds only the entries, so loading it keeps the
 * manager created by the field initializer. Callers can filter entries by type and address state,
 * look them up by unique ID, add and remove them, and enumerate the list directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.MailGateway.Security;


namespace PellaLor.MailGateway.Net.Routing
{
	/// <summary>
	/// The class contains the routing entries.
	/// </summary>
	[Serializable]
	public sealed class RoutingList: Settings, IEnumerable<RoutingEntry>, IJSONSerializableObject
	{
		/// <summary>
		/// Returned by Version. SerializeObjectDataCallback writes only the version 2 layout, so a
		/// format change needs a new number and a matching branch when reading.
		/// </summary>
		private const uint VERSION = 2;
		
		
		private List<RoutingEntry> _entries = new List<RoutingEntry>();
		private SslCertificateManager _sslCertificateManager = new SslCertificateManager();
		
		
		public RoutingList()
		{}
		
		public RoutingList(SslCertificateManager certificateManager)
		{
			_sslCertificateManager = certificateManager;
		}
		
		private RoutingList(SerializationInfo info, StreamingContext context) : base(info, context)
		{}
		
		
		/// <summary>
		/// Entries that do not read back as a RoutingEntry are skipped, so the list can be shorter
		/// than count. A version other than 1 or 2 leaves both fields unchanged.
		/// </summary>
		public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
		{
			if(version == 2)
			{
				int count = reader.ReadInt32();
				_entries = new List<RoutingEntry>(count);
				
				for(int i = 0; i != count; ++i)
				{
					RoutingEntry entry = reader.ReadObject() as RoutingEntry;
					
					if(entry != null)
					{
						_entries.Add(entry);
					}
				}
				
				_sslCertificateManager = reader.ReadObject() as SslCertificateManager;
				
				// Keeps the manager non-null when the stored object was null or of another type.
				if(_sslCertificateManager == null)
				{
					_sslCertificateManager = new SslCertificateManager();
				}
			}
			else if(version == 1)
			{
				int count = reader.ReadInt32();
				_entries = new List<RoutingEntry>(count);
				
				for(int i = 0; i != count; ++i)
				{
					RoutingEntry entry = reader.ReadObject() as RoutingEntry;
					
					if(entry != null)
					{
						_entries.Add(entry);
					}
				}
			}
		}
		
		/// <summary>
		/// The count is written as an Int32 to match ReadInt32 when reading. The manager is written
		/// last, after every entry.
		/// </summary>
		public override void SerializeObjectDataCallback(SerializationWriter writer)
		{
			((BinaryWriter)writer).Write(_entries.Count);
			
			foreach(RoutingEntry entry in _entries)
			{
				writer.WriteObject(entry);
			}
			
			writer.WriteObject(_sslCertificateManager);
		}
		
		
		public void JsonSerialize(JsonWriter writer)
		{
			writer.Serialize(
				writer.CreateAttributeSerializer("RoutingEntries", _entries),
				writer.CreateAttributeSerializer("SslCertificateManager", _sslCertificateManager)
			);
		}
		
		public void JsonDeserialize(JsonReader reader)
		{
			reader.Deserialize(
				reader.CreateAttributeDeserializer("RoutingEntries", v => _entries = v, null as List<RoutingEntry>),
				reader.CreateAttributeDeserializer("SslCertificateManager", v => _sslCertificateManager = v, null as SslCertificateManager)
			);
			
			// JSON that lacks an attribute leaves its null default, so both fields are replaced
			// here by empty instances.
			if(_entries == null)
			{
				_entries = new List<RoutingEntry>(0);
			}
			
			if(_sslCertificateManager == null)
			{
				_sslCertificateManager = new SslCertificateManager();
			}
		}
		
		
		/// <summary>
		/// The ssl certificate manager property.
		/// </summary>
		public SslCertificateManager SslCertificateManager
		{
			get { return _sslCertificateManager; }
			set { _sslCertificateManager = value; }
		}
		
		/// <summary>
		/// Builds a new list of the entries whose Type equals type. Unless state is All, an entry
		/// must also have at least one address in that state. An entry with three addresses where
		/// two match is added once, because the inner loop stops at the first match.
		/// </summary>
		public List<RoutingEntry> GetRouteEntries(RoutingTypeEnum type, RoutingStateEnum state)
		{
			List<RoutingEntry> entries = new List<RoutingEntry>();
			
			foreach(RoutingEntry entry in _entries)
			{
				bool add = false;
				
				if(entry.Type == type)
				{
					if(state == RoutingStateEnum.All)
					{
						add = true;
					}
					else
					{
						foreach(RoutingEntry.RouteAddressInformation addr in entry.AddressList)
						{
							if(addr.State == state)
							{
								add = true;
								
								break;
							}
						}
					}
				}
				
				if(add)
				{
					entries.Add(entry);
				}
			}
			
			return entries;
		}
		
		/// <summary>
		/// Returns the internal list itself, so items added through it skip the Guid.Empty check in
		/// Add.
		/// </summary>
		public List<RoutingEntry> Entries
		{
			get { return _entries; }
		}
		
		public RoutingEntry this[Guid uniqueID]
		{
			get { return GetByUniqueID(uniqueID); }
		}
		
		/// <summary>
		/// Linear search that returns the first entry with a matching UniqueID, or null. Add does
		/// not reject duplicate IDs, so later duplicates are never returned.
		/// </summary>
		public RoutingEntry GetByUniqueID(Guid uniqueID)
		{
			foreach(RoutingEntry entry in _entries)
			{
				if(entry.UniqueID == uniqueID)
				{
					return entry;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// An entry whose UniqueID is Guid.Empty is ignored without any error.
		/// </summary>
		public void Add(RoutingEntry entry)
		{
			if(entry.UniqueID != Guid.Empty)
			{
				_entries.Add(entry);
			}
		}
		
		/// <summary>
		/// Removes only the first entry with this ID and does nothing when none matches.
		/// </summary>
		public void Remove(Guid uniqueID)
		{
			RoutingEntry item = GetByUniqueID(uniqueID);
			
			if(item != null)
			{
				_entries.Remove(item);
			}
		}
		
		public void Remove(RoutingEntry entry)
		{
			if(entry != null)
			{
				_entries.Remove(entry);
			}
		}
		
		public override uint Version
		{
			get{ return VERSION; }
		}
		
		/// <summary>
		/// Enumerates the live list, so adding or removing entries during a foreach throws
		/// InvalidOperationException.
		/// </summary>
		public IEnumerator<RoutingEntry> GetEnumerator()
		{
			return _entries.GetEnumerator();
		}
		
		IEnumerator IEnumerable.GetEnumerator()
		{
			return _entries.GetEnumerator();
		}
	}
}
