using System;
using System.Runtime.Serialization;

namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// Thrown by the <see cref="JsonReader"/> when a JSON value cannot be turned into the type
	/// asked for.
	/// </summary>
	[Serializable]
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class JsonDeserializationException : Exception
	{
		/// <summary>
		/// Initializes a new instance with a message.
		/// </summary>
		/// <param name="message">What could not be read.</param>
		public JsonDeserializationException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance with a message and the exception that caused it.
		/// </summary>
		/// <param name="message">What could not be read.</param>
		/// <param name="innerException">The cause.</param>
		public JsonDeserializationException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		private JsonDeserializationException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
