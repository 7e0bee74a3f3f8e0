using System;

namespace PellaLor.Common
{
	#region ModuleException
	/// <summary>
	/// Exception class for common support.
	/// </summary>
	public class ModuleException : ApplicationException
	{
		/// <summary>
		/// This Constructor is used to instantiate 
		/// this class with specified message.
		/// </summary>
		/// <param name="moduleGuid">guid of module</param>
		public ModuleException (Guid moduleGuid)
			: base(moduleGuid.ToString("D"))
		{
		}

		/// <summary>
		/// This Constructor is used to instantiate 
		/// this class with specified message.
		/// </summary>
		/// <param name="moduleGuid">guid of module</param>
		/// <param name="message">exception message</param>
		public ModuleException (Guid moduleGuid, string message)
			: base(moduleGuid.ToString("D") + ": " + message)
		{
		}

		/// <summary>
		/// This Constructor is used to instantiate 
		/// this class with specified message.
		/// </summary>
		/// <param name="moduleGuid">guid of module</param>
		/// <param name="message">exception message</param>
		/// <param name="innerException"></param>
		public ModuleException (Guid moduleGuid, string message, Exception innerException)
			: base(moduleGuid.ToString("D") + ": " + message, innerException)
		{
		}
	}
	#endregion
}
