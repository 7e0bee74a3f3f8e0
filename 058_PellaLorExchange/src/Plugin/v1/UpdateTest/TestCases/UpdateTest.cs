/*
 * Runs three update checks in a fixed order (the toolbar, SEM and the core engine) and combines
 * their outcomes into one UnitTestResultEnum. RunTest drives everything. Each check builds a
 * product update setting, creates and initializes a ProductUpdateEngine from it, and asks it for
 * update information. Any engine it created is cleaned up in a finally block. Progress and
 * messages go out through ReportProgress to OnReportProgress, with localized text from GetText
 * using the language id given at construction. The combined flags choose the closing Failed,
 * Warned or Success report.
 */
using System;
using PellaLor.Common;
using PellaLor.Common.Update;
using PellaLor.Common.Windows.TestCases;
using PellaLor.Enterprise.Plugin.v1.Client.Service.UpdateManager;


namespace PellaLor.Exchange.Plugin.v1.UpdateTest.TestCases
{
	/// <summary>
	/// Summary description for UpdateTest.
	/// </summary>
	public sealed class UpdateTest : IUnitTest
	{
		// events
		public event ReportProgressDelegate OnReportProgress;
		public event AddRepairDescription OnAddRepairDescription;

		// properties

		public bool RequiresDatabase
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Looked up on every read with the language id fixed at construction; it uses the same
		/// text id as the opening step header in RunTest.
		/// </summary>
		public string TestDescription
		{
			get
			{
				return GetText(UpdateTestTextResources.TEXT_ID_UPDATE_TEST);
			}
		}
		/// <summary>
		/// Defaults to true through the backing field; unlike the other properties, callers can
		/// change it.
		/// </summary>
		public bool TestShouldRunByDefault
		{
			get
			{
				return _testShouldRunByDefault;
			}
			set
			{
				_testShouldRunByDefault = value;
			}
		}


		private bool _testShouldRunByDefault = true;


		/// <summary>
		/// Constructor of UpdateTest
		/// </summary>
		public UpdateTest(int languageId)
		{
			// Stored once and used for every text lookup and as the language argument to each
			// engine's GetUpdateInformation call.
			_languageId = languageId;
		}

