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

  /// <summary>
  /// Supplies Exchange-specific localized labels for the shared logging page.
  /// </summary>
  internal sealed class ExchangeLoggingPageHandler : EnterpriseLoggingPageHandler
  {
    internal ExchangeLoggingPageHandler() { }

    /// <summary>
    /// Label indexes refer to entries in the Exchange logging text section and must stay in step
    /// with that resource table.
    /// </summary>
    protected override string GetAutoDeleteOldLogFilesTitle(Int32 languageID) { return ExchangeAdministrationLoggingTextSection.GetText(languageID, 9); }

    /// <summary>
    /// The array order sets the order in which activity types appear on the page.
    /// </summary>
    protected override LoggingType[] GetActivityLoggingTypes(Int32 languageID, out String activityLoggingSettingsTitle, out String enableActivityLoggingTitle,
      out String logActivitiesTitle)
    {
      activityLoggingSettingsTitle = ExchangeAdministrationLoggingTextSection.GetText(languageID, 0);
      enableActivityLoggingTitle = ExchangeAdministrationLoggingTextSection.GetText(languageID, 1);
      logActivitiesTitle = ExchangeAdministrationLoggingTextSection.GetText(languageID, 2);
      // Some entries use base activity types and others use enterprise-only types; every label
      // index must have a text entry in each language.
      return new LoggingType[] { new LoggingType(ExchangeAdministrationLoggingTextSection.GetText(languageID, 3), ActivityTypeEnum.Startup),
        new LoggingType(ExchangeAdministrationLoggingTextSection.GetText(languageID, 4), ActivityTypeEnum.Shutdown),
        new LoggingType(ExchangeAdministrationLoggingTextSection.GetText(languageID, 5), ActivityTypeEnum.MessageProcessed),
        new LoggingType(ExchangeAdministrationLoggingTextSection.GetText(languageID, 6), ActivityTypeEnum.MessageBlocked),
        new LoggingType(ExchangeAdministrationLoggingTextSection.GetText(languageID, 7), ActivityTypeEnum.MessageIgnored),
        new LoggingType(ExchangeAdministrationLoggingTextSection.GetText(languageID, 29), EnterpriseActivityTypeEnum.MessageRetry),
        new LoggingType(ExchangeAdministrationLoggingTextSection.GetText(languageID, 28), ActivityTypeEnum.Plugin),
        new LoggingType(ExchangeAdministrationLoggingTextSection.GetText(languageID, 8), EnterpriseActivityTypeEnum.NotificationEmail),
        new LoggingType(ExchangeAdministrationLoggingTextSection.GetText(languageID, 2147483645), EnterpriseActivityTypeEnum.Greylist),
        new LoggingType(ExchangeAdministrationLoggingTextSection.GetText(languageID, 2147483646), EnterpriseActivityTypeEnum.CatchAll),
        new LoggingType(ExchangeAdministrationLoggingTextSection.GetText(languageID, Int32.MaxValue),
          EnterpriseActivityTypeEnum.IntelligentRouting),
        new LoggingType(ExchangeAdministrationLoggingTextSection.GetText(languageID, 2147483644),
          EnterpriseActivityTypeEnum.WildcardAddress), };
    }

    protected override void GetErrorLoggingTitles(Int32 languageID, out String errorLoggingTitle, out String enableErrorLogging, out String logActivities,
      out String logErrorsToFile, out String errorLevel, out String important, out String medium, out String verbose, out String any)
    {
      errorLoggingTitle = ExchangeAdministrationLoggingTextSection.GetText(languageID, 11);
      enableErrorLogging = ExchangeAdministrationLoggingTextSection.GetText(languageID, 12);
      // Index 2 is also used as the log-activities title in the activity section, so changing that
      // text affects both.
      logActivities = ExchangeAdministrationLoggingTextSection.GetText(languageID, 2);
      logErrorsToFile = ExchangeAdministrationLoggingTextSection.GetText(languageID, 13);
      errorLevel = ExchangeAdministrationLoggingTextSection.GetText(languageID, 15);
      important = ExchangeAdministrationLoggingTextSection.GetText(languageID, 16);
      medium = ExchangeAdministrationLoggingTextSection.GetText(languageID, 17);
      verbose = ExchangeAdministrationLoggingTextSection.GetText(languageID, 18);
      any = ExchangeAdministrationLoggingTextSection.GetText(languageID, 19);
    }

    protected override void GetCoreLoggingTitles(Int32 languageID, out String coreLoggingTitle, out String enableCoreLogging)
    {
      coreLoggingTitle = ExchangeAdministrationLoggingTextSection.GetText(languageID, 21);
      enableCoreLogging = ExchangeAdministrationLoggingTextSection.GetText(languageID, 22);
    }

    /// <summary>
    /// Exchange adds no extra logging markup, so the empty string leaves the page unchanged.
    /// </summary>
    protected override string GetSolutionSpecificLoggingHtml(Int32 languageID) { return string.Empty; }

    protected override string GetPageTitle(Int32 languageID) { return ExchangeAdministrationLoggingTextSection.GetText(languageID, 25); }
  }
}
