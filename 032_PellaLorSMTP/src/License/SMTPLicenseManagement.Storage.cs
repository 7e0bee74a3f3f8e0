using System;
using System.Collections.Generic;
using System.Xml;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.License;
using PellaLor.SMTP.Data;

namespace PellaLor.SMTP.License
{
	/// <summary>
	/// The other half of the SMTP edition's licence management: where the licence data is stored, and the steps of a
	/// full login that only the hosted licence management (SMTPLicenseManagementHosted) takes; the edition's own login
	/// is the base's (LicenseManagement.Login).
	/// </summary>
	internal partial class SMTPLicenseManagement
	{
		protected override void SaveLicenseDataList(string name)
		{
			SMTPDataManager.Current.SetConfigurationValue<LicenseDataList>(LICENSE_CONFIGURATION_KEY, name, new ClusterAwareData<LicenseDataList>(_licenseDataList, this));
		}

		protected virtual void Login(ILoginContext context)
		{
			this.Login();
		}

		protected virtual void DoFullLoginForUsergroup(Guid usergroupID)
		{
			this.ForceLogin(usergroupID);
		}

		protected virtual string ReadLoginResult(XmlDocument xmlDoc, LicenseDataList licenseDataList)
		{
			throw new NotSupportedException("Only the hosted licence management reads a full login's result");
		}

		protected virtual void CreateMachineIDs(out string machineID, out string lastMachineID, Guid usergroupID)
		{
			throw new NotSupportedException("Only the hosted licence management keeps machine IDs per usergroup");
		}

		protected virtual void GetAccountID(LicenseDataList licenseDataList, out ulong accountID, out bool alreadyKnown)
		{
			throw new NotSupportedException("Only the hosted licence management keeps an account ID");
		}

		protected virtual void SetLicenseDataList(string currentProduct, ref LicenseDataList licenseDataList, ref List<LicenseData.ProductKeyData> productKeyList)
		{
			throw new NotSupportedException("Only the hosted licence management merges a full login's keys");
		}
	}
}
