/*
 * Holds one whitelisted attachment: its bytes, an MD5 digest computed whenever the bytes are
 * assigned, its file name, its MIME type and a displayable flag derived from that MIME type.
 * Equals and GetHashCode look only at the digest, so file name and MIME type play no part in
 * equality. The entry is carried through versioned binary serialization, JSON, cloning and the
 * filter result cache key.
 */
namespace PellaLor.Common.Policy.Filter.Content
{
	using System;
	using System.IO;

	using System.Security.Cryptography;
	using System.Runtime.Serialization;

	using PellaLor.Common.IO.Serialization;
	using PellaLor.Common.IO.Serialization.JSON;
	using PellaLor.Common.Data;
	using PellaLor.Common.Net.Http;
	using PellaLor.Common.Plugin.v1.Client.Filter;

	[Serializable]
	public sealed class WhitelistAttachmentContentEntry :
		Settings,
		IMailFilterProcessingResultCacheKeyBuilderParticipant,
		IJSONSerializableObject, ICloneable<WhitelistAttachmentContentEntry>
	{
		#region ---- Construction ----

		public
			WhitelistAttachmentContentEntry()
		{
		}

		WhitelistAttachmentContentEntry(WhitelistAttachmentContentEntry clone)
			: this()
		{
			// Assigns the source's array references, so the digest is carried over without hashing
			// the data again.
			this._attachmentData = clone._attachmentData;
			this._attachmentMD5 = clone._attachmentMD5;
			this._attachmentFilename = clone._attachmentFilename;
			this._mimeType = clone._mimeType;
			this._displayable = clone._displayable;
		}

		#endregion

		#region ---- Serialization ----

		WhitelistAttachmentContentEntry(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
		{
			switch (version)
			{
				// Version 2 streams store the displayable flag explicitly after the MIME type.
				case VERSION:
					this._attachmentData = reader.ReadByteArray(null);
					this._attachmentMD5 = reader.ReadByteArray(null);
					this._attachmentFilename = reader.ReadString(string.Empty);
					this._mimeType = reader.ReadString(string.Empty);
					this._displayable = reader.ReadBoolean(false);
					break;

				// Version 1 streams have no flag, so it is derived from the MIME type the same way
				// the MimeType setter does.
				case 0x00000001:
					this._attachmentData = reader.ReadByteArray(null);
					this._attachmentMD5 = reader.ReadByteArray(null);
					this._attachmentFilename = reader.ReadString(string.Empty);
					this._mimeType = reader.ReadString(string.Empty);
					this._displayable = HttpContentTypes.IsDisplayableMimeType(this._mimeType);
					break;
			}
		}

		/// <summary>
		/// The field order must match the VERSION case of DeserializeObjectDataCallback: data,
		/// digest, file name, MIME type, flag.
		/// </summary>
		public override void SerializeObjectDataCallback(SerializationWriter writer)
		{
			writer.Write(this._attachmentData);
			writer.Write(this._attachmentMD5);
			((BinaryWriter) writer).Write(this._attachmentFilename);
			((BinaryWriter) writer).Write(this._mimeType);
			((BinaryWriter) writer).Write(this._displayable);
		}

		/// <summary>
		/// Version 1 data is still readable through its own case in DeserializeObjectDataCallback.
		/// </summary>
		private const uint VERSION = 0x00000002;

		public override uint Version
		{
			get { return VERSION; }
		}

		#endregion

		#region ---- IJSONSerializableObject interface implementation ----

		public void JsonSerialize(JsonWriter writer)
		{
			writer.Serialize(
				writer.CreateAttributeSerializer("Data", this._attachmentData, true),
				writer.CreateAttributeSerializer("MD5", this._attachmentMD5, true),
				writer.CreateAttributeSerializer("Filename", this._attachmentFilename, true),
				writer.CreateAttributeSerializer("MimeType", this._mimeType, true),
				writer.CreateAttributeSerializer("Displayable", this._displayable, true)
				);
		}

		public void JsonDeserialize(JsonReader reader)
		{
			reader.Deserialize(
				reader.CreateAttributeDeserializer("Data", v => this._attachmentData = v, (byte[]) null, true),
				reader.CreateAttributeDeserializer("MD5", v => this._attachmentMD5 = v, (byte[]) null, true),
				reader.CreateAttributeDeserializer("Filename", v => this._attachmentFilename = v, string.Empty, true),
				reader.CreateAttributeDeserializer("MimeType", v => this._mimeType = v, string.Empty, true),
				reader.CreateAttributeDeserializer("Displayable", v => this._displayable = v, false, true)
				);
		}

		#endregion

		public string MimeType
		{
			get { return this._mimeType; }
			// Keeps Displayable in step with the MIME type. Displayable has no setter, so outside
			// deserialization and cloning this is the only way to change it.
			set
			{
				this._mimeType = value;
				this._displayable = HttpContentTypes.IsDisplayableMimeType(this._mimeType);
			}
		}

		public string AttachmentFilename
		{
			get { return this._attachmentFilename; }
			set { this._attachmentFilename = value; }
		}

		public byte[] AttachmentData
		{
			get { return this._attachmentData; }
			// The digest is recomputed on each assignment here, so after setting AttachmentData
			// the MD5 property matches the new bytes.
			set
			{
				this._attachmentData = value;

				MD5CryptoServiceProvider hasher = new MD5CryptoServiceProvider();
				this._attachmentMD5 = hasher.ComputeHash(this._attachmentData);
			}
		}

		public bool Displayable
		{
			get { return this._displayable; }
		}

		public byte[] MD5
		{
			get { return this._attachmentMD5; }
		}

		public override bool Equals(object obj)
		{
			// Entries are equal when BlockCompare accepts their digests; name, MIME type and flag
			// are ignored, which matches GetHashCode.
			if (ReferenceEquals(this, obj)) return true;
			if (obj is WhitelistAttachmentContentEntry)
			{
				if (Functions.BlockCompare(this._attachmentMD5, ((WhitelistAttachmentContentEntry) obj).MD5)) return true;
			}
			return false;
		}

		/// <summary>
		/// Hashes the digest bytes with FNV-1a (offset basis 0x811C9DC5, prime 0x01000193, wrapping
		/// on overflow because of unchecked). It then mixes the bits further with shift-add and
		/// shift-xor steps. Only the digest feeds in, so entries with equal digests get equal
		/// hashes, as Equals requires.
		/// </summary>
		public override int GetHashCode()
		{
			// FNV1a32
			int hash = unchecked((int) 0x811C9DC5);
			for (int i = 0, l = this._attachmentMD5.Length; i != l; i++)
				hash = unchecked((hash ^ this._attachmentMD5[i])*0x01000193);

			hash += hash << 13;
			hash ^= hash >> 7;
			hash += hash << 3;
			hash ^= hash >> 17;
			hash += hash << 5;

			return hash;
		}

		public void AddProcessingResultCacheKeyMemberVariables(MailFilterProcessingResultCacheKeyBuilder cacheKeyBuilder)
		{
			// Every field, including the raw bytes, goes into the key, so a change to any of them
			// changes the cache key.
			cacheKeyBuilder.Append(this._attachmentData);
			cacheKeyBuilder.Append(this._attachmentMD5);
			cacheKeyBuilder.Append(this._attachmentFilename);
			cacheKeyBuilder.Append(this._mimeType);
			cacheKeyBuilder.Append(this._displayable);
		}

		public WhitelistAttachmentContentEntry Clone()
		{
			return new WhitelistAttachmentContentEntry(this);
		}

		internal bool Validate()
		{
			return this._attachmentFilename != null && this._mimeType != null;
		}

		private byte[] _attachmentData;
		private byte[] _attachmentMD5;
		private bool _displayable;
		private string _attachmentFilename = string.Empty;
		private string _mimeType = string.Empty;
	}
}
