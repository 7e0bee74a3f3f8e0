using System.Web.UI;
using System.Web.UI.WebControls;

namespace PellaLor.Common.Web.Controls
{
    /// <summary>
    /// Displays an value and a button to copy the value to the clipboard.
    /// </summary>
    public sealed class CopyToClipboardExImageButton : CopyToClipboardBase<ExImageButton>
    {
        private ExImageButton _btn;

        /// <summary>
        /// Gets or sets the value of the text.
        /// </summary>
        public string Text
        {
            get
            {
                // Text forwards to the inner button, so child controls must exist even when set
                // before CreateChildControls would run.
                this.EnsureChildControls();
                return this._btn.Text;
            }
            set
            {
                this.EnsureChildControls();
                this._btn.Text = value;
            }
        }

        /// <inherit />
        protected override string CopyButtonClientID
        {
            get
            {
                // The base class reads this during prerender; the button must exist for its
                // ClientID to be available.
                this.EnsureChildControls();
                return this._btn.ClientID;
            }
        }

        /// <inherit />
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            this._btn = new ExImageButton();
            this._btn.ShowWaitDialog = false;
            // Href "#" keeps the click on the page so the clipboard script handles it instead of
            // navigating.
            this._btn.Href = "#";
            this.Controls.Add(this._btn);
        }
    }
}
