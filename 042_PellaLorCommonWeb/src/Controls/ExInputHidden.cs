using System;
using System.Web.UI.HtmlControls;

namespace PellaLor.Common.Web.Controls
{
    /// <summary>
    /// A hidden input field that reports a value changed on the client through ValueChanged
    /// (the ServerChange event of the HTML hidden field under the name the controls use).
    /// </summary>
    public class ExInputHidden : HtmlInputHidden
    {
        /// <summary>
        /// Raised after a postback when the posted value differs from the value rendered last.
        /// </summary>
        public event EventHandler ValueChanged
        {
            add { ServerChange += value; }
            remove { ServerChange -= value; }
        }
    }
}
