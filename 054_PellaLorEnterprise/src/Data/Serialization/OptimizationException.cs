using System;

namespace PellaLor.Enterprise.Data.Serialization
{
	/// <summary>
	/// Exception raised when an optimization fails.
	/// </summary>
	public class OptimizationException : Exception
	{
		/// <summary>
		/// Carries only a message, with no inner exception.
		/// </summary>
		public OptimizationException(string message) : base(message)
		{
		}
	}
}
