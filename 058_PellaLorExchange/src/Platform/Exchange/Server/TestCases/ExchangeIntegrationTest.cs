using System;
using System.ServiceProcess;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Platform.Service;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Windows.TestCases;
using PellaLor.Exchange.Resources.Text;
using PellaLor.Exchange.UserDirectory;

namespace PellaLor.Exchange.Platform.Exchange.Server.TestCases {
   /// <summary>
   /// Text resources of the Exchange Integration Test
   /// </summary>
   internal sealed class ExchangeIntegrationTestTextResources : IExchangeTextSection {
      /// <summary>ID of text section for Exchange Integration</summary>
      private const string TEXT_SECTION = "ExchangeIntegrationTest";

      /// <summary>ID of text 'Exchange Integration Test'</summary>
      internal const int TextIDExchangeIntegrationTest = 0;
      /// <summary>ID of text 'Failed to stop |SOLUTIONNAME| scanning service ; test is not able to complete'</summary>
      internal const int TextIDFailedToStopScanningService = 1;
      /// <summary>ID of text 'Testing integration status'</summary>
      internal const int TextIDTestingIntegrationStatus = 2;
      /// <summary>ID of text '|SOLUTIONNAME| is currently successfully integrated'</summary>
      internal const int TextIDSolutionNameIsCurrentlySuccessfullyIntegrated = 3;
      /// <summary>ID of text '|SOLUTIONNAME| is currently not integrated'</summary>
      internal const int TextIDSolutionNameIsCurrentlyNotIntegrated = 4;
      /// <summary>ID of text 'Removing Exchange integration'</summary>
      internal const int TextIDRemovingExchangeIntegration = 5;
      /// <summary>ID of text 'Exchange integration successfully removed'</summary>
      internal const int TextIDExchangeIntegrationSuccessfullyRemoved = 6;
      /// <summary>ID of text 'Failed to remove integration'</summary>
      internal const int TextIDFailedToRemoveIntegration = 7;
      /// <summary>ID of text 'Integrating into Exchange'</summary>
      internal const int TextIDIntegratingIntoExchange = 8;
      /// <summary>ID of text 'Exchange integration successfull'</summary>
      internal const int TextIDExchangeIntegrationSuccessfull = 9;
      /// <summary>ID of text 'Failed to integrate into Exchange'</summary>
      internal const int TextIDFailedToIntegrateIntoExchange = 10;
      /// <summary>ID of text 'Checking for Ghost Registrations'</summary>
      internal const int TextIDCheckingForGhostRegistrations = 11;
      /// <summary>ID of text 'Found |COUNT| Ghost Registrations'</summary>
      internal const int TextIDFoundCountGhostRegistrations = 12;
      /// <summary>ID of text 'Attempting to remove Ghost Registrations'</summary>
      internal const int TextIDAttemptingToRemoveGhostRegistrations = 13;
      /// <summary>ID of text 'No Ghost Registrations found'</summary>
      internal const int TextIDNoGhostRegistrationsFound = 14;
      /// <summary>ID of text 'Failed to remove Ghost Registrations'</summary>
      internal const int TextIDFailedToRemoveGhostRegistrations = 15;
      /// <summary>ID of text 'Exchange Integration Test failed'</summary>
      internal const int TextIDExchangeIntegrationTestFailed = 16;
      /// <summary>ID of text 'Exchange Integration Test completed with warnings'</summary>
      internal const int TextIDExchangeIntegrationTestCompletedWithWarnings = 17;
      /// <summary>ID of text 'Exchange Integration Test completed successfully'</summary>
      internal const int TextIDExchangeIntegrationTestCompletedSuccessfully = 18;
      /// <summary>ID of text 'The |SOLUTIONNAME| engine is running but was not integrated with Exchange.'</summary>
      internal const int TextIDTheSolutionNameEngineWasRunningButWasNotIntegratedWithExchange = 19;
      /// <summary>ID of text 'One or more Ghost Registrations found'</summary>
      internal const int TextIDOneOrMoreGhostRegistrationsFound = 20;
      /// <summary>ID of text 'If Ghost Registrations have been found the performance of the Exchange mail delivery may be influenced.'</summary>
      internal const int TextIDIfGhostRegistrationsHaveBeenFoundThePerformanceOfExchangeMailDeliveryMayBeInfluenced = 21;

