/*
 * Supplies localized strings for the notification manager service. Each text is addressed by an
 * integer id that indexes the built-in TEXT array and is looked up through TextResource under one
 * section name. A handful of subject texts are then formatted with the whitelabel product name.
 */
using System;
using PellaLor.Enterprise.Resources.Text;
using PellaLor.Common.Resources.Text;
using PellaLor.Common;

namespace PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager.Resources.Text
{
    /// <summary>
    /// Contains all the text for the notification manager service.
    /// </summary>
    public sealed class NotificationManagerServiceTextSection : IEnterpriseTextSection
    {
        #region Private Static Fields (1)

        /// <summary>
        /// Built-in texts are ordered so that each entry's index equals the TextID constant that
        /// names it. Adding or reordering an entry requires the matching constant to change with
        /// it, or GetText returns the wrong string.
        /// </summary>
        private static readonly string[] TEXT = {
            "PellaLor Notification Manager Service",
            "Handles sending of notification e-mails",
            "|SOLUTION NAME| Daily Statistics",
            "|SOLUTION NAME| Weekly Statistics",
            "|SOLUTION NAME| Monthly Statistics",
            "Statistics for the period |START DATE| to |END DATE|",
            "|SOLUTION NAME| Update Notification",
            "An update for |UPDATE PRODUCT NAME| has been missed |NUMBER| times.",
            "Available updates was found for the following products",
            "|SOLUTION NAME| Latest News",
			"|SOLUTION NAME| Quarantined E-mail Count",
			"This e-mail shows the number of e-mails that each user has in their dedicated quarantine folder. Only users that are enabled for filtering will appear on this list.",
			"Back to top"
        };

        #endregion Private Static Fields

        #region Private Constants (1)

        /// <summary>
        /// Passed to TextResource as the section, so every id here is looked up within this one
        /// section.
        /// </summary>
        private const string TEXT_SECTION = "EnterpriseNotificationManager";

        #endregion Private Constants

        #region Internal Constants (13)

        /// <summary>
        /// Ids run from 0 to 12 with no gaps, one per TEXT entry; for example, TextIDBackToTop = 12
        /// selects the last entry.
        /// </summary>
        internal const int TextIDModuleFullName = 0;
        internal const int TextIDModuleDescription = 1;
        internal const int TextIDDailyStatisticsSubject = 2;
        internal const int TextIDWeeklyStatisticsSubject = 3;
        internal const int TextIDMonthlyStatisticsSubject = 4;
        internal const int TextIDStatisticsForThePeriodStartDateToEndDate = 5;
        internal const int TextIDUpdateNotificationSubject = 6;
        internal const int TextIDAnUpdateForUpdateProductNameHasBeenMissedNumberTimes = 7;
        internal const int TextIDAvailableUpdatesWasFoundForTheFollowingProducts = 8;
        internal const int TextIDLatestNewsSubject = 9;
		internal const int TextIDQuarantinedEmailCount = 10;
		internal const int TextIDQuarantinedEmailCountDescription = 11;
		internal const int TextIDBackToTop = 12;

        #endregion Internal Constants

        #region Internal Static Methods (1)

        /// <summary>
		/// Gets the specific text according to language selected.
		/// </summary>
		/// <param name="languageID">The language ID.</param>
		/// <param name="textID">The text ID.</param>
		/// <returns>Returns the specific text according to language selected.</returns>
		internal static string GetText(int languageID, int textID)
		{
			// TEXT[textID] is evaluated before the lookup, so an id outside 0 to 12 throws
			// IndexOutOfRangeException here. The built-in string is passed along with the
			// language, section and id.
			string text = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

			// Only the six subject-style ids are passed through String.Format with the product
			// name as argument {0}. All others, such as the description and period texts, come
			// back as the lookup returned them.
			switch (textID)
			{
				case TextIDDailyStatisticsSubject:
				case TextIDWeeklyStatisticsSubject:
				case TextIDMonthlyStatisticsSubject:
				case TextIDLatestNewsSubject:
				case TextIDUpdateNotificationSubject:
				case TextIDQuarantinedEmailCount:
					text = String.Format(text, WhitelabelConfiguration.ProductName);
					break;
			}

			return text;
		}
        #endregion Internal Static Methods

		#region Public Constructors (1)

		/// <summary>
		/// Initializes a new instance of the <see cref="NotificationManagerServiceTextSection"/> class.
		/// </summary>
        public NotificationManagerServiceTextSection()
		{
			;
		}

		#endregion Public Constructors
    }
}
