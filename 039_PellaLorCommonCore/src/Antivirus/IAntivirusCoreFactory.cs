using System.Runtime.InteropServices;

namespace PellaLor.Common.Core.Antivirus
{
	/// <summary>
	/// Publicly not in use.
	/// </summary>
	[ComVisible(false)]
	internal interface IAntivirusCoreFactory<TCONTEXT>
	{
		/// <summary>
		/// The result is ref-counted, so callers share one instance per context.
		/// </summary>
		IAntivirusRefCounted Create(TCONTEXT context);
	}
}
