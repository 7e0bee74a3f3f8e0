/*
 * Shows the installed product keys and a mailbox-licensing summary, and lets administrators add
 * keys or reload license data. OnInit attaches the button and dialog handlers. SFPage_Load sets
 * the title on every request, and on the first request it also sets the button captions and
 * requests a bind. The update click and a "REFRESH" dialog result clear cached data and request a
 * bind as well. OnPreRender runs BindData only when a bind was requested, and this happens after
 * all event handlers have run. So the grid and the summary are built from the caches once those
 * handlers have cleared them.
 */
using System;
using PellaLor.Common;
using System.Collections.Generic;
using PellaLor.Common.License;
using PellaLor.SMTP.Data.Schemas;
using PellaLor.SMTP.License;
using PellaLor.Common.UserDirectory;
using PellaLor.SMTP.UserDirectory;
using PellaLor.Common.Web;
using PellaLor.SMTP.Administration.Controls;
using PellaLor.Common.Web.Controls;

namespace PellaLor.SMTP.Administration
{
	public class AdministrationProductKeys : SMTPBasePage
	{
		#region [-- Private Static Data Members --]

		private static readonly Guid _pageGUID = new Guid("{27F4FDE2-B82C-412c-A3BF-3658A424CA28}");

		#endregion

		#region [-- Private Data Members --]

		/// <summary>
		/// Starts false on each request. It is set by the first load, the update click or a
		/// "REFRESH" dialog result, so other postbacks do not call BindData.
		/// </summary>
		private bool _doDataBind;

		#endregion

		#region [-- Protected Controls --]

		protected ContentContainer SFContainer;
		protected Content MasterContent;
		protected ContentTitleControl _ctrlContentTitle;
		protected Controls.Data.DataGridProductKeys _dgProductKeys;
		protected System.Web.UI.WebControls.Label _lblStatusDescription;
		protected System.Web.UI.LiteralControl _lblStatusKeyInUse;
		protected System.Web.UI.LiteralControl _lblStatusKeyReserved;
		protected System.Web.UI.LiteralControl _lblStatusKeyExpired;
		protected ExImageButton _btnAddProductKey;
		protected Controls.ModalDialog.ModalDialogAddProductKey _dlgAddProductKey;
		protected System.Web.UI.WebControls.Label _plcPellaLorMailboxInfo;
		protected System.Web.UI.WebControls.Label _plcMailboxInfoSeparator;
		protected System.Web.UI.WebControls.Label _plcVIRUSfighterMailboxInfo;
		protected ExImageButton _btnUpdate;
		protected System.Web.UI.LiteralControl _lblBuyProductKey;
		protected System.Web.UI.LiteralControl _lblBuyProductKeyDescription;

		#endregion

		#region [-- Private Properties --]

		private bool DoDataBind
		{
			get { return _doDataBind; }
			set { _doDataBind = value; }
		}

		#endregion

		#region [-- Protected Properties --]

		protected override int HelpID
		{
			// Passed to the content title control together with the title text.
			get { return 0; }
		}

		#endregion

		#region [-- Public Properties --]

		public override Guid PageGUID
		{
			get { return _pageGUID; }
		}

		#endregion

		#region [-- Public Methods --]

		public override void GetPageInformation(int languageID, out string pageTitle, out string pageDescription)
		{
			pageTitle = Resources.Text.LicenseTextResources.GetText(languageID, 15);
			pageDescription = Resources.Text.LicenseTextResources.GetText(languageID, 16);
		}

		#endregion

		#region [-- Protected Methods --]

		protected override void GetTextResources(out string textSection, out string[] textList)
		{
			textSection = "SMTPLicenseTextResources";
			textList = Resources.Text.LicenseTextResources.TEXT;
		}

		#endregion
		
		#region [-- Protected Properties --]

		protected override PageAccessListEnum PageAccessList
		{
			get
			{
				return PageAccessListEnum.Administration;
			}
		}

		#endregion

		#region [-- Protected Methods --]

