using System;
using System.Data;
using System.Runtime.Serialization;

namespace PellaLor.Common.Data.Schemas
{
	/// <summary>
	/// The Active Directory groups the administration service hands the web administration
	/// (IAdminInteraction.GetActiveDirectoryGroups); the SMTP edition's ADGroupListEx derives from it. Its typed tables
	/// come from a schema that the product does not hold, so it is a plain data set of the tables the service fills.
	/// </summary>
	[Serializable]
	public class ADGroupList : DataSet
	{
		#region Construction

		public ADGroupList()
		{
		}

		protected ADGroupList(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion
	}
}
