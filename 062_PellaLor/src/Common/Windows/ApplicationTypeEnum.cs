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
		WindowsUIComponentRequired = WindowsFormsApplication
	}
}
