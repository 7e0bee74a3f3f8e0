/*
 * Renders a clickable image link whose picture URLs carry the button text as a txt query
 * parameter, and raises Click when the page posts back to it. Each property setter stores its
 * value both in a field and in ViewState; on Load, Page_Load refills the fields from ViewState and
 * keeps a field's value only when ViewState has no entry for it. OnPreRender builds the anchor and
 * img markup into _output and records image URLs and element IDs in per-request collections shared
 * by every button. The first Render that finds entries turns them into one startup script that
 * preloads and shows the images, then the collections are emptied.
 */
#region Using Directives

using System;
using System.Text;
using System.Collections.Specialized;
using System.Web.Caching;
using System.Web;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Binary;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Windows.Forms;

#endregion

namespace PellaLor.Common.Web.Controls
{
	/// <summary>
	/// Being an IPostBackEventHandler lets the postback reference built from this control route the
	/// post back to RaisePostBackEvent.
	/// </summary>
	public class ExImageButton : System.Web.UI.WebControls.WebControl, IPostBackEventHandler, INamingContainer
	{
		#region Event Handling
		
		/// <summary>
		/// Raised only when the button is enabled (see RaisePostBackEvent).
		/// </summary>
		public event EventHandler Click;
		#endregion

		#region Properties

		/// <summary>
		/// When true and neither HRef nor OnClick is set, the link calls OnButtonClickWaitDialog
		/// with ClientID before it posts back.
		/// </summary>
		public bool ShowWaitDialog
		{
			get { return _showWaitDialog; }
			set 
			{ 
				_showWaitDialog = value;
				ViewStateShowWaitDialog = _showWaitDialog;
			}
		}

		public System.Web.UI.WebControls.ImageAlign ImageAlign
		{
			get { return _imgAlign;}
			set { _imgAlign = value; }
		}

		/// <summary>
		/// Null becomes empty. The value is sent as the postback argument in the generated link and
		/// in PostBackEventReference.
		/// </summary>
		public string CommandArgument
		{
			get { return _commandArgs; }
			set 
			{
				_commandArgs = (value==null) ? "" : value;
				ViewStateCommandArgument = _commandArgs;
			}
		}

		/// <summary>
		/// When HRef is empty, a non-empty script replaces the built-in postback: the anchor gets
		/// href "#" with this script as onclick.
		/// </summary>
		public string OnClick
		{
			get { return _onClickScript; }
			set 
			{
				_onClickScript = (value==null) ? "" : value;
				ViewStateOnClickScript = _onClickScript;
			}
		}

		/// <summary>
		/// A non-empty value makes the anchor navigate here instead of posting back, and OnClick is
		/// then added as its onclick.
		/// </summary>
		public string HRef
		{
			get { return _href; }
			set 
			{ 
				_href = (value==null) ? "" : value;
				ViewStateHRef = _href;
			}
		}

		/// <summary>
		/// OnClick under the name the PellaLor.Common.Web callers use.
		/// </summary>
		public string OnClickScript
		{
			get { return OnClick; }
			set { OnClick = value; }
		}

		/// <summary>
		/// HRef under the name the PellaLor.Common.Web callers use.
		/// </summary>
		public string Href
		{
			get { return HRef; }
			set { HRef = value; }
		}

		/// <summary>
		/// The script that posts the button back with its command argument, as its postback link does.
		/// </summary>
		public string PostBackEventReference
		{
			get { return Page.GetPostBackEventReference(this, ViewStateCommandArgument); }
		}

		public string Text
		{
			get { return _text; }
			set 
			{ 
				_text = (value==null) ? "" : value;
				ViewStateText = _text;
			}
		}

		public string ImageUrl
		{
			get { return _imageUrl; }
			set 
			{ 
				_imageUrl = (value==null) ? "" : value;
				ViewStateImageUrl = _imageUrl;
			}
		}

		public string MouseOverImageUrl
		{
			get { return _mouseOverImageUrl; }
			set 
			{ 
				_mouseOverImageUrl = (value==null) ? "" : value;
				ViewStateMouseOverImageUrl = _mouseOverImageUrl;
			}
		}

		public string DisabledImageUrl
		{
			get { return _disabledImageUrl; }
			set 
			{ 
				_disabledImageUrl = (value==null) ? "" : value;
				ViewStateDisabledImageUrl = _disabledImageUrl;
			}
		}