      /// <summary>
      /// Table of texts for the Exchange integration test
      /// </summary>
      private static readonly string[] TEXT = new string[] {
         "Exchange Integration Test",                                                            // ID 0; subject of test and title to be displayed in front-end
         "Failed to stop |SOLUTIONNAME| scanning service ; test is not able to complete",       // ID 1
         "Testing integration status",                                                           // ID 2
         "|SOLUTIONNAME| is currently successfully integrated",                                  // ID 3
         "|SOLUTIONNAME| is currently not integrated",                                           // ID 4
         "Removing Exchange integration",                                                        // ID 5
         "Exchange integration successfully removed",                                            // ID 6
         "Failed to remove integration",                                                         // ID 7
         "Integrating into Exchange",                                                            // ID 8
         "Exchange integration successfull",                                                     // ID 9
         "Failed to integrate into Exchange",                                                    // ID 10
         "Checking for Ghost Registrations",                                                     // ID 11
         "Found |COUNT| Ghost Registrations",                                                    // ID 12
         "Attempting to remove Ghost Registrations",                                             // ID 13
         "No Ghost Registrations found",                                                         // ID 14
         "Failed to remove Ghost Registrations",                                                 // ID 15
         "Exchange Integration Test failed",                                                     // ID 16
         "Exchange Integration Test completed with warnings",                                    // ID 17
         "Exchange Integration Test completed successfully",                                     // ID 18
         "The |SOLUTIONNAME| engine is running but was not integrated with Exchange.",           // ID 19
         "One or more Ghost Registrations found",                                                // ID 20
         "If Ghost Registrations have been found the performance of the Exchange mail delivery may be influenced." // ID 21
      };

      /// <summary>
      /// Get text from this (Exchange Integration Test) text section
      /// </summary>
      /// <param name="languageID">Language ID of text to be retrieved</param>
      /// <param name="textID">Text ID of text to be retrieved</param>
      /// <returns>Text requested; throws exception if not possible to retrieve text</returns>
      internal static string GetText(int languageID, int textID) {
         // Valid text IDs are 0 to 21. TEXT[textID] is evaluated before the lookup, so an ID
         // outside that range throws IndexOutOfRangeException even if a localized text exists.
         string result = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

         if (textID == TextIDFailedToStopScanningService) {
            // Only the four IDs that name the solution get partner phrase 0 as format argument
            // {0}. ID 12 is returned without formatting. A text with stray braces makes
            // string.Format throw FormatException.
            result = string.Format(result, CommonPartnerPhrases.GetText(Configuration.PartnerID, languageID, 0));
         } else if (textID == TextIDSolutionNameIsCurrentlySuccessfullyIntegrated) {
            result = string.Format(result, CommonPartnerPhrases.GetText(Configuration.PartnerID, languageID, 0));
         } else if (textID == TextIDSolutionNameIsCurrentlyNotIntegrated) {
            result = string.Format(result, CommonPartnerPhrases.GetText(Configuration.PartnerID, languageID, 0));
         } else if (textID == TextIDTheSolutionNameEngineWasRunningButWasNotIntegratedWithExchange) {
            result = string.Format(result, CommonPartnerPhrases.GetText(Configuration.PartnerID, languageID, 0));
         }

         return result;
      }
   }

   /// <summary>
   /// Implements unit test repair of integration unit test.
   /// </summary>
   internal sealed class RepairGhostRegistrationsFound : IUnitTestRepairDescription {
      /// <summary>True if repair ran successfull</summary>
      private bool _repairSuccessfull;

