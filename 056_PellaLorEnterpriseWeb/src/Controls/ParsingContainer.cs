/*
 * A web control that keeps a markup string in view state and parses it at runtime into a control
 * tree, which becomes its only child. Setting Content clears ChildControlsCreated so the next
 * EnsureChildControls rebuilds. Loading view state, data binding, rendering and every read of
 * Controls force that build.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
namespace PellaLor.Enterprise.Web.Controls
{
	public class ParsingContainer : WebControl
	{
		public virtual String Content
		{
			get
			{
				String ret = ViewState["Content"] as String;
				if (ret == null)
					return "";
				return ret;
			}
			set
			{
				ViewState["Content"] = value;
				// Without this reset, a tree built from the old markup would stay in place.
				ChildControlsCreated = false;
			}
		}
		protected override void CreateChildControls()
		{
			// The base getter never returns null, so empty Content still parses a tree holding
			// only the directive.
			if (Page == null || this.Content == null)
				return;

			// without line pragmas, which Mono's compiler refuses for markup that has no file
			Control ctl = Page.ParseControl("<%@ Control Language=\"C#\" LinePragmas=\"false\" %>" + this.Content);
			// Clearing first makes a rebuild replace the earlier parsed tree instead of adding a
			// second one.
			Controls.Clear();
			Controls.Add(ctl);
		}
		protected override void LoadViewState(object savedState)
		{
			base.LoadViewState(savedState);
			// Building right after Content is restored gives the parsed children the saved markup.
			this.EnsureChildControls();
		}
		protected override void OnDataBinding(EventArgs e)
		{
			base.OnDataBinding(e);
			this.EnsureChildControls();
		}
		protected override void Render(HtmlTextWriter writer)
		{
			this.EnsureChildControls();
			base.Render(writer);		
		}
		public override ControlCollection Controls
		{
			get
			{
				this.EnsureChildControls();
				return base.Controls;
			}
		}
	}
}
