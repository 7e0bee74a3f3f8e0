/*
 * Keeps a sorted list of known Exchange Server builds, detects the build installed on this machine
 * and works out which newer builds apply to it. The list is loaded lazily from an XML file in the
 * configuration folder on first access of List. If that yields nothing, Synchronize downloads the
 * file through the product update service, saves it and rebuilds the list, and a daily TaskTimer
 * item repeats this. CheckUpdateAvailable chains FindUpdate calls into an update path. All
 * instance state sits behind one lock, and static helpers read and write the XML format.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Platform;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Threading;
using PellaLor.Common.Update.Communication;
using PellaLor.Exchange.Data;
using PellaLor.Common;
using System.Diagnostics;

#endregion

namespace PellaLor.Exchange.Platform.Exchange.Server {
	public sealed class ExchangeServerVersionInfoManager : ISingleton, IPluginGlobalMasterServiceSettingsParticipant {
		/// <summary>
		/// Product name sent to the update service; the same text forms the configuration key under
		/// which the last-seen number is stored.
		/// </summary>
		private const string UPDATE_PRODUCT_NAME = "EXCHANGESERVERVERSIONINFOv2";
		public const string EXCHANGEVERSIONINFO_XML_FILENAME = "ExchangeVersionInfo.xml";

		/// <summary>
		/// Pending daily synchronization task; null when none is scheduled, and replaced after each
		/// run so the next time is recomputed.
		/// </summary>
		private TaskItem _taskItem;

		/// <summary>
		/// Guards _taskItem and _list. The locked methods call one another while holding it, which
		/// works because C# lock is re-entrant on the same thread.
		/// </summary>
		private readonly object SyncObject = new object();

		/// <summary>
		/// Null until List is first read or after Dispose; otherwise sorted ascending by
		/// LongVersionNumber.
		/// </summary>
		private ExchangeServerVersionInfoList _list;

		public ExchangeServerVersionInfoManager() {
			// Registers with the singleton disposer; Dispose below stops the timer and drops the
			// list.
			SingletonDisposer.Current.Register(this);
		}

		internal static string XmlFilePath {
			get {
				return Path.Combine(Configuration.ConfigurationPath, EXCHANGEVERSIONINFO_XML_FILENAME);
			}
		}

		/// <summary>
		/// Called only from the List getter when _list is null. When synchronization is disabled,
		/// the saved file is not read, Synchronize then installs an empty list and no timer is
		/// started.
		/// </summary>
		private void LoadFromXml() {
			lock (this.SyncObject) {
				if (ExchangeConfiguration.SynchronizeExchangeServerVersionInfo) {
					string xmlPath = XmlFilePath;
					if (FileHelper.FileExists(xmlPath)) {
						this._list = BuildListFromXmlFile(xmlPath);
					}
				}

				// A missing file, or one that parses to nothing, triggers an immediate download
				// instead of waiting for the daily run.
				if (this._list == null || this._list.Count == 0) {
					this.Synchronize();
				}

				this.StartSynchronizationTimer();
			}
		}

		/// <summary>
		/// Removes the task from the timer before disposing it, so the timer cannot fire a disposed
		/// item; afterwards Start may schedule a fresh one.
		/// </summary>
		private void StopSynchronizationTimer() {
			lock (this.SyncObject) {
				if (this._taskItem != null) {
					if (TaskTimer.Current != null) {
						TaskTimer.Current.RemoveTaskItem(this._taskItem);
					}

					this._taskItem.Dispose();
					this._taskItem = null;
				}
			}
		}

		private void StartSynchronizationTimer() {
			lock (this.SyncObject) {
				// Only one task exists at a time, and none is added while synchronization is
				// disabled.
				if (this._taskItem == null && ExchangeConfiguration.SynchronizeExchangeServerVersionInfo) {
					DateTime executeDate = TaskTimer.CalculateExecutionTime(
						TaskTimer.RecurrenceEnum.Daily,
						5,
						55);
					this._taskItem = new TaskItem(executeDate, this.OnSynchronizeCallback);
					TaskTimer.Current.AddTaskItem(this._taskItem);
				}
			}
		}

		/// <summary>
		/// Each run replaces its own task item. If synchronization was switched off in the
		/// meantime, Start adds nothing and the daily runs stop.
		/// </summary>
		private void OnSynchronizeCallback() {
			lock (this.SyncObject) {
				this.StopSynchronizationTimer();
				this.Synchronize();
				this.StartSynchronizationTimer();
			}
		}

		/// <summary>
		/// Does nothing but normalise _list when synchronization is disabled; any failure is logged
		/// and never thrown, so callers always end with a non-null list.
		/// </summary>
		private void Synchronize() {
			lock (this.SyncObject) {
				if (ExchangeConfiguration.SynchronizeExchangeServerVersionInfo) {
					if (ActivityLog.Enabled) {
						ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup,
							ActivityStatusEnum.Running,
							"Exchange Server Version Info synchronization started");
					}

					Stream fileStream = null;
					ProductUpdateResponseParser responseParser = null;
					HttpClient httpClient = null;
					try {
						ProductUpdateRequestBuilderV4 requestBuilderV4 =
							(ProductUpdateRequestBuilderV4)
							ProductUpdateRequestBuilderProvider.Create(4);
						requestBuilderV4.ProductName = UPDATE_PRODUCT_NAME;
						// Zero asks for the file regardless of what was seen before; the stored
						// number is used only while the XML file still exists, so a deleted file
						// forces a full download.
						requestBuilderV4.LastSeenNumber = 0;
						if (FileHelper.FileExists(XmlFilePath)) {
							object setting =
								ExchangeDataManager.Current.GetConfigurationValue(
									"ProductUpdateSetting\\EXCHANGESERVERVERSIONINFOv2",
									"LSN");
							if (setting != null) {
								requestBuilderV4.LastSeenNumber = Convert.ToInt64(setting);
							}
						}
						requestBuilderV4.IsAutoUpdate = true;
						requestBuilderV4.UpdateKey = String.Empty;
						string url = requestBuilderV4.BuildUpdateRequestUrl();
						httpClient = new HttpClient();
						string responseString;
						if (httpClient.DownloadString(url, out responseString)) {
							responseParser = ProductUpdateResponseParserProvider.Create(4, 3, responseString);
							// Only a live entry named like the version file, whose last-seen
							// number differs from the one sent, is fetched. A failed download of
							// one entry falls through to the next, while a checksum failure or
							// success ends the loop.
							foreach (ProductUpdateResponseFileEntry responseFileEntry in responseParser.FileList) {
								if (!responseFileEntry.HasBeenDeleted &&
									Functions.StringCompareIgnoreCase(
										responseFileEntry.Filename,
										EXCHANGEVERSIONINFO_XML_FILENAME)
									&&
									responseFileEntry.LastSeenNumber != requestBuilderV4.LastSeenNumber) {
									url = responseParser.BuildFileDownloadUri(responseFileEntry);
									if (httpClient.DownloadFile(url, out fileStream)) {
										// The checksum, the comparison and the save each read the
										// stream, so it must be seekable for the position resets
										// below.
										HttpClient.CreateSeekableStream(ref fileStream);
										if (responseFileEntry.ValidateMD5(fileStream) == TriState.True) {
											// Compare current version with new version.
											fileStream.Position = 0;
											bool isSameContents = false;
											if (FileHelper.FileExists(XmlFilePath)) {
												using (FileStream xmlFileStream = File.OpenRead(XmlFilePath)) {
													isSameContents = Functions.StreamCompare(
														xmlFileStream,
														fileStream);
												}
											}

											fileStream.Position = 0;

											// If the version is not update, we
											//	1. Does not apply new file and
											//	2. Do not try to update from auf, proved current version does
											//		not contain any data (To avoid a infinite loop if file is updated, but corrupt).
											if (isSameContents &&
												this._list.Count > 0) {
												break;
											}

											// Save file and generate new list.
											FileHelper.FileSave(XmlFilePath, fileStream, false);
											// FileSave has read the stream, so it is rewound
											// before the same bytes are parsed into the new list.
											fileStream.Position = 0;
											this._list = BuildListFromXml(fileStream);

											// Stored only after the file is saved and parsed, so
											// the next request names the entry just applied.
											ExchangeDataManager.Current.SetConfigurationValue(
												"ProductUpdateSetting\\EXCHANGESERVERVERSIONINFOv2",
												"LSN",
												responseFileEntry.LastSeenNumber);

											if (ActivityLog.Enabled) {
												ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified,
													ActivityStatusEnum.Running,
													"Exchange Server Version Info updated");
											}

											break;
										} else {
											if (ActivityLog.Enabled) {
												ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified,
													ActivityStatusEnum.Warning,
													"Failed to validate downloaded file " + url);
											}
											if (ExceptionLog.Enabled) {
												ExceptionLog.Publish(
													"Failed to validate downloaded file " + url,
													ExceptionLevelEnum.Error);
											}

											break;
										}
									} else {
										if (ActivityLog.Enabled) {
											ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified,
												ActivityStatusEnum.Warning,
												"Failed to download " + url);
										}
										if (ExceptionLog.Enabled) {
											ExceptionLog.Publish(
												"Failed to download " + url,
												ExceptionLevelEnum.Error);
										}
									}
								}
							}
						} else {
							if (ActivityLog.Enabled) {
								ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified,
									ActivityStatusEnum.Warning,
									"Failed to download " + url);
							}
							if (ExceptionLog.Enabled) {
								ExceptionLog.Publish(
									"Failed to download " + url,
									ExceptionLevelEnum.Error);
							}
						}
					} catch (Exception ex) {
						if (ActivityLog.Enabled) {
							ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified,
								ActivityStatusEnum.Warning,
								"An error occurred during Exchange Server Version Info synchronization");
						}
						if (ExceptionLog.Enabled) {
							ExceptionLog.Publish(
								ex,
								ExceptionLevelEnum.Error);
						}
					} finally {
						// Runs on every path, including exceptions, so neither the downloaded
						// stream nor the HTTP client outlives the call.
						if (fileStream != null) {
							fileStream.Close();
							fileStream.Dispose();
							fileStream = null;
						}
						if (httpClient != null) {
							httpClient.Dispose();
							httpClient = null;
						}
					}
					if (ActivityLog.Enabled) {
						ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown,
							ActivityStatusEnum.Running,
							"Exchange Server Version Info synchronization ended");
					}
				}
				// Turning synchronization off also replaces a previously loaded list with an empty
				// one.
				if (this._list == null || !ExchangeConfiguration.SynchronizeExchangeServerVersionInfo) {
					this._list = new ExchangeServerVersionInfoList(0);
				}
			}
		}

		public ExchangeServerVersionInfoList List {
			get {
				lock (this.SyncObject) {
					// First access loads the file or downloads it and starts the daily timer; the
					// nested lock in LoadFromXml is taken again on the same thread.
					if (this._list == null) {
						this.LoadFromXml();
					}
					return this._list;
				}
			}
		}

		/// <summary>
		/// Looks up a matching update
		/// </summary>
		/// <returns></returns>
		private ExchangeServerVersionInfo FindUpdate() {
			lock (this.SyncObject) {
				return this.FindUpdate(GetCurrentExchangeServerVersionInfo());
			}
		}

		/// <summary>
		/// Looks up a matching update
		/// </summary>
		/// <param name="current"></param>
		/// <returns></returns>
		private ExchangeServerVersionInfo FindUpdate(ExchangeServerVersionInfo current) {
			// Scans the whole sorted list and keeps the last entry that qualifies, so it returns
			// the highest eligible build, not the nearest. A candidate must share the product
			// family, be strictly newer, and either require nothing or require exactly the current
			// build's version or its requirement. Returns null when current is null or nothing
			// qualifies.
			ExchangeServerVersionInfo latestMatch = null;
			lock (this.SyncObject) {
				if (current != null) {
					long currentLongVersionNumber = current.LongVersionNumber;
					foreach (ExchangeServerVersionInfo exchangeServerVersionInfo in this.List) {
						if (exchangeServerVersionInfo.ExchangeServerVersion == current.ExchangeServerVersion &&
							currentLongVersionNumber < exchangeServerVersionInfo.LongVersionNumber) {
							if (String.IsNullOrEmpty(exchangeServerVersionInfo.RequiredUpdate) ||
								exchangeServerVersionInfo.RequiredUpdate == current.RequiredUpdate ||
								exchangeServerVersionInfo.RequiredUpdate == current.Version) {
								latestMatch = exchangeServerVersionInfo;
							}
						}
					}
				}
			}

			return latestMatch;
		}

		/// <summary>
		/// Reads the file version of each .dll and .exe directly in the folder whose major and
		/// minor match the detected ones, looks each exact version up in List and keeps the highest
		/// hit. Any exception is logged and the best hit so far is returned; null means no file
		/// matched a listed build.
		/// </summary>
		private string FindVersionNumberFromDlls(string installationDirectory, int majorVersion, int minorVersion) {
			ExchangeServerVersionInfo latestMatch = null;
			try {
				DirectoryInfo di = new DirectoryInfo(installationDirectory);
				foreach (FileInfo fi in di.GetFiles()) {
					string fileExtension = fi.Extension;
					if (Functions.StringCompareIgnoreCase(fileExtension, ".dll") ||
						Functions.StringCompareIgnoreCase(fileExtension, ".exe")) {
						FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(fi.FullName);
						if (fvi.FileMajorPart == majorVersion &&
							fvi.FileMinorPart == minorVersion) {
							// Version parts are joined as major.minor.build.private, e.g. 15, 1,
							// 2507, 6 gives "15.1.2507.6", before conversion for the exact lookup.
							long fileLongVersionNumber = Conversion.ConvertVersionNumberToLong(
								fvi.FileMajorPart + "." +
									fvi.FileMinorPart + "." +
									fvi.FileBuildPart + "." +
									fvi.FilePrivatePart);
							ExchangeServerVersionInfo exchangeServerVersionInfo =
								this.List.Find(
									delegate(ExchangeServerVersionInfo esvi) {
										return esvi.LongVersionNumber == fileLongVersionNumber;
									});
							if (exchangeServerVersionInfo != null) {
								if (latestMatch == null ||
									latestMatch.LongVersionNumber < exchangeServerVersionInfo.LongVersionNumber) {
									latestMatch = exchangeServerVersionInfo;
								}
							}
						}
					}
				}
			} catch (Exception ex) {
				if (ExceptionLog.Enabled) {
					ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
				}
			}
			return latestMatch == null ? null : latestMatch.Version;
		}

		/// <summary>
		/// Works out the installed build: find the bin folder, prefer a version taken from its
		/// files, match that against the list, derive an entry if unlisted, and finally create an
		/// "Unknown" entry by major version. Returns null for a major version other than 6, 8, 14
		/// or 15 when nothing else matched.
		/// </summary>
		public ExchangeServerVersionInfo GetCurrentExchangeServerVersionInfo() {
			SimpleServerDirectory serverDirectory = new SimpleServerDirectory();
			int major, minor, build, private_part;
			serverDirectory.GetExchangeServerVersionUsingSimpleCheck(out major, out minor, out build, out private_part);
			string installationDirectory;
			serverDirectory.GetExchangeServerInstallationDirectoryUsingSimpleCheck(out installationDirectory);
			installationDirectory = Path.Combine(installationDirectory, "bin");
			// When the reported folder has no bin directory, a standard location is chosen by
			// major version; other majors keep the missing path and skip the file scan.
			if (!Directory.Exists(installationDirectory)) {
				switch (major) {
					case 6:
						if (minor == 0) {
							installationDirectory = Path.Combine(EnvironmentEx.GetProgramsX86Directory(), "Exchsrvr\\bin");
						} else if (minor == 5) {
							installationDirectory = Path.Combine(EnvironmentEx.GetProgramsX86Directory(), "Exchsrvr\\bin");
						}
						break;
					case 8:
						installationDirectory = Path.Combine(EnvironmentEx.GetProgramsDirectory(), "Microsoft\\Exchange Server\\bin");
						break;
					case 14:
						installationDirectory = Path.Combine(EnvironmentEx.GetProgramsDirectory(), "Microsoft\\Exchange Server\\V14\\bin");
						break;
					case 15:
						installationDirectory = Path.Combine(EnvironmentEx.GetProgramsDirectory(), "Microsoft\\Exchange Server\\V15\\bin");
						break;
				}
			}

			ExchangeServerVersionInfo versionInfo = null;
			string currentVersionNumber;
			if (Directory.Exists(installationDirectory)) {
				lock (this.SyncObject) {
					currentVersionNumber = this.FindVersionNumberFromDlls(installationDirectory, major, minor);
					if (currentVersionNumber == null) {
						// Without a matching file the version reported by the server directory is
						// used, e.g. "15.1.2507.6".
						currentVersionNumber = major + "." + minor + "." + build + "." + private_part;
					}

					// Try using build number
					versionInfo = this.List.Find(
							delegate(ExchangeServerVersionInfo esvi) {
								return esvi.Version == currentVersionNumber;
							});

					if (versionInfo == null) {
						// We have found a newer installation, probably missing from our list. Get the latest publised number.
						long currentLongVersionNumber = Conversion.ConvertVersionNumberToLong(currentVersionNumber);
						// The first entry seeds the choice, then larger entries not above the
						// current build replace it. With listed numbers 10, 20, 30 and current 25
						// the result is 20; with current 5 it stays 10.
						foreach (ExchangeServerVersionInfo esvi in this.List) {
							if (versionInfo == null ||
								(versionInfo.LongVersionNumber < esvi.LongVersionNumber &&
									esvi.LongVersionNumber <= currentLongVersionNumber)) {
								versionInfo = esvi;
							}
						}

						if (versionInfo != null) {
							// The new entry keeps the installed version string but borrows name
							// and release date from the chosen listed build.
							versionInfo = new ExchangeServerVersionInfo(versionInfo.Name, currentVersionNumber, versionInfo.ReleaseDate);
							versionInfo.SanitizeValues();
						}
					}
				}
			} else {
				// Without a bin directory the list is not consulted, so the result falls to the
				// "Unknown" entries below.
				currentVersionNumber = major + "." + minor + "." + build + "." + private_part;
			}

			if (versionInfo == null) {
				switch (major) {
					case 6:
						if (minor == 0) {
							versionInfo = new ExchangeServerVersionInfo("Unknown Exchange 2000 version", currentVersionNumber, 1999, 1);
						} else if (minor == 5) {
							versionInfo = new ExchangeServerVersionInfo("Unknown Exchange 2003 version", currentVersionNumber, 1999, 1);
						}
						break;
					case 8:
						versionInfo = new ExchangeServerVersionInfo("Unknown Exchange 2007 version", currentVersionNumber, 1999, 1);
						break;
					case 14:
						versionInfo = new ExchangeServerVersionInfo("Unknown Exchange 2010 version", currentVersionNumber, 1999, 1);
						break;
					case 15:
						versionInfo = new ExchangeServerVersionInfo("Unknown Exchange 2013 version", currentVersionNumber, 1999, 1);
						break;
				}

				if (versionInfo != null) {
					versionInfo.SanitizeValues();
				}
			}
			return versionInfo;
		}

		/// <summary>
		/// Check for updates
		/// </summary>
		/// <param name="currentVersion"></param>
		/// <param name="updateVersionList"></param>
		/// <returns></returns>
		public bool CheckUpdateAvailable(out ExchangeServerVersionInfo currentVersion, out ExchangeServerVersionInfo[] updateVersionList) {
			// Follows the chain: each step asks FindUpdate for the best build reachable from the
			// last one found. It ends because each step needs a strictly larger LongVersionNumber.
			// Example: from an unlisted build, A needs nothing and B needs A's version; the first
			// step returns A, the second B, the third null, giving [A, B].
			lock (this.SyncObject) {
				currentVersion = this.GetCurrentExchangeServerVersionInfo();
				ExchangeServerVersionInfoList list = new ExchangeServerVersionInfoList();

				ExchangeServerVersionInfo current = currentVersion;
				while (true) {
					ExchangeServerVersionInfo entry = this.FindUpdate(current);
					if (entry == null) {
						break;
					}
					list.Add(entry);
					current = entry;
				}

				// An empty chain is reported as null rather than an empty array.
				updateVersionList = list.Count == 0 ? null : list.ToArray();
			}

			return updateVersionList != null && updateVersionList.Length != 0;
		}

		/// <summary>
		/// Keeps the input order and leaves the input list unchanged.
		/// </summary>
		public static ExchangeServerVersionInfoList GetSpecificExchangeServerVersions(ExchangeServerVersionEnum exchangeServerVersion, ExchangeServerVersionInfoList list) {
			ExchangeServerVersionInfoList newList = new ExchangeServerVersionInfoList(list.Count);
			foreach (ExchangeServerVersionInfo esvi in list) {
				if (esvi.ExchangeServerVersion == exchangeServerVersion) {
					newList.Add(esvi);
				}
			}

			return newList;
		}

		/// <summary>
		/// Sorts in place, ascending by LongVersionNumber; FindUpdate relies on this order for its
		/// last-match rule.
		/// </summary>
		public static void SortList(ExchangeServerVersionInfoList list) {
			list.Sort(
				delegate(ExchangeServerVersionInfo evi1, ExchangeServerVersionInfo evi2) {
					return evi1.LongVersionNumber.CompareTo(evi2.LongVersionNumber);
				});
		}

		public static ExchangeServerVersionInfoList BuildListFromXml(string xml) {
			// The string is encoded as UTF-8 bytes before parsing.
			using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(xml))) {
				return BuildListFromXml(stream);
			}
		}

		public static ExchangeServerVersionInfoList BuildListFromXml(Stream stream) {
			try {
				XmlDocument doc = new XmlDocument();
				// No resolver, so external resources such as DTDs are not fetched while loading.
				doc.XmlResolver = null;
				doc.Load(stream);
				return BuildListFromXml(doc);
			} catch (Exception) {
			}

			// Unreadable XML gives an empty list rather than an exception.
			return new ExchangeServerVersionInfoList(0);
		}

		public static ExchangeServerVersionInfoList BuildListFromXmlFile(string xmlPath) {
			try {
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(xmlPath);
				return BuildListFromXml(doc);
			} catch (Exception) {
			}

			return new ExchangeServerVersionInfoList(0);
		}

		public static ExchangeServerVersionInfoList BuildListFromXml(XmlDocument doc) {
			// Reads the schema version from the root element's version attribute, defaulting to 1
			// when absent or not a number. Entries that fail to read are dropped and the rest
			// sorted. Any exception, such as a missing root element, stops parsing and returns the
			// entries gathered so far, unsorted if it struck mid-loop.
			ExchangeServerVersionInfoList list = new ExchangeServerVersionInfoList(120);
			try {
				int xmlSchemaVersion = 1;
				XmlNode rootNode = doc.SelectSingleNode("/ExchangeServerVersionInfo");
				XmlAttribute xmlSchemaVersionAttribute = rootNode.Attributes["version"];
				if (xmlSchemaVersionAttribute == null ||
					!Int32.TryParse(xmlSchemaVersionAttribute.Value, out xmlSchemaVersion)) {
					xmlSchemaVersion = 1;
				}

				XmlNodeList listInXml = doc.SelectNodes("/ExchangeServerVersionInfo/Exchange");
				foreach (XmlNode node in listInXml) {
					ExchangeServerVersionInfo esvi = ReadFromXml(node, xmlSchemaVersion);
					if (esvi != null) {
						list.Add(esvi);
					}
				}
				SortList(list);
			} catch (Exception) {
			}

			return list;
		}

		private static ExchangeServerVersionInfo ReadFromXml(XmlNode exchangeElement, int schemaVersion) {
			// Every schema version is read with the version 1 reader.
			return ReadFromXml_v1(exchangeElement);
		}

		/// <summary>
		/// Maps child elements by name; unknown names and empty values are skipped, so empty
		/// elements written by AppendToXml are read as unset. A bad service pack number or release
		/// date throws, and the whole entry then comes back as null.
		/// </summary>
		private static ExchangeServerVersionInfo ReadFromXml_v1(XmlNode exchangeElement) {
			try {
				ExchangeServerVersionInfo serverVersionInfo = new ExchangeServerVersionInfo();
				foreach (XmlNode node in exchangeElement.ChildNodes) {
					string nodeValue = node.InnerText;
					if (!String.IsNullOrEmpty(nodeValue)) {
						switch (node.Name) {
							case "Name":
							serverVersionInfo.Name = Functions.HtmlDecode(nodeValue);
							break;
							case "Version":
							serverVersionInfo.Version = nodeValue;
							// The product family comes from the parsed version just set: 6.0 gives
							// Exchange2000, other 6.x Exchange2003, 8 Exchange2007, 14
							// Exchange2010, 15.0, 15.1 and 15.2 give 2013, 2016 and 2019, anything
							// else Unknown. For example "15.1.2507.6" becomes Exchange2016.
							switch (serverVersionInfo.VersionNumber.Major) {
								case 6:
								serverVersionInfo.ExchangeServerVersion =
									serverVersionInfo.VersionNumber.Minor == 0
										? ExchangeServerVersionEnum.Exchange2000
										: ExchangeServerVersionEnum.Exchange2003;
								break;
								case 8:
								serverVersionInfo.ExchangeServerVersion = ExchangeServerVersionEnum.Exchange2007;
								break;
								case 14:
								serverVersionInfo.ExchangeServerVersion = ExchangeServerVersionEnum.Exchange2010;
								break;
								case 15:
								switch (serverVersionInfo.VersionNumber.Minor) {
									case 0:
									serverVersionInfo.ExchangeServerVersion = ExchangeServerVersionEnum.Exchange2013;
									break;
									case 1:
									serverVersionInfo.ExchangeServerVersion = ExchangeServerVersionEnum.Exchange2016;
									break;
									case 2:
									serverVersionInfo.ExchangeServerVersion = ExchangeServerVersionEnum.Exchange2019;
									break;
									default:
									serverVersionInfo.ExchangeServerVersion = ExchangeServerVersionEnum.Unknown;
									break;
								}								
								break;
								default:
								serverVersionInfo.ExchangeServerVersion = ExchangeServerVersionEnum.Unknown;
								break;
							}
							break;
							case "ServicePackLevel":
							serverVersionInfo.ServicePackLevel = Convert.ToInt32(nodeValue);
							break;
							case "ReleaseDate":
							serverVersionInfo.ReleaseDate = DateTime.Parse(nodeValue);
							break;
							case "KBArticleUrl":
							serverVersionInfo.KnowledgeBaseArticleUrl =
								Functions.HtmlDecode(nodeValue);
							break;
							case "DownloadUrl":
							serverVersionInfo.DownloadUrl = Functions.HtmlDecode(nodeValue);
							break;
							case "RequiredUpdate":
							serverVersionInfo.RequiredUpdate = nodeValue;
							break;
						}
					}
				}

				return serverVersionInfo;
			} catch (Exception) {
			}

			return null;
		}

		/// <summary>
		/// Writes schema version 1 in the element layout ReadFromXml_v1 reads, in list order.
		/// </summary>
		public static string BuildXmlFromList(ExchangeServerVersionInfoList list) {
			StringBuilder xml = new StringBuilder(32 * 1024);
			const int xmlSchemaVersion = 1;
			xml.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n");
			xml.Append("<ExchangeServerVersionInfo version=\"" + xmlSchemaVersion + "\">");
			foreach (ExchangeServerVersionInfo entry in list) {
				AppendToXml(xml, entry);
			}
			xml.Append("</ExchangeServerVersionInfo>");
			return xml.ToString();
		}

		private static void AppendToXml(
			StringBuilder xml,
			ExchangeServerVersionInfo current) {
			xml.Append("<Exchange>");
			xml.Append("<Name>");
			xml.Append(Functions.HtmlEncode(current.Name));
			xml.Append("</Name>");
			xml.Append("<Version>");
			// Version and RequiredUpdate are written as is, while name and URLs are HTML-encoded
			// and decoded again on reading.
			xml.Append(current.Version);
			xml.Append("</Version>");
			xml.Append("<ServicePackLevel>");
			xml.Append(current.ServicePackLevel);
			xml.Append("</ServicePackLevel>");
			xml.Append("<ReleaseDate>");
			// Written as year-month-day, a form DateTime.Parse reads back.
			xml.Append(current.ReleaseDate.ToString("yyyy-MM-dd"));
			xml.Append("</ReleaseDate>");

			if (!String.IsNullOrEmpty(current.KnowledgeBaseArticleUrl)) {
				xml.Append("<KBArticleUrl>");
				xml.Append(Functions.HtmlEncode(current.KnowledgeBaseArticleUrl));
				xml.Append("</KBArticleUrl>");
			} else {
				xml.Append("<KBArticleUrl/>");
			}

			if (!String.IsNullOrEmpty(current.DownloadUrl)) {
				xml.Append("<DownloadUrl>");
				xml.Append(Functions.HtmlEncode(current.DownloadUrl));
				xml.Append("</DownloadUrl>");
			} else {
				xml.Append("<DownloadUrl/>");
			}

			if (!String.IsNullOrEmpty(current.RequiredUpdate)) {
				xml.Append("<RequiredUpdate>");
				xml.Append(current.RequiredUpdate);
				xml.Append("</RequiredUpdate>");
			} else {
				xml.Append("<RequiredUpdate/>");
			}

			xml.Append("</Exchange>");
		}

		#region ISingleton Members

		public SingletonDisposeStrategyEnum DisposeStrategy {
			get {
				return SingletonDisposeStrategyEnum.NonSharedInstance;
			}
		}

		public void Dispose() {
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing) {
			if (disposing) {
				this.StopSynchronizationTimer();
				if (this._list != null) {
					this._list.Clear();
					this._list = null;
				}
			}
		}
		#endregion

		/// <summary>
		/// Reads the Enabled flag under the Exchange server settings path. An absent node enables
		/// synchronization and any text other than a case-insensitive "true" disables it. If no
		/// settings path exists the setting is left unchanged; the timer is not started or stopped
		/// here.
		/// </summary>
		public void OnGlobalMasterServiceSettingsSynchronizeCallback(XmlDocument doc) {
			String exchangeServerXmlPath = ExchangeGlobalMasterServiceSettingsExchangeServerPathProvider.GetExchangeServerXmlPath();

			if (exchangeServerXmlPath != null) {
				String exchangeServerVersionInfoManagerEnabledXmlPath = exchangeServerXmlPath + "/ExchangeServerVersionInfoManager/Enabled";

				XmlNode node = doc.SelectSingleNode(exchangeServerVersionInfoManagerEnabledXmlPath);
				if (node != null) {
					ExchangeConfiguration.SynchronizeExchangeServerVersionInfo = Functions.StringCompareIgnoreCase(node.InnerText, "true");
				} else {
					ExchangeConfiguration.SynchronizeExchangeServerVersionInfo = true;
				}
			}
		}
	}
}