		/// <summary>
		/// Reads as the negation of _disabled, which Page_Load restores from ViewState. A disabled
		/// button renders as a bare img with no link and no rollover.
		/// </summary>
		public override bool Enabled 
		{
			get { return !_disabled; }
			set 
			{ 
				_disabled = !(value);
				ViewStateDisabled = _disabled;
				base.Enabled = !(value);
			}
		}

		/// <summary>
		/// Unlike the string properties above, null is stored as it is.
		/// </summary>
		public string CommandName
		{
			get { return _commandName; }
			set
			{
				_commandName = value;
				ViewStateCommandName = _commandName;
			}
		}
		#endregion

		/// <summary>
		/// Protected so derived controls can build the same postback reference. Like each
		/// ViewState-backed accessor below, an existing ViewState entry wins and the field is the
		/// fallback, for example before any setter has run.
		/// </summary>
		protected string ViewStateCommandArgument
		{
			get 
			{
				object commandArgument = ViewState["CommandArgument"];
				if (commandArgument != null) 
					return Convert.ToString(commandArgument); 

				return _commandArgs;
			}
			set
			{
				ViewState["CommandArgument"] = value;
			}
		}

		private string ViewStateCommandName
		{
			get 
			{ 
				object commandName = ViewState["CommandName"];
				if (commandName != null) 
					return Convert.ToString(commandName); 

				return _commandName; 
			}
			set
			{
				ViewState["CommandName"] = value;
			}
		}


		private bool ViewStateDisabled
		{
			get 
			{
				object disabledObj = ViewState["Disabled"];
				if (disabledObj != null)
					return Convert.ToBoolean(disabledObj);

				return _disabled;
			}
			set
			{
				ViewState["Disabled"] = value;
			}
		}

		private string ViewStateImageUrl
		{
			get 
			{
				object imageUrl = ViewState["ImageUrl"];
				if (imageUrl != null) 
					return Convert.ToString(imageUrl); 

				return _imageUrl;
			}
			set
			{
				ViewState["ImageUrl"] = value;
			}
		}

		private string ViewStateMouseOverImageUrl
		{
			get 
			{ 
				object mouseOverImageUrl = ViewState["MouseOverImageUrl"];
				if (mouseOverImageUrl != null) 
					return Convert.ToString(mouseOverImageUrl); 

				return _mouseOverImageUrl; 
			}
			set
			{
				ViewState["MouseOverImageUrl"] = value;
			}
		}

		private string ViewStateDisabledImageUrl
		{
			get 
			{ 
				object disabledImageUrl = ViewState["DisabledImageUrl"];
				if (disabledImageUrl != null) 
					return Convert.ToString(disabledImageUrl); 

				return _mouseOverImageUrl; 
			}
			set
			{
				ViewState["DisabledImageUrl"] = value;
			}
		}

		private string ViewStateText
		{
			get 
			{ 
				object text = ViewState["Text"];
				if (text != null) 
					return Convert.ToString(text); 

				return _text; 
			}
			set
			{
				ViewState["Text"] = value;
			}
		}

		private string ViewStateHRef
		{
			get 
			{ 
				object href = ViewState["HRef"];
				if (href != null) 
					return Convert.ToString(href); 

				return _href; 
			}
			set
			{
				ViewState["HRef"] = value;
			}
		}

		private string ViewStateOnClickScript
		{
			get 
			{ 
				object onClickScript = ViewState["OnClickScript"];
				if (onClickScript != null) 
					return Convert.ToString(onClickScript); 

				return _onClickScript; 
			}
			set
			{
				ViewState["OnClickScript"] = value;
			}
		}

		/// <summary>
		/// Whether the button stands for the item that is chosen (the SMTP site's policy list marks the stored policy's).
		/// </summary>
		public bool Selected
		{
			// Has no backing field. Reads false until a value is stored.
			get { return ViewState["Selected"] != null && (bool)ViewState["Selected"]; }
			set { ViewState["Selected"] = value; }
		}

		private bool ViewStateShowWaitDialog
		{
			get 
			{ 
				object showWaitDialog = ViewState["ShowWaitDialog"];
				if (showWaitDialog != null) 
					return Convert.ToBoolean(showWaitDialog); 

				return _showWaitDialog; 
			}
			set
			{
				ViewState["ShowWaitDialog"] = value;
			}
		}

