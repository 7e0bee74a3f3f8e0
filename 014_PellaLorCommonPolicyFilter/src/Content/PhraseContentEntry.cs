/*
 * Holds one filter phrase as the user typed it, together with a copy that
 * Functions.SanitizeHtmlString has cleaned of HTML. It carries both strings through binary and
 * JSON serialization, cloning and the filter result cache key. The plain copy is computed only in
 * the OriginalString setter. Serialization, deserialization and cloning store both fields exactly
 * as they are.
 */
namespace PellaLor.Common.Policy.Filter.Content
{
	using System;
	using System.IO;
	using System.Runtime.Serialization;
	
	using PellaLor.Common.IO.Serialization;
	using PellaLor.Common.IO.Serialization.JSON;
	using PellaLor.Common.Data;
	using PellaLor.Common.Plugin.v1.Client.Filter;

	[Serializable]
	public sealed class PhraseContentEntry :
		Settings,
		IMailFilterProcessingResultCacheKeyBuilderParticipant,
		IJSONSerializableObject, ICloneable<PhraseContentEntry>
	{
		#region ---- Construction ----

		public
			PhraseContentEntry()
		{
		}

		PhraseContentEntry(PhraseContentEntry clone)
			: this()
		{
			// Copies the fields directly instead of going through OriginalString, so the stored
			// plain string, even a null one, is kept without sanitizing it again.
			this._originalString = clone._originalString;
			this._plainString = clone._plainString;
		}

		internal PhraseContentEntry(string originalString)
		{
			this.OriginalString = originalString;
		}

		#endregion

		#region ---- Serialization ----

		PhraseContentEntry(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
		{
			switch (version)
			{
				// Only format version 1 is read; any other version leaves both fields at their
				// initial empty strings.
				case 0x00000001:
					this._originalString = reader.ReadString(string.Empty);
					this._plainString = reader.ReadString(string.Empty);
					break;
			}
		}

		/// <summary>
		/// Writes the two strings in the order DeserializeObjectDataCallback reads them. Adding or
		/// reordering fields needs a new VERSION and a matching case there.
		/// </summary>
		public override void SerializeObjectDataCallback(SerializationWriter writer)
		{
			((BinaryWriter) writer).Write(this._originalString);
			((BinaryWriter) writer).Write(this._plainString);
		}

		private const uint VERSION = 0x00000001;

		public override uint Version
		{
			get { return VERSION; }
		}

		#endregion

		#region ---- IJSONSerializableObject interface implementation ----

		public void JsonSerialize(JsonWriter writer)
		{
			writer.Serialize(
				writer.CreateAttributeSerializer("Original", this._originalString, true),
				writer.CreateAttributeSerializer("Plain", this._plainString, true)
				);
		}

		public void JsonDeserialize(JsonReader reader)
		{
			reader.Deserialize(
				reader.CreateAttributeDeserializer("Original", v => this._originalString = v, string.Empty, true),
				reader.CreateAttributeDeserializer("Plain", v => this._plainString = v, string.Empty, true)
				);
		}

		#endregion

		public string OriginalString
		{
			get { return this._originalString; }
			set
			{
				this._originalString = value;
				// The sanitized result is stored only when it differs from the input: for example
				// "hello" sanitizes to "hello", so PlainString becomes null, while any changed
				// result is kept.
				this._plainString = Functions.SanitizeHtmlString(value);
				if (this._originalString.Equals(this._plainString)) this._plainString = null;
			}
		}

		public string PlainString
		{
			get { return this._plainString; }
		}

		public void AddProcessingResultCacheKeyMemberVariables(MailFilterProcessingResultCacheKeyBuilder cacheKeyBuilder)
		{
			// Both strings go into the key, so two entries that differ only in their plain form
			// give different cache keys.
			cacheKeyBuilder.Append(this._originalString);
			cacheKeyBuilder.Append(this._plainString);
		}

		public PhraseContentEntry Clone()
		{
			return new PhraseContentEntry(this);
		}

		/// <summary>
		/// A null PlainString is accepted, since the setter uses null to mean "same as the
		/// original".
		/// </summary>
		internal bool Validate()
		{
			return this._originalString != null;
		}

		private string _originalString = string.Empty;
		private string _plainString = string.Empty;
	}
}
