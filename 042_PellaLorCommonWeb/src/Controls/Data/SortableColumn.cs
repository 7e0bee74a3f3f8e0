/*
 * Builds data-grid template columns whose header is a clickable text link or image button followed
 * by a hidden sort-indicator link. The factory methods create the header template and register the
 * new column in a caller-supplied dictionary keyed by its sort column name. Clicking the link, the
 * image button or the indicator calls the handler delegate with that name. Once the header has
 * been instantiated, SetSortImage reveals the indicator with an ascending or descending arrow and
 * localized alt text.
 */
using System.Collections.Generic;
using System.Security.Principal;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Resources.Text;


namespace PellaLor.Common.Web.Controls.Data
{
    public sealed class SortableColumn : TemplateColumn
    {
        private bool _defaultSortColumn;

        private sealed class SortLinkButton : LinkButton
        {
            private bool _ascending = true;
            /// <summary>
            /// Default language passed to CommonPhrases for the alt text until LanguageID is set.
            /// </summary>
            private int _languageID = 2057;
            private readonly string _headerText = string.Empty;

            public SortLinkButton(string headerText)
            {
                _headerText = headerText;
            }

            public bool Ascending
            {
                get { return _ascending; }
                set { _ascending = value; }
            }

            public int LanguageID
            {
                get { return _languageID; }
                set { _languageID = value; }
            }

            /// <summary>
            /// The text is built here rather than in the constructor, so Ascending and LanguageID
            /// values set after creation still decide the arrow image and alt text.
            /// </summary>
            protected override void OnPreRender(System.EventArgs e)
            {
                string sortAscSolutionImage = ASPNetHelper.GetSolutionWebImage("sort_asc.png");
                string sortDescSolutionImage = ASPNetHelper.GetSolutionWebImage("sort_desc.png");

                if (!string.IsNullOrEmpty(_headerText))
                {
                    // With header text the output is, for example, "Name&nbsp;<img
                    // src=\"...sort_asc.png\" alt=\"...\" />", so the header name sits before the
                    // arrow. With no header text only the image is rendered.
                    Text = string.Format("{2}&nbsp;<img src=\"{0}\" alt=\"{1}\" />",
                                             _ascending ? sortAscSolutionImage : sortDescSolutionImage,
                                             _ascending ? CommonPhrases.GetText(_languageID, GeneralTextID.SortAscending) : CommonPhrases.GetText(_languageID, GeneralTextID.SortDescending),
                                             _headerText);
                }
                else
                {
                    Text = string.Format("<img src=\"{0}\" alt=\"{1}\" />",
                                             _ascending ? sortAscSolutionImage : sortDescSolutionImage,
                                             _ascending ? CommonPhrases.GetText(_languageID, GeneralTextID.SortAscending) : CommonPhrases.GetText(_languageID, GeneralTextID.SortDescending));
                }
                base.OnPreRender(e);
            }
        }

        /// <summary>
        /// Shared header logic: subclasses supply the main clickable control through CreateControl,
        /// and this base class adds the sort indicator and routes clicks to the handler.
        /// </summary>
        private abstract class SortableHeaderTemplate : ITemplate
        {
            protected readonly string _headerText;
            internal readonly string SortByColumnName;
            private readonly ExDataGrid.SortColumnEventHandler _handler;
            private SortLinkButton _btnSortImage;
            private readonly int _languageID;

            protected abstract Control CreateControl();

            protected SortableHeaderTemplate(string headerText, string sortByColumnName, ExDataGrid.SortColumnEventHandler handler, int languageID)
            {
                _headerText = headerText;
                SortByColumnName = sortByColumnName;
                _handler = handler;
                _languageID = languageID;
            }

            public void InstantiateIn(Control container)
            {
                // A new indicator button is created on each instantiation, and the field keeps
                // only the latest one, which SetSortImage then changes.
                _btnSortImage = new SortLinkButton(_headerText);
                _btnSortImage.Click += btn_Click;
                _btnSortImage.CssClass = "HeaderSortLink";
                // Stays hidden until SetSortImage is called, so only the active sort column shows
                // an arrow.
                _btnSortImage.Visible = false;
                _btnSortImage.LanguageID = _languageID;

                // The main control is added before the indicator, so the arrow renders after it in
                // the header cell.
                container.Controls.Add(CreateControl());
                container.Controls.Add(_btnSortImage);
            }

