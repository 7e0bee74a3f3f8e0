using ICSharpCode.SharpZipLib;

namespace PellaLor.Enterprise.Tools.IO.Zip
{
	/// <summary>
	///  ZipException represents exceptions specific to Zip classes and code.
	/// </summary>
	public class ZipException : SharpZipBaseException
	{
		/// <summary>
		/// Initialise a new instance of ZipException.
		/// </summary>
		public ZipException()
		{
		}
		
		/// <summary>
		/// Initialise a new instance of ZipException with its message string.
		/// </summary>
		/// <param name="msg">A <see cref="string"/> that describes the error.</param>
		public ZipException(string msg) : base(msg)
		{
		}
	}
}
