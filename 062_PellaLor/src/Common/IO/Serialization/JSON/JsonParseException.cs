using System;
using System.Runtime.Serialization;

namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// Thrown by the <see cref="JsonReader"/> when the text is not well-formed JSON.
	/// </summary>
	[Serializable]
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class JsonParseException : FormatException
	{
		private readonly int _position;

		/// <summary>
		/// Initializes a new instance for an error at the given character position.
		/// </summary>
		/// <param name="message">What is wrong.</param>
		/// <param name="position">Zero-based character position in the JSON text.</param>
		public JsonParseException(string message, int position)
			: base(string.Format("{0} (at character {1})", message, position))
		{
			_position = position;
		}

		private JsonParseException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			_position = info.GetInt32("Position");
		}

		/// <summary>
		/// Zero-based character position of the error in the JSON text.
		/// </summary>
		public int Position
		{
			get { return _position; }
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Position", _position);
		}
	}
}
