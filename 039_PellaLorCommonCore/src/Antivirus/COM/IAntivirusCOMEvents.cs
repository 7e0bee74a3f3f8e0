using System;
using System.Runtime.InteropServices;
using PellaLor.Common.Diagnostics;

namespace PellaLor.Common.Core.Antivirus.COM
{
	/// <summary>
	/// Public by no means: you have no acces to this interface, since Antivirus COM makes callbacks with it
	/// </summary>
	[ComVisible(true),
	InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IAntivirusCOMEvents
	{
		/// <summary>
		/// Callers bind by these DispIds through IDispatch, so the numbers must not change.
		/// </summary>
		[DispId(1)]
		void HandleSetAntivirusDefinitionDate(DateTime definitionDate);

		[DispId(2)]
		DateTime HandleGetAntivirusDefinitionDate();

		[DispId(3)]
		void LogException_1(Exception ex, uint exceptionLevel);

		[DispId(4)]
		void LogException_2(string message, uint exceptionLevel);
	}
}