            protected void btn_Click(object sender, System.EventArgs e)
            {
                // Only the sort column name is passed on. The delegate receives no information
                // about which control was clicked or which direction is shown.
                _handler(SortByColumnName);
            }

            /// <summary>
            /// Precondition: InstantiateIn must already have run, because _btnSortImage is assigned
            /// only there.
            /// </summary>
            internal virtual void SetSortImage(bool ascending)
            {
                _btnSortImage.Visible = true;
                _btnSortImage.Ascending = ascending;
            }
        }

        private sealed class SortableImageHeaderTemplate : SortableHeaderTemplate
        {
            private readonly string _imageUrl;
            private ImageButton _btnImg;

            public SortableImageHeaderTemplate(string imageUrl, string headerText, string sortByColumnName, ExDataGrid.SortColumnEventHandler handler, int languageID)
                : base(headerText, sortByColumnName, handler, languageID)
            {
                _imageUrl = imageUrl;
            }

            protected override Control CreateControl()
            {
                _btnImg = new ImageButton();
                _btnImg.ImageUrl = _imageUrl;
                // The header text becomes the image's alternate text. This variant does not
                // override SetSortImage, so the image stays visible next to the arrow.
                _btnImg.AlternateText = _headerText;
                _btnImg.Click += btn_Click;
                _btnImg.CssClass = "pngFix";

                return _btnImg;
            }
        }

        private sealed class SortableTextHeaderTemplate : SortableHeaderTemplate
        {
            private LinkButton _btn;

            public SortableTextHeaderTemplate(string headerText, string sortByColumnName, ExDataGrid.SortColumnEventHandler handler, int languageID)
                : base(headerText, sortByColumnName, handler, languageID)
            {
            }

            protected override Control CreateControl()
            {
                _btn = new LinkButton();
                _btn.Text = _headerText;
                _btn.Click += btn_Click;
                _btn.CssClass = "HeaderSortLink";
                _btn.Visible = true;

                return _btn;
            }

            internal override void SetSortImage(bool ascending)
            {
                // The plain link is hidden because the indicator already renders the header text
                // before its arrow, which keeps the name from showing twice.
                _btn.Visible = false;
                base.SetSortImage(ascending);
            }
        }

        /// <summary>
        /// The column registers itself under its sort name. Dictionary.Add throws on a duplicate or
        /// null key, so sort names must be unique within one dictionary.
        /// </summary>
        private SortableColumn(SortableHeaderTemplate headerTemplate, Dictionary<string, SortableColumn> sortableColumnControlList)
        {
            HeaderTemplate = headerTemplate;
            sortableColumnControlList.Add(headerTemplate.SortByColumnName, this);
        }

        public bool DefaultSortColumn
        {
            get { return _defaultSortColumn; }
            set { _defaultSortColumn = value; }
        }

        /// <summary>
        /// Delegates to the header template, which the private constructor always sets to a
        /// SortableHeaderTemplate.
        /// </summary>
        public void SetSortImage(bool ascending)
        {
           ( HeaderTemplate as SortableHeaderTemplate).SetSortImage(ascending);
        }

        /// <summary>
        /// Creates a column whose header is a text link, and registers it through the constructor.
        /// </summary>
        public static SortableColumn CreateTextColumn(string headerText, string sortByColumnName, ExDataGrid.SortColumnEventHandler handler, Dictionary<string, SortableColumn> sortableColumnControlList, int languageID)
        {
            var sortableHeader = new SortableTextHeaderTemplate(headerText, sortByColumnName, handler, languageID);
            return new SortableColumn(sortableHeader, sortableColumnControlList);
        }

        public static SortableColumn CreateImageColumn(string imageUrl, string headerText, string sortByColumnName, ExDataGrid.SortColumnEventHandler handler, Dictionary<string, SortableColumn> sortableColumnControlList, int languageID)
        {
            var sortableHeader = new SortableImageHeaderTemplate(imageUrl, headerText, sortByColumnName, handler, languageID);
            return new SortableColumn(sortableHeader, sortableColumnControlList);
        }
    }
}
