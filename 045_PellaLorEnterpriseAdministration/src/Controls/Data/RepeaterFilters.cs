/*
 * Renders one row per filter-settings item, each with a button and a details literal, for either
 * policy or per-user filter views. Clicks on any row's button go through the private OnFilterClick
 * relay to subscribers of FilterClick. During data binding each row looks up its filter in the
 * cached installation details. The button is enabled only when an admin type exists for the
 * current DisplayType. The literal loads the filter's plugin administration object to show its
 * name, description and an expired-license marker. DisplayType, LanguageID and UsergroupID persist
 * in ViewState across postbacks.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Plugin.v1.Client;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Policy.Settings;
using PellaLor.Enterprise.License;

namespace PellaLor.Enterprise.Administration.Controls.Data
{
	/// <summary>
	/// Repeater Control used for displaying the list of filters. Used in <see cref="Pages.InfrastructureSettings.FilterSettings_aspx"/>.
	/// </summary>
	public sealed class RepeaterFilters : Repeater
	{
		/// <summary>
		/// Backing delegate for FilterClick; null while nobody is subscribed.
		/// </summary>
		private EventHandler _evtHandler;

		public event EventHandler FilterClick
		{
			add
			{
				EventHandler oldHandler;
				EventHandler newHandler = this._evtHandler;

				// Lock-free add: combine with the snapshot, then CompareExchange stores it only if
				// the field still equals that snapshot; otherwise the loop retries with the newer
				// value.
				do
				{
					oldHandler = newHandler;
					EventHandler combinedHandler = (EventHandler)Delegate.Combine(oldHandler, value);
					newHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this._evtHandler, combinedHandler, oldHandler);
				}
				while (newHandler != oldHandler);
			}
			remove
			{
				EventHandler oldHandler;
				EventHandler newHandler = this._evtHandler;

				// Same compare-and-swap retry as add, using Delegate.Remove so a concurrent
				// subscribe is never lost.
				do
				{
					oldHandler = newHandler;
					EventHandler removedHandler = (EventHandler)Delegate.Remove(oldHandler, value);
					newHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this._evtHandler, removedHandler, oldHandler);
				}
				while (newHandler != oldHandler);
			}
		}

		/// <summary>
		/// Defaults to PolicyFilter when nothing is stored; btn_DataBinding uses it to choose which
		/// admin type must exist.
		/// </summary>
		public MailFilterDisplayType DisplayType
		{
			get
			{
				object obj = ViewState["DispType"];
				if (obj == null)
				{
					return MailFilterDisplayType.PolicyFilter;
				}
				else
				{
					return (MailFilterDisplayType)obj;
				}
			}
			set
			{
				ViewState["DispType"] = value;
			}
		}

		/// <summary>
		/// Returns 2057 when no value is stored; passed to CommonPhrases and to each plugin admin
		/// for localized text.
		/// </summary>
		public int LanguageID
		{
			get
			{
				object obj = ViewState["LanguageID"];
				if (obj == null)
				{
					return 2057;
				}
				else
				{
					return Convert.ToInt32(obj);
				}
			}
			set
			{
				ViewState["LanguageID"] = value;
			}
		}

		/// <summary>
		/// Stored as a byte array because ViewState holds the Guid's bytes; Guid.Empty when unset.
		/// </summary>
		public global::System.Guid UsergroupID
		{
			get
			{
				byte[] UsergroupID = ViewState["UsergroupID"] as byte[];
				if (UsergroupID != null)
				{
					return new System.Guid(UsergroupID);
				}
				else
				{
					return System.Guid.Empty;
				}
			}
			set
			{
				ViewState["UsergroupID"] = value.ToByteArray();
			}
		}

		public enum MailFilterDisplayType : byte
		{
			PolicyFilter,
			UserSettingsFilter
		}

		/// <summary>
		/// The item template is assigned before base initialization so it exists before any data
		/// binding builds items.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			this.CreateTemplates();
		}

		private void CreateTemplates()
		{
			// The template receives this relay rather than _evtHandler, so handlers subscribed
			// after templates are created still receive clicks.
			ItemTemplate = new CTemplateChooseFilter(this, new EventHandler(OnFilterClick));
		}

		/// <summary>
		/// Forwards the clicked button as sender, so subscribers can read its CommandArgument to
		/// get the filter GUID.
		/// </summary>
		private void OnFilterClick(object sender, EventArgs e)
		{
			if (_evtHandler != null)
			{
				_evtHandler(sender, e);
			}
		}

		private class CTemplateChooseFilter : ITemplate
		{
			private readonly RepeaterFilters _parent;
			private readonly EventHandler _evtHandler;
			public CTemplateChooseFilter(RepeaterFilters parent, EventHandler evtHandler)
			{
				_parent = parent;
				_evtHandler = evtHandler;
			}

			/// <summary>
			/// One template instance serves every item; each call builds a two-cell table whose
			/// button and literal fill themselves when data-bound.
			/// </summary>
			public void InstantiateIn(Control container)
			{
				ExImageButton btn = new ExImageButton();
				btn.Text = CommonPhrases.GetText(_parent.LanguageID, 26);
				btn.Click += _evtHandler;
				btn.DataBinding += new EventHandler(btn_DataBinding);
				Literal lblFilterDetails = new Literal();
				lblFilterDetails.DataBinding += new EventHandler(lblFilterDetails_DataBinding);

				container.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"5\" style=\"border-width:0px;\"><tr><td>"));
				container.Controls.Add(btn);
				container.Controls.Add(new LiteralControl("</td><td>"));
				container.Controls.Add(lblFilterDetails);
				container.Controls.Add(new LiteralControl("</td></tr></table>"));
			}

			private void lblFilterDetails_DataBinding(object sender, EventArgs e)
			{
				// get the literal and its repeater item
				Literal lblFilterDetails = sender as Literal;
				RepeaterItem item = lblFilterDetails.NamingContainer as RepeaterItem;

				PolicyMailFilterSettings settings = item.DataItem as PolicyMailFilterSettings;
				// If license data is unavailable, licenseExpired stays false and no expiry marker
				// is shown.
				EnterpriseLicenseDataList dataList = EnterpriseCacheManager.GetLicenseData(true) as EnterpriseLicenseDataList;

				BasePluginAdministration filterAdmin = null;

				// get the filter details from the installation details
				global::PellaLor.Enterprise.Data.InstallationDetails details = EnterpriseCacheManager.GetInstallationDetails(true);
				if (details != null)
				{
					global::PellaLor.Enterprise.Data.InstallationDetails.FilterInformation filter = details.GetFilter(settings.MailFilterGuid);
					if (filter != null)
					{
						// Any failure while loading the plugin leaves the literal without text;
						// finally still disposes the admin object once it was created.
						try
						{
							// Using the file name, locate the actual file and create the module
							string filterFileName = filter.Filename;
							Type filterModuleType = filter.AdminTypeName;

							if (filterModuleType != null)
							{
								if (BasePluginAdministration.CreatePluginAdmin(filterFileName, filterModuleType.FullName, null, out filterAdmin))
								{
									filterAdmin.LanguageID = this._parent.LanguageID;

									// mark the filter if its license has expired
									bool licenseExpired = false;
									global::PellaLor.Common.Plugin.v1.Client.Filter.MailFilterLicenseTypeRequiredEnum reqType = (filterAdmin as MailFilterAdministration).LicenseTypeRequired;
									if (dataList != null)
									{
										global::PellaLor.Common.License.LicenseKeyCheckStateEnum keyState;
										uint licenseAvailable;
										dataList.HasValidLicense(reqType, 0, out keyState, out licenseAvailable, Guid.Empty);
										// Several key states can be set together, so only the
										// WARN_KEY_EXPIRED bit is masked out and tested.
										licenseExpired = (keyState & global::PellaLor.Common.License.LicenseKeyCheckStateEnum.WARN_KEY_EXPIRED) == global::PellaLor.Common.License.LicenseKeyCheckStateEnum.WARN_KEY_EXPIRED;
									}

									// Produces the bold module name, a line break, then the
									// description, followed by a red italic bracketed phrase only
									// when the license has expired.
									lblFilterDetails.Text = string.Format("<b>{0}</b><br/>{1}{2}", filterAdmin.ModuleFullName, filterAdmin.ModuleDescription,
										licenseExpired ? string.Format("&nbsp;&nbsp;[<span style=\"color:#ff0000;font-style:italic;\">{0}</span>]", CommonPhrases.GetText(this._parent.LanguageID, 182)) : string.Empty);
								}
							}
						}
						catch
						{
						}
						finally
						{
							// dispose the filter object
							if (filterAdmin != null)
							{
								filterAdmin.Dispose();
							}
						}
					}
				}
			}

			private void btn_DataBinding(object sender, EventArgs e)
			{
				// get the button and its repeater item
				ExImageButton btn = sender as ExImageButton;
				RepeaterItem item = btn.NamingContainer as RepeaterItem;
				PolicyMailFilterSettings settings = item.DataItem as PolicyMailFilterSettings;

				// set the filter guid to the command argument
				btn.CommandArgument = settings.MailFilterGuid.ToString();
				// Disabled by default; it stays disabled when installation details or the filter
				// are missing.
				btn.Enabled = false;
				// check to see if this filter has admin type names; if not, then the button on the filter will be disabled
				global::PellaLor.Enterprise.Data.InstallationDetails details = EnterpriseCacheManager.GetInstallationDetails(true);
				if (details != null)
				{
					// get the filter by the guid
					global::PellaLor.Enterprise.Data.InstallationDetails.FilterInformation filter = details.GetFilter(settings.MailFilterGuid);
					if (filter != null)
					{
						string filterFileName = filter.Filename;
						// PolicyFilter checks AdminTypeName and UserSettingsFilter checks
						// UserAdminTypeName; a null type keeps the button disabled.
						Type filterModuleType = ((this._parent.DisplayType == MailFilterDisplayType.PolicyFilter) ? filter.AdminTypeName : filter.UserAdminTypeName);
						if (filterModuleType != null)
						{
							btn.Enabled = true;
						}
					}
				}
			}
		}
	}
}