		/// <summary>
		/// The title is set on every request, but the button captions only on the first request.
		/// </summary>
		protected override void SFPage_Load(object sender, EventArgs e)
		{
			_ctrlContentTitle.Initialize(Resources.Text.LicenseTextResources.GetText(LanguageID, 0), HelpID, LanguageID);

			if (!this.Page.IsPostBack)
			{
				_btnAddProductKey.Text = Resources.Text.LicenseTextResources.GetText(LanguageID, 1);
				_btnUpdate.Text = Common.Resources.Text.CommonPhrases.GetText(LanguageID, 171);
				
				// On the first request the grid and the summary are built in OnPreRender.
				DoDataBind = true;
			}
		}

		protected override void OnInit(EventArgs e)
		{
			#region [-- Event Handlers --]

			// Handlers are attached before base.OnInit runs.
			_btnAddProductKey.Click += new EventHandler(_btnAddProductKey_Click);
			_dlgAddProductKey.OnModalDialogClose += new ModalDialogResultEventHandler(_dlgAddProductKey_OnModalDialogClose);
			_btnUpdate.Click += new EventHandler(_btnUpdate_Click);

			#endregion

			base.OnInit(e);
		}

		/// <summary>
		/// Handles the Click event of the _btnUpdate control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void _btnUpdate_Click(object sender, EventArgs e)
		{
			// Calls ForceLogin with an empty Guid, then clears the installation, license and
			// user-list caches that BindData reads, so the rebind in OnPreRender does not reuse
			// those cached entries.
			SMTPAdministrationFactory.Current.ForceLogin(Guid.Empty);
			CacheManager.ClearInstallationDetails();
			CacheManager.ClearLicenseData();
			CacheManager.ClearUserList();
			DoDataBind = true;
		}

		protected override void CreateChildControls()
		{
			// Caption and status legend texts are set each time child controls are created, not
			// only on the first request.
			_lblStatusDescription.Text = Resources.Text.LicenseTextResources.GetText(LanguageID, 14);
			_lblStatusKeyInUse.Text = Resources.Text.LicenseTextResources.GetText(LanguageID, 11);
			_lblStatusKeyReserved.Text = Resources.Text.LicenseTextResources.GetText(LanguageID, 12);
			_lblStatusKeyExpired.Text = Resources.Text.LicenseTextResources.GetText(LanguageID, 13);

			_lblBuyProductKey.Text = Resources.Text.LicenseTextResources.GetText(LanguageID, 2);
			// The resource text receives three anchor pairs: {0}/{1} wrap the BUYNOW link, {2}/{3}
			// wrap the BUYNOW link with the "VFSMTP" argument, and {4}/{5} wrap the contact-sales
			// link. Both BUYNOW links open with target "_new".
			_lblBuyProductKeyDescription.Text = string.Format(Resources.Text.LicenseTextResources.GetText(LanguageID, 3),
				"<a href=\"" + GotoPageManager.GetUrl("BUYNOW", LanguageID) + "\" target=\"_new\">", "</a>",
				"<a href=\"" + GotoPageManager.GetUrl("BUYNOW", LanguageID, "VFSMTP") + "\" target=\"_new\">", "</a>",
                "<a href=\"HelpSupport.aspx?contactsales=1\">", "</a>");

			base.CreateChildControls();
		}

		private void _dlgAddProductKey_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
		{
			// A null, null-result or empty result does nothing. Only "REFRESH" clears the
			// installation and license caches. Unlike the update button, it leaves the user list
			// cached.
			if (e != null && e.Result != null && e.Result.Length > 0)
			{
				if (e.Result == "REFRESH")
				{
					CacheManager.ClearInstallationDetails();
					CacheManager.ClearLicenseData();
					DoDataBind = true;
				}
			}
		}

		private void _btnAddProductKey_Click(object sender, EventArgs e)
		{
			// Acts only when the sender is this page's add button.
			ExImageButton button = sender as ExImageButton;

			if (button == _btnAddProductKey)
			{
				_dlgAddProductKey.LanguageID = LanguageID;
				// The chained assignment sets InitializeDialog to true and then Visible to true.
				_dlgAddProductKey.Visible = _dlgAddProductKey.InitializeDialog = true;
			}
		}

