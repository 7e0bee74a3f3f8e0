namespace PellaLor.Enterprise.Administration.Controls
{
    using System;
    using System.Web;
    using System.Web.UI;
    using System.ComponentModel;
    using System.Collections.Specialized;
    using System.Web.UI.WebControls;

    using PellaLor.Enterprise.Web.Controls;

    /// <summary>
    /// This dialog box can be opened from server or client-side and is intended to be a page with arbitrary content to be displayed in a modal dialog window.
    /// </summary>
    public class DialogViewEmail : Web.Controls.DialogWindowBase
    {
        /// <summary>
        /// DialogViewEmail
        /// </summary>
        public DialogViewEmail()
        {
            ShouldPostback = false;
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
        /// Gets or sets the height of the dialog window.
        /// </summary>
        [CategoryAttribute("Dialog"),
        DescriptionAttribute("Gets or sets the height of the dialog window."),
        BindableAttribute(true),
        DefaultValueAttribute(typeof(Unit), "")]
        public virtual Unit WindowHeight
        {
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
        [CategoryAttribute("Dialog"),
        DescriptionAttribute("Gets or sets the width of the dialog window."),
        BindableAttribute(true),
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
        /// Gets or sets the Language ID to use for the method.
        /// </summary>
        public override int LanguageID
        {
            get
            {
                object value = ViewState["LanguageID"];
                if (value != null)
                    return Convert.ToInt32(value);
                return Web.Text.TextResourceBase.DEFAULT_LANGUAGE;
            }
            set { ViewState["LanguageID"] = value; }
        }

        /// <summary>
        /// Gets or sets the name of the server-side class to use to construct the dialog window content. 
        /// This must be implemented in the HttpHandler returned by calling HandlerFactory.GetHandler.
        /// </summary>
        public override string HandlerNameValue
        {
            get
            {
                object value = ViewState["HandlerNameValue"];
                if (value != null)
                    return (string)value;
                return "DialogViewEmailPage";
            }
            set { ViewState["HandlerNameValue"] = value; }
        }

        /// <summary>
        /// Gets or sets the href to the email content and header
        /// </summary>
        public string Href
        {
            get
            {
                object value = ViewState["href"];
                if (value != null)
                    return (string)value;
                return "";
            }
            set { ViewState["href"] = value; }
        }

        /// <summary>
        /// Gets or sets the uniqueID of the email
        /// </summary>
        public virtual string UniqueUserID
        {
            get
            {
                object value = ViewState["uniqueID"];
                if (value != null)
                    return (string)value;
                return "";
            }
            set { ViewState["uniqueID"] = value; }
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
            qs.Append("&href=");
            qs.Append(HttpUtility.UrlEncode(Href));
            qs.Append("&uniqueID=");
            qs.Append(HttpUtility.UrlEncode(UniqueUserID));

            if (Title != null && Title.Length > 0)
            {
                qs.Append("&title=");
                qs.Append(HttpUtility.UrlEncode(Title));
            }
            string url = ResolveUrl(qs.ToString());

            NameValueCollection features = GetStandardFeatures();
            int height = 400;
            features["height"] = height.ToString();
            features["innerHeight"] = height.ToString();
            features["width"] = "600";
            features["innerWidth"] = "600";

            return GetDialogOpenScript(url, features);
        }
    }
}
