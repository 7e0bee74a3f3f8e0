using System;
using PellaLor.Common.Resources.Text;
using PellaLor.Enterprise.Resources.Text;

namespace PellaLor.Enterprise.Plugin.v1.Client.Service.MicrosoftUpdateMonitor
{
	/// <summary>
	/// Contains the texts of the Windows Update monitoring that the notification mails show.
	/// </summary>
	public sealed class WindowsUpdateMonitorServiceTextResource : IEnterpriseTextSection
	{
		#region Private Constants (1)

		/// <summary>
		/// Names the section that holds translated text.
		/// </summary>
		private const string TEXT_SECTION = "WindowsUpdateMonitorService";

		#endregion Private Constants

		#region Internal Constants (6)

		internal const int TextIDUpdateEntryCaptions = 3;
		internal const int TextIDWindowsUpdate = 11;
		internal const int TextIDNoUpdateEntriesPresent = 12;
		internal const int TextIDUpdatesAreAvailableNotification = 13;
		internal const int TextIDDiagnosticsHeader = 14;
		internal const int TextIDTheFollowingUpdatesAreAvailable = 15;

		#endregion Internal Constants

		#region Public Static Methods (2)

		/// <summary>
		/// Gets the specific text according to language selected.
		/// </summary>
		/// <param name="languageID">The language ID.</param>
		/// <param name="textID">The text ID.</param>
		/// <returns>Returns the specific text according to language selected.</returns>
		public static string GetText(int languageID, int textID)
		{
			string text;
			switch (textID)
			{
				case (int)TextID.ModuleName:
					text = "Microsoft Update Monitor";
					break;
				case (int)TextID.ModuleDescription:
					text = "Monitors the server for missing Windows updates";
					break;
				case (int)TextID.MicrosoftUpdates:
					text = "Microsoft updates";
					break;
				case (int)TextID.MonitoringEnabled:
					text = "Monitoring enabled";
					break;
				case (int)TextID.CheckTimes:
					text = "Check times";
					break;
				case (int)TextID.Description:
					// The administration's description of the monitor's settings.
					text = "At the chosen times the monitor checks whether Windows updates are missing on the server, and sends a notification when they are.";
					break;
				case (int)TextID.CheckNow:
					text = "Check now";
					break;
				case (int)TextID.CheckStarted:
					text = "The check for Windows updates has started";
					break;
				case (int)TextID.EnableMicrosoftUpdates:
					text = "Microsoft Update is not enabled on the server. Do you want to enable it?";
					break;
				case TextIDUpdateEntryCaptions:
					// The captions of an update entry on the administration's pages: title, severity, read-more
					// link and description.
					text = "Title,Severity,Read more,Description";
					break;
				case TextIDWindowsUpdate:
					text = "Windows Update";
					break;
				case TextIDNoUpdateEntriesPresent:
					// The diagnostics page when the server misses no update.
					text = "No missing updates were found";
					break;
				case TextIDUpdatesAreAvailableNotification:
					// The system notification of the administration when updates are missing.
					text = "Windows updates are available for the server";
					break;
				case TextIDDiagnosticsHeader:
					// The diagnostics page's header of the update entries.
					text = "Windows Update status";
					break;
				case TextIDTheFollowingUpdatesAreAvailable:
					text = "The following updates are available";
					break;
				case TextIDLastSynchronization:
					// the diagnostics page's time of the last check, in the server's time
					text = "Last checked: {0}";
					break;
				default:
					throw new ArgumentOutOfRangeException("textID");
			}

			// The English text is the fallback when the language has no entry for this ID.
			return TextResource.GetText(languageID, TEXT_SECTION, textID, text);
		}

		/// <summary>
		/// Gets the comma separated entries of a text according to language selected.
		/// </summary>
		/// <param name="languageID">The language ID.</param>
		/// <param name="textID">The text ID.</param>
		/// <returns>Returns the entries of the text.</returns>
		public static string[] GetMultipleEntryText(int languageID, int textID)
		{
			return TextResource.GetMultipleEntryText(GetText(languageID, textID), new[] { ',' });
		}

		#endregion Public Static Methods

		#region Public Constructors (1)

		/// <summary>
		/// Initializes a new instance of the <see cref="WindowsUpdateMonitorServiceTextResource"/> class.
		/// </summary>
		public WindowsUpdateMonitorServiceTextResource()
		{
			;
		}

		#endregion Public Constructors

		/// <summary>
		/// The time of the last check for Windows updates (the Exchange administration's older diagnostics page).
		/// </summary>
		internal const int TextIDLastSynchronization = 16;
	}
}
