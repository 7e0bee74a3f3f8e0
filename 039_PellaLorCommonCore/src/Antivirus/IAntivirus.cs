using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Core.Antivirus
{
	/// <summary>
	/// Publicly not in use.<BR/>
	/// Represents an antivirus engine instance.
	/// </summary>
	[ComVisible(false)]
	public interface IAntivirus : IDisposable
	{
		/// <summary>
		/// Prepares the engine for scanning.
		/// </summary>
		void PrepareScan();

		/// <summary>
		/// Finishes the scanning.
		/// </summary>
		void FinishScan();

		/// <summary>
		/// Acquires a scanner handle.
		/// </summary>
		bool GetScanHandle(bool detectSpyware, bool detectViruses, AntivirusCore.AVE_Scan_type_t scanType, AntivirusCore.AVE_Heu_level_t heuristicLevel, out IntPtr scannerHandle);

		/// <summary>
		/// Releases a scanner handle.
		/// </summary>
		bool ReleaseHandle(IntPtr scannerHandle);

		/// <summary>
		/// Scans a buffer with the given scanner handle.
		/// </summary>
		bool Scan(byte[] buffer, uint length, IntPtr scannerHandle, out string infectionInfo);

		/// <summary>
		/// Gets engine and definition information.
		/// </summary>
		bool GetEngineInformation(out string engineVersion, out string definitionVersion, out DateTime definitionDate);

		/// <summary>
		/// Updates the antivirus definitions.
		/// </summary>
		bool UpdateDefinitions(bool automaticUpdate);

		/// <summary>
		/// Updates the antivirus definitions and gets engine and definition information.
		/// </summary>
		bool UpdateDefinitionsGetEngineInformation(bool automaticUpdate, out string engineVersion, out string definitionVersion, out DateTime definitionDate);
	}
}
