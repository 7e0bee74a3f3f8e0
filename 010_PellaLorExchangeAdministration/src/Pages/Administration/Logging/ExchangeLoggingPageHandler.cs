/*
 * Supplies the Exchange-specific localized texts for the logging administration page: the page
 * title, the section titles, the error level labels and the list of activity types that can be
 * logged. Each text is looked up in ExchangeAdministrationLoggingTextSection with the request's
 * language ID. The enterprise base handler calls these overrides to fill its layout. No
 * Exchange-specific markup is added.
 */
namespace PellaLor.Exchange.Administration.Pages.Administration.Logging
{
  using System;
  using System.Runtime.CompilerServices;

  using PellaLor.Common.Diagnostics;
  using PellaLor.Common.IO;
  using PellaLor.Common.Net.Http;
  using PellaLor.Common.Resources.Text;
  using PellaLor.Enterprise.Administration.Pages;
  using PellaLor.Enterprise.Administration.Pages.Administration.Logging;
  using PellaLor.Enterprise.Diagnostics;
  using PellaLor.Exchange.Administration.Controls;
  using PellaLor.Exchange.Administration.Resources.Text;

  using EnterpriseResources = PellaLor.Enterprise.Administration.Resources.Text;

  internal sealed class ExchangeLoggingPageHandler : EnterpriseLoggingPageHandler
  {
    /// <summary>
    /// Internal constructor; the handler is created only inside this assembly.
    /// </summary>
    internal ExchangeLoggingPageHandler() { }

    protected override string GetAutoDeleteOldLogFilesTitle(Int32 languageID) { return ExchangeAdministrationLoggingTextSection.GetText(languageID, ExchangeAdministrationLoggingTextSection.TextIDAutoDeleteOldLogFiles); }

    /// <summary>
    /// All three out titles are assigned before the array is built, so the caller can rely on them
    /// whenever the method returns normally.
    /// </summary>
    protected override LoggingType[] GetActivityLoggingTypes(Int32 languageID, out String activityLoggingSettingsTitle, out String enableActivityLoggingTitle,
      out String logActivitiesTitle)
    {
      // These three titles label the activity logging section; the entries that follow label the
      // individual activity checkboxes.
      activityLoggingSettingsTitle = ExchangeAdministrationLoggingTextSection.GetText(languageID, ExchangeAdministrationLoggingTextSection.TextIDActivityLoggingSettings);
      enableActivityLoggingTitle = ExchangeAdministrationLoggingTextSection.GetText(languageID, ExchangeAdministrationLoggingTextSection.TextIDEnableActivityLogging);
      logActivitiesTitle = ExchangeAdministrationLoggingTextSection.GetText(languageID, ExchangeAdministrationLoggingTextSection.TextIDLogActivities);
      // Twelve activity types are offered, mixing ActivityTypeEnum values with
      // EnterpriseActivityTypeEnum values. Supporting a further activity type means adding an
      // entry here that pairs a text ID with its enum value. Removing an entry hides that type
      // from this page.
      return new LoggingType[] { new LoggingType(ExchangeAdministrationLoggingTextSection.GetText(languageID, ExchangeAdministrationLoggingTextSection.TextIDSystemStartup), ActivityTypeEnum.Startup),
        new LoggingType(ExchangeAdministrationLoggingTextSection.GetText(languageID, ExchangeAdministrationLoggingTextSection.TextIDSystemShutdown), ActivityTypeEnum.Shutdown),
        new LoggingType(ExchangeAdministrationLoggingTextSection.GetText(languageID, ExchangeAdministrationLoggingTextSection.TextIDMessageProcessed), ActivityTypeEnum.MessageProcessed),
        new LoggingType(ExchangeAdministrationLoggingTextSection.GetText(languageID, ExchangeAdministrationLoggingTextSection.TextIDMessageBlocked), ActivityTypeEnum.MessageBlocked),
        new LoggingType(ExchangeAdministrationLoggingTextSection.GetText(languageID, ExchangeAdministrationLoggingTextSection.TextIDMessageIgnored), ActivityTypeEnum.MessageIgnored),
        new LoggingType(ExchangeAdministrationLoggingTextSection.GetText(languageID, ExchangeAdministrationLoggingTextSection.TextIDMessageRetry), EnterpriseActivityTypeEnum.MessageRetry),
        new LoggingType(ExchangeAdministrationLoggingTextSection.GetText(languageID, ExchangeAdministrationLoggingTextSection.TextIDPlugin), ActivityTypeEnum.Plugin),
        new LoggingType(ExchangeAdministrationLoggingTextSection.GetText(languageID, ExchangeAdministrationLoggingTextSection.TextIDEmailNotificationsSent), EnterpriseActivityTypeEnum.NotificationEmail),
        new LoggingType(ExchangeAdministrationLoggingTextSection.GetText(languageID, ExchangeAdministrationLoggingTextSection.TextIDGreylist), EnterpriseActivityTypeEnum.Greylist),
        new LoggingType(ExchangeAdministrationLoggingTextSection.GetText(languageID, ExchangeAdministrationLoggingTextSection.TextIDCatchAll), EnterpriseActivityTypeEnum.CatchAll),
        new LoggingType(ExchangeAdministrationLoggingTextSection.GetText(languageID, ExchangeAdministrationLoggingTextSection.TextIDIntelligentRouting),
          EnterpriseActivityTypeEnum.IntelligentRouting),
        new LoggingType(ExchangeAdministrationLoggingTextSection.GetText(languageID, ExchangeAdministrationLoggingTextSection.TextIDWildcardAddress),
          EnterpriseActivityTypeEnum.WildcardAddress), };
    }

