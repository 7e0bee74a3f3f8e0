using System;
using System.IO;
using System.Net;

namespace PellaLor.Common.Net.Cloud.AmazonS3
{
	/// <summary>
	/// Uploads files into the product's cloud storage bucket (the crash reports of the crash
	/// diagnostics report manager). The bucket's address is the application setting
	/// "CloudStorageUploadUrl"; an object is stored by an HTTP PUT of the file to the bucket
	/// address followed by the object name.
	/// </summary>
	public static class FileManager
	{
		#region constants
		/// <summary>
		/// Name of the application setting that holds the address of the bucket.
		/// </summary>
		public const string UPLOAD_URL_SETTING = "CloudStorageUploadUrl";
		#endregion

		#region methods
		/// <summary>
		/// Uploads a file as the named object.
		/// </summary>
		/// <param name="filePath">The file to upload.</param>
		/// <param name="objectName">The name of the object in the bucket.</param>
		/// <exception cref="InvalidOperationException">No bucket address is set.</exception>
		/// <exception cref="WebException">The upload failed.</exception>
		public static void UploadFile(string filePath, string objectName)
		{
			string bucketUrl = Configuration.AppSettings[UPLOAD_URL_SETTING];
			if (String.IsNullOrEmpty(bucketUrl))
			{
				throw new InvalidOperationException("No cloud storage address is set (application setting " + UPLOAD_URL_SETTING + ")");
			}

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(bucketUrl.TrimEnd('/') + "/" + Uri.EscapeDataString(objectName));
			request.Method = "PUT";
			request.ContentType = "application/zip";

			using (FileStream file = File.OpenRead(filePath))
			{
				request.ContentLength = file.Length;
				using (Stream requestStream = request.GetRequestStream())
				{
					file.CopyTo(requestStream);
				}
			}

			// A status other than success throws a WebException here.
			using (WebResponse response = request.GetResponse())
			{
			}
		}
		#endregion
	}
}
