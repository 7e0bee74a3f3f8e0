/*
 * Holds a file as a content array, file name and MIME type, with JSON read and write support.
 * FileDataBase keeps these fields and a Validate check that ends by calling the subclass's
 * ValidateContent. BinaryFileData fills the fields from an HttpPostedFile, hashes the bytes with
 * MD5 and records whether the MIME type counts as displayable. The same objects are serialized
 * into upload responses and deserialized from export POST bodies.
 */
#region

using System.Web;
using System.IO;
using System.Security.Cryptography;
using PellaLor.Common.Net.Http;
using PellaLor.Common.IO.Serialization.JSON;

#endregion

namespace PellaLor.Common.Web.WebMethods.Utility.JSON
{
	/// <summary>
	/// Defines the member that a file data type can have.
	/// </summary>
	public abstract class FileDataBase<TDATA> : IJSONSerializableObject
	{
		/// <summary>
		/// Null after the parameterless constructor until JsonDeserialize fills it; Validate treats
		/// null as invalid.
		/// </summary>
		protected TDATA[] _content;
		protected string _filename;
		protected string _mimetype;

		public abstract void JsonSerialize(JsonWriter writer);
		public abstract void JsonDeserialize(JsonReader reader);
		protected abstract bool ValidateContent();

		protected FileDataBase() {}
		protected FileDataBase(TDATA[] content, string filename, string mimetype)
		{
			_content = content;
			_filename = filename;
			_mimetype = mimetype;
		}

		public TDATA[] Content { get { return (_content); } }
		public string Filename { get { return (_filename); } }
		public string MimeType { get { return (_mimetype); } }

		/// <summary>
		/// Validates the content to ensure that is ready for serialization.
		/// </summary>
		/// <returns>True if the content is valid, false otherwise.</returns>
		public bool Validate()
		{
// ReSharper disable CompareNonConstrainedGenericWithNull
			return ((string.IsNullOrEmpty(_filename)==false) && (string.IsNullOrEmpty(_mimetype)==false) && (_content != null) && ValidateContent());
// ReSharper restore CompareNonConstrainedGenericWithNull
		}
	}

	/// <summary>
	/// Defines binary content that has been received from an http input.
	/// </summary>
	public sealed class BinaryFileData : FileDataBase<byte>
	{
		/// <summary>
		/// Computed from the content only in the internal constructor; JsonDeserialize takes the
		/// value as sent.
		/// </summary>
		private byte[] _md5;
		private bool _displayable;

		public BinaryFileData() {}
		/// <summary>
		/// Content must not be null here, since the hash reads _content.Length.
		/// </summary>
		internal BinaryFileData(byte[] content, string filename, string mimetype) : base(content, filename, mimetype)
		{
			_displayable = HttpContentTypes.IsDisplayableMimeType(_mimetype);

			using(HashAlgorithm algorithm = new MD5CryptoServiceProvider())
			{
				_md5 = algorithm.ComputeHash(_content, 0, _content.Length);
			}
		}

		public byte[] MD5 { get { return (_md5); } }
		public bool Displayable { get { return (_displayable); } }

		/// <summary>
		/// Writes Data, MD5, Filename, MimeType and Displayable. JsonDeserialize reads the same
		/// five names, so renaming one side breaks the round trip.
		/// </summary>
		public override void JsonSerialize(JsonWriter writer)
		{
			writer.Serialize(
				writer.CreateAttributeSerializer("Data", _content, true),
				writer.CreateAttributeSerializer("MD5", _md5, true),
				writer.CreateAttributeSerializer("Filename", _filename, true),
				writer.CreateAttributeSerializer("MimeType", _mimetype, true),
				writer.CreateAttributeSerializer("Displayable", _displayable, true));
		}

		public override void JsonDeserialize(JsonReader reader)
		{
			reader.Deserialize(
				reader.CreateAttributeDeserializer("Data", (byte[] v) =>
				{
					_content = v;
				}, null, true),
				reader.CreateAttributeDeserializer("MD5", (byte[] v) =>
				{
					_md5 = v;
				}, null, true),
				reader.CreateAttributeDeserializer("Filename", (string v) =>
				{
					_filename = v;
				}, null, true),
				reader.CreateAttributeDeserializer("MimeType", (string v) =>
				{
					_mimetype = v;
				}, null, true),
				reader.CreateAttributeDeserializer("Displayable", v =>
				{
					_displayable = v;
				}, false, true));
		}

		/// <summary>
		/// Rejects zero-length content. Validate has already ruled out null before this runs,
		/// because its &amp;&amp; checks stop at the first false.
		/// </summary>
		protected override bool ValidateContent()
		{
			return(_content.Length != 0);
		}

		/// <summary>
		/// Copies the posted bytes into a buffer of ContentLength bytes and disposes the input
		/// stream after reading.
		/// </summary>
		public static BinaryFileData Create(HttpPostedFile file)
		{
			int contentLength = file.ContentLength;
			byte[] content = new byte[contentLength];

			using(Stream stream = file.InputStream)
			{
				stream.Read(content, 0, contentLength);
			}
			return (new BinaryFileData(content, file.FileName, file.ContentType));
		}
	}
}
