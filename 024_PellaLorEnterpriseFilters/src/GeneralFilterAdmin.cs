/*
 * Administrator control for the general filter, with an enable/disable pair, a choice between all
 * mails and mails under a size, and a size box in kilobytes checked by a range validator. OnInit
 * builds the controls and hooks Load, which fills them from stored settings. Reading
 * FilterSettings writes them back into the settings table under GeneralFilterConfiguration's
 * column names.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Enterprise.Web.Text;

namespace PellaLor.Enterprise.Filters
{
	public class GeneralFilterAdmin : SPAMfilterAdmin
	{
		internal const string TEXT_SECTION = "GeneralFilter";
		internal static readonly string[] TEXT = GeneralFilter.TEXT;

		private RadioButton _rdbDisabled = null;
		private RadioButton _rdbEnabled = null;
		private RadioButton _rdbMailTypeProcessAll = null;
		private RadioButton _rdbMailTypeProcessOnlyBelow = null;
		private TextBox _txtMailMaxSize = null;
		private RangeValidator _rngMailTypeValidator = null;

		public GeneralFilterAdmin(DataSet filterSettings) : base(filterSettings)
		{
		}

		protected override void SetControlAdministrationStatus()
		{
		}

		public override string ModuleDescription
		{
			get
			{
				return TextResourceBase.GetText(LanguageID,
					TEXT_SECTION, 10, TEXT[10]);
			}
		}

		public override string ModuleFullName
		{
			get { return TextResourceBase.GetText(LanguageID,
				TEXT_SECTION, 11, TEXT[11]);
			}
		}

		/// <summary>
		/// Writes the current control values into the first row of the settings table and returns
		/// it. A non-empty text box must hold an integer, or Convert.ToInt32 throws.
		/// </summary>
		public override DataSet FilterSettings
		{
			get
			{
				DataSet ds = base.FilterSettings;

				// A missing table is replaced by a schema-only set, and an empty table gets the
				// default row, so Rows[0] below exists.
				if (ds.Tables.Count == 0)
				{
					ds = GeneralFilterConfiguration.CreateDataSet();
				}
				// The table is taken from ds, which may have been created just above.
				DataTable dataTable = ds.Tables[0];
				if (dataTable.Rows.Count == 0)
				{
					GeneralFilterConfiguration.SetDefaultSettings(ref ds);
				}

				DataRow dataRow = dataTable.Rows[0];
				dataRow.BeginEdit();
				dataRow["filterEnableStatus"] = _rdbEnabled.Checked ? 1 : 0;
				// Anything but ProcessAll checked, including neither button, is stored as 1,
				// meaning only below the size.
				dataRow["mailProcessType"] = _rdbMailTypeProcessAll.Checked ? 0 : 1;
				// An empty box keeps the stored size instead of overwriting it.
				if (_txtMailMaxSize.Text.Trim().Length != 0)
				{
					dataRow["mailMaxSize"] = Convert.ToInt32(_txtMailMaxSize.Text);
				}
				dataRow.EndEdit();
				dataRow.AcceptChanges();

				return ds;
			}
		}

		protected override void Render(HtmlTextWriter output)
		{
			foreach (Control myControl in Controls)
			{
				myControl.RenderControl(output);
			}
		}

		override protected void OnInit(EventArgs e)
		{
			// The controls are created before base.OnInit, so they and the hooked Load handler are
			// in place for the rest of the page life cycle.
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		/// Builds three table rows: a heading, the enable/disable pair, and the size choice with
		/// its box and validator. The box's five-character limit matches the 1 to 99999 range, and
		/// the validator lets an empty box pass.
		/// </summary>
		private void InitializeComponent()
		{
			Load += new EventHandler(this.GeneralFilterAdmin_Load);

			string text = null;

			_rdbDisabled = new RadioButton();
			_rdbDisabled.ID = "_rdbDisabled";
			_rdbDisabled.GroupName = "FilterEnableStatusGroup";
			_rdbDisabled.Text = TextResourceBase.GetText(LanguageID,
				TEXT_SECTION, 0, TEXT[0]);

			_rdbEnabled = new RadioButton();
			_rdbEnabled.ID = "_rdbEnabled";
			_rdbEnabled.GroupName = "FilterEnableStatusGroup";
			_rdbEnabled.Text = TextResourceBase.GetText(LanguageID,
				TEXT_SECTION, 1, TEXT[1]);

			_rdbMailTypeProcessAll = new RadioButton();
			_rdbMailTypeProcessAll.GroupName = "ProcessSizeType";
			_rdbMailTypeProcessAll.Text = TextResourceBase.GetText(LanguageID,
				TEXT_SECTION, 2, TEXT[2]);
			_rdbMailTypeProcessAll.ID = "_rdbMailTypeProcessAll";

			_rdbMailTypeProcessOnlyBelow = new RadioButton();
			_rdbMailTypeProcessOnlyBelow.GroupName = "ProcessSizeType";
			_rdbMailTypeProcessOnlyBelow.Text = TextResourceBase.GetText(LanguageID,
				TEXT_SECTION, 3, TEXT[3]);
			_rdbMailTypeProcessOnlyBelow.ID = "_rdbMailTypeProcessOnlyBelow";

			_txtMailMaxSize = new TextBox();
			_txtMailMaxSize.MaxLength = 5;
			_txtMailMaxSize.Width = new Unit(60);
			_txtMailMaxSize.ID = "txtMailMaxSize";

			_rngMailTypeValidator = new RangeValidator();
			_rngMailTypeValidator.MinimumValue = "1";
			_rngMailTypeValidator.MaximumValue = "99999";
			_rngMailTypeValidator.ControlToValidate = _txtMailMaxSize.ID;
			_rngMailTypeValidator.Type = ValidationDataType.Integer;
			_rngMailTypeValidator.ErrorMessage = "<br />" +
				TextResourceBase.GetText(LanguageID,
				TEXT_SECTION, 4, TEXT[4]);

			Table t;
			t = new Table();
			t.CellPadding = 2;
			t.CellSpacing = 5;
			t.BorderWidth = 0;
			TableRow tr;
			TableCell tc;

			tr = new TableRow();
			t.Rows.Add(tr);
			tc = new TableCell();
			text = TextResourceBase.GetText(LanguageID,
				TEXT_SECTION, 5, TEXT[5]);
			tc.Controls.Add(
				new LiteralControl("<span class=\"WorkSpaceSubjectTxt\">" +
				text + "</span>"));
			text = TextResourceBase.GetText(LanguageID,
				TEXT_SECTION, 6, TEXT[6]);
			tc.Controls.Add(
				new LiteralControl("<br/>" + text + "<br/>"));
			tr.Cells.Add(tc);

			tr = new TableRow();
			t.Rows.Add(tr);
			tc = new TableCell();
			tc.VerticalAlign = VerticalAlign.Top;
			text = TextResourceBase.GetText(LanguageID,
				TEXT_SECTION, 7, TEXT[7]);
			tc.Controls.Add(
				new LiteralControl("<b>" + text + "</b>"));
			text = TextResourceBase.GetText(LanguageID,
				TEXT_SECTION, 8, TEXT[8]);
			tc.Controls.Add(
				new LiteralControl("<br/>" + text + "<br/>"));
			tc.Controls.Add(_rdbDisabled);
			tc.Controls.Add(new LiteralControl("<br/>"));
			tc.Controls.Add(_rdbEnabled);
			tr.Cells.Add(tc);

			tr = new TableRow();
			t.Rows.Add(tr);
			tc = new TableCell();
			tc.VerticalAlign = VerticalAlign.Top;
			tc.VerticalAlign = VerticalAlign.Top;
			tc.Controls.Add(new LiteralControl("<b>" +
				TextResourceBase.GetText(LanguageID,
				TEXT_SECTION, 9, TEXT[9]) +
				"</b><br/>"));
			tc.Controls.Add(_rdbMailTypeProcessAll);
			tc.Controls.Add(new LiteralControl("<br/>"));
			tc.Controls.Add(_rdbMailTypeProcessOnlyBelow);
			tc.Controls.Add(new LiteralControl("&nbsp;&nbsp;"));
			tc.Controls.Add(_txtMailMaxSize);
			tc.Controls.Add(new LiteralControl("&nbsp;&nbsp;KB"));
			tc.Controls.Add(_rngMailTypeValidator);
			tr.Cells.Add(tc);

			Controls.Add(new LiteralControl("<p>"));
			Controls.Add(t);
			Controls.Add(new LiteralControl("</p>"));

			SetControlAdministrationStatus();
		}

		/// <summary>
		/// Fills the controls from stored settings only when InitializeFilterAdmin is set. The
		/// settings are read through base.FilterSettings, so no control value is copied into them first.
		/// </summary>
		private void GeneralFilterAdmin_Load(object sender, EventArgs e)
		{
			if (InitializeFilterAdmin && 
				base.FilterSettings != null &&
				base.FilterSettings.Tables.Count != 0)
			{
				DataSet ds = base.FilterSettings;
				DataTable dataTable = ds.Tables[0];
				if (dataTable.Rows.Count == 0)
				{
					GeneralFilterConfiguration.SetDefaultSettings(ref ds);
				}
				// The default row goes into this same table, so Rows[0] exists afterwards.
				DataRow dataRow = dataTable.Rows[0];
				// A stored value other than 0 or 1 leaves both buttons of the pair unchecked.
				switch(Convert.ToInt32(dataRow["filterEnableStatus"]))
				{
					case 0:
						_rdbDisabled.Checked = true;
						break;
					case 1:
						_rdbEnabled.Checked = true;
						break;
				}
				switch (Convert.ToInt32(dataRow["mailProcessType"]))
				{
					case 0: // all mails
						_rdbMailTypeProcessAll.Checked = true;
						break;
					case 1: // mails length below
						_rdbMailTypeProcessOnlyBelow.Checked = true;
						break;
				}
				_txtMailMaxSize.Text = Convert.ToString(dataRow["mailmaxsize"]);
			}
		}
	}
}
