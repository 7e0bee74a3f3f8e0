#region Using Directives
using System;
#endregion

namespace PellaLor.Enterprise.Web.Controls
{
	/// <summary>
	///	Event argument for event passed
	///	when DialogWindow closes.
	/// </summary>
	public class DialogResultEventArgs : EventArgs
	{
		private string results;

		public DialogResultEventArgs(string results)
		{
			// Results returns this string exactly as passed, null included.
			this.results = results;
		}
		
		/// <summary>
		/// Result string
		/// </summary>
		public string Results
		{
			get{ return results;}
		}

	}
}
