namespace PellaLor.Enterprise.UserDirectory
{
	/// <summary>
	/// Summary for IGroupDirectory.
	/// </summary>
	public interface IGroupDirectory : IModule, ICaching, IConfigurable
	{
		IGroup[] AllGroups{get;set;}
		/// <summary>
		/// Look up a single group by the same UniqueID that IGroup exposes.
		/// </summary>
		IGroup GetGroupFromUniqueID(string uniqueID);
	}
}
