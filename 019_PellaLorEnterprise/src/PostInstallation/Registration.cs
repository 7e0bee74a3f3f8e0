using System;
using System.Collections.Specialized;
using System.Windows.Forms;
using Microsoft.Win32;
using PellaLor.Enterprise.Tools.Security;
using PellaLor.Enterprise.Tools.Service;
using PellaLor.Enterprise.Web.SEMConnect;

namespace PellaLor.Enterprise.PostInstallation
{
	/// <summary>
	/// The wizard's registration page: the installation's ID (HKLM\Software\PellaLor\Installation\Identity, made here
	/// when there is none) is registered with the licence server for the company, contact and e-mail given. The server's
	/// answer is shown on the page; the wizard goes on only when it has accepted the registration.
	/// </summary>
	public class Registration : BaseControl
	{
		private const string TEXT_RESOURCE = "SEM-PI-Registration";
		private const string INSTALLATION_KEY = @"Software\PellaLor\Installation";

		private readonly TextBox _txtCompany = new TextBox();
		private readonly TextBox _txtContact = new TextBox();
		private readonly TextBox _txtEmail = new TextBox();
		private readonly Label _lblResult = new Label();

		public Registration(ref StringDictionary sharedData) : base(ref sharedData)
		{
			Name = TextResourceHelper.GetTextResource(TEXT_RESOURCE, 0, "Registration");
			AddSubPage(Name, TextResourceHelper.GetTextResource(TEXT_RESOURCE, 1, "Register your installation."));
			HeaderLabel = Name;
			int top = 10;
			foreach (object[] field in new object[][] {
				new object[] { TextResourceHelper.GetTextResource(TEXT_RESOURCE, 2, "Company"), _txtCompany, Enterprise.Configuration.Company },
				new object[] { TextResourceHelper.GetTextResource(TEXT_RESOURCE, 3, "Contact"), _txtContact, Enterprise.Configuration.Contact },
				new object[] { TextResourceHelper.GetTextResource(TEXT_RESOURCE, 4, "E-mail"), _txtEmail, Enterprise.Configuration.Email } })
			{
				Label label = new Label();
				label.Text = (string)field[0];
				label.SetBounds(10, top + 3, 100, 20);
				TextBox box = (TextBox)field[1];
				box.Text = (string)field[2];
				box.SetBounds(115, top, 250, 20);
				Controls.Add(label);
				Controls.Add(box);
				top += 30;
			}
			_lblResult.SetBounds(10, top, 400, 60);
			Controls.Add(_lblResult);
			FocusControl = _txtCompany;
		}

		/// <summary>Gets the result the licence server gave the last registration (shown on the page).</summary>
		public string Result
		{
			get { return _lblResult.Text; }
		}

		/// <summary>Makes the installation's ID when it has none; the page is never skipped.</summary>
		public override bool CanSkip()
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(INSTALLATION_KEY))
			{
				if (Convert.ToString(key.GetValue("Identity", "")) == "")
				{
					key.SetValue("Identity", Guid.NewGuid().ToString("D"));
				}
			}
			return false;
		}

		public void DeleteInstallationID()
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(INSTALLATION_KEY))
			{
				key.DeleteValue("Identity", false);
			}
		}

		public void DoRestartPellaLorService()
		{
			ServiceHelper.RestartPellaLorService();
		}

		public override bool ValidateData()
		{
			return _txtCompany.Text.Trim().Length != 0 && _txtContact.Text.Trim().Length != 0 && _txtEmail.Text.IndexOf('@') > 0;
		}

		/// <summary>Registers the installation with the licence server; true when the server accepted it.</summary>
		public override bool Next()
		{
			if (!ValidateData())
			{
				_lblResult.Text = TextResourceHelper.GetTextResource(TEXT_RESOURCE, 5, "Please enter your company, your name and your e-mail address.");
				return false;
			}
			CanSkip();
			try
			{
				using (SEMConnection25 connection = new SEMConnection25())
				{
					connection.Url = Enterprise.Configuration.LicenseServer;
					InstallationInfo installation = new InstallationInfo();
					using (RegistryKey key = Registry.LocalMachine.OpenSubKey(INSTALLATION_KEY))
					{
						installation.Identity = Convert.ToString(key.GetValue("Identity", ""));
					}
					installation.Verification = Cryptography.Hasish(installation.Identity + Guid.NewGuid().ToString("D"));
					RegistrationInfo registration = new RegistrationInfo();
					registration.Company = _txtCompany.Text;
					registration.Contact = _txtContact.Text;
					registration.Email = _txtEmail.Text;
					CommunicationResultInfo result = connection.Register(installation, registration);
					// the server accepted the registration when it answers 200 with the verification of this request
					if (result == null || result.Code != 200 || result.Verification != Cryptography.Hasish(installation.Verification + installation.Identity))
					{
						_lblResult.Text = TextResourceHelper.GetTextResource(TEXT_RESOURCE, 7, "The registration failed: ") + (result == null ? "" : result.Code + ": " + result.Message);
						return false;
					}
					_lblResult.Text = TextResourceHelper.GetTextResource(TEXT_RESOURCE, 6, "The installation has been registered.");
					return true;
				}
			}
			catch (Exception ex)
			{
				_lblResult.Text = TextResourceHelper.GetTextResource(TEXT_RESOURCE, 7, "The registration failed: ") + ex.Message;
				return false;
			}
		}
	}
}
