/*
 * Holds an HTTP response (ASCII body, header pairs, status code and description) and writes it to
 * or reads it from a SerializationWriter or SerializationReader in one fixed order: body, headers,
 * status code, status description. Body and Headers are created on first access, so callers never
 * get null from them. Dispose releases the body buffer and clears the header list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Common.Net.Http.AspNet
{
	[Serializable()]
	internal sealed class AspNetWorkerResponse : FastSerializableObject, IDisposable
	{
		private ASCIIStringBuffer _body = null;

		/// <summary>
		/// Headers excluding special headers like StatusCode, StatusDescription
		/// </summary>
		private List<Pair<string,string>> _headers = null;

		/// <summary>
		/// With these defaults, a response whose status is never set serializes as 200 OK.
		/// </summary>
		private int _statusCode = 200;
		private string _statusDescription = "OK";

		internal AspNetWorkerResponse()
		{
		}

		internal AspNetWorkerResponse(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}


		~AspNetWorkerResponse()
		{
			Dispose(false);
		}

		public override void SerializeObjectData(SerializationWriter writer)
		{
			// Int32.MinValue marks a null body, so a null body and an empty one (length 0) stay
			// distinct after a round trip; a 5-byte body writes 5 and then the five bytes.
			if (_body != null)
			{
				writer.Write(_body.Length);
				writer.Write(_body.InternalBuffer, 0, _body.Length);
			}
			else
			{
				writer.Write(Int32.MinValue);
			}

			if (_headers != null)
			{
				writer.Write(_headers.Count);
				foreach (Pair<string,string> pair in _headers)
				{
					writer.Write(pair.First);
					writer.Write(pair.Second);
				}
			}
			else
			{
				writer.Write(Int32.MinValue);
			}

			writer.Write(_statusCode);
			writer.Write(_statusDescription);
		}

		/// <summary>
		/// Fields must be read in exactly the order SerializeObjectData writes them; any existing
		/// body buffer is disposed first so a reused instance does not keep its old bytes.
		/// </summary>
		public override void DeserializeObjectData(SerializationReader reader)
		{
			if (_body != null)
			{
				_body.Dispose();
				_body = null;
			}
			int bodyLength = reader.ReadInt32();
			if (bodyLength != Int32.MinValue)
			{
				_body = new ASCIIStringBuffer(bodyLength);
				_body.Append(reader.ReadBytes(bodyLength));
			}

			int countOfHeaders = reader.ReadInt32();
			if (countOfHeaders != Int32.MinValue)
			{
				_headers = new List<Pair<string, string>>();
				for (int i = 0; i != countOfHeaders; ++i)
				{
					_headers.Add(new Pair<string, string>(reader.ReadString(), reader.ReadString()));
				}
			}
			
			_statusCode = reader.ReadInt32();
			_statusDescription = reader.ReadString();
		}


		public ASCIIStringBuffer Body
		{
			get
			{
				if (_body == null)
				{
					_body = new ASCIIStringBuffer();
				}
				return _body;
			}
		}

		public List<Pair<string, string>> Headers
		{
			get
			{
				if (_headers == null)
				{
					_headers = new List<Pair<string, string>>();
				}
				return _headers;
			}
		}


		public int StatusCode
		{
			get
			{
				return _statusCode;
			}
			set
			{
				_statusCode = value;
			}
		}

		public string StatusDescription
		{
			get
			{
				return _statusDescription;
			}
			set
			{
				_statusDescription = value;
			}
		}



		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the disposing path frees anything; the finalizer passes false, so this call does
		/// nothing there.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_body != null)
				{
					_body.Dispose();
					_body = null;
				}
				if (_headers != null)
				{
					_headers.Clear();
					_headers = null;
				}
				_statusDescription = null;
				
			}
		}
	}
}
