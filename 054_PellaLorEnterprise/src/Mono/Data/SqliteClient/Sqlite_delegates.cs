namespace Mono.Data.SqliteClient 
{
	using System.Data.Common;
	
	/// <summary>
	/// The SqliteRowUpdatedEventHandler type represents a method that handles 
	/// the RowUpdated event of a DataAdapter
	/// </summary>
	public delegate void SqliteRowUpdatedEventHandler(object sender, RowUpdatedEventArgs e);                                              
                                              
	/// <summary> 
	/// The SqliteRowUpdatingEventHandler type represents a method that
	/// handles the RowUpdating event of a DataAdapter 
	/// </summary> 
	public delegate void SqliteRowUpdatingEventHandler(object sender, RowUpdatingEventArgs e);                                              
}
