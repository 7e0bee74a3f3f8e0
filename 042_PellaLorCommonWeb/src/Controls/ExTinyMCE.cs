/*
 * Wraps a multiline TextBox as a TinyMCE editor that can hold uploaded images served from the
 * ASP.NET cache. Each image is cached under its GUID string, and the list of GUIDs lives in view
 * state. The Content setter swaps GUIDs in the html for handler URLs, and the getter swaps them
 * back, returning only the images still referenced. To upload, the client plugin wraps the
 * selection in start and end markers and posts back with an upload argument. RaisePostBackEvent
 * then shows the upload dialog, whose close handler caches the validated image and replaces the
 * marked span with an img tag; cache expirations are renewed on LoadViewState and OnPreRender.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

using PellaLor.Common.Datatypes;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Web.Controls
{
  /// <summary>Creates full functional html editor for content. Show buttons for all common text formatting feature like fontsize, undo/rendo, paragraphs and so on</summary>
  public sealed class ExTinyMCE : BaseControl, IPostBackEventHandler
  {
    /// <summary>
    /// Header registration key for the jquery.tinymce script; the core tiny_mce script uses its own
    /// key in EnsureTinyMCE.
    /// </summary>
    private const string KEY_JS_JQUERY_TINY_MCE = "JQUERY_TINY_MCE";
    /// <summary>
    /// Markers the client command puts around the current selection before posting back. The dialog
    /// close handler uses the first of each to place the image or, on failure, strips them all.
    /// </summary>
    private const string IMAGE_INSERT_START_MARKER = "|~S";
    private const string IMAGE_INSERT_END_MARKER = "|~E";
    /// <summary>
    /// Argument sent by the client upload command and matched in RaisePostBackEvent.
    /// </summary>
    private const string PERFORM_UPLOAD_ARGUMENT = "DoUpload";

    /// <summary>Image data.</summary>
    public struct ImageData
    {
      /// <summary>Id of image.</summary>
      public readonly Guid ID;

      /// <summary>Image pixel data.</summary>
      public readonly byte[] Image;

      /// <summary>Mime type. Used for detecting correct image format.</summary>
      public readonly string MimeType;

      /// <summary>Creates new instance of <see cref="ImageData"/> class.</summary>
      /// <param name="id">ID of image.</param>
      /// <param name="image">Image data.</param>
      /// <param name="mimeType">Mime type.</param>
      public ImageData(Guid id, byte[] image, string mimeType)
      {
        ID = id;
        Image = image;
        MimeType = mimeType;
      }
    }

    /// <summary>Content data.</summary>
    public struct ContentData
    {
      /// <summary>Contains html content.</summary>
      public readonly string Html;

      /// <summary>Image node inside this html.</summary>
      public readonly ImageData[] Images;

      /// <summary>Creates new instance of <see cref="ContentData"/> class.</summary>
      /// <param name="html">Html string.</param>
      /// <param name="images">Image data for all images in html</param>
      public ContentData(string html, ImageData[] images)
      {
        Html = html;

        // A null image array becomes empty, so the Content setter can loop over Images without a
        // null check.
        Images = images ?? new ImageData[0];
      }
    }

    /// <summary>
    /// Text box that TinyMCE attaches to; its Text holds the html, and during an upload it also
    /// holds the markers.
    /// </summary>
    private TextBox _txtBox;
    /// <summary>
    /// Upload dialog, hidden until RaisePostBackEvent shows it; its close event drives image
    /// insertion.
    /// </summary>
    private ModalDialogTinyMCEUploadImage _dlgUpload;
    private ModalDialogMessageBox _dlgErrorMessage;

    /// <summary>Creates a new instance of <see cref="ExTinyMCE"/>.</summary>
    public ExTinyMCE() { }

    /// <summary>Gets or sets Rows.</summary>
    public int Rows
    {
      get
      {
        // Forwarded to the inner text box, which is created first if needed.
        EnsureChildControls();
        return _txtBox.Rows;
      }
      set
      {
        EnsureChildControls();
        _txtBox.Rows = value;
      }
    }

    /// <summary>Gets or sets Columns.</summary>
    public int Columns
    {
      get
      {
        EnsureChildControls();
        return _txtBox.Columns;
      }
      set
      {
        EnsureChildControls();
        _txtBox.Columns = value;
      }
    }

    /// <summary>Gets or sets width of control.</summary>
    public Unit Width
    {
      get
      {
        // Unset gives an empty Unit with Value 0, which OnPreRender writes into the TinyMCE width.
        object ret = ViewState["Width"];
        return ret == null ? new Unit() : (Unit)ret;
      }
      set { ViewState["Width"] = value; }
    }

    /// <summary>Gets or sets height of control.</summary>
    public Unit Height
    {
      get
      {
        object ret = ViewState["Height"];
        return ret == null ? new Unit() : (Unit)ret;
      }
      set { ViewState["Height"] = value; }
    }

    /// <summary>Gets or sets text content.</summary>
    public ContentData Content
    {
      get
      {
        EnsureChildControls();

        string txt = _txtBox.Text;

        List<ImageData> list = new List<ImageData>();

        // Only images whose GUID still appears in the text are returned, so images deleted in the
        // editor are dropped. An expired cache entry leaves pair null and its image is skipped.
        foreach (Guid id in ImageCacheKeys)
        {
          // Matches because each handler URL in the text contains the GUID string itself.
          if (txt.Contains(id.ToString()))
          {
            Pair<byte[], string> pair = ASPNetHelper.GetCacheItem(id.ToString()) as Pair<byte[], string>;

            if (pair != null)
            {
              list.Add(new ImageData(id, pair.First, pair.Second));
            }

            // Runs even when the cache entry is gone, so the html still gets the bare GUID. For
            // example, src="…?sfh=ExTinyMCEImage&amp;id=<guid>" becomes src="<guid>", the form the
            // setter accepts.
            txt = BuildHtmlImageSrc(txt, id);
          }
        }

        return new ContentData(txt, list.ToArray());
      }

      set
      {
        EnsureChildControls();

        // The incoming html is expected to carry each image's GUID string where its URL goes;
        // every occurrence is replaced by the handler URL.
        string html = value.Html;

        List<Guid> list = new List<Guid>();

        foreach (ImageData data in value.Images)
        {
          // Expiry is 1200 + 10 = 1210 seconds from now, 10 seconds beyond the time the handler
          // lets browsers cache the image; RefreshCacheItemsExpiration renews it on later
          // requests.
          ASPNetHelper.AddCacheItem(data.ID.ToString(), new Pair<byte[], string>(data.Image, data.MimeType), DateTime.Now.AddSeconds(ExTinyMCEImageStreamerHttpHandler.DEFAULT_CACHE_EXPIRATION_SECONDS + 10.0));

          list.Add(data.ID);

          html = BuildImageSrc(html, data.ID);
        }

        // Replaces the whole key list, so images from earlier content are no longer tracked by the
        // getter, the refresh or ReleaseImagesFromMemory.
        ImageCacheKeys = list;

        _txtBox.Text = html;
      }
    }

    /// <summary>
    /// Re-adds each still-cached image with a fresh 1210-second expiry, so images stay available
    /// while the page keeps posting back; entries that already expired are not restored.
    /// </summary>
    private void RefreshCacheItemsExpiration()
    {
      foreach (Guid id in ImageCacheKeys)
      {
        string key = id.ToString();

        Pair<byte[], string> pair = ASPNetHelper.GetCacheItem(key) as Pair<byte[], string>;

        if (pair != null)
        {
          ASPNetHelper.AddCacheItem(key, pair, DateTime.Now.AddSeconds(ExTinyMCEImageStreamerHttpHandler.DEFAULT_CACHE_EXPIRATION_SECONDS + 10.0));
        }
      }
    }

    private bool CausesValidation
    {
      get
      {
        object causesValidation = ViewState["CausesValidation"];

        // Validation runs by default when nothing is stored.
        return (causesValidation == null || Convert.ToBoolean(causesValidation));
      }

      set { ViewState["CausesValidation"] = value; }
    }

    private string ValidationGroup
    {
      get { return (ViewState["ValidationGroup"] as string) ?? string.Empty; }
      set { ViewState["ValidationGroup"] = value; }
    }

    /// <summary>Builds posback string value for control.</summary>
    /// <param name="eventArgs">EventArgs.</param>
    /// <returns>Postback string.</returns>
    private string PostBackEventReference(string eventArgs)
    {
      // Builds the client call that posts back to this control with the given argument;
      // RaisePostBackEvent receives it as eventArgument.
      PostBackOptions options = new PostBackOptions(this);
      options.PerformValidation = CausesValidation;
      options.ValidationGroup = ValidationGroup;
      options.Argument = eventArgs;

      return ASPNetHelper.GetPostBackEventReference(Page, options);
    }

    /// <summary>
    /// GUIDs are stored as one byte array of 16-byte Guid.ToByteArray blocks; for example, three
    /// images give 48 bytes and n = 3. Each read builds a new list, so adding a key only takes
    /// effect once the list is assigned back.
    /// </summary>
    private List<Guid> ImageCacheKeys
    {
      get
      {
        byte[] bytes = ViewState["ImageCacheKeys"] as byte[];

        if (bytes != null && bytes.Length != 0)
        {
          List<Guid> keys = new List<Guid>();

          using (MemoryStream stream = new MemoryStream(bytes))
          {
            for (int i = 0, n = bytes.Length / 16; i != n; i++)
            {
              byte[] ids = new byte[16];

              stream.Read(ids, 0, 16);

              keys.Add(new Guid(ids));
            }
          }

          return keys;
        }

        return new List<Guid>(0);
      }

      set
      {
        using (MemoryStream stream = new MemoryStream())
        {
          foreach (Guid key in value)
          {
            byte[] bytes = key.ToByteArray();

            stream.Write(bytes, 0, bytes.Length);
          }

          stream.Position = 0;

          // An empty list is stored as null, which the getter reads back as an empty list.
          ViewState["ImageCacheKeys"] = stream.Length != 0 ? stream.ToArray() : null;
        }
      }
    }

    /// <summary>CreateChildControls.</summary>
    protected override void CreateChildControls()
    {
      base.CreateChildControls();

      _txtBox = new TextBox();
      _txtBox.ID = "_txtBox";
      _txtBox.TextMode = TextBoxMode.MultiLine;

      _dlgUpload = new ModalDialogTinyMCEUploadImage();
      _dlgUpload.ID = "_dlgUpload";
      _dlgUpload.Visible = false;
      _dlgUpload.OnModalDialogClose += this._dlgUpload_OnModalDialogClose;
      _dlgUpload.LanguageID = LanguageID;

      _dlgErrorMessage = new ModalDialogMessageBox();
      _dlgErrorMessage.ID = "_dlgErrorMessage";
      _dlgErrorMessage.MessageBoxType = ModalDialogMessageBox.MessageBoxTypeEnum.Error;
      _dlgErrorMessage.ButtonType = ModalDialogMessageBox.ButtonTypeEnum.Ok;
      _dlgErrorMessage.DynamicShow = ModalDialog.DynamicShowTypeEnum.HideAsDefault;
      _dlgErrorMessage.LanguageID = LanguageID;

      Controls.Add(_txtBox);
      Controls.Add(_dlgUpload);
      Controls.Add(_dlgErrorMessage);
    }

    /// <summary>
    /// The sfh value matches the handler's HANDLER_NAME, and the id parameter is the GUID the
    /// handler uses as the cache key.
    /// </summary>
    private static string BuildImageSrc(Guid id)
    {
      return "PellaLor.axd?sfh=ExTinyMCEImage&id=" + id.ToString();
    }

    /// <summary>
    /// Replaces every occurrence of the GUID string in the html.
    /// </summary>
    private static string BuildImageSrc(string html, Guid id)
    {
      return html.Replace(id.ToString(), BuildImageSrc(id));
    }

    private static string BuildHtmlImageSrc(string html, Guid id)
    {
      // The getter compares against the editor's text, in which & appears as &amp;, so the URL is
      // encoded the same way before matching.
      string imageSrc = BuildImageSrc(id).Replace("&", "&amp;");

      return html.Replace(imageSrc, id.ToString());
    }

    private void _dlgUpload_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
    {
      // The text is read before any change so the failure path can strip the markers from it.
      bool success = false;

      string text = _txtBox.Text;

      if (e.Result == "SUCCESS")
      {
        byte[] bytes = _dlgUpload.FileContent;

        string mimeType = _dlgUpload.MimeType;

        // ValidateImageType may rewrite both the bytes and the MIME type, for example re-encoding
        // another format as JPEG.
        if (ValidateImageType(ref bytes, ref mimeType))
        {
          Guid id = Guid.NewGuid();
          string key = id.ToString();

          // The key list is read, extended and written back because ImageCacheKeys returns a fresh
          // list on each read.
          List<Guid> currentKeysList = ImageCacheKeys;

          currentKeysList.Add(id);

          ImageCacheKeys = currentKeysList;

          Pair<byte[], string> pair = new Pair<byte[], string>(bytes, mimeType);

          ASPNetHelper.AddCacheItem(key, pair, DateTime.Now.AddSeconds(ExTinyMCEImageStreamerHttpHandler.DEFAULT_CACHE_EXPIRATION_SECONDS + 10.0));

          // Only the first start marker and the first end marker are used, and the selection
          // between them is replaced by the img tag. Example: "ab|~Sxy|~Ecd" gives startIndex 2
          // and endIndex 7 + 3 = 10, so the result is "ab<img .../>cd".
          int startIndex = text.IndexOf(IMAGE_INSERT_START_MARKER, StringComparison.InvariantCulture);
          int endIndex = text.IndexOf(IMAGE_INSERT_END_MARKER, StringComparison.InvariantCulture);

          // Without both markers the image stays cached and listed but is not inserted, and the
          // markers are stripped below.
          if (startIndex != -1 && endIndex != -1)
          {
            endIndex = endIndex + IMAGE_INSERT_END_MARKER.Length;

            _txtBox.Text = text.Substring(0, startIndex) + "<img src=\"" + BuildImageSrc(id) + "\" alt=\"\" border=\"0\" style=\"border-width:0px;\"/>" + text.Substring(endIndex);

            success = true;
          }
        }
      }

      if(!success)
      {
        // A cancelled dialog or a rejected image removes every marker and leaves the wrapped
        // selection text in place.
        _txtBox.Text = text.Replace(IMAGE_INSERT_START_MARKER, string.Empty).Replace(IMAGE_INSERT_END_MARKER, string.Empty);
      }
    }

    /// <summary>Release and delete images from memory.</summary>
    public void ReleaseImagesFromMemory()
    {
      // Removes the cache entries but leaves the keys in view state; the Content getter then skips
      // those images.
      foreach (Guid id in ImageCacheKeys)
      {
        ASPNetHelper.ClearCacheKey(id.ToString());
      }
    }

    /// <summary>Registers the editor scripts and refreshes the expiration of the cached images.</summary>
    /// <param name="e">EventArgs.</param>
    protected override void OnPreRender(EventArgs e)
    {
      // Script files are added to the page header only when the control is visible and a header
      // control is found.
      if (Visible)
      {
        Page page = Page;

        if (page != null)
        {
          PellaLor.Common.Web.Controls.BaseHeaderCtrl ctrl = ASPNetHelper.GetHeaderControl(page);

          if (ctrl != null)
          {
            EnsureTinyMCE(ctrl);
          }
        }
      }

      // Runs even when the control is hidden, so the images of an invisible editor keep their
      // cache entries.
      RefreshCacheItemsExpiration();

      base.OnPreRender(e);

      if (Visible)
      {
        // Defines a TinyMCE plugin whose command wraps the current selection in the two markers
        // and then runs the postback reference with the upload argument, so the server receives
        // the edited text together with DoUpload. The button shows as active when the selected
        // node is an IMG.
        string innerJavascriptCode = "function InitSFMCEImageUpload(){" +
                                             "tinymce.create('tinymce.plugins.sfMCEImageUpload'," +
                                             "{init: function(ed, url)" +
                                             "{" +
                                               "ed.addCommand('sfMCEImageUpload', function(){" +
                                               "var curEd=tinymce.activeEditor;" +
                                               "var curSel=curEd.selection;" +
                                               "var curContent=curSel.getContent();" +
                                               "curSel.setContent('" + IMAGE_INSERT_START_MARKER + "'+curContent+'" + IMAGE_INSERT_END_MARKER + "');" +
                                               PostBackEventReference(PERFORM_UPLOAD_ARGUMENT) + ";" +
                                               "});" +
                                               "ed.addButton('sfMCEImageUpload',{title:'sfMCEImageUpload',cmd:'sfMCEImageUpload',image:'/Resources/Common/Web/Img/TinyMCE/uploadImageIcon.png'});" +
                                               "ed.onNodeChange.add(function(ed, cm, n){cm.setActive('sfMCEImageUpload', n.nodeName == 'IMG');});" +
                                             "}," +
                                             "createControl: function(){" +
                                               "return null;" +
                                             "}," +
                                             "getInfo: function(){" +
                                               "return {longname:'" + WhitelabelConfiguration.PartnerShortName + " MCE Image Upload',author:'" + WhitelabelConfiguration.PartnerFullName + "',authorurl:'" + WhitelabelConfiguration.PartnerUrl + "',infourl:'" + WhitelabelConfiguration.PartnerUrl + "',version:'1.0'};" +
                                             "}" +
                                             "});" +
                                             "tinymce.PluginManager.add('sfMCEImageUpload', tinymce.plugins.sfMCEImageUpload);" +
                                           "}";

        // InitSFMCEImageUpload registers the plugin before the editor starts. The leading '-' in
        // '-sfMCEImageUpload' tells TinyMCE the plugin is already registered, so it is not loaded
        // from the plugins folder. Height and width are sent as whole numbers without their unit;
        // for example, 300px gives '300'.
        string jquery = @"<script type=""text/javascript"">
<!--
" + innerJavascriptCode +
@"jQuery(document).ready(function(){" +
@"InitSFMCEImageUpload();" +

@"jQuery('#" + _txtBox.ClientID + @"').tinymce({" +
"theme:'advanced'," +
"plugins:'table,-sfMCEImageUpload'," +
"language:'" + TextResource.ISO639_1_LanguageCode(LanguageID) + "'," +
"theme_advanced_buttons1:'newdocument,|,bold,italic,underline,strikethrough,|,justifyleft,justifycenter,justifyright,justifyfull,formatselect,fontselect,fontsizeselect'," +
"theme_advanced_buttons2:'cut,copy,paste,|,bullist,numlist,|,outdent,indent,|,undo,redo,|,table,link,unlink,sfMCEImageUpload,cleanup,code,|,forecolor,backcolor,|,removeformat,visualaid'," +
"theme_advanced_buttons3:''," +
"theme_advanced_buttons4:''," +
"theme_advanced_toolbar_location:'top'," +
"theme_advanced_toolbar_align:'left'," +
"theme_advanced_statusbar_location:'bottom'," +
"theme_advanced_resizing:false," +
"theme_advanced_fonts:'Arial=arial,helvetica;Arial Black=arial black,gadget;Courier New=courier new;Lucida=lucida sans unicode,lucida grande;Palatino=palatino linotype,palatino;Tahoma=tahoma,geneva;Trebuchet=trebuchet ms;Verdana=verdana,geneva;MS Sans Serif=ms sans serif,geneva;MS Serif=ms serif,new york;Webdings=webdings;'," +
"height:'" + Convert.ToInt32(Height.Value) + "'," +
"width:'" + Convert.ToInt32(Width.Value) + "'," +
"content_css:'/Resources/Common/Web/Scripts/JavaScript/TinyMCE/content/css/content.css?ver=5.2.1.6'});" +
@"});
// -->
</script>";

        // Keyed by the control's ClientID, so each editor on a page registers its own block.
        ASPNetHelper.RegisterClientScriptBlock(Page, ClientID + "_tinymce", jquery);
      }
    }

    /// <summary>
    /// Loads state information about an <see cref="ExTinyMCE"/>.
    /// This method restores information saved to view state, regardless of 
    /// whether view state recording was enabled when the server control 
    /// created its view state. The LoadViewState method is a protected method. It is overridden to load the saved state into an <see cref="ExTinyMCE"/>,
    /// which overrides the version of the LoadViewState method in the base class.
    /// </summary>
    /// <param name="savedState">State object.</param>
    protected override void LoadViewState(object savedState)
    {
      // Base view state must load first so ImageCacheKeys can be read; the refresh then renews the
      // images' cache entries early in the postback.
      base.LoadViewState(savedState);

      EnsureChildControls();

      RefreshCacheItemsExpiration();
    }

    /// <summary>
    /// Both TinyMCE script files are registered under fixed keys, so several editors on one page
    /// pass the same keys.
    /// </summary>
    private static void EnsureTinyMCE(PellaLor.Common.Web.Controls.BaseHeaderCtrl ctrl)
    {
      AddJavaScript(KEY_JS_JQUERY_TINY_MCE, "/Resources/Common/Web/Scripts/JavaScript/TinyMCE/jscripts/tiny_mce/jquery.tinymce.js?ver=5.2.1.6", ctrl);

      AddJavaScript("JQUERY_TINY_MCE_SRC", "/Resources/Common/Web/Scripts/JavaScript/TinyMCE/jscripts/tiny_mce/tiny_mce.js?ver=5.2.1.6", ctrl);
    }

    private static void AddJavaScript(string key, string path, PellaLor.Common.Web.Controls.BaseHeaderCtrl ctrl)
    {
      ctrl.AddJavaScriptSource(key, path);
    }

    #region IPostBackEventHandler Members

    /// <summary>Shows the image upload dialog when an upload was requested.</summary>
    /// <param name="eventArgument">Event argument.</param>
    public void RaisePostBackEvent(string eventArgument)
    {
      // Any other argument is ignored.
      if (eventArgument == PERFORM_UPLOAD_ARGUMENT)
      {
        // LanguageID is copied again so the dialog uses the value current at postback time.
        _dlgUpload.LanguageID = LanguageID;

        _dlgUpload.Visible = true;
        _dlgUpload.InitializeDialog = true;
      }
    }

    #endregion

    private static bool ValidateImageType(ref byte[] data, ref string mimeType)
    {
      // Null or empty data returns false without touching the MIME type.
      if (data != null && data.Length != 0)
      {
        // Known MIME types, compared in lower case, are accepted without decoding, and image/x-png
        // is normalized to image/png.
        mimeType = mimeType.ToLowerInvariant();

        switch (mimeType)//firefox gives image/pjpeg... when inserting image...
        {
          case "image/gif":
          case "image/png":
          case "image/jpeg":
            return true;
          case "image/x-png":
            mimeType = "image/png";
            return true;
        }
        
        //we cannot trust the mime type, so we must find the imageformat and setup the propper mime type
        MemoryStream mstemp = null;
        // Other types, such as image/pjpeg, are decided by decoding the bytes. PNG, JPEG and GIF
        // get their standard MIME type with the data unchanged; for example, image/pjpeg with JPEG
        // bytes becomes image/jpeg.
        System.Drawing.Image image = null;

        // Decoding failures are caught and end in return false; the finally block disposes the
        // image and stream whichever way the try exits.
        try
        {
          mstemp = new MemoryStream(data);

          image = System.Drawing.Image.FromStream(mstemp);

          ImageFormat imgFormat = image.RawFormat;

          Guid guid = imgFormat.Guid;

          if (guid.Equals(ImageFormat.Png.Guid))
          {
            mimeType = "image/png";

            return true;
          }
          
          if (guid.Equals(ImageFormat.Jpeg.Guid))
          {
            mimeType = "image/jpeg";

            return true;
          }

          if (guid.Equals(ImageFormat.Gif.Guid))
          {
            mimeType = "image/gif";

            return true;
          }

          // Any other format System.Drawing can decode, such as BMP, is re-encoded as JPEG and
          // replaces the caller's data.
          using (MemoryStream tmp = new MemoryStream())
          {
            image.Save(tmp, ImageFormat.Jpeg);

            data = tmp.ToArray();

            mimeType = "image/jpeg";

            return true;
          }
        }
        catch { }
        finally
        {
          if (image != null)
          {
            image.Dispose();
            image = null;
          }

          if (mstemp != null)
          {
            mstemp.Close();
            mstemp.Dispose();
            mstemp = null;
          }
        }
      }

      return false;
    }
  }
}
