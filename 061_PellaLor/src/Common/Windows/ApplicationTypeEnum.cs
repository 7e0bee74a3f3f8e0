using System;
using System.Runtime.InteropServices;


namespace PellaLor.Common.Windows
{
	/// <summary>
	/// The available application types
	/// </summary>
	[ComVisible(false)]
	[Flags()]
	public enum ApplicationTypeEnum : byte
	{
		/// <summary>
		/// A Windows application using WinAPI
		/// </summary>
		WindowsApplication = 1,
		/// <summary>
		/// A CLI application - a Console application
		/// </summary>
		ConsoleApplication = 2,
		/// <summary>
		/// A Windows Forms based application
		/// </summary>
		WindowsFormsApplication = 4,
	}
}