		#region member variables
		/// <summary>
		/// Static properties kept in the current request's items, so they are shared by every
		/// ExImageButton in that request. OnPreRender fills them, and Render emits them once per
		/// page and then clears them.
		/// </summary>
		private static StringCollection _imgSrcToPreLoad
		{
			get { return GetRequestItem<StringCollection>("ExImageButton_ImgSrcToPreLoad"); }
		}
		private static StringDictionary _imgIDsToPreLoad
		{
			get { return GetRequestItem<StringDictionary>("ExImageButton_ImgIDsToPreLoad"); }
		}

		/// <summary>
		/// The current request's item of the key, created on first use.
		/// </summary>
		private static T GetRequestItem<T>(string key) where T : class, new()
		{
			// HttpContext.Current.Items lasts for a single request, so every request starts with
			// new, empty collections.
			T item = (T)HttpContext.Current.Items[key];
			if (item == null)
			{
				item = new T();
				HttpContext.Current.Items[key] = item;
			}
			return item;
		}

		private bool _disabled;
		private string _text;
		private string _imageUrl;
		private string _mouseOverImageUrl;
		private string _disabledImageUrl;
		private string _href;
		private string _onClickScript;
		private string _commandArgs;
		private System.Web.UI.WebControls.ImageAlign _imgAlign;
		/// <summary>
		/// Markup built by OnPreRender and written by Render.
		/// </summary>
		private string _output;
		private string _jsOutput;
		private string _commandName;
		private bool _showWaitDialog;
		#endregion

		#region ctor
		/// <summary>
		/// The default images come from the ButtonDraw image handler. The mouse-over and disabled
		/// variants differ only by an extra query flag.
		/// </summary>
		public ExImageButton()
		{
			this.Enabled = true;
			Text = "";
			ImageUrl = "PellaLor_Image.axd?PellaLor_Image=ButtonDraw";
			MouseOverImageUrl = "PellaLor_Image.axd?PellaLor_Image=ButtonDraw&mouseover=true";
			DisabledImageUrl = "PellaLor_Image.axd?PellaLor_Image=ButtonDraw&disabled=true";
			_href = "";
			_onClickScript = "";
			_commandArgs = "";
			_imgAlign = ImageAlign.NotSet;
			_commandName = "";
			_showWaitDialog = true;
		}
		#endregion //ctor

		#region public methods
		/// <summary>
		/// Derives the rollover and disabled images from imageUrl. For example, "b.axd?x=1" gives
		/// "b.axd?x=1&amp;mouseover=true" and "b.axd?x=1&amp;disabled=true".
		/// </summary>
		public void SetButtonData(string imageUrl, string text, bool disabled)
		{
			this.Enabled = !disabled;
			Text = text;
			ImageUrl = imageUrl;
			MouseOverImageUrl = AppendAttributeToUrl(imageUrl, "mouseover", "true");
			DisabledImageUrl = AppendAttributeToUrl(imageUrl, "disabled", "true");
			_href = "";
			_onClickScript = "";
			CommandName = "";
		}

		/// <summary>
		/// Each longer overload runs the shorter one first and then sets one more field.
		/// </summary>
		public void SetButtonData(string href, string imageUrl, string text, bool disabled)
		{
			SetButtonData(imageUrl, text, disabled);
			_href = href;
			_onClickScript = "";
		}

		public void SetButtonData(string href, string onClickScript, string imageUrl, string text, bool disabled)
		{
			SetButtonData(href, imageUrl, text, disabled);
			_onClickScript = onClickScript;
		}
		#endregion //public methods

		#region overrides
		/// <summary>
		/// Attached to Load by InitializeComponent, so the values restored from ViewState are in
		/// the fields before OnPreRender reads them.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			_disabled = ViewStateDisabled;
			_imageUrl = ViewStateImageUrl;
			_mouseOverImageUrl = ViewStateMouseOverImageUrl;
			_disabledImageUrl = ViewStateDisabledImageUrl;
			_text = ViewStateText;
			_href = ViewStateHRef;
			_onClickScript = ViewStateOnClickScript; 
			_commandArgs = ViewStateCommandArgument;
			_commandName = ViewStateCommandName;
			_showWaitDialog = ViewStateShowWaitDialog;
		}

