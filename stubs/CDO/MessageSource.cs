// Stands in for the source of a CDO for Exchange message (its IDataSource) and its body parts, which the older Enterprise
// line (027's store messages, 023's SMTP sink) binds to an item of the Exchange store, to an ADO record or to the file
// of the SMTP service. The store and its OLE DB provider are not here: a message opens from no store item and no
// closed record; one that was opened from nothing (as a sink's message stands) saves its changes where it is.
using ADODB;

namespace CDO
{
	public interface IBodyParts
	{
		int Count { get; }
		void DeleteAll();
	}

	public interface IBodyPart
	{
		IBodyParts BodyParts { get; }
	}

	public class BodyPart : IBodyPart, IBodyParts
	{
		private int _count;

		public IBodyParts BodyParts
		{
			get { return this; }
		}

		public int Count
		{
			get { return _count; }
		}

		public void DeleteAll()
		{
			_count = 0;
		}
	}

	public class MessageDataSource : IDataSource
	{
		public void Open(string SourceURL, object ActiveConnection, ConnectModeEnum Mode, RecordCreateOptionsEnum CreateOptions, RecordOpenOptionsEnum Options, string UserName, string Password)
		{
			// the item's record is opened through the store's connection, which cannot open here
			new Record().Open(SourceURL, ActiveConnection, Mode, CreateOptions, Options, UserName, Password);
		}

		public void OpenObject(object Source, string InterfaceName)
		{
			Record record = Source as Record;
			if (record == null || record.State == ObjectStateEnum.adStateClosed)
			{
				throw new System.Runtime.InteropServices.COMException("Operation is not allowed when the object is closed.", unchecked((int)0x800A0E78));
			}
		}

		/// <summary>The message stands where it is (in memory, as the SMTP service hands it to a sink): nothing to write back.</summary>
		public void Save()
		{
		}
	}
}
