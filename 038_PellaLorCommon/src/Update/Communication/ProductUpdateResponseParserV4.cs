using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace PellaLor.Common.Update.Communication
{
	/// <summary>
	/// Update response of protocol version 4, an XML document:
	/// <code>
	/// &lt;ProductUpdate baseUrl="http://host/files/"&gt;
	///   &lt;File name="a.xml" lsn="12" md5="..." deleted="0" os="3" path="a.xml" /&gt;
	/// &lt;/ProductUpdate&gt;
	/// </code>
	/// "os" defaults to 3 (both), "deleted" to 0 and "path" to the file name.
	/// </summary>
	public sealed class ProductUpdateResponseParserV4 : ProductUpdateResponseParser
	{
		#region members
		private readonly Uri _baseUri;
		private readonly ProductUpdateResponseFileEntry[] _fileList;
		#endregion

		#region constructor
		/// <summary>
		/// Parses the response text.
		/// </summary>
		/// <exception cref="FormatException">The text is no update response.</exception>
		internal ProductUpdateResponseParserV4(int operatingSystemBitNumber, string response)
			: base(operatingSystemBitNumber)
		{
			XmlDocument document = new XmlDocument();
			document.XmlResolver = null;
			try
			{
				using (StringReader reader = new StringReader(response ?? string.Empty))
				{
					document.Load(reader);
				}
			}
			catch (XmlException ex)
			{
				throw new FormatException("The update response is no XML document", ex);
			}

			XmlElement root = document.DocumentElement;
			if (root == null || root.Name != "ProductUpdate")
			{
				throw new FormatException("The update response has no ProductUpdate element");
			}

			string baseUrl = root.GetAttribute("baseUrl");
			if (baseUrl.Length != 0 && !Uri.TryCreate(baseUrl, UriKind.Absolute, out _baseUri))
			{
				throw new FormatException("The update response has an invalid base address: " + baseUrl);
			}

			List<ProductUpdateResponseFileEntry> files = new List<ProductUpdateResponseFileEntry>();
			foreach (XmlElement file in root.GetElementsByTagName("File"))
			{
				string name = file.GetAttribute("name");
				int os = file.HasAttribute("os") ? int.Parse(file.GetAttribute("os"), CultureInfo.InvariantCulture) : 3;

				// Files for other operating system bits are not offered to the client.
				if (name.Length == 0 || (os & operatingSystemBitNumber) == 0)
				{
					continue;
				}

				string deleted = file.GetAttribute("deleted");
				files.Add(new ProductUpdateResponseFileEntry(name
					, long.Parse(file.GetAttribute("lsn"), CultureInfo.InvariantCulture)
					, file.GetAttribute("md5")
					, deleted == "1" || string.Equals(deleted, "true", StringComparison.OrdinalIgnoreCase)
					, os
					, file.HasAttribute("path") ? file.GetAttribute("path") : name));
			}

			_fileList = files.ToArray();
		}
		#endregion

		#region properties
		/// <summary>
		/// Gets the protocol version, 4.
		/// </summary>
		public override int ProtocolVersion
		{
			get { return 4; }
		}

		/// <summary>
		/// Gets the files of the response meant for the client's operating system bits.
		/// </summary>
		public override ProductUpdateResponseFileEntry[] FileList
		{
			get { return _fileList; }
		}
		#endregion

		#region methods
		/// <summary>
		/// Builds the download address of a file: its path resolved against the response's base
		/// address.
		/// </summary>
		public override string BuildFileDownloadUri(ProductUpdateResponseFileEntry fileEntry)
		{
			if (fileEntry == null)
			{
				throw new ArgumentNullException("fileEntry");
			}

			Uri absolute;
			if (Uri.TryCreate(fileEntry.DownloadPath, UriKind.Absolute, out absolute))
			{
				return absolute.AbsoluteUri;
			}

			if (_baseUri == null)
			{
				throw new InvalidOperationException("The update response has no base address for " + fileEntry.Filename);
			}

			return new Uri(_baseUri, fileEntry.DownloadPath).AbsoluteUri;
		}
		#endregion
	}
}
