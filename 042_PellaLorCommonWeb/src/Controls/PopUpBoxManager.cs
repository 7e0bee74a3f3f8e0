using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;
using PellaLor.Common.Resources;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Web.Controls
{
    /// <summary>
    /// Controls a manager of user informations popup boxes
    /// </summary>
    public sealed class PopUpBoxManager : JQueryUIControl
    {
        /// <summary>
        /// Default popup width in pixels
        /// </summary>
        public const int DEFAULT_POPUP_WIDTH_IN_PIXELS = 200;
        /// <summary>
        /// Default popup height in pixels
        /// </summary>
        public const int DEFAULT_POPUP_HEIGH_IN_PIXELS = 100;
        /// <summary>
        /// Height in pixels used to autodetect if the popup height should be calculated
        /// </summary>
        public const int POPUP_AUTODETECT_HEIGHT = 10000;



        /// <summary>
        /// Creates a new pop-up box
        /// </summary>
        /// <param name="id">The UID of the new pop-up box. This UID will also be used as preference 'id' CSS class (must be preceded by preference_)</param>
        /// <returns>Returns the created pop-up box</returns>
        public PopUpBox CreatePopUpBox(string id)
        {
            // Empty title and body, with a null icon, so no iconUrl is written to the client.
            // Width is the default, and height is the autodetect value.
            return CreatePopUpBox(id,string.Empty,string.Empty,null,false);
        }

        /// <summary>
        /// Creates a new pop-up box
        /// </summary>
        /// <param name="id">The UID of the new pop-up box. This UID will also be used as preference 'id' CSS class (must be preceded by preference_)</param>
        /// <param name="title">Defines the title of the pop-up box</param>
        /// <param name="body">Defines the body/message of the pop-up box</param>
        /// <param name="iconUrl">Defines an alternative icon for the pop-up box</param>
        /// <param name="sticky">If true, the pop-up box will not remove itself after a while</param>
        /// <returns>Returns the created pop-up box</returns>
        public PopUpBox CreatePopUpBox(string id,string title,string body,string iconUrl,bool sticky)
        {
            // POPUP_AUTODETECT_HEIGHT is passed as the height, so the client receives height:10000
            // rather than the 100px field default.
            return CreatePopUpBox(id,title,body,iconUrl,sticky,PopUpBoxManager.DEFAULT_POPUP_WIDTH_IN_PIXELS,PopUpBoxManager.POPUP_AUTODETECT_HEIGHT);
        }

        /// <summary>
        /// Creates a new pop-up box
        /// </summary>
        /// <param name="id">The UID of the new pop-up box. This UID will also be used as preference 'id' CSS class (must be preceded by preference_)</param>
        /// <param name="title">Defines the title of the pop-up box</param>
        /// <param name="body">Defines the body/message of the pop-up box</param>
        /// <param name="iconUrl">Defines an alternative icon for the pop-up box</param>
        /// <param name="sticky">If true, the pop-up box will not remove itself after a while</param>
        /// <param name="widthInPixels">Defines the width of the pop-up box. This value excludes 'padding' between the pop-up box and content.</param>
        /// <param name="heightInPixels">Defines the height of the pop-up box. This value excludes 'padding' between the pop-up box and content.</param>
        /// <returns>Returns the created pop-up box</returns>
        public PopUpBox CreatePopUpBox(string id, string title, string body, string iconUrl, bool sticky, int widthInPixels, int heightInPixels)
        {
            return CreatePopUpBox(id,title,body,iconUrl,sticky,Unit.Pixel(widthInPixels),Unit.Pixel(heightInPixels));
        }

        /// <summary>
        /// Creates a new pop-up box
        /// </summary>
        /// <param name="id">The UID of the new pop-up box. This UID will also be used as preference 'id' CSS class (must be preceded by preference_)</param>
        /// <param name="title">Defines the title of the pop-up box</param>
        /// <param name="body">Defines the body/message of the pop-up box</param>
        /// <param name="iconUrl">Defines an alternative icon for the pop-up box</param>
        /// <param name="sticky">If true, the pop-up box will not remove itself after a while</param>
        /// <param name="height">Defines the height of the pop-up box. This value excludes 'padding' between the pop-up box and content.</param>
        /// <param name="width">Defines the width of the pop-up box. This value excludes 'padding' between the pop-up box and content.</param>
        /// <returns>Returns the created pop-up box</returns>
        public PopUpBox CreatePopUpBox(string id, string title, string body, string iconUrl, bool sticky, Unit width, Unit height)
        {
            // The box uses the manager's LanguageID for its close text.
            PopUpBox popUpBox = new PopUpBox(LanguageID);
            popUpBox.ID             = id;
            popUpBox.Title          = title;
            popUpBox.Body           = body;
            popUpBox.IconUrl        = iconUrl;
            popUpBox.Sticky         = sticky;
            // Without view state, boxes exist only for the request that creates them; they must be
            // created again on each request to appear after a postback.
            popUpBox.EnableViewState= false;
            popUpBox.Width			= width;
            popUpBox.Height			= height;

            // Adding the box as a child lets GetPopUpBox find it and makes its OnPreRender run to
            // register its script.
            Controls.Add(popUpBox);
            
            return popUpBox;
        }

        /// <summary>
        /// Gets an existing popup box by its ID
        /// </summary>
        /// <param name="id">The id of the popup box to get</param>
        /// <returns>Returns an existing popup box (Null if the box with the specified ID don't exist)</returns>
        public PopUpBox GetPopUpBox(string id)
        {
            // Returns null when no box with this ID was created in this request, or when the
            // control found is not a PopUpBox.
            return FindControl(id) as PopUpBox;
        }


		/// <summary>
		/// Called by ASP.NET to handle event OnInit
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			// call base class method
			base.OnInit (e);

			// disable view state - it is needless for BasePageTemplate controls
			EnableViewState = false;
		}

		/// <summary>
		/// Adds initialization code and popup dialog script blocks to the web page
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			// call base class method
			// -----------------------------------------------------------------
			base.OnPreRender(e);
			
			
			// register the initialization script
			// -----------------------------------------------------------------
			if(Visible && ASPNetHelper.IsClientScriptBlockRegistered(Page,"PopUpInitialization")==false)
			{
				// Registered once per page, and only when the manager is visible. The 500 ms delay
				// after document ready lets the BuildPopUp calls from the ready handlers of the
				// boxes run before Initialize.
				string	script	=
	"<script type=\"text/javascript\">\n" +
	"<!--\n" +
	"jQuery(document).ready(function(){setTimeout('PellaLor.Common.JavaScript.UI.PopUpBox.Initialize();',500);});\n" +
	"// -->\n" +
	"</script>";	
				ASPNetHelper.RegisterClientScriptBlock(Page,"PopUpInitialization",script);
			}
		}


        /// <summary>
        /// Controls a pop-up box
        /// </summary>
        public sealed class PopUpBox : Control
        {
            private readonly int _languageID;
            private string _title               = string.Empty;
            private string _body                = string.Empty;
            private string _iconUrl;
            /// <summary>
            /// Field defaults of 200 by 100 pixels apply only when a box is built directly; the
            /// manager overloads pass their own sizes.
            /// </summary>
            private Unit _width                = Unit.Pixel(DEFAULT_POPUP_WIDTH_IN_PIXELS);
            private Unit _height               = Unit.Pixel(DEFAULT_POPUP_HEIGH_IN_PIXELS);
            private bool  _sticky;


            /// <summary>
            /// The parameterless path falls back to a fixed language ID.
            /// </summary>
            private PopUpBox():this(2057)
            {}

            /// <summary>
            /// Constructor
            /// </summary>
            public PopUpBox(int languageID)
            {
                _languageID = languageID;
            }

            /// <summary>
            /// The width of the pop-up box (excluding padding)
            /// </summary>
            public Unit Width
            {
                get
                {
                    return _width;
                }
                set
                {
                    _width = value;
                }
            }

            /// <summary>
            /// The height of the pop-up box (excluding padding)
            /// </summary>
            public Unit Height
            {
                get
                {
                    return _height;
                }
                set
                {
                    _height = value;
                }
            }

            /// <summary>
            /// The title of the pop-up box
            /// </summary>
            public string Title
            {
                get
                {
                    return _title;
                }
                set
                {
                    _title = value;
                }
            }

            /// <summary>
            /// The body of the pop-up box
            /// </summary>
            public string Body
            {
                get
                {
                    return _body;
                }
                set
                {
                    _body = value;
                }
            }

            /// <summary>
            /// The URL to and alternative icon to show at the pop-up box top left
            /// </summary>
            public string IconUrl
            {
                get
                {
                    return _iconUrl;
                }
                set
                {
                    _iconUrl = value;
                }
            }

            /// <summary>
            /// Determines if the popup should show an autoremove or sticky, that we be shown until user closes it
            /// </summary>
            public bool Sticky
            {
                get
                {
                    return _sticky;
                }
                set
                {
                    _sticky = value;
                }
            }

            /// <summary>
            /// Called by ASP.NET to handle event OnPrender
            /// </summary>
            protected override void OnPreRender(EventArgs e)
            {
                // call base class method
                base.OnPreRender (e);

                // only render if visible
                // -----------------------------------------------------------------
                if(Visible)
                {
                    // register initialization for pop-up box
                    // -----------------------------------------------------------------
                    string	script	=
                    "<script type=\"text/javascript\">\n" +
                    "<!--\n" +
                    "jQuery(document).ready(function(){PellaLor.Common.JavaScript.UI.PopUpBox.BuildPopUp('" + HttpUtility.JavaScriptStringEncode(this.ClientID) + "',{title:\"" + HttpUtility.JavaScriptStringEncode(Title) + "\",body:\"" + HttpUtility.JavaScriptStringEncode(Body) + "\",closeImg:\"" + HttpUtility.JavaScriptStringEncode(ASPNetHelper.GetSolutionWebImage("popupclose.gif")) + "\",closeText:\"" + HttpUtility.JavaScriptStringEncode(CommonPhrases.GetText(_languageID,CommonPhrases.Close)) + "\"" + (IconUrl == null ? "" : ",iconUrl:'"+HttpUtility.JavaScriptStringEncode(IconUrl)+"'") + ",sticky:" + (Sticky ? "true" : "false") + ",width:" + Width.Value + ",height:" + Height.Value + "});});\n" +
                    "// -->\n" +
                    "</script>";
                    // The key includes ClientID, so each visible box registers one block. All
                    // strings are JavaScript-encoded so that quotes in the title or body cannot
                    // end the literal. Only Width.Value and Height.Value are sent, and the unit
                    // type is dropped, so Unit.Percentage(50) reaches the client as 50.
                    ASPNetHelper.RegisterClientScriptBlock(Page,"PopUp"+ClientID,script);
                }
            }
        }
    }
}
