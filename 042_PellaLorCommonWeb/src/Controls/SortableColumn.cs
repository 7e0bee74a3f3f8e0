/*
 * Builds a DataGrid template column whose header is a clickable sort link. The constructor
 * installs a SortableHeaderTemplate and registers the column in a caller-supplied dictionary keyed
 * by sort column name. When the grid instantiates the header, the template adds two links: a
 * visible plain text link, and a hidden link that shows an ascending or descending arrow. A click
 * on either link passes the sort column name to the supplied handler. A later SetSortImage call
 * hides the plain link and reveals the arrow link, so it must come after InstantiateIn.
 */
using System;

using System.Collections.Generic;

using PellaLor.Common.Resources.Text;

using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace PellaLor.Common.Web.Controls
{
	public class SortableColumn : TemplateColumn
	{
		private bool _defaultSortColumn;
		public SortableColumn(string headerText, string sortByColumnName, Data.DataGrid.SortColumnEventHandler handler, Dictionary<string, SortableColumn> sortableColumnControlList, int languageID)
		{
			HeaderTemplate = new SortableHeaderTemplate(headerText, sortByColumnName, handler, languageID);
			// Dictionary.Add throws ArgumentException if another column has already registered the
			// same sort column name, so each sort column name may appear only once per dictionary.
			sortableColumnControlList.Add(sortByColumnName, this);
		}
		/// <summary>
		/// The value is only stored here; nothing in this class reads it.
		/// </summary>
		public bool DefaultSortColumn { get { return _defaultSortColumn; } set { _defaultSortColumn = value; } }
		public void SetSortImage(bool ascending)
		{
			(HeaderTemplate as SortableHeaderTemplate).SetSortImage(ascending);
		}

		public sealed class SortableHeaderTemplate : ITemplate
		{
			#region Sort Link Button Class
			private sealed class SortLinkButton : LinkButton
			{
				private bool _ascending = true;
				private int _languageID = 2057;
				private readonly string _headerText = string.Empty;
				public SortLinkButton(string headerText)
				{
					_headerText = headerText;
				}
				public bool Ascending { get { return _ascending; } set { _ascending = value; } }
				public int LanguageID { get { return _languageID; } set { _languageID = value; } }
				/// <summary>
				/// Text is built at PreRender rather than in the constructor, so Ascending and
				/// LanguageID values set after creation still choose the arrow image and the
				/// localized alt text. SetSortImage and InstantiateIn both set those values after
				/// creation.
				/// </summary>
				protected override void OnPreRender(EventArgs e)
				{
					Text = string.Format("{2}&nbsp;<img src=\"{0}\" alt=\"{1}\" />", _ascending ? "/images/sort_asc.png" : "/images/sort_desc.png", _ascending ? CommonPhrases.GetText(_languageID, 185) : CommonPhrases.GetText(_languageID, 186), _headerText);
					base.OnPreRender(e);
				}
			}
			#endregion
			private readonly Data.DataGrid.SortColumnEventHandler _handler;
			private readonly string _headerText = string.Empty;
			private readonly string _sortByColumnName = string.Empty;
			private LinkButton _btn;
			private SortLinkButton _ibtn;
			private readonly int _languageID;
			public SortableHeaderTemplate(string headerText, string sortByColumnName, Data.DataGrid.SortColumnEventHandler handler, int languageID)
			{
				_headerText = headerText;
				_sortByColumnName = sortByColumnName;
				_handler = handler;
				_languageID = languageID;
			}
			public void InstantiateIn(System.Web.UI.Control container)
			{
				// New buttons are created on every instantiation and replace the references held
				// in _btn and _ibtn, so SetSortImage affects only the most recently instantiated
				// header.
				_btn = new LinkButton();
				_btn.Text = _headerText;
				_btn.Click += new EventHandler(btn_Click);
				_btn.CssClass = "HeaderSortLink";
				_btn.Visible = true;
				_ibtn = new SortLinkButton(_headerText);
				_ibtn.Click += new EventHandler(btn_Click);
				_ibtn.CssClass = "HeaderSortLink";
				_ibtn.Visible = false;
				_ibtn.LanguageID = _languageID;
				// Add Buttons
				container.Controls.Add(_btn);
				container.Controls.Add(_ibtn);
			}
			private void btn_Click(object sender, EventArgs e)
			{
				_handler(_sortByColumnName);
			}
			/// <summary>
			/// InstantiateIn must run first, because _btn and _ibtn are only created there; before
			/// that this throws NullReferenceException.
			/// </summary>
			public void SetSortImage(bool ascending)
			{				
				_btn.Visible = false;
				_ibtn.Visible = true;
				_ibtn.Ascending = ascending;
			}
		}
	}
}
