#region Using Directives
using System;
#endregion

namespace PellaLor.Enterprise.Web.Controls
{
	/// <summary>
	///	Event argument passed with DynamicControlEventHandler
	///	when a dialog handles its dynamic controls.
	/// </summary>
	[Serializable]
	public class DynamicControlEventArgs : EventArgs
	{
	}
}
