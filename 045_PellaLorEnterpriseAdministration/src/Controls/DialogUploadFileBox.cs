using System;
using System.Web;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Caching;
using System.Drawing.Imaging;
using System.Text;

using PellaLor.Enterprise.Web.Controls;

namespace PellaLor.Enterprise.Administration.Controls
{
    /// <summary>
    /// Dialog to upload an image.
    /// </summary>
    /// <example>
    /// <code>
    /// &lt;mcd:dialogopenlink id="link1" runat=server DialogToOpen="DialogWindow1"&gt;Upload file&lt;/mcd:doalogopenlink&gt;
    /// 
    /// &lt;mcd:DialogUploadFile id="DialogWindow1" runat=server&gt;&lt;/mcd:DialogUploadFile&gt;
    /// </code>
    /// </example>
    public class DialogUploadFileBox : Web.Controls.DialogWindowBase
    {
        /// <summary>
        /// Gets or sets the height of the dialog window.
        /// </summary>
        [DescriptionAttribute("Gets or sets the height of the dialog window."),
           BindableAttribute(true),
           CategoryAttribute("Dialog"),
           DefaultValueAttribute(typeof(Unit), "")]
        public virtual Unit WindowHeight
        {
            // An unset height reads as Unit.Empty.
            get {
                object value = ViewState["WindowHeight"];
                if(value != null)
                    return (Unit)value;
                return Unit.Empty; 
            }
            set { ViewState["WindowHeight"] = value; }
        }
        /// <summary>
        /// Gets or sets the width of the dialog window.
        /// </summary>
        [DescriptionAttribute("Gets or sets the width of the dialog window."),
           BindableAttribute(true),
           CategoryAttribute("Dialog"),
           DefaultValueAttribute(typeof(Unit), "")]
        public virtual Unit WindowWidth
        {
            get { 
                object value = ViewState["WindowWidth"];
                if(value != null)
                    return (Unit)value;
                return Unit.Empty; 
            }
            set { ViewState["WindowWidth"] = value; }
        }
        /// <summary>
        /// Gets or sets the text for the 'Save' button i the dialog.
        /// </summary>
        public virtual string SaveButtonText
        {
            get { 
                object value = ViewState["SaveButtonText"];
                if(value != null)
                    return Convert.ToString(value);
                // Falls back to entry 0 of the DialogWindowBase text section.
                return Web.Text.TextResourceBase.GetText(LanguageID, "DialogWindowBase", 0, TEXT[0]); 
            }
            set { ViewState["SaveButtonText"] = value; }
        }
        /// <summary>
        /// Gets or sets the text for the 'Cancel' button i the dialog.
        /// </summary>
        public virtual string CancelButtonText
        {
            get { 
                object value = ViewState["CancelButtonText"];
                if(value != null)
                    return Convert.ToString(value);
                return Web.Text.TextResourceBase.GetText(LanguageID, "DialogWindowBase", 1, TEXT[1]); 
            }
            set { ViewState["CancelButtonText"] = value; }
        }
        /// <summary>
        /// Gets or sets the ID for the language to use. Per default DEFAULT_LANGUAGE is used.
        /// </summary>
        public override int LanguageID
        {
            get { 
                object value = ViewState["LanguageID"];
                if(value != null)
                    return Convert.ToInt32(value);

                // Order of lookup: ViewState, then the langid query value, then the SFLanguageID
                // cookie, then DEFAULT_LANGUAGE.
                string lid = this.Page.Request.QueryString["langid"];
                value = lid;
                if (lid != null)
                {
                    // Storing the value in ViewState means later reads skip the query string and
                    // cookie.
                    LanguageID = Convert.ToInt32(value);
                    // Convert.ToInt32 throws on a value that is not numeric.
                    return Convert.ToInt32(value);
                }

                // Reads the current context, not this.Page, and needs a live request.
                HttpCookie cookie = System.Web.HttpContext.Current.Request.Cookies["SFLanguageID"];
                string lic = cookie != null ? cookie.Value : null;
                value = lic;
                if (lic != null)
                {
                    LanguageID = Convert.ToInt32(value);
                    return Convert.ToInt32(value);
                }

                return Web.Text.TextResourceBase.DEFAULT_LANGUAGE; 
            }
            set { ViewState["LanguageID"] = value; }
        }

        /// <summary>
        /// Gets or sets the title to appear on the dialog.
        /// </summary>
        public virtual string Title
        {
            get
            {
                object value = ViewState["Title"];
                if (value != null)
                    return (string)value;
                return "";
            }
            set { ViewState["Title"] = value; }
        }

        /// <summary>
        /// Gets the client-side script to open the dialog window. This must be overridden in subclasses.
        /// </summary>
        /// <returns></returns>
        public override string GetDialogOpenScript()
        {
            DialogHandlerFactory.EnsureHandlerFactory();
            // Build a query string for the url
            System.Text.StringBuilder qs = new System.Text.StringBuilder();
            qs.Append("~/");
            qs.Append(DialogHandlerFactory.HandlerName);
            qs.Append("?");
            qs.Append(DialogHandlerFactory.HandlerNameKey);
            qs.Append("=");
            qs.Append(HandlerNameValue);
            // The title is only added when non-empty.
            if (Title != null && Title.Length > 0)
            {
                qs.Append("&title=");
                qs.Append(HttpUtility.UrlEncode(Title));
            }
            // DialogUploadFilePage reads btnsavetxt and btncanceltxt from these keys.
            qs.Append("&btnsavetxt=");
            qs.Append(HttpUtility.UrlEncode(SaveButtonText));
            qs.Append("&btncanceltxt=");
            qs.Append(HttpUtility.UrlEncode(CancelButtonText));
            string url = ResolveUrl(qs.ToString());

            NameValueCollection features = GetStandardFeatures();
            // The fixed 240 x 400 size is used; WindowHeight and WindowWidth are not read.
            int height = 240;
            features["height"] = height.ToString();
            features["innerHeight"] = height.ToString(); 
            features["width"] = "400";
            features["innerWidth"] = "400";

            return GetDialogOpenScript(url, features);
        }
    }
}
