/*
 * Supplies the mail-gateway labels and extra markup for the enterprise logging settings page. Each
 * override looks up a localized string by numeric index in
 * MailGatewayAdministrationLoggingTextSection for the requested language and hands it back to the
 * base handler, either as a return value or through out parameters. The activity list pairs each
 * label with an activity type taken from three enums: common, enterprise and gateway-specific. The
 * solution-specific HTML adds a panel of three protocol-logging checkboxes. The handler holds no
 * state, so the overrides can be called in any order and any number of times.
 */
namespace PellaLor.MailGateway.Administration.Pages.Administration.Logging
{
    using PellaLor.Common.Diagnostics;
    using PellaLor.Enterprise.Administration.Pages.Administration.Logging;
    using PellaLor.Enterprise.Diagnostics;
    using PellaLor.MailGateway.Diagnostics;
    using PellaLor.MailGateway.Administration.Resources.Text;

    /// <summary>
    /// Sealed with only an internal constructor, so instances can only be created inside this
    /// assembly.
    /// </summary>
    internal sealed class MailGatewayLoggingPageHandler : EnterpriseLoggingPageHandler
    {
        internal MailGatewayLoggingPageHandler()
        {
        }

        /// <summary>
        /// Text index 9 is also used as the label of the protocol-logging auto-delete checkbox in
        /// GetSolutionSpecificLoggingHtml, so changing this text changes both places.
        /// </summary>
        protected override string GetAutoDeleteOldLogFilesTitle(int languageID)
        {
            return MailGatewayAdministrationLoggingTextSection.GetText(languageID, 9);
        }

        /// <summary>
        /// The three section titles are assigned before the array is built, and every out parameter
        /// is set on every call. The text indices are not sequential and do not follow the order of
        /// the entries: index 36 sits between 7 and 31. A new entry therefore needs its own unused
        /// index, not just the next number.
        /// </summary>
        protected override LoggingType[] GetActivityLoggingTypes(int languageID, out string activityLoggingSettingsTitle, out string enableActivityLoggingTitle, out string logActivitiesTitle)
        {
            activityLoggingSettingsTitle = MailGatewayAdministrationLoggingTextSection.GetText(languageID, 0);
            enableActivityLoggingTitle = MailGatewayAdministrationLoggingTextSection.GetText(languageID, 1);
            logActivitiesTitle = MailGatewayAdministrationLoggingTextSection.GetText(languageID, 2);

            // Entries mix values of ActivityTypeEnum, MailGatewayActivityTypeEnum and
            // EnterpriseActivityTypeEnum, so one array holds common, gateway and enterprise
            // activity kinds together.
            return new LoggingType[]
                {
                    new LoggingType(MailGatewayAdministrationLoggingTextSection.GetText(languageID, 3), ActivityTypeEnum.Startup),
                    new LoggingType(MailGatewayAdministrationLoggingTextSection.GetText(languageID, 4), ActivityTypeEnum.Shutdown),
                    new LoggingType(MailGatewayAdministrationLoggingTextSection.GetText(languageID, 11), MailGatewayActivityTypeEnum.MessageEnqueued),
                    new LoggingType(MailGatewayAdministrationLoggingTextSection.GetText(languageID, 12), MailGatewayActivityTypeEnum.MessageDequeued),
                    new LoggingType(MailGatewayAdministrationLoggingTextSection.GetText(languageID, 13), EnterpriseActivityTypeEnum.MessageBypassed),
                    new LoggingType(MailGatewayAdministrationLoggingTextSection.GetText(languageID, 5), ActivityTypeEnum.MessageProcessed),
                    new LoggingType(MailGatewayAdministrationLoggingTextSection.GetText(languageID, 6), ActivityTypeEnum.MessageBlocked),
                    new LoggingType(MailGatewayAdministrationLoggingTextSection.GetText(languageID, 7), ActivityTypeEnum.MessageIgnored),
                    new LoggingType(MailGatewayAdministrationLoggingTextSection.GetText(languageID, 36), EnterpriseActivityTypeEnum.MessageRetry),
                    new LoggingType(MailGatewayAdministrationLoggingTextSection.GetText(languageID, 31), ActivityTypeEnum.Plugin),
                    new LoggingType(MailGatewayAdministrationLoggingTextSection.GetText(languageID, 8), EnterpriseActivityTypeEnum.NotificationEmail),
                    new LoggingType(MailGatewayAdministrationLoggingTextSection.GetText(languageID, 2147483645), EnterpriseActivityTypeEnum.Greylist)
                };
        }