      /// <summary>Language ID to localize messages according to</summary>
      private readonly int _languageID;

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="languageID">Language ID to localize messages according to</param>
      internal RepairGhostRegistrationsFound(int languageID) {
         _languageID = languageID;
      }

      /// <summary>
      /// Classification of the result after ruunning the unit test
      /// </summary>
      public UnitTestResultEnum Result {
         // This repair is only offered for a warning result, so the result is fixed.
         get { return UnitTestResultEnum.Warning; }
      }

      /// <summary>
      /// The title to be displayed
      /// </summary>
      public string Title {
         get { return GetText(ExchangeIntegrationTestTextResources.TextIDOneOrMoreGhostRegistrationsFound); }
      }
      /// <summary>
      /// Collection of lines to be displayed.
      /// </summary>
      public string[] Lines {
         get {
            return new string[] {
               GetText(ExchangeIntegrationTestTextResources.TextIDIfGhostRegistrationsHaveBeenFoundThePerformanceOfExchangeMailDeliveryMayBeInfluenced)
            };
         }
      }

      /// <summary>
      /// Text to be located in the link to run the repair, empty if no link is to be presented
      /// </summary>
      public string RepairLinkText {
         // An empty link text means no repair link is presented.
         get { return string.Empty; }
      }

      /// <summary>
      /// True if the repair requires database, data to be loaded prior to repair
      /// </summary>
      public bool RequiresDatabase {
         get { return true; }
      }

      /// <summary>
      /// Can the repair be run
      /// </summary>
      public bool CanRepair {
         get { return true; }
      }

      /// <summary>
      /// True if last time run repair was successful.
      /// </summary>
      public bool RepairSuccessfull {
         get { return _repairSuccessfull; }
      }

      /// <summary>
      /// Run the repair.
      /// </summary>
      public void RunRepair() {
         // Reset first so that an exception, or a skipped branch, reports failure for this run
         // rather than the outcome of an earlier run.
         _repairSuccessfull = false;
         bool serviceWasStopped = false;
         bool serviceWasStarted = false;

         try {
            // The provider is registered before the server lookup and the registration below run.
            // It is disposed when the whole repair ends, including on exceptions.
            using (ExchangeUserDirectoryProvider localProvider = new ExchangeUserDirectoryProvider()) {
               localProvider.RegisterEnterpriseUserDirectorySettingsProvider();

               // Remember the prior state so the service is only restarted if this repair stopped
               // it. A service that was already stopped stays stopped.
               bool serviceWasRunning = ServiceHelper.IsServiceRunning(WhitelabelConfiguration.SolutionServiceName);
               bool integrationSucceeded = false;
               bool ghostRegistrationsRemovedSucceeded = false;

               if (serviceWasRunning) {
                  // If stopping fails, cleanup and registration still run. No restart is
                  // attempted, and the repair is reported as failed.
                  serviceWasStopped = ServiceHelper.StopService(WhitelabelConfiguration.SolutionServiceName);
               }

               // When there is no local server instance, ghost cleanup is skipped.
               // ghostRegistrationsRemovedSucceeded then stays false, so the repair reports
               // failure even if registration succeeds.
               ExchangeServerInstance serverInstance = ObjectContainer.ResolveSingleton<ServerDirectory>(true).LocalExchangeServer;

               if (serverInstance != null) {
                  foreach (string sinkName in serverInstance.GhostRegistrations) {
                     serverInstance.RemoveGhostRegistrations(sinkName);
                  }

                  // Success is judged by reading the registrations again after removal, not by the
                  // individual remove calls. Only an empty list counts.
                  ghostRegistrationsRemovedSucceeded = serverInstance.GhostRegistrations.Count == 0;
               }

               using (IntegrationManager manager = new IntegrationManager()) {
                  // Registration is attempted even when ghost cleanup failed or was skipped.
                  integrationSucceeded = manager.AddRegistration();
               }

               // Restart only what this method stopped.
               if (serviceWasStopped) {
                  serviceWasStarted = ServiceHelper.StartService(WhitelabelConfiguration.SolutionServiceName);
               }

               // The repair only counts as successful if the service is back in its prior state.
               // For example, running, stopped, restart failed gives false; not running at the
               // start gives true if both steps succeeded.
               if (serviceWasStarted || !serviceWasRunning) {
                  _repairSuccessfull = integrationSucceeded && ghostRegistrationsRemovedSucceeded;
               }
            }
         } catch (Exception ex) {
            // Exceptions are swallowed and the repair reports failure. They are logged only when
            // the exception log is enabled.
            if (ExceptionLog.Enabled) {
               ExceptionLog.Publish(ex, ExceptionLevelEnum.ErrorCaseRecoverable, false);
            }
            // Bring the scanning service back if this method stopped it.
            if (serviceWasStopped && !serviceWasStarted) {
               try {
                  ServiceHelper.StartService(WhitelabelConfiguration.SolutionServiceName);
               } catch (Exception restartEx) {
                  if (ExceptionLog.Enabled) {
                     ExceptionLog.Publish(restartEx, ExceptionLevelEnum.ErrorCaseRecoverable, false);
                  }
               }
            }
         }
      }

