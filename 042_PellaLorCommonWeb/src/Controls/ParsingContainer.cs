using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PellaLor.Common.Web.Controls
{
	/// <summary>
	/// Container controls that accepts its contents as text and parses the text to create controls.
	/// </summary>
	public sealed class ParsingContainer : WebControl
	{
		public string Content
		{
			get
			{
				string content = ViewState["Content"] as string;
				if (content == null)
				{
					return "";
				}
				else
				{
					return (string)content;
				}
			}

			set
			{
				ViewState["Content"] = value;
				// Forces the controls to be parsed again from the new markup on next access.
				ChildControlsCreated = false;
			}
		}

		protected override void CreateChildControls()
		{
			// Content never returns null, so only a missing Page stops parsing.
			// ChildControlsCreated then stays false, and a later call tries again.
			if (Page == null || Content == null)
			{
				return;
			}

			// create the actual controls
			Control controls = Page.ParseControl(Content);

			// place them on the page
			this.Controls.Clear();
			this.Controls.Add(controls);

			ChildControlsCreated = true;
		}

		protected override void LoadViewState(object savedState)
		{
			base.LoadViewState(savedState);
			// Parses as soon as the saved markup is restored, so the parsed children exist for the
			// later stages.
			EnsureChildControls();
		}

		protected override void OnDataBinding(EventArgs e)
		{
			base.OnDataBinding(e);
			EnsureChildControls();
		}

		protected override void Render(HtmlTextWriter writer)
		{
			EnsureChildControls();
			base.Render(writer);
		}

		/// <summary>
		/// Any access to Controls parses the content first.
		/// </summary>
		public override ControlCollection Controls
		{
			get
			{
				EnsureChildControls();
				return base.Controls;
			}
		}
	}
}
