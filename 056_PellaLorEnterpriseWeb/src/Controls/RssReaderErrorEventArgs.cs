/*
 * Carries an error message to handlers of a reader error event; since the only constructor takes
 * no arguments, the sender sets Message after creating the instance.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PellaLor.Enterprise.Web.Controls
{
	/// <summary>
	/// This is an event argument for the error event.
	/// </summary>
	public class RssReaderErrorEventArgs : EventArgs
	{
		/// <summary>
		/// This field contains the error message.
		/// </summary>
        private string message;

        /// <summary>
		/// The error message.
		/// </summary>
		public string Message
		{
			get
			{
				return this.message;
			}
			set
			{
                this.message = value;
			}
		}

		#region Constructors
        /// <summary>
		/// Default constructor for the event argument.
		/// </summary>
		public RssReaderErrorEventArgs(){}
		#endregion		
	}
}