		/// <summary>
		/// Run Update Test
		/// </summary>
		public UnitTestResultEnum RunTest()
		{
			// Zero means no flags are set. A check that sets nothing, such as the toolbar check
			// when no toolbar is found, leaves the value unchanged, so the closing success branch
			// is taken only if nothing ORs in Warning or assigns Critical.
			UnitTestResultEnum finalResult = 0;
			
			// Progress advances by 2 after each report and is passed as the start of the range,
			// while a STEP_ constant gives the end. For example, the first three reports run at 0,
			// 2 and 4, leaving progress at 6 before the toolbar try block.
			int progress = 0;
			
			// Section lines pass their text as the header and null as the message; the detail
			// lines inside the checks do the reverse.
			this.ReportProgress(UnitTestProgressTypeEnum.CurrentStep, GetText(UpdateTestTextResources.TEXT_ID_UPDATE_TEST), null, progress, STEP_10);
			progress += 2;
			this.ReportProgress(UnitTestProgressTypeEnum.CurrentAction, GetText(UpdateTestTextResources.TEXT_ID_TESTING_UPDATE_MODULES), null, progress, STEP_10);
			progress += 2;
			this.ReportProgress(UnitTestProgressTypeEnum.CurrentAction, GetText(UpdateTestTextResources.TEXT_ID_OUTLOOK_WEB_ACCESS_OWA_TOOLBAR_UPDATE_TEST), null, progress, STEP_20);
			progress += 2;
			
			// Test OWA Toolbar update

			ProductUpdateEngine engine1 = null;
			
			// Any exception in this block, from reading the version to querying the engine,
			// replaces the accumulated result with Critical in the catch below.
			try
			{
				this.ReportProgress(UnitTestProgressTypeEnum.CurrentAction, null, GetText(UpdateTestTextResources.TEXT_ID_TRYING_TO_GET_OWA_TOOLBAR_VERSION), progress, STEP_30);
				progress += 2;
				
				// A value of 0 is treated as not installed; any other value is shown after
				// conversion by Conversion.ConvertLongToVersionNumber.
				long version = ExchangeConfiguration.OWAToolbarVersion;

				if (version != 0)
				{
					// OWA Toolbar is installed
					this.ReportProgress(UnitTestProgressTypeEnum.CurrentAction, null, String.Format(GetText(UpdateTestTextResources.TEXT_ID_FOUND_OWA_TOOLBAR_VERSION_VERSION_INSTALLED), Conversion.ConvertLongToVersionNumber(version)), progress, STEP_40);
					progress += 2;

					this.ReportProgress(UnitTestProgressTypeEnum.CurrentAction, null, GetText(UpdateTestTextResources.TEXT_ID_TRYING_TO_GET_OWA_TOOLBAR_UPDATE_INFORMATION), progress, STEP_40);
					progress += 2;

					// create new OWA Toolbar product update setting instance
					OWAToolbarProductUpdateSetting setting = new OWAToolbarProductUpdateSetting();
					// The engine is created from the setting and initialized with its product name
					// and last-seen number before GetUpdateInformation is called. Because it is
					// assigned to engine1 before Initialize, the finally block still cleans it up
					// if Initialize throws.
					engine1 = setting.CreateProductUpdateEngine();
					engine1.Initialize(setting.BuildToolkitUpdateProductName(), setting.LastSeenNumber);
					
					bool onLine1;
					string versionInfo1;

					engine1.GetUpdateInformation(_languageId, true, "", out onLine1, out versionInfo1);
					
					// When onLine1 is true, an update is reported and versionInfo1 is shown as its
					// description. Both branches OR in Warning, so a completed check of an
					// installed toolbar always leaves Warning set. With an update available,
					// reports go out at 6, 8, 10, 12 and 14, and progress ends at 16.
					if (onLine1)
					{
						// update is available
						this.ReportProgress(UnitTestProgressTypeEnum.Warning, null, GetText(UpdateTestTextResources.TEXT_ID_A_NEW_VERSION_OF_THE_OWA_TOOLBAR_IS_AVAILABLE_FOR_DOWNLOAD), progress, STEP_40);
						progress += 2;
						// Test OK
						finalResult |= UnitTestResultEnum.Warning;

						this.ReportProgress(UnitTestProgressTypeEnum.Warning, null, String.Format(GetText(UpdateTestTextResources.TEXT_ID_OWA_TOOLBAR_UPDATE_DESCRIPTION_DESCRIPTION), versionInfo1), progress, STEP_40);
						progress += 2;
					}
					else
					{
						// update is not available
						this.ReportProgress(UnitTestProgressTypeEnum.Warning, null, GetText(UpdateTestTextResources.TEXT_ID_NO_NEW_OWA_TOOLBAR_UPDATE_IS_AVAILABLE), progress, STEP_40);
						progress += 2;
						// Test OK
						finalResult |= UnitTestResultEnum.Warning;
					}
				}
				else
				{
					// OWA Toolbar is not installed
					this.ReportProgress(UnitTestProgressTypeEnum.CurrentAction, null, GetText(UpdateTestTextResources.TEXT_ID_OWA_TOOLBAR_TEST_UNDETERMINED_NO_OWA_TOOLBAR_IS_INSTALLED), progress, STEP_40);
					// ORing 0 keeps the flags unchanged, so a missing toolbar neither warns nor
					// fails.
					progress += 2;
					// Test is undetermined so should not affect final result
					finalResult |= 0;
				}

			}
			catch(Exception)
			{
				// Assignment rather than OR discards earlier flags; a later check that completes
				// still ORs Warning on top of this Critical value.
				this.ReportProgress(UnitTestProgressTypeEnum.Failure, null, GetText(UpdateTestTextResources.TEXT_ID_OWA_TOOLBAR_TEST_FAILED), progress, STEP_40);
				progress += 2;
				// Test failed
				finalResult = UnitTestResultEnum.Critical;
			}
			finally
			{
				// CleanUp runs whether the check completed or threw; the null test covers a
				// failure before CreateProductUpdateEngine returned.
				if (engine1 != null)
				{
					engine1.CleanUp();
					engine1 = null;
				}
			}
			
			// Test SEM update
			this.ReportProgress(UnitTestProgressTypeEnum.CurrentAction, GetText(UpdateTestTextResources.TEXT_ID_SPA_MFIGHTER_EXCHANGE_MODULE_SEM_UPDATE_TEST), null, progress, STEP_40);
			progress += 2;
			
			ProductUpdateEngine engine2 = null;
			
			try
			{
				this.ReportProgress(UnitTestProgressTypeEnum.CurrentAction, null, GetText(UpdateTestTextResources.TEXT_ID_TRYING_TO_GET_SEM_VERSION), progress, STEP_40);
				progress += 2;

				// Unlike the toolbar check, there is no installed-or-not branch: the version comes
				// straight from setting.ProductVersionNumber, and the engine query always follows.
				EnterpriseProductUpdateSetting setting = new EnterpriseProductUpdateSetting();
				this.ReportProgress(UnitTestProgressTypeEnum.CurrentAction, null, String.Format(GetText(UpdateTestTextResources.TEXT_ID_FOUND_SEM_VERSION_VERSION_INSTALLED), Conversion.ConvertLongToVersionNumber(setting.ProductVersionNumber)), progress, STEP_50);
				progress += 2;
				
				this.ReportProgress(UnitTestProgressTypeEnum.CurrentAction, null, GetText(UpdateTestTextResources.TEXT_ID_TRYING_TO_GET_SEM_UPDATE_INFORMATION), progress, STEP_50);
				progress += 2;

				// This is the same create, initialize, query order as the toolbar check, with the
				// engine stored in engine2 before Initialize so cleanup still runs if Initialize
				// throws.
				engine2 = setting.CreateProductUpdateEngine();
				engine2.Initialize(setting.BuildToolkitUpdateProductName(), setting.LastSeenNumber);			
				
				bool onLine2;
				string versionInfo2;

				engine2.GetUpdateInformation(_languageId, true, "", out onLine2, out versionInfo2);

				// Either outcome ORs in Warning; an available update adds a second report carrying
				// versionInfo2.
				if (onLine2)
				{
					// update is available
					this.ReportProgress(UnitTestProgressTypeEnum.Warning, null, GetText(UpdateTestTextResources.TEXT_ID_A_NEW_VERSION_OF_THE_SEM_IS_AVAILABLE_FOR_DOWNLOAD), progress, STEP_60);
					progress += 2;
					// Test OK
					finalResult |= UnitTestResultEnum.Warning;

					this.ReportProgress(UnitTestProgressTypeEnum.Warning, null, String.Format(GetText(UpdateTestTextResources.TEXT_ID_SEM_UPDATE_DESCRIPTION_DESCRIPTION), versionInfo2), progress, STEP_60);
					progress += 2;
				}
				else
				{
					// update is not available
					this.ReportProgress(UnitTestProgressTypeEnum.Warning, null, GetText(UpdateTestTextResources.TEXT_ID_NO_NEW_SEM_UPDATE_IS_AVAILABLE), progress, STEP_60);
					progress += 2;
					// Test OK
					finalResult |= UnitTestResultEnum.Warning;
				}
			}
			catch(Exception)
			{
				// Overwrites the result with Critical, dropping any Warning left by the toolbar
				// check.
				this.ReportProgress(UnitTestProgressTypeEnum.Failure, null, GetText(UpdateTestTextResources.TEXT_ID_SEM_UPDATE_TEST_FAILED), progress, STEP_60);
				progress += 2;
				// Test failed
				finalResult = UnitTestResultEnum.Critical;
			}
			finally
			{
				// Releases any engine created here before the core engine check begins, after
				// success or failure alike.
				if (engine2 != null)
				{
					engine2.CleanUp();
					engine2 = null;
				}
			}

			// Test CORE Engine update
			this.ReportProgress(UnitTestProgressTypeEnum.CurrentAction, GetText(UpdateTestTextResources.TEXT_ID_CORE_ENGINE_UPDATE_TEST), null, progress, STEP_60);
			progress += 2;
			
			ProductUpdateEngine engine3 = null;
			
			try
			{
				this.ReportProgress(UnitTestProgressTypeEnum.CurrentAction, null, GetText(UpdateTestTextResources.TEXT_ID_TRYING_TO_GET_CORE_ENGINE_VERSION), progress, STEP_60);
				progress += 2;

				// The setting type is named by its full namespace; otherwise this check follows
				// the SEM check step for step.
				PellaLor.Common.Core.Update.CoreEngineProductUpdateSetting setting = new PellaLor.Common.Core.Update.CoreEngineProductUpdateSetting();
				this.ReportProgress(UnitTestProgressTypeEnum.CurrentAction, null, String.Format(GetText(UpdateTestTextResources.TEXT_ID_FOUND_CORE_ENGINE_VERSION_VERSION_INSTALLED), Conversion.ConvertLongToVersionNumber(setting.ProductVersionNumber)), progress, STEP_60);
				progress += 2;
				
				this.ReportProgress(UnitTestProgressTypeEnum.CurrentAction, null, GetText(UpdateTestTextResources.TEXT_ID_TRYING_TO_GET_CORE_ENGINE_UPDATE_INFORMATION), progress, STEP_60);
				progress += 2;

				engine3 = setting.CreateProductUpdateEngine();
				engine3.Initialize(setting.BuildToolkitUpdateProductName(), setting.LastSeenNumber);			
				
				bool onLine3;
				string versionInfo3;

				// Result handling matches the SEM check: Warning on either outcome, Critical on an
				// exception.
				engine3.GetUpdateInformation(_languageId, true, "", out onLine3, out versionInfo3);
				if (onLine3)
				{
					// update is available
					this.ReportProgress(UnitTestProgressTypeEnum.Warning, null, GetText(UpdateTestTextResources.TEXT_ID_A_NEW_VERSION_OF_THE_CORE_ENGINE_IS_AVAILABLE_FOR_DOWNLOAD), progress, STEP_70);
					progress += 2;
					// Test OK
					finalResult |= UnitTestResultEnum.Warning;
					
					this.ReportProgress(UnitTestProgressTypeEnum.Warning, null, String.Format(GetText(UpdateTestTextResources.TEXT_ID_CORE_ENGINE_UPDATE_DESCRIPTION_DESCRIPTION), versionInfo3), progress, STEP_70);
					progress += 2;
				}
				else
				{
					// update is not available
					this.ReportProgress(UnitTestProgressTypeEnum.Warning, null, GetText(UpdateTestTextResources.TEXT_ID_NO_NEW_CORE_ENGINE_UPDATE_IS_AVAILABLE), progress, STEP_70);
					progress += 2;
					// Test OK
					finalResult |= UnitTestResultEnum.Warning;
				}
			}
			catch(Exception)
			{
				this.ReportProgress(UnitTestProgressTypeEnum.Failure, null, GetText(UpdateTestTextResources.TEXT_ID_CORE_ENGINE_UPDATE_TEST_FAILED), progress, STEP_70);
				progress += 2;
				// Test failed
				finalResult = UnitTestResultEnum.Critical;
			}
			finally
			{
				if (engine3 != null)
				{
					engine3.CleanUp();
					engine3 = null;
				}
			}
			// Set to 99 however far the 2-step increments reached, so the closing report always
			// spans 99 to 100.
			progress = 99;
			// Critical is tested first, so a failure outranks warnings. Each test requires every
			// bit of its mask, CriticalSet or WarningSet, to be present in finalResult.
			if ((finalResult & UnitTestResultEnum.CriticalSet) == UnitTestResultEnum.CriticalSet)
			{
				this.ReportProgress(UnitTestProgressTypeEnum.Failed, GetText(UpdateTestTextResources.TEXT_ID_UPDATE_TEST_FAILED), null, progress, STEP_100);
			}
			else if ((finalResult & UnitTestResultEnum.WarningSet) == UnitTestResultEnum.WarningSet)
			{
				this.ReportProgress(UnitTestProgressTypeEnum.Warned, GetText(UpdateTestTextResources.TEXT_ID_UPDATE_TEST_WARNING), null, progress, STEP_100);
			}
			else
			{
				this.ReportProgress(UnitTestProgressTypeEnum.Success, GetText(UpdateTestTextResources.TEXT_ID_ALL_UPDATE_TESTS_FINISHED_SUCCESSFULLY), null, progress, STEP_100);
			}

			// The flags are returned as accumulated, so callers get the same value that chose the
			// closing report.
			return finalResult;
		}

		/// <summary>
		/// Binds the stored language id to the section's static lookup.
		/// </summary>
		private string GetText(int textId)
		{
			return UpdateTestTextResources.GetText(_languageId, textId);
		}

		/// <summary>
		/// Report test progress
		/// </summary>
		private void ReportProgress(UnitTestProgressTypeEnum type, string header, string message, int stepFrom, int stepTo)
		{
			// With no subscribers, the report is dropped and RunTest still runs to completion.
			if (this.OnReportProgress != null)
			{
				this.OnReportProgress(type, header, message, stepFrom, stepTo);
			}
		}
		
		/// <summary>
		/// Each STEP_ value is an end point on a 0 to 100 scale passed as stepTo; RunTest passes 10
		/// through 70 and 100.
		/// </summary>
		private const int STEP_0 = 0;
		private const int STEP_10 = 10;
		private const int STEP_20 = 20;
		private const int STEP_30 = 30;
		private const int STEP_40 = 40;
		private const int STEP_50 = 50;
		private const int STEP_60 = 60;
		private const int STEP_70 = 70;
		private const int STEP_80 = 80;
		private const int STEP_90 = 90;
		private const int STEP_100 = 100;

		private readonly int _languageId;
	}
}
