using System.Runtime.InteropServices;

using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Core.Antivirus
{
	/// <summary>
	/// Publicly not in use.<BR/>
	/// An antivirus engine instance that is shared by reference count: AntivirusCore hands the one
	/// instance out, adding a reference for each caller, and each Dispose releases one.
	/// </summary>
	[ComVisible(false)]
	internal interface IAntivirusRefCounted : IAntivirus, IReferenceCounter
	{
	}
}