		protected override void SetPageAdministrationState(bool adminAllowed)
		{
			base.SetPageAdministrationState(adminAllowed);

			// The add button is enabled only when administration is allowed.
			_btnAddProductKey.Enabled = adminAllowed;
		}

		#endregion

		#region [-- Private Methods --]

		/// <summary>
		/// Merges the keys of every cached license entry into one list, sorts it and binds the
		/// grid. It then totals the mailboxes of active keys against the licensed users and writes
		/// the HTML summaries.
		/// </summary>
		private void BindData()
		{
			List<LicenseData.ProductKeyData> productKeys = new List<LicenseData.ProductKeyData>();

			foreach (LicenseData licenseData in CacheManager.GetLicenseData(true))
			{
				productKeys.AddRange(licenseData.ProductKeys);
			}

			productKeys.Sort(
				delegate(LicenseData.ProductKeyData p1, LicenseData.ProductKeyData p2)
					{
						// Keys not in use sort before keys in use, and keys in use sort by
						// ValidTo, earliest first. Two keys not in use compare equal, and
						// List.Sort is not stable, so their order is not preserved. For example,
						// keys A (not in use), B (in use, ValidTo later) and C (in use, ValidTo
						// earlier) sort as A, C, B.
						if (p1.InUse && p2.InUse)
							return p1.ValidTo.CompareTo(p2.ValidTo);

						if (p1.InUse && !p2.InUse)
							return 1;

						if (!p1.InUse && p2.InUse)
							return -1;

						return 0;
					}
				);

			_dgProductKeys.DataSource = productKeys;
			_dgProductKeys.DataBind();

			InstallationDetailsEx installDetailsEx = CacheManager.GetInstallationDetails(true);
			// Reads row 0 of the installation table, so that table needs at least one row. A
			// DBNull or empty VIRUSfighterVersion converts to "", which counts as not installed.
			bool isVFSMTPInstalled = Convert.ToString(installDetailsEx.Installation.Rows[0]["VIRUSfighterVersion"]).Length > 0;

			long countPellaLor = 0;
			long countVIRUSfighter = 0;

			foreach (LicenseData.ProductKeyData productKeyData in productKeys)
			{
				// Only keys that are in use and not expired add their mailboxes. Because of the
				// else-if, a key whose type has both flags counts only toward the
				// SMTPGatewayServer total.
				if (!productKeyData.IsExpired && productKeyData.InUse)
				{
					if ((productKeyData.KeyType & SMTPLicenseKeyTypeEnum.SMTPGatewayServer) == SMTPLicenseKeyTypeEnum.SMTPGatewayServer)
					{
						countPellaLor += productKeyData.Mailboxes;
					}
					else if ((productKeyData.KeyType & SMTPLicenseKeyTypeEnum.VIRUSfighterServer) == SMTPLicenseKeyTypeEnum.VIRUSfighterServer)
					{
						countVIRUSfighter += productKeyData.Mailboxes;
					}
				}
			}

			long usersPellaLor = 0;
			long usersVIRUSfighter = 0;

			// A user whose state has both license flags counts toward both totals.
			foreach (ISMTPUser user in CacheManager.GetUserList(true))
			{
				UserStateEnum userState = user.UserState;

				if ((userState & UserStateEnum.LicenseEnabled) == UserStateEnum.LicenseEnabled)
				{
					usersPellaLor++;
				}

				if ((userState & UserStateEnum.LicenseVIRUSfighterEnabled) == UserStateEnum.LicenseVIRUSfighterEnabled)
				{
					usersVIRUSfighter++;
				}
			}

			// Positive means spare licensed mailboxes and negative means more licensed users than
			// mailboxes. For example, 50 mailboxes and 53 users give -3, shown in red; 0 is black
			// and any positive value is blue.
			long diffPellaLor = countPellaLor - usersPellaLor;
			long diffVIRUSfighter = countVIRUSfighter - usersVIRUSfighter;

			string color = diffPellaLor < 0 ? "red" : diffPellaLor == 0 ? "black" : "blue";
			// Formatted in two stages. The first Format fills {0}–{4} with the three labels, the
			// icon file and the heading, and it turns each doubled {{n}} into a literal {n}. The
			// second Format then fills those placeholders with the values.
			string squery = "<td><table cellpadding=\"0\" cellspacing=\"2\" style=\"border-width:0px;\"><tr><td colspan=\"2\" style=\"white-space:nowrap;\"><img src=\"images/{3}\" style=\"border-width:0px;\"/>&nbsp;&nbsp;<b>{4}</b></td></tr><tr><td style=\"white-space:nowrap;\">{0}:</td><td align=\"right\" style=\"white-space:nowrap;\"><b>&nbsp;{{0}}</b></td></tr><tr><td style=\"white-space:nowrap;\">{1}:</td><td align=\"right\" style=\"white-space:nowrap;\"><b>&nbsp;{{1}}</b></td></tr><tr><td colspan=\"2\" style=\"white-space:nowrap;\"><hr width=\"100%\" noshade size=\"1\"></td></tr><tr><td style=\"white-space:nowrap;\">{2}:</td><td align=\"right\" style=\"white-space:nowrap;\"><b>&nbsp;{{2}}</b></td></tr></table></td>";
			string query = string.Format(squery, 
				Resources.Text.LicenseTextResources.GetText(LanguageID, 6),
				Resources.Text.LicenseTextResources.GetText(LanguageID, 7),
				Resources.Text.LicenseTextResources.GetText(LanguageID, 8),
				"pellalorIcon.gif",
				Resources.Text.LicenseTextResources.GetText(LanguageID, 4)
			);

			// Inserts the key mailbox count, the user count and the colored difference.
			_plcPellaLorMailboxInfo.Text = string.Format(query, countPellaLor, usersPellaLor, "<font color=\"" + color + "\">" + diffPellaLor + "</font>");

			if (isVFSMTPInstalled)
			{
				// The separator and the VIRUSfighter summary are shown only when a VIRUSfighter
				// version is present.
				_plcMailboxInfoSeparator.Visible = true;
				_plcVIRUSfighterMailboxInfo.Visible = true;

				_plcMailboxInfoSeparator.Text = "<td><img src=\"/images/tdot.gif\" style=\"width:100px;border-width:0px;\"/></td>";

				color = diffVIRUSfighter < 0 ? "red" : diffVIRUSfighter == 0 ? "black" : "blue";
				squery = "<td><table cellpadding=\"0\" cellspacing=\"2\" style=\"border-width:0px;\"><tr><td colspan=\"2\" style=\"white-space:nowrap;\"><img src=\"images/{3}\" style=\"border-width:0px;\"/>&nbsp;&nbsp;<b>{4}</b></td></tr><tr><td style=\"white-space:nowrap;\">{0}:</td><td align=\"right\" style=\"white-space:nowrap;\"><b>&nbsp;{{0}}</b></td></tr><tr><td style=\"white-space:nowrap;\">{1}:</td><td align=\"right\" style=\"white-space:nowrap;\"><b>&nbsp;{{1}}</b></td></tr><tr><td colspan=\"2\" style=\"white-space:nowrap;\"><hr width=\"100%\" noshade size=\"1\"></td></tr><tr><td style=\"white-space:nowrap;\">{2}:</td><td align=\"right\" style=\"white-space:nowrap;\"><b>&nbsp;{{2}}</b></td></tr></table></td>";
				query = string.Format(squery, Resources.Text.LicenseTextResources.GetText(LanguageID, 6), Resources.Text.LicenseTextResources.GetText(LanguageID, 7),
					Resources.Text.LicenseTextResources.GetText(LanguageID, 8), "virusfighterIcon.gif", Resources.Text.LicenseTextResources.GetText(LanguageID, 5));

				_plcVIRUSfighterMailboxInfo.Text = string.Format(query, countVIRUSfighter, usersVIRUSfighter,
																 "<font color=\"" + color + "\">" + diffVIRUSfighter + "</font>");
			}
			else
			{
				// Both stay hidden on requests where VIRUSfighter is absent.
				_plcMailboxInfoSeparator.Visible = false;
				_plcVIRUSfighterMailboxInfo.Visible = false;
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			// Binding runs after base.OnPreRender, by which time all postback event handlers have
			// already run.
			base.OnPreRender(e);

			if (DoDataBind)
				BindData();
		}

		#endregion
	}
}