      /// <summary>
      /// Get text from ExchangeIntegration text section, text resources
      /// </summary>
      /// <param name="textID">Text ID of text to localize</param>
      /// <returns>The localized text</returns>
      private string GetText(int textID) {
         return ExchangeIntegrationTestTextResources.GetText(_languageID, textID);
      }
   }

   /// <summary>
   /// Implements unit test repair of integration unit test.
   /// </summary>
   internal sealed class RepairServiceRunningNotIntegrated : IUnitTestRepairDescription {
      /// <summary>True if repair ran successfull</summary>
      private bool _repairSuccessfull;

      /// <summary>Language ID to localize messages according to</summary>
      private readonly int _languageID;

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="languageID">Language ID to localize messages according to</param>
      internal RepairServiceRunningNotIntegrated(int languageID) {
         _languageID = languageID;
      }

      /// <summary>
      /// True if the repair requires database, data to be loaded prior to repair
      /// </summary>
      public bool RequiresDatabase {
         get { return true; }
      }

      /// <summary>
      /// Classification of the result after ruunning the unit test
      /// </summary>
      public UnitTestResultEnum Result {
         get { return UnitTestResultEnum.Warning; }
      }

      /// <summary>
      /// The title to be displayed
      /// </summary>
      public string Title {
         get { return GetText(ExchangeIntegrationTestTextResources.TextIDSolutionNameIsCurrentlyNotIntegrated); }
      }
      /// <summary>
      /// Collection of lines to be displayed.
      /// </summary>
      public string[] Lines {
         get {
            return new string[] {
               GetText(ExchangeIntegrationTestTextResources.TextIDTheSolutionNameEngineWasRunningButWasNotIntegratedWithExchange)
            };
         }
      }

      /// <summary>
      /// Text to be located in the link to run the repair, empty if no link is to be presented
      /// </summary>
      public string RepairLinkText {
         get { return string.Empty; }
      }

      /// <summary>
      /// Can the repair be run
      /// </summary>
      public bool CanRepair {
         get { return true; }
      }

      /// <summary>
      /// True if last time run repair was successful.
      /// </summary>
      public bool RepairSuccessfull {
         get { return _repairSuccessfull; }
      }

