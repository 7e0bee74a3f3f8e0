/*
 * Keeps the list of crash-report paths that the crash diagnostics service has already handled, and
 * saves it in binary and JSON form. The service adds to AlreadyProcessedDirectories and then
 * saves, and the engine asks HasAlreadyProcessedDirectory while scanning. Every save and load
 * keeps only entries that are non-empty and that DirectoryHelper.DirectoryExists accepts, so
 * reports removed from disk drop out of the list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.IO;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1.Client.Service;

namespace PellaLor.Enterprise.Plugin.v1.Client.Service.CrashDiagnosticsReportManager
{
    /// <summary>
    /// Represents the crash diagnostics report manager service settings.
    /// </summary>
    [Serializable]
    public sealed class CrashDiagnosticsReportManagerServiceSettings : Settings, IPluginServiceSettings
    {
		/// <summary>
		/// Binary data is read only when its stored version equals this value.
		/// </summary>
		private const UInt32 VERSION = 1;
		
		private List<String> _alreadyProcessedDirectories = new List<String>(0);
		
		public CrashDiagnosticsReportManagerServiceSettings() { }
		
		#region [Clone]

		private CrashDiagnosticsReportManagerServiceSettings(CrashDiagnosticsReportManagerServiceSettings clone) : this()
        {
        	// CloneableHelper gives the clone its own list, so adding to it does not change the
        	// original.
        	_alreadyProcessedDirectories = CloneableHelper.Clone(clone._alreadyProcessedDirectories);
        }
        
        #endregion [Clone]
        
		public CrashDiagnosticsReportManagerServiceSettings(SerializationReader reader) : base(reader) {}

		public CrashDiagnosticsReportManagerServiceSettings(SerializationInfo info, StreamingContext context) : base(info, context) {}
        
        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
			// Any other version leaves the list as it was, which is empty on a new instance.
			if (version == VERSION)
			{
				// The count is read with a default of 0, and that many strings follow it. Entries
				// that are skipped still use up their string.
				Int32 length = reader.ReadInt32(0);
				_alreadyProcessedDirectories = new List<String>(length);
				
				for (Int32 i = 0; i != length; ++i)
				{
					String item = reader.ReadString(null);
					if (!(String.IsNullOrEmpty(item)) && DirectoryHelper.DirectoryExists(item))
					{
						_alreadyProcessedDirectories.Add(item);
					}
				}
			}
        }
        
        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
			// Only paths that still exist are written. For example, if two of three stored paths
			// have been deleted, the count written is 1.
			List<String> existingDirectories = _alreadyProcessedDirectories.FindAll(item => !(String.IsNullOrEmpty(item)) && DirectoryHelper.DirectoryExists(item));
			Int32 length = existingDirectories.Count;
			
			writer.Write(length);
			
			for (Int32 i = 0; i != length; ++i)
			{
				writer.Write(existingDirectories[i]);
			}
        }
		
		/// <summary>
		/// True when one string starts with the other, as judged by Functions.StringStartsWith. A
		/// stored path therefore also covers paths that begin with it.
		/// </summary>
		public Boolean HasAlreadyProcessedDirectory(String path)
		{
			Int32 count = _alreadyProcessedDirectories.Count;
			for (Int32 i = 0; i != count; ++i)
			{
				String item = _alreadyProcessedDirectories[i];
				if (Functions.StringStartsWith(item, path, true) || Functions.StringStartsWith(path, item, true)) return true;
			}
			
			return false;
		}
		
		public List<String> AlreadyProcessedDirectories
		{
			get
			{
				return _alreadyProcessedDirectories;
			}
			
			set
			{
				// A null assignment is ignored, so the list is never null.
				if (value != null) _alreadyProcessedDirectories = value;
			}
		}
		
		public override UInt32 Version
        {
        	get
        	{
        		return VERSION;
        	}
        }
		
		#region [IJSON members]
		
		/// <summary>
		/// Writes the same filtered paths as the binary form, under the "Paths" attribute.
		/// </summary>
		public void JsonSerialize(JsonWriter writer)
		{
			List<String> processedDirectories = new List<String>();
			
			Int32 length = _alreadyProcessedDirectories.Count;
			for (Int32 i = 0; i != length; ++i)
			{
				String item = _alreadyProcessedDirectories[i];
				if (!(String.IsNullOrEmpty(item)) && DirectoryHelper.DirectoryExists(item))
				{
					processedDirectories.Add(item);
				}
			}
			
			writer.Serialize(writer.CreateAttributeSerializer("Paths", processedDirectories, true));
		}
        
        public void JsonDeserialize(JsonReader reader)
        {
        	// The list is reset first, so a missing "Paths" attribute leaves it empty. The
        	// callback then replaces it with the list that was read.
        	_alreadyProcessedDirectories = new List<String>();
        	
        	reader.Deserialize(reader.CreateAttributeDeserializer<String>("Paths", v =>
			{
				_alreadyProcessedDirectories = v;
			}, _alreadyProcessedDirectories, true));
        }
        
        #endregion [IJSON members]
		
		#region [ICloneable<IPluginServiceSettings> members]
        
        public IPluginServiceSettings Clone()
        {
			return new CrashDiagnosticsReportManagerServiceSettings(this);
        }
        
        #endregion [ICloneable<IPluginServiceSettings> members]
        
        public Boolean Validate()
        {
        	// No rule is checked; every instance is valid.
        	return true;
        }
    }
}
