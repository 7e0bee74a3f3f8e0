/*
 * Turns markup held in view state into child controls through Page.ParseControl. Every path that
 * reads children, loads state, binds data or renders first calls EnsureChildControls, so the
 * parsed tree is built from the current Content before use.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using PellaLor.Enterprise.Web.Controls;


namespace PellaLor.Enterprise.Administration.Controls
{
	/// <summary>
	/// Container that parses its content into child controls.
	/// </summary>
	public class ParsingContainer : WebControl
	{
		public virtual string Content 
		{
			get 
			{
				string str = this.ViewState["Content"] as string;
				if (str == null) return "";
				return str;
			}
			set 
			{
				ViewState["Content"] = value;
				// Clearing the flag makes the next EnsureChildControls reparse the new markup.
				this.ChildControlsCreated = false;
			}
		}

		protected override void CreateChildControls()
		{
			// The Content getter never returns null, so only a missing Page stops the parse.
			if (Page == null || Content == null) 
				return;

			Control control = Page.ParseControl(this.Content);

			Controls.Clear();
			Controls.Add(control);
		}

		protected override void LoadViewState(object savedState)
		{
			base.LoadViewState (savedState);
			// Rebuilds the children once the restored Content is available, so the children exist
			// after a postback.
			this.EnsureChildControls ();
		}

		protected override void OnDataBinding(EventArgs e)
		{
			base.OnDataBinding (e);

			this.EnsureChildControls ();
		}

		protected override void Render(HtmlTextWriter writer)
		{
			this.EnsureChildControls ();
			base.Render (writer);
		}

		public override ControlCollection Controls 
		{
			get 
			{
				this.EnsureChildControls ();
				return base.Controls;
			}
		}
	}
}
