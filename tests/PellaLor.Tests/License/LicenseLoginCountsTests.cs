using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using PellaLor.Common;
using PellaLor.Common.License;
using PellaLor.Common.Threading;
using Xunit;

namespace PellaLor.Tests.License
{
	/// <summary>
	/// The licence management's login when no licence server answers (LicenseManagement.Login): the licence data in force
	/// is handed as it is to the edition's ValidateProductKeys, which keeps the login system's error and success counts (the
	/// base counts nothing), and the login is announced as a validation error while that data holds a licence that is not
	/// disabled, as a failure for good once it holds none. The editions' escalation over their quota is their own
	/// (ExchangeLicenseCountsTests).
	/// </summary>
	[Collection("Process state")]
	public class LicenseLoginCountsTests
	{
		/// <summary>An edition with one licence in force, which keeps what the login hands its validation.</summary>
		private sealed class RecordingLicenseManagement : LicenseManagement
		{
			public readonly List<LicenseDataList> Validated = new List<LicenseDataList>();
			public bool CountsTouched;

			public RecordingLicenseManagement()
			{
				_licenseDataList = new LicenseDataList();
				_licenseDataList.Add(new LicenseData());
			}

			public LicenseDataList InForce
			{
				get { return _licenseDataList; }
			}

			protected override void ValidateProductKeys(LicenseDataList licenseDataList) { Validated.Add(licenseDataList); }

			protected override uint GetLoginSystemErrorCount() { CountsTouched = true; return 0; }
			protected override void SetLoginSystemErrorCount(uint errorCount) { CountsTouched = true; }
			protected override void DeleteLoginSystemErrorCount() { CountsTouched = true; }
			protected override void SetLoginSystemSuccessCount(byte successCount) { CountsTouched = true; }
			protected override byte GetLoginSystemSuccessCount() { CountsTouched = true; return 0; }

			protected override void SaveLicenseDataList(string name) { }
			protected override void DisableAllUsers() { }
			protected override LicenseDataList CreateEmptyLicenseData() { return new LicenseDataList(); }
			protected override string[] GetLoginProductCodes() { return new string[] { "TEST" }; }
			protected override bool ParseGetProfileResult(string productCode, XmlDocument xmlDoc, out List<LicenseData.ProductKeyData> productKeyList)
			{
				productKeyList = null;
				return false;
			}
			protected override void OnProductKeyAdded() { }
			protected override LicenseKeyTypeEnum ConvertProductCodeToLicenseKeyType(string productCode) { return (LicenseKeyTypeEnum)(byte)2; }
			protected override string ConvertLicenseKeyTypeToProductCode(LicenseKeyTypeEnum type) { return "TEST"; }
			public override void AddNewUsergroup(Guid usergroupID) { }
			public override void LoginNewUsergroup(Guid usergroupID, Guid mailboxID) { }
			public override void SendDeletedByUserEmail(Guid usergroupID, Guid mailboxID) { }
			public override void RemoveUsergroup(Guid usergroupID) { }
			public override bool UsergroupInList(Guid usergroupID) { return true; }
		}

		[Fact]
		public void ALoginThatNoServerAnswersValidatesTheLicenceDataInForceAndFailsForGoodOnceNoLicenceIsEnabled()
		{
			NameValueCollection previousSettings = Configuration.AppSettings;
			Configuration.AppSettings = new NameValueCollection();
			Configuration.AppSettings["LicenseServerUrl"] = "http://127.0.0.1:" + TestEnvironment.FreePort() + "/login";
			List<string> announced = new List<string>();
			EventHandler validationError = delegate { announced.Add("LICENSELOGINVALIDATIONERROR"); };
			EventHandler permanentFailure = delegate { announced.Add("LICENSELOGINPERMANENTFAILURE"); };
			try
			{
				using (RecordingLicenseManagement licenseManagement = new RecordingLicenseManagement())
				{
					SolutionEventPool.Current.Subscribe("LICENSELOGINVALIDATIONERROR", validationError);
					SolutionEventPool.Current.Subscribe("LICENSELOGINPERMANENTFAILURE", permanentFailure);
					LicenseDataList inForce = licenseManagement.InForce;

					licenseManagement.Login();
					inForce[0].IsDisabled = true;
					licenseManagement.Login();

					Assert.Equal(new[] { inForce, inForce }, licenseManagement.Validated);
					Assert.Same(inForce, licenseManagement.InForce);
					Assert.Equal(new[] { "LICENSELOGINVALIDATIONERROR", "LICENSELOGINPERMANENTFAILURE" }, announced);
					Assert.False(licenseManagement.CountsTouched);
				}
			}
			finally
			{
				SolutionEventPool.Current.Unsubscribe("LICENSELOGINVALIDATIONERROR", validationError);
				SolutionEventPool.Current.Unsubscribe("LICENSELOGINPERMANENTFAILURE", permanentFailure);
				Configuration.AppSettings = previousSettings;
			}
		}
	}
}
