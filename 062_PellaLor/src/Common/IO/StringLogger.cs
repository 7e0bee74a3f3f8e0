using System;
using System.Text;

namespace PellaLor.Common.IO
{
	/// <summary>
	/// StringLogger: keeps the lines it is given in memory, one after the other, until they are
	/// taken with GetData or dropped with Clear. The logs' queue workers write from their threads.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class StringLogger : ILogger, IDisposable
	{
		readonly StringBuilder _data = new StringBuilder();

		/// <summary>
		/// LogData
		/// </summary>
		/// <param name="line">Line.</param>
		public void LogData(string line)
		{
			lock (_data)
				_data.AppendLine(line);
		}

		/// <summary>
		/// The lines logged since the last Clear.
		/// </summary>
		public string GetData()
		{
			lock (_data)
				return _data.ToString();
		}

		/// <summary>
		/// Drops the lines logged so far.
		/// </summary>
		public void Clear()
		{
			lock (_data)
				_data.Length = 0;
		}

		/// <summary>
		/// IDisposable.Dispose implementation.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