      /// <summary>
      /// Run the repair.
      /// </summary>
      public void RunRepair() {
         // Reset first so that an exception, or a skipped branch, reports failure for this run.
         _repairSuccessfull = false;
         bool serviceWasStopped = false;
         bool serviceWasStarted = false;
         
         try {
            using (ExchangeUserDirectoryProvider localProvider = new ExchangeUserDirectoryProvider()) {
               localProvider.RegisterEnterpriseUserDirectorySettingsProvider();

               bool serviceWasRunning = ServiceHelper.IsServiceRunning(WhitelabelConfiguration.SolutionServiceName);
               bool integrationSucceeded = false;

               if (serviceWasRunning) {
                  // If stopping fails, registration still runs, but no restart is attempted and
                  // the repair is reported as failed.
                  serviceWasStopped = ServiceHelper.StopService(WhitelabelConfiguration.SolutionServiceName);
               }

               using (IntegrationManager manager = new IntegrationManager()) {
                  // Registration is done while the scanning service is stopped, if it was running.
                  integrationSucceeded = manager.AddRegistration();
               }

               if (serviceWasStopped) {
                  serviceWasStarted = ServiceHelper.StartService(WhitelabelConfiguration.SolutionServiceName);
               }

               // Success requires the service to be running again if it was running before: either
               // restarted, or never running.
               if (serviceWasStarted || !serviceWasRunning) {
                  _repairSuccessfull = integrationSucceeded;
               }
            }
         } catch (Exception ex) {
            // Exceptions are swallowed and the repair reports failure. They are logged only when
            // the exception log is enabled.
            if (ExceptionLog.Enabled) {
               ExceptionLog.Publish(ex, ExceptionLevelEnum.ErrorCaseRecoverable, false);
            }
            // Bring the scanning service back if this method stopped it.
            if (serviceWasStopped && !serviceWasStarted) {
               try {
                  ServiceHelper.StartService(WhitelabelConfiguration.SolutionServiceName);
               } catch (Exception restartEx) {
                  if (ExceptionLog.Enabled) {
                     ExceptionLog.Publish(restartEx, ExceptionLevelEnum.ErrorCaseRecoverable, false);
                  }
               }
            }
         }
      }

      /// <summary>
      /// Get text from Exchange Integration text section (text resources)
      /// </summary>
      /// <param name="textID">Text ID of text to localize</param>
      /// <returns>The localized text</returns>
      private string GetText(int textID) {
         return ExchangeIntegrationTestTextResources.GetText(_languageID, textID);
      }
   }

   /// <summary>
   /// Tests the integration of the product with the Exchange server of this machine: whether it is integrated (when not,
   /// and the engine runs, its repair integrates it) and whether registrations of the product are left behind that no
   /// longer lead anywhere (ghost registrations; its repair removes them).
   /// </summary>
   public sealed class ExchangeIntegrationTest : IUnitTest {
      /// <summary>Language ID to localize messages according to</summary>
      private readonly int _languageID;

      /// <summary>Test should run by default</summary>
      private bool _testShouldRunByDefault = true;

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="languageID">Language ID to localize messages according to</param>
      public ExchangeIntegrationTest(int languageID) {
         _languageID = languageID;
      }

      public event ReportProgressDelegate OnReportProgress;

      public event AddRepairDescription OnAddRepairDescription;

      public bool RequiresDatabase {
         get { return true; }
      }

      public string TestDescription {
         get { return GetText(ExchangeIntegrationTestTextResources.TextIDExchangeIntegrationTest); }
      }

      public bool TestShouldRunByDefault {
         get { return _testShouldRunByDefault; }
         set { _testShouldRunByDefault = value; }
      }

