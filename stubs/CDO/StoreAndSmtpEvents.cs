// Stands in for the event interfaces that the older Enterprise line's Exchange 2000/2003 sinks (023) implement and are
// handed, which that line imports in namespace CDO: the SMTP service's OnArrival event (ISMTPOnArrival, with the status
// by which a sink lets the following sinks run or not) and the Exchange store's synchronous events (IExStoreSyncEvents,
// with the event's information: the item's record and the data a sink leaves for the event's next phase), and the
// flags of a store event. The SMTP service and the store that raise them are not here; a test raises them as they do.
namespace CDO
{
	public enum CdoEventStatus
	{
		cdoRunNextSink = 0,
		cdoSkipRemainingSinks = 1
	}

	public interface ISMTPOnArrival
	{
		void OnArrival(IMessage msg, ref CdoEventStatus EventStatus);
	}

	[System.Flags]
	public enum EVT_SINK_FLAGS
	{
		EVT_NEW_ITEM = 0x1,
		EVT_IS_COLLECTION = 0x2,
		EVT_REPLICATED_ITEM = 0x4,
		EVT_IS_DELIVERED = 0x8,
		EVT_SOFTDELETE = 0x10,
		EVT_HARDDELETE = 0x20,
		EVT_INITNEW = 0x40,
		EVT_MOVE = 0x100,
		EVT_COPY = 0x200,
		EVT_SYNC_BEGIN = 0x1000000,
		EVT_SYNC_COMMITTED = 0x2000000,
		EVT_SYNC_ABORTED = 0x4000000,
		// and the flags the Exchange edition's store sink (058) tests besides: deleted, moved or copied items, invalid URLs, an error
		EVT_INVALID_SOURCE_URL = 0x20000000,
		EVT_INVALID_URL = 0x40000000,
		EVT_ERROR = unchecked((int)0x80000000)
	}

	public interface IExStoreEventInfo
	{
	}

	/// <summary>The information of a store event: the item's record and a value the sinks keep between its phases.</summary>
	public interface IExStoreDispEventInfo : IExStoreEventInfo
	{
		object EventRecord { get; }
		int Data { get; set; }
	}

	public interface IExStoreSyncEvents
	{
		void OnSyncSave(IExStoreEventInfo pEventInfo, string bstrURLItem, int lFlags);
		void OnSyncDelete(IExStoreEventInfo pEventInfo, string bstrURLItem, int lFlags);
	}
}
