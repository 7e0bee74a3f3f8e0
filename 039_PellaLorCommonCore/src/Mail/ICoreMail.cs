using System;
using System.Runtime.InteropServices;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Core.Mail
{
	/// <summary>
	/// Publicly not in use.<BR/>
	/// Extension of Core C-like interface, for MailScan itnerface. Most functions available internal and not exported from DLL.
	/// </summary>
	[ComVisible(false)]
	public interface ICoreMail: IPluginMail, IMail, ICoreSession
	{
		/// <summary>
		/// Check that AA has session already
		/// </summary>
		bool IsScanningEngineInitialized { get; }
	}

	///<summary>Public interface for representing Core session</summary>
	[ComVisible(false)]
	public interface ICoreSession
	{
		///<summary>Checks whether a Scanning engine handle is required to be acquired.</summary>
		///<value>Boolean value indicating whether an engine handle is required.</value>
		bool ScanningEngineHandleValid { get; }

		///<summary>Gets or sets account ID for Scanning engine settings. Value "0" indicates that no account ID is supplied.
		///</summary>
		///<value>Unsigned 64 bit integer value containing account ID.</value>
		ulong ScanningEngineAccountID { get; set; }

		///<summary>Gets or sets account password for Scanning engine settings.</summary>
		///<value>String value containing account password.</value>
		string ScanningEngineSecretPassword { get; set; }

		///<summary>Gets handle ID of Scanning engine session.</summary>
		///<value>Unsigned 32 bit integer value containing handle ID.</value>
		uint ScanningEngineHandle { get; }

		///<summary>Releases a Scanning engine handle.</summary>
		void ReleaseScanningEngineHandle();

		///<summary>Releases Scanning engine context (releases all handles).</summary>
		void ReleaseScanningEngineContext();
	}
}
