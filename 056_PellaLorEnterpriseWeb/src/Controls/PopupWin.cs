using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PellaLor.Enterprise.Web.Controls
{
	/// <summary>
	/// A pop-up message window docked in a corner of the page (the licence and warning pop-ups of the enterprise administration's BasePage): a
	/// title, a message and a close link. With AutoShow or the OnLoad action it shows itself when the page loads;
	/// HideAfter milliseconds later it hides again (-1: it stays until closed). OffsetY stacks several pop-ups.
	/// </summary>
	public class PopupWin : WebControl
	{
		private string _title = "";
		private string _message = "";
		private string _link = "";
		private PopupColorStyle _colorStyle = PopupColorStyle.Blue;
		private PopupAction _actionType = PopupAction.MessageWindow;
		private PopupDocking _docking = PopupDocking.BottomRight;
		private PopupWinTextAlign _textAlign = PopupWinTextAlign.NonSet;
		private bool _showLink = true;
		private bool _autoShow = false;
		private int _hideAfter = 5000;
		private int _offsetX = 15;
		private int _offsetY = 15;

		public PopupWin()
		{
			Width = Unit.Pixel(230);
			Height = Unit.Pixel(100);
		}

		public string Title { get { return _title; } set { _title = value ?? ""; } }
		public string Message { get { return _message; } set { _message = value ?? ""; } }
		public string Link { get { return _link; } set { _link = value ?? ""; } }
		public PopupColorStyle ColorStyle { get { return _colorStyle; } set { _colorStyle = value; } }
		public PopupAction ActionType { get { return _actionType; } set { _actionType = value; } }
		public PopupDocking DockMode { get { return _docking; } set { _docking = value; } }
		public PopupWinTextAlign TextAlign { get { return _textAlign; } set { _textAlign = value; } }
		public bool ShowLink { get { return _showLink; } set { _showLink = value; } }
		public bool AutoShow { get { return _autoShow; } set { _autoShow = value; } }
		public int HideAfter { get { return _hideAfter; } set { _hideAfter = value; } }
		public int OffsetX { get { return _offsetX; } set { _offsetX = value; } }
		public int OffsetY { get { return _offsetY; } set { _offsetY = value; } }

		protected override HtmlTextWriterTag TagKey
		{
			get { return HtmlTextWriterTag.Div; }
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);
			bool bottom = _docking == PopupDocking.BottomLeft || _docking == PopupDocking.BottomRight;
			bool right = _docking == PopupDocking.BottomRight || _docking == PopupDocking.TopRight;
			writer.AddStyleAttribute("position", "fixed");
			writer.AddStyleAttribute(bottom ? "bottom" : "top", _offsetY + "px");
			writer.AddStyleAttribute(right ? "right" : "left", _offsetX + "px");
			writer.AddStyleAttribute("display", _autoShow || _actionType == PopupAction.OnLoad ? "block" : "none");
			writer.AddStyleAttribute("border", "1px solid " + (_colorStyle == PopupColorStyle.highlight || _colorStyle == PopupColorStyle.Red ? "#c00000" : "#336699"));
			writer.AddStyleAttribute("background-color", _colorStyle == PopupColorStyle.highlight ? "#fff8d0" : "#ffffff");
			if (_textAlign != PopupWinTextAlign.NonSet)
				writer.AddStyleAttribute("text-align", _textAlign.ToString().ToLowerInvariant());
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			writer.Write("<div class=\"popupTitle\"><a href=\"#\" style=\"float:right\" onclick=\"document.getElementById('" + ClientID + "').style.display='none';return false;\">x</a>"
				+ HttpUtility.HtmlEncode(_title) + "</div>");
			writer.Write("<div class=\"popupMessage\">" + _message + "</div>");
			if (_showLink && _link.Length > 0)
				writer.Write("<div class=\"popupLink\"><a href=\"" + HttpUtility.HtmlAttributeEncode(_link) + "\">" + HttpUtility.HtmlEncode(_link) + "</a></div>");
			if (_hideAfter >= 0)
				writer.Write("<script type=\"text/javascript\">setTimeout(function(){var p=document.getElementById('" + ClientID + "');if(p)p.style.display='none';}," + _hideAfter + ");</script>");
		}
	}
}
