using System;

namespace PellaLor.SMTP.Administration.Controls.Data
{
	/// <summary>
	/// The data fields of the user group grid's columns: the properties of the user groups it shows (IUsergroup).
	/// </summary>
	internal static class DataGridUsergroupColumns
	{
		internal const string UsergroupID = "UsergroupID";
		internal const string Name = "Name";
		internal const string CompanyName = "CompanyName";
	}
}
