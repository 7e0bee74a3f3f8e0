using System;
using System.Web;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Web.UI.WebControls;
using System.Text;

using PellaLor.Enterprise.Web.Controls;

namespace PellaLor.Enterprise.Administration.Controls
{
    /// <summary>
    /// Dialog to choose rescan options.
    /// </summary>
    public class DialogRescanOptionsBox : Web.Controls.DialogWindowBase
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
            // An unset height reads as Unit.Empty, not zero.
            get
            {
                object value = ViewState["WindowHeight"];
                if (value != null)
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
            get
            {
                object value = ViewState["WindowWidth"];
                if (value != null)
                    return (Unit)value;
                return Unit.Empty;
            }
            set { ViewState["WindowWidth"] = value; }
        }

        /// <summary>
        /// Gets or sets the text for the 'Choose' button i the dialog.
        /// </summary>
        public virtual string ChooseButtonText
        {
            get
            {
                object value = ViewState["ChooseButtonText"];
                if (value != null)
                    return Convert.ToString(value);
                // Falls back to entry 5 of the DialogWindowBase text section in the current
                // language when no text was set.
                return Web.Text.TextResourceBase.GetText(LanguageID, "DialogWindowBase", 5, TEXT[5]);
            }
            set { ViewState["ChooseButtonText"] = value; }
        }

        /// <summary>
        /// Gets or sets the text for the 'Cancel' button i the dialog.
        /// </summary>
        public virtual string CancelButtonText
        {
            get
            {
                object value = ViewState["CancelButtonText"];
                if (value != null)
                    return Convert.ToString(value);
                // Falls back to entry 1 of the DialogWindowBase section; the upload dialog reads
                // the same index for its cancel text.
                return Web.Text.TextResourceBase.GetText(LanguageID, "DialogWindowBase", 1, TEXT[1]);
            }
            set { ViewState["CancelButtonText"] = value; }
        }

        /// <summary>
        /// Gets or sets the Language ID to use for the method.
        /// </summary>
        public override int LanguageID
        {
            get
            {
                object value = ViewState["LanguageID"];
                if (value != null)
                    return Convert.ToInt32(value);
                // Unlike the upload dialog, this box never reads a query string or cookie for the
                // language.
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
            // Called before HandlerName and HandlerNameKey are read, so the factory is set up when
            // the URL is built.
            DialogHandlerFactory.EnsureHandlerFactory();
            // Build a query string for the url
            System.Text.StringBuilder qs = new System.Text.StringBuilder();
            qs.Append("~/");
            qs.Append(DialogHandlerFactory.HandlerName);
            qs.Append("?");
            qs.Append(DialogHandlerFactory.HandlerNameKey);
            qs.Append("=");
            qs.Append(HandlerNameValue);
            // The title parameter is left out when empty, while both button texts are always sent,
            // url-encoded.
            if (Title != null && Title.Length > 0)
            {
                qs.Append("&title=");
                qs.Append(HttpUtility.UrlEncode(Title));
            }
            // DialogRescanOptionsPage reads the btnchoosetxt and btncanceltxt keys, so these names
            // must stay matched with it.
            qs.Append("&btnchoosetxt=");
            qs.Append(HttpUtility.UrlEncode(ChooseButtonText));
            qs.Append("&btncanceltxt=");
            qs.Append(HttpUtility.UrlEncode(CancelButtonText));
            string url = ResolveUrl(qs.ToString());

            NameValueCollection features = GetStandardFeatures();
            // The fixed 400 x 600 size is used here; WindowHeight and WindowWidth are not read.
            int height = 400; 
            features["height"] = height.ToString();
            features["innerHeight"] = height.ToString();
            features["width"] = "600";
            features["innerWidth"] = "600";
            
            return GetDialogOpenScript(url, features);
        }
    }
}
