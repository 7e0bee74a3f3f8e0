/*
 * Receives the file posted by ExFileUpload's script. It keeps the first file's bytes in session
 * under ExFileUpload.SESSION_FILE_DATA_NAME and answers in the JSON shape jQuery File Upload
 * reads: an object whose "files" array holds a single entry. IRequiresSessionState makes the
 * session writable here. When nothing is posted, the session entry is set to null and an error
 * entry is returned.
 */
using System.IO;
using System.Web;
using System.Web.SessionState;
using PellaLor.Common.IO.Serialization.JSON.fastJSON;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Common.Web.Controls
{
	public sealed class ExFileUploadHandler : IHttpHandler, IRequiresSessionState
	{
		/// <summary>
		/// The lowercase property names become the JSON member names the client script reads.
		/// </summary>
		private sealed class JSONFileResult
		{
			public string name { get; set; }
			public int size { get; set; }
			public string url { get; set; }
			public string thumnailUrl { get; set; }
			public string deleteUrl { get; set; }
			public string deleteType { get; set; }
			public string error { get; set; }

			public static JSONFileResult CreateFileResult(string name, int size, string url)
			{
				return new JSONFileResult()
				{
					name = name,
					size = size,
					url = url,
					thumnailUrl = string.Empty,
					deleteUrl = string.Empty,
					deleteType = string.Empty,
					error = null
				};
			}

			/// <summary>
			/// The null members of an error result are left out of the JSON, because ProcessRequest
			/// turns off null serialization.
			/// </summary>
			public static JSONFileResult CreateErrorResult(string name, int size, string errorMessage)
			{
				return new JSONFileResult()
				{
					name = name,
					size = size,
					url = null,
					thumnailUrl = null,
					deleteUrl = null,
					deleteType = null,
					error = errorMessage
				};
			}
		}

		/// <summary>
		/// The response always holds exactly one file entry.
		/// </summary>
		private sealed class JSONResponse
		{
			public readonly JSONFileResult[] files;

			public JSONResponse(JSONFileResult file)
			{
				files = new JSONFileResult[1];
				files[0] = file;
			}
		}

		#region constants

		public const string HANDLER_NAME = "ExFileUpload";

		#endregion

		#region IHttpHandler Members

		/// <summary>
		/// No per-request state is kept in fields, so one instance can serve every request.
		/// </summary>
		public bool IsReusable
		{
			get { return true; }
		}

		public void ProcessRequest(HttpContext context)
		{
			JSONResponse response = null;

			HttpFileCollection files = context.Request.Files;
			if (files.Count > 0)
			{
				// Only the first posted file is kept; any others are ignored.
				HttpPostedFile file = files[0];  // get the first
				response = new JSONResponse(JSONFileResult.CreateFileResult(file.FileName, file.ContentLength, string.Empty));

				using (MemoryStream buffer = new MemoryStream(file.ContentLength))
				{
					Functions.StreamCopy(file.InputStream, buffer);
					buffer.Position = 0;

					// This overwrites any earlier upload in the same session that was never
					// collected by a postback.
					HttpContext.Current.Session[ExFileUpload.SESSION_FILE_DATA_NAME] = buffer.ToArray();
				}
			}
			else
			{
				response = new JSONResponse(JSONFileResult.CreateErrorResult(string.Empty, 0, "No file uploaded"));
				HttpContext.Current.Session[ExFileUpload.SESSION_FILE_DATA_NAME] = null;
			}

			JSONParameters p = new JSONParameters();
			// Leaving out nulls means a success has no "error" member and an error has no "url".
			p.SerializeNullValues = false;

			string jsonResponse = PellaLor.Common.IO.Serialization.JSON.fastJSON.JSON.ToJSON(response, p);
			context.Response.Write(jsonResponse);
		}


		#endregion // IHttpHandler Members
	}
}
