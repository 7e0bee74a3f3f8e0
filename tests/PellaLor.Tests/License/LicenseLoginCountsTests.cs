using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using PellaLor.Common;
using PellaLor.Common.License;
using Xunit;

namespace PellaLor.Tests.License
{
	/// <summary>
	/// The login system's error and success counts belong to the edition's ValidateProductKeys,
	/// which escalates over-quota use as the editions do (017, 032, 058): a warning below 20
	/// validations over the quota, users taken off from 20 to 40, every licence disabled above 40.
	/// </summary>
	[Collection("Process state")]
	public class LicenseLoginCountsTests
	{
		/// <summary>An edition with a quota of one user and two users in use, counting as 017 does.</summary>
		private sealed class OverQuotaLicenseManagement : LicenseManagement
		{
			private uint _errorCount;
			private byte _successCount;

			public int UsersTakenOff;

			public OverQuotaLicenseManagement()
			{
				_licenseDataList = new LicenseDataList();
				_licenseDataList.Add(new LicenseData());
			}

			protected override void ValidateProductKeys(LicenseDataList licenseDataList)
			{
				const int allowedUsers = 1, actualUsers = 2;
				if (actualUsers > allowedUsers)
				{
					uint loginSystemErrorCount = GetLoginSystemErrorCount();
					loginSystemErrorCount++;
					if (loginSystemErrorCount < 20)
					{
						// a warning only
					}
					else if (loginSystemErrorCount > 40)
					{
						foreach (LicenseData license in licenseDataList)
							license.IsDisabled = true;
					}
					else
					{
						UsersTakenOff += actualUsers - allowedUsers;
					}
					SetLoginSystemErrorCount(loginSystemErrorCount);
				}
				else
				{
					byte loginSystemSuccessCount = GetLoginSystemSuccessCount();
					loginSystemSuccessCount++;
					if (loginSystemSuccessCount > 20)
						DeleteLoginSystemErrorCount();
					SetLoginSystemSuccessCount(loginSystemSuccessCount);
				}
			}

			protected override uint GetLoginSystemErrorCount() { return _errorCount; }
			protected override void SetLoginSystemErrorCount(uint errorCount) { _errorCount = errorCount; }
			protected override void DeleteLoginSystemErrorCount() { _errorCount = 0; }
			protected override void SetLoginSystemSuccessCount(byte successCount) { _successCount = successCount; }
			protected override byte GetLoginSystemSuccessCount() { return _successCount; }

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
		public void AnInstallationOverItsQuotaHasItsUsersTakenOffAtTheTwentiethLoginWithoutAServer()
		{
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			NameValueCollection previousSettings = Configuration.AppSettings;
			Configuration.AppSettings = new NameValueCollection();
			Configuration.AppSettings["LicenseServerUrl"] = "http://127.0.0.1:" + port + "/login";
			try
			{
				using (OverQuotaLicenseManagement licenseManagement = new OverQuotaLicenseManagement())
				{
					for (int login = 1; login < 20; login++)
						licenseManagement.Login();
					Assert.Equal(0, licenseManagement.UsersTakenOff);

					licenseManagement.Login();
					Assert.Equal(1, licenseManagement.UsersTakenOff);
				}
			}
			finally
			{
				Configuration.AppSettings = previousSettings;
			}
		}
	}
}