      /// <summary>
      /// Run the test.
      /// </summary>
      /// <returns>Success, or the warning and failure flags of the steps that did not succeed</returns>
      public UnitTestResultEnum RunTest() {
         UnitTestResultEnum result = UnitTestResultEnum.None;

         ReportProgress(UnitTestProgressTypeEnum.StartInfo, GetText(ExchangeIntegrationTestTextResources.TextIDExchangeIntegrationTest), null, 0, 10);

         try {
            // The server directory finds this machine's server through the directory's settings, as the repairs do.
            using (ExchangeUserDirectoryProvider localProvider = new ExchangeUserDirectoryProvider()) {
               localProvider.RegisterEnterpriseUserDirectorySettingsProvider();

               ReportProgress(UnitTestProgressTypeEnum.Progress, GetText(ExchangeIntegrationTestTextResources.TextIDTestingIntegrationStatus), null, 10, 40);
               bool integrated;
               using (IntegrationManager manager = new IntegrationManager()) {
                  integrated = manager.IsIntegrated;
               }

               if (integrated) {
                  ReportProgress(UnitTestProgressTypeEnum.Success, null, GetText(ExchangeIntegrationTestTextResources.TextIDSolutionNameIsCurrentlySuccessfullyIntegrated), 40, 50);
                  result |= UnitTestResultEnum.Success;
               } else {
                  ReportProgress(UnitTestProgressTypeEnum.Warning, null, GetText(ExchangeIntegrationTestTextResources.TextIDSolutionNameIsCurrentlyNotIntegrated), 40, 50);
                  result |= UnitTestResultEnum.Warning;
                  // A scanning service that runs while nothing hands it mails: integrating mends it.
                  if (ServiceHelper.IsServiceRunning(WhitelabelConfiguration.SolutionServiceName)) {
                     AddRepairDescription(new RepairServiceRunningNotIntegrated(_languageID));
                  }
               }

               ReportProgress(UnitTestProgressTypeEnum.Progress, GetText(ExchangeIntegrationTestTextResources.TextIDCheckingForGhostRegistrations), null, 50, 80);
               ExchangeServerInstance serverInstance = ObjectContainer.ResolveSingleton<ServerDirectory>(true).LocalExchangeServer;
               int ghostRegistrations = serverInstance == null ? 0 : serverInstance.GhostRegistrations.Count;

               if (ghostRegistrations != 0) {
                  ReportProgress(UnitTestProgressTypeEnum.Warning, null, string.Format(GetText(ExchangeIntegrationTestTextResources.TextIDFoundCountGhostRegistrations), ghostRegistrations), 80, 95);
                  result |= UnitTestResultEnum.Warning;
                  AddRepairDescription(new RepairGhostRegistrationsFound(_languageID));
               } else {
                  ReportProgress(UnitTestProgressTypeEnum.Success, null, GetText(ExchangeIntegrationTestTextResources.TextIDNoGhostRegistrationsFound), 80, 95);
                  result |= UnitTestResultEnum.Success;
               }
            }
         } catch (Exception ex) {
            if (ExceptionLog.Enabled) {
               ExceptionLog.Publish(ex, ExceptionLevelEnum.ErrorCaseRecoverable, false);
            }
            result |= UnitTestResultEnum.Failure;
         }

         if ((result & UnitTestResultEnum.Failure) == UnitTestResultEnum.Failure) {
            ReportProgress(UnitTestProgressTypeEnum.EndError, GetText(ExchangeIntegrationTestTextResources.TextIDExchangeIntegrationTestFailed), null, 99, 100);
         } else if ((result & UnitTestResultEnum.Warning) == UnitTestResultEnum.Warning) {
            ReportProgress(UnitTestProgressTypeEnum.EndWarning, GetText(ExchangeIntegrationTestTextResources.TextIDExchangeIntegrationTestCompletedWithWarnings), null, 99, 100);
         } else {
            ReportProgress(UnitTestProgressTypeEnum.EndSuccess, GetText(ExchangeIntegrationTestTextResources.TextIDExchangeIntegrationTestCompletedSuccessfully), null, 99, 100);
         }

         return result;
      }

      /// <summary>
      /// Get text from Exchange Integration text section (text resources)
      /// </summary>
      private string GetText(int textID) {
         return ExchangeIntegrationTestTextResources.GetText(_languageID, textID);
      }

      /// <summary>
      /// Reports progress to the subscriber, if any
      /// </summary>
      private void ReportProgress(UnitTestProgressTypeEnum type, string header, string message, int stepFrom, int stepTo) {
         if (OnReportProgress != null) {
            OnReportProgress(type, header, message, stepFrom, stepTo);
         }
      }

      /// <summary>
      /// Hands a repair on to the subscriber, if any
      /// </summary>
      private void AddRepairDescription(IUnitTestRepairDescription repairDescription) {
         if (OnAddRepairDescription != null) {
            OnAddRepairDescription(repairDescription);
         }
      }
   }
}
