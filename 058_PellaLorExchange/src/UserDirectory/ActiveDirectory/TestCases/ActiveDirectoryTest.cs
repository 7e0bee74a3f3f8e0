/*
 * Runs a diagnostic check of the Exchange user directory. It registers the user directory and
 * usergroup directory providers in ObjectContainer and resolves the current directory. It then
 * counts users and public folders and asks the user collection for its filter-enabled and
 * antivirus-enabled totals. Each stage is reported through OnReportProgress as a step range
 * (stepFrom to stepTo), with text looked up in the instance's language. Any exception marks the
 * run Failed. The finally block always removes and disposes both registered providers and the
 * plugin host before the closing header is reported.
 */
using System;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Windows.TestCases;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Exchange.Plugin.v1.Server;

namespace PellaLor.Exchange.UserDirectory.ActiveDirectory.TestCases
{
	/// <summary>
	/// This class implements basic test case for Active Directory
	/// </summary>
	public sealed class ActiveDirectoryTest : IUnitTest
	{
		#region constant values
		/// <summary>
		/// These values are passed as the stepTo end of each reported progress range: 10 for the
		/// header, 80 or 90 for operations and messages, and 100 for the closing header.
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
		#endregion

		/// <summary>
		/// Set once in the constructor and used by every GetText call, so all reported text comes
		/// from this one language.
		/// </summary>
		private readonly int _languageId;
		private bool _testShouldRunByDefault = true;

		/// <summary>
		/// Constructor of test case
		/// </summary>
		/// <param name="languageId">language ID used for text resource</param>
		public ActiveDirectoryTest(int languageId)
		{
			_languageId = languageId;
		}

		/// <summary>
		/// Starts a test case
		/// </summary>
		/// <returns>Result of running a test case</returns>
		public UnitTestResultEnum RunTest()
		{
			UnitTestResultEnum result = UnitTestResultEnum.Success;

			// After each report stepNumber grows by 5 and becomes the stepFrom of the next one.
			// For example, the header is at 0, accessibility at 5, the success message at 10 and
			// the user count at 15.
			int stepNumber = 0; // from 0 to 99

			int step_test_header = stepNumber;
			ReportProgress(
				UnitTestProgressTypeEnum.HeaderOperation,
				GetText(ActiveDirectoryTestTextResources.TEXT_ID_ACTIVE_DIRECTORY_TEST),
				null,
				step_test_header,
				STEP_10);
			stepNumber += 5;

			int step_test_config_accessibility = stepNumber;
			ReportProgress(
				UnitTestProgressTypeEnum.Operation,
				GetText(ActiveDirectoryTestTextResources.TEXT_ID_TESTING_ACTIVE_DIRECTORY_ACCESSIBILITY),
				null,
				step_test_config_accessibility,
				STEP_80);
			stepNumber += 5;

			// Declared outside the try block so the finally block can dispose it even when
			// construction or a later step throws.
			ExchangePluginHost pluginHost = null;
			try
			{
				// create plugin host
				pluginHost = new ExchangePluginHost();

				// register necessary singletons to the ObjectContainer
				ObjectContainer.RegisterSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>(new ExchangeUserDirectoryProvider());
				ObjectContainer.RegisterSingleton<IUsergroupDirectoryProvider>(new ExchangeUsergroupDirectoryProvider());

				// Any exception from resolving the directory, reading AllUsers or enumerating it
				// jumps to the catch block, which reports a failure and sets the result to Failed.
				IExchangeUserDirectory userDirectory =
					ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>(true).Current;
				
				var allUsers = userDirectory.AllUsers;

				ReportProgress(
					UnitTestProgressTypeEnum.Message,
					null,
					GetText(ActiveDirectoryTestTextResources.TEXT_ID_ACCESSIBILITY_SUCCESSFUL),
					stepNumber,
					STEP_80);
				stepNumber += 5;

				uint numberOfUsers = 0;
				uint numberOfPublicFolders = 0;
				// Only User and PublicFolder entries are counted. Entries of any other type are
				// still written to the debug log but appear in neither total.
				foreach (IPluginUser user in allUsers)
				{
					switch (user.UserType)
					{
						case Common.UserDirectory.UserTypeEnum.User:
						{
							numberOfUsers++;
							break;
						}
						case Common.UserDirectory.UserTypeEnum.PublicFolder:
						{
							numberOfPublicFolders++;
							break;
						}
					}
					// Debug log entry for each entry found in user directory
					ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Debug, user.ToString());
				}

				int step_test_config_activedirectoryusers = stepNumber;
				ReportProgress(
					UnitTestProgressTypeEnum.Message,
					null,
					string.Format(GetText(ActiveDirectoryTestTextResources.TEXT_ID_FOUND_NUMBER_ACTIVE_DIRECTORY_USERS), numberOfUsers),
					step_test_config_activedirectoryusers,
					STEP_80);
				stepNumber += 5;

				int step_test_config_activedirectorypublicfolders = stepNumber;
				ReportProgress(
					UnitTestProgressTypeEnum.Message,
					null,
					string.Format(GetText(ActiveDirectoryTestTextResources.TEXT_ID_FOUND_NUMBER_ACTIVE_DIRECTORY_PUBLIC_FOLDERS), numberOfPublicFolders),
					step_test_config_activedirectorypublicfolders,
					STEP_80);
				stepNumber += 5;

				int step_test_config_numberofenabledusers = stepNumber;
				uint numberOfEnabledExchangeUsers;
				uint numberOfEnabledAntivirusUsers;
				// These two totals come from the user collection itself, not from the loop above,
				// so they may disagree with the per-type counts.
				allUsers.GetEnabledUsers(out numberOfEnabledExchangeUsers, out numberOfEnabledAntivirusUsers);
				ReportProgress(
					UnitTestProgressTypeEnum.Message,
					null,
					string.Format(GetText(ActiveDirectoryTestTextResources.TEXT_ID_FOUND_NUMBER_FILTER_ENABLED_USERS), numberOfEnabledExchangeUsers),
					step_test_config_numberofenabledusers,
					STEP_90);
				stepNumber += 5;

				int step_test_config_numberofavenabledusers = stepNumber;
				ReportProgress(
					UnitTestProgressTypeEnum.Message,
					null,
					string.Format(GetText(ActiveDirectoryTestTextResources.TEXT_ID_FOUND_NUMBER_ANTIVIRUS_ENABLED_USERS), numberOfEnabledAntivirusUsers),
					step_test_config_numberofavenabledusers,
					STEP_90);
				stepNumber += 5;
			}
			catch (Exception)
			{
				// stepNumber here reflects how far the try block got, so the failure message
				// follows directly after the last step that was reported.
				int step_test_config_accessibility_failed = stepNumber;
				ReportProgress(
					UnitTestProgressTypeEnum.Failure,
					null,
					GetText(ActiveDirectoryTestTextResources.TEXT_ID_ACTIVE_DIRECTORY_ACCESSIBILITY_TEST_FAILED),
					step_test_config_accessibility_failed,
					STEP_90);
				stepNumber += 5;

				result = UnitTestResultEnum.Failed;
			}
			finally
			{
				// Providers are removed in the reverse order of registration. The null check skips
				// Dispose when RemoveSingleton returns nothing, for example if the exception came
				// before registration.
				IUsergroupDirectoryProvider usergroupDirectoryProvider = ObjectContainer.RemoveSingleton<IUsergroupDirectoryProvider>();
				if (usergroupDirectoryProvider != null)
				{
					usergroupDirectoryProvider.Dispose();
					usergroupDirectoryProvider = null;
				}

				var userDirectoryProvider = ObjectContainer.RemoveSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>();
				if (userDirectoryProvider != null)
				{
					userDirectoryProvider.Dispose();
					userDirectoryProvider = null;
				}

				// The plugin host is disposed last, after both providers it was created alongside
				// have been removed.
				if (pluginHost != null)
				{
					pluginHost.Dispose();
					pluginHost = null;
				}
			}