        /// <summary>
        /// Fills nine labels for the error-logging section. Index 17 is skipped here and index 2 is
        /// reused.
        /// </summary>
        protected override void GetErrorLoggingTitles(int languageID, out string errorLoggingTitle, out string enableErrorLogging, out string logActivities, out string logErrorsToFile, out string errorLevel, out string important, out string medium, out string verbose, out string any)
        {
            errorLoggingTitle = MailGatewayAdministrationLoggingTextSection.GetText(languageID, 14);
            enableErrorLogging = MailGatewayAdministrationLoggingTextSection.GetText(languageID, 15);
            // Uses index 2 again, the same text as logActivitiesTitle in GetActivityLoggingTypes,
            // so both sections show an identical "log activities" label.
            logActivities = MailGatewayAdministrationLoggingTextSection.GetText(languageID, 2);
            logErrorsToFile = MailGatewayAdministrationLoggingTextSection.GetText(languageID, 16);
            errorLevel = MailGatewayAdministrationLoggingTextSection.GetText(languageID, 18);
            important = MailGatewayAdministrationLoggingTextSection.GetText(languageID, 19);
            medium = MailGatewayAdministrationLoggingTextSection.GetText(languageID, 20);
            verbose = MailGatewayAdministrationLoggingTextSection.GetText(languageID, 21);
            any = MailGatewayAdministrationLoggingTextSection.GetText(languageID, 22);
        }

        /// <summary>
        /// Only two labels are needed for the core-logging section: its heading and its enable
        /// checkbox.
        /// </summary>
        protected override void GetCoreLoggingTitles(int languageID, out string coreLoggingTitle, out string enableCoreLogging)
        {
            coreLoggingTitle = MailGatewayAdministrationLoggingTextSection.GetText(languageID, 24);
            enableCoreLogging = MailGatewayAdministrationLoggingTextSection.GetText(languageID, 25);
        }

        /// <summary>
        /// The placeholders map to text indices as follows: {0} is 32 (panel title), {1} is 33, {2}
        /// is 34 and {3} is 9. The format string may contain no literal braces other than these
        /// placeholders. Any CSS or script braces added to it must be doubled as {{ }}, or
        /// string.Format throws a FormatException.
        /// </summary>
        protected override string GetSolutionSpecificLoggingHtml(int languageID)
        {
            return string.Format(
                "<div class=\"col-xs-12\"><div class=\"site-panel-outer\"><div class=\"site-content-panel site-panel-inner\"><div class=\"row site-panel-header\"><div class=\"site-panel-title\">{0}</div></div><div class=\"row site-panel-data-panel\"><div class=\"col-xs-12\"><div class=\"checkbox\"><label><input type=\"checkbox\" id=\"chkSMTPInboundLoggingEnabled\"/> {1}</label></div></div><div class=\"col-xs-12\"><div class=\"checkbox\"><label><input type=\"checkbox\" id=\"chkSMTPOutboundLoggingEnabled\"/> {2}</label></div></div><div class=\"col-xs-12\"><div class=\"checkbox\"><label><input type=\"checkbox\" id=\"chkProtocolLoggingAutoDelete\"/> {3}</label></div></div></div></div></div>",
                MailGatewayAdministrationLoggingTextSection.GetText(languageID, 32),
                MailGatewayAdministrationLoggingTextSection.GetText(languageID, 33),
                MailGatewayAdministrationLoggingTextSection.GetText(languageID, 34),
                MailGatewayAdministrationLoggingTextSection.GetText(languageID, 9));
        }

        /// <summary>
        /// The page title comes from text index 28.
        /// </summary>
        protected override string GetPageTitle(int languageID)
        {
            return MailGatewayAdministrationLoggingTextSection.GetText(languageID, 28);
        }
    }
}
