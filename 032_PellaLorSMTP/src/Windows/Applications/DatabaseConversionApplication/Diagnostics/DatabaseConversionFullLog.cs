namespace PellaLor.SMTP.Windows.Applications.DatabaseConversionApplication.Diagnostics
{
	using System;
	using System.IO;

	using PellaLor.Common;
	using PellaLor.Common.Datatypes;
	using PellaLor.Common.Diagnostics;
	using PellaLor.Common.IO;

	/// <summary>
	/// Singleton implementation for the database conversion log. Class that defines the overall object for re-using the log writer through out the application.
	/// </summary>
	public sealed class DatabaseConversionFullLog : ISingleton, IDisposable
	{
		#region Attributes

		private readonly FileLogger _dataLogger;

		#endregion Attributes

		#region Singleton methods

		/// <summary>
		/// Empty constructor.
		/// </summary>
		public DatabaseConversionFullLog()
		{
			// Log files go to an "OOP" subfolder of the configured log path, each named with the
			// DatabaseConversion_ prefix set below.
			_dataLogger = new FileLogger(Path.Combine(Configuration.LogPath, "OOP"));
			_dataLogger.FilePrefix = "DatabaseConversion_";
		}

		/// <summary>
		/// Defines the dispose strategy for the object.
		/// </summary>
		public SingletonDisposeStrategyEnum DisposeStrategy
		{
			get
			{
				// Disposal is tied to application exit, so this one logger serves the whole
				// conversion run.
				return SingletonDisposeStrategyEnum.OnApplicationExit;
			}
		}

		/// <summary>
		/// Gets the data logger.
		/// </summary>
		public FileLogger DataLogger
		{
			get
			{
				return _dataLogger;
			}
		}

		/// <summary>
		/// Dispose method.
		/// </summary>
		public void Dispose()
		{}

		#endregion Singleton methods
	}
}
