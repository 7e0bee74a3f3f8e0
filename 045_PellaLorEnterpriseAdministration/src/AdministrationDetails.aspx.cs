/*
 * ASP.NET admin page that shows the installation's registration, platform, engine, filter,
 * Exchange integration, virus scanner and toolbar details, and lets an administrator edit the
 * three registration fields. On the first request SFPage_Load reads the installation dataset once,
 * fills the labels, and builds two HTML blocks: one for filters, one for integrations. For the
 * filter block, GetFilterAdmin loads each filter's assembly by reflection and creates its admin
 * control. The button handler switches between showing and editing the registration fields.
 * Because the page object is rebuilt on every request, the edit-mode flag and the cached filter
 * dataset are kept in ViewState under "editmode" and "FilterTable".
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Reflection;

using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Filters;
using PellaLor.Enterprise.Web.Text;
using PellaLor.Enterprise.Web.Controls;


namespace PellaLor.Enterprise.Administration
{
	public class AdministrationDetails : BasePage
	{
		#region class constants
		/// <summary>
		/// Both access levels are combined as flags. CheckPageAccessList hands them to the base
		/// access check.
		/// </summary>
		private const DataInterface.PageAccessList PAGEACCESSLIST = DataInterface.PageAccessList.GroupAdministration | DataInterface.PageAccessList.ServerAdministration;
		/// <summary>
		/// Entry 0 is null so that each array index equals the text id passed with it to the text
		/// lookups. For example, TEXT[31] goes with id 31.
		/// </summary>
		private readonly string[] TEXT = new string[] {null
				,"Administration - Installation details"
				,"Product registration"
				,"Installation platform"
				,"Company:"
				,"Contact:"
				,"Email:"
				,"Customer ID:"
				,"Installation ID"
				,"Edit registration details"
				,"Platform name:"
				,"Platform version:"
				,"Mail server:"
				,"Mail server version:"
				,"SEM Engine details"
				,"Engine version:"
				,"Core version:"
				,"User directory interface:"
				,"Mailbox interface:"
				,"PellaLor filters"
				,"VIRUSfighter version:"
				,"VIRUSfighter definitions:"
				,"Version:"
				,"Mailbox:"
				,"Integration disabled"
				,"Integrated"
				,"Not integrated"
				,"Public folder:"
				,"SMTP"
				,"Instance"
				,"Exchange integration details"
				,"Not installed"
				,"Not installed"
				,"OWA Toolbar version:"
			};
		/// <summary>
		/// Section name shared by every text lookup on this page, including those in
		/// GetLanguageText.
		/// </summary>
		private const string TEXT_SECTION = "AdministrationDetails";
		#endregion class constants

		#region page controls

		protected System.Web.UI.WebControls.Label _lblStaticWorkSpaceHeader;
		protected System.Web.UI.WebControls.Label _lblStaticProductRegistration;
		protected System.Web.UI.WebControls.Label _lblStaticInstallationPlatform;
		protected ExImageButton _btnEditRegistration;
		protected System.Web.UI.WebControls.Label _lblStaticCompany;
		protected System.Web.UI.WebControls.Label _lblPREGCompany;
		protected System.Web.UI.WebControls.Label _lblStaticContact;
		protected System.Web.UI.WebControls.Label _lblPREGContact;
		protected System.Web.UI.WebControls.Label _lblStaticEmail;
		protected System.Web.UI.WebControls.Label _lblPREGEmail;
		protected System.Web.UI.WebControls.Label _lblStaticCustomerID;
		protected System.Web.UI.WebControls.Label _lblPREGCustomerID;
		protected System.Web.UI.WebControls.Label _lblStaticInstallationID;
		protected System.Web.UI.WebControls.Label _lblPREGInstallationID;
		protected System.Web.UI.WebControls.Label _lblRegistrationErrorMsg;
		protected System.Web.UI.WebControls.Label _lblStaticPlatformName;
		protected System.Web.UI.WebControls.Label _lblPLATName;
		protected System.Web.UI.WebControls.Label _lblStaticPlatformVersion;
		protected System.Web.UI.WebControls.Label _lblPLATVersion;
		protected System.Web.UI.WebControls.Label _lblStaticMailServer;
		protected System.Web.UI.WebControls.Label _lblPLATMailname;
		protected System.Web.UI.WebControls.Label _lblStaticMailServerVersion;
		protected System.Web.UI.WebControls.Label _lblPLATMailVersion;
		protected System.Web.UI.WebControls.Label _lblStaticEngineDetails;
		protected System.Web.UI.WebControls.Label _lblStaticEngineVersion;
		protected System.Web.UI.WebControls.Label _lblENGVersion;
		protected System.Web.UI.WebControls.Label _lblStaticCoreVersion;
		protected System.Web.UI.WebControls.Label _lblENGCore;
		protected System.Web.UI.WebControls.Label _lblStaticMailboxInterface;
		protected System.Web.UI.WebControls.Label _lblENGMail;
		protected System.Web.UI.WebControls.Label _lblStaticUserDirectoryInterface;
		protected System.Web.UI.WebControls.Label _lblENGUser;
		protected System.Web.UI.WebControls.Label _lblStaticVIRUSfighterVersion;
		protected System.Web.UI.WebControls.Label _lblVIRUSversion;
		protected System.Web.UI.WebControls.Label _lblStaticVIRUSfighterDefinitions;
		protected System.Web.UI.WebControls.Label _lblVIRUSdefinitions;
		protected System.Web.UI.WebControls.Label _lblStaticOWAToolbarVersion;
		protected System.Web.UI.WebControls.Label _lblOWAToolbarVersion;
		protected System.Web.UI.WebControls.Label _lblStaticPellaLorFilters;
		protected PellaLor.Enterprise.Web.Controls.ParsingContainer _placeCntFilters;
		protected System.Web.UI.WebControls.Label _lblStaticExchangeIntegrationDetails;
		protected PellaLor.Enterprise.Web.Controls.ParsingContainer _placeCntExchangeIntegrationDetails;
		protected System.Web.UI.WebControls.TextBox _txtPREGCompany;
		protected System.Web.UI.WebControls.TextBox _txtPREGContact;
		protected System.Web.UI.WebControls.TextBox _txtPREGEmail;

		protected Content MasterContent;
		protected PellaLor.Common.Web.Controls.ContentContainer SFContainer;
		#endregion page controls
		/// <summary>
		/// When false, the registration values show as labels. When true, they show as text boxes
		/// and the button saves. The button handler flips the flag and writes it to ViewState, and
		/// SFPage_Load reads it back on postbacks.
		/// </summary>
		protected bool _bEditMode = false;

		#region EventHandlers
		protected override void SFPage_Load(object sender, System.EventArgs e)
		{
			// Help topic for this page, set on every request before the first-load and postback
			// branches split.
			_helpID = (int)HelpFileID.ADMINISTRATION_DETAILS_HELP;

			// Labels and the generated HTML are filled only on the first request. On postbacks
			// only the edit-mode flag is restored here.
			if (!Page.IsPostBack)
			{
				//get the text
				TextResource.GetText(ref this._lblStaticExchangeIntegrationDetails
					, this.LanguageID
					, TEXT_SECTION
					, 30
					, TEXT[30]);
				TextResource.GetText(ref this._lblStaticWorkSpaceHeader
					, this.LanguageID
					, TEXT_SECTION
					, 1
					, TEXT[1]);
				TextResource.GetText(ref this._lblStaticProductRegistration
					, this.LanguageID
					, TEXT_SECTION
					, 2
					, TEXT[2]);
				TextResource.GetText(ref this._lblStaticInstallationPlatform
					, this.LanguageID
					, TEXT_SECTION
					, 3
					, TEXT[3]);
				TextResource.GetText(ref this._lblStaticCompany
					, this.LanguageID
					, TEXT_SECTION
					, 4
					, TEXT[4]);
				TextResource.GetText(ref this._lblStaticContact
					, this.LanguageID
					, TEXT_SECTION
					, 5
					, TEXT[5]);
				TextResource.GetText(ref this._lblStaticEmail
					, this.LanguageID
					, TEXT_SECTION
					, 6
					, TEXT[6]);
				TextResource.GetText(ref this._lblStaticCustomerID
					, this.LanguageID
					, TEXT_SECTION
					, 7
					, TEXT[7]);
				TextResource.GetText(ref this._lblStaticInstallationID
					, this.LanguageID
					, TEXT_SECTION
					, 8
					, TEXT[8]);
				TextResource.GetText(ref this._btnEditRegistration
					, this.LanguageID
					, TEXT_SECTION
					, 9
					, TEXT[9]);
				TextResource.GetText(ref this._lblStaticPlatformName
					, this.LanguageID
					, TEXT_SECTION
					, 10
					, TEXT[10]);
				TextResource.GetText(ref this._lblStaticPlatformVersion
					, this.LanguageID
					, TEXT_SECTION
					, 11
					, TEXT[11]);
				TextResource.GetText(ref this._lblStaticMailServer
					, this.LanguageID
					, TEXT_SECTION
					, 12
					, TEXT[12]);
				TextResource.GetText(ref this._lblStaticMailServerVersion
					, this.LanguageID
					, TEXT_SECTION
					, 13
					, TEXT[13]);
				TextResource.GetText(ref this._lblStaticEngineDetails
					, this.LanguageID
					, TEXT_SECTION
					, 14
					, TEXT[14]);
				TextResource.GetText(ref this._lblStaticEngineVersion
					, this.LanguageID
					, TEXT_SECTION
					, 15
					, TEXT[15]);
				TextResource.GetText(ref this._lblStaticCoreVersion
					, this.LanguageID
					, TEXT_SECTION
					, 16
					, TEXT[16]);
				TextResource.GetText(ref this._lblStaticUserDirectoryInterface
					, this.LanguageID
					, TEXT_SECTION
					, 17
					, TEXT[17]);
				TextResource.GetText(ref this._lblStaticMailboxInterface
					, this.LanguageID
					, TEXT_SECTION
					, 18
					, TEXT[18]);
				TextResource.GetText(ref this._lblStaticPellaLorFilters
					, this.LanguageID
					, TEXT_SECTION
					, 19
					, TEXT[19]);
				TextResource.GetText(ref this._lblStaticVIRUSfighterVersion
					, this.LanguageID
					, TEXT_SECTION
					, 20
					, TEXT[20]);
				TextResource.GetText(ref this._lblStaticVIRUSfighterDefinitions
					, this.LanguageID
					, TEXT_SECTION
					, 21
					, TEXT[21]);
				// The toolbar header uses id 33, the last TEXT entry. Ids 22 to 31 are not label
				// headers; they are looked up while building the filter and integration HTML and
				// the fallback values.
				TextResource.GetText(ref this._lblStaticOWAToolbarVersion
					, this.LanguageID
					, TEXT_SECTION
					, 33
					, TEXT[33]);
				// If the load throws, the error is recorded and the page still renders, with every
				// value label left empty.
				InstallationDetailsEx dtInstallationDetails = null;
				try
				{
					dtInstallationDetails = DataInterface.GetInstallationDetails(false);
				}
				catch (Exception err)
				{
					AppendErrorMessage(err);
				}
				// Nothing is filled unless a registration row exists. The first row of the
				// Registration, Installation and Product tables is then used.
				if (dtInstallationDetails != null && dtInstallationDetails.Tables["Registration"].Rows.Count > 0)
				{
					DataRow drRegistration = dtInstallationDetails.Tables["Registration"].Rows[0];
					DataRow drInstallation = dtInstallationDetails.Tables["Installation"].Rows[0];
					DataRow drProduct = dtInstallationDetails.Tables["Product"].Rows[0];

					// Company, contact and email are HTML-encoded for the labels. The text boxes
					// get the raw stored values so the edit form starts with the text as saved.
					this._lblPREGCompany.Text = HttpUtility.HtmlEncode(drRegistration["Company"].ToString());
					this._lblPREGContact.Text = HttpUtility.HtmlEncode(drRegistration["Contact"].ToString());
					this._lblPREGEmail.Text = HttpUtility.HtmlEncode(drRegistration["Email"].ToString());
					this._lblPREGCustomerID.Text = drRegistration["CustomerID"].ToString();
					this._lblPREGInstallationID.Text = drInstallation["Identity"].ToString();
					this._txtPREGCompany.Text = drRegistration["Company"].ToString();
					this._txtPREGContact.Text = drRegistration["Contact"].ToString();
					this._txtPREGEmail.Text = drRegistration["Email"].ToString();
					// The edit button is made visible only on this path, so it never appears
					// without registration data.
					this._btnEditRegistration.Visible = true;

					this._lblPLATName.Text = drInstallation["PlatformName"].ToString();
					this._lblPLATVersion.Text = drInstallation["PlatformVersion"].ToString();
					this._lblPLATMailname.Text = drInstallation["MailServerName"].ToString();
					this._lblPLATMailVersion.Text = drInstallation["MailServerVersion"].ToString();

					this._lblENGVersion.Text = drInstallation["EngineVersion"].ToString();
					this._lblENGCore.Text = drInstallation["CoreVersion"].ToString();
					// The label text contains a line break, so the name and version show on two
					// lines. For example, name "X" and version "2" give "X<br />Version: 2".
					this._lblENGMail.Text = drProduct["MailboxInterface"].ToString() + "<br />Version: " + drProduct["MailboxInterfaceVersion"].ToString();
					this._lblENGUser.Text = drProduct["UserDirectoryInterface"].ToString() + "<br />Version: " + drProduct["UserDirectoryInterfaceVersion"].ToString();

					// One builder serves both HTML blocks. It is emptied by setting Length to 0
					// before the integration block is built.
					StringBuilder strBuild = new StringBuilder(1024);
					SPAMfilterAdmin ctrlAdmin;
					string strFilterName, strFilterDesc;

					foreach (DataRow drFilter in dtInstallationDetails.Tables["Filter"].Rows)
					{
						// Filters flagged FilterHide are left out entirely.
						if (!Convert.ToBoolean(drFilter["FilterHide"]))
						{
							ctrlAdmin = null;
							try 
							{
								// The admin control is created only to read its localized name and
								// description, then disposed at once. A filter whose control
								// cannot be created is silently left out of the list.
								if (GetFilterAdmin(drFilter["FilterGUID"].ToString(), 
									out ctrlAdmin))
								{
									ctrlAdmin.LanguageID = this.LanguageID;
									strFilterName = ctrlAdmin.ModuleFullName;
									strFilterDesc = ctrlAdmin.ModuleDescription;
									ctrlAdmin.Dispose();
									ctrlAdmin = null;

									// Each filter becomes one paragraph: bold name, then the
									// description, then the "Version:" label with the version in
									// bold.
									strBuild.AppendFormat("<p><b>{0}</b><br/>"
										, strFilterName);
									strBuild.AppendFormat("{0}<br/>"
										, strFilterDesc);
									strBuild.AppendFormat("{0} <b>{1}</b></p>"
										, TextResourceBase.GetText(this.LanguageID
										, TEXT_SECTION
										, 22
										, TEXT[22])
										, drFilter["FilterVersion"].ToString());
								}
							}
							catch (Exception err)
							{
								// A failure on one filter is recorded, and the loop goes on with
								// the next filter.
								AppendErrorMessage(err);
							}
						}
					}
					this._placeCntFilters.Content = strBuild.ToString();

					int iNumberOfIntegrations = 0;
					strBuild.Length = 0;
					// Only rows with a non-empty mailbox status are listed. Each becomes a
					// paragraph with the integration name and its translated status under the
					// "Mailbox:" label (id 23).
					foreach (DataRow drIntegration in dtInstallationDetails.Tables["Integration"].Select("IntegrationMailBoxStatus<>''"))
					{
						strBuild.AppendFormat("<p><b>{0}</b><br/>"
							, drIntegration["IntegrationName"].ToString());
						strBuild.AppendFormat("{0} <i>{1}</i><br/>"
							, TextResourceBase.GetText(this.LanguageID
								, TEXT_SECTION
								, 23
								, TEXT[23])
							, TranslateIntegrationStatus(drIntegration["IntegrationMailBoxStatus"].ToString()));
						strBuild.Append("</p>");
						iNumberOfIntegrations++;
					}

					// The same row can appear again here if it also has a public folder status.
					// That status is shown under the "Public folder:" label (id 27).
					foreach (DataRow drIntegration in dtInstallationDetails.Tables["Integration"].Select("IntegrationPublicFolderStatus<>''"))
					{
						strBuild.AppendFormat("<p><b>{0}</b><br/>"
							, drIntegration["IntegrationName"].ToString());
						strBuild.AppendFormat("{0} <i>{1}</i></p>"
							, TextResourceBase.GetText(this.LanguageID
								, TEXT_SECTION
								, 27
								, TEXT[27])
							, TranslateIntegrationStatus(drIntegration["IntegrationPublicFolderStatus"].ToString()));
					}

					// SMTP rows share one "SMTP" heading, written only when at least one row
					// matches. Each row adds a line such as "Instance <name>: <status>".
					DataRow[] drSMTPIntegrations = dtInstallationDetails.Tables["Integration"].Select("IntegrationSMTPStatus<>''");
					if (drSMTPIntegrations.Length > 0)
					{
						strBuild.AppendFormat("<p><b>{0}</b><br/>"
							, TextResourceBase.GetText(this.LanguageID
								, TEXT_SECTION
								, 28
								, TEXT[28]));
						foreach (DataRow drIntegration in drSMTPIntegrations)
						{
							strBuild.AppendFormat("{0} {1}: <i>{2}</i><br/>"
								, TextResourceBase.GetText(this.LanguageID
									, TEXT_SECTION
									, 29
									, TEXT[29])
								, drIntegration["IntegrationName"].ToString()
								, TranslateIntegrationStatus(drIntegration["IntegrationSMTPStatus"].ToString()));
						}
						strBuild.Append("</p>");
					}

					// The finished integration block replaces the placeholder's content. If no
					// rows match, the block is empty.
					this._placeCntExchangeIntegrationDetails.Content = strBuild.ToString();

					// An empty scanner version makes both the version and the definitions labels
					// show the "Not installed" text (id 31).
					if (drInstallation["VIRUSfighterVersion"].ToString().Length > 0)
					{
						this._lblVIRUSversion.Text = drInstallation["VIRUSfighterVersion"].ToString();
						this._lblVIRUSdefinitions.Text = drInstallation["VIRUSfighterDefinitions"].ToString();
					}
					else
					{
						this._lblVIRUSversion.Text = TextResourceBase.GetText(this.LanguageID
							, TEXT_SECTION
							, 31
							, TEXT[31]);
						this._lblVIRUSdefinitions.Text = TextResourceBase.GetText(this.LanguageID
							, TEXT_SECTION
							, 31
							, TEXT[31]);
					}

					// The toolbar version falls back to the same "Not installed" text when the
					// column is empty.
					if (drInstallation["OWAToolbarVersion"].ToString().Length > 0)
					{
						this._lblOWAToolbarVersion.Text = drInstallation["OWAToolbarVersion"].ToString();
					}
					else
					{
						this._lblOWAToolbarVersion.Text = TextResourceBase.GetText(this.LanguageID
							, TEXT_SECTION
							, 31
							, TEXT[31]);
					}


				}

			}
			else
			{
				// Convert.ToBoolean(null) returns false, so a missing "editmode" entry means the
				// page is not in edit mode.
				_bEditMode = Convert.ToBoolean(this.ViewState["editmode"]);
			}

			// Runs on every request, first load and postback alike, after the branch above.
			SetPageAdministrationState();
		}

		/// <summary>
		/// Returns true only when a SPAMfilterAdmin instance was created, and ctrlAdmin is null on
		/// every false return. The caller owns the returned control and must dispose it.
		/// </summary>
		private bool GetFilterAdmin(string filterGUID, out SPAMfilterAdmin ctrlAdmin)
		{
			bool bResult = false;
			ctrlAdmin = null;
			InstallationDetailsEx dtFilters = null;

			//load the installation details with the filter table
			if (this.ViewState["FilterTable"] == null)
			{
				// The dataset is fetched once and cached in ViewState. Later calls in the same
				// filter loop, and on later postbacks, read the cache instead of reloading. A null
				// result is not cached.
				dtFilters = DataInterface.GetInstallationDetails(false);
				if (dtFilters != null)
				{
					this.ViewState["FilterTable"] = dtFilters;
				}
			}
			dtFilters = (InstallationDetailsEx)this.ViewState["FilterTable"];

			if (dtFilters != null)
			{
				// Single quotes are doubled so the GUID cannot end the quoted literal in the
				// Select expression. A null GUID becomes an empty string, which matches no row.
				string strFilterGUID = (filterGUID == null) ? "" : filterGUID.Replace("'", "''");
				DataRow[] aDrFilter = dtFilters.Tables["Filter"].Select("FilterGUID = '" + strFilterGUID + "'");

				// Only the first matching filter row is used.
				if (aDrFilter.Length > 0)
				{
					Assembly asmFilter = null;
					//load the filter controls
					try
					{
						string strAssemblyName = aDrFilter[0]["FilterFilename"].ToString();
						// The assembly is loaded from the path stored in FilterFilename.
						asmFilter = Assembly.LoadFrom(strAssemblyName);
					}
					catch (Exception err)
					{
						AppendErrorMessage(err);
                        // On a load failure the error is recorded, the edit button is disabled,
                        // and the filter is reported as unavailable.
                        SetPageAdministrationState(false);
                        return false;
					}
					//create the admin instance of the filter
					string[] aTypeArray = aDrFilter[0]["FilterAdminTypeName"].ToString().Split(
						new char[] {','});

					// Only the part before the first comma is used as the type name. For example,
					// "Ns.FilterAdmin, FilterAsm" gives "Ns.FilterAdmin". Split always returns at
					// least one element, even for an empty string.
					string strTypeName = aTypeArray[0];

					object objActivator = null;
					try 
					{
						// The type name is matched ignoring case. The constructor receives one
						// argument: the filter settings for this GUID and the current user group,
						// read with the unescaped GUID.
						objActivator = asmFilter.CreateInstance( 
							strTypeName, true, 
							BindingFlags.CreateInstance | BindingFlags.Default, 
							null, new object[1] {AdminInterfaceFactory.Current.GetFilterSettings(filterGUID, this.UserGroupID) }, 
							Thread.CurrentThread.CurrentCulture, null);
					}
					catch (Exception err)
					{
						AppendErrorMessage(err);
                        SetPageAdministrationState(false);
                        return false;
					}
					// An object of any other type yields false, without recording an error.
					ctrlAdmin = objActivator as SPAMfilterAdmin;

					if (ctrlAdmin != null)
					{
						bResult = true;
					}
					
				}
			}

			return bResult;
		}

		/// <summary>
		/// Loads this page's texts through the base helper, using the same array and section as the
		/// label lookups.
		/// </summary>
		protected override void GetLanguageText()
		{
			GetLanguageText(TEXT, TEXT_SECTION);
		}

		/// <summary>
		/// Maps the three known status strings to localized text ids 24 to 26. Any other value,
		/// including an empty one, returns an empty string, so the italic status in the HTML is
		/// then blank.
		/// </summary>
		private string TranslateIntegrationStatus(string integrationStatus)
		{
			switch (integrationStatus)
			{
					case "Integration disabled":
					return 	TextResourceBase.GetText(this.LanguageID
						, TEXT_SECTION
						, 24
						, TEXT[24]);
					case "Integrated":
					return 	TextResourceBase.GetText(this.LanguageID
						, TEXT_SECTION
						, 25
						, TEXT[25]);
					case "Not integrated":
					return 	TextResourceBase.GetText(this.LanguageID
						, TEXT_SECTION
						, 26
						, TEXT[26]);
				default:
					return "";
			}			
		}

		#endregion EventHandlers

		#region interface implementations
		/// <summary>
		/// PageAccessList must be set before the base check runs, because the base check evaluates
		/// this page's list.
		/// </summary>
		protected override bool CheckPageAccessList()
		{
			//check for restrictions that other users may have placed on this page
			this.PageAccessList = AdministrationDetails.PAGEACCESSLIST;
			return base.CheckPageAccessList();
		}

		/// <summary>
		/// Administration state affects only the edit button. All the details stay visible when it
		/// is disabled.
		/// </summary>
		protected override void SetPageAdministrationState(bool adminAllowed)
		{
			this._btnEditRegistration.Enabled = adminAllowed;
		}
		#endregion interface implementations

		#region Web Form Designer generated code
		/// <summary>
		/// The click handler is wired in InitializeComponent before base initialization continues,
		/// so it is attached before postback events are raised.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._btnEditRegistration.Click += new System.EventHandler(this.btnEditRegistration_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		#region private methods
		/// <summary>
		/// Each click works in one of two states, chosen by the edit-mode flag. Outside edit mode
		/// the click opens the text boxes. In edit mode it validates the input, saves it and
		/// returns to the label view.
		/// </summary>
		private void btnEditRegistration_Click(object sender, System.EventArgs e)
		{
			// Any earlier validation message is cleared on every click.
			this._lblRegistrationErrorMsg.Text = "";
			if (_bEditMode)
			{
				//validate before saving
				string strCompany = this._txtPREGCompany.Text.Trim();
				// Values are trimmed before validation, so input made only of spaces counts as
				// empty.
				string strContact = this._txtPREGContact.Text.Trim();
				string strEmail = this._txtPREGEmail.Text.Trim();

				StringBuilder strErr = new StringBuilder();
				// Each field must be non-empty and at most 200 characters. For example, a
				// 200-character company passes, while 201 characters fails.
				if(strCompany.Length == 0)
				{
					strErr.Append(TextResourceBase.GetText(this.LanguageID
						, TEXT_SECTION
						, 32
						, "The 'Company' field cannot be empty<br/>"));
				}
				else if (strCompany.Length > 200)
				{
					strErr.Append(TextResourceBase.GetText(this.LanguageID
						, TEXT_SECTION
						, 33
						, "The 'Company' field must be under 200 characters"));
				}

				if (strContact.Length == 0)
				{
					strErr.Append(TextResourceBase.GetText(this.LanguageID
						, TEXT_SECTION
						, 34
						, "The 'Contact' field cannot be empty<br/>"));
				}
				else if (strContact.Length > 200)
				{
					strErr.Append(TextResourceBase.GetText(this.LanguageID
						, TEXT_SECTION
						, 35
						, "The 'Contact' field must be under 200 characters"));
				}

				// The address check runs only once the length checks pass.
				if(strEmail.Length == 0)
				{
					strErr.Append(TextResourceBase.GetText(this.LanguageID
						, TEXT_SECTION
						, 36
						, "The 'Email' field cannot be empty"));
				}
				else if (strEmail.Length > 200)
				{
					strErr.Append(TextResourceBase.GetText(this.LanguageID
						, TEXT_SECTION
						, 37
						, "The 'Email' field must be under 200 characters"));
				}
				else if (!DataFunctions.ValidateEmail(strEmail))
				{
					strErr.Append(TextResourceBase.GetText(this.LanguageID
						, TEXT_SECTION
						, 38
						, "Not a valid email address"));
				}

				// Messages from all three fields accumulate and are shown together in red.
				// Returning here keeps the flag and ViewState unchanged, so the next click
				// validates again.
				if (strErr.Length > 0)
				{
					this._lblRegistrationErrorMsg.Text = String.Format(
						"<br/><font color=\"red\">{0}</font>"
						, strErr.ToString());
					return;
				}

				// The button goes back to its "Edit" text once the input is valid.
				TextResource.GetText(ref this._btnEditRegistration
					, this.LanguageID
					, TEXT_SECTION
					, 39
					, "Edit registration details");

				this._lblPREGCompany.Visible = true;
				this._lblPREGContact.Visible = true;
				this._lblPREGEmail.Visible = true;
				this._txtPREGCompany.Visible = false;
				this._txtPREGContact.Visible = false;
				this._txtPREGEmail.Visible = false;

				// The labels show the box text as typed, while the trimmed values are the ones
				// written to the registration row.
				this._lblPREGCompany.Text = HttpUtility.HtmlEncode(this._txtPREGCompany.Text);
				this._lblPREGContact.Text = HttpUtility.HtmlEncode(this._txtPREGContact.Text);
				this._lblPREGEmail.Text = HttpUtility.HtmlEncode(this._txtPREGEmail.Text);

				//set the fields in the administration database
				InstallationDetailsEx dtInstallationDetails = null;
				try
				{
					// The dataset is reloaded fresh for the save rather than read from the
					// ViewState cache.
					dtInstallationDetails = DataInterface.GetInstallationDetails(false);
				}
				catch (Exception err)
				{
					AppendErrorMessage(err);
				}
				if (dtInstallationDetails != null && dtInstallationDetails.Tables["Registration"].Rows.Count > 0)
				{
					DataRow drRegistration = dtInstallationDetails.Tables["Registration"].Rows[0];
					drRegistration.BeginEdit();
					drRegistration["Company"] = strCompany;
					drRegistration["Contact"] = strContact;
					drRegistration["Email"] = strEmail;
					drRegistration.EndEdit();
					// AcceptChanges is called before SetInstallationDetails hands over the whole
					// dataset.
					dtInstallationDetails.AcceptChanges();
					DataInterface.SetInstallationDetails(dtInstallationDetails);

					// The flag flips back to false only after the save call, and only when a
					// registration row was found.
					_bEditMode = !_bEditMode;
					this.ViewState["editmode"] = _bEditMode;
				}

			}
			else
			{
				// Entering edit mode relabels the button "Save", hides the value labels and shows
				// the prefilled text boxes.
				TextResource.GetText(ref this._btnEditRegistration
					, this.LanguageID
					, TEXT_SECTION
					, 40
					, "Save registration details");
				this._lblPREGCompany.Visible = false;
				this._lblPREGContact.Visible = false;
				this._lblPREGEmail.Visible = false;
				this._txtPREGCompany.Visible = true;
				this._txtPREGContact.Visible = true;
				this._txtPREGEmail.Visible = true;
				

				// The flag is stored in ViewState so that the next postback's load restores edit
				// mode before this handler runs again.
				_bEditMode = !_bEditMode;
				this.ViewState["editmode"] = _bEditMode;
			}
		}

		#endregion private methods

	}
}