			// The closing header always starts at 99 and ends at 100, whatever step the run
			// reached.
			stepNumber = 99;
			// Result is tested as flags, and Failed is checked first. When both flags are set, the
			// failure header wins over the warning header.
			if ((result & UnitTestResultEnum.Failed) == UnitTestResultEnum.Failed)
			{
				ReportProgress(
					UnitTestProgressTypeEnum.FailureHeader,
					GetText(ActiveDirectoryTestTextResources.TEXT_ID_ACTIVE_DIRECTORY_TEST_FAILED),
					null,
					stepNumber,
					STEP_100);
			}
			else if ((result & UnitTestResultEnum.Warning) == UnitTestResultEnum.Warning)
			{
				ReportProgress(
					UnitTestProgressTypeEnum.WarningHeader,
					GetText(ActiveDirectoryTestTextResources.TEXT_ID_ACTIVE_DIRECTORY_TEST_WARNING),
					null,
					stepNumber,
					STEP_100);
			}
			else
			{
				ReportProgress(
					UnitTestProgressTypeEnum.SuccessHeader,
					GetText(ActiveDirectoryTestTextResources.TEXT_ID_ALL_ACTIVE_DIRECTORY_TESTS_FINISHED_SUCCESSFULLY),
					null,
					stepNumber,
					STEP_100);
			}

			return result;
		}

		/// <summary>
		/// This event is raised when test case reports progress
		/// </summary>
		public event ReportProgressDelegate OnReportProgress;

		/// <summary>
		/// This event is raised when test case adds a repair description
		/// </summary>
		public event AddRepairDescription OnAddRepairDescription;

		/// <summary>
		/// Gets test case description
		/// </summary>
		public string TestDescription { get { return GetText(ActiveDirectoryTestTextResources.TEXT_ID_ACTIVE_DIRECTORY_TEST); } }

		/// <summary>
		/// Gets or sets if test should run by default
		/// </summary>
		public bool TestShouldRunByDefault
		{
			get { return _testShouldRunByDefault; }
			set { _testShouldRunByDefault = value; }
		}

		/// <summary>
		/// Gets a requirement for unit test for whether it requires database
		/// </summary>
		public bool RequiresDatabase { get { return true; } }

		/// <summary>
		/// Gets a text associated with a passed ID in a given language ID
		/// </summary>
		/// <param name="textId">textId</param>
		/// <returns>string</returns>
		private string GetText(int textId)
		{
			// The language and the text id are passed straight to the static resource lookup. The
			// id must be one of the TEXT_ID constants, because it also indexes the English
			// fallback table.
			return ActiveDirectoryTestTextResources.GetText(_languageId, textId);
		}

		/// <summary>
		/// Reports progress to anyone using this class
		/// </summary>
		private void ReportProgress(UnitTestProgressTypeEnum type, string header, string message, int stepFrom, int stepTo)
		{
			// With no subscriber attached, progress reports are silently dropped and the test
			// still runs to completion.
			if (OnReportProgress != null)
			{
				OnReportProgress(type, header, message, stepFrom, stepTo);
			}
		}
	}
}
