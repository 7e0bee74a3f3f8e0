using System;
using System.IO;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO;

namespace PellaLor.MailGateway.Windows.Applications.DatabaseConversionApplication.Diagnostics
{
	/// <summary>
	/// Holds the single FileLogger that both conversion logs write to. Files go under the OOP
	/// folder of the log path with the prefix DatabaseConversion_.
	/// </summary>
	public sealed class DatabaseConversionFullLog : ISingleton
	{
		/// <summary>
		/// This object is used to perform the actual logging.
		/// </summary>
		private readonly FileLogger _dataLogger;

        public DatabaseConversionFullLog()
		{
			_dataLogger = new FileLogger(Path.Combine(Common.Configuration.LogPath, "OOP"));
			_dataLogger.FilePrefix = "DatabaseConversion_";
		}

		#region ISingleton Members

		public SingletonDisposeStrategyEnum DisposeStrategy
		{
			get { return SingletonDisposeStrategyEnum.NoReferences; }
		}
		#endregion

		#region DataMaintenance

		/// <summary>
		/// This method is used to retrieve the object performing the data logging.
		/// </summary>
		public FileLogger DataLogger
		{
			get { return this._dataLogger; }
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Nothing is released here. The FileLogger is not disposed by this class.
		/// </summary>
		public void Dispose()
		{
		}

		#endregion
	}

}
