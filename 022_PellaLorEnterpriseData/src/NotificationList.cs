using System;
using System.Data;
using System.Runtime.Serialization;

namespace PellaLor.Enterprise.Data
{
	/// <summary>
	/// The notification settings the engine's administration hands the administration site (IAdminInteraction's
	/// GetNotificationSettings/SetNotificationSettings). Its typed tables come from a schema that is not in the tree and no
	/// class of the line reads them, so it is a plain data set of the tables the engine fills.
	/// </summary>
	[Serializable]
	public class NotificationList : DataSet
	{
		public NotificationList()
		{
			DataSetName = "NotificationList";
		}

		protected NotificationList(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
