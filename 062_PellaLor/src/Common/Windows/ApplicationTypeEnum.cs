using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Windows
{
	/// <summary>
	/// アプリケーションのタイプ
	/// </summary>
	[ComVisible(false)]
	[Flags()]
	public enum ApplicationTypeEnum : byte
	{
		/// <summary>
		/// Windows アプリケーション
		/// </summary>
		WindowsApplication = 1 << 0,

		/// <summary>
		/// コンソール アプリケーション
		/// </summary>
		ConsoleApplication = 1 << 1,

		/// <summary>
		/// Windows Forms アプリケーション
		/// </summary>
		WindowsFormsApplication = 1 << 2,

		/// <summary>
		/// Windows Forms components need a single-threaded apartment, so the launcher runs such an
		/// application on an STA thread.
		/// </summary>
		WindowsUIComponentRequired = WindowsFormsApplication,

		// The names under which the product's tools give their kind: a form (or a tool that shows
		// windows) is a Windows Forms application, a tool without windows a console application.

		/// <summary>A console tool that shows a window (the antivirus definition updater).</summary>
		CommandLineApplication = ConsoleApplication | WindowsFormsApplication,
		/// <summary>A console tool that shows a window.</summary>
		Mixed = ConsoleApplication | WindowsFormsApplication,
		/// <summary>A console tool.</summary>
		Console = ConsoleApplication,
		/// <summary>A console tool.</summary>
		Interactive = ConsoleApplication,
		/// <summary>A console tool.</summary>
		ManagementApplication = ConsoleApplication,
		/// <summary>A windowed tool.</summary>
		GUI = WindowsApplication | WindowsFormsApplication,
		/// <summary>A windowed tool.</summary>
		Gui = GUI,
		/// <summary>A windowed tool.</summary>
		GUIApplication = GUI,
		/// <summary>A windowed tool.</summary>
		Windows = GUI,
		/// <summary>A windowed tool.</summary>
		WindowsClientOnly = GUI,
		/// <summary>A windowed tool (apartment threaded).</summary>
		ApartmentThreaded = GUI,
		/// <summary>A windowed tool (apartment threaded).</summary>
		AT = GUI,
		/// <summary>A windowed tool.</summary>
		BuiltInTasks = GUI,
		/// <summary>A windowed tool.</summary>
		Utility = GUI,
		/// <summary>A windowed tool.</summary>
		Other = GUI,
		/// <summary>A windowed tool.</summary>
		Diagnostics = GUI,
		/// <summary>A windowed tool.</summary>
		SystemDiagnostics = GUI,
		/// <summary>A windowed tool.</summary>
		ConnectivityTest = GUI,
		/// <summary>A windowed tool.</summary>
		ConfigurationApplication = GUI,
		/// <summary>A windowed tool.</summary>
		WebserverConfiguration = GUI,
		/// <summary>A windowed tool.</summary>
		ContentEmailEditor = GUI,
		/// <summary>A windowed tool.</summary>
		EmailBrowser = GUI,
		/// <summary>A windowed tool.</summary>
		OpenAdministrationModule = GUI,
		/// <summary>A windowed tool (the Mail Gateway's web service security configuration).</summary>
		AT_WindowsApplication = GUI
	}
}
