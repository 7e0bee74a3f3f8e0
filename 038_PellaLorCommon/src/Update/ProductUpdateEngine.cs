using System;
using System.Collections.Generic;
using System.IO;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Platform;
using PellaLor.Common.Update.Communication;

namespace PellaLor.Common.Update
{
	/// <summary>
	/// Base class of a product's update engine: asks the update server which files are newer
	/// than the product's last-seen number, downloads and checks them, and adds their install
	/// commands to the update script. Products override the callbacks to choose their files.
	/// </summary>
	public abstract class ProductUpdateEngine
	{
		#region constants
		/// <summary>The update protocol version the engine speaks.</summary>
		private const int PROTOCOL_VERSION = 4;
		#endregion

		#region members
		private string _productName = string.Empty;
		private long _lastSeenNumber;
		private string _downloadPath;
		private List<ProductUpdateFileInfo> _fileList = new List<ProductUpdateFileInfo>();
		#endregion

		#region constructor
		protected ProductUpdateEngine()
		{
		}
		#endregion

		#region properties
		/// <summary>
		/// Gets whether the files are fetched from the server's LZMA-compressed mirror.
		/// </summary>
		protected virtual bool DownloadLZMAMirror
		{
			get { return false; }
		}

		/// <summary>
		/// Gets or sets the folder the files are downloaded into; by default a folder of the
		/// product under the temporary folder.
		/// </summary>
		public string DownloadPath
		{
			get
			{
				if (_downloadPath == null)
				{
					_downloadPath = Path.Combine(Path.Combine(Path.GetTempPath(), "ProductUpdate"), _productName);
				}
				return _downloadPath;
			}
			set { _downloadPath = value; }
		}

		/// <summary>Gets the update name of the product.</summary>
		public string ProductName
		{
			get { return _productName; }
		}

		/// <summary>Gets the last-seen number the product already has.</summary>
		public long LastSeenNumber
		{
			get { return _lastSeenNumber; }
		}

		/// <summary>
		/// Gets the files the last call of <see cref="GetUpdateInformation"/> kept.
		/// </summary>
		public List<ProductUpdateFileInfo> FileList
		{
			get { return _fileList; }
		}

		/// <summary>
		/// Gets or sets the update server's address; null takes the application setting.
		/// </summary>
		public string UpdateServerUrl { get; set; }
		#endregion

		#region methods
		/// <summary>
		/// Sets the product the engine updates and the last-seen number it already has.
		/// </summary>
		public virtual void Initialize(string productName, long lastSeenNumber)
		{
			_productName = productName ?? string.Empty;
			_lastSeenNumber = lastSeenNumber;
		}

		/// <summary>
		/// Asks the update server for the product's files and lets
		/// <see cref="GetUpdateInformationCallback"/> decide whether an update is available.
		/// </summary>
		/// <param name="languageID">Language of the description.</param>
		/// <param name="isAutoUpdate">Whether the check is a scheduled one.</param>
		/// <param name="updateKey">The update key sent to the server.</param>
		/// <param name="updateAvailable">Whether an update is available; false when the server
		/// cannot be reached.</param>
		/// <param name="updateDescription">Description of the update.</param>
		/// <returns>True when the server answered.</returns>
		public bool GetUpdateInformation(int languageID, bool isAutoUpdate, string updateKey
			, out bool updateAvailable, out string updateDescription)
		{
			updateAvailable = false;
			updateDescription = string.Empty;
			_fileList = new List<ProductUpdateFileInfo>();

			try
			{
				ProductUpdateRequestBuilder builder = ProductUpdateRequestBuilderProvider.Create(PROTOCOL_VERSION);
				if (UpdateServerUrl != null)
				{
					builder.UpdateServerUrl = UpdateServerUrl;
				}
				builder.ProductName = _productName;
				builder.LastSeenNumber = _lastSeenNumber;
				builder.IsAutoUpdate = isAutoUpdate;
				builder.UpdateKey = updateKey;

				string response;
				using (HttpClient httpClient = new HttpClient())
				{
					if (!httpClient.DownloadString(builder.BuildUpdateRequestUrl(), out response))
					{
						return false;
					}
				}

				// Only files for this process's bitness (1: 32 bit, 2: 64 bit) are offered.
				ProductUpdateResponseParser parser = ProductUpdateResponseParserProvider.Create(PROTOCOL_VERSION
					, EnvironmentEx.Is64BitMode ? 2 : 1, response);
				foreach (ProductUpdateResponseFileEntry entry in parser.FileList)
				{
					_fileList.Add(new ProductUpdateFileInfo(entry.Filename, entry.LastSeenNumber, entry.MD5
						, entry.HasBeenDeleted, parser.BuildFileDownloadUri(entry)));
				}

				GetUpdateInformationCallback(_fileList, ref updateAvailable, ref updateDescription);
				return true;
			}
			catch (Exception ex)
			{
				PublishToErrorLog(ex);
				updateAvailable = false;
				return false;
			}
		}

