using System;
using System.Data;
using System.Runtime.Serialization;

namespace PellaLor.Enterprise.Data
{
	/// <summary>
	/// The Active Directory groups the engine's administration hands the administration site (IAdminInteraction's
	/// GetActiveDirectoryGroups/SetActiveDirectoryGroups). Its typed tables come from a schema that is not in the tree and no
	/// class of the line reads them, so it is a plain data set of the tables the engine fills.
	/// </summary>
	[Serializable]
	public class ADGroupList : DataSet
	{
		public ADGroupList()
		{
			DataSetName = "ADGroupList";
		}

		protected ADGroupList(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