		/// <summary>
		/// Hooks Load and registers the shared rollover script before base initialization runs.
		/// </summary>
		protected override void OnInit(EventArgs ea)
		{
			InitializeComponent();
			base.OnInit(ea);
		}
	
		/// <summary>
		/// The script block is registered under one key, so every button on the page shares a
		/// single copy. ExShowImage sets display to inline before it swaps src.
		/// </summary>
		private void InitializeComponent()
		{
			if (!Page.IsClientScriptBlockRegistered("ExImageButton_JSwap"))
			{
				Page.RegisterClientScriptBlock("ExImageButton_JSwap","<script language='javascript' type='text/javascript'> <!-- \n" + 
					"function ExRollOver(id, url){\n" +
					"PreLoadImage(url);" +
					"var obj=document.getElementById(id);" +
					"if(obj!=null) obj.src=url;" +
					"}\n" +
					"function ExShowImage(id,url){\n" +
					"PreLoadImage(url);" +
					"var obj=document.getElementById(id);" +
					"if( obj!=null ){\n" +
					"obj.style.display=\"inline\";" +
					"obj.src=url;" +
					"}}\n" +
					"//-->\n </script>\n ");
			}
			this.Load += new System.EventHandler(this.Page_Load);
		}

		/// <summary>
		/// Uses &amp; when the URL already has a query. Example: ("img.axd?a=1", "txt", "Save As")
		/// with a Page gives "img.axd?a=1&amp;txt=Save+As". Without a Page, as in the constructor,
		/// the value is appended unencoded. The name is never encoded.
		/// </summary>
		private string AppendAttributeToUrl(string url, string name, string val)
		{
			char connectChar = '?';
			// does the url already have some params
			if (url.IndexOf('?') != -1)
			{
				connectChar = '&';
			}
			if (Page != null)
				val = Page.Server.UrlEncode(val);

			return String.Format("{0}{1}{2}={3}",url,connectChar, name, val);
		}
		

		protected override void OnPreRender(EventArgs ea)
		{
			base.OnPreRender(ea);
			// Uses the enum member's name: ImageAlign.Middle gives ' align="Middle"'. NotSet adds
			// nothing.
			string alignAttrStr = (_imgAlign == System.Web.UI.WebControls.ImageAlign.NotSet) ? "" : String.Format(" align=\"{0}\"", Enum.GetName(typeof(System.Web.UI.WebControls.ImageAlign), _imgAlign));
			
			string preLoadImageJS = @"PreLoadImage('{0}');";
			
			// A disabled button gets a plain img and returns early, but its image is still queued
			// for preloading and showing.
			if (_disabled)
			{
				string srcUrl;
				srcUrl = AppendAttributeToUrl(_disabledImageUrl, "txt", _text);
				_jsOutput = String.Format(preLoadImageJS, srcUrl);
				_output = String.Format("<img src=\"{0}\" border=\"0\"{1}>", srcUrl, alignAttrStr);
				ExImageButton._imgSrcToPreLoad.Add(srcUrl);
				// a button without an ID of its own (the SMTP edition site's plug-in service list) has none before its client ID is asked for,
				// which the disabled button's markup never does: the key is its client ID then
				ExImageButton._imgIDsToPreLoad[ID ?? ClientID] = srcUrl;
				return;
			}
			
			// With text "OK" and the default ImageUrl, this gives "...ButtonDraw&txt=OK". The same
			// URL is the img src, the mouse-out image and the preload entry.
			string normImgUrl =  AppendAttributeToUrl(_imageUrl, "txt", _text);

			System.Text.StringBuilder jsOutput = new System.Text.StringBuilder(256);
			System.Text.StringBuilder htmlOut = new System.Text.StringBuilder(256);
			// build the link
			if (_href.Length == 0)
			{
				// With neither href nor script, the anchor's href runs the page's postback
				// reference with CommandArgument, optionally preceded by the wait-dialog call with
				// ClientID.
				if (_onClickScript.Length == 0)
				{
					if (_showWaitDialog)
						htmlOut.AppendFormat("<a href=\"javascript:OnButtonClickWaitDialog('{1}');javascript:{0};\"",	Page.GetPostBackEventReference(this, ViewStateCommandArgument), ClientID);
					else
						htmlOut.AppendFormat("<a href=\"javascript:{0};\"",	Page.GetPostBackEventReference(this, ViewStateCommandArgument));
				}
				else
				{
					htmlOut.AppendFormat("<a href=\"#\" onclick=\"{0}\"", _onClickScript);
				}
			}
			else
			{
				htmlOut.AppendFormat("<a href=\"{0}\"", _href);
			
				// add the onclick attr if specified
				if (_onClickScript.Length != 0)
				{
					htmlOut.AppendFormat(" onclick=\"{0}\"", _onClickScript);
				}
			}

			// The rollover swaps the src of the img whose id is ID. Single quotes are escaped
			// because both URLs sit inside single-quoted JavaScript strings.
			if (_mouseOverImageUrl.Length != 0)
			{
				string mouseOverImgUrl = AppendAttributeToUrl(_mouseOverImageUrl, "txt", _text);
				htmlOut.AppendFormat(" onmouseover=\"javascript:ExRollOver('{0}','{1}');\" onmouseout=\"javascript:ExRollOver('{0}','{2}');\"", ID, mouseOverImgUrl.Replace("'", "\\'"), normImgUrl.Replace("'", "\\'"));
				ExImageButton._imgSrcToPreLoad.Add(mouseOverImgUrl);
			}
			htmlOut.Append(">");
			// The img id is ID, the same key the rollover handlers and ExShowImage look up. The
			// alt attribute gets the raw text.
			htmlOut.AppendFormat("<img id=\"{0}\" src=\"{1}\" border=\"0\" alt=\"{3}\"{2}/></a>", ID, normImgUrl, alignAttrStr, _text);
			ExImageButton._imgSrcToPreLoad.Add(normImgUrl);

			_output = htmlOut.ToString();
			_jsOutput = jsOutput.ToString(); 
			// Keyed by ID, so a later button with the same ID replaces the earlier entry.
			ExImageButton._imgIDsToPreLoad[ID] = normImgUrl;
		}
		
