/*
 * Serves three unauthenticated web methods chosen by the request's ContextName: e-mail address
 * checks, single-file uploads and a two-step file export. An upload reads one posted file and
 * wraps it as TextFileData or BinaryFileData according to the dataType value. It returns the
 * result as JSON inside a small HTML page. An export first takes a POST of such JSON, validates it
 * and parks it in the plugin cache under a fresh key for 30 seconds, returning the key. A GET with
 * that cacheID then writes the cached file back as an attachment. Subclasses can override the
 * virtual steps.
 */
#region

using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Web;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Http;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Web.WebMethods.Utility.JSON;

#endregion

namespace PellaLor.Common.Web.WebMethods.Utility
{
	/// <summary>
	/// Handles WebMethod requests that are related to the utility.
	/// </summary>
	public abstract class UtilityWebMethodHandler<TREQUESTCONTEXT> : WebMethodRequestHandler<TREQUESTCONTEXT>, IUtilityWebMethodHandler
		where TREQUESTCONTEXT : RequestHandlerContext
	{
		/// <summary>
		/// Matched against ContextName in ProcessRequestCallback and listed by
		/// SupportedWebMethodNames, so both places must stay in step.
		/// </summary>
		private const string METHOD_VALIDATE_EMAIL_ADDRESS = "validateemailaddress";
		private const string METHOD_UPLOAD_FILE = "uploadfile";
		private const string METHOD_EXPORTFILE = "exportfile";

		/// <summary>
		/// Exports the supplied file that has been received in JSON format from the server.
		/// </summary>
		/// <param name="handlerContext">The request context.</param>
		/// <returns>The correct value depending on the content.</returns>
		private HttpErrorCodeEnum ExportFile(TREQUESTCONTEXT handlerContext)
		{
			// dataType is read as an integer and cast, and a missing value means Text. A number
			// that is no known member reaches the default branch of the overload below.
			FileDataTypeEnum dataType = (FileDataTypeEnum)handlerContext.GetRequestValue("dataType", (int)FileDataTypeEnum.Text);

			return (ExportFile(handlerContext, dataType));
		}

		/// <summary>
		/// Exports the supplied file that has been received in JSON format from the server.
		/// </summary>
		/// <param name="handlerContext">The request context.</param>
		/// <param name="dataType">Type of the data.</param>
		/// <returns>The correct value depending on the content.</returns>
		/// <exception cref="JSONException"></exception>
		protected virtual HttpErrorCodeEnum ExportFile(TREQUESTCONTEXT handlerContext, FileDataTypeEnum dataType)
		{
			// Picks the generic argument for ProcessExportFileRequest; unknown values are refused
			// with Not_Acceptable.
			switch(dataType)
			{
				case FileDataTypeEnum.Text:
					return (ProcessExportFileRequest<TextFileData>(handlerContext));

				case FileDataTypeEnum.Binary:
					return (ProcessExportFileRequest<BinaryFileData>(handlerContext));

				default:
					throw new JSONException("Invalid data type", HttpErrorCodeEnum.Not_Acceptable);
			}
		}

		/// <summary>
		/// Decides which cached objects ProcessExportFileRequest writes as joined text rather than
		/// raw bytes.
		/// </summary>
		protected virtual bool IsTextData<TFILEDATA>(FileDataBase<TFILEDATA> data)
		{
			return (data is TextFileData);
		}

		/// <summary>
		/// Compares the generic argument against the two file classes. Any other argument yields
		/// null, which the caller reports as invalid data.
		/// </summary>
		protected virtual FileDataBase<TFILEDATA> DeserializePostData<TFILEDATA>(TREQUESTCONTEXT handlerContext)
		{
			if(typeof(TFILEDATA) == typeof(BinaryFileData))
				return (JSONHelper.FromJSON<BinaryFileData>(handlerContext) as FileDataBase<TFILEDATA>);

			if(typeof(TFILEDATA) == typeof(TextFileData))
				return (JSONHelper.FromJSON<TextFileData>(handlerContext) as FileDataBase<TFILEDATA>);

			return (null);
		}

		protected HttpErrorCodeEnum ProcessExportFileRequest<TFILEDATA>(TREQUESTCONTEXT handlerContext)
		{
			switch(handlerContext.HttpVerb)
			{
				case HttpVerbEnum.Get:
					// GET: cacheID is the key returned by an earlier POST. A missing, expired or
					// invalid entry falls through to the Invalid data exception.
					string cacheIndex = handlerContext.GetRequestValue("cacheID", string.Empty);

					if(string.IsNullOrEmpty(cacheIndex)==false)
					{
						FileDataBase<TFILEDATA> data = PluginCacheManager.GetFromCache(cacheIndex) as FileDataBase<TFILEDATA>;

// ReSharper disable CompareNonConstrainedGenericWithNull
						if((data != null) && data.Validate())
// ReSharper restore CompareNonConstrainedGenericWithNull
						{
							// Buffered so the headers added here go out together with the body at
							// Flush.
							handlerContext.Response.Buffer = true;
							handlerContext.Response.BufferOutput = true;
							handlerContext.Response.AddHeader("Content-Type", data.MimeType);
							// nosniff tells browsers to keep to the stated MIME type instead of
							// guessing one from the bytes.
							handlerContext.Response.AddHeader("X-Content-Type-Options", "nosniff");

							if(IsTextData(data))
							{
								// Elements are joined by ';', so elements "a", "b" and "c" become
								// "a;b;c". Each is appended through StringBuilder.Append and so
								// uses its string form.
								StringBuilder builder = new StringBuilder();
								int index = 0;
								int dataCountLength = data.Content.Length;

								while(index != dataCountLength)
								{
									if(index != 0)
										builder.Append(';');

									builder.Append(data.Content[index]);

									index++;
								}

								string content = builder.ToString();
								// Content-Length must count encoded bytes, not characters. With
								// UTF-8 output, "é;a" is 3 characters but 4 bytes.
								int byteCount = handlerContext.Response.ContentEncoding.GetByteCount(content);

								handlerContext.Response.AddHeader("Content-Length", Conversion.ToStringLookup(byteCount));
								// The size parameter repeats the same byte count. The name passes
								// through QuoteFilename so line breaks and quotes in it do not end
								// the header value.
								handlerContext.Response.AddHeader("Content-Disposition", "attachment; filename=" + QuoteFilename(data.Filename) + "; size=" + Conversion.ToStringLookup(byteCount));
								handlerContext.Response.Write(content);
							}
							else if(data is BinaryFileData)
							{
								handlerContext.Response.AddHeader("Content-Length", Conversion.ToStringLookup(data.Content.Length));
								handlerContext.Response.AddHeader("Content-Disposition", "attachment; filename=" + QuoteFilename(data.Filename) + "; size=" + Conversion.ToStringLookup(data.Content.Length));
								// Binary content goes out unchanged, and its length is the array
								// length because each element is one byte.
								handlerContext.Response.BinaryWrite(data.Content as byte[]);
							}

							handlerContext.Response.Flush();
							// Response.End stops the request by raising ThreadAbortException, so
							// after a successful send the throw below is not reached.
							handlerContext.Response.End();
						}
					}
					// Reached when cacheID is empty, the entry is missing or of another type, or
					// it fails Validate.
					throw new JSONException("Invalid data", HttpErrorCodeEnum.Not_Acceptable);

				case HttpVerbEnum.Post:
					// POST: parses the JSON body into a file object; nothing is cached unless it
					// passes Validate.
					FileDataBase<TFILEDATA> data2 = DeserializePostData<TFILEDATA>(handlerContext);

					if((data2 != null) && data2.Validate())
					{
						// The key is a GUID in "N" format, 32 hex digits without hyphens. The
						// entry expires 30 seconds from now in UTC, so the client must send its
						// GET within that window.
						string newCacheIndex = Guid.NewGuid().ToString("N");

						PluginCacheManager.AddToCache(newCacheIndex, data2, DateTime.UtcNow.AddSeconds(30));

						return (JSONHelper.OutputJSON(handlerContext, newCacheIndex));
					}
					throw new JSONException("Invalid data", HttpErrorCodeEnum.Not_Acceptable);

				default:
					// Verbs other than GET and POST are refused with Method_Not_Allowed.
					throw new JSONException("Invalid verb", HttpErrorCodeEnum.Method_Not_Allowed);
			}
		}

		/// <summary>
		/// Drops CR and LF, then escapes backslashes before quotes, so the backslashes added for
		/// quotes are not doubled. For example, a"b\c becomes "a\"b\\c".
		/// </summary>
		private static string QuoteFilename(string filename)
		{
			return ("\"" + filename.Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
		}

		/// <summary>
		/// Uploads the file that was shipped along the http request.
		/// </summary>
		/// <param name="handlerContext">The request context.</param>
		/// <returns>The correct value depending on the content.</returns>
		protected virtual HttpErrorCodeEnum UploadFile(TREQUESTCONTEXT handlerContext)
		{
			// Stays null unless exactly one non-empty file under the size limit was posted, which
			// gives var data=null in the page.
			string responseText = null;

			if(handlerContext.HttpVerb == HttpVerbEnum.Post)
			{
				FileDataTypeEnum dataType = (FileDataTypeEnum)handlerContext.GetRequestValue("dataType", (int)FileDataTypeEnum.Text);
				// maxDataSize is an exclusive upper bound. With 1000, a 999-byte file passes and a
				// 1000-byte file is ignored. A missing value allows anything below int.MaxValue.
				int maxDataSize = handlerContext.GetRequestValue("maxDataSize", int.MaxValue);
				HttpFileCollection fileCollection = handlerContext.Request.Files;

				if(fileCollection.Count == 1)
				{
					HttpPostedFile file = fileCollection[0];
					int contentLength = file.ContentLength;

					if((contentLength > 0) && (contentLength < maxDataSize))
					{
						responseText = CreateHtmlResponse(dataType, file);
					}
				}
			}
			// Every verb and outcome still yields an HTML page with status OK. The client reads
			// the result from the script variable data, which holds either the JSON text or null.
			responseText = @"<html><head><script type='text/javascript'>var data=" + (responseText ?? "null") + ";";
			responseText += "</script></head><body></body></html>";
			handlerContext.WriteContent(responseText);
			handlerContext.ContentType = "text/html";

			return HttpErrorCodeEnum.OK;
		}

		/// <summary>
		/// Creates the HTML response for the file that was uploaded.
		/// </summary>
		/// <param name="dataType">Type of the data.</param>
		/// <param name="file">The file.</param>
		/// <returns>The correct value depending on the content.</returns>
		/// <exception cref="JSONException"></exception>
		protected virtual string CreateHtmlResponse(FileDataTypeEnum dataType, HttpPostedFile file)
		{
			// Builds the matching file object and wraps it in UploadFileResponseData, serialized
			// with the internal index and surrogate options. Any other dataType throws
			// Bad_Request, which UploadFile does not catch.
			switch(dataType)
			{
				case FileDataTypeEnum.Text:
					TextFileData text = TextFileData.Create(file);
					UploadFileResponseData<TextFileData> textData = new UploadFileResponseData<TextFileData>(text);

					return (JSONSerializerConfiguration.Serialize(textData, true, JSONSerializationOptions.AppendInternalIndex | JSONSerializationOptions.SurrogateMode));

				case FileDataTypeEnum.Binary:
					BinaryFileData binary = BinaryFileData.Create(file);
					UploadFileResponseData<BinaryFileData> binaryData = new UploadFileResponseData<BinaryFileData>(binary);

					return (JSONSerializerConfiguration.Serialize(binaryData, true, JSONSerializationOptions.AppendInternalIndex | JSONSerializationOptions.SurrogateMode));

				default:
					throw new JSONException("Unknown file data type", HttpErrorCodeEnum.Bad_Request);
			}
		}

		/// <summary>
		/// Validates the supplied email address.
		/// </summary>
		/// <param name="handlerContext">The request context.</param>
		/// <returns>The correct value depending on the result.</returns>
		private static HttpErrorCodeEnum ValidateEmailAddress(TREQUESTCONTEXT handlerContext)
		{
			// Only GET is accepted. With type=formValidation the answer is JSON carrying the valid
			// flag. Otherwise it is a bare status: No_Content when valid, Not_Acceptable when not.
			if(handlerContext.HttpVerb == HttpVerbEnum.Get)
			{
				string emailAddress = handlerContext.GetRequestValue("emailaddress", string.Empty);
				bool valid = ValidateEmailAddress(emailAddress);
				string type = handlerContext.GetRequestValue("type", string.Empty);

				if(type == "formValidation")
					return (JSONHelper.OutputJSON(handlerContext, new FormValidationResultData(valid)));

				if(valid == false)
					return (HttpErrorCodeEnum.Not_Acceptable);

				return (HttpErrorCodeEnum.No_Content);
			}
			return (HttpErrorCodeEnum.Method_Not_Allowed);
		}

		/// <summary>
		/// Null or empty counts as invalid before MailStrategy.ValidateEmail is consulted.
		/// </summary>
		private static bool ValidateEmailAddress(string emailAddress)
		{
			return ((string.IsNullOrEmpty(emailAddress)==false) && (MailStrategy.ValidateEmail(emailAddress)));
		}
		#region Overrides of HttpRequestHandler

		/// <summary>
		/// Gets the supported method names.
		/// </summary>
		/// <value>The supported method names.</value>
		public override string[] SupportedWebMethodNames
		{
			// A new array is built on each call, so a caller that changes it does not affect later
			// calls.
			get { return (new string[] { METHOD_VALIDATE_EMAIL_ADDRESS, METHOD_UPLOAD_FILE, METHOD_EXPORTFILE }); }
		}

		/// <summary>
		/// Gets a value indicating whether the request handler requires authentication, false otherwise.
		/// </summary>
		/// <value><c>true</c> if [requires authentication]; otherwise, <c>false</c>.</value>
		public override bool RequiresAuthentication { get { return (false); } }

		/// <summary>
		/// Processes the request callback.
		/// </summary>
		/// <param name="handlerContext">The request context.</param>
		/// <returns>The correct value depending on the content.</returns>
		protected override HttpErrorCodeEnum ProcessRequestCallback(TREQUESTCONTEXT handlerContext)
		{
			// A string switch compares ContextName ordinally and case-sensitively with the
			// constants; any other name returns Not_Found.
			switch(handlerContext.ContextName)
			{
				case METHOD_VALIDATE_EMAIL_ADDRESS:
					return (ValidateEmailAddress(handlerContext));

				case METHOD_UPLOAD_FILE:
					return (UploadFile(handlerContext));

				case METHOD_EXPORTFILE:
					return (ExportFile(handlerContext));
			}
			return (HttpErrorCodeEnum.Not_Found);
		}

		#endregion
	}
}
