/*
 * Writes text lines to a file, creating its folder if missing and flushing after each line. If
 * opening fails, or after Dispose, the writer is null and writes are silently dropped.
 */
using System;
using System.IO;
using System.Text;

namespace PellaLor.Enterprise.Tools.IO
{
	public class FileLogger : IDisposable
	{
		private StreamWriter _sw = null;
		private bool _disposed = false;

		private FileLogger()
		{
		}

		~FileLogger()
		{
		}

		public FileLogger(string filepath)
		{
			try
			{
				FileInfo fileinfo = new FileInfo (filepath);
				if (!Directory.Exists (fileinfo.DirectoryName))
				{
					Directory.CreateDirectory (fileinfo.DirectoryName);
				}
				
				// Replaces any existing file and writes ASCII through a 1024-byte buffer.
				_sw = new StreamWriter (filepath, false, Encoding.ASCII, 1024);
			}//try
			catch (Exception)
			{}//catch
		}

		public void Write (string txt)
		{
			if (_sw != null)
			{
				_sw.WriteLine (txt);
				_sw.Flush ();
			}//if
		}


		public void Dispose ()
		{
			if (!_disposed)
			{
				// Set first so a repeated Dispose call does nothing.
				_disposed = true;

				if (_sw != null)
				{
					_sw.Flush ();
					_sw.Close ();
					_sw = null;
				}//if
			}//if
		}

	}//class
}//ns
