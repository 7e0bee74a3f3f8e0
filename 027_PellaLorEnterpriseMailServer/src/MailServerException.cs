using System;

namespace PellaLor.Enterprise.MailServer
{
	/// <summary>
	/// An error of the mail server connector, named by the module GUID of the connector that raises it (the sink
	/// registration errors derive from it).
	/// </summary>
	public class MailServerException : ModuleException
	{
		public MailServerException(Guid moduleGuid, string message) : base(moduleGuid, message)
		{
		}

		public MailServerException(Guid moduleGuid, string message, Exception innerException) : base(moduleGuid, message, innerException)
		{
		}
	}
}
