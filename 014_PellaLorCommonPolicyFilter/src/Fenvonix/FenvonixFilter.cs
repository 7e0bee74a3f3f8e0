/*
 * Scans each mail's raw EML through the antivirus core and turns a detection into a filter result.
 * Depending on the configured clean type, that result deletes the mail, replaces it, or only marks
 * it manipulated. Native scan handles are costly, so they are pooled in a static map keyed by a
 * bit combination of the scan settings. Instances with identical settings therefore share idle
 * handles. Loading settings drains the pool for the old key before the key is recomputed. Disposal
 * and uninitialization drain it as well.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PellaLor.Common.Core.Antivirus;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO.Compression.Zip;
using PellaLor.Common.IO.Compression.Zip.Compression.Streams;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Reflection;
using PellaLor.Common.Threading;

namespace PellaLor.Common.Policy.Filter.Fenvonix
{
	public abstract class FenvonixFilter : MailFilter
	{
		/// <summary>
		/// Password for the zip built by ReplaceWithSafeContentAttachOriginal; the replacement body
		/// written there contains the same literal text.
		/// </summary>
		private const string ENCRYPTION_PASSWORD = @"IKNOWWHATIAMDOING";
		/// <summary>
		/// Read once in the static constructor, so a change in engine availability is not seen
		/// until the type is reloaded.
		/// </summary>
		private static readonly Boolean _pluginAllowed;
		private IAntivirus _antivirusCore;

		/// <summary>
		/// Each settings group uses its own bits, so every combination of scan type, heuristic
		/// level and scan flags yields a distinct key.
		/// </summary>
		[Flags]
		private enum SettingsConfigurationIdentificationEnum : int
		{
			Unknown					= 0,
			ScanTypeNormal			= 1 << 0,
			ScanTypeQuick			= 1 << 1,
			ScanTypeFull			= 1 << 2,
			HeuristicLevelNormal	= 1 << 3,
			HeuristicLevelOff		= 1 << 4,
			HeuristicLevelHigh		= 1 << 5,
			AntivirusScanning		= 1 << 6,
			SpywareScanning			= 1 << 7
		}

		/// <summary>
		/// Key of this instance's handle pool; it is computed from the default settings in the
		/// constructor and recomputed on every settings load.
		/// </summary>
		private SettingsConfigurationIdentificationEnum _settingsConfigurationIdentification;
		private FenvonixFilterSettings	_settings						= new FenvonixFilterSettings();
		/// <summary>
		/// Applies until LoadSettingsCallback picks the clean type for this filter's mail
		/// direction.
		/// </summary>
		private FenvonixFilterSettings.CleanTypeEnum _cleanType		= FenvonixFilterSettings.CleanTypeEnum.ReplaceContentWithSafeContentAttachOriginal;
		private readonly FenvonixFilterTypeEnum _filterType;
		/// <summary>
		/// One lock for all instances because the map is static. Every access takes the write lock,
		/// since lookups are followed by Add, Push or Pop.
		/// </summary>
		private static readonly IReaderWriterLock _scannerHandleMapReaderWriterLock	= new SpinReaderWriterLock();
		private static readonly Boolean _doExtendedAttachmentScan;
		/// <summary>
		/// Per settings key, a stack of idle native scan handles; a handle taken out is absent from
		/// the stack until it is pushed back.
		/// </summary>
		private static readonly Dictionary<SettingsConfigurationIdentificationEnum, Stack<IntPtr>> _scannerHandleMap;
		/// <summary>
		/// Set only when this instance obtained a new handle from the core; ReleaseScannerHandle
		/// does nothing while it is false.
		/// </summary>
		private Boolean _hasCreatedScanHandle;

		static FenvonixFilter()
		{
			_pluginAllowed = Configuration.AntivirusEngineAvailable;
			_doExtendedAttachmentScan = Configuration.ExtendedAntivirusFiltering;
			_scannerHandleMap = new Dictionary<SettingsConfigurationIdentificationEnum, Stack<IntPtr>>();

			// Only AntivirusCore through COM server implementation has the need for recreating handles
			if (AntivirusCore.IsUsingCOMServer == true)
			{
				SolutionEventPool.Current.SubscribeStatic(@"FENVONIXRECREATESCANNERHANDLES", OnRecreateScannerHandles, typeof(FenvonixFilter));
			}
		}

		private FenvonixFilter()
		{
			// Do nothing
		}

		/// <summary>
		/// _antivirusCore stays null when the engine is unavailable; FilterMessageCallback checks
		/// for that before scanning.
		/// </summary>
		protected FenvonixFilter(FenvonixFilterTypeEnum filterType)
		{
			_filterType = filterType;

			if (_pluginAllowed == true)
			{
				_antivirusCore = AntivirusCore.Current;
			}

			_settingsConfigurationIdentification = CalculateSettingsConfigurationIdentification(_settings);
		}

		public override Boolean PluginAllowed
		{
			get
			{
				return _pluginAllowed;
			}
		}

		protected override void UninitializeMailFilterCallback()
		{
			// Idle handles are released before the base class tears down.
			ReleaseScannerHandle();
			base.UninitializeMailFilterCallback();
		}

		private static void OnRecreateScannerHandles(Object sender, EventArgs e)
		{
			// Runs on a background invocation, so the event source does not wait for the write
			// lock.
			AsynchroniousInvoke.FireAndForget(OnRecreateScannerHandlesInternal);
		}

		private static void OnRecreateScannerHandlesInternal()
		{
			using (ReaderWriterLockManager rwLockManager = new ReaderWriterLockManager(_scannerHandleMapReaderWriterLock, ReaderWriterLockTypeEnum.WriteLock))
			{
				// Drops every pooled stack without calling ReleaseHandle. Handles currently in use
				// find no stack when returned, so ReleaseScannerHandleToCache does not push them.
				_scannerHandleMap.Clear();
			}
		}

		/// <summary>
		/// Returns a pooled handle if one is idle, otherwise asks the core for a new one outside
		/// the lock. Returns IntPtr.Zero when creation fails.
		/// </summary>
		private IntPtr GetScannerHandle()
		{
			IntPtr createdHandle;
			Stack<IntPtr> stack;

			using (ReaderWriterLockManager rwLockManager = new ReaderWriterLockManager(_scannerHandleMapReaderWriterLock, ReaderWriterLockTypeEnum.WriteLock))
			{
				// Creating the empty stack here lets ReleaseScannerHandleToCache find it when the
				// new handle is returned.
				if (false == _scannerHandleMap.TryGetValue(_settingsConfigurationIdentification, out stack))
				{
					stack = new Stack<IntPtr>(4);
					_scannerHandleMap.Add(_settingsConfigurationIdentification, stack);
				}

				if (0 != stack.Count)
				{
					return stack.Pop();
				}
			}
			
			// The settings enums are cast to the core's enums by numeric value.
			if (_antivirusCore.GetScanHandle(_settings.ScanSpyware, _settings.ScanVirus, (AntivirusCore.AVE_Scan_type_t)_settings.ScanType, (AntivirusCore.AVE_Heu_level_t)_settings.HeuristicLevel, out createdHandle))
			{
				_hasCreatedScanHandle = true;
				return createdHandle;
			}
			else
			{
				return IntPtr.Zero;
			}
		}

		/// <summary>
		/// Releases every idle handle under the current key, including handles pushed by other
		/// instances that share this key. Handles checked out at that moment are not in the stack
		/// and are untouched.
		/// </summary>
		private void ReleaseScannerHandle()
		{
			if (_hasCreatedScanHandle == true)
			{
				Stack<IntPtr> stack;

				using (ReaderWriterLockManager rwLockManager = new ReaderWriterLockManager(_scannerHandleMapReaderWriterLock, ReaderWriterLockTypeEnum.WriteLock))
				{
					if (_scannerHandleMap.TryGetValue(_settingsConfigurationIdentification, out stack) == true)
					{
						while (0 != stack.Count)
						{
							_antivirusCore.ReleaseHandle(stack.Pop());
						}
					}
				}

				_hasCreatedScanHandle = false;
			}
		}

		private void ReleaseScannerHandleToCache(IntPtr scannerHandle)
		{
			Stack<IntPtr> stack;

			using (ReaderWriterLockManager rwLockManager = new ReaderWriterLockManager(_scannerHandleMapReaderWriterLock, ReaderWriterLockTypeEnum.WriteLock))
			{
				if (_scannerHandleMap.TryGetValue(_settingsConfigurationIdentification, out stack) == true)
				{
					stack.Push(scannerHandle);
				}
			}
		}

		/// <summary>
		/// Returns true or throws; it never returns false. A null virusName after a successful scan
		/// means the buffer is clean, and the result stays as the caller set it.
		/// </summary>
		private Boolean PerformScan(IMailFilterTransaction transaction, Byte[] buffer, UInt32 length, IntPtr scannerHandle)
		{
			String virusName;

			if (_antivirusCore.Scan(buffer, length, scannerHandle, out virusName) == true)
			{
				if (virusName != null)
				{
					// The antivirus filters pass the combined flags to the base constructor, so
					// they reach the malware branch.
					switch (_filterType)
					{
						case FenvonixFilterTypeEnum.Antivirus:
							transaction.FilterResult.Reason = @"Mail infected with virus ("+virusName+@")";
							break;
						case FenvonixFilterTypeEnum.Spyware:
							transaction.FilterResult.Reason = @"Mail infected with spyware ("+virusName+@")";
							break;
						case FenvonixFilterTypeEnum.Antivirus | FenvonixFilterTypeEnum.Spyware:
							transaction.FilterResult.Reason = @"Mail infected with malware ("+virusName+@")";
							break;
					}

					switch (_cleanType)
					{
						case FenvonixFilterSettings.CleanTypeEnum.DeleteEmail:
							transaction.FilterResult.Result = MailFilterResponseEnum.DeleteEmail;
							break;
						case FenvonixFilterSettings.CleanTypeEnum.ReplaceContentWithSafeContentAttachOriginal:
							transaction.FilterResult.Result = MailFilterResponseEnum.EmailManipulated;
							transaction.FilterResult.EmailManipulationHandler = ReplaceWithSafeContentAttachOriginal;
							break;
						case FenvonixFilterSettings.CleanTypeEnum.ReplaceContentWithSafeContent:
							transaction.FilterResult.Result = MailFilterResponseEnum.EmailManipulated;
							transaction.FilterResult.EmailManipulationHandler = ReplaceWithSafeContent;
							break;
						// Marks the mail as manipulated but sets no manipulation handler, so the
						// content is not replaced.
						case FenvonixFilterSettings.CleanTypeEnum.LeaveEmailIntact:
							transaction.FilterResult.Result = MailFilterResponseEnum.EmailManipulated;
							break;
					}
				}

				return true;
			}
			else
			{
				// A failed scan raises an exception instead of letting the mail pass as clean.
				throw new MailFilterException(ModuleGUID, @"Failed to scan e-mail");
			}
		}

		protected override void FilterMessageCallback(IMailFilterTransaction transaction)
		{
			// The default is delivery. When DetectionType is None, or the engine is not allowed,
			// the method returns with that result and nothing is scanned.
			transaction.CacheFilterResult = MailFilterCacheFilterResultEnum.CacheResult;
			transaction.FilterResult.Result = MailFilterResponseEnum.DeliverEmail;

			if (_settings.DetectionType != FenvonixFilterSettings.DetectionTypeEnum.None)
			{
				if (_pluginAllowed == false)
				{
					return;
				}

				if (_antivirusCore == null)
				{
					throw new MailFilterException(ModuleGUID, @"Antivirus Core not initialized");
				}

				// Starts at zero so the finally block returns only a handle that was actually
				// obtained.
				IntPtr scannerHandle = IntPtr.Zero;

				try
				{
					scannerHandle = GetScannerHandle();

					if (scannerHandle != IntPtr.Zero)
					{
						IASCIIStringBuffer buffer = transaction.Mail.Eml;

						// Only the first Length bytes of InternalBuffer are scanned.
						if (PerformScan(transaction, buffer.InternalBuffer, (UInt32)buffer.Length, scannerHandle) == false)
						{
							// PerformScan raises the correct exception
						}
					}
					else
					{
						throw new MailFilterException(ModuleGUID, @"Failed to create scan handle");
					}
				}
				catch (Exception exception)
				{
					if (ExceptionLog.Enabled == true)
					{
						ExceptionLog.Publish(exception, ExceptionLevelEnum.Error, false);
					}

					// The exception is rethrown after logging, so the caller still sees the
					// failure.
					throw;
				}
				finally
				{
					// The handle goes back to the pool even when the scan threw.
					if (scannerHandle != IntPtr.Zero)
					{
						ReleaseScannerHandleToCache(scannerHandle);
					}
				}
			}
		}

		protected override void LoadSettingsCallback(IMailFilterSettings settings)
		{
			// A settings object of another type becomes null here, and the overload below then
			// ignores it.
			LoadSettingsCallback(settings as FenvonixFilterSettings);
		}

		private void LoadSettingsCallback(FenvonixFilterSettings settings)
		{
			if (settings != null)
			{
				_settings = settings;

				// The clean type follows the direction this filter's information provider
				// supports; other directions keep the previous clean type.
				switch (InformationProvider.SupportedMailDirection)
				{
					case MailDirectionEnum.RecievedExternally:
						_cleanType = _settings.CleanTypeInbound;
						break;
					case MailDirectionEnum.SentToExternal:
						_cleanType = _settings.CleanTypeOutbound;
						break;
					case MailDirectionEnum.Internal:
						_cleanType = _settings.CleanTypeInternal;
						break;
				}

				// The drain must run before the key is recomputed, because it empties the stack
				// under the old key.
				ReleaseScannerHandle();
				_settingsConfigurationIdentification = CalculateSettingsConfigurationIdentification(_settings);
			}
		}

		/// <summary>
		/// Combines one bit per settings group. For example, High heuristics (32), Quick scan (2),
		/// virus scanning (64) and spyware scanning (128) give 226. Values not matched by any case
		/// add no bit, and all-unmatched settings give Unknown (0).
		/// </summary>
		private static SettingsConfigurationIdentificationEnum CalculateSettingsConfigurationIdentification(FenvonixFilterSettings settings)
		{
			SettingsConfigurationIdentificationEnum configurationEnum = SettingsConfigurationIdentificationEnum.Unknown;

			switch (settings.HeuristicLevel)
			{
				case FenvonixFilterSettings.HeuristicLevelEnum.High:
					configurationEnum |= SettingsConfigurationIdentificationEnum.HeuristicLevelHigh;
					break;
				case FenvonixFilterSettings.HeuristicLevelEnum.Normal:
					configurationEnum |= SettingsConfigurationIdentificationEnum.HeuristicLevelNormal;
					break;
				case FenvonixFilterSettings.HeuristicLevelEnum.Off:
					configurationEnum |= SettingsConfigurationIdentificationEnum.HeuristicLevelOff;
					break;
			}

			switch (settings.ScanType)
			{
				case FenvonixFilterSettings.ScanTypeEnum.Full:
					configurationEnum |= SettingsConfigurationIdentificationEnum.ScanTypeFull;
					break;
				case FenvonixFilterSettings.ScanTypeEnum.Normal:
					configurationEnum |= SettingsConfigurationIdentificationEnum.ScanTypeNormal;
					break;
				case FenvonixFilterSettings.ScanTypeEnum.Quick:
					configurationEnum |= SettingsConfigurationIdentificationEnum.ScanTypeQuick;
					break;
			}

			if (settings.ScanVirus == true)
			{
				configurationEnum |= SettingsConfigurationIdentificationEnum.AntivirusScanning;
			}

			if (settings.ScanSpyware == true)
			{
				configurationEnum |= SettingsConfigurationIdentificationEnum.SpywareScanning;
			}

			return configurationEnum;
		}

		public override void ClearCache()
		{
			// Do nothing
		}

		public override Guid UpdateModuleGUID
		{
			get
			{
				return FilterCommonConfiguration.UPDATE_MODULE_GUID;
			}
		}

		/// <summary>
		/// Builds a new mail from the localized body template with the filter reason inserted, in
		/// an HTML form and a plain-text form. It copies the original's direction, sender IP,
		/// senders and most headers. On any exception it disposes the partial result, logs, and
		/// returns false with a null mail.
		/// </summary>
		private static Boolean ReplaceWithSafeContent(IPluginMail originalEmail, IPluginUser user, String filterResultReason, out IPluginMail manipulatedEmail)
		{
			manipulatedEmail = null;

			IMail mail = null;
			
			try
			{
				ISolutionEmailFormatter solutionEmailFormatter	= ObjectContainer.ResolveSingleton<ISolutionEmailFormatter>(true);

				String replacementText						= String.Format(FenvonixFilterTextResource.GetText(user.LanguageID, FenvonixFilterTextResource.TextIDReplaceWithSafeContentBody), @"<br/><br/><b>"+filterResultReason+@"</b>");
				String replacementTextPlain					= String.Format(FenvonixFilterTextResource.GetText(user.LanguageID, FenvonixFilterTextResource.TextIDReplaceWithSafeContentBody), "\r\n\r\n"+filterResultReason);
				mail										= solutionEmailFormatter.CreateSolutionEmail(replacementText, true, null);
				mail.TextBody								= replacementTextPlain;
				manipulatedEmail							= new Core.Mail.CoreMail(mail);
				manipulatedEmail.MailDirection				= originalEmail.MailDirection;
				manipulatedEmail.SenderIPAddress			= originalEmail.SenderIPAddress;
				manipulatedEmail.SenderEmailAddressCollection.AddRange(originalEmail.SenderEmailAddressCollection);

				mail.Dispose();
				mail = null;

				// Headers describing the original body's MIME structure, and its Message-ID, are
				// not copied; the new mail keeps its own.
				foreach (MailHeaderItem mailHeader in originalEmail.AllHeaders)
				{
					switch (mailHeader.MailHeaderType)
					{
						case MailHeaderTypeEnum.MIME_VERSION:
						case MailHeaderTypeEnum.MESSAGE_ID:
						case MailHeaderTypeEnum.CONTENT_TYPE:
						case MailHeaderTypeEnum.CONTENT_TRANSFER_ENCODING:
						case MailHeaderTypeEnum.CONTENT_DISPOSITION:
						case MailHeaderTypeEnum.CONTENT_ID:
							// Do not add this header
							break;
						default:
							// The reference is added before the header is attached, because the
							// same header object stays in the original mail's collection.
							mailHeader.AddReference();
							manipulatedEmail.AllHeaders.Add(mailHeader);
							break;
					}
				}

				return true;
			}
			catch (Exception exception)
			{
				if (manipulatedEmail != null)
				{
					manipulatedEmail.Dispose();
					manipulatedEmail				= null;
				}

				if (ExceptionLog.Enabled == true)
				{
					ExceptionLog.Publish(exception, ExceptionLevelEnum.Error);
				}
			}
			finally
			{
				if (mail != null)
				{
					mail.Dispose();
					mail	= null;
				}
			}

			return false;
		}

		/// <summary>
		/// Zips the original EML as the single entry "mail.eml" at the highest compression level
		/// with ENCRYPTION_PASSWORD. It builds a new mail from two nested localized templates,
		/// copies direction, sender IP, senders and non-MIME headers, and attaches the archive. On
		/// failure it disposes the partial mail, logs, and returns false.
		/// </summary>
		private static Boolean ReplaceWithSafeContentAttachOriginal(IPluginMail originalMail, IPluginUser user, String filterResultReason, out IPluginMail manipulatedMail)
		{
			IASCIIStringBuffer buffer		= null;
			Stream stream					= null;

			manipulatedMail					= null;
			
			ZipOutputStream outputStream	= null;

			try
			{
				buffer      											= new ASCIIStringBuffer(originalMail.Eml.Length);
				stream          										= buffer.GetStream();
				buffer.Dispose();
				buffer													= null;

				outputStream											= new ZipOutputStream(stream);
				// Keeps the underlying stream open after the zip stream is closed, because the
				// stream is attached to the mail afterwards.
				outputStream.IsStreamOwner								= false;
				outputStream.SetLevel(9);
				outputStream.Password									= ENCRYPTION_PASSWORD;

				outputStream.PutNextEntry(new ZipEntry("mail.eml"));
				outputStream.Write(originalMail.Eml.InternalBuffer, 0, originalMail.Eml.Length);
				// Finish writes the archive's closing records into the stream before the zip
				// stream is closed.
				outputStream.Finish();

				outputStream.Close();
				outputStream.Dispose();
				outputStream											= null;

				// The outer template receives, in order, the inner reason text, a separator, the
				// password line, and an opening and closing emphasis markup pair. The plain-text
				// version below passes empty strings for that markup.
				String replacementText	= String.Format(FenvonixFilterTextResource.GetText(user.LanguageID, FenvonixFilterTextResource.TextIDReplaceWithSafeContentBodyAndAttachOriginal),
														String.Format(FenvonixFilterTextResource.GetText(user.LanguageID, FenvonixFilterTextResource.TextIDReplaceWithSafeContentBody), "<br/><br/><b>"+filterResultReason+@"</b><br/><br/>"),
														@"<br/><br/>",
														@"<b><i>IKNOWWHATIAMDOING</i></b><br/><br/>",
														@"<b><font color=""red"">",
														@"</font></b>");

				String replacementTextPlain	= String.Format(FenvonixFilterTextResource.GetText(user.LanguageID, FenvonixFilterTextResource.TextIDReplaceWithSafeContentBodyAndAttachOriginal),
														String.Format(FenvonixFilterTextResource.GetText(user.LanguageID, FenvonixFilterTextResource.TextIDReplaceWithSafeContentBody), "\r\n\r\n"+filterResultReason+"\r\n\r\n"),
														"\r\n\r\n",
														"IKNOWWHATIAMDOING\r\n\r\n",
														String.Empty,
														String.Empty);

				manipulatedMail											= ObjectContainer.ResolveSingleton<ISolutionEmailFormatter>(true).CreateSolutionEmail(replacementText, true, null);
				
				manipulatedMail.TextBody								= replacementTextPlain;
				manipulatedMail.MailDirection							= originalMail.MailDirection;
				manipulatedMail.SenderIPAddress							= originalMail.SenderIPAddress;
				manipulatedMail.SenderEmailAddressCollection.AddRange(originalMail.SenderEmailAddressCollection);
				manipulatedMail.TextBody								= replacementTextPlain;

				foreach (MailHeaderItem mailHeader in originalMail.AllHeaders)
				{
					switch (mailHeader.MailHeaderType)
					{
						case MailHeaderTypeEnum.MIME_VERSION:
						case MailHeaderTypeEnum.MESSAGE_ID:
						case MailHeaderTypeEnum.CONTENT_TYPE:
						case MailHeaderTypeEnum.CONTENT_TRANSFER_ENCODING:
						case MailHeaderTypeEnum.CONTENT_DISPOSITION:
						case MailHeaderTypeEnum.CONTENT_ID:
							// Do not add this header
							break;
						default:
							mailHeader.AddReference();
							manipulatedMail.AllHeaders.Add(mailHeader);
							break;
					}
				}

				// Rewinds the stream, since writing the zip left its position at the end.
				stream.Position 										= 0;

				manipulatedMail.AddAttachment(stream, "INFECTED_DO_NOT_OPEN.zip", "application/x-zip-compressed");

				stream.Dispose();
				stream													= null;

				return true;
			}
			catch (Exception exception)
			{
				if (manipulatedMail != null)
				{
					manipulatedMail.Dispose();
					manipulatedMail										= null;
				}

				if (ExceptionLog.Enabled == true)
				{
					ExceptionLog.Publish(exception, ExceptionLevelEnum.Error);
				}
			}
			finally
			{
				if (outputStream != null)
				{
					outputStream.Dispose();
					outputStream										= null;
				}

				if (stream != null)
				{
					stream.Dispose();
					stream												= null;
				}

				if (buffer != null)
				{
					buffer.Dispose();
					buffer												= null;
				}
			}

			return false;
		}

		protected override void Dispose(Boolean disposing)
		{
			// Idle pooled handles for this key are released before the core itself is disposed.
			ReleaseScannerHandle();

			if (_antivirusCore != null)
			{
				_antivirusCore.Dispose();
				_antivirusCore = null;
			}

			base.Dispose(disposing);
		}
	}
}
