using System;
using System.Data;
using System.Runtime.Serialization;

namespace PellaLor.Enterprise.Data
{
	/// <summary>
	/// The installation details the engine's administration hands the administration site, the base of
	/// InstallationDetailsEx (IAdminInteraction.GetInstallationDetails). Its typed tables come from a schema that is not in the
	/// tree and no class of the line reads them, so it is a plain data set of the tables the engine fills.
	/// </summary>
	[Serializable]
	public class InstallationDetails : DataSet
	{
		public InstallationDetails()
		{
			DataSetName = "InstallationDetails";
		}

		protected InstallationDetails(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
