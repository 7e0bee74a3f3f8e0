/*
 * Wraps a single MaskedTextBox for entering a product key and exposes its text as ProductKey. The
 * child is created in OnInit, so it is in the control tree before postback data is loaded. The
 * property also ensures the children, so it works before Init.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Web.Controls
{
    public sealed class ProductKeyCtrl : Control
    {
        private MaskedTextBox _txtMasked;

        public ProductKeyCtrl()
            : base()
        {
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            this.EnsureChildControls();
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            this._txtMasked = new MaskedTextBox();
            this._txtMasked.ID = "_txtMasked";
            this._txtMasked.Mask = "?*****-*****-*****-*****-*****";
            this._txtMasked.Width = Unit.Pixel(250);
            this.Controls.Add(this._txtMasked);
        }

        public string ProductKey
        {
            set
            {
                this.EnsureChildControls();
                this._txtMasked.Text = value;
            }
            get
            {
                this.EnsureChildControls();
                // Returns the text as the box holds it; no trimming or format check happens here.
                return this._txtMasked.Text;
            }
        }
    }
}
