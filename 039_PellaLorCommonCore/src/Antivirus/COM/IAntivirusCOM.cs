/*
 * COM dispatch interface through which a separate server process exposes the antivirus engine.
 * Handles travel as long and scan settings as byte, where IAntivirus uses IntPtr and enums. A
 * handle from GetScanHandle is passed to Scan and later to ReleaseHandle.
 */
using System;
using System.Runtime.InteropServices;
using PellaLor.Common.Core.Antivirus;
using PellaLor.Common.Diagnostics;

namespace PellaLor.Common.Core.Antivirus.COM
{
	/// <summary>
	/// Interface representing Antivirus COM Server.
	/// </summary>
	[GuidAttribute("34ECA3E7-D116-4F25-B67D-03AC27DA3FC6")]
	[ComVisible(true),
	InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IAntivirusCOM
	{
		/// <summary>
		/// Sets the parent process ID.
		/// </summary>
		/// <param name="parentProcessID"></param>
		/// <param name="comServerProcessID"></param>
		void SetParentProcessID(int parentProcessID, out int comServerProcessID);

		bool GetScanHandle(bool detectSpyware, bool detectViruses, byte scanType, byte heuristicLevel, out long scannerHandle);

		bool ReleaseHandle(long scannerHandle);

		/// <summary>
		/// The buffer is marshalled as an array whose element count comes from length, and
		/// infectionInfo returns as a wide string.
		/// </summary>
		bool Scan
		(
			[In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] buffer,
			[In] uint length,
			[In] long scannerHandle,
			[Out, MarshalAs(UnmanagedType.LPWStr)] out string infectionInfo
		);

		bool GetEngineInformation(out string engineVersion, out string definitionVersion, out DateTime definitionDate);

		bool UpdateDefinitions(bool automaticUpdate);

		bool UpdateDefinitionsGetEngineInformation(bool automaticUpdate, out string engineVersion, out string definitionVersion, out DateTime definitionDate);

		void Dispose();
	}
}
