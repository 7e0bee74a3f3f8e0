/*
 * Holds the title, severity, support URL and description of one update and writes them in that
 * fixed order through the Settings serialization callbacks. The properties are write-only, so the
 * values are read back only by deserialization. Data is tagged with format version 1.
 */
using System;
using System.Runtime.Serialization;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Enterprise.Platform.MicrosoftUpdate
{
	[Serializable]
	public sealed class WindowsUpdateEntry
		: Settings, IJSONWritableObject, IJSONWritableObjectWithSurrogate
	{
		public WindowsUpdateEntry()
		{
		}

		private WindowsUpdateEntry(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#region Settings implementation

		public override void SerializeObjectDataCallback(SerializationWriter writer)
		{
			writer.Write(_title);
			writer.Write(_severity);
			writer.Write(_supportUrl);
			writer.Write(_description);
		}

		public override void DeserializeObjectDataCallback(
			SerializationReaderProxy reader, uint version)
		{
			// Fields are read in the order they were written; any version other than 1 leaves
			// every field null.
			switch (version)
			{
				case 1:
					_title = reader.ReadString();
					_severity = reader.ReadString();
					_supportUrl = reader.ReadString();
					_description = reader.ReadString();
					break;
			}
		}

		public override UInt32 Version
		{
			// Reports format 1, the only version the deserialize switch handles.
			get { return DataFormatVersion; }
		}

		#endregion Settings implementation

		#region Own code

		private string _title;
		public string Title
		{
			set { _title = value; }
		}

		private string _severity;
		public string Severity
		{
			set { _severity = value; }
		}

		private string _supportUrl;
		public string SupportUrl
		{
			set { _supportUrl = value; }
		}

		private string _description;
		public string Description
		{
			set { _description = value; }
		}

		private const UInt32 DataFormatVersion = 1;

		#endregion Own code

	}
}
