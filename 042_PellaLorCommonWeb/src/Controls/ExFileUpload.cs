/*
 * Renders a jQuery File Upload input that sends one file to ExFileUploadHandler and then posts
 * back to this control, so the server can raise FileUploaded with the bytes. CreateChildControls
 * builds the browse image and two empty literals. OnPreRender fills those literals with the file
 * input and a file-name box, stops the given upload button from posting, and registers the script
 * that wires it. The handler leaves the bytes in session under SESSION_FILE_DATA_NAME.
 * RaisePostBackEvent takes them out and passes them to subscribers.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Media;
using PellaLor.Common.Resources.Text;
using System.Web.UI.WebControls;
using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;
using PellaLor.Common.Resources;
using PellaLor.Common.Security;
using PellaLor.Common.IO.Serialization.JSON.fastJSON;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Common.Web.Controls
{
	public sealed class ExFileUpload : JQueryUIControl, IPostBackEventHandler, INamingContainer
	{
		#region constants
		private const int DEFAULT_WIDTH_PIXELS = 150;
		#endregion

		#region delegate
		/// <summary>
		/// fileData is null when the session held no bytes, for example after a failed upload.
		/// </summary>
		public delegate void FileUploadedDelegate(ExFileUpload sender, byte[] fileData);
		#endregion

		#region members

		private FileUploadedDelegate _fileUploadedEvent = null;

		#endregion

		#region events

		/// <summary>
		/// Explicit accessors store handlers in _fileUploadedEvent, which RaisePostBackEvent checks
		/// for null before calling.
		/// </summary>
		public event FileUploadedDelegate FileUploaded
		{
			add
			{
				_fileUploadedEvent += value;
			}
			remove
			{
				_fileUploadedEvent -= value;
			}
		}

		#endregion

		#region member controls

		/// <summary>
		/// The script hides this button's parent until a file is chosen, then uses its click to
		/// submit the upload.
		/// </summary>
		private readonly ExImageButton _btnUpload;
		private LiteralControl _litFileContainer;
		private LiteralControl _litFileName;

		#endregion

		#region constructors

		/// <summary>
		/// Being private, this constructor prevents creating the control without an upload button.
		/// </summary>
		private ExFileUpload()
			: base()
		{
			// disable creation
		}

		public ExFileUpload(ExImageButton btnUpload)
			: base()
		{
			_btnUpload = btnUpload;

			// The argument name reported is "UploadButton", not the parameter name.
			if (_btnUpload == null) throw new ArgumentNullException("UploadButton", "UploadButton not set");
		}

		#endregion


		#region properties

		/// <summary>
		/// ExFileUploadHandler writes this session entry, and RaisePostBackEvent reads and clears
		/// it.
		/// </summary>
		internal const string SESSION_FILE_DATA_NAME = "ResourceUploadData";

		public string AcceptedFileTypes
		{
			get { return GetStringViewState("AcceptedFileTypes"); }
			set { SetStringViewState("AcceptedFileTypes", value); }
		}

		/// <summary>
		/// Defaults to true. When false, only a disabled image is rendered and no script is
		/// registered.
		/// </summary>
		public bool Enabled
		{
			get
			{
				return GetBooleanViewState("enabled", true);
			}
			set
			{
				SetBooleanViewState("enabled", value);
			}
		}

		public bool CausesValidation
		{
			get
			{
				return GetBooleanViewState("CausesValidation", true);
			}
			set
			{
				SetBooleanViewState("CausesValidation", value);
			}
		}

		public string ValidationGroup
		{
			get { return GetStringViewState("ValidationGroup", string.Empty); }
			set { SetStringViewState("ValidationGroup", value); }
		}

		public string CommandArgument
		{
			get { return GetStringViewState("CmdArg", string.Empty); }
			set { SetStringViewState("CmdArg", value); }
		}

		public string BrowseButtonText
		{
			// Without a stored value, the localized phrase for LanguageID is used.
			get { return GetStringViewState("BrowseTxt", CommonPhrases.GetText(LanguageID, CommonPhrases.TextID.DefaultBrowseButtonText)); }
			set { SetStringViewState("BrowseTxt", value); }
		}

		public string WatermarkText
		{
			// The default watermark embeds BrowseButtonText, so changing the browse text also
			// changes the default watermark.
			get { return GetStringViewState("WatermarkTxt", String.Format(CommonPhrases.GetText(LanguageID, CommonPhrases.TextID.FileUploader_Message_NoFileSelectedWatermark), BrowseButtonText)); }
			set { SetStringViewState("WatermarkTxt", value); }
		}

		public string PostBackEventReference
		{
			get
			{
				PostBackOptions options = new PostBackOptions(this);
				options.PerformValidation = CausesValidation;
				options.ValidationGroup = ValidationGroup;
				options.Argument = CommandArgument;

				string str = Page.ClientScript.GetPostBackEventReference(options);
				// The reference is embedded in a double-quoted JavaScript string in the startup
				// script, so any '"' would end that literal early.
				return str.Replace("\"", "'");
			}
		}

		#endregion // properties

		#region events

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			_litFileContainer = new LiteralControl();
			_litFileName = new LiteralControl();

			// The browse image comes from the ExImageButton handler, with the text URL-encoded.
			// "&mouseOver=1" and "&disabled=1" select its variants.
			string imageUrl = string.Concat("PellaLor.axd?sfh=ExImageButton" + "&" +
											"ver=5.2.1.6" +
											"&txt=" + HttpUtility.UrlEncode(BrowseButtonText)
											);

			LiteralControl litButton = new LiteralControl();
			if (Enabled)
			{
				// This id lets the mouseover and mouseout script swap the image.
				string imageId = ClientID + "BrowseImg";

				litButton.Text = "<img id=\"" +
					imageId +
					"\" src=\"" + ASPNetHelper.XHTML_UrlEncode(imageUrl) +
					"\" onmouseover=\"SfCJSExImgBtn.ExShowImage('" + imageId + "','" + ASPNetHelper.XHTML_UrlEncode(imageUrl + "&mouseOver=1") + "');" +
					"\" onmouseout=\"SfCJSExImgBtn.ExShowImage('" + imageId + "','" + ASPNetHelper.XHTML_UrlEncode(imageUrl) + "');" +
					"\" alt=\"\" align=\"bottom\"/>";
			}
			else
			{
				litButton.Text = "<img src=\"" + ASPNetHelper.XHTML_UrlEncode(imageUrl + "&disabled=1") +"\" alt=\"\"/>";
			}

			// Builds the markup: a div holding a span with the browse image and file input,
			// followed by the file-name box.
			ControlCollectionExtensionHelperContext cct =
				ControlCollectionExtensionHelper.CreateContext(this)
					.Add(@"<div style=""overflow:hidden;""><span class=""btn fileinput-button"">")
						.Add(litButton)
						.Add(_litFileContainer)
					.Add(@"</span>")
					.Add(_litFileName)
				.Add(@"</div>");
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			// The literals are filled here, after the properties have taken their final values for
			// the request.
			if (Enabled)
			{
				// create real file input
				_litFileContainer.Text = "<input id=\"" + ClientID + "\" type=\"file\" name=\"files[]\"/>";
				// The file-name box is disabled and only shows the chosen file's name, which the
				// script sets.
				_litFileName.Text = "<input id=\"" + ClientID + "FileName\" placeholder=\"" + WatermarkText + "\" disabled=\"disabled\" class=\"files\" style=\"width:250px;\"/>";

				// change upload button to fileupload helper
				_btnUpload.OnClickScript = "javascript:return false;";

				// Including ClientID in the key lets each instance register its own script exactly
				// once.
				if (!ASPNetHelper.IsStartupScriptRegistered(Page, "RESOURCEUPLOADJS" + ClientID))
				{
					// The upload is manual, limited to one file of at most 5,000,000 bytes. The
					// first file added shows the upload button and binds its click to submit, and
					// filesAdded keeps that binding from repeating. Both done and fail evaluate
					// the postback reference, so the server gets the postback even when the upload
					// failed.
					ASPNetHelper.RegisterStartupScript(
						Page,
						"RESOURCEUPLOADJS" + ClientID,
						"<script type=\"text/javascript\">\n" +
						"<!--\n" +
						"jQuery(document).ready(function(){" +
						"'use strict';" +
						"var uploadFinishedCallback=\"" + PostBackEventReference + "\";" +
						"var filesAdded=false;var fileData=null;" +
						"var btnUpload=jQuery('#" + _btnUpload.ClientID + "').parent().hide();" +
						"var inputFile=jQuery('#" + ClientID + "');" +
						"inputFile.fileupload({" +
						"url:'PellaLor.axd?sfh=" + ExFileUploadHandler.HANDLER_NAME + "&ver=5.2.1.6'," +
						"dataType:'json'," +
						"autoUpload:false," +
						"maxFileSize:5000000," +
						"maxNumberOfFiles:1," +
						"singleFileUploads:true," +
						"disableImagePreview:true," +
						"dropZone:null" +
						"})" +
						".on('fileuploadadd', function(e,data){" +
						"jQuery.each(data.files, function(index, file){" +
						"jQuery('#" + ClientID + "FileName').val(file.name);" +
						"});" +
						"fileData=data;if (!filesAdded){filesAdded=true;btnUpload.show().on('click',function(){fileData.submit();});}" +
						"})" +
						".on('fileuploaddone', function(e,data){eval(uploadFinishedCallback);})" +
						".on('fileuploadfail', function(e,data){eval(uploadFinishedCallback);})" +
						".prop('disabled', !jQuery.support.fileInput)" +
						".parent().addClass(jQuery.support.fileInput ? undefined : 'disabled');" +
						"});\n" +
						"// -->\n" +
						"</script>");
				}
			}
		}

		#endregion

		/// <summary>
		/// The entry is cleared before subscribers run, so a later postback cannot deliver the same
		/// bytes again. A value that is not byte[] reads as null.
		/// </summary>
		public void RaisePostBackEvent(string eventArgument)
		{
			byte[] readData = Page.Session[SESSION_FILE_DATA_NAME] as byte[];
			Page.Session[SESSION_FILE_DATA_NAME] = null;

			if (_fileUploadedEvent != null)
				_fileUploadedEvent(this, readData);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			base.Render(writer);

			// This per-request flag writes the IE 8–9 xdr-transport script once per page, even
			// when the page has several uploaders.
			if (HttpContext.Current.Items["ResourceUploadControlEx"] == null)
			{
				HttpContext.Current.Items["ResourceUploadControlEx"] = new object();

				writer.Write("<!--[if (gte IE 8)&(lt IE 10)]>" +
					"<script src=\"" + ResourceExtractionHttpHandler.BuildResourceUrl("PellaLor.Common.Resources.Web.Scripts.JavaScript.jQuery.FileUpload.jquery.xdr-transport.js", "text/javascript", ResourceInfo.ResourceAssembly) + "\"></script>" +
					"<![endif]-->");
			}
		}
	}
}
