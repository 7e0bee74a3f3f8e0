/*
 * A tab strip that builds its whole HTML table as a string in OnPreRender, and Render then writes
 * it out. The tab list is saved to view state under "TabData" and reloaded in Load on postback, so
 * tabs added on first load persist. On a postback, Load replaces the list with the saved copy.
 * Each enabled tab's link posts back with its index. RaisePostBackEvent then selects that tab and
 * either redirects to its URL or raises Click with the index. SelectedIndex and the inverted
 * Enabled flag are also kept in view state.
 */
namespace PellaLor.Enterprise.Administration.Controls 
{
    using System;
    using System.Text;
    using System.Data.SqlClient;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.Collections;
	using System.Runtime.CompilerServices;

	using PellaLor.Enterprise.Web.Controls;

    /// <summary>
    ///    Tab menu control.
    /// </summary>
    public class TabCtrl : System.Web.UI.WebControls.WebControl, IPostBackEventHandler, INamingContainer
    {
		[Serializable()]
		public delegate void TabCtrlEventHandler(object sender, TabCtrlEventArgs e);

		public event System.EventHandler Click;

        //-------------------------------------------------------------------------
        // private
        //-------------------------------------------------------------------------
		
		[System.Serializable]
        private class TabData
        {
			private string _text;
			private string _url;
			private bool _enabled;

			public TabData(string text)
			{
				_text = text;
				_url = "";
				_enabled = true;
			}
			public TabData(string text, bool enabled)
			{
				_text = text;
				_url = "";
				_enabled = enabled;
			}
			public TabData(string text, string url)
			{
				_text = text;
				_url = url;
				_enabled = true;
			}
			public TabData(string text, string url, bool enabled)
			{
				_text = text;
				_url = url;
				_enabled = enabled;
			}
			
			public string Text
			{
				get
				{
					return _text;
				}
				set
				{
					_text = value;
				}
			}
			public string Url
			{
				get
				{
					return _url;
				}
				set
				{
					_url = value;
				}
			}
			public bool Enabled
			{
				get
				{
					return _enabled;
				}
				set
				{
					_enabled = value;
				}
			}
		}

		public class TabCtrlEventArgs : System.EventArgs
		{
			private string _tabID = "";
			
			public TabCtrlEventArgs(string tabID)
			{
				_tabID= tabID;
			}

			public string TabID
			{
				get{return this._tabID;}
			}
		}

		private System.Collections.ArrayList _tabs = new System.Collections.ArrayList();
        private string _output = "";
		private bool _disabled = false;
		private int _selectedIndex = 0;

	

		//=================================================================================
        //------------------------------------------
        // public

		public TabCtrl()
		{
			EnableViewState = true;
		}

        public int SelectedIndex
        {
			get
			{
				// View state wins over the field, so a value restored from a postback is returned
				// even if the field still holds the default 0.
				object o = ViewState["SelectedIndex"];
				if (null != o)
					_selectedIndex = Convert.ToInt32(o);
				return _selectedIndex;
			}
			set
			{
				_selectedIndex = value;
				ViewState["SelectedIndex"] = _selectedIndex;
			}
        }

		public override bool Enabled
		{
			get
			{
				// The state is stored inverted as "Disabled", so an unset entry means enabled.
				object o = ViewState["Disabled"];
				if (null != o)
					_disabled = Convert.ToBoolean(o);
				return !_disabled;
			}
			set
			{
				_disabled = ! value;
				ViewState["Disabled"] = _disabled;
				base.Enabled = !_disabled;
			}
		}

        public void AddTab(string text, string url)
        {
			_tabs.Add(new TabData(text, url));
        }

        public void AddTab(string text)
        {
			_tabs.Add(new TabData(text));
        }

        public void TabEnabledState(int idx, bool enabled)
        {
			((TabData)_tabs[idx]).Enabled = enabled;
        }
		//
		// sets the page up
		private void Page_Load(object sender, EventArgs e)
		{
			// Copies the view-state-backed flag into the field used by OnPreRender and
			// RaisePostBackEvent.
			_disabled = ! Enabled;

			if(Page.IsPostBack)							// on post back getback previous settings
			{
				// On postback the tabs come only from view state, and a missing entry leaves the
				// strip empty.
				_tabs = ViewState["TabData"] as ArrayList;
				if (null == _tabs)
					_tabs = new System.Collections.ArrayList();

				_selectedIndex = SelectedIndex;
			}


		}

