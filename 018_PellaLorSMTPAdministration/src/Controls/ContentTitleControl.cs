/*
 * Renders a page header as a one-row table, with the title in the first cell and help text in the
 * second. Child controls are built in OnInit, where the literal gets an HTML template with {0} and
 * {1} placeholders. When the page supplies guides, OnInit also collects a list of guide link
 * lines. The page must then call Initialize, which stores the title, help ID and language and
 * fills the placeholders in the literal's text.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Net.Http;
using System.Text;
using PellaLor.Common.Web.Controls;
using System.Collections.Generic;

namespace PellaLor.SMTP.Administration.Controls
{
	public sealed class ContentTitleControl
		: Control
	{
		private const string DEFAULT_TARGET = "_sfhelp";
		private const string GUIDE_IDENTIFIER = "guideguid";
		private const string LINK = "<a href=\"{0}\" class=\"GuideMenuLink\">{1}</a>";
		private const string GUIDE_STARTS_ON_DIFF_PAGE = " (Starts on another page)";
		private const int ADDITIONAL_HELP_MENU_LINES = 5;
		private const bool SHOW_HELP = false;


		private string _title;
		private bool _showGuideMenu;
		private int _helpID;
		private int _languageID;
		private LiteralControl _litGuideMenu;
		private List<string> _helpLines;


		public ContentTitleControl()
		{
			_title = string.Empty;
			_helpID = int.MinValue;
			_languageID = 2057;  // UK
		}


		public string Title
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return _title;
			}
		}


		public int HelpID
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return _helpID;
			}
		}


		public int LanguageID
		{
			[System.Diagnostics.DebuggerStepThrough]
			set
			{
				_languageID = value;
			}
		}


		public string Target
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return DEFAULT_TARGET;
			}
		}


		public string HelpUrl
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return string.Empty;
			}
		}


		/// <summary>
		/// Call this once per control. The literal's text is formatted in place, so its
		/// placeholders are consumed and a later call cannot set a new title.
		/// </summary>
		public void Initialize(string title, int helpID, int languageID)
		{
			_title = title;
			_helpID = helpID;
			_languageID = languageID;

			// Makes sure _litGuideMenu exists even if OnInit has not run yet.
			this.EnsureChildControls();

            string helpUrl = HelpUrl;


            StringBuilder helpText = new StringBuilder(512);
            // A rule and a help link are appended to the guide lines only when a help URL exists.
            // HelpUrl returns an empty string, so this branch does not run.
            if (helpUrl.Length != 0)
            {
                if (_helpLines == null)
                {
                    _helpLines = new List<string>(2);
                }

                _helpLines.Add("<hr class=\"GuideMenuHr\"/>");
                _helpLines.Add("<a href=\"" + helpUrl + "\" target=\"" + this.Target + "\" class=\"GuideMenuLink\">" + PellaLor.Common.Resources.Text.CommonPhrases.GetText(_languageID, 31) + "</a>");
            }


            _litGuideMenu.Text = string.Format(_litGuideMenu.Text, this._title, helpText);
		}


		/// <summary>
		/// Building the children in OnInit puts the template in place before the page's load
		/// handler calls Initialize.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			this.EnsureChildControls();
		}


		protected override void CreateChildControls()
		{
			base.CreateChildControls();
			_litGuideMenu = new LiteralControl(
				"<table cellspacing=\"0\" cellpadding=\"0\" style=\"border-style:none;width:100%;\">"
				+ "<tr>"
				+ "<td class=\"WorkSpaceHeaderTxt\">{0}</td>"
				+ "<td style=\"width:100px;\">{1}</td>"
				+ "</tr>"
				+ "</table>");
            
			// Guide links are gathered only when the page implements IGuideProvider and lists at
			// least one guide.
			if (this.Page is PellaLor.Common.Web.Controls.IGuideProvider)
			{
				// Cuts the request URL, without its query, at its last slash to get the page's
				// directory. Both guide link forms start from this path.
				string controlPath = Page.Request.Url.GetLeftPart(UriPartial.Path).Substring(0, Page.Request.Url.GetLeftPart(UriPartial.Path).LastIndexOf("/"));
				IGuideProvider guideService = (this.Page as PellaLor.Common.Web.Controls.IGuideProvider);

				int noOfGuides = guideService.GuideList.Length;
				if (noOfGuides != 0)
				{
					QueryString queryString;
					QueryString rawQueryString = new QueryString(Page);
					// Strips any guide parameter from the current query, so each same-page link
					// carries only the GUID set for that guide.
					rawQueryString.RemoveParameter(GUIDE_IDENTIFIER);

					// The capacity covers one heading, one rule and one line per guide, with spare
					// room for the help lines that Initialize may add.
					_helpLines = new List<string>(noOfGuides+ADDITIONAL_HELP_MENU_LINES);
					if (noOfGuides == 1)
					{
						_helpLines.Add("Guide");
					}
					else
					{
						_helpLines.Add("Guides");
					}
					_helpLines.Add("<hr class=\"GuideMenuHr\"/>");

					for (int i = 0; i != noOfGuides; ++i)
					{
						PellaLor.Common.Datatypes.Triplet<Guid, string, string> guide = guideService.GuideList[i];
						queryString = rawQueryString;
						// A guide without a page name links to this page's directory plus the
						// current query with its GUID added. Otherwise it links to the named page
						// in the same directory, e.g. dir/Other.aspx?guideguid=<guid>, and its
						// label says it starts on another page.
						if (string.IsNullOrEmpty(guide.Third))
						{
							queryString.SetParameter(GUIDE_IDENTIFIER, guide.First.ToString());
							_helpLines.Add(string.Format(LINK, controlPath + queryString.All, guide.Second));
						}
						else
						{
							_helpLines.Add(string.Format(LINK, string.Format("{0}/{1}?{2}={3}", controlPath, guide.Third, GUIDE_IDENTIFIER, guide.First.ToString()), guide.Second + GUIDE_STARTS_ON_DIFF_PAGE));
						}
					}
				}
			}
			this.Controls.Add(_litGuideMenu);
		}
	}
}
