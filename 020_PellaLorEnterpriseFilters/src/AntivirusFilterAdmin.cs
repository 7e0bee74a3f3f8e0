/*
 * Builds an ASP.NET admin panel for antivirus filter settings and keeps one settings row in step
 * with four radio-button groups. During init, InitializeComponent creates the buttons, gives them
 * localized captions and lays them out in a table. The Load handler then checks the buttons that
 * match the stored row, and shows or hides the missing-license notice and enables or disables the
 * option buttons according to HasValidLicense. Reading FilterSettings goes the other way and
 * copies the checked buttons back into row 0 of the first table. Because that getter reads the
 * buttons, OnInit must run before it.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Enterprise.Filters;

namespace PellaLor.Enterprise.Filters
{
    public class AntivirusFilterAdmin : SPAMfilterAdmin, IAntivirusFilterMarker
    {
        /// <summary>
        /// Buttons that share a GroupName render as one HTML radio group, so the browser lets only
        /// one button in each group be checked; each constant names one of the four groups.
        /// </summary>
        private const string RADIOBUTTON_GROUP_CLEANTYPE = "rdbgrpcleantype";
        private const string RADIOBUTTON_GROUP_HEURISTICSLEVEL = "rdbgrpheu";
        private const string RADIOBUTTON_GROUP_SCANTYPE = "rdbgrpscantype";
        private const string RADIOBUTTON_GROUP_ENABLED = "rdbgrpenabled";

        private RadioButton _rdbDisabled;
        private RadioButton _rdbEnabled;
        private RadioButton _rdbCleanTypeReplaceEmail;
        private RadioButton _rdbCleanTypeReplaceEmailAndAttach;
        private RadioButton _rdbCleanTypeDeleteEmail;
        private RadioButton _rdbScanTypeQuick;
        private RadioButton _rdbScanTypeNormal;
        private RadioButton _rdbScanTypeFull;
        private RadioButton _rdbHeuristicLevelOff;
        private RadioButton _rdbHeuristicLevelNormal;
        private RadioButton _rdbHeuristicLevelHigh;

        #region Control instances
        /// <summary>
        /// Holds the missing-license text; the Load handler shows it only when HasValidLicense is
        /// false.
        /// </summary>
        private LiteralControl _ctrlMissingValidLicense = null;
        #endregion


        /// <summary>
        /// Only hands the dataset to the base class; the radio buttons are not built until OnInit,
        /// so these fields stay null until then.
        /// </summary>
        public AntivirusFilterAdmin(System.Data.DataSet filterSettings)
            : base(filterSettings)
        {
        }


        /// <summary>
        /// Left empty, so the call at the end of InitializeComponent changes nothing; the Load
        /// handler sets the buttons' enabled state from HasValidLicense instead.
        /// </summary>
        protected override void SetControlAdministrationStatus()
        {
        }


        public override string ModuleDescription
        {
            get
            {
                return AntivirusFilter.GetText(this.LanguageID, (int)AntivirusFilter.LanguageConstants.textFilterAdminDescription);
            }
        }


        public override string ModuleFullName
        {
            get
            {
                return AntivirusFilter.GetText(this.LanguageID, (int)AntivirusFilter.LanguageConstants.textFilterAdminFullName);
            }
        }


        public bool HasValidLicense
        {
            get
            {
                // Unset view state counts as licensed, so a page that never assigns this property
                // shows the options enabled; once set, the value travels in view state across
                // postbacks.
                if (this.ViewState["HasValidLicense"] == null)
                {
                    return true;
                }

                return Convert.ToBoolean(this.ViewState["HasValidLicense"]);
            }

            set
            {
                this.ViewState["HasValidLicense"] = value;
            }
        }

        public override System.Data.DataSet FilterSettings
        {
            get
            {
                System.Data.DataSet result = base.FilterSettings;
                if (result.Tables.Count == 0)
                {
                    result = AntivirusFilterConfiguration.CreateDataSet();
                }
                System.Data.DataRow dr = null;
                // Rows are read from result, so a fresh set built when there are no tables is
                // the one written to and returned.
                System.Data.DataTable dt = result.Tables[0];
                // The steps below read and write row 0, so an empty table is first given the
                // default settings.
                if (dt.Rows.Count == 0)
                {
                    AntivirusFilterConfiguration.SetDefaultSettings(ref result);
                }
                dr = dt.Rows[0];
                dr.BeginEdit();
                // A group with no checked button leaves its column as it was; for example, if no
                // clean-type button is checked, cleanType keeps its stored value.
                if (_rdbCleanTypeDeleteEmail.Checked)
                {
                    dr["cleanType"] = (short)AntivirusFilterConfiguration.CleanTypeEnum.DeleteEmail;
                }
                else if (_rdbCleanTypeReplaceEmail.Checked)
                {
                    dr["cleanType"] = (short)AntivirusFilterConfiguration.CleanTypeEnum.ReplaceContentWithSafeContent;
                }
                else if (_rdbCleanTypeReplaceEmailAndAttach.Checked)
                {
                    dr["cleanType"] = (short)AntivirusFilterConfiguration.CleanTypeEnum.ReplaceContentWithSafeContentAttachOriginal;
                }
                // Starts from None and ORs in Virus only when Enabled is checked, so both Disabled
                // and no choice at all store None; with Enabled checked, the stored short is the
                // value of Virus.
                AntivirusFilterConfiguration.DetectionTypeEnum detectionType = AntivirusFilterConfiguration.DetectionTypeEnum.None;
                if (_rdbEnabled.Checked)
                {
                    detectionType |= AntivirusFilterConfiguration.DetectionTypeEnum.Virus;
                }
                dr["detectionType"] = (short)detectionType;
                if (_rdbScanTypeQuick.Checked)
                {
                    dr["scanType"] = (short)AntivirusFilterConfiguration.ScanTypeEnum.Quick;
                }
                else if (_rdbScanTypeNormal.Checked)
                {
                    dr["scanType"] = (short)AntivirusFilterConfiguration.ScanTypeEnum.Normal;
                }
                else if (_rdbScanTypeFull.Checked)
                {
                    dr["scanType"] = (short)AntivirusFilterConfiguration.ScanTypeEnum.Full;
                }
                if (_rdbHeuristicLevelOff.Checked)
                {
                    dr["heuristicLevel"] = (short)AntivirusFilterConfiguration.HeuristicLevelEnum.Off;
                }
                else if (_rdbHeuristicLevelNormal.Checked)
                {
                    dr["heuristicLevel"] = (short)AntivirusFilterConfiguration.HeuristicLevelEnum.Normal;
                }
                else if (_rdbHeuristicLevelHigh.Checked)
                {
                    dr["heuristicLevel"] = (short)AntivirusFilterConfiguration.HeuristicLevelEnum.High;
                }
                dr.EndEdit();
                // Marks the edited row as unchanged, so the returned set carries no pending row
                // modification.
                dr.AcceptChanges();

                return result;
            }
        }


        /// <summary>
        /// Writes each child control in order with no wrapping tag of its own, so the output is
        /// just the paragraph and table built in InitializeComponent.
        /// </summary>
        protected override void Render(HtmlTextWriter output)
        {
            foreach (Control c in this.Controls)
            {
                c.RenderControl(output);
            }
        }



        /// <summary>
        /// The controls are created here, before base.OnInit, so they are in the control tree early
        /// enough for ASP.NET to load view state and posted values into them.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Wires the Load handler, then creates each button with a fixed ID, a group and a
        /// localized caption, and adds them all to a seven-row table. Captions are picked by entry
        /// index, not in display order. For scan type and heuristics, entry 0 labels Normal, entry
        /// 1 labels Quick or Off, and entry 2 labels Full or High. Clean-type entries 0 to 2 label
        /// Replace, Replace-and-attach and Delete, while the clean-type row lists
        /// Replace-and-attach first.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.AntivirusFilterAdmin_Load);

            _rdbEnabled = new RadioButton();
            _rdbEnabled.ID = "_rdbEnabled";
            _rdbEnabled.Text = AntivirusFilter.GetText(this.LanguageID, (int)AntivirusFilter.LanguageConstants.textFilterEnabled_ON);
            _rdbEnabled.GroupName = RADIOBUTTON_GROUP_ENABLED;

            _rdbDisabled = new RadioButton();
            _rdbDisabled.ID = "_rdbDisabled";
            _rdbDisabled.Text = AntivirusFilter.GetText(this.LanguageID, (int)AntivirusFilter.LanguageConstants.textFilterEnabled_OFF);
            _rdbDisabled.GroupName = RADIOBUTTON_GROUP_ENABLED;

            _rdbCleanTypeReplaceEmail = new RadioButton();
            _rdbCleanTypeReplaceEmail.ID = "_rdbCleanTypeReplaceEmail";
            _rdbCleanTypeReplaceEmail.GroupName = RADIOBUTTON_GROUP_CLEANTYPE;
            _rdbCleanTypeReplaceEmail.Text = AntivirusFilter.GetMultipleEntryText(this.LanguageID, (int)AntivirusFilter.LanguageConstants.textFilterCleanTypeOptions)[0];

            _rdbCleanTypeReplaceEmailAndAttach = new RadioButton();
            _rdbCleanTypeReplaceEmailAndAttach.ID = "_rdbCleanTypeReplaceEmailAndAttach";
            _rdbCleanTypeReplaceEmailAndAttach.GroupName = RADIOBUTTON_GROUP_CLEANTYPE;
            _rdbCleanTypeReplaceEmailAndAttach.Text = AntivirusFilter.GetMultipleEntryText(this.LanguageID, (int)AntivirusFilter.LanguageConstants.textFilterCleanTypeOptions)[1];

            _rdbCleanTypeDeleteEmail = new RadioButton();
            _rdbCleanTypeDeleteEmail.ID = "_rdbDeleteEmail";
            _rdbCleanTypeDeleteEmail.GroupName = RADIOBUTTON_GROUP_CLEANTYPE;
            _rdbCleanTypeDeleteEmail.Text = AntivirusFilter.GetMultipleEntryText(this.LanguageID, (int)AntivirusFilter.LanguageConstants.textFilterCleanTypeOptions)[2];

            _rdbHeuristicLevelOff = new RadioButton();
            _rdbHeuristicLevelOff.ID = "_rdbHeuristicLevelOff";
            _rdbHeuristicLevelOff.Text = AntivirusFilter.GetMultipleEntryText(this.LanguageID, (int)AntivirusFilter.LanguageConstants.textFilterHeuristicsLevelOptions)[1];
            _rdbHeuristicLevelOff.GroupName = RADIOBUTTON_GROUP_HEURISTICSLEVEL;

            _rdbHeuristicLevelNormal = new RadioButton();
            _rdbHeuristicLevelNormal.ID = "_rdbHeuristicLevelNormal";
            _rdbHeuristicLevelNormal.Text = AntivirusFilter.GetMultipleEntryText(this.LanguageID, (int)AntivirusFilter.LanguageConstants.textFilterHeuristicsLevelOptions)[0];
            _rdbHeuristicLevelNormal.GroupName = RADIOBUTTON_GROUP_HEURISTICSLEVEL;

            _rdbHeuristicLevelHigh = new RadioButton();
            _rdbHeuristicLevelHigh.ID = "_rdbHeuristicLevelHigh";
            _rdbHeuristicLevelHigh.Text = AntivirusFilter.GetMultipleEntryText(this.LanguageID, (int)AntivirusFilter.LanguageConstants.textFilterHeuristicsLevelOptions)[2];
            _rdbHeuristicLevelHigh.GroupName = RADIOBUTTON_GROUP_HEURISTICSLEVEL;

            _rdbScanTypeQuick = new RadioButton();
            _rdbScanTypeQuick.ID = "_rdbScanTypeQuick";
            _rdbScanTypeQuick.Text = AntivirusFilter.GetMultipleEntryText(this.LanguageID, (int)AntivirusFilter.LanguageConstants.textFilterScanTypeOptions)[1];
            _rdbScanTypeQuick.GroupName = RADIOBUTTON_GROUP_SCANTYPE;

            _rdbScanTypeNormal = new RadioButton();
            _rdbScanTypeNormal.ID = "_rdbScanTypeNormal";
            _rdbScanTypeNormal.Text = AntivirusFilter.GetMultipleEntryText(this.LanguageID, (int)AntivirusFilter.LanguageConstants.textFilterScanTypeOptions)[0];
            _rdbScanTypeNormal.GroupName = RADIOBUTTON_GROUP_SCANTYPE;

            _rdbScanTypeFull = new RadioButton();
            _rdbScanTypeFull.ID = "_rdbScanTypeFull";
            _rdbScanTypeFull.Text = AntivirusFilter.GetMultipleEntryText(this.LanguageID, (int)AntivirusFilter.LanguageConstants.textFilterScanTypeOptions)[2];
            _rdbScanTypeFull.GroupName = RADIOBUTTON_GROUP_SCANTYPE;

            _ctrlMissingValidLicense = new LiteralControl(AntivirusFilter.GetText(this.LanguageID, (int)AntivirusFilter.LanguageConstants.textMissingValidLicense));


            Table tbl = new Table();

            tbl.CellPadding = 2;
            tbl.CellSpacing = 5;
            tbl.BorderWidth = 0;

            TableRow tr;
            TableCell td;

            string textValue;

            // Antivirus settings.
            tr = new TableRow();
            tbl.Rows.Add(tr);
            td = new TableCell();
            textValue = AntivirusFilter.GetText(this.LanguageID, (int)AntivirusFilter.LanguageConstants.textFilterAdminFullName);
            td.Controls.Add(new LiteralControl("<span class=\"WorkSpaceSubjectTxt\">" + textValue + "</span>"));
            textValue = AntivirusFilter.GetText(this.LanguageID, (int)AntivirusFilter.LanguageConstants.textDefinitionFilterDescription);
            td.Controls.Add(new LiteralControl("<br/>" + textValue + "<br/>"));
            tr.Cells.Add(td);

            tr = new TableRow();
            tbl.Rows.Add(tr);
            td = new TableCell();
            td.Controls.Add(_ctrlMissingValidLicense);
            tr.Cells.Add(td);

            tr = new TableRow();
            tbl.Rows.Add(tr);
            td = new TableCell();
            td.VerticalAlign = VerticalAlign.Top;
            textValue = AntivirusFilter.GetText(this.LanguageID, (int)AntivirusFilter.LanguageConstants.textFilterEnabled) + "<br/><br/>";
            td.Controls.Add(new LiteralControl(textValue));
            td.Controls.Add(_rdbDisabled);
            td.Controls.Add(new LiteralControl("<br/>"));
            td.Controls.Add(_rdbEnabled);
            tr.Cells.Add(td);

            tr = new TableRow();
            tbl.Rows.Add(tr);
            td = new TableCell();
            td.VerticalAlign = VerticalAlign.Top;
            td.Controls.Add(new LiteralControl("<br/>" + AntivirusFilter.GetText(this.LanguageID, (int)AntivirusFilter.LanguageConstants.textFilterScanType) + "<br/>"));
            td.Controls.Add(_rdbScanTypeQuick);
            td.Controls.Add(new LiteralControl("<br/>"));
            td.Controls.Add(_rdbScanTypeNormal);
            td.Controls.Add(new LiteralControl("<br/>"));
            td.Controls.Add(_rdbScanTypeFull);
            tr.Cells.Add(td);

            tr = new TableRow();
            tbl.Rows.Add(tr);
            td = new TableCell();
            td.VerticalAlign = VerticalAlign.Top;
            td.Controls.Add(new LiteralControl("<br/>" + AntivirusFilter.GetText(this.LanguageID, (int)AntivirusFilter.LanguageConstants.textFilterHeuristicsLevel) + "<br/>"));
            td.Controls.Add(_rdbHeuristicLevelOff);
            td.Controls.Add(new LiteralControl("<br/>"));
            td.Controls.Add(_rdbHeuristicLevelNormal);
            td.Controls.Add(new LiteralControl("<br/>"));
            td.Controls.Add(_rdbHeuristicLevelHigh);
            tr.Cells.Add(td);

            tr = new TableRow();
            tbl.Rows.Add(tr);
            td = new TableCell();
            td.VerticalAlign = VerticalAlign.Top;
            td.Controls.Add(new LiteralControl("<br/>" + AntivirusFilter.GetText(this.LanguageID, (int)AntivirusFilter.LanguageConstants.textFilterCleanType) + "<br/>"));
            td.Controls.Add(_rdbCleanTypeReplaceEmailAndAttach);
            td.Controls.Add(new LiteralControl("<br/>"));
            td.Controls.Add(_rdbCleanTypeReplaceEmail);
            td.Controls.Add(new LiteralControl("<br/>"));
            td.Controls.Add(_rdbCleanTypeDeleteEmail);
            tr.Cells.Add(td);

            tr = new TableRow();
            tbl.Rows.Add(tr);
            td = new TableCell();
            td.VerticalAlign = VerticalAlign.Top;
            td.Controls.Add(new LiteralControl("<br/><img src=\"images/virusfighter_box.jpg\" alt=\"VIRUSfighter Antivirus Filter for PellaLor Exchange Module\" style=\"float:right;border-width:0px;\"/>" + AntivirusFilter.GetText(this.LanguageID, (int)AntivirusFilter.LanguageConstants.textFilterDescription) + "<br/>" + AntivirusFilter.GetText(this.LanguageID, (int)AntivirusFilter.LanguageConstants.textFilterEngineDescription)));
            tr.Cells.Add(td);

            this.Controls.Add(new LiteralControl("<p>"));
            this.Controls.Add(tbl);
            this.Controls.Add(new LiteralControl("</p>"));

            //
            // Initialize the control enabling / disabling
            //
            this.SetControlAdministrationStatus();
        }

        /// <summary>
        /// Reads base.FilterSettings rather than the override, because the override's getter would
        /// copy the buttons' current state into the row before the buttons are set from it. The
        /// buttons are set from the stored row only when InitializeFilterAdmin is true; otherwise
        /// they keep the Checked state they already hold.
        /// </summary>
        private void AntivirusFilterAdmin_Load(object sender, System.EventArgs e)
        {
            if (this.InitializeFilterAdmin)
            {
                if (base.FilterSettings != null && base.FilterSettings.Tables.Count != 0)
                {
                    System.Data.DataSet ds = base.FilterSettings;
                    System.Data.DataTable dt = ds.Tables[0];
                    if (dt.Rows.Count == 0)
                    {
                        AntivirusFilterConfiguration.SetDefaultSettings(ref ds);
                    }
                    System.Data.DataRow dr = dt.Rows[0];
                    // A stored value that matches no case checks no button in that group. For
                    // detectionType this matters: any value other than None or Virus leaves both
                    // buttons unchecked, and the FilterSettings getter then writes None.
                    switch ((AntivirusFilterConfiguration.CleanTypeEnum)Convert.ToInt16(dr["cleanType"]))
                    {
                        case AntivirusFilterConfiguration.CleanTypeEnum.ReplaceContentWithSafeContentAttachOriginal:
                            _rdbCleanTypeReplaceEmailAndAttach.Checked = true;
                            break;
                        case AntivirusFilterConfiguration.CleanTypeEnum.ReplaceContentWithSafeContent:
                            _rdbCleanTypeReplaceEmail.Checked = true;
                            break;
                        case AntivirusFilterConfiguration.CleanTypeEnum.DeleteEmail:
                            _rdbCleanTypeDeleteEmail.Checked = true;
                            break;
                    }
                    switch ((AntivirusFilterConfiguration.DetectionTypeEnum)Convert.ToInt16(dr["detectionType"]))
                    {
                        case AntivirusFilterConfiguration.DetectionTypeEnum.None:
                            _rdbDisabled.Checked = true;
                            break;
                        case AntivirusFilterConfiguration.DetectionTypeEnum.Virus:
                            _rdbEnabled.Checked = true;
                            break;
                    }
                    switch ((AntivirusFilterConfiguration.ScanTypeEnum)Convert.ToInt16(dr["scanType"]))
                    {
                        case AntivirusFilterConfiguration.ScanTypeEnum.Quick:
                            _rdbScanTypeQuick.Checked = true;
                            break;
                        case AntivirusFilterConfiguration.ScanTypeEnum.Normal:
                            _rdbScanTypeNormal.Checked = true;
                            break;
                        case AntivirusFilterConfiguration.ScanTypeEnum.Full:
                            _rdbScanTypeFull.Checked = true;
                            break;
                    }
                    switch ((AntivirusFilterConfiguration.HeuristicLevelEnum)Convert.ToInt16(dr["heuristicLevel"]))
                    {
                        case AntivirusFilterConfiguration.HeuristicLevelEnum.Off:
                            _rdbHeuristicLevelOff.Checked = true;
                            break;
                        case AntivirusFilterConfiguration.HeuristicLevelEnum.Normal:
                            _rdbHeuristicLevelNormal.Checked = true;
                            break;
                        case AntivirusFilterConfiguration.HeuristicLevelEnum.High:
                            _rdbHeuristicLevelHigh.Checked = true;
                            break;
                    }
                }
            }

            // The license flag switches the notice and the nine scan, heuristic and clean-type
            // buttons together, one way or the other.
            if (this.HasValidLicense == true)
            {
                // Hide the label that says that this module has no valid license
                // (we don't need it)
                _ctrlMissingValidLicense.Visible = false;

                // Enable all controls allowing the user to set
                // parameters in this module
                _rdbCleanTypeDeleteEmail.Enabled = true;
                _rdbCleanTypeReplaceEmail.Enabled = true;
                _rdbCleanTypeReplaceEmailAndAttach.Enabled = true;
                _rdbHeuristicLevelHigh.Enabled = true;
                _rdbHeuristicLevelNormal.Enabled = true;
                _rdbHeuristicLevelOff.Enabled = true;
                _rdbScanTypeFull.Enabled = true;
                _rdbScanTypeNormal.Enabled = true;
                _rdbScanTypeQuick.Enabled = true;
            }
            else
            {
                // Make the label that says that there's no license
                // visible (we need to inform the user about the fact.
                // that this module has no valid license)
                _ctrlMissingValidLicense.Visible = true;

                // Disable all controls
                // allowing the user to set parameters in this module
                _rdbCleanTypeDeleteEmail.Enabled = false;
                _rdbCleanTypeReplaceEmail.Enabled = false;
                _rdbCleanTypeReplaceEmailAndAttach.Enabled = false;
                _rdbHeuristicLevelHigh.Enabled = false;
                _rdbHeuristicLevelNormal.Enabled = false;
                _rdbHeuristicLevelOff.Enabled = false;
                _rdbScanTypeFull.Enabled = false;
                _rdbScanTypeNormal.Enabled = false;
                _rdbScanTypeQuick.Enabled = false;
            }
        }
    }
}
