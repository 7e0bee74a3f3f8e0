/*
 * A TextBox that applies a client-side input mask with the jQuery masked-input plug-in. Mask and
 * the placeholder character live in ViewState. At PreRender the control adds the plug-in script
 * from an embedded resource and registers a script that applies the mask to its element on
 * document ready.
 */
using System;
using System.ComponentModel.Design;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;
using PellaLor.Common.Resources;
using PellaLor.Common.Web.Scripts.JavaScript;

using PellaLor.Common;

namespace PellaLor.Common.Web.Controls
{
    public sealed class MaskedTextBox : TextBox
    {
        #region Public Constructors

        public MaskedTextBox()
        {
        }

        #endregion

        #region Public Properties

        public string Mask
        {
            get { return ViewState["Mask"] as string; }
            set { ViewState["Mask"] = value; }
        }

        /// <summary>
        /// Defaults to a space when never set.
        /// </summary>
        public char CharacterPlaceholder
        {
            get 
            {
                object oChr = ViewState["ChrPlcHolder"];
                if (oChr == null)
                {
                    return ' ';
                }

                return Convert.ToChar(oChr);
            }
            set { ViewState["ChrPlcHolder"] = value; }
        }

        #endregion

        #region Public Methods

        #endregion

        #region Private or Protected Methods

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            
            // Mask must be set before PreRender; without it the control throws ArgumentException
            // instead of rendering as a plain text box.
            if (Mask != null)
            {
                ASPNetHelper.AddJavaScriptSource(
                    Page,
                    "PellaLor.Common.Resources.Web.Scripts.JavaScript.jquery.maskedinput-1.3.min.js",
                    ResourceExtractionHttpHandler.BuildResourceUrl(
                        "PellaLor.Common.Resources.Web.Scripts.JavaScript.jquery.maskedinput-1.3.min.js",
                        "text/javascript",
                        ResourceInfo.ResourceAssembly));

                // Mask and placeholder go into single-quoted JavaScript as written: mask "99/99"
                // with placeholder '_' gives .mask('99/99',{placeholder:'_'}).
                String mask = @"<script type=""text/javascript"">
<!--
jQuery(document).ready(function(){jQuery('#" + ClientID + "').mask('" +
Mask + @"',{placeholder:'" + CharacterPlaceholder + @"'});});
// -->
</script>";
                // The key includes ClientID, so several masked boxes on one page each register
                // their own script.
                ASPNetHelper.RegisterClientScriptBlock(Page, "JSMask" + ClientID, mask);
            }
            else
                throw new ArgumentException("Mask not provided");
        }
        #endregion

    }
}
