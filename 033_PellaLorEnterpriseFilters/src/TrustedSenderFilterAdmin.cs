/*
 * Builds the admin web control for the trusted-sender settings and moves values between its
 * controls and the settings DataSet row. InitializeComponent creates the status radio buttons and
 * the three validated text boxes, using the text entries shared with TrustedSenderFilter. The Load
 * handler copies the stored row into the controls and splits standbyMinutes into hours and
 * minutes. The FilterSettings getter reverses this, writing the controls back only when validation
 * passes.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Enterprise.Web;
using PellaLor.Enterprise.Web.Text;


namespace PellaLor.Enterprise.Filters
{
	public class TrustedSenderFilterAdmin : SPAMfilterAdmin
	{
		// Resource descriptions
		internal const string TEXT_SECTION = TrustedSenderFilter.TEXT_SECTION;

		internal static readonly string[] TEXT = TrustedSenderFilter.TEXT;

		#region Private member variables

		private RadioButton _rdbDisabled				= null;
		private RadioButton _rdbEnabledToolbarUsers		= null;
		private RadioButton _rdbEnabledAll				= null;

		private TextBox _txtNoEmailsBeforeTrust			= null;
		private TextBox _txtStandbyHours				= null;
		private TextBox _txtStandbyMinutes				= null;
	
		private RangeValidator _rngNoEmailsBeforeTrustValidator		= null;
		private RangeValidator _rngStandbyHoursValidator			= null;
		private RangeValidator _rngStandbyMinutesValidator			= null;

		#endregion

		public TrustedSenderFilterAdmin(DataSet filterSettings)
			: base(filterSettings)
		{
		}

		protected override void SetControlAdministrationStatus()
		{
		}

		public override string ModuleDescription
		{
			get
			{
				return TextResourceBase.GetText(LanguageID, TEXT_SECTION, 16, TrustedSenderFilter.TEXT[16]);
			}
		}

		public override string ModuleFullName
		{
			get
			{
				return TextResourceBase.GetText(LanguageID, TEXT_SECTION, 17, TrustedSenderFilter.TEXT[17]);
			}
		}

		/// <summary>
		/// Gets the filter's settings collection.
		/// </summary>
		public override DataSet FilterSettings
		{
			// Control values are copied into the settings row only when all three range validators
			// pass and all three boxes hold a value. Otherwise the row keeps its stored values.
			get
			{
				// An empty base DataSet is replaced by a fresh one from
				// TrustedSenderFilterConfiguration.
				DataSet filterSettings = base.FilterSettings;

				if (filterSettings.Tables.Count==0)
				{
					filterSettings = TrustedSenderFilterConfiguration.CreateDataSet();
				}

				DataRow dr = null;

				DataTable dt = filterSettings.Tables["TrustedSenderFilterSettings"] ?? filterSettings.Tables[0];

				if (dt.Rows.Count==0)
				{
					TrustedSenderFilterConfiguration.SetDefaultSettings(ref filterSettings);
				}

				dr = dt.Rows[0];

				// Validate refreshes each IsValid from the current text before it is read.
				_rngNoEmailsBeforeTrustValidator.Validate();
				_rngStandbyHoursValidator.Validate();
				_rngStandbyMinutesValidator.Validate();
				// Empty boxes are checked separately because a RangeValidator treats an empty
				// field as valid.
				if (_rngNoEmailsBeforeTrustValidator.IsValid && _rngStandbyHoursValidator.IsValid && _rngStandbyMinutesValidator.IsValid
					&& _txtNoEmailsBeforeTrust.Text.Length > 0 && _txtStandbyHours.Text.Length > 0 && _txtStandbyMinutes.Text.Length > 0)
				{
					dr.BeginEdit();
					// With no radio button checked, the stored status is kept.
					if (_rdbDisabled.Checked)
					{
						dr["filterEnableStatus"] = (short) TrustedSenderFilterConfiguration.FILTER_ENABLE_STATUS.DISABLED;
					}
					else if (_rdbEnabledToolbarUsers.Checked)
					{
						dr["filterEnableStatus"] = (short) TrustedSenderFilterConfiguration.FILTER_ENABLE_STATUS.ENABLED_TOOLBAR_USERS;
					}
					else if (_rdbEnabledAll.Checked)
					{
						dr["filterEnableStatus"] = (short) TrustedSenderFilterConfiguration.FILTER_ENABLE_STATUS.ENABLED_ALL;
					}
					dr["noEmailsBeforeTrust"] = Convert.ToInt32(_txtNoEmailsBeforeTrust.Text);
					// Stored as total minutes: 2 hours and 30 minutes give 2*60+30 = 150.
					dr["standbyMinutes"] = Convert.ToInt32(_txtStandbyHours.Text) * 60 + Convert.ToInt32(_txtStandbyMinutes.Text);
					dr.EndEdit();
					dr.AcceptChanges();
				}

				return filterSettings;
			}
		}

		/// <summary>
		/// Renders the child controls in order, adding no markup of its own.
		/// </summary>
		protected override void Render(HtmlTextWriter output)
		{
			foreach (Control child in Controls)
			{
				child.RenderControl(output);
			}
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web form Designer.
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
			this.Load += new System.EventHandler(this.TrustedSenderFilterAdmin_Load);

			string text = null;

			_rdbDisabled = new RadioButton();
			_rdbDisabled.ID = "_rdbDisabled";
			_rdbDisabled.GroupName = "FilterEnableStatusGroup";
			_rdbDisabled.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, 0, TrustedSenderFilter.TEXT[0]);

			_rdbEnabledToolbarUsers = new RadioButton();
			_rdbEnabledToolbarUsers.ID = "_rdbEnabledToolbarUsers";
			_rdbEnabledToolbarUsers.GroupName = "FilterEnableStatusGroup";
			_rdbEnabledToolbarUsers.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, 1, TrustedSenderFilter.TEXT[1]);

			_rdbEnabledAll = new RadioButton();
			_rdbEnabledAll.ID = "_rdbEnabledAll";
			_rdbEnabledAll.GroupName = "FilterEnableStatusGroup";
			_rdbEnabledAll.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, 2, TrustedSenderFilter.TEXT[2]);
			_rdbEnabledAll.Enabled = false;

			_txtNoEmailsBeforeTrust = new TextBox();
			_txtNoEmailsBeforeTrust.ID = "_txtNoEmailsBeforeTrust";
			_txtNoEmailsBeforeTrust.MaxLength = 2;
			_txtNoEmailsBeforeTrust.Width = 50;

			_txtStandbyHours = new TextBox();
			_txtStandbyHours.ID = "_txtStandbyHours";
			_txtStandbyHours.MaxLength = 2;
			_txtStandbyHours.Width = 50;

			_txtStandbyMinutes = new TextBox();
			_txtStandbyMinutes.ID = "_txtStandbyMinutes";
			_txtStandbyMinutes.MaxLength = 2;
			_txtStandbyMinutes.Width = 50;

			_rngNoEmailsBeforeTrustValidator = new RangeValidator();
			_rngNoEmailsBeforeTrustValidator.MinimumValue = "1";
			_rngNoEmailsBeforeTrustValidator.MaximumValue = "99";
			_rngNoEmailsBeforeTrustValidator.ControlToValidate = this._txtNoEmailsBeforeTrust.ID;
			_rngNoEmailsBeforeTrustValidator.Type = System.Web.UI.WebControls.ValidationDataType.Integer;
			text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, 3, TrustedSenderFilter.TEXT[3]);
			_rngNoEmailsBeforeTrustValidator.ErrorMessage = "&nbsp;" + text;

			_rngStandbyHoursValidator = new RangeValidator();
			_rngStandbyHoursValidator.MinimumValue = "0";
			_rngStandbyHoursValidator.MaximumValue = "1440";
			_rngStandbyHoursValidator.ControlToValidate = this._txtStandbyHours.ID;
			_rngStandbyHoursValidator.Type = System.Web.UI.WebControls.ValidationDataType.Integer;
			text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, 4, TrustedSenderFilter.TEXT[4]);
			_rngStandbyHoursValidator.ErrorMessage = text;

			_rngStandbyMinutesValidator = new RangeValidator();
			_rngStandbyMinutesValidator.MinimumValue = "0";
			_rngStandbyMinutesValidator.MaximumValue = "59";
			_rngStandbyMinutesValidator.ControlToValidate = this._txtStandbyMinutes.ID;
			_rngStandbyMinutesValidator.Type = System.Web.UI.WebControls.ValidationDataType.Integer;
			text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, 5, TrustedSenderFilter.TEXT[5]);
			_rngStandbyMinutesValidator.ErrorMessage = "<br/>" + text;

			Table tbl = new Table();
			tbl.CellPadding = 2;
			tbl.CellSpacing = 5; 
			tbl.BorderWidth = 0;

			TableRow tr = new TableRow();
			tbl.Rows.Add(tr);
			TableCell tc = new TableCell();
			
			text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, 6, TrustedSenderFilter.TEXT[6]);
			tc.Controls.Add(new LiteralControl("<span class=\"WorkSpaceSubjectTxt\">" + text + "</span>"));
			text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, 7, TrustedSenderFilter.TEXT[7]);
			tc.Controls.Add(new LiteralControl("<br/>" + text + "<br/>"));
			tr.Cells.Add(tc);

			tr = new TableRow();
			tbl.Rows.Add(tr);
			tc = new TableCell();
			tc.VerticalAlign = VerticalAlign.Top;
			text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, 8, TrustedSenderFilter.TEXT[8]);
			tc.Controls.Add(new LiteralControl("<b>" + text + "</b>"));
			text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, 9, TrustedSenderFilter.TEXT[9]);
			tc.Controls.Add(new LiteralControl("<br/>" + text + "<br/>"));
			tc.Controls.Add(_rdbDisabled);
			tc.Controls.Add(new LiteralControl("<br/>"));
			tc.Controls.Add(_rdbEnabledToolbarUsers);
			tc.Controls.Add(new LiteralControl("<br/>"));
			tc.Controls.Add(_rdbEnabledAll);
			tr.Cells.Add(tc);

			tr = new TableRow();
			tbl.Rows.Add(tr);
			tc = new TableCell();
			tc.VerticalAlign = VerticalAlign.Top;
			text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, 10, TrustedSenderFilter.TEXT[10]);
			tc.Controls.Add(new LiteralControl("<b>" + text + "</b>"));
			text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, 11, TrustedSenderFilter.TEXT[11]);
			tc.Controls.Add(new LiteralControl("<br/>" + text + "<br/>"));
			tc.Controls.Add(_txtNoEmailsBeforeTrust);
			tc.Controls.Add(_rngNoEmailsBeforeTrustValidator);
			tr.Cells.Add(tc);

			tr = new TableRow();
			tbl.Rows.Add(tr);
			tc = new TableCell();
			tc.VerticalAlign = VerticalAlign.Top;
			text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, 12, TrustedSenderFilter.TEXT[12]);
			tc.Controls.Add(new LiteralControl("<b>" + text + "</b>"));
			text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, 13, TrustedSenderFilter.TEXT[13]);
			tc.Controls.Add(new LiteralControl("<br/>" + text + "<br/>"));
			text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, 14, TrustedSenderFilter.TEXT[14]);
			tc.Controls.Add(_txtStandbyHours);
			tc.Controls.Add(new LiteralControl("&nbsp;" + text + "&nbsp;"));
			tc.Controls.Add(_txtStandbyMinutes);
			text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, 15, TrustedSenderFilter.TEXT[15]);
			tc.Controls.Add(new LiteralControl("&nbsp;" + text + "<br/>"));
			tc.Controls.Add(_rngStandbyHoursValidator);
			tc.Controls.Add(_rngStandbyMinutesValidator);
			tr.Cells.Add(tc);

			Controls.Add(new LiteralControl("<p>"));
			Controls.Add(tbl);
			Controls.Add(new LiteralControl("</p>"));

			SetControlAdministrationStatus();
		}

		private void TrustedSenderFilterAdmin_Load(object sender, System.EventArgs e)
		{
			// Each read of FilterSettings runs the getter above, which validates the boxes; while
			// they are empty nothing is written back.
			if (this.InitializeFilterAdmin && this.FilterSettings!=null && this.FilterSettings.Tables.Count>0)
			{
				DataSet filterSettings = this.FilterSettings;

				DataTable dt = filterSettings.Tables["TrustedSenderFilterSettings"] ?? filterSettings.Tables[0];
				if(dt.Rows.Count == 0)
				{
					TrustedSenderFilterConfiguration.SetDefaultSettings(ref filterSettings);
				}
				DataRow dr = dt.Rows[0];

				// An unknown status value leaves all three radio buttons unchecked.
				short action = Convert.ToInt16(dr["filterEnableStatus"]);
				switch (action)
				{
					case (short) TrustedSenderFilterConfiguration.FILTER_ENABLE_STATUS.DISABLED:
						_rdbDisabled.Checked = true;
						break;

					case (short) TrustedSenderFilterConfiguration.FILTER_ENABLE_STATUS.ENABLED_TOOLBAR_USERS:
						_rdbEnabledToolbarUsers.Checked = true;
						break;

					case (short) TrustedSenderFilterConfiguration.FILTER_ENABLE_STATUS.ENABLED_ALL:
						_rdbEnabledAll.Checked = true;
						break;

					default:
						break;
				}
				this._txtNoEmailsBeforeTrust.Text = Convert.ToString(dr["noEmailsBeforeTrust"]);
				int standbyMinutes = Convert.ToInt32(dr["standbyMinutes"]);
				// Integer division splits the total: 150 gives 2 hours and 150 - 120 = 30 minutes.
				this._txtStandbyHours.Text = Convert.ToString(standbyMinutes / 60);
				this._txtStandbyMinutes.Text = Convert.ToString(standbyMinutes - ((standbyMinutes / 60) * 60));			
			}
		}
	}
}
