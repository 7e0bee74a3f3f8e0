/*
 * Describes an error outcome of a license test in one chosen language. The title, the detail lines
 * and the repair link text are read from license test text resources, keyed by the stored language
 * ID and a text ID. The repair opens a web page in a browser, and any failure is only logged.
 */
using System;
using PellaLor.Common.Windows.TestCases;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Platform.Process;

namespace PellaLor.Exchange.License.TestCases
{
	internal sealed class ErrorFailedToRetrieveLicenseData : IUnitTestRepairDescription
	{

		private readonly int _languageID;

		internal ErrorFailedToRetrieveLicenseData(int languageID)
		{
			_languageID = languageID;
		}

		public UnitTestResultEnum Result
		{
			get { return UnitTestResultEnum.Error; }
		}

		public string Title
		{
			get
			{
				return GetText(14);
			}
		}

		public string[] Lines
		{
			get
			{
				// Text 15 holds several lines separated by '|', and empty pieces are dropped, so
				// "a||b|" gives two lines.
				return GetText(15).
					Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
			}
		}

		public string RepairLinkText
		{
			get
			{
				return GetText(17);
			}
		}

		public bool RequiresDatabase
		{
			get { return false; }
		}

		public bool CanRepair
		{
			get { return true; }
		}

		public bool RepairSuccessfull
		{
			get { return true; }
		}

		public void RunRepair()
		{
			try
			{
				ProcessHelper.LaunchBrowser("http://login.pellalor.com/loginsystem/TestAccess/");
			}
			catch (Exception ex)
			{
				// Failures are swallowed, so the caller never sees an exception. They are
				// published only while exception logging is enabled.
				if (ExceptionLog.Enabled)
				{
					ExceptionLog.Publish(ex, ExceptionLevelEnum.UnexpectedError, false);
				}
			}
		}

		private string GetText(int textID)
		{
			return LicenseManagementTestTextResources.GetText(_languageID, textID);
		}
	}
}