		//=================================================================================
        //------------------------------------------
        // protected

        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {    
            this.Load += new System.EventHandler(this.Page_Load);
        }
		//
		// build the control data before rendering
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			StringBuilder html = new StringBuilder();

			html.Append("<table border=\"0\" cellspacing=\"0\" cellpadding=\"0\" class=\"tabMenu\">");
			html.Append("<tr>");

			int total = _tabs.Count;
			for (int i = 0;i < total; i++)
			{
				TabData td = (TabData)_tabs[i];
				// Disabled tabs, and every tab when the whole control is disabled, are drawn as
				// plain text with no postback link.
				if (td.Enabled && !_disabled)				// enabled tabs have different look and feel
				{
					if (0 == i)
					{
						html.AppendFormat("<td bgcolor=\"{0}\" nowrap=\"true\"><img src=\"images/{1}{2}.gif\" border=\"0\" align=\"absmiddle\">",
							i == _selectedIndex ? "#5B7FA3" : "#ADBFD1",
							i == 0 ? "tabLeft" : "tabRightLeft",
							i == _selectedIndex ? "Selected" : "");
					}
					else
					{
						html.AppendFormat("<td bgcolor=\"{0}\" nowrap=\"true\">", i == _selectedIndex ? "#5B7FA3" : "#ADBFD1");
					}
					html.AppendFormat("<a href=\"javascript:OnButtonClickWaitDialog(null);{0};\">{1}</a>", PellaLor.Enterprise.Web.Controls.ASPNetHelper.GetPostBackEventReference(Page, this, Convert.ToString(i)), td.Text);
					// The right-edge image names the join with the next tab. Example with three
					// tabs and index 1 selected: tab 0 gets tabLeft and then tabRightLeftSelected,
					// tab 1 gets tabRightSelectedLeft, and the last tab gets tabRight.
					if (i == _selectedIndex)
					{
						html.AppendFormat("<img src=\"images/{0}.gif\" border=\"0\" align=\"absmiddle\"></td>", 
							i + 1 == total ? "tabRightSelected" : "tabRightSelectedLeft");
					}
					else if (i + 1 != total)
					{
						html.AppendFormat("<img src=\"images/{0}.gif\" border=\"0\" align=\"absmiddle\"></td>", 
							i + 1 == _selectedIndex ? "tabRightLeftSelected" : "tabRightLeft");
					}
					else
					{
						html.Append("<img src=\"images/tabRight.gif\" border=\"0\" align=\"absmiddle\"></td>");
					}
				}
				else										// there are disabled tabs just too
				{
					if (0 == i)
					{
						html.AppendFormat("<td bgcolor=\"#ADBFD1\" style=\"cursor:text;\"><img src=\"images/{0}.gif\" border=\"0\" align=\"absmiddle\">{1}",
							i == 0 ? "tabLeft" : "tabRightLeft",
							td.Text);
					}
					else
					{
						html.AppendFormat("<td bgcolor=\"#ADBFD1\" style=\"cursor:text;\">{0}", td.Text);
					}
					if (i + 1 != total)
					{
						html.AppendFormat("<img src=\"images/{0}.gif\" border=\"0\" align=\"absmiddle\"></td>", 
							i + 1 == _selectedIndex ? "tabRightLeftSelected" : "tabRightLeft");
					}
					else
					{
						html.Append("<img src=\"images/tabRight.gif\" border=\"0\" align=\"absmiddle\"></td>");
					}
				}
			}

			html.Append("</tr></table>");

            this._output = html.ToString();

			// save the data for post back
			ViewState["TabData"] = _tabs;
		}

        protected override void Render(HtmlTextWriter output)
        {
            output.Write(this._output);
        }

        #region Event

		public void RaisePostBackEvent(string eventArgument)
		{
			// The tab index is read from the posted __EVENTARGUMENT form field and converted to an
			// int, so a non-numeric value throws.
			string tabID = Page.Request.Form["__EVENTARGUMENT"];
			if (! _disabled)
			{
				SelectedIndex = Convert.ToInt32(tabID);
				if (((TabData)_tabs[SelectedIndex]).Url.Length > 0)
				{
					// The redirect does not end the response itself, so Response.End follows to
					// stop further page processing once the redirect is set.
					Page.Response.Redirect(((TabData)_tabs[SelectedIndex]).Url, false);
					Page.Response.End();
				}
				else
				{
					if (Click != null)
						Click(this, new TabCtrlEventArgs(tabID));
				}
			}
		}

        #endregion
    }
}