		/// <summary>
		/// All buttons finish OnPreRender before any of them renders, so the first Render sees
		/// every queued URL and ID. The script waits 250 ms, preloads each URL, then calls
		/// ExShowImage for each id with its image.
		/// </summary>
		protected override void Render(HtmlTextWriter output)
		{
			//register a startup script for image preload
			if (!Page.IsStartupScriptRegistered("ExImageButton_PreLoadFunction") && ExImageButton._imgSrcToPreLoad.Count != 0)
			{
				//build the javascript for image preloading
				System.Text.StringBuilder preLoadFunctionBuilder = new System.Text.StringBuilder(1024);
				preLoadFunctionBuilder.Append("<script language='javascript' type='text/javascript'><!-- \n");
				preLoadFunctionBuilder.Append("setTimeout('ExPreLoadStartUp()', 250);\n");
				preLoadFunctionBuilder.Append("function ExPreLoadStartUp(){");
				foreach (string imgSrc in ExImageButton._imgSrcToPreLoad)
				{
					preLoadFunctionBuilder.AppendFormat("PreLoadImage(\"{0}\");", imgSrc);
				}
				foreach (string id in ExImageButton._imgIDsToPreLoad.Keys)
				{
					preLoadFunctionBuilder.AppendFormat("ExShowImage(\"{0}\",\"{1}\");", id, ExImageButton._imgIDsToPreLoad[id]);
				}
				preLoadFunctionBuilder.Append("}");
				preLoadFunctionBuilder.Append("\n//-->\n</script>\n");
				
				//register javascript
				Page.RegisterStartupScript("ExImageButton_PreLoadFunction", preLoadFunctionBuilder.ToString());
				//clear the preload lists so that the buttons images won;t be prealoaded on a next post back
			}
			// Cleared on every Render, whether or not a script was registered, so later buttons in
			// the same request add nothing more.
			ExImageButton._imgSrcToPreLoad.Clear();
			ExImageButton._imgIDsToPreLoad.Clear();
			output.Write(_output);


		}
		#endregion //overrides

		#region IPostBackEventHandler Members

		/// <summary>
		/// Ignores eventArgument and the form value it reads. Click fires only when the button is
		/// enabled and has subscribers.
		/// </summary>
		public void RaisePostBackEvent(string eventArgument)
		{
			string commandName = Page.Request.Form["__EVENTARGUMENT"];
			if (!_disabled && Click != null)
			{
				Click(this, EventArgs.Empty);
			}
		}

		#endregion
	}
}
