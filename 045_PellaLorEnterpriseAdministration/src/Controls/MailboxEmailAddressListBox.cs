/*
 * An address list whose whole state lives in one hidden input as entries of the form
 * address¤type¤selected; where type 1 is the primary address, type 2 a secondary one, and selected
 * is 0 or 1. The server properties parse and rebuild this string, OnPreRender turns it into one
 * clickable div per address, and the registered client script rewrites the selected flags in place
 * as rows are clicked. Example: primary a@x and secondaries b@x, c@x give
 * "a@x¤1¤0;b@x¤2¤0;c@x¤2¤0;". Single-clicking b@x changes it to "a@x¤1¤0;b@x¤2¤1;c@x¤2¤0;", which
 * Selections reads back as b@x after postback.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Globalization;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;

namespace PellaLor.Enterprise.Administration.Controls
{
	/// <summary>
	/// Defines a custom email list box to select or handle multiple email addresses
	/// </summary>
	public sealed class MailboxEmailAddressListBox : BaseControl
	{
		/////////////////////////////////////////////////////////////////
		// constants

		private const int DEFAULT_WIDTH_IN_PIXELS = 200;
		/// <summary>
		/// Like the width, only used when no height has been stored in ViewState.
		/// </summary>
		private const int DEFAULT_HEIGHT_IN_PIXELS = 75;

		/// <summary>
		/// Short ViewState keys; Width and Height are stored as strings and SelectionMode as the
		/// enum value.
		/// </summary>
		private const string VIEWSTATE_KEY_WIDTH = "W";
		private const string VIEWSTATE_KEY_HEIGHT = "H";
		private const string VIEWSTATE_KEY_SELECTIONMODE = "SM";

		/////////////////////////////////////////////////////////////////
		// fields

		private LiteralControl _pnlAddresses;
		/// <summary>
		/// Holds the semicolon-separated entry string described above; it is posted back and
		/// updated by the client script.
		/// </summary>
		private ExInputHidden _hdnSelected;

		/////////////////////////////////////////////////////////////////
		// constructor

		/// <summary>
		/// A custom listbox to selected or handling multiple email addresses
		/// </summary>
		public MailboxEmailAddressListBox() : base()
		{
		}

		/////////////////////////////////////////////////////////////////
		// properties

		/// <summary>
		/// Get/set the width of the control.
		/// </summary>
		public Unit Width
		{
			get
			{
				// The width is read when CreateChildControls writes the inner div's style.
				string widthValue = ViewState[VIEWSTATE_KEY_WIDTH] as string;
				if (widthValue == null)
				{
					return Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
				}
				// Round-trips the string written by the setter, such as "200px".
				return Unit.Parse(widthValue);
			}
			set
			{
				ViewState[VIEWSTATE_KEY_WIDTH] = value.ToString();
			}
		}

		/// <summary>
		/// Get/set the height of the control.
		/// </summary>
		public Unit Height
		{
			get
			{
				string heightValue = ViewState[VIEWSTATE_KEY_HEIGHT] as string;
				if (heightValue == null)
				{
					return Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
				}
				return Unit.Parse(heightValue);
			}
			set
			{
				ViewState[VIEWSTATE_KEY_HEIGHT] = value.ToString();
			}
		}

		/// <summary>
		/// Get/set the select mode of the listbox.
		/// </summary>
		public ListSelectionMode SelectionMode
		{
			get
			{
				object selectionType = ViewState[VIEWSTATE_KEY_SELECTIONMODE];
				if (selectionType == null)
				{
					return ListSelectionMode.Single;
				}
				// Only the client script sees the mode: Multiple lets Ctrl and Shift clicks select
				// more than one row.
				return (ListSelectionMode)selectionType;
			}
			set
			{
				ViewState[VIEWSTATE_KEY_SELECTIONMODE] = value;
			}
		}

		/// <summary>
		/// A string containing the primary SMTP address
		/// </summary>
		public string PrimarySMTPAddress
		{
			get
			{
				EnsureChildControls();
				// An empty hidden value means no addresses, so null is returned without parsing.
				if (_hdnSelected.Value.Length == 0)
				{
					return null;
				}
				string strWork = _hdnSelected.Value;
				// Returns the first entry whose type field is 1; the middle field of each entry is
				// the type.
				foreach(string strTrav in strWork.Split(new char[]{';'},StringSplitOptions.RemoveEmptyEntries))
				{
					string[] tmpTrav = strTrav.Split(new char[]{'¤'},StringSplitOptions.RemoveEmptyEntries);
					// Each entry has address, type and selected fields. RemoveEmptyEntries drops
					// empty fields, so an entry with an empty address would shift its fields left.
					if (tmpTrav[1] == "1")
					{
						return tmpTrav[0];
					}
				}
				return null;
			}
			set
			{
				EnsureChildControls();
				// The secondaries are read before the hidden value is overwritten, because their
				// getter parses that same value.
				string[] Secondaries = SecondarySMTPAddress;
				// Rebuilding the string writes 0 for every selected flag, so any current selection
				// is cleared. Passing null keeps only the secondaries.
				_hdnSelected.Value = (value != null) ? value + "¤1¤0;" : "";
				foreach(string strTrav in Secondaries)
				{
					_hdnSelected.Value += strTrav + "¤2¤0;";
				}
			}
		}

		/// <summary>
		/// An array of strings containing the secondary SMTP address
		/// </summary>
		public string[] SecondarySMTPAddress
		{
			get
			{
				EnsureChildControls();
				if (_hdnSelected.Value.Length == 0)
				{
					// Returns an empty array, never null, so callers can iterate it directly.
					return new List<string>().ToArray();
				}
				List<string> retVal = new List<string>();
				string strWork = _hdnSelected.Value;
				foreach(string strTrav in strWork.Split(new char[]{';'},StringSplitOptions.RemoveEmptyEntries))
				{
					string[] tmpTrav = strTrav.Split(new char[]{'¤'},StringSplitOptions.RemoveEmptyEntries);
					if (tmpTrav[1] == "2")
					{
						retVal.Add(tmpTrav[0]);
					}
				}
				return retVal.ToArray();
			}
			set
			{
				EnsureChildControls();
				// As in the primary setter, the primary is read before the string is rebuilt.
				// Selected flags are reset to 0, and a null value keeps only the primary.
				string primary = PrimarySMTPAddress;
				_hdnSelected.Value = (primary != null) ? primary + "¤1¤0;" : "";
				if (value != null)
				{
					foreach(string strTrav in value)
					{
						_hdnSelected.Value += strTrav + "¤2¤0;";
					}
				}
			}

		}
		
		/// <summary>
		/// An array of strings containing the selections - might be an emailaddress showing there's a mailbox, a 'no exposed mailbox' label or an undefined
		/// </summary>
		public string[] Selections
		{
			// Unlike the other getters, this one has no empty check; an empty value splits into no
			// entries and returns an empty array.
			get
			{
				EnsureChildControls();
				List<string> retVal = new List<string>();
				string strWork = _hdnSelected.Value;
				foreach(string strTrav in strWork.Split(new char[]{';'},StringSplitOptions.RemoveEmptyEntries))
				{
					string[] tmpTrav = strTrav.Split(new char[]{'¤'},StringSplitOptions.RemoveEmptyEntries);
					// The third field is the selected flag that the client script switches between
					// 0 and 1.
					if (tmpTrav[2] == "1")
					{
						retVal.Add(tmpTrav[0]);
					}
				}
				return retVal.ToArray();
			}
		}

		/// <summary>
		/// Remove a specified SMTPAdddress from the control
		/// </summary>
		/// <param name="smtpAddress">A string containing the SMTP address to remove</param>
		public void Remove(string smtpAddress)
		{
			// Comparison ignores case under the current culture. A matching primary is cleared and
			// the method returns, so secondaries are not searched.
			if (PrimarySMTPAddress != null)
			{
				if (string.Compare(PrimarySMTPAddress, smtpAddress, true, CultureInfo.CurrentCulture) == 0)
				{
					PrimarySMTPAddress = null;
					return;
				}
			}
			// Only the first matching secondary is removed, after which the list is written back
			// through the setter. An address that is not found leaves the control unchanged.
			List<string> Workspace = new List<string>(SecondarySMTPAddress);
			for (int i = 0, j = Workspace.Count; i != j; i++)
			{
				if (string.Compare(Workspace[i], smtpAddress, true, CultureInfo.CurrentCulture) == 0)
				{
					Workspace.RemoveAt(i);
					SecondarySMTPAddress = Workspace.ToArray();
					return;
				}
			}
		}

		/// <summary>
		/// Called by the ASP.NET framework to create the needed controls in this control.
		/// </summary>
		protected override void CreateChildControls()
		{
			base.CreateChildControls();
			
			_pnlAddresses = new LiteralControl("");
			_pnlAddresses.ID = "_pnlAddresses";
			
			_hdnSelected = new ExInputHidden();
			_hdnSelected.ID = "_hdnSelected";
			// Starts empty; the entries are written in OnPreRender from the parsed properties.
			_hdnSelected.Value = string.Empty;

			// The outer div draws the border; the inner div takes Width and Height and scrolls
			// when the list is larger.
			Controls.Add(new LiteralControl("<div style=\"border-bottom:#D4D4D4 1px solid;border-left:#808080 1px solid;border-right:#D4D4D4 1px solid;border-top:#808080 1px solid;\">"));
			// Width and height are written as style properties.
			Controls.Add(new LiteralControl("<div style=\"overflow:auto;width:"+Width+";height:"+Height+";border-bottom:0px;border-left:#000000 1px solid;border-right:0px;border-top:#000000 1px solid;\">"));
			Controls.Add(_pnlAddresses);
			Controls.Add(_hdnSelected);
			Controls.Add(new LiteralControl("</div>"));
			Controls.Add(new LiteralControl("</div>"));
			
			// Registered once per page under a fixed key, so all instances on the page share one
			// script and one Ctrl/Shift key state.
			if (!ASPNetHelper.IsClientScriptBlockRegistered(this.Page,
															"PellaLor.SMTP.JavaScript.UI.MailboxEmailAddressListBox"))
			{
				// In ToggleEmailAddress, a ';' is put before the hidden value so that each row's
				// key ';address¤type' matches at an entry start, including the first one; it is
				// stripped again with substring(1). With Ctrl held, the clicked row is flipped and
				// every other row keeps its navy state. With Shift held, the rows between the last
				// non-Shift click and the current one are selected. Otherwise only the clicked row
				// is selected. Key codes 17 and 16 are Ctrl and Shift.
				ASPNetHelper.RegisterClientScriptBlock(this.Page,
														"PellaLor.SMTP.JavaScript.UI.MailboxEmailAddressListBox",
														"<script type=\"text/javascript\">\n" +
														"<!--\n" +
														"CreateNamespace('PellaLor.SMTP.JavaScript.UI.MailboxEmailAddressListBox'," +
														"{" +
															"_ctrlDown:false," +
															"_shiftDown:false," +
															"_lastSelectedIdx:-1," +
															"ToggleCTRLState: function(isCtrlDown)" +
															"{" +
																"this._ctrlDown=isCtrlDown;" +
															"}," +
															"ToggleSHIFTState: function(isShiftDown)" +
															"{" +
																"this._shiftDown=isShiftDown;" +
															"}," +
															"ToggleEmailAddress: function(obj,multipleSelect,hdnID)" +
															"{" +
																"var objList=obj.parent().children('div');" +
																"if(typeof(document.selection)!='undefined')" +
																	" document.selection.empty();" +
																" else if(window.getSelection)" +
																	" window.getSelection().removeAllRanges();" +
																"var hdn=jQuery('#'+hdnID);" +
																"var hdnVal=';'+hdn.val();" +
																"var currentIdx=objList.index(obj);" +
																"var currentObj=null;" +
																"var key=null;" +
																"var currentColor=null;" +
																"var stateValue;" +
																"var state=new Array(objList.length);" +
																"var idx;" +
																"for(idx=0;idx!=objList.length;++idx)" +
																"{" +
																	"currentObj=jQuery(objList[idx]);" +
																	"key=';'+currentObj.text()+'¤'+currentObj.attr('addressType');" +
																	"currentColor=objList[idx].style.backgroundColor;" +
																	"if(multipleSelect && this._ctrlDown)" +
																		" stateValue=(idx==currentIdx && currentColor!='navy') || (idx!=currentIdx && currentColor=='navy');" +
																	"else if(multipleSelect && this._shiftDown)" +
																		" stateValue=((currentIdx<=this._lastSelectedIdx && idx<=this._lastSelectedIdx && idx>=currentIdx) || (currentIdx>=this._lastSelectedIdx && idx>=this._lastSelectedIdx && idx<=currentIdx));" +
																	"else" +
																		" stateValue=(idx==currentIdx);" +
																	"state[idx]=new Array(objList[idx],stateValue);" +
																	"if(stateValue)" +
																		" hdnVal=hdnVal.replace(key+'¤0',key+'¤1');" +
																	" else" +
																		" hdnVal=hdnVal.replace(key+'¤1',key+'¤0');" +
																"}" +
																"hdn.val(hdnVal.substring(1));" +
																"if(!this._shiftDown) this._lastSelectedIdx=objList.index(obj);" +
																"for(idx=0;idx!=state.length;++idx)" +
																"{" +
																	"if(state[idx][1]) jQuery(state[idx][0]).css('background-color','navy').css('color','white'); else jQuery(state[idx][0]).css('background-color','white').css('color','black');" +
																"}" +
															"}," +
															"RgbToHex: function(srgb)" +
															"{" +
																"var rgbvals=/rgb\\((.+),(.+),(.+)\\)/i.exec(srgb);" +
																"if(rgbvals!=null && rgbvals.length!=0)" +
																"{" +
																	"var rval=parseInt(rgbvals[1]);" +
																	"var gval=parseInt(rgbvals[2]);" +
																	"var bval=parseInt(rgbvals[3]);" +
																	"return '#'+(rval.toString(16)+gval.toString(16)+bval.toString(16)).toUpperCase();" +
																"}" +
																" else" +
																	" return 'INVALID';" +
															"}" +
														"});" +
														"jQuery(document).keydown(function(e){if(e.which==17) PellaLor.SMTP.JavaScript.UI.MailboxEmailAddressListBox.ToggleCTRLState(true); else if(e.which==16) PellaLor.SMTP.JavaScript.UI.MailboxEmailAddressListBox.ToggleSHIFTState(true);});" +
														"jQuery(document).keyup(function(e){if(e.which==17) PellaLor.SMTP.JavaScript.UI.MailboxEmailAddressListBox.ToggleCTRLState(false); else if(e.which==16) PellaLor.SMTP.JavaScript.UI.MailboxEmailAddressListBox.ToggleSHIFTState(false);});" +
														"\n// -->\n" +
														"</script>");
			}
		}
		
		/// <summary>
		/// Called right before the code is written in the browser
		/// </summary>
		/// <param name="e">Event args</param>
		protected override void OnPreRender(EventArgs e)
		{
			// Rebuilds the markup and the hidden value from the parsed addresses on each render.
			base.OnPreRender(e);
			
			_pnlAddresses.Text = string.Empty;
			int Index = 0;

			StringBuilder hdnValueBuilder = new StringBuilder(512);

			// The primary is rendered first, so it is row 0 for the client-side index and range
			// logic.
			if(PrimarySMTPAddress != null)
			{
				// Div ids are ClientID plus a running index. The last argument tells the script
				// which hidden input to update, and the address is HTML-encoded for display.
				_pnlAddresses.Text = "<div id=\"" +
										this.ClientID + (Index++) + "\" onclick=\"javascript:" +
										"PellaLor.SMTP.JavaScript.UI.MailboxEmailAddressListBox.ToggleEmailAddress(jQuery(this)," + (SelectionMode == ListSelectionMode.Multiple ? "true" : "false") + ",'" + _hdnSelected.ClientID + "');" +
										"return false;\" style=\"background-color:white;cursor:pointer;\" addressType=\"1\">" +
											"<img src=\"img/bullet_square_green_10x10.png\" style=\"width:10px;height:10px;padding-left:1px;padding-right:5px;\">" +
											HttpUtility.HtmlEncode(PrimarySMTPAddress) +
										"</div>";
				// The addressType attribute and the type written here must agree, because the
				// script builds its match key from the attribute.
				hdnValueBuilder.Append(PrimarySMTPAddress + "¤1¤0;");
			}
			foreach(string smtpAddress in SecondarySMTPAddress)
			{
				_pnlAddresses.Text += "<div id=\"" +
										this.ClientID + (Index++) + "\" onclick=\"javascript:" +
										"PellaLor.SMTP.JavaScript.UI.MailboxEmailAddressListBox.ToggleEmailAddress(jQuery(this)," + (SelectionMode == ListSelectionMode.Multiple ? "true" : "false") + ",'" + _hdnSelected.ClientID + "');" +
										"return false;\" style=\"background-color:white;cursor:pointer;\" addressType=\"2\">" +
                                            "<img src=\"/img/tdot.gif\" style=\"width:10px;height:10px;padding-left:1px;padding-right:5px;\">" +
										    HttpUtility.HtmlEncode(smtpAddress) +
										"</div>";
				// Every entry is written with selected 0, so the rendered list starts with nothing
				// selected.
				hdnValueBuilder.Append(smtpAddress + "¤2¤0;");
			}

			// Replaces the posted value, so the selection read through Selections is only
			// available before this point in the request.
			_hdnSelected.Value = hdnValueBuilder.ToString();
		}
	}
}
