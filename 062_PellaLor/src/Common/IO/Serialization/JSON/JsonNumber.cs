namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// A number read from JSON text, kept as written so that it is parsed exactly into the type
	/// the reader asks for.
	/// </summary>
	internal sealed class JsonNumber
	{
		private readonly string _text;

		internal JsonNumber(string text)
		{
			_text = text;
		}

		/// <summary>
		/// The number as it stands in the JSON text.
		/// </summary>
		internal string Text
		{
			get { return _text; }
		}

		public override string ToString()
		{
			return _text;
		}
	}
}
