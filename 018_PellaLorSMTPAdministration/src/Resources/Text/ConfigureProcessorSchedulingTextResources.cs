/*
 * Supplies the English default strings and their numeric IDs for the processor scheduling dialog's
 * text section, and looks them up by language through TextResource. The ID constants double as
 * indexes into TEXT, so GetText and GetMultipleEntryText pass the entry at that index as the
 * fallback. The about description is also run through string.Format with a fixed set of product
 * name and HTML fragment arguments.
 */
using System;
using PellaLor.Common.Resources.Text;
using PellaLor.SMTP.Resources.Text;

namespace PellaLor.SMTP.Administration.Resources.Text
{
	/// <summary>
	/// Summary description for ConfigureProcessorSchedulingTextResources.
	/// </summary>
	internal sealed class ConfigureProcessorSchedulingTextResources : ISMTPTextSection
	{
		/// <summary>
		/// Section name passed with every lookup so TextResource can find this dialog's entries.
		/// </summary>
		internal const string TEXT_SECTION = "SMTPModalDialogConfigureProcessorScheduling";

		/// <summary>
		/// IDs are chained by +1 from zero, so TextIDTitle is 0 and
		/// TextIDDiskSpaceUsedTooHighThreshold is 10. Each value must equal the position of its
		/// default string in TEXT, so a new ID needs its string placed at the matching position.
		/// </summary>
		internal const int TextIDTitle = 0;
		internal const int TextIDPerformanceProfiles = TextIDTitle + 1;
		internal const int TextIDInboundProcessingThreads = TextIDPerformanceProfiles + 1;
		internal const int TextIDOutboundProcessingThreads = TextIDInboundProcessingThreads + 1;
		internal const int TextIDInboundThreadPriority = TextIDOutboundProcessingThreads + 1;
		internal const int TextIDOutboundThreadPriority = TextIDInboundThreadPriority + 1;
		internal const int TextIDThreadPriorityTypes = TextIDOutboundThreadPriority + 1;
		internal const int TextIDApplicationProfile = TextIDThreadPriorityTypes + 1;
		internal const int TextIDRevertToDefaultSettings = TextIDApplicationProfile + 1;
		internal const int TextIDAboutDescription = TextIDRevertToDefaultSettings + 1;
		internal const int TextIDDiskSpaceUsedTooHighThreshold = TextIDAboutDescription + 1;

		/// <summary>
		/// Fallback strings indexed by the TextID constants. List-valued entries such as the
		/// performance profiles and thread priority types hold comma-separated items for
		/// GetMultipleEntryText.
		/// </summary>
		internal static readonly string[] TEXT = new string[]
		{
			"Configure application profile",			// TextIDTitle
			"Desktop,Server,Custom",					// TextIDPerformanceProfiles
			"Inbound processing threads",				// TextIDInboundProcessingThreads
			"Outbound processing threads",				//TextIDOutboundProcessingThreads
			"Inbound thread priority",					// TextIDInboundThreadPriority
			"Outbound thread priority",					// TextIDOutboundThreadPriority
			"Lowest,Below normal,Normal,Above normal,Highest" , // TextIDThreadPriorityTypes
			"Application profile",						// TextIDApplicationProfile
			"Revert to default settings",				// TextIDRevertToDefaultSettings
			"|SOLUTIONNAME| has been designed to maximise throughput, and has been finetuned to minimize CPU utilization as much as possible. |SOLUTION| will however per default prioritize speed over CPU usage.|BR|If the default settings does not match your needs or |SOLUTIONNAME| impacts other applications running on the computer, you can finetune |SOLUTIONNAME| to your specific needs.|BR|E-mail handling is done in 2 main queues:|BR|Inbound: An e-mail is put in the inbound queue when it has been accepted by the built-in SMTP server. This queue is the main queue which handles the actual filtering of an e-mail.|BR|Outbound: The purpose of the outbound queue is to deliver e-mails to another SMTP server.|BR|It is possible to adjust the following settings for each queue:|BR|Processing threads: Adjust the number of threads used by the queue.|BR|Thread priority: Adjust the priority of each processing thread in the queue.|BR||WARNING|Please note: Setting the values too low may result in e-mails building up in the queues because they arive faster than |SOLUTIONNAME| can handle them.|/WARNING|",				// TextIDAboutDescription
			"Disk space used too high threshold"		// TextIDDiskSpaceUsedTooHighThreshold
		};

		/// <summary>
		/// Private, so the class is reached only through its static members.
		/// </summary>
		private ConfigureProcessorSchedulingTextResources()
		{
		}

		/// <summary>
		/// Get text from the text resources.
		/// </summary>
		public static string GetText(int languageID, int textID)
		{
			string text;

			// TEXT[textID] is evaluated before the lookup, so a textID outside 0 to 10 throws
			// IndexOutOfRangeException rather than reaching TextResource.
			text = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

			if (textID == TextIDAboutDescription)
			{
				// The fifteen arguments fill placeholders {0} to {14} in the returned text. The
				// product name goes at 0, 1, 3, 4 and 13, and paragraph breaks at 2 and 5. Two
				// list openings, separators and closings go at 6 to 11, and a red font span opens
				// at 12 and closes at 14. Text without placeholders comes back unchanged, while
				// unmatched braces make Format throw FormatException.
				text = string.Format(text, "PellaLor Mail Gateway", "PellaLor Mail Gateway", "<br/><br/>", "PellaLor Mail Gateway", "PellaLor Mail Gateway", "<br/><br/>", "<ul><li>", "</li><li>", "</li></ul>", "<ul><li>", "</li><li>", "</li></ul>", "<font color=\"red\">", "PellaLor Mail Gateway", "</font>");
			}

			return text;
		}

		public static string[] GetMultipleEntryText(int languageID, int textID)
		{
			// A comma is given as the item separator for entries such as "Desktop,Server,Custom".
			// The same TEXT indexing rule as in GetText applies.
			return
				TextResource.GetMultipleEntryText(languageID, TEXT_SECTION, textID, TEXT[textID], new char[] {','});
		}

	#region DEBUG

		public void DebugOnlyGetTextSectionStrings(out string textSection, out string[] text)
		{
			throw new Exception("The method or operation is not implemented.");
		}

	#endregion
	}
}
