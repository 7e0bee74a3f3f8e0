using System;
using PellaLor.Exchange.Platform.Exchange.Server.Operations.ExOleDB;
using PellaLor.Exchange.Platform.Exchange.Sink;

namespace PellaLor.Tests.ExchangeServices
{
	/// <summary>
	/// The Exchange 2000/2003 store as it raises its synchronous save event of a delivered mail in the event sink (058's
	/// EventSink, the COM+ component that runs in dllhost on Windows), run by the launcher in an installation
	/// (`SFService.exe StartApplication ExchangeStoreEvent` with this assembly, the item's URL, sender and message ID): the
	/// item's record (the ADO stand-in's) holds the properties the sink reads; the begin phase of the new delivered item is
	/// raised. It writes the event's data after the sink's handler (the sink marks an item it has handled).
	/// </summary>
	public sealed class ExchangeStoreEventApplication : PellaLor.Common.Windows.IApplicationEntryPoint
	{
		public const string Name = "ExchangeStoreEvent";

		public PellaLor.Common.Windows.ApplicationTypeEnum ApplicationType
		{
			get { return PellaLor.Common.Windows.ApplicationTypeEnum.ConsoleApplication; }
		}

		public int LanguageID { get; set; }

		public string ApplicationName
		{
			get { return Name; }
		}

		public bool Started { get; set; }

		public bool ShowSplashScreen { get; set; }

		public int Execute(string[] args)
		{
			ADODB.Record record = new ADODB.Record();
			record.Fields.Append("urn:schemas:mailheader:X-PellaLor-UPID", ADODB.DataTypeEnum.adBSTR, 256, ADODB.FieldAttributeEnum.adFldUnspecified, null);
			record.Fields.Append(ExOleDbMapiPropertyDefinitions.PropMapiSubjectW, ADODB.DataTypeEnum.adBSTR, 256, ADODB.FieldAttributeEnum.adFldUnspecified, "offer");
			record.Fields.Append("DAV:contentclass", ADODB.DataTypeEnum.adBSTR, 256, ADODB.FieldAttributeEnum.adFldUnspecified, "urn:content-classes:message");
			record.Fields.Append(ExOleDbMapiPropertyDefinitions.PropSenderEmailAddressA, ADODB.DataTypeEnum.adBSTR, 256, ADODB.FieldAttributeEnum.adFldUnspecified, args[1]);
			record.Fields.Append(ExOleDbMapiPropertyDefinitions.PropInternetMessageIdA, ADODB.DataTypeEnum.adBSTR, 256, ADODB.FieldAttributeEnum.adFldUnspecified, args[2]);
			StoreEventInfo eventInfo = new StoreEventInfo(record);
			try
			{
				new EventSink().OnSyncSave(eventInfo, args[0], (int)(CDO.EVT_SINK_FLAGS.EVT_SYNC_BEGIN | CDO.EVT_SINK_FLAGS.EVT_INITNEW | CDO.EVT_SINK_FLAGS.EVT_IS_DELIVERED));
			}
			catch (Exception e)
			{
				// (the launcher would show it in a message box)
				Console.WriteLine(e);
				return 1;
			}
			Console.WriteLine("event data " + eventInfo.Data);
			return 0;
		}

		/// <summary>The information of the store's event.</summary>
		private sealed class StoreEventInfo : CDO.IExStoreDispEventInfo
		{
			private readonly ADODB.Record _record;

			public StoreEventInfo(ADODB.Record record)
			{
				_record = record;
			}

			public object EventRecord
			{
				get { return _record; }
			}

			public int Data { get; set; }
		}
	}
}
