/*
 * Renders a row of tabs as an HTML table and turns a click into either a client-side redirect or a
 * server Click event. The tab definitions are a List of TabData kept in view state, so every
 * change reads that list, changes it and writes it back. The selected index, the query-string key
 * and the disabled flag are also mirrored in view state. OnPreRender builds the markup into a
 * string, which Render then writes. RaisePostBackEvent reads the posted tab index, which is a
 * position in the full list and not in the list of visible tabs.
 */
#region Imports

using System.Collections.Generic;
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization;

#endregion

namespace PellaLor.Common.Web.Controls {
	/// <summary>
	/// A tab menu control.
	/// </summary>
	public sealed class TabCtrl
		: Control, IPostBackEventHandler, INamingContainer
	{
		#region Inner classes

		/// <summary>
		/// Marked serializable because instances are stored inside view state.
		/// </summary>
		[Serializable()]
		private sealed class TabData: FastSerializableObject {
			private string _text;
			private string _url;
			private bool _enabled;
			private bool _visible;
			private bool _causesValidation;
			private string _validationGroup;

			public TabData(string text)
				: this(text, string.Empty, true, true, false, string.Empty)
			{
			}

			public TabData(string text, bool enabled)
				: this(text, string.Empty, enabled, true, false, string.Empty)
			{
			}

			public TabData(string text, string url)
				: this(text, url, true, true, false, string.Empty)
			{
			}

			public TabData(string text, string url, bool enabled)
				: this(text, url, enabled, true, false, string.Empty)
			{
			}

			public TabData(string text, string url, bool enabled, bool visible)
				: this(text, url, enabled, visible, false, string.Empty)
			{
			}

			public TabData(string text, string url, bool enabled, bool visible, bool causesValidation, string validationGroup) {
				_text = text;
				_url = url;
				_enabled = enabled;
				_visible = visible;
				_causesValidation = causesValidation;
				_validationGroup = validationGroup;
			}

			/// <summary>
			/// Runtime serialization constructor; its body sets no fields, so anything restored
			/// comes through the base constructor.
			/// </summary>
			private TabData(
				System.Runtime.Serialization.SerializationInfo info,
				System.Runtime.Serialization.StreamingContext context)
				: base(info, context)
			{
			}

			public bool CausesValidation {
				get {
					return _causesValidation;
				}

				set {
					_causesValidation = value;
				}
			}

			public string ValidationGroup {
				get {
					return _validationGroup;
				}

				set {
					_validationGroup = value;
				}
			}

			public string Text {
				get {
					return _text;
				}

				set {
					_text = value;
				}
			}

			public string Url {
				get {
					return _url;
				}

				set {
					_url = value;
				}
			}

			public bool Enabled {
				get {
					return _enabled;
				}

				set {
					_enabled = value;
				}
			}

			public bool Visible {
				get {
					return _visible;
				}

				set {
					_visible = value;
				}
			}

			/// <summary>
			/// Fields are written in a fixed order (enabled, visible, url, text, causesValidation,
			/// validationGroup). DeserializeObjectData must read them in exactly that order, or the
			/// values land in the wrong fields.
			/// </summary>
			public override void SerializeObjectData(SerializationWriter writer) {
				writer.Write(_enabled);
				writer.Write(_visible);
				writer.Write(_url);
				writer.Write(_text);
				writer.Write(_causesValidation);
				writer.Write(_validationGroup);
			}

			public override void DeserializeObjectData(SerializationReader reader) {
				_enabled = reader.ReadBoolean();
				_visible = reader.ReadBoolean();
				_url = reader.ReadString();
				_text = reader.ReadString();
				_causesValidation = reader.ReadBoolean();
				_validationGroup = reader.ReadString();
			}
		}

		/// <summary>
		/// Tab event arguments.
		/// </summary>
		public sealed class TabCtrlEventArgs: EventArgs {
			private readonly string _tabID = string.Empty;
			private readonly int _index = int.MinValue;

			/// <summary>
			/// Constructor.
			/// </summary>
			/// <param name="tabID">tabID.</param>
			/// <param name="index">Index.</param>
			public TabCtrlEventArgs(string tabID, int index) {
				_tabID = tabID;
				_index = index;
			}

			/// <summary>
			/// Gets the TabID.
			/// </summary>
			public string TabID {
				get {
					return _tabID;
				}
			}

			/// <summary>
			/// Gets the index.
			/// </summary>
			public int Index {
				get {
					return _index;
				}
			}
		}

		/// <summary>
		/// Tab event handler.
		/// </summary>
		public delegate void TabCtrlEventHandler(object sender, TabCtrlEventArgs e);

		#endregion

		#region Public members

		/// <summary>
		/// Click event.
		/// </summary>
		public event TabCtrlEventHandler Click;

		/// <summary>
		/// Constructor.
		/// </summary>
		public TabCtrl() {
			EnableViewState = true;
		}

		/// <summary>
		/// Clears the tab data and all event handlers.
		/// </summary>
		public void Clear() {
			TabContainer.Clear();
			Delegate[] td = null;
			// Removing every delegate in the invocation list detaches all subscribers from Click.
			if (Click != null) {
				if ((td = Click.GetInvocationList()) != null) {
					for (int i = 0, l = td.Length; i != l; ++i) {
						Click -= (TabCtrlEventHandler)td[i];
					}
				}
			}
		}

		/// <summary>
		/// Inserts the specified tab.
		/// </summary>
		/// <param name="text">Text of the tab menu item, which is displayed to the user.</param>
		/// <param name="url">Optional URL to navigate to.</param>
		/// <param name="index">Index to insert to.</param>
		public void InsertTab(string text, string url, int index) {
			// The index goes to List.Insert, so a value below zero or above Count throws
			// ArgumentOutOfRangeException.
			AddTab(new TabData(text, url), index);
		}

		/// <summary>
		/// Adds the specified tab.
		/// </summary>
		/// <param name="text">Text of the tab menu item, which is displayed to the user.</param>
		/// <param name="url">Optional URL to navigate to.</param>
		public void AddTab(string text, string url) {
			// int.MinValue is the marker that tells the private AddTab to append instead of
			// insert.
			AddTab(new TabData(text, url), int.MinValue);
		}

		/// <summary>
		/// Adds the specified tab.
		/// </summary>
		/// <param name="text">Text of the tab menu item, which is displayed to the user.</param>
		public void AddTab(string text) {
			AddTab(new TabData(text), int.MinValue);
		}

		/// <summary>
		/// Adds the specified tab.
		/// </summary>
		/// <param name="text">Text of the tab menu item, which is displayed to the user.</param>
		/// <param name="causesValidation">Causes validation.</param>
		/// <param name="validationGroup">Validation group.</param>
		public void AddTab(string text, bool causesValidation, string validationGroup) {
			AddTab(new TabData(text, string.Empty, true, true, causesValidation, validationGroup),
				int.MinValue);
		}

		/// <summary>
		/// Displays or hides a tab.
		/// </summary>
		/// <param name="idx">Index.</param>
		/// <param name="visible">Should it be visible or not.</param>
		public void TabVisibleState(int idx, bool visible) {
			// Read, change and write back: the getter may return a new list that isn't stored yet,
			// so the assignment is what saves it. If there are no tabs, c[idx] throws.
			List<TabData> c = TabContainer;
			c[idx].Visible = visible;
			TabContainer = c;
		}

		/// <summary>
		/// Enable or disable a tab.
		/// </summary>
		/// <param name="idx">Index.</param>
		/// <param name="enabled">Should it be enabled or not.</param>
		public void TabEnabledState(int idx, bool enabled) {
			List<TabData> c = TabContainer;
			c[idx].Enabled = enabled;
			TabContainer = c;
		}
		#endregion

		#region Public properties

		/// <summary>
		/// Gets the number of tabs.
		/// </summary>
		public int Count {
			get {
				return TabContainer.Count;
			}
		}

		/// <summary>
		/// Gets or sets the selected tab index.
		/// </summary>
		public int SelectedIndex {
			get {
				object o = ViewState["SelectedIndex"];
				if (o != null) {
					// A value in view state takes priority over the query string.
					_selectedIndex = Convert.ToInt32(o);
				} else if (Page != null) {
					// For example, with the default key, "?tabID=2" selects the tab at index 2. A
					// value that isn't numeric makes Convert.ToInt32 throw FormatException.
					string qs = Page.Request.QueryString[QueryStringIdentifyer];
					o = qs;
					if (qs != null) {
						// Goes through the setter so the value is stored in view state and later
						// reads skip the query string.
						SelectedIndex = Convert.ToInt32(o);
					}
				}
				// If neither source has a value, this returns the field as it stands, which starts
				// at 0.
				return _selectedIndex;
			}

			set {
				ViewState["SelectedIndex"] = _selectedIndex = value;
			}
		}

		/// <summary>
		/// Gets the selected element's text.
		/// </summary>
		public string SelectedText {
			get {
				// Throws if the selected index is outside the tab list, including when there are
				// no tabs.
				return TabContainer[SelectedIndex].Text;
			}
		}

		/// <summary>
		/// Gets or sets the tab name which is inside the query string.
		/// </summary>
		public string QueryStringIdentifyer {
			get {
				// Falls back to the field, which defaults to "tabID" until a value is set.
				string queryID = ViewState["QueryStringIdentifyer"] as string;
				if (queryID != null) {
					_queryStringIdentifyer = queryID;
				}
				return _queryStringIdentifyer;
			}

			set {
				ViewState["QueryStringIdentifyer"] = _queryStringIdentifyer = value;
			}
		}

		/// <summary>
		/// Gets or sets the enabled state of the tabs.
		/// </summary>
		public bool Enabled {
			get {
				// The flag is stored inverted under "Disabled", so a missing entry means enabled.
				object o = ViewState["Disabled"];
				if (o != null) {
					_disabled = Convert.ToBoolean(o);
				}
				return !_disabled;
			}

			set {
				_disabled = !value;
				ViewState["Disabled"] = _disabled;
			}
		}
		#endregion

		#region Private members

		private List<TabData> TabContainer {
			get {
				object o = ViewState["TabData"];
				if (o == null) {
					// This new list is not saved to view state; callers must assign it back.
					return new List<TabData>();
				}
				return o as List<TabData>;
			}

			set {
				ViewState["TabData"] = value;
			}
		}

		private bool _disabled;
		private int _selectedIndex;

		private string _output = string.Empty;
		private string _queryStringIdentifyer = "tabID";

		private void AddTab(TabData tab, int index) {
			List<TabData> c = TabContainer;
			// int.MinValue appends the tab; any other value is used as an insert position.
			if (index == int.MinValue) {
				c.Add(tab);
			} else {
				c.Insert(index, tab);
			}
			TabContainer = c;
		}

		private void Page_Load(object sender, EventArgs e) {
			// Copies the values restored from view state into the fields during Load.
			// RaisePostBackEvent reads _disabled directly, and postback events are raised after
			// Load.
			_disabled = !Enabled;
			_selectedIndex = SelectedIndex;
		}

		protected override void OnInit(EventArgs e) {
			// Load is subscribed before the base OnInit runs.
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent() {
			Load += Page_Load;
		}

		private string GetPostBackEventReference(TabData tab, string argument) {
			// Each tab's own validation settings go into the postback script. The argument is the
			// tab's index in the full list.
			PostBackOptions opt = new PostBackOptions(this);
			opt.PerformValidation = tab.CausesValidation;
			opt.ValidationGroup = tab.ValidationGroup;
			opt.Argument = argument;
			string s = ASPNetHelper.GetPostBackEventReference(Page, opt);
			// The double quotes are escaped because the script is placed inside a double-quoted
			// href attribute.
			return s.Replace("\"", "&quot;");
		}

		private static string EncodeUrlForScriptHref(string url) {
			// The URL is escaped for the single-quoted JavaScript literal, and % is doubled to %25
			// because the browser percent-decodes a javascript: URL before running it. For
			// example, "a%20b" is written as "a%2520b" and decodes back to "a%20b". The result is
			// then HTML-encoded for the attribute.
			string js = HttpUtility.JavaScriptStringEncode(url).Replace("%", "%25");
			return HttpUtility.HtmlAttributeEncode(js);
		}

		protected override void OnPreRender(EventArgs e) {
			base.OnPreRender(e);
			StringBuilder output = new StringBuilder(512);

			output.Append("<table cellspacing=\"0\" cellpadding=\"0\" class=\"tabMenu\"><tr>");
			// The selected index is resolved here, at render time, so a selection made during
			// event handling is shown.
			_selectedIndex = SelectedIndex;
			// Each visible tab is paired with its index in the full list. That index is used for
			// the selection check and the postback argument. Position i in this list decides which
			// edge images are drawn.
			List<Pair<int, TabData>> visible = new List<Pair<int, TabData>>();
			int i = 0;
			Pair<int, TabData> temp;
			foreach (TabData tab in TabContainer) {
				temp = new Pair<int, TabData>(i++, tab);
				if (tab.Visible) {
					visible.Add(temp);
				}
			}

			i = 0;
			Pair<int, TabData> pair;
			int l = visible.Count;
			for (; i != l; ++i) {
				pair = visible[i];
				if (pair.Second.Visible) {
					// A tab gets a link only if it is enabled or selected, and only while the
					// whole control is enabled. Otherwise it falls through to plain text.
					if (pair.Second.Enabled || pair.First == _selectedIndex) {
						if (!_disabled) {
							if (i == 0) {
								output.AppendFormat("<td {2}style=\"background-image:url('" + Configuration.WebResourcesPath + "web/img/tabbackground{1}.gif');white-space:nowrap;\"><img src=\"" + Configuration.WebResourcesPath + "web/img/{0}{1}.gif\" style=\"border-width:0px;border-style:none;vertical-align:text-top;\"/>",
									i == 0 ? "tabLeft" : "tabRightLeft",
									(pair.First == _selectedIndex ? "Selected" : string.Empty),
									(pair.First == _selectedIndex ? "class=\"tabMenuSelected\" " : string.Empty));
							} else {
								output.AppendFormat("<td {1}style=\"background-image:url('" + Configuration.WebResourcesPath + "web/img/tabbackground{0}.gif');white-space:nowrap;\">",
									pair.First == _selectedIndex ? "Selected" : string.Empty,
									pair.First == _selectedIndex ? "class=\"tabMenuSelected\" " : string.Empty);
							}
							// A tab with a URL redirects on the client through SfCJS and skips the
							// postback. A tab without a URL posts back to RaisePostBackEvent.
							if (pair.Second.Url.Length != 0) {
								output.AppendFormat("<a href=\"javascript:SfCJS.OnButtonClickWaitDialog(null);SfCJS.RedirectPage('{0}');\" style=\"vertical-align:-3px;\">{1}</a>", EncodeUrlForScriptHref(pair.Second.Url), HttpUtility.HtmlEncode(pair.Second.Text));
							} else {
								// The wait dialog is started only for tabs that don't validate.
								output.AppendFormat("<a href=\"javascript:{2}{0};\" style=\"vertical-align:-3px;\">{1}</a>", GetPostBackEventReference(pair.Second, Convert.ToString(pair.First)),
									HttpUtility.HtmlEncode(pair.Second.Text),
									pair.Second.CausesValidation ? string.Empty : "SfCJS.OnButtonClickWaitDialog(null);");
							}
							// The right edge image depends on the neighbours. For three visible
							// tabs with the middle one selected: the first tab ends in
							// tabRightLeftSelected, the second in tabRightSelectedLeft, and the
							// third in tabRight.
							if (pair.First == _selectedIndex) {
								output.AppendFormat("<img src=\"" + Configuration.WebResourcesPath + "web/img/{0}.gif\" style=\"border-width:0px;border-style:none;vertical-align:text-top;\"/></td>",
									i + 1 == l ? "tabRightSelected" : "tabRightSelectedLeft");
							} else if (i + 1 != l) {
								output.AppendFormat("<img src=\"" + Configuration.WebResourcesPath + "web/img/{0}.gif\" style=\"border-width:0px;border-style:none;vertical-align:text-top;\"/></td>",
									visible[i + 1].First == _selectedIndex ? "tabRightLeftSelected" : "tabRightLeft");
							} else {
								output.Append("<img src=\"" + Configuration.WebResourcesPath + "web/img/tabRight.gif\" style=\"border-width:0px;border-style:none;vertical-align:text-top;\"/></td>");
							}
							// Skips the plain-text rendering below.
							continue;
						}
					}
					// No hyperlink
					if (i == 0) {
						// The first tab keeps the left edge image even when it has no link.
						output.AppendFormat("<td style=\"background-image:url('" + Configuration.WebResourcesPath + "web/img/tabbackground.gif');cursor:text;\"\"><img src=\"" + Configuration.WebResourcesPath + "web/img/tabLeft.gif\" style=\"border-width:0px;border-style:none;vertical-align:text-top;\"/><span style=\"vertical-align:-3px;\">{0}</span>",
							HttpUtility.HtmlEncode(pair.Second.Text));
					} else {
						output.AppendFormat("<td style=\"background-image:url('" + Configuration.WebResourcesPath + "web/img/tabbackground.gif');cursor:text;\"><span style=\"vertical-align:-3px;\">{0}</span>",
							HttpUtility.HtmlEncode(pair.Second.Text));
					}
					// The edge image still marks the next tab if that one is selected.
					if (i + 1 != l) {
						output.AppendFormat("<img src=\"" + Configuration.WebResourcesPath + "web/img/{0}.gif\" style=\"border-width:0px;border-style:none;vertical-align:text-top;\"/></td>",
							visible[i + 1].First == _selectedIndex ? "tabRightLeftSelected" : "tabRightLeft");
					} else {
						output.Append("<img src=\"" + Configuration.WebResourcesPath + "web/img/tabRight.gif\" style=\"border-width:0px;border-style:none;vertical-align:text-top;\"/></td>");
					}
				}
			}

			output.Append("</tr></table>");
			// The markup is cached so Render can write it, because it is built after event
			// handling but before rendering.
			_output = output.ToString();
		}

		protected override void Render(HtmlTextWriter output) {
			// Any base output comes first, followed by the tab table.
			base.Render(output);
			output.Write(_output);
		}
		#endregion

		#region IPostBackEventHandler Members

		/// <summary>
		/// Method for raising the postback event.
		/// </summary>
		/// <param name="eventArgument">Event argument.</param>
		public void RaisePostBackEvent(string eventArgument) {
			// The index is read from the posted __EVENTARGUMENT field, which carries the argument
			// set in GetPostBackEventReference.
			string value = Page.Request.Form["__EVENTARGUMENT"];
			if (!_disabled) {
				// The selection is stored before the redirect or event, so a Click handler already
				// sees the new SelectedIndex.
				int index = SelectedIndex = Convert.ToInt32(value);
				List<TabData> c = TabContainer;
				if (c[SelectedIndex].Url.Length != 0) {
					Page.Response.Buffer = true;
					// Passing false means Redirect doesn't end the response itself; the End call
					// after it stops further output.
					Page.Response.Redirect(c[index].Url, false);
					Page.Response.End();
				} else {
					if (Click != null) {
						// TabID receives the raw posted string, such as "2", not a name.
						Click(this, new TabCtrlEventArgs(value, SelectedIndex));
					}
				}
			}
		}
		#endregion
	}
}
