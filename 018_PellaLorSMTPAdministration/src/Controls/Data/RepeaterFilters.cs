/*
 * Shows a list of mail filter settings, one repeater item per filter, each with a change button
 * and an HTML block giving the filter's name and description. The item template is assigned during
 * Init. When the repeater binds, each item's DataItem is read as a PolicyMailFilterSettings, and
 * the item's button and details text are filled from that filter's GUID. A click on the button is
 * forwarded through OnFilterClick to the public FilterClick event. LanguageID and UsergroupID are
 * kept in ViewState so that they survive postbacks.
 */
namespace PellaLor.SMTP.Administration.Controls.Data {
	using System;
	using System.Data;

	using PellaLor.Common.Policy.Settings;
	using PellaLor.Common.Web.Controls;
	using PellaLor.SMTP.Data.Schemas;
	using PellaLor.SMTP.Resources;
	using PellaLor.Common.Resources.Text;
	using PellaLor.Common.Plugin.v1.Client.Web.Controls;
	using PellaLor.Common.License;

	/// <summary>
	/// Сontrol repeater for admin filters.
	/// </summary>
	public sealed class RepeaterFilters : System.Web.UI.WebControls.Repeater {
		/// <summary>
		/// Item template that builds the button and details literal for one filter and wires their
		/// DataBinding handlers, so values are filled only when the repeater binds data.
		/// </summary>
		private class CTemplateChooseFilter : System.Web.UI.ITemplate {

			/// <summary>
			/// Owning repeater, read at bind time for its current LanguageID.
			/// </summary>
			readonly private RepeaterFilters _parent;

			/// <summary>
			/// Click handler from the repeater, attached to every item's button.
			/// </summary>
			readonly private EventHandler _evtHandler;

			public CTemplateChooseFilter(RepeaterFilters parent, EventHandler evtHandler) {
				_parent = parent;
				_evtHandler = evtHandler;
			}

			/// <summary>
			/// Adds the button and literal between literal table markup, giving a two-cell, one-row
			/// table for each item.
			/// </summary>
			public void InstantiateIn(System.Web.UI.Control container) {
				ExImageButton hb = new ExImageButton();
				hb.Text = CommonPhrases.GetText(_parent.LanguageID, WebPhraseTypeEnum.BTN_Change);
				hb.Click += this._evtHandler;
				hb.DataBinding += new EventHandler(this.btn_DataBinding);

				System.Web.UI.WebControls.Literal lblFilterDetails = new System.Web.UI.WebControls.Literal();
				lblFilterDetails.DataBinding += new EventHandler(this.lblFilterDetails_DataBinding);


				container.Controls.Add(new System.Web.UI.LiteralControl(string.Format("<table cellpadding=\"0\" cellspacing=\"5\" style=\"border-width:0px;\"><tr><td>")));
				container.Controls.Add(hb);
				container.Controls.Add(new System.Web.UI.LiteralControl(string.Format("</td><td>")));
				container.Controls.Add(lblFilterDetails);
				container.Controls.Add(new System.Web.UI.LiteralControl(string.Format("</td></tr></table>")));
			}

