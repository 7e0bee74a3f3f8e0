/*
 * Shows a mailbox's primary and secondary SMTP addresses as a clickable list and lets a postback
 * read which ones the user picked. All state lives in one hidden field, stored as rows
 * "address¤type¤selected;" with type 1 for primary, 2 for secondary and a 0/1 selection flag. Each
 * property parses or rebuilds that string, a client script flips the selection flags as rows are
 * clicked, and OnPreRender regenerates both the markup and the string. For example, primary "a@x"
 * and secondary "b@x" give "a@x¤1¤0;b@x¤2¤0;", and clicking b in single mode turns it into
 * "a@x¤1¤0;b@x¤2¤1;".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Web.Controls;

namespace PellaLor.SMTP.Administration.Controls
{
    /// <summary>
    /// A composite control whose address rows are rendered as plain divs, not as a ListBox, so
    /// selection is handled by the registered script rather than by ASP.NET list items.
    /// </summary>
    public sealed class MailboxEmailAddressListBox : BaseControl
    {
        #region Constants.

        /// <summary>
        /// The fallback sizes used by Width and Height while nothing has been stored in ViewState.
        /// </summary>
        private const int DEFAULT_WIDTH_IN_PIXELS = 200;
        private const int DEFAULT_HEIGHT_IN_PIXELS = 75;
        /// <summary>
        /// The ViewState keys are kept to one or two letters, which keeps the serialized ViewState
        /// small.
        /// </summary>
        private const string VIEWSTATE_KEY_PRIMARY_SMTP_ADDRESS = "P";
        private const string VIEWSTATE_KEY_SECONDARY_SMTP_ADDRESS = "S";
        private const string VIEWSTATE_KEY_WIDTH = "W";
        private const string VIEWSTATE_KEY_HEIGHT = "H";
        private const string VIEWSTATE_KEY_SELECTIONMODE = "SM";

        #endregion

        #region Data Members.

        /// <summary>
        /// Holds the generated row markup; its text is replaced wholesale on every OnPreRender.
        /// </summary>
        private LiteralControl _pnlAddresses;
        /// <summary>
        /// The only store of addresses and selection flags, so it posts back with the form and is
        /// read by every property.
        /// </summary>
        private ExInputHidden _hdnSelected;

        #endregion

        #region Public Properties.

        public Unit Width
        {
            // The Unit is round-tripped through its string form, e.g. "150px" is stored and then
            // parsed back.
            get { if (ViewState[VIEWSTATE_KEY_WIDTH] == null) return Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS); return Unit.Parse(ViewState[VIEWSTATE_KEY_WIDTH] as string); }
            set { ViewState[VIEWSTATE_KEY_WIDTH] = value.ToString(); }
        }

        public Unit Height
        {
            get { if (ViewState[VIEWSTATE_KEY_HEIGHT] == null) return Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS); return Unit.Parse(ViewState[VIEWSTATE_KEY_HEIGHT] as string); }
            set { ViewState[VIEWSTATE_KEY_HEIGHT] = value.ToString(); }
        }

        public ListSelectionMode SelectionMode
        {
            // The enum is boxed into ViewState directly, and an unset value means Single.
            get { object obj = ViewState[VIEWSTATE_KEY_SELECTIONMODE]; if (obj == null) return ListSelectionMode.Single; return (ListSelectionMode)obj; }
            set { ViewState[VIEWSTATE_KEY_SELECTIONMODE] = value; }
        }

        public string PrimarySMTPAddress
        {
            // Returns the address of the first row whose type column is "1", or null when the
            // field is empty or no such row exists.
            get
            {
                EnsureChildControls();
                if (_hdnSelected.Value.Length == 0) return null;
                string[] cols = null;
                string[] rows = _hdnSelected.Value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < rows.Length; i++)
                {
                    // With "a@x¤1¤0" this gives cols = {"a@x","1","0"}: the address, its type and
                    // its selection flag.
                    cols = rows[i].Split(new char[] { '¤' }, StringSplitOptions.RemoveEmptyEntries);
                    if (cols[1] == "1") return cols[0];
                }
                return null;
            }
            set
            {
                EnsureChildControls();
                // The secondaries have to be read before the field is overwritten, because they
                // are parsed from the same string; the rebuilt rows all carry flag 0, so any
                // current selection is dropped.
                string[] secondaries = SecondarySMTPAddress;
                // Assigning null clears the primary row and keeps only the secondaries.
                _hdnSelected.Value = value != null ? value + "¤1¤0;" : "";
                foreach (string s in secondaries) _hdnSelected.Value += s + "¤2¤0;";
            }
        }

        public string[] SecondarySMTPAddress
        {
            // Collects every row whose type is "2", in stored order, and returns an empty array
            // instead of null when there are none.
            get
            {
                EnsureChildControls();
                if (_hdnSelected.Value.Length == 0) return new string[] { };
                List<string> list = new List<string>();
                string[] cols = null;
                string[] rows = _hdnSelected.Value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < rows.Length; i++)
                {
                    cols = rows[i].Split(new char[] { '¤' }, StringSplitOptions.RemoveEmptyEntries);
                    if (cols[1] == "2") list.Add(cols[0]);
                }
                return list.ToArray();
            }
            set
            {
                EnsureChildControls();
                string primary = PrimarySMTPAddress;
                _hdnSelected.Value = primary != null ? primary + "¤1¤0;" : "";
                // A null value leaves only the primary; like the primary setter, this rebuild
                // resets every selection flag to 0.
                if (value != null) foreach (string s in value) _hdnSelected.Value += s + "¤2¤0;";
            }
        }

        public string[] Selections
        {
            // Returns the addresses flagged "1" by the client script, primary and secondaries
            // alike, so it is only meaningful after a postback and before OnPreRender resets the
            // flags.
            get
            {
                EnsureChildControls();
                List<string> list = new List<string>();
                string[] cols = null;
                string[] rows = _hdnSelected.Value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < rows.Length; i++)
                {
                    cols = rows[i].Split(new char[] { '¤' }, StringSplitOptions.RemoveEmptyEntries);
                    if (cols[2] == "1") list.Add(cols[0]);
                }
                return list.ToArray();
            }
        }

        #endregion

        #region Public Methods.

        /// <summary>
        /// The comparison ignores case under the current culture; a primary match clears the
        /// primary and stops, otherwise only the first matching secondary is removed.
        /// </summary>
        public void Remove(string smtpAddress)
        {
            // Check if the e-mail address is the primary.
            if (PrimarySMTPAddress != null && string.Compare(PrimarySMTPAddress, smtpAddress, true, CultureInfo.CurrentCulture) == 0)
            {
                PrimarySMTPAddress = null;
                return;
            }

            // Ok, maybe it's a secondary.............
            List<string> list = new List<string>(SecondarySMTPAddress);
            // The loop exits right after RemoveAt, so the cached count never runs past the
            // shortened list.
            for (int i = 0, iCount = list.Count; i != iCount; i++)
            {
                if (string.Compare(list[i], smtpAddress, true, CultureInfo.CurrentCulture) == 0)
                {
                    list.RemoveAt(i);
                    // Writing the list back rebuilds the hidden string, which also clears every
                    // selection flag.
                    SecondarySMTPAddress = list.ToArray();
                    break; // Bye.
                }
            }
        }

        #endregion

        #region Protected Functions / Web.

        /// <summary>
        /// Width and Height are concatenated into the markup here, so only the values set before
        /// the children are first created take effect.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            _pnlAddresses = new LiteralControl("");
            _pnlAddresses.ID = "_pnlAddresses";
            _hdnSelected = new ExInputHidden();
            _hdnSelected.ID = "_hdnSelected";
            _hdnSelected.Value = string.Empty;
            // The outer div draws the sunken two-tone border, and the inner div scrolls the rows
            // at the configured size.
            Controls.Add(new LiteralControl(
                "<div style=\"border-bottom:#D4D4D4 1px solid;border-left:#808080 1px solid;border-right:#D4D4D4 1px solid;border-top:#808080 1px solid;\">"));
            Controls.Add(new LiteralControl(
                "<div style=\"overflow:auto;width:" + Width + ";height:" + Height + ";border-bottom:0px;border-left:#000000 1px solid;border-right:0px;border-top:#000000 1px solid;\">"));
            Controls.Add(_pnlAddresses);
            Controls.Add(_hdnSelected);
            Controls.Add(new LiteralControl("</div>"));
            Controls.Add(new LiteralControl("</div>"));

            #region jQuery.

            // The script is keyed by name, so it is added once per page however many of these
            // controls are on it.
            if (!ASPNetHelper.IsClientScriptBlockRegistered(Page, "PellaLor.SMTP.JavaScript.UI.MailboxEmailAddressListBox"))
            {
                // ToggleEmailAddress recomputes every row: with Ctrl in multiple mode it flips
                // only the clicked row, with Shift it selects the range from the last clicked
                // index, and otherwise it selects only the clicked row. It then swaps each row's
                // flag in the hidden value by matching ";address¤type¤0/1", with a leading ";"
                // added so the first row also matches, and paints selected rows navy.
                ASPNetHelper.RegisterClientScriptBlock(
                    Page,
                    "PellaLor.SMTP.JavaScript.UI.MailboxEmailAddressListBox",
                    "<script type=\"text/javascript\">\n<!--\n" +
                    // Begin.
		            "CreateNamespace('PellaLor.SMTP.JavaScript.UI.MailboxEmailAddressListBox'," +
			        "{_ctrlDown:false,_shiftDown:false,_lastSelectedIdx:-1,ToggleCTRLState:" +
			        "function(isCtrlDown){this._ctrlDown=isCtrlDown;},ToggleSHIFTState:function(isShiftDown)" +
			        "{this._shiftDown=isShiftDown;},ToggleEmailAddress:function(obj,multipleSelect,hdnID)" +
			        "{var objList=obj.parent().children('div');if(typeof(document.selection)!='undefined') " +
			        "document.selection.empty();else if(window.getSelection) window.getSelection().removeAllRanges()" +
			        ";var hdn=jQuery('#'+hdnID);var hdnVal=';'+hdn.val();var currentIdx=objList.index(obj);" +
			        "var currentObj=null,key=null,currentColor=null;var stateValue;var state=new Array(objList.length);" +
			        "var idx;for(idx=0;idx!=objList.length;++idx){currentObj=jQuery(objList[idx]);key=';'+currentObj.text() " +
			        "+ '\u00a4' + currentObj.attr('addressType');currentColor=objList[idx].style.backgroundColor;" +
			        "if(multipleSelect && this._ctrlDown) stateValue=(idx==currentIdx && currentColor!='navy') || (idx!=currentIdx && " +
			        "currentColor=='navy');else if(multipleSelect && this._shiftDown) stateValue=((currentIdx<=this._lastSelectedIdx && " +
			        "idx<=this._lastSelectedIdx && idx>=currentIdx) || (currentIdx>=this._lastSelectedIdx && " +
			        "idx>=this._lastSelectedIdx && idx<=currentIdx));else stateValue=(idx==currentIdx);state[idx]" +
			        "=new Array(objList[idx],stateValue);if(stateValue) hdnVal=hdnVal.replace(key+'\u00a40',key+'" +
			        "\u00a41');else hdnVal=hdnVal.replace(key+'\u00a41',key+'\u00a40');}hdn.val(hdnVal.substring(1));if(!this" +
			        "._shiftDown) this._lastSelectedIdx=objList.index(obj);for(idx=0;idx!=state.length;++idx){if" +
			        "(state[idx][1]) jQuery(state[idx][0]).css('background-color','navy').css('color','white');" +
			        "else jQuery(state[idx][0]).css('background-color','white').css('color','black');}},RgbToHex:" +
			        "function(srgb){var rgbvals=/rgb\\((.+),(.+),(.+)\\)/i.exec(srgb);if(rgbvals!=null && rgbvals" +
			        ".length!=0){var rval=parseInt(rgbvals[1]);var gval=parseInt(rgbvals[2]);var bval=parseInt" +
			        "(rgbvals[3]);return '#'+(rval.toString(16)+gval.toString(16)+bval.toString(16)).toUpperCase();" +
			        "} else return 'INVALID';}});jQuery(document).keydown(function(e){if(e.which==17) PellaLor." +
			        "SMTP.JavaScript.UI.MailboxEmailAddressListBox.ToggleCTRLState(true);else if(e.which==16) SPAMfig" +
			        "hter.SMTP.JavaScript.UI.MailboxEmailAddressListBox.ToggleSHIFTState(true);});jQuery(document)" +
			        ".keyup(function(e){if(e.which==17) PellaLor.SMTP.JavaScript.UI.MailboxEmailAddressListBox." +
			        "ToggleCTRLState(false);else if(e.which==16) PellaLor.SMTP.JavaScript.UI.MailboxEmailAddress" +
			        "ListBox.ToggleSHIFTState(false);});\n// -->\n</script>");
            }

            #endregion
        }

        /// <summary>
        /// Rebuilds the rows from the parsed addresses, with the primary first and the secondaries
        /// after it, and writes the hidden value back with every flag at 0.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Clearing the text first keeps rows from an earlier render from being appended twice.
            _pnlAddresses.Text = string.Empty;
            int counter = 0;
            StringBuilder hdn = new StringBuilder(512);
            if (PrimarySMTPAddress != null)
            {
                // Each div id is ClientID plus a running counter, and the addressType attribute
                // carries the same 1 or 2 the script uses to build its match key.
                _pnlAddresses.Text =
                        "<div id=\"" + ClientID + (counter++) + "\" onclick=\"javascript:PellaLor.SMTP.JavaScript.UI.MailboxEmailAddressListBox.ToggleEmailAddress(jQuery(this)," + (SelectionMode == ListSelectionMode.Multiple ? "true" : "false") + ",'" + _hdnSelected.ClientID + "');return false;\" style=\"background-color:white;cursor:pointer;\" addressType=\"1\">" +
                        "<img src=\"images/bullet_square_green_10x10.png\" style=\"width:10px;height:10px;padding-left:1px;padding-right:5px;\">" + HttpUtility.HtmlEncode(PrimarySMTPAddress) + "</div>";
                // The hidden row stores the raw address, while the markup shows it HTML-encoded;
                // the script reads the decoded text back, so both sides match.
                hdn.Append(PrimarySMTPAddress + "¤1¤0;");
            }
            foreach (string secondaryAddress in SecondarySMTPAddress)
            {
                _pnlAddresses.Text +=
                        "<div id=\"" + ClientID + (counter++) + "\" onclick=\"javascript:PellaLor.SMTP.JavaScript.UI.MailboxEmailAddressListBox.ToggleEmailAddress(jQuery(this)," + (SelectionMode == ListSelectionMode.Multiple ? "true" : "false") + ",'" + _hdnSelected.ClientID + "');return false;\" style=\"background-color:white;cursor:pointer;\" addressType=\"2\">" +
                        "<img src=\"/images/tdot.gif\" style=\"width:10px;height:10px;padding-left:1px;padding-right:5px;\">" + HttpUtility.HtmlEncode(secondaryAddress) + "</div>";
                // The secondaries use the same row format with type 2, so the getters parse them
                // back in the order they are rendered.
                hdn.Append(secondaryAddress + "¤2¤0;");
            }
            // Update value.
            _hdnSelected.Value = hdn.ToString();
        }

        #endregion

        #region Public Constructors.

        /// <summary>
        /// Child controls are built on demand through EnsureChildControls, so the constructor has
        /// nothing to set up.
        /// </summary>
        public MailboxEmailAddressListBox()
        {
        }

        #endregion
    }
}
