using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Core.Antivirus
{
	/// <summary>
	/// Publicly not in use.<BR/>
	/// Represents a callback class that is used when core creates new definitions.
	/// </summary>
	[ComVisible(false)]
	internal interface IAntivirusCoreDefinitionDateHandler
	{
		/// <summary>
		/// Sets the antivirus definition date in an indivual implementation specific way. Used by Core component internally.
		/// </summary>
		/// <param name="definitionDate"></param>
		void SetAntivirusDefinitionDate(DateTime definitionDate);

		/// <summary>
		/// Gets the antivirus definition date in an indivual implementation specific way. Used by Core component internally.
		/// </summary>
		/// <returns></returns>
		DateTime GetAntivirusDefinitionDate();
	}
}