			/// <summary>
			/// Looks up the item's filter in the cached installation details and loads its
			/// administration plugin to get its name, description and trial state. The text stays
			/// empty if no row matches, the plugin cannot be created, or any step throws.
			/// </summary>
			void lblFilterDetails_DataBinding(object sender, EventArgs e) {
				System.Web.UI.WebControls.Literal lblFilterDetails = sender as System.Web.UI.WebControls.Literal;
				System.Web.UI.WebControls.RepeaterItem item = lblFilterDetails.NamingContainer as System.Web.UI.WebControls.RepeaterItem;
				PolicyMailFilterSettings settings = item.DataItem as PolicyMailFilterSettings;

				LicenseDataList licenseDatalist = CacheManager.GetLicenseData(true);
				BasePluginAdministration<PellaLor.Common.Plugin.v1.ISettings> admin = null;
				PellaLor.SMTP.Data.Schemas.InstallationDetailsEx tdsInstallationDetails = CacheManager.GetInstallationDetails(true);
				if (null != tdsInstallationDetails) {
					// The GUID column is converted to a string in the DataTable expression so that
					// it can be compared with the settings GUID's string form.
					DataRow[] filterRow = tdsInstallationDetails.Filters.Select("Convert(FilterGUID,'System.String')='" + settings.MailFilterGuid.ToString() + "'");
					if (0 != filterRow.Length) {
						try {
							string fileName = Convert.ToString(filterRow[0]["FilterFilename"]);
							// Only the part before the first comma is kept as the type name, so a
							// value like "A.B.Admin, SomeAssembly" gives "A.B.Admin".
							string adminTypeName = filterRow[0]["FilterAdminTypeName"].ToString().Split(',')[0];

							if (BasePluginAdministrationHelper.CreatePluginAdmin(fileName, adminTypeName, null, out admin)) {
								admin.LanguageID = _parent.LanguageID;
								bool TrialFlag = false;
								PellaLor.Common.Plugin.v1.Client.Filter.MailFilterLicenseTypeRequiredEnum etLicenseRequired = (admin as MailFilterAdministration).LicenseTypeRequired;
								if (null != licenseDatalist) {
									// Stays TRIAL when neither required-license flag below is set.
									LicenseKeyTypeEnum licenseKeyType = LicenseKeyTypeEnum.TRIAL;
									// The flags are tested in order, so if both are set, the first
									// one decides the key type.
									if ((etLicenseRequired &
										PellaLor.Common.Plugin.v1.Client.Filter.MailFilterLicenseTypeRequiredEnum.VIRUSfighterServer) ==
										PellaLor.Common.Plugin.v1.Client.Filter.MailFilterLicenseTypeRequiredEnum.VIRUSfighterServer) {
										licenseKeyType = PellaLor.SMTP.License.SMTPLicenseKeyTypeEnum.VIRUSfighterServer;
									} else if ((etLicenseRequired &
										PellaLor.Common.Plugin.v1.Client.Filter.MailFilterLicenseTypeRequiredEnum.PellaLorGatewayServer) ==
										PellaLor.Common.Plugin.v1.Client.Filter.MailFilterLicenseTypeRequiredEnum.PellaLorGatewayServer) {
										licenseKeyType = PellaLor.SMTP.License.SMTPLicenseKeyTypeEnum.SMTPGatewayServer;
									}

									PellaLor.Common.License.LicenseKeyCheckStateEnum licenseCheckState;
									uint licenseExpiresDaydiff;
									licenseDatalist.HasValidLicense(licenseKeyType, 0, out licenseCheckState, out licenseExpiresDaydiff, Guid.Empty);
									// Only the TrialValid bit of the returned state is tested;
									// other state bits do not affect the marker.
									TrialFlag = (LicenseKeyCheckStateEnum.TrialValid == (licenseCheckState & LicenseKeyCheckStateEnum.TrialValid));
								}
								lblFilterDetails.Text = string.Format("<b>{0}</b><br/>{1}{2}", admin.ModuleFullName, admin.ModuleDescription,
									(TrialFlag ? string.Format("&nbsp;&nbsp;[<span style=\"color:#ff0000;font-style:italic;\">{0}</span>]", CommonPhrases.GetText(_parent.LanguageID, WebPhraseTypeEnum.SMTPPlugin_TrialMode)) : string.Empty)
								);
							}
						}
						catch { } finally {
							// The plugin is disposed in finally, so it is released both after the
							// text is set and when an exception is swallowed.
							if (null != admin) {
								admin.Dispose();
							}
						}
					}
				}
			}

			void btn_DataBinding(object sender, EventArgs e) {
				ExImageButton hb = sender as ExImageButton;
				System.Web.UI.WebControls.RepeaterItem item = hb.NamingContainer as System.Web.UI.WebControls.RepeaterItem;
				PolicyMailFilterSettings settings = item.DataItem as PolicyMailFilterSettings;
				// The filter GUID is carried as CommandArgument so that a FilterClick subscriber
				// can tell which filter's button was pressed.
				hb.CommandArgument = settings.MailFilterGuid.ToString();
			}
		}

		/// <summary>
		/// Creates the repeater.
		/// </summary>
		public RepeaterFilters() {
		}

		/// <summary>
		/// The event called when a filter's change button was pressed.
		/// </summary>
		public event EventHandler FilterClick;

		/// <summary>
		/// LanguageID for GUI phrases.
		/// </summary>
		public int LanguageID {
			// Returns 0x0809 when no value has been stored in ViewState.
			get {
				object value = this.ViewState["LanguageID"];
				if (null == value) {
					return 0x0809;
				}
				return Convert.ToInt32(value);
			}
			set {
				this.ViewState["LanguageID"] = value;
			}
		}

		/// <summary>
		/// UsergroupID where SMTP+ filter settings are changed
		/// </summary>
		public Guid UsergroupID {
			get 
			{
				// The GUID is stored as its 16-byte array form; Guid.Empty is returned when
				// nothing has been stored.
				byte[] value = this.ViewState["UsergroupID"] as byte[];
				if (null == value)
					return Guid.Empty;

			return new Guid(value);
			}
			set {
				this.ViewState["UsergroupID"] = value.ToByteArray();
			}
		}

		/// <summary>
		/// Is 64 bit binary version installed
		/// </summary>
		public bool Is64bit = false;

		/// <summary>
		/// Assigning the template here puts it in place before the repeater builds any items.
		/// </summary>
		protected override void OnInit(EventArgs e) {
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		/// required
		/// </summary>
		private void InitializeComponent() {
			this.CreateTemplates();
		}

		///<summary>
		///Creates repeater templates.
		///</summary>
		private void CreateTemplates() {
			this.ItemTemplate = new CTemplateChooseFilter(this, new EventHandler(this.OnFilterClick));
		}

		/// <summary>
		/// Forwards the button click with the button as sender, and does nothing when no handler is
		/// subscribed.
		/// </summary>
		private void OnFilterClick(object sender, EventArgs e) {
			if (null != this.FilterClick) {
				this.FilterClick(sender, e);
			}
		}
	}
}