		/// <summary>
		/// Decides whether the server's files make an update. By default a file that is not
		/// deleted and whose last-seen number is above the product's is an update, and the
		/// description names those files.
		/// </summary>
		public virtual void GetUpdateInformationCallback(List<ProductUpdateFileInfo> fileList
			, ref bool updateAvailable, ref string updateDescription)
		{
			List<string> newer = new List<string>();
			foreach (ProductUpdateFileInfo fileInfo in fileList)
			{
				if (!fileInfo.IsDeleted && fileInfo.LastSeenNumber > _lastSeenNumber)
				{
					newer.Add(fileInfo.Filename);
				}
			}

			updateAvailable = newer.Count != 0;
			updateDescription = string.Join(", ", newer.ToArray());
		}

		/// <summary>
		/// Downloads the files that are not deleted into <see cref="DownloadPath"/> and checks
		/// each against its MD5 hash; success is false when one fails.
		/// </summary>
		public virtual void PrepareCallback(List<ProductUpdateFileInfo> fileList, out bool success)
		{
			success = false;
			try
			{
				if (DownloadLZMAMirror)
				{
					// No LZMA decoder is part of the framework, so a compressed mirror cannot be
					// unpacked.
					throw new NotSupportedException("Downloads from the LZMA mirror are not supported");
				}

				Directory.CreateDirectory(DownloadPath);
				using (HttpClient httpClient = new HttpClient())
				{
					foreach (ProductUpdateFileInfo fileInfo in fileList)
					{
						if (fileInfo.IsDeleted)
						{
							continue;
						}

						Stream stream;
						if (!httpClient.DownloadFile(fileInfo.DownloadUrl, out stream))
						{
							throw new IOException("Failed to download " + fileInfo.DownloadUrl);
						}

						using (stream)
						{
							if (ValidateMD5(fileInfo, stream) != TriState.True)
							{
								throw new IOException("Failed to validate downloaded file " + fileInfo.DownloadUrl);
							}

							string fullPath = Path.Combine(DownloadPath, Path.GetFileName(fileInfo.Filename));
							stream.Position = 0;
							using (FileStream file = File.Create(fullPath))
							{
								stream.CopyTo(file);
							}
							fileInfo.FullPath = fullPath;
						}
					}
				}
				success = true;
			}
			catch (Exception ex)
			{
				PublishToErrorLog(ex);
				success = false;
			}
		}

		/// <summary>
		/// Adds the install commands of the prepared files to the update script. The base engine
		/// installs nothing and reports no success.
		/// </summary>
		public virtual void CreateUpdateScriptCallback(UpdateScriptBuilder updateScript
			, List<ProductUpdateFileInfo> fileList, out bool success)
		{
			success = false;
		}

		/// <summary>
		/// Removes what the engine downloaded (<see cref="DownloadPath"/>) once its caller is done with it.
		/// </summary>
		public virtual void CleanUp()
		{
			try
			{
				if (Directory.Exists(DownloadPath))
				{
					Directory.Delete(DownloadPath, true);
				}
			}
			catch (Exception ex)
			{
				PublishToErrorLog(ex);
			}
		}

		/// <summary>
		/// Publishes an exception to the error log if it is enabled.
		/// </summary>
		protected void PublishToErrorLog(Exception ex)
		{
			if (ExceptionLog.Enabled)
			{
				ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
			}
		}

		private static TriState ValidateMD5(ProductUpdateFileInfo fileInfo, Stream stream)
		{
			return new ProductUpdateResponseFileEntry(fileInfo.Filename, fileInfo.LastSeenNumber, fileInfo.MD5
				, fileInfo.IsDeleted, 3, fileInfo.DownloadUrl).ValidateMD5(stream);
		}
		#endregion
	}
}