    /// <summary>
    /// All nine out parameters must be assigned. The labels for important, medium, verbose and any
    /// come from this section's own text IDs, not from enterprise resources.
    /// </summary>
    protected override void GetErrorLoggingTitles(Int32 languageID, out String errorLoggingTitle, out String enableErrorLogging, out String logActivities,
      out String logErrorsToFile, out String errorLevel, out String important, out String medium, out String verbose, out String any)
    {
      errorLoggingTitle = ExchangeAdministrationLoggingTextSection.GetText(languageID, ExchangeAdministrationLoggingTextSection.TextIDErrorLogging);
      enableErrorLogging = ExchangeAdministrationLoggingTextSection.GetText(languageID, ExchangeAdministrationLoggingTextSection.TextIDEnableErrorLogging);
      // TextIDLogActivities is the same text used for the activity section title above, so both
      // places change together.
      logActivities = ExchangeAdministrationLoggingTextSection.GetText(languageID, ExchangeAdministrationLoggingTextSection.TextIDLogActivities);
      logErrorsToFile = ExchangeAdministrationLoggingTextSection.GetText(languageID, ExchangeAdministrationLoggingTextSection.TextIDLogErrorsToFile);
      errorLevel = ExchangeAdministrationLoggingTextSection.GetText(languageID, ExchangeAdministrationLoggingTextSection.TextIDErrorLevel);
      important = ExchangeAdministrationLoggingTextSection.GetText(languageID, ExchangeAdministrationLoggingTextSection.TextIDImportant);
      medium = ExchangeAdministrationLoggingTextSection.GetText(languageID, ExchangeAdministrationLoggingTextSection.TextIDMedium);
      verbose = ExchangeAdministrationLoggingTextSection.GetText(languageID, ExchangeAdministrationLoggingTextSection.TextIDVerbose);
      any = ExchangeAdministrationLoggingTextSection.GetText(languageID, ExchangeAdministrationLoggingTextSection.TextIDAny);
    }

    /// <summary>
    /// Only two texts are needed for the core logging block: its heading and its enable switch.
    /// </summary>
    protected override void GetCoreLoggingTitles(Int32 languageID, out String coreLoggingTitle, out String enableCoreLogging)
    {
      coreLoggingTitle = ExchangeAdministrationLoggingTextSection.GetText(languageID, ExchangeAdministrationLoggingTextSection.TextIDCoreLoggingSettings);
      enableCoreLogging = ExchangeAdministrationLoggingTextSection.GetText(languageID, ExchangeAdministrationLoggingTextSection.TextIDEnableCoreLogging);
    }

    /// <summary>
    /// Returning an empty string adds no Exchange-specific HTML to the logging page.
    /// </summary>
    protected override string GetSolutionSpecificLoggingHtml(Int32 languageID) { return string.Empty; }

    protected override string GetPageTitle(Int32 languageID) { return ExchangeAdministrationLoggingTextSection.GetText(languageID, ExchangeAdministrationLoggingTextSection.TextIDLogging); }
  }
}
