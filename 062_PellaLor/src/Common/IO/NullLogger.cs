using System;

namespace PellaLor.Common.IO
{
	/// <summary>
	/// NullLogger
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class NullLogger : ILogger, IDisposable
	{
		/// <summary>
		/// LogData
		/// </summary>
		/// <param name="line">Line.</param>
		public void LogData(string line)
		{
			// dummy function for logdata without having to cast the object to ILogger
		}

		/// <summary>
		/// IDisposable.Dispose implementation.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
