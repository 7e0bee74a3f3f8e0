/*
 * Supplies the attribution text for the FreeImage library as an IExternalLicense, with two
 * sentences joined by a |BR| marker.
 */
using System.Runtime.InteropServices;
using PellaLor.Common.Resources;

namespace PellaLor.Common.Core
{
	[ComVisible( false )]
	public struct FreeImageExternalLicense : IExternalLicense
	{
		#region IExternalLicense

		public string LicenseText
		{
			get { return "This product uses the FreeImage open source image library" + "|BR|" + "FreeImage is licensed under the FreeImage Public License (FIPL) version 1.0"; }
		}

		#endregion
	}
}
