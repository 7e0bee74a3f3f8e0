using System;

namespace PellaLor.Common.IO.Compression.Zip
{
	/// <summary>
	/// SharpZipBaseException is used to indicate some fatal error
	/// ala stack overflow etc.
	/// </summary>
	///
	/// <remarks>Interestingly we are not deriving from SystemException here
	/// as we are expecting to be used as a last resort where the custom exceptions
	/// aren't sufficient.</remarks>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class SharpZipBaseException : ApplicationException
	{
		/// <summary>
		/// Initialise a new instance of SharpZipBaseException.
		/// </summary>
		public SharpZipBaseException()
		{
		}

		/// <summary>
		/// Initialise a new instance of SharpZipBaseException with its message string.
		/// </summary>
		/// <param name="msg">A <see cref="string"/> that describes the error.</param>
		public SharpZipBaseException(string msg) : base(msg)
		{
		}
	}
}
